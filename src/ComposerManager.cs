/*
 * Runs the composer screen. It keeps the current row and the "add row" index, and shows
 * MidiGengerator's tempo, song name and play state in the UI. It opens and closes its dialogs by
 * toggling their GameObjects and then calling Setup. Start sets row 0 and octave 5, subscribes to
 * four generator events, hides the main menu and allows Back after one second. During playback,
 * OnUpdatePlaySound moves the current row at once. The add row follows after a tempo-based delay.
 */
using System.Collections;
using Evvezo.Utils;
using UnityEngine;

public class ComposerManager : SingletonMono<ComposerManager> {
	[SerializeField]
	ListNodeGroupManager listNoteGroup;
	[SerializeField]
	PianoManager pianoPanel;
	[SerializeField]
	ListSongManager listSongFiles;
	[SerializeField]
	TempoController tempoController;
	[SerializeField]
	PublishController publishController;
	[SerializeField]
	NoticeDialogController noticeDialogController;
	[SerializeField]
	UILabel tempoLabel;
	[SerializeField]
	UIInput songNameInput;
	[SerializeField]
	UILabel songNameLabel;
	[SerializeField]
	UISprite playFromBeginingBtnStatus;
	[SerializeField]
	UISprite playAtCurrentBtnStatus;

	/// <summary>
	/// Starts at -1 until Start sets row 0. ListNodeGroupManager reads it to aim the scroll, using
	/// an offset of (curRowIdx - 1) rows.
	/// </summary>
	int _curRowIdx = -1;
	public int curRowIdx { get { return _curRowIdx; } }

	/// <summary>
	/// This public field can be written from outside. It follows _curRowIdx either immediately or
	/// through SetCurAddRowIdxDelay.
	/// </summary>
	public int _curAddRowIdx = -1;
	public int curAddRowIdx { get { return _curAddRowIdx; } }
	
	/// <summary>
	/// Passed to pianoPanel.Setup and to every row refresh in ListNodeGroupManager.
	/// </summary>
	public int curOctaveIdx = -1;

	/// <summary>
	/// Stays false for the first second after Start, so OnBackButton is ignored until then.
	/// </summary>
	bool enableBack = false;

	/// <summary>
	/// Non-null while a delayed add-row update is pending. It acts as the guard that allows only
	/// one such coroutine at a time.
	/// </summary>
	Coroutine lastRoutineSetCurRowIdx;

	void Start () {
		SetCurRowIdx (0);
		curOctaveIdx = 5;
		pianoPanel.Setup (curOctaveIdx);

		// Removing before adding keeps the handler attached only once, even if it was already
		// registered.
		SingletonMono<MidiGengerator>.Instance.OnTempoChanged -= OnTempoChanged;
		SingletonMono<MidiGengerator>.Instance.OnTempoChanged += OnTempoChanged;

		SingletonMono<MidiGengerator>.Instance.OnSongNameChanged -= OnInputSongNameChanged;
		SingletonMono<MidiGengerator>.Instance.OnSongNameChanged += OnInputSongNameChanged;

		SingletonMono<MidiGengerator>.Instance.OnUpdatePlaySound -= OnUpdatePlaySound;
		SingletonMono<MidiGengerator>.Instance.OnUpdatePlaySound += OnUpdatePlaySound;

		SingletonMono<MidiGengerator>.Instance.OnChangedPlayStatus -= OnChangedPlayStatus;
		SingletonMono<MidiGengerator>.Instance.OnChangedPlayStatus += OnChangedPlayStatus;

		SingletonMono<Evvezo.PianoChallenge.SceneManager>.Instance.MainMenu.SetMenuState(Evvezo.PianoChallenge.MainMenuState.HideAll);
		StartCoroutine(WaitOneSecond());
	}

	IEnumerator WaitOneSecond(){
		yield return new WaitForSeconds(1);
		enableBack = true;
	}

	void OnDisable(){
		SingletonMono<MidiGengerator>.Instance.OnTempoChanged -= OnTempoChanged;
		SingletonMono<MidiGengerator>.Instance.OnSongNameChanged -= OnInputSongNameChanged;
		SingletonMono<MidiGengerator>.Instance.OnUpdatePlaySound -= OnUpdatePlaySound;
		SingletonMono<MidiGengerator>.Instance.OnChangedPlayStatus -= OnChangedPlayStatus;
	}

	void Update () {
	}

	/// <summary>
	/// With isChangeAddRowIdx true, both indices move together. With false, as during playback,
	/// only the current row moves and the add row is scheduled to catch up.
	/// </summary>
	public void SetCurRowIdx(int rowIdx, bool isChangeAddRowIdx = true){
		_curRowIdx = rowIdx;
		if (isChangeAddRowIdx) {
			_curAddRowIdx = rowIdx;
		} else {
			// Calls that arrive while a delay is pending schedule nothing new. The pending
			// coroutine copies whatever _curRowIdx holds when it fires.
			if (lastRoutineSetCurRowIdx == null) {
				// Delay in seconds is noteDivision * 0.06 / tempo; e.g. 120 * 0.06 / 120 = 0.06 s.
				// The tempo dialog takes only tempos above 0.
				float delayTime = SingletonMono<MidiGengerator>.Instance.noteDivision * 0.06f / SingletonMono<MidiGengerator>.Instance.tempo;
				lastRoutineSetCurRowIdx = StartCoroutine (SetCurAddRowIdxDelay (delayTime));
			}
		}
	}

