using System;

namespace MusicComposer {
	/// <summary>
	/// The twelve note names of an octave, from C.
	/// </summary>
	public static class Utils {
		static readonly string[] noteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

		/// <summary>
		/// 0 for "C" to 11 for "B".
		/// </summary>
		public static int GetIndexOfUINote (string noteName) {
			return Array.IndexOf (noteNames, noteName);
		}

		/// <summary>
		/// The name of a note value, e.g. 61 gives "C#".
		/// </summary>
		public static string GetNoteNameWithoutOctave (byte note) {
			return noteNames [note % 12];
		}
	}
}
