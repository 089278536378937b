using Evvezo.Utils;

namespace Evvezo.PianoChallenge {
	/// <summary>
	/// Moves between the game's scenes and remembers the group the home scene opens on.
	/// </summary>
	public class SceneManager : SingletonMono<SceneManager> {
		public MainMenu MainMenu;
		public GroupHomeSceneType homeSceneGroup;

		/// <summary>
		/// No caller shows what the last argument means, so it is not used.
		/// </summary>
		public void OpenScene (string sceneName, GroupHomeSceneType group, bool unusedFlag) {
			homeSceneGroup = group;
			UnityEngine.SceneManagement.SceneManager.LoadScene (sceneName);
		}
	}
}