	IEnumerator SetCurAddRowIdxDelay(float delayTime){
		yield return new WaitForSeconds (delayTime);

		// Clearing the handle after the copy lets the next SetCurRowIdx call schedule another
		// catch-up.
		_curAddRowIdx = _curRowIdx;
		lastRoutineSetCurRowIdx = null;
	}

	public void SetAndRefreshListNoteGroup(bool isUpdateAll){
		listNoteGroup.SetAndRefreshAllRows (isUpdateAll);
	}

	public void ListNoteResetChildrenPositions(){
		listNoteGroup.ResetChildrenPositions ();
	}

	public void SetAndRefreshListNoteGroupDelay(){
		// ListNodeGroupManager.Update handles this flag on a later frame, so several requests in
		// one frame become a single full refresh.
		listNoteGroup.needSetAndRefreshAllRows = true;
	}

	public void RefreshAllNoteGroup(){
		listNoteGroup.RefreshAllRows ();
	}

	public void RefreshAllNoteForScrolling(){
		listNoteGroup.RefreshAllRowForSrolling ();
	}

	public void OnBackButton(){
		if (!enableBack) {
			Debug.Log ("wait 1 second.");
			return;
		}

		// Switches back to portrait before opening the home scene's song list.
		Screen.orientation = ScreenOrientation.Portrait;
		SingletonMono<Evvezo.PianoChallenge.SceneManager>.Instance.OpenScene (ProjectConstants.Scenes.HomeUI, GroupHomeSceneType.SongList, false);
	}

	public void OnOpenListSongsClick(){
		listSongFiles.gameObject.SetActive (true);
		listSongFiles.Setup ();
	}

	public void OnCloseListSongsClick(){
		listSongFiles.gameObject.SetActive (false);
	}

	public void OnNewMidiClick(){
		// Resets name and artist and rebuilds the line list. It then returns to row 0 and
		// refreshes every row.
		SingletonMono<MidiGengerator>.Instance.songName = "Composer.mid";
		SingletonMono<MidiGengerator>.Instance.artistName = "Unknown";
		SingletonMono<MidiGengerator>.Instance.InitNewListNote ();
		SetCurRowIdx (0);
		SetAndRefreshListNoteGroup (true);
	}

	public void OnPublishMidiClick(){
		OnOpenPublishDialog ();
	}

	public void OnOpenTempoClick(){
		tempoController.gameObject.SetActive (true);
		tempoController.Setup ();
	}

    public void OnCloseTempoClick(){
		tempoController.gameObject.SetActive (false);
	}

	void OnTempoChanged(){
		// For example, a tempo of 120 shows "120 BPM".
		tempoLabel.text = SingletonMono<MidiGengerator>.Instance.tempo + " BPM";
	}

	public void OnPlayFromBeginingClick(){
		SingletonMono<MidiGengerator>.Instance.PlayStopSoundFromBegining ();
	}

	public void OnPlayAtCurrentClick(){
		SingletonMono<MidiGengerator>.Instance.PlayStopSoundAtCurrent ();
	}

	/// <summary>
	/// Called for each playback position; the add row follows curPos one row's time later.
	/// </summary>
	public void OnUpdatePlaySound(int curPos){
		SetCurRowIdx (curPos, false);
		RefreshAllNoteForScrolling ();
	}

	public void OnChangedPlayStatus () {
		// Both buttons show the pause sprite while playing. When stopped, each button gets its own
		// play sprite.
		if (SingletonMono<MidiGengerator> .Instance.isSoundPlaying) {
			playFromBeginingBtnStatus.spriteName = "PauseMusic";
			playAtCurrentBtnStatus.spriteName = "PauseMusic";
		} else {
			playFromBeginingBtnStatus.spriteName = "PlayMusic";
			playAtCurrentBtnStatus.spriteName = "PlayMusicContinue";
		}
	}

	public void OnInputSongName(){
		string str = songNameInput.value;

		// Appends ".mid" unless the text after the last dot is "mid" in any case. "song" becomes
		// "song.mid" and "song.MID" stays as it is. "a.b" becomes "a.b.mid", and "song." becomes
		// "song..mid".
		if (str.IndexOf ('.') < 0) {
			str = str + ".mid";
		} else {			
			string[] parts = str.Split (new char[]{ '.' });
			if (!parts [parts.Length - 1].ToLower ().Equals ("mid")) {
				str = str + ".mid";
			}
		}

		SingletonMono<MidiGengerator>.Instance.songName = str;
		// Writes the final name back, so the input shows the added extension.
		songNameInput.value = str;
	}

	void OnInputSongNameChanged(){
		// Keeps the input in step when the generator's song name changes elsewhere.
		songNameInput.value = SingletonMono<MidiGengerator>.Instance.songName;
	}

	public void OnOpenNoticeDialog(string title, string content){
		noticeDialogController.gameObject.SetActive (true);
		noticeDialogController.Setup (title, content);
	}

	public void OnCloseNoticeDialog(){
		noticeDialogController.gameObject.SetActive (false);
	}

	public void OnOpenPublishDialog(){
		publishController.gameObject.SetActive (true);
		publishController.Setup ();
	}

	public void OnClosePublishDialog(){
		publishController.gameObject.SetActive (false);
	}
}
