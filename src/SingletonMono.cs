using UnityEngine;

namespace Evvezo.Utils {
	/// <summary>
	/// Base of the scene's single scripts: Instance is the scene's object of type T, else a new
	/// GameObject holding T.
	/// </summary>
	public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour {
		static T instance;

		public static T Instance {
			get {
				if (instance == null) {
					instance = FindObjectOfType<T> ();
					if (instance == null) {
						instance = new GameObject (typeof(T).Name).AddComponent<T> ();
					}
				}
				return instance;
			}
		}
	}
}
