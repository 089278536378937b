using Evvezo.Utils;
using UnityEngine;

/// <summary>
/// Publish dialog: takes the artist's name and publishes the song.
/// </summary>
public class PublishController : MonoBehaviour {
	[SerializeField]
	UIInput artistInput;

	public void Setup () {
		artistInput.value = SingletonMono<MidiGengerator>.Instance.artistName;
	}

	/// <summary>
	/// The dialog closes once the upload succeeded.
	/// </summary>
	public void OnPublishClick () {
		SingletonMono<MidiGengerator>.Instance.artistName = artistInput.value;
		SingletonMono<MidiGengerator>.Instance.GenListNotesToMidiFileAndPublish ((bool published) => {
			if (published) {
				SingletonMono<ComposerManager>.Instance.OnClosePublishDialog ();
			}
		});
	}
}
