/*
 * Holds one note event: a line number, a note name and an event type. CompareTo orders events by
 * line, then by event type.
 */
using System;
using UnityEngine;

public class NoteLineEvent {
	public int lineNum;
	public string noteName;
	public NoteEventType eventType;

	public NoteLineEvent(int _lineNum, string _noteName, NoteEventType _eventType) {
		lineNum = _lineNum;
		noteName = _noteName;
		eventType = _eventType;
	}
		
	public int CompareTo(NoteLineEvent p) {
		int num = lineNum.CompareTo (p.lineNum);
		if (num == 0) {
			return eventType.CompareTo (p.eventType);
		}
		return num;
	}
}
