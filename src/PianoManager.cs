using Evvezo.Utils;
using UnityEngine;

/// <summary>
/// The piano keys of one octave: a key sounds its note and adds it at the composer's add row.
/// </summary>
public class PianoManager : MonoBehaviour {
	[SerializeField]
	UILabel octaveLabel;

	int octave;

	public void Setup (int octaveIdx) {
		octave = octaveIdx;
		octaveLabel.text = "Octave " + octave;
	}

	/// <summary>
	/// The rows are refreshed at the list's next Update.
	/// </summary>
	public void OnKeyClick (string noteName) {
		SingletonMono<MidiGengerator>.Instance.PlayANote (noteName, octave.ToString ());
		SingletonMono<MidiGengerator>.Instance.AddNoteAtIndex (SingletonMono<ComposerManager>.Instance.curAddRowIdx, noteName, octave);
		SingletonMono<ComposerManager>.Instance.SetAndRefreshListNoteGroupDelay ();
	}
}
