/*
 * Builds the composer screen in memory, then drives it one text command at a time. The constructor
 * creates each GameObject and script and fills their private serialized fields by reflection. It
 * enables the note list only after its fields are set, hides the dialogs, and runs a first frame.
 * Tap splits a command line, calls the handler a real tap would reach, logs any exception instead
 * of throwing, and always runs one frame. Show then reads the labels, inputs, active rows and open
 * dialogs back as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Evvezo.PianoChallenge;
using Evvezo.Utils;
using UnityEngine;

/// <summary>
/// The composer scene as the engine would load it: every object and widget the scripts hold, with
/// their [SerializeField] fields set. Tap turns a typed command into the tap it stands for and runs
/// a frame; Show prints the screen.
/// </summary>
public class ComposerScene {
	/// <summary>
	/// The row pool has a fixed size: twenty row objects exist for the whole run, and only the
	/// active ones count as on the screen.
	/// </summary>
	const int rowPoolSize = 20;

	readonly ComposerManager composer;
	readonly PianoManager piano;
	readonly TempoController tempo;
	readonly PublishController publish;
	readonly UIScrollView scrollView;
	readonly UICenterOnChild centerOnChild;
	readonly List<NodeGroupManager> rows = new List<NodeGroupManager> ();
	readonly UILabel tempoLabel, octaveLabel, noticeTitle, noticeContent;
	readonly UIInput songNameInput, tempoInput, artistInput;
	readonly UISprite playButton, playHereButton;
	readonly GameObject songContainer;

	public ComposerScene (string folder) {
		Engine.Reset ();
		// Set before any script starts, because FileSystem and FileUtilities build every save and
		// load path from this folder.
		Application.persistentDataPath = folder;

		Add<SceneManager> ("SceneManager", null).MainMenu = Add<MainMenu> ("MainMenu", null);
		AnalyticsHelper analytics = Add<AnalyticsHelper> ("Analytics", null);
		analytics.useFirebaseAnalytics = true;
		analytics.gameObject.AddComponent<DoOnMainThread> ();
		// FirebaseHelper is looked up by its assembly-qualified name in the Composer assembly.
		analytics.gameObject.AddComponent (Type.GetType ("FirebaseHelper, Composer"));
		AudioManager audio = Add<AudioManager> ("Audio", null);
		Set (audio, "audioSource", audio.gameObject.AddComponent<AudioSource> ());
		Set (audio, "pianoClip", new AudioClip { name = "piano" });

		composer = Add<ComposerManager> ("Composer", null);
		GameObject ui = composer.gameObject;
		Set (composer, "tempoLabel", tempoLabel = Add<UILabel> ("TempoLabel", ui));
		Set (composer, "songNameInput", songNameInput = Add<UIInput> ("SongName", ui));
		Set (composer, "songNameLabel", Add<UILabel> ("SongNameLabel", ui));
		Set (composer, "playFromBeginingBtnStatus", playButton = Add<UISprite> ("Play", ui));
		Set (composer, "playAtCurrentBtnStatus", playHereButton = Add<UISprite> ("PlayHere", ui));
		// These starting sprite names are what Show prints until the composer changes them.
		playButton.spriteName = "PlayMusic";
		playHereButton.spriteName = "PlayMusicContinue";

		// The list's fields are set before it is enabled, as loading the scene does.
		GameObject listObject = new GameObject ("ListNotes");
		listObject.transform.SetParent (ui.transform);
		listObject.SetActive (false);
		ListNodeGroupManager list = listObject.AddComponent<ListNodeGroupManager> ();
		scrollView = Add<UIScrollView> ("ScrollView", list.gameObject);
		scrollView.panel = scrollView.gameObject.AddComponent<UIPanel> ();
		UIWrapContent wrapContent = Add<UIWrapContent> ("Rows", scrollView.gameObject);
		centerOnChild = wrapContent.gameObject.AddComponent<UICenterOnChild> ();
		// The unparented row is made the list's prefab, so it is never one of the pooled rows that
		// ShownRow and Show look through.
		NodeGroupManager rowPrefab = Row ("Row", null);
		Engine.AsPrefab (rowPrefab.gameObject);
		for (int i = 0; i < rowPoolSize; i++) {
			rows.Add (Row ("Row" + i, wrapContent.gameObject));
			// Each pooled row starts with rowIdx equal to its pool position and an empty label,
			// then is hidden until the list shows it.
			rows [i].SetupEmptyRow (i);
			rows [i].gameObject.SetActive (false);
		}
		Set (list, "prefabNodeGroup", rowPrefab);
		Set (list, "noteContainer", wrapContent.gameObject);
		Set (list, "uiGrid", wrapContent.gameObject.AddComponent<UIGrid> ());
		Set (list, "uiScrollView", scrollView);
		Set (list, "uiCenterOnChild", centerOnChild);
		Set (list, "uiWrapContent", wrapContent);
		// Only a reference is stored, so the scene and the list share this same List of rows.
		Set (list, "listNoteRow", rows);
		Set (composer, "listNoteGroup", list);
		// Turning the list on now lets its startup run with every field above already set.
		listObject.SetActive (true);

		Set (composer, "pianoPanel", piano = Add<PianoManager> ("Piano", ui));
		Set (piano, "octaveLabel", octaveLabel = Add<UILabel> ("Octave", piano.gameObject));

		ListSongManager songList = Add<ListSongManager> ("ListSongs", ui);
		SongInfoItem songPrefab = Add<SongInfoItem> ("Song", null);
		Set (songPrefab, "songNameLabel", songPrefab.gameObject.AddComponent<UILabel> ());
		Engine.AsPrefab (songPrefab.gameObject);
		songContainer = new GameObject ("Songs");
		songContainer.transform.SetParent (songList.transform);
		Set (songList, "prefabSong", songPrefab);
		Set (songList, "songContainer", songContainer);
		Set (songList, "uiGrid", songContainer.AddComponent<UIGrid> ());
		Set (composer, "listSongFiles", songList);

		Set (composer, "tempoController", tempo = Add<TempoController> ("TempoDialog", ui));
		Set (tempo, "tempoInput", tempoInput = Add<UIInput> ("TempoInput", tempo.gameObject));
		Set (composer, "publishController", publish = Add<PublishController> ("PublishDialog", ui));
		Set (publish, "artistInput", artistInput = Add<UIInput> ("ArtistInput", publish.gameObject));
		NoticeDialogController notice = Add<NoticeDialogController> ("NoticeDialog", ui);
		Set (notice, "titleLabel", noticeTitle = Add<UILabel> ("Title", notice.gameObject));
		Set (notice, "contentLabel", noticeContent = Add<UILabel> ("Content", notice.gameObject));
		Set (composer, "noticeDialogController", notice);
		// All four dialogs start hidden, and Show prints a dialog only while it is active.
		foreach (MonoBehaviour dialog in new MonoBehaviour[] { songList, tempo, publish, notice }) {
			dialog.gameObject.SetActive (false);
		}

		// Started after the composer, so its first tempo and song name reach the composer's labels.
		Add<MidiGengerator> ("MidiGengerator", null);
		// This first frame is where the scripts' Start methods run.
		Engine.Frame ();
	}

	static T Add<T> (string name, GameObject parent) where T : Component {
		GameObject go = new GameObject (name);
		if (parent != null) {
			go.transform.SetParent (parent.transform);
		}
		return go.AddComponent<T> ();
	}

	/// <summary>
	/// Sets a [SerializeField] field, as loading the scene does.
	/// </summary>
	static void Set (object script, string field, object value) {
		// The flags find private fields only when they are declared on the script's own class, not
		// on a base class; an unknown name gives null from GetField, so SetValue throws
		// NullReferenceException.
		script.GetType ().GetField (field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue (script, value);
	}

	static NodeGroupManager Row (string name, GameObject parent) {
		NodeGroupManager row = Add<NodeGroupManager> (name, parent);
		// The label sits on the row's own GameObject, which is where Show and the "pick" lookup
		// read it with GetComponent.
		Set (row, "notesLabel", row.gameObject.AddComponent<UILabel> ());
		return row;
	}

	NodeGroupManager ShownRow (string rowIdx) {
		// The match uses the row's rowIdx, not its pool position, among active rows only; "3"
		// finds the shown row whose rowIdx is 3. Text that is not a number throws FormatException,
		// which Tap logs.
		NodeGroupManager row = rows.FirstOrDefault (r => r.gameObject.activeSelf && r.rowIdx == int.Parse (rowIdx));
		if (row == null) {
			throw new ArgumentException ("row " + rowIdx + " is not on the screen");
		}
		return row;
	}

	IEnumerable<GameObject> SongItems () {
		for (int i = 0; i < songContainer.transform.childCount; i++) {
			yield return songContainer.transform.GetChild (i).gameObject;
		}
	}

	public void Tap (string line) {
		// The line splits into at most two parts, the command and everything after it; "cell 3 C#"
		// gives "cell" and "3 C#". A blank line returns here without running a frame.
		string[] words = line.Trim ().Split (new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return;
		}
		string arg = words.Length > 1 ? words [1].Trim () : string.Empty;
		MidiGengerator midi = SingletonMono<MidiGengerator>.Instance;
		try {
			switch (words [0]) {
			case "key":
				piano.OnKeyClick (arg);
				break;
			case "cell":
				// "3 C#" splits into row "3" and note "C#"; with the note left out, cell [1]
				// throws IndexOutOfRangeException, which is logged below.
				string[] cell = arg.Split (' ');
				ShownRow (cell [0]).OnNoteClick (cell [1]);
				break;
			case "removerow":
				ShownRow (arg).OnRemoveRowClick ();
				break;
			case "scroll":
				// Scrolling is mimicked by marking the row as centered and then raising the scroll
				// view's momentum callback.
				centerOnChild.centeredObject = ShownRow (arg).gameObject;
				scrollView.onMomentumMove ();
				break;
			case "new":
				composer.OnNewMidiClick ();
				break;
			case "name":
				songNameInput.value = arg;
				composer.OnInputSongName ();
				break;
			case "tempo":
				// The dialog is opened first, then the typed value replaces the one it shows
				// before OK is pressed; "tempo abc" or "tempo 0" leaves the tempo unchanged but
				// still closes the dialog.
				composer.OnOpenTempoClick ();
				tempoInput.value = arg;
				tempo.OnOkClick ();
				break;
			case "save":
				midi.GenListNotesToMidiFile ();
				break;
			case "songs":
				composer.OnOpenListSongsClick ();
				break;
			case "closesongs":
				composer.OnCloseListSongsClick ();
				break;
			case "pick":
				// Songs are matched by exact label text, which SongInfoItem.Setup sets to the file
				// name.
				GameObject item = SongItems ().FirstOrDefault (s => s.GetComponent<UILabel> ().text == arg);
				if (item == null) {
					throw new ArgumentException ("no song " + arg + " in the list");
				}
				item.GetComponent<SongInfoItem> ().OnClick ();
				break;
			case "play":
				composer.OnPlayFromBeginingClick ();
				break;
			case "playcur":
				composer.OnPlayAtCurrentClick ();
				break;
			case "publish":
				composer.OnPublishMidiClick ();
				// The artist is typed only after the dialog opens, so it replaces the name
				// PublishController.Setup put there; the dialog closes only if the upload callback
				// reports success.
				artistInput.value = arg;
				publish.OnPublishClick ();
				break;
			case "closepublish":
				composer.OnClosePublishDialog ();
				break;
			case "closenotice":
				composer.OnCloseNoticeDialog ();
				break;
			case "back":
				composer.OnBackButton ();
				break;
			case "wait":
				// Seconds are parsed with the invariant culture, so "0.5" reads the same under
				// every locale.
				Engine.Run (float.Parse (arg, CultureInfo.InvariantCulture));
				break;
			case "pause":
				Engine.Pause (true);
				break;
			case "resume":
				Engine.Pause (false);
				break;
			default:
				Console.WriteLine ("unknown command: " + words [0]);
				break;
			}
		} catch (Exception e) {
			// Exceptions are logged rather than thrown, so the input loop goes on, and the frame
			// below still runs after a failed command.
			Debug.LogException (e);
		}
		Engine.Frame ();
	}

	public string Show () {
		StringBuilder screen = new StringBuilder ();
		screen.AppendLine ("tempo " + tempoLabel.text + " | song " + songNameInput.value + " | " + octaveLabel.text + " | play " + playButton.spriteName + " | play here " + playHereButton.spriteName);
		screen.AppendLine ("current row " + composer.curRowIdx + " | add row " + composer.curAddRowIdx);
		// Only active pool rows are printed, in pool order, each with its rowIdx.
		foreach (NodeGroupManager row in rows.Where (r => r.gameObject.activeSelf)) {
			screen.AppendLine ("row " + row.rowIdx + ": " + row.GetComponent<UILabel> ().text);
		}
		if (tempo.gameObject.activeSelf) {
			screen.AppendLine ("tempo dialog: " + tempoInput.value);
		}
		if (publish.gameObject.activeSelf) {
			screen.AppendLine ("publish dialog: " + artistInput.value);
		}
		// The title label itself stays active, so this checks activeInHierarchy, which turns false
		// while its parent dialog is hidden.
		if (noticeTitle.gameObject.activeInHierarchy) {
			screen.AppendLine ("notice: " + noticeTitle.text + " - " + noticeContent.text);
		}
		// The song container sits under the song list dialog, so it counts as shown only while
		// that dialog is active.
		if (songContainer.activeInHierarchy) {
			screen.AppendLine ("song list: " + string.Join (", ", SongItems ().Select (s => s.GetComponent<UILabel> ().text)));
		}
		string scene = UnityEngine.SceneManagement.SceneManager.loadedScene;
		if (scene != null) {
			screen.AppendLine ("scene " + scene + " (" + SingletonMono<SceneManager>.Instance.homeSceneGroup + "), " + UnityEngine.Screen.orientation);
		}
		return screen.ToString ();
	}
}
