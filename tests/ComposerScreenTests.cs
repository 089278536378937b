using System.Collections.Generic;
using Evvezo.PianoChallenge;
using Evvezo.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1-8, 13 and 14, through the example's scene and its commands.
/// </summary>
public class ComposerScreenTests {
	[Fact]
	public void OpeningShowsRowZeroOctaveFiveAndTheDefaultSong () {
		ComposerScene scene = Helpers.Start ();
		// No row is active at start, so only the two header lines show.
		Assert.Equal ("tempo 120 BPM | song Composer.mid | Octave 5 | play PlayMusic | play here PlayMusicContinue\ncurrent row 0 | add row 0\n", scene.Show ());
		Assert.False (SingletonMono<SceneManager>.Instance.MainMenu.gameObject.activeSelf);
	}

	[Fact]
	public void KeysAddTheirNotesAtTheAddRowAndTheSameKeyTwiceIsRefused () {
		ComposerScene scene = Helpers.Start ("key C", "key E", "key C");
		Assert.Contains ("row 0: C:5:1,E:5:1\n", scene.Show ());
		Assert.Equal (new List<string> { "C:5:1,E:5:1" }, Helpers.Midi.listLineNotes);
		// Both taps of C sound at pitch 1.000, even though the second one is refused.
		Assert.Equal (2, Helpers.Count ("[Sound] piano pitch 1.000"));
		Assert.Equal (1, Helpers.Count ("[Warning] Warning: note C:5 have already exist at row 0."));
	}

	[Fact]
	public void CentringARowMakesTheNextOneCurrentAndTheAddRow () {
		ComposerScene scene = Helpers.Start ("key C", "scroll 0", "key D");
		Assert.Contains ("current row 1 | add row 1\nrow 0: C:5:1\nrow 1: D:5:1\n", scene.Show ());

		// The list keeps following the scroll after it is disabled and enabled again.
		GameObject list = UnityEngine.Object.FindObjectOfType<ListNodeGroupManager> ().gameObject;
		list.SetActive (false);
		list.SetActive (true);
		scene.Tap ("scroll 1");
		Assert.Contains ("current row 2 | add row 2\n", scene.Show ());
	}

	[Fact]
	public void CellsRemoveANoteOverItsRowsOrExtendTheNoteAbove () {
		ComposerScene scene = Helpers.Start ("key C", "scroll 0", "key D", "cell 1 C");
		// The note format is name:octave:length. Extending C over row 1 makes it length 2 and
		// leaves "C:5:0" as a continuation in row 1.
		Assert.Equal (new List<string> { "C:5:2", "D:5:1,C:5:0" }, Helpers.Midi.listLineNotes);
		scene.Tap ("cell 0 C");
		// Clicking the note's own row removes the note together with its continuation.
		Assert.Equal (new List<string> { "", "D:5:1" }, Helpers.Midi.listLineNotes);
		scene.Tap ("cell 0 G");
		Assert.Equal (new List<string> { "", "D:5:1" }, Helpers.Midi.listLineNotes);
		Assert.Equal (1, Helpers.Count ("[Error] Error: real idx note is not found"));
		Assert.Contains ("row 0: \nrow 1: D:5:1\n", scene.Show ());
	}

	[Fact]
	public void RemovingARowTakesItsNotesAndMovesLaterRowsUp () {
		ComposerScene scene = Helpers.Start ("key C", "scroll 0", "key D", "cell 1 C", "removerow 0");
		Assert.Equal (new List<string> { "D:5:1" }, Helpers.Midi.listLineNotes);
		Assert.EndsWith ("row 0: D:5:1\n", scene.Show ());
	}

	[Fact]
	public void NewSongClearsTheRowsNameAndArtist () {
		ComposerScene scene = Helpers.Start ("key C", "scroll 0", "key D", "name mine");
		Helpers.Midi.artistName = "Someone";
		scene.Tap ("new");
		Assert.Equal ("tempo 120 BPM | song Composer.mid | Octave 5 | play PlayMusic | play here PlayMusicContinue\ncurrent row 0 | add row 0\n", scene.Show ());
		Assert.Equal ("Unknown", Helpers.Midi.artistName);
		Assert.Empty (Helpers.Midi.listLineNotes);
	}

	[Fact]
	public void SongNamesEndInMid () {
		ComposerScene scene = Helpers.Start ("name song");
		Assert.Equal ("song.mid", Helpers.Midi.songName);
		scene.Tap ("name a.b");
		Assert.Equal ("a.b.mid", Helpers.Midi.songName);
		scene.Tap ("name x.MID");
		// Show prints the typed input, so this checks the field and not the saved name.
		Assert.StartsWith ("tempo 120 BPM | song x.MID |", scene.Show ());
	}

	[Fact]
	public void TempoTakesANumberAndIgnoresOtherText () {
		ComposerScene scene = Helpers.Start ("tempo 90");
		Assert.StartsWith ("tempo 90 BPM |", scene.Show ());
		scene.Tap ("tempo abc");
		// A tempo of 0 is refused like text, but the dialog still closes.
		scene.Tap ("tempo 0");
		Assert.Equal (90, Helpers.Midi.tempo);
		Assert.DoesNotContain ("tempo dialog", scene.Show ());
	}

	[Fact]
	public void NoticeDialogShowsItsTextAndCloses () {
		ComposerScene scene = Helpers.Start ();
		Helpers.Composer.OnOpenNoticeDialog ("Title", "Text");
		Assert.EndsWith ("notice: Title - Text\n", scene.Show ());
		scene.Tap ("closenotice");
		Assert.DoesNotContain ("notice:", scene.Show ());
	}

	[Fact]
	public void BackWaitsOneSecondThenOpensTheHomeSceneInPortrait () {
		ComposerScene scene = Helpers.Start ("back");
		Assert.Equal (1, Helpers.Count ("[Log] wait 1 second."));
		Assert.Null (UnityEngine.SceneManagement.SceneManager.loadedScene);
		scene.Tap ("wait 1");
		// A second back after the one-second wait is what loads the home scene.
		scene.Tap ("back");
		Assert.EndsWith ("scene HomeUI (SongList), Portrait\n", scene.Show ());
	}

	[Fact]
	public void DuringPlayTheAddRowCatchesUpOneRowLater () {
		Helpers.Start ();
		Helpers.Composer.SetCurRowIdx (3, false);
		Engine.Run (0.1f);
		Helpers.Composer.SetCurRowIdx (5, false);
		// The add row is still 0 at 0.1 s and reaches row 5 by 0.15 s.
		Assert.Equal (0, Helpers.Composer.curAddRowIdx);
		Engine.Run (0.05f);
		Assert.Equal (5, Helpers.Composer.curAddRowIdx);
	}
}
