/*
 * Menu bar state: MainMenu.SetMenuState hides the bar only for HideAll.
 */
namespace Evvezo.PianoChallenge {
	public enum MainMenuState {
		HideAll
	}
}
