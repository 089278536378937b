using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvezo.Utils;
using MidiSharp;
using MidiSharp.Events;
using MidiSharp.Events.Voice.Note;
using Xunit;

// The tests share the engine's static state, so they run one after another.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

static class Helpers {
	public static readonly string Folder = Path.Combine (Path.GetTempPath (), "composer-tests");
	public static StringWriter Output;

	public static MidiGengerator Midi { get { return SingletonMono<MidiGengerator>.Instance; } }
	public static ComposerManager Composer { get { return SingletonMono<ComposerManager>.Instance; } }

	/// <summary>
	/// Starts the example's scene, with an empty data folder unless keepFolder, and runs the taps.
	/// </summary>
	public static ComposerScene Start (params string[] taps) {
		return Start (false, taps);
	}

	public static ComposerScene Start (bool keepFolder, params string[] taps) {
		if (!keepFolder && Directory.Exists (Folder)) {
			Directory.Delete (Folder, true);
		}
		Directory.CreateDirectory (Folder);
		Output = new StringWriter ();
		Console.SetOut (Output);
		ComposerScene scene = new ComposerScene (Folder);
		foreach (string tap in taps) {
			scene.Tap (tap);
		}
		return scene;
	}

	public static int Count (string text) {
		return Output.ToString ().Split ('\n').Count (line => line.Contains (text));
	}

	/// <summary>
	/// A saved track's notes as "row on|off note", with rows of a quarter of the division.
	/// </summary>
	public static List<string> Notes (string fileName, int track) {
		MidiSequence sequence;
		using (FileStream stream = File.OpenRead (Path.Combine (Folder, fileName))) {
			sequence = MidiSequence.Open (stream);
		}
		List<string> notes = new List<string> ();
		long ticks = 0;
		foreach (MidiEvent e in sequence.Tracks [track].Events) {
			ticks += e.DeltaTime;
			NoteVoiceMidiEvent note = e as NoteVoiceMidiEvent;
			if (note != null) {
				notes.Add (ticks / (sequence.Division / 4) + (note is OnNoteVoiceMidiEvent ? " on " : " off ") + note.Note);
			}
		}
		return notes;
	}
}
