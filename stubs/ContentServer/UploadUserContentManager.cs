// Stand-in for the game's content server client: instead of uploading, it keeps each cover it gets as
// JSON in uploads/<song>.json under the persistent data folder.
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class EachCoverData {
	public string user_id;
	public string user_name;
	public string country_code;
	public string song;
	public string artist;
	/// <summary>The MIDI file as base64.</summary>
	public string data;
	public int max_bpm;
	public int tick_per_tile;
	public int priority;
}

public class UploadUserContentManager {
	public static UploadUserContentManager Instance { get; } = new UploadUserContentManager ();

	/// <summary>Answers true when the cover was kept, false when it could not be.</summary>
	public void UploadUserContent (EachCoverData cover, Action<bool> callBack) {
		bool kept = true;
		try {
			string folder = Path.Combine (Application.persistentDataPath, "uploads");
			Directory.CreateDirectory (folder);
			File.WriteAllText (Path.Combine (folder, cover.song + ".json"), JsonUtility.ToJson (cover));
		} catch (IOException) {
			kept = false;
		}
		callBack (kept);
	}
}
