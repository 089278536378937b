using System.IO;
using UnityEngine;

namespace Evvezo.Utils {
	/// <summary>
	/// Keeps objects as JSON files in the persistent data folder.
	/// </summary>
	public static class FileUtilities {
		public static void SerializeObjectToFile<T> (T obj, string fileName) {
			File.WriteAllText (Path.Combine (Application.persistentDataPath, fileName), JsonUtility.ToJson (obj));
		}

		/// <summary>
		/// Null when there is no such file.
		/// </summary>
		public static T DeserializeObjectFromFile<T> (string fileName) where T : class {
			string path = Path.Combine (Application.persistentDataPath, fileName);
			if (!File.Exists (path)) {
				return null;
			}
			return JsonUtility.FromJson<T> (File.ReadAllText (path));
		}
	}
}
