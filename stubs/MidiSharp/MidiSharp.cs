// Replacement for the MIDI library the song model imports (MidiSharp namespaces): a sequence of
// tracks of events with delta times. Save and Open hand on to NAudio.Midi, turning deltas into
// absolute times and back. Note names are C, C#, D ... B plus octave: "C5" is 60.
using System;
using System.Collections.Generic;
using System.IO;
using MidiSharp.Events;
using MidiSharp.Events.Meta;
using MidiSharp.Events.Meta.Text;
using MidiSharp.Events.Voice;
using MidiSharp.Events.Voice.Note;
using NA = NAudio.Midi;

namespace MidiSharp {
	public enum Format { Zero, One, Two }

	public enum GeneralMidiInstrument : byte { AcousticGrandPiano = 0 }

	public enum Controller : byte { Volume = 7, Pan = 10, HoldPedal = 64, EffectsLevel = 91, AllControllersOff = 121 }

	public class MidiTrack {
		public List<MidiEvent> Events { get; } = new List<MidiEvent> ();
	}

	public class MidiSequence {
		public MidiSequence (Format format, int division) {
			Format = format;
			Division = division;
		}

		public Format Format { get; }
		/// <summary>Ticks per quarter note.</summary>
		public int Division { get; }
		public List<MidiTrack> Tracks { get; } = new List<MidiTrack> ();

		public void Save (Stream outputStream) {
			NA.MidiEventCollection collection = new NA.MidiEventCollection ((int)Format, Division);
			foreach (MidiTrack track in Tracks) {
				List<NA.MidiEvent> events = new List<NA.MidiEvent> ();
				long absoluteTime = 0;
				foreach (MidiEvent e in track.Events) {
					absoluteTime += e.DeltaTime;
					events.Add (e.ToNAudio (absoluteTime));
				}
				collection.AddTrack (events);
			}
			NA.MidiFile.Export (outputStream, collection);
		}

		/// <summary>
		/// Events of kinds this replacement does not model are left out; their delta time goes to
		/// the next event kept.
		/// </summary>
		public static MidiSequence Open (Stream inputStream) {
			NA.MidiFile file = new NA.MidiFile (inputStream, false);
			MidiSequence sequence = new MidiSequence ((Format)file.FileFormat, file.DeltaTicksPerQuarterNote);
			for (int i = 0; i < file.Tracks; i++) {
				MidiTrack track = new MidiTrack ();
				long delta = 0;
				foreach (NA.MidiEvent e in file.Events [i]) {
					delta += e.DeltaTime;
					MidiEvent kept = FromNAudio (e, delta);
					if (kept != null) {
						track.Events.Add (kept);
						delta = 0;
					}
				}
				sequence.Tracks.Add (track);
			}
			return sequence;
		}

		static MidiEvent FromNAudio (NA.MidiEvent e, long delta) {
			byte channel = (byte)(e.Channel - 1);
			NA.NoteEvent note = e as NA.NoteEvent;
			if (note != null && e.CommandCode == NA.MidiCommandCode.NoteOn) {
				return new OnNoteVoiceMidiEvent (delta, channel, (byte)note.NoteNumber, (byte)note.Velocity);
			}
			if (note != null && e.CommandCode == NA.MidiCommandCode.NoteOff) {
				return new OffNoteVoiceMidiEvent (delta, channel, (byte)note.NoteNumber, (byte)note.Velocity);
			}
			NA.TempoEvent tempo = e as NA.TempoEvent;
			if (tempo != null) {
				return new TempoMetaMidiEvent (delta, tempo.MicrosecondsPerQuarterNote);
			}
			NA.TimeSignatureEvent signature = e as NA.TimeSignatureEvent;
			if (signature != null) {
				return new TimeSignatureMetaMidiEvent (delta, (byte)signature.Numerator, (byte)signature.Denominator, (byte)signature.TicksInMetronomeClick, (byte)signature.No32ndNotesInQuarterNote);
			}
			NA.TextEvent text = e as NA.TextEvent;
			if (text != null && text.MetaEventType == NA.MetaEventType.SequenceTrackName) {
				return new SequenceTrackNameTextMetaMidiEvent (delta, text.Text);
			}
			NA.PatchChangeEvent patch = e as NA.PatchChangeEvent;
			if (patch != null) {
				return new ProgramChangeVoiceMidiEvent (delta, channel, (GeneralMidiInstrument)patch.Patch);
			}
			NA.ControlChangeEvent control = e as NA.ControlChangeEvent;
			if (control != null) {
				return new ControllerVoiceMidiEvent (delta, channel, (Controller)control.Controller, (byte)control.ControllerValue);
			}
			if (NA.MidiEvent.IsEndTrack (e)) {
				return new EndOfTrackMetaMidiEvent (delta);
			}
			// Any other kind of event gives null and is dropped by Open. MidiSharp itself keeps
			// such events as its own system-exclusive or unknown meta event types.
			return null;
		}
	}
}

namespace MidiSharp.Events {
	public abstract class MidiEvent {
		static readonly string[] noteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

		protected MidiEvent (long deltaTime) {
			DeltaTime = deltaTime;
		}

		/// <summary>Ticks since the previous event of the track.</summary>
		public long DeltaTime { get; set; }

