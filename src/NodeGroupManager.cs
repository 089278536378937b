using System.Collections.Generic;
using Evvezo.Utils;
using UnityEngine;

/// <summary>
/// One row of the note grid: shows the row's notes in the octave on screen and turns a tap on one of
/// its cells into a note edit.
/// </summary>
public class NodeGroupManager : MonoBehaviour {
	[SerializeField]
	UILabel notesLabel;

	public int rowIdx;

	public void SetupEmptyRow (int idx) {
		rowIdx = idx;
		notesLabel.text = string.Empty;
	}

	/// <summary>
	/// Shows the row's items in that octave; nothing for a row past the list.
	/// </summary>
	public void RefreshAllNotes (int octave) {
		List<string> lines = SingletonMono<MidiGengerator>.Instance.listLineNotes;
		List<string> shown = new List<string> ();
		if (lines != null && rowIdx < lines.Count) {
			foreach (string item in lines [rowIdx].Split (',')) {
				string[] parts = item.Split (':');
				if (parts.Length == 3 && parts [1] == octave.ToString ()) {
					shown.Add (item);
				}
			}
		}
		notesLabel.text = string.Join (",", shown);
	}

	public void RefreshAllNotes (int octave, int idx) {
		rowIdx = idx;
		RefreshAllNotes (octave);
	}

	/// <summary>
	/// A note the row holds is removed over all its rows; on a free cell the note of that name in
	/// the row above is made one row longer.
	/// </summary>
	public void OnNoteClick (string noteName) {
		MidiGengerator midi = SingletonMono<MidiGengerator>.Instance;
		int octave = SingletonMono<ComposerManager>.Instance.curOctaveIdx;
		if (midi.listLineNotes [rowIdx].Contains (noteName + ":" + octave)) {
			midi.RemoveNoteAtIndex (rowIdx, noteName, octave);
		} else {
			midi.IncreaseNoteLengthAtIndex (rowIdx, noteName, octave);
		}
		SingletonMono<ComposerManager>.Instance.RefreshAllNoteGroup ();
	}

	public void OnRemoveRowClick () {
		SingletonMono<MidiGengerator>.Instance.RemoveLineAtIndex (rowIdx);
		SingletonMono<ComposerManager>.Instance.SetAndRefreshListNoteGroup (true);
	}
}
