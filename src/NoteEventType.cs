/// <summary>
/// Off comes before On, so at one row a note's end sorts before a new start.
/// </summary>
public enum NoteEventType {
	Off,
	On
}