		/// <summary>Octave * 12 + semitone: "C5" is 60, "A#4" is 58.</summary>
		public static byte GetNoteValue (string noteName) {
			int split = noteName.Length > 1 && noteName [1] == '#' ? 2 : 1;
			int semitone = Array.IndexOf (noteNames, noteName.Substring (0, split));
			if (semitone < 0) {
				throw new ArgumentException ("Not a note name: " + noteName);
			}
			return (byte)(int.Parse (noteName.Substring (split)) * 12 + semitone);
		}

		internal abstract NA.MidiEvent ToNAudio (long absoluteTime);
	}
}

namespace MidiSharp.Events.Meta {
	public class TimeSignatureMetaMidiEvent : MidiEvent {
		readonly byte numerator, denominator, midiClocksPerClick, numberOfNotated32nds;

		/// <summary>The denominator is a power of two: 2 is a quarter note.</summary>
		public TimeSignatureMetaMidiEvent (long deltaTime, byte numerator, byte denominator, byte midiClocksPerClick, byte numberOfNotated32nds) : base (deltaTime) {
			this.numerator = numerator;
			this.denominator = denominator;
			this.midiClocksPerClick = midiClocksPerClick;
			this.numberOfNotated32nds = numberOfNotated32nds;
		}

		internal override NA.MidiEvent ToNAudio (long absoluteTime) {
			return new NA.TimeSignatureEvent (absoluteTime, numerator, denominator, midiClocksPerClick, numberOfNotated32nds);
		}
	}

	public class TempoMetaMidiEvent : MidiEvent {
		public TempoMetaMidiEvent (long deltaTime, int value) : base (deltaTime) {
			Value = value;
		}

		/// <summary>Microseconds per quarter note.</summary>
		public int Value { get; }

		internal override NA.MidiEvent ToNAudio (long absoluteTime) {
			return new NA.TempoEvent (Value, absoluteTime);
		}
	}

	public class EndOfTrackMetaMidiEvent : MidiEvent {
		public EndOfTrackMetaMidiEvent (long deltaTime) : base (deltaTime) {
		}

		internal override NA.MidiEvent ToNAudio (long absoluteTime) {
			return new NA.MetaEvent (NA.MetaEventType.EndTrack, 0, absoluteTime);
		}
	}
}

namespace MidiSharp.Events.Meta.Text {
	public class SequenceTrackNameTextMetaMidiEvent : MidiEvent {
		readonly string text;

		public SequenceTrackNameTextMetaMidiEvent (long deltaTime, string text) : base (deltaTime) {
			this.text = text;
		}

		internal override NA.MidiEvent ToNAudio (long absoluteTime) {
			return new NA.TextEvent (text, NA.MetaEventType.SequenceTrackName, absoluteTime);
		}
	}
}

namespace MidiSharp.Events.Voice {
	/// <summary>Channels are 0-15 here; NAudio numbers them 1-16.</summary>
	public class ProgramChangeVoiceMidiEvent : MidiEvent {
		readonly byte channel;
		readonly GeneralMidiInstrument instrument;

		public ProgramChangeVoiceMidiEvent (long deltaTime, byte channel, GeneralMidiInstrument instrument) : base (deltaTime) {
			this.channel = channel;
			this.instrument = instrument;
		}

		internal override NA.MidiEvent ToNAudio (long absoluteTime) {
			return new NA.PatchChangeEvent (absoluteTime, channel + 1, (int)instrument);
		}
	}

	public class ControllerVoiceMidiEvent : MidiEvent {
		readonly byte channel, value;
		readonly Controller controller;

		public ControllerVoiceMidiEvent (long deltaTime, byte channel, Controller controller, byte value) : base (deltaTime) {
			this.channel = channel;
			this.controller = controller;
			this.value = value;
		}

		internal override NA.MidiEvent ToNAudio (long absoluteTime) {
			return new NA.ControlChangeEvent (absoluteTime, channel + 1, (NA.MidiController)controller, value);
		}
	}
}

namespace MidiSharp.Events.Voice.Note {
	public abstract class NoteVoiceMidiEvent : MidiEvent {
		readonly byte channel;
		readonly NA.MidiCommandCode command;

		protected NoteVoiceMidiEvent (long deltaTime, byte channel, byte note, byte velocity, NA.MidiCommandCode command) : base (deltaTime) {
			this.channel = channel;
			this.command = command;
			Note = note;
			Velocity = velocity;
		}

		public byte Note { get; }
		public byte Velocity { get; }

		internal override NA.MidiEvent ToNAudio (long absoluteTime) {
			return new NA.NoteEvent (absoluteTime, channel + 1, command, Note, Velocity);
		}
	}

	public class OnNoteVoiceMidiEvent : NoteVoiceMidiEvent {
		public OnNoteVoiceMidiEvent (long deltaTime, byte channel, string note, byte velocity) : this (deltaTime, channel, GetNoteValue (note), velocity) {
		}

		public OnNoteVoiceMidiEvent (long deltaTime, byte channel, byte note, byte velocity) : base (deltaTime, channel, note, velocity, NA.MidiCommandCode.NoteOn) {
		}
	}

	public class OffNoteVoiceMidiEvent : NoteVoiceMidiEvent {
		public OffNoteVoiceMidiEvent (long deltaTime, byte channel, string note, byte velocity) : this (deltaTime, channel, GetNoteValue (note), velocity) {
		}

		public OffNoteVoiceMidiEvent (long deltaTime, byte channel, byte note, byte velocity) : base (deltaTime, channel, note, velocity, NA.MidiCommandCode.NoteOff) {
		}
	}
}
