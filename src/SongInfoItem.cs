using Evvezo.Utils;
using UnityEngine;

/// <summary>
/// One saved song in the song list; a tap opens it.
/// </summary>
public class SongInfoItem : MonoBehaviour {
	[SerializeField]
	UILabel songNameLabel;

	string fileName;

	public void Setup (string songFileName) {
		fileName = songFileName;
		songNameLabel.text = songFileName;
	}

	public void OnClick () {
		SingletonMono<MidiGengerator>.Instance.OpenMidiFile (fileName);
		SingletonMono<ComposerManager>.Instance.OnCloseListSongsClick ();
	}
}
