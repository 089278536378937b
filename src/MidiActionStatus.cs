/// <summary>
/// Marks whether a MIDI action succeeded or failed.
/// </summary>
public enum MidiActionStatus {
	Success,
	Failed
}
