using UnityEngine;

namespace Evvezo.PianoChallenge {
	/// <summary>
	/// The game's menu bar.
	/// </summary>
	public class MainMenu : MonoBehaviour {
		public void SetMenuState (MainMenuState state) {
			gameObject.SetActive (state != MainMenuState.HideAll);
		}
	}
}
