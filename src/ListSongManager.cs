using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Evvezo.PianoChallenge;
/// <summary>
/// Popup listing the .mid files in the save folder.
/// </summary>
public class ListSongManager : MonoBehaviour {
	[SerializeField]
	SongInfoItem prefabSong;
	[SerializeField]
	GameObject songContainer;
	[SerializeField]
	UIGrid uiGrid;

	[SerializeField]
	List<SongInfoItem> listSongFiles;

	void Start () {
		
	}

	void Update () {

	}

	public void Setup(){
		if (listSongFiles == null) {
			listSongFiles = new List<SongInfoItem> ();
		}

		// Items from a previous open are destroyed first so reopening does not duplicate entries;
		// they leave the grid at once, as Destroy takes effect only at the end of the frame.
		if (listSongFiles.Count > 0) {
			for (int i = 0; i < listSongFiles.Count; i++) {
				listSongFiles[i].transform.SetParent (null);
				Destroy (listSongFiles[i].gameObject);	
			}

			listSongFiles.Clear ();
		}

		DirectoryInfo dirInfo = new DirectoryInfo (FileSystem.SavePath(string.Empty));
		// Only the top folder is searched; the order is whatever GetFiles returns.
		FileInfo[] listFile = dirInfo.GetFiles ("*.mid");

		foreach (FileInfo file in listFile) {
			SongInfoItem songInfo = Instantiate (prefabSong);
            songInfo.Setup (file.Name);
            songInfo.transform.SetParent (songContainer.transform);
            songInfo.transform.localPosition = Vector3.zero;
            songInfo.transform.localScale = Vector3.one;

            listSongFiles.Add (songInfo);
		}

		uiGrid.Reposition ();
	}
}
