using System.IO;
using UnityEngine;

namespace Evvezo.PianoChallenge {
	/// <summary>
	/// Where the game keeps its files.
	/// </summary>
	public static class FileSystem {
		/// <summary>
		/// The file in the persistent data folder; an empty name gives the folder itself.
		/// </summary>
		public static string SavePath (string fileName) {
			return Path.Combine (Application.persistentDataPath, fileName);
		}
	}
}
