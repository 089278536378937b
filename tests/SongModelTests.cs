using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MidiSharp;
using MidiSharp.Events.Meta;
using MidiSharp.Events.Voice.Note;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 9-12 through the example's scene, and the rules of MidiGengerator's rows, tracks and
/// reading.
/// </summary>
public class SongModelTests {
	[Fact]
	public void SaveWritesATwoTrackFileOrNoticesAnEmptyList () {
		ComposerScene scene = Helpers.Start ("key C", "scroll 0", "key E", "name s", "save");
		Assert.EndsWith ("notice: Notice - Save midi file successfully !!!\n", scene.Show ());
		// Times count rows: C5 (60) spans rows 0 to 1, then E5 (64) spans rows 1 to 2.
		Assert.Equal (new List<string> { "0 on 60", "1 off 60", "1 on 64", "2 off 64" }, Helpers.Notes ("s.mid", 0));
		Assert.Equal (new List<string> { "0 on 60", "1 off 60", "1 on 64", "2 off 64" }, Helpers.Notes ("s.mid", 1));
		scene.Tap ("new");
		scene.Tap ("save");
		Assert.EndsWith ("notice: Notice - Empty note list. Please check again.\n", scene.Show ());
		// An empty list writes no file.
		Assert.False (File.Exists (Path.Combine (Helpers.Folder, "Composer.mid")));

		// Rows that are all empty are an empty list too.
		scene.Tap ("closenotice");
		scene.Tap ("key C");
		scene.Tap ("cell 0 C");
		scene.Tap ("save");
		Assert.EndsWith ("notice: Notice - Empty note list. Please check again.\n", scene.Show ());
	}

	[Fact]
	public void PickingASavedSongLoadsItsRowsTempoAndName () {
		ComposerScene scene = Helpers.Start ("key C", "key E", "scroll 0", "key D", "cell 1 C", "tempo 90", "name s", "save", "closenotice", "new", "songs");
		Assert.EndsWith ("song list: s.mid\n", scene.Show ());
		// Reopened, the list lays its item at the top, not after the old one being destroyed.
		scene.Tap ("closesongs");
		scene.Tap ("songs");
		Assert.Equal (0f, UnityEngine.Object.FindObjectOfType<SongInfoItem> ().transform.localPosition.y);
		scene.Tap ("pick s.mid");
		// Within a row, the order can differ from the typed one: before saving, row 1 read
		// "D:5:1,C:5:0". The comparison is order-sensitive.
		Assert.Equal (new List<string> { "C:5:2,E:5:1", "C:5:0,D:5:1" }, Helpers.Midi.listLineNotes);
		Assert.Equal ("tempo 90 BPM | song s.mid | Octave 5 | play PlayMusic | play here PlayMusicContinue\ncurrent row 1 | add row 1\nrow 0: C:5:2,E:5:1\nrow 1: C:5:0,D:5:1\n", scene.Show ());
	}

	[Fact]
	public void PlaySoundsEachRowInTurnAtTheTempoAndStops () {
		ComposerScene scene = Helpers.Start ("key C", "scroll 0", "key D", "scroll 1", "key E", "play");
		Assert.Contains ("play PauseMusic | play here PauseMusic", scene.Show ());
		int before = Helpers.Count ("[Sound]");
		scene.Tap ("wait 0.08");
		Assert.Equal (before, Helpers.Count ("[Sound]"));
		scene.Tap ("wait 0.05");
		// At 120 BPM the second row sounds between 0.08 s and 0.13 s after play.
		Assert.Equal (before + 1, Helpers.Count ("[Sound]"));
		// Pitch is 2^(semitones/12) from C: D gives 2^(2/12) = 1.122, E gives 2^(4/12) = 1.260.
		// One of the two counts comes from the earlier key tap.
		Assert.Equal (2, Helpers.Count ("[Sound] piano pitch 1.122"));
		scene.Tap ("wait 0.5");
		Assert.Equal (2, Helpers.Count ("[Sound] piano pitch 1.260"));
		Assert.Contains ("play PlayMusic | play here PlayMusicContinue\ncurrent row 3 | add row 3\n", scene.Show ());

		scene.Tap ("scroll 1");
		scene.Tap ("playcur");
		scene.Tap ("playcur");
		scene.Tap ("wait 0.5");
		// Centring row 1 makes row 2 current, so playing from there sounds E again but not C.
		Assert.Equal (3, Helpers.Count ("[Sound] piano pitch 1.260"));
		Assert.Equal (2, Helpers.Count ("[Sound] piano pitch 1.000"));
		Assert.Contains ("play PlayMusic | play here PlayMusicContinue\ncurrent row 3 | add row 3\n", scene.Show ());
	}

