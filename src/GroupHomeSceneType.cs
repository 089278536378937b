/// <summary>
/// The group of the home scene to open on.
/// </summary>
public enum GroupHomeSceneType {
	SongList
}
