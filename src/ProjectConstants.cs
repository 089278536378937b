/// <summary>
/// Scene names kept as constants, for opening scenes by name.
/// </summary>
public static class ProjectConstants {
	public static class Scenes {
		public const string HomeUI = "HomeUI";
	}
}