	[Fact]
	public void PublishUploadsTheCoverWithItsFigures () {
		ComposerScene scene = Helpers.Start ();
		Helpers.Midi.listLineNotes = new List<string> { "C:5:2", "C:5:0", "D:5:2", "D:5:0" };
		scene.Tap ("publish Me");
		Assert.EndsWith ("notice: Notice - Publish midi file successfully !!!\n", scene.Show ());
		EachCoverData cover = JsonUtility.FromJson<EachCoverData> (File.ReadAllText (Path.Combine (Helpers.Folder, "uploads", "Composer.mid.json")));
		Assert.Equal ("Composer.mid", cover.song);
		Assert.Equal ("Me", cover.artist);
		// The cover's data is the saved file, base64-encoded.
		Assert.Equal (File.ReadAllBytes (Path.Combine (Helpers.Folder, "Composer.mid")), Convert.FromBase64String (cover.data));
		Assert.Equal (360, cover.max_bpm);
		Assert.Equal (480, cover.tick_per_tile);
	}

	[Fact]
	public void RowsKeepContinuationsMergeAndRefuseANoteTheyHold () {
		Helpers.Start ();
		MidiGengerator midi = Helpers.Midi;
		midi.InitNewListNote ();
		midi.AddNoteAtIndex (0, "C", 4, 3);
		midi.AddNoteAtIndex (1, "E", 4, 2);
		// A length of 3 from row 0 puts "C:4:0" continuations in rows 1 and 2.
		Assert.Equal (new List<string> { "C:4:3", "C:4:0,E:4:2", "C:4:0,E:4:0" }, midi.listLineNotes);
		// Row 2 already holds C as a continuation, so a new C there is refused.
		Assert.Equal (MidiActionStatus.Failed, midi.AddNoteAtIndex (2, "C", 4));

		// Removing at a continuation row removes the whole note back to its start.
		midi.RemoveNoteAtIndex (2, "C", 4);
		Assert.Equal (new List<string> { "", "E:4:2", "E:4:0" }, midi.listLineNotes);

		midi.listLineNotes = new List<string> { "D:4:1", "", "D:4:0" };
		int length = 0;
		Assert.Equal (-1, midi.FindRealNoteIdx (3, "D", 4, ref length));
	}

	[Fact]
	public void NotesTrackGivesRowDeltasAndEndsANoteBeforeItStartsAgain () {
		ComposerScene scene = Helpers.Start ();
		Helpers.Midi.listLineNotes = new List<string> { "C:5:1", "C:5:1", "", "E:5:2", "E:5:0" };
		scene.Tap ("save");
		// C ends at 1 before it starts again at 1. The empty row 2 leaves a gap, and E spans rows
		// 3 to 5.
		Assert.Equal (new List<string> { "0 on 60", "1 off 60", "1 on 60", "2 off 60", "3 on 64", "5 off 64" }, Helpers.Notes ("Composer.mid", 0));
	}

	[Fact]
	public void ReducedLaneKeepsTheHighestNoteClampsMergesAndWidens () {
		ComposerScene scene = Helpers.Start ();
		Helpers.Midi.listLineNotes = new List<string> {
			"C:4:1,E:4:1,G:4:1", "D:5:2", "D:5:0", "F:5:2,C:5:1", "F:5:0", "A:5:4", "A:5:0", "A:5:0,B:5:1", "A:5:0", "C:6:1", "D:6:2", "D:6:0"
		};
		scene.Tap ("save");
		Assert.Equal (1, Helpers.Count ("[Log] Save file successful !!!"));
		string[] expected = {
			"0 on 55", "0 on 63", "3 off 55", "3 off 63", "3 on 65", "5 off 65", "5 on 69", "7 off 69", "7 on 71", "7 on 72",
			"9 off 71", "9 off 72", "10 on 74", "12 off 74"
		};
		// Sorted because events at the same time may be written in either order.
		Assert.Equal (expected.OrderBy (e => e), Helpers.Notes ("Composer.mid", 1).OrderBy (e => e));
	}

	[Fact]
	public void OpeningRoundsDeltasToRowsReadsTheTempoAndSkipsSilentNoteOns () {
		Helpers.Start ();
		MidiTrack track = new MidiTrack ();
		track.Events.Add (new TempoMetaMidiEvent (0, 600000));
		track.Events.Add (new OnNoteVoiceMidiEvent (0, 0, "C5", 90));
		track.Events.Add (new OnNoteVoiceMidiEvent (0, 0, "E5", 0));
		track.Events.Add (new OffNoteVoiceMidiEvent (250, 0, "C5", 0));
		track.Events.Add (new OnNoteVoiceMidiEvent (470, 0, "D5", 90));
		track.Events.Add (new OffNoteVoiceMidiEvent (240, 0, "D5", 0));
		track.Events.Add (new EndOfTrackMetaMidiEvent (0));
		MidiSequence sequence = new MidiSequence (Format.One, 960);
		sequence.Tracks.Add (track);
		using (FileStream stream = File.Create (Path.Combine (Helpers.Folder, "hand.mid"))) {
			sequence.Save (stream);
		}
		Helpers.Midi.OpenMidiFile ("hand.mid");
		// With 960 ticks per quarter, a row is 240 ticks. C ends at 250, which rounds to length 1.
		// D starts at 250 + 470 = 720, which is row 3, and ends at 960, giving length 1. E, with
		// velocity 0, is skipped.
		Assert.Equal (new List<string> { "C:5:1", "", "", "D:5:1" }, Helpers.Midi.listLineNotes);
		// 60,000,000 / 600,000 microseconds per quarter gives 100 BPM.
		Assert.Equal (100, Helpers.Midi.tempo);
	}
}
