/*
 * Keeps a piano-roll song as a list of text rows, edits it, converts it to and from a two-track
 * MIDI file, publishes it and plays it back. Each row stands for noteDivision ticks and holds
 * comma-separated items "name:octave:length". A positive length marks the row a note starts on,
 * and 0 marks each later row the note is held through. The editing methods keep start and
 * continuation items in step, CreateSequence turns the rows into a full track plus a reduced track
 * of top notes, and OpenMidiFile rebuilds the rows from the first track of a file. Tempo,
 * noteDivision and durationOfBlackNote are shared by export, import, publishing and the playback
 * coroutine, so the publish data reads durationOfBlackNote only after export has set it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvezo.PianoChallenge;
using Evvezo.Utils;
using MidiSharp;
using MidiSharp.Events;
using MidiSharp.Events.Meta;
using MidiSharp.Events.Meta.Text;
using MidiSharp.Events.Voice;
using MidiSharp.Events.Voice.Note;
using MusicComposer;
using UnityEngine;

/// <summary>
/// Holds the editor's song state. The property setters below raise their change callback only when
/// the new value differs from the stored one, so assigning the same value twice notifies listeners
/// once.
/// </summary>
public class MidiGengerator : SingletonMono<MidiGengerator>
{
    /// <summary>
    /// Rows in the format above: a C held for two rows from row 3 gives row 3 "C:4:2" and row 4
    /// "C:4:0". An empty string is a blank row, and InitNewListNote or the add methods create the
    /// list when it is null.
    /// </summary>
    public List<string> listLineNotes;

    private int _tempo;

    /// <summary>
    /// Beats per minute. CreateMusicTrack1 writes it as 60000000 / tempo microseconds per quarter
    /// note, and OpenMidiFile reads it back the same way.
    /// </summary>
    public int tempo
    {
        get { return _tempo; }
        set
        {
            if (value != _tempo)
            {
                _tempo = value;
                if (OnTempoChanged != null)
                    OnTempoChanged();
            }
        }
    }
    public System.Action OnTempoChanged;

    private int _noteDivision;

    /// <summary>
    /// Ticks per row. CreateSequence sets the file's division to four times this value, so with 240
    /// a quarter note is 960 ticks and each row is a quarter of a beat.
    /// </summary>
    public int noteDivision
    {
        get { return _noteDivision; }
        set
        {
            if (value != _noteDivision)
            {
                _noteDivision = value;
                if (OnNoteDivisionChanged != null)
                    OnNoteDivisionChanged();
            }
        }
    }
    public System.Action OnNoteDivisionChanged;

    private string _songName;

    public string songName
    {
        get { return _songName; }
        set
        {
            if (value != _songName)
            {
                _songName = value;
                if (OnSongNameChanged != null)
                    OnSongNameChanged();
            }
        }
    }
    public System.Action OnSongNameChanged;

    private string _artistName;

    public string artistName
    {
        get { return _artistName; }
        set
        {
            if (value != _artistName)
            {
                _artistName = value;
                if (OnArtistNameChanged != null)
                    OnArtistNameChanged();
            }
        }
    }
    public System.Action OnArtistNameChanged;

    /// <summary>
    /// Most frequent note length, in rows, among the top notes picked by CreateMusicTrack2. It is
    /// set each time a sequence is built, reset to 1 when a file is opened, and multiplied by
    /// noteDivision for tick_per_tile when publishing.
    /// </summary>
    public int durationOfBlackNote;

    /// <summary>
    /// Raised by the playback coroutine after each row, with the index of the next row to be read.
    /// </summary>
    public System.Action<int> OnUpdatePlaySound;

    private bool _isSoundPlaying;

    public bool isSoundPlaying
    {
        get { return _isSoundPlaying; }
        set
        {
            if (value != _isSoundPlaying)
            {
                _isSoundPlaying = value;
                if (OnChangedPlayStatus != null)
                    OnChangedPlayStatus();
            }
        }
    }
    public System.Action OnChangedPlayStatus;

    /// <summary>
    /// Handle of the running playback coroutine, kept so StopSound can stop it.
    /// </summary>
    private Coroutine lastPlaySoundRoutine;

    /// <summary>
    /// Ratio between two adjacent semitones in equal temperament, about 1.0595.
    /// </summary>
    float audioNoteScale = Mathf.Pow(2, 1 / 12.0f);

    /// <summary>
    /// The backing fields start at 0 or null, so each of the four property assignments here raises
    /// its change callback once.
    /// </summary>
    private void Start()
    {
        tempo = 120;
        noteDivision = 240;
        songName = "Composer.mid";
        artistName = "Unknown";
        durationOfBlackNote = 1;
    }

    /// <summary>
    /// Joins name and octave, for example "C" and "4" into "C4", and lets MidiEvent.GetNoteValue
    /// turn that into a MIDI note number for the AudioManager.
    /// </summary>
    public void PlayANote(string noteName, string octave)
    {
        SingletonMono<AudioManager>.Instance.PlaySound(MidiEvent.GetNoteValue(noteName + octave), 1f);
    }

    #region List note data

    /// <summary>
    /// Empties the rows in place, creating the list first if needed.
    /// </summary>
    public void InitNewListNote()
    {
        if (listLineNotes == null)
            listLineNotes = new List<string>();
        listLineNotes.Clear();
    }

    /// <summary>
    /// Writes a note of length rows starting at row idx. idx may equal Count to append a row; any
    /// larger idx fails. Appending with an empty noteName adds a blank row. An empty noteName at an
    /// existing row changes nothing and still returns Success, which OpenMidiFile relies on when it
    /// pads rows.
    /// </summary>
    public MidiActionStatus AddNoteAtIndex(int idx, string noteName, int octave, int length = 1)
    {
        if (listLineNotes == null)
            listLineNotes = new List<string>();
        if (idx > listLineNotes.Count)
        {
            Debug.LogError("Error: out of list line notes");
            return MidiActionStatus.Failed;
        }
        string noteNameFull = string.Empty;
        if (!string.IsNullOrEmpty(noteName))
        {
            noteNameFull = noteName + ":" + octave;
        }
        // In the appending case the start item goes on a new row, and each continuation row is
        // appended after it, because every AddDummyNoteAtIndex call here sees idx + i equal to the
        // new Count.
        if (idx == listLineNotes.Count)
        {
            if (string.IsNullOrEmpty(noteNameFull))
            {
                listLineNotes.Add(string.Empty);
            }
            else
            {
                listLineNotes.Add(noteNameFull + ":" + length);
                if (length > 1)
                {
                    for (int i = 1; i < length; i++)
                    {
                        AddDummyNoteAtIndex(idx + i, noteName, octave);
                    }
                }
            }
        }
        else
        {
            if (string.IsNullOrEmpty(noteNameFull))
            {
                return MidiActionStatus.Success;
            }
            string holdNoteList = listLineNotes[idx];

            // The duplicate test is a substring match on "name:octave", so any item of the same
            // pitch in this row, start or continuation, blocks the add.
            if (holdNoteList.Contains(noteNameFull))
            {
                Debug.LogWarningFormat("Warning: note {0} have already exist at row {1}.", noteNameFull, idx);
                return MidiActionStatus.Failed;
            }

            // Appending ",item" and then trimming commas handles both cases: a blank row ""
            // becomes "E:4:1", and "G:4:1" becomes "G:4:1,E:4:1".
            holdNoteList += "," + noteNameFull + ":" + length;
            holdNoteList = holdNoteList.Trim(new char[] {','});
            listLineNotes.RemoveAt(idx);
            listLineNotes.Insert(idx, holdNoteList);

            // Continuation items go on the following rows, either merged into existing rows or
            // appended at the end. If one of them fails, for example because the pitch is already
            // held there, the failure is logged there and this method still returns Success.
            if (length > 1)
            {
                for (int i = 1; i < length; i++)
                {
                    AddDummyNoteAtIndex(idx + i, noteName, octave);
                }
            }
        }
        return MidiActionStatus.Success;
    }

    // 1 unit note in note division = 1 line in list note UI

    private MidiActionStatus AddDummyNoteAtIndex(int idx, string noteName, int octave)
    {
        // Writes a continuation item "name:octave:0" on row idx. It follows the same append, merge
        // and duplicate rules as AddNoteAtIndex but never adds further rows.
        if (listLineNotes == null)
            listLineNotes = new List<string>();
        if (idx > listLineNotes.Count)
        {
            Debug.LogError("Error: out of list line notes");
            return MidiActionStatus.Failed;
        }
        string noteNameFull = string.Empty;
        if (!string.IsNullOrEmpty(noteName))
        {
            noteNameFull = noteName + ":" + octave;
        }
        if (idx == listLineNotes.Count)
        {
            if (string.IsNullOrEmpty(noteNameFull))
            {
                listLineNotes.Add(string.Empty);
            }
            else
            {
                listLineNotes.Add(noteNameFull + ":0");
            }
        }
        else
        {
            if (string.IsNullOrEmpty(noteNameFull))
            {
                return MidiActionStatus.Success;
            }
            string holdNoteList = listLineNotes[idx];

            if (holdNoteList.Contains(noteNameFull))
            {
                Debug.LogWarningFormat("Warning: note {0} have already exist", noteNameFull);
                return MidiActionStatus.Failed;
            }

            holdNoteList += "," + noteNameFull + ":0";
            holdNoteList = holdNoteList.Trim(new char[] {','});
            listLineNotes.RemoveAt(idx);
            listLineNotes.Insert(idx, holdNoteList);
        }
        return MidiActionStatus.Success;
    }

    /// <summary>
    /// Walks upward from row idx - 1 to the row where the note of this pitch starts. It returns
    /// that row and sets length to its length, or returns -1 and leaves length unchanged. The walk
    /// stops at the first row without the pitch, so a run must be unbroken. For example, rows 5
    /// "E:4:3", 6 "E:4:0" and 7 "E:4:0" with idx 8 check rows 7 and 6 (length 0), then return 5
    /// with length 3. Row idx itself is never checked, and idx 0 returns -1 at once.
    /// </summary>
    public int FindRealNoteIdx(int idx, string noteName, int octave, ref int length)
    {
        if (listLineNotes == null)
        {
            Debug.LogError("Error: list line notes is null");
            return -1;
        }
        if (idx > listLineNotes.Count)
        {
            Debug.LogError("Error: out of list line notes");
            return -1;
        }
        string noteNameFull = string.Empty;
        if (!string.IsNullOrEmpty(noteName))
        {
            noteNameFull = noteName + ":" + octave;
        }
        if (string.IsNullOrEmpty(noteNameFull))
        {
            Debug.LogError("Error: empty finding note");
            return -1;
        }

        for (int i = (idx - 1); i >= 0; i--)
        {
            string holdRow = listLineNotes[i];
            if (!holdRow.Contains(noteNameFull))
            // if there is no more note founded
            {
                return -1;
            }
            string[] holdNotes = holdRow.Split(',');
            foreach (var holdNoteName in holdNotes)
            {
                if (holdNoteName.Contains(noteNameFull))
                {
                    // Field [2] of "name:octave:length" is the length. A value of 0 means
                    // continuation, so the search keeps going up.
                    int holdLength = int.Parse(holdNoteName.Split(':')[2]);
                    if (holdLength > 0)
                    {
                        length = holdLength;
                        return i;
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// idx must be a continuation or a row just below the note's run, because FindRealNoteIdx
    /// searches from idx - 1. The start row's length grows by `length`, and continuation items are
    /// written on the rows after the note's end. For example, a start of "E:4:2" at row 5
    /// extended at idx 6 or 7 by 1 becomes "E:4:3", and row 7 gains "E:4:0".
    /// </summary>
    public MidiActionStatus IncreaseNoteLengthAtIndex(int idx, string noteName, int octave, int length = 1)
    {
        if (listLineNotes == null)
            listLineNotes = new List<string>();
        if (idx > listLineNotes.Count)
        {
            Debug.LogError("Error: out of list line notes");
            return MidiActionStatus.Failed;
        }
        string noteNameFull = string.Empty;
        if (!string.IsNullOrEmpty(noteName))
        {
            noteNameFull = noteName + ":" + octave;
        }
        if (string.IsNullOrEmpty(noteNameFull))
        {
            Debug.LogError("Error: empty changing note");
            return MidiActionStatus.Failed;
        }

        int holdRealNoteLength = -1;
        int holdRealNoteIdx = FindRealNoteIdx(idx, noteName, octave, ref holdRealNoteLength);

        if (holdRealNoteIdx < 0)
        {
            Debug.LogError("Error: real idx note is not found");
            return MidiActionStatus.Failed;
        }

        // Rebuilds the start row item by item, adding length to the matching item and copying the
        // others unchanged.
        string holdNoteList = listLineNotes[holdRealNoteIdx];
        string[] holdNotesData = holdNoteList.Split(',');
        string changedNoteList = string.Empty;
        foreach (var holdNoteData in holdNotesData)
        {
            if (!holdNoteData.Contains(noteNameFull))
            {
                // don't have note name, don't change
                changedNoteList += "," + holdNoteData;
            }
            else
            {
                // have noteName, change length
                string holdNoteName = holdNoteData.Split(':')[0];
                string holdNoteOctave = holdNoteData.Split(':')[1];

                int holdLength = int.Parse(holdNoteData.Split(':')[2]);

                holdLength += length;

                changedNoteList += "," + holdNoteName + ":" + holdNoteOctave + ":" + holdLength;
            }
        }
        changedNoteList = changedNoteList.Trim(new char[] {','});
        listLineNotes.RemoveAt(holdRealNoteIdx);
        listLineNotes.Insert(holdRealNoteIdx, changedNoteList);

        // New continuation rows begin right after the old end, at holdRealNoteIdx plus the old
        // length. When that index equals Count, each call appends one row, so the next index again
        // equals Count.
        for (int i = 0; i < length; i++)
        {
            AddDummyNoteAtIndex(holdRealNoteIdx + holdRealNoteLength + i, noteName, octave);
        }

        return MidiActionStatus.Success;
    }

    /// <summary>
    /// Removes the whole run of a pitch that touches row idx. A start item (length &gt; 0) clears
    /// rows idx to idx + length - 1; a continuation item first looks up its start with
    /// FindRealNoteIdx and clears the run from there. For example, rows 5 "E:4:3", 6 "E:4:0,G:4:1"
    /// and 7 "E:4:0" with idx 6 clear E from rows 5 to 7 and leave row 6 as "G:4:1".
    /// </summary>
    public MidiActionStatus RemoveNoteAtIndex(int idx, string noteName, int octave)
    {
        if (listLineNotes == null)
        {
            Debug.LogError("Error: list line notes is null");
            return MidiActionStatus.Failed;
        }
        if (idx > listLineNotes.Count)
        {
            Debug.LogError("Error: out of list line notes");
            return MidiActionStatus.Failed;
        }
        if (string.IsNullOrEmpty(noteName))
        {
            Debug.LogError("Error: remove empty note");
            return MidiActionStatus.Failed;
        }
        string noteNameFull = noteName + ":" + octave;
        string holdNoteList = listLineNotes[idx];

        if (!holdNoteList.Contains(noteNameFull))
        {
            Debug.LogWarningFormat("Warning: note {0} does not exist at row {1}.", noteNameFull, idx);
            return MidiActionStatus.Failed;
        }

        string[] holdNotesData = holdNoteList.Split(',');
        // changedNoteList is built from the row as it was read above, before the run is cleared,
        // and holds every item except this pitch.
        string changedNoteList = string.Empty;
        foreach (var holdNoteData in holdNotesData)
        {
            if (!holdNoteData.Contains(noteNameFull))
            {
                changedNoteList += "," + holdNoteData;
            }
            else
            {
                int length = int.Parse(holdNoteData.Split(':')[2]);
                int holdIdx = idx;
                if (length <= 0)
                // try to find real first idx
                {
                    // When no start is found, length keeps its parsed 0, so the loop below clears
                    // nothing and row idx loses the item only through the final write.
                    holdIdx = FindRealNoteIdx(idx, noteName, octave, ref length);
                }
                for (int i = 0; i < length; i++)
                {
                    RemoveAnyNoteAtIndex(holdIdx + i, noteName, octave);
                }
            }
        }
        changedNoteList = changedNoteList.Trim(new char[] {','});
        // The final write agrees with the loop above, which drops only items of this pitch and
        // leaves the other items of row idx as they are in changedNoteList.
        listLineNotes.RemoveAt(idx);
        listLineNotes.Insert(idx, changedNoteList);

        return MidiActionStatus.Success;
    }

    /// <summary>
    /// Drops every item of the given pitch from one row, whatever its length, without looking up
    /// the rest of the run. RemoveNoteAtIndex calls it for each row of a run.
    /// </summary>
    private MidiActionStatus RemoveAnyNoteAtIndex(int idx, string noteName, int octave)
    {
        if (listLineNotes == null)
        {
            Debug.LogError("Error: list line notes is null");
            return MidiActionStatus.Failed;
        }
        if (idx > listLineNotes.Count)
        {
            Debug.LogError("Error: out of list line notes");
            return MidiActionStatus.Failed;
        }
        if (string.IsNullOrEmpty(noteName))
        {
            Debug.LogError("Error: remove empty note");
            return MidiActionStatus.Failed;
        }
        string noteNameFull = noteName + ":" + octave;
        string holdNoteList = listLineNotes[idx];

        if (!holdNoteList.Contains(noteNameFull))
        {
            Debug.LogWarningFormat("Warning: note {0} does not exist at row {1}.", noteNameFull, idx);
            return MidiActionStatus.Failed;
        }

        string[] holdNotesData = holdNoteList.Split(',');
        string changedNoteList = string.Empty;
        foreach (var holdNoteData in holdNotesData)
        {
            if (!holdNoteData.Contains(noteNameFull))
            {
                changedNoteList += "," + holdNoteData;
            }
        }
        changedNoteList = changedNoteList.Trim(new char[] {','});
        listLineNotes.RemoveAt(idx);
        listLineNotes.Insert(idx, changedNoteList);

        return MidiActionStatus.Success;
    }

    /// <summary>
    /// Deletes row idx and shifts all later rows up by one. Every note touching the row is first
    /// removed over its whole run, so no continuation rows are left at a wrong offset after the
    /// shift. Unlike the other methods, this one requires idx to be below Count.
    /// </summary>
    public MidiActionStatus RemoveLineAtIndex(int idx)
    {
        if (listLineNotes == null)
        {
            Debug.LogError("Error: list line notes is null");
            return MidiActionStatus.Failed;
        }
        if (idx >= listLineNotes.Count)
        {
            Debug.LogError("Error: out of list line notes");
            return MidiActionStatus.Failed;
        }
        string noteList = listLineNotes[idx];
        if (!string.IsNullOrEmpty(noteList))
        {
            string[] notesData = noteList.Split(',');
            if (listLineNotes.Count > 0)
            {
                // Iterates the items as they were read before any removal. Removing one item's run
                // leaves the other items of the row in place.
                foreach (var noteData in notesData)
                {
                    string noteName = noteData.Split(':')[0];
                    int octave = int.Parse(noteData.Split(':')[1]);
                    RemoveNoteAtIndex(idx, noteName, octave);
                }
            }
        }
        listLineNotes.RemoveAt(idx);

        return MidiActionStatus.Success;
    }

    #endregion

    #region Save - Publish data

    public void GenListNotesToMidiFile()
    {
        // Nothing is saved when there are no rows or every row is blank.
        if (listLineNotes == null || (listLineNotes != null && listLineNotes.All(string.IsNullOrEmpty)))
        {
            SingletonMono<ComposerManager>.Instance.OnOpenNoticeDialog("Notice", "Empty note list. Please check again.");
            return;
        }

        // Building the tracks also updates durationOfBlackNote.
        MidiSequence sequence = CreateSequence();

        // FileMode.Create overwrites any existing file with the same song name.
        using (FileStream stream = new FileStream(Evvezo.PianoChallenge.FileSystem.SavePath(songName), FileMode.Create))
        {
            sequence.Save(stream);
            stream.Close();
        }
        SingletonMono<ComposerManager>.Instance.OnOpenNoticeDialog("Notice", "Save midi file successfully !!!");
        Debug.Log("Save file successful !!!");
    }

    /// <summary>
    /// Saves the song as GenListNotesToMidiFile does, reads the file back, base64-encodes its bytes
    /// and uploads them with the song data. callBack receives the upload result. It is not called
    /// on the empty-list early return.
    /// </summary>
    public void GenListNotesToMidiFileAndPublish(System.Action<bool> callBack)
    {
        if (listLineNotes == null || (listLineNotes != null && listLineNotes.All(string.IsNullOrEmpty)))
        {
            SingletonMono<ComposerManager>.Instance.OnOpenNoticeDialog("Notice", "Empty note list. Please check again.");
            return;
        }

        MidiSequence sequence = CreateSequence();

        using (FileStream stream = new FileStream(Evvezo.PianoChallenge.FileSystem.SavePath(songName), FileMode.Create))
        {
            sequence.Save(stream);
            stream.Close();
        }
        // get midi file data

        FileStream fileStream = new FileStream(
            Evvezo.PianoChallenge.FileSystem.SavePath(songName), FileMode.Open, FileAccess.Read);

        // Reads until the buffer is full or Read returns 0, because one Read call may return fewer
        // bytes than asked for.
        byte[] data = new byte[fileStream.Length];
        int numBytesToRead = (int) fileStream.Length;
        int numBytesRead = 0;

        while (numBytesToRead > 0)
        {
            // Read may return anything from 0 to numBytesToRead.
            int n = fileStream.Read(data, numBytesRead, numBytesToRead);

            // Break when the end of the file is reached.
            if (n == 0)
                break;

            numBytesRead += n;
            numBytesToRead -= n;
        }
        fileStream.Close();
        numBytesToRead = data.Length;
        Debug.LogError("numBytesToRead: " + numBytesToRead);

        // convert data of midi file to string
        string base64Str = System.Convert.ToBase64String(data, Base64FormattingOptions.None);

        // publish edited data
        Debug.LogError("UploadUserContent");

        // max_bpm is three times the tempo, and tick_per_tile is the row ticks times
        // durationOfBlackNote. With tempo 120, noteDivision 240 and a most frequent length of 2,
        // they are 360 and 480. durationOfBlackNote here is the value CreateSequence set above.
        EachCoverData coverData = new EachCoverData
        {
            user_id = "Evvezo",
            user_name = "Evvezo",
            country_code = "VN",

            song = songName,
            artist = artistName,
            data = base64Str, // all data of midi
            max_bpm = tempo * 3,
            tick_per_tile = noteDivision * (durationOfBlackNote),
            priority = 0
        };

        // The notice dialog and callBack run only once the upload reports its result.
        UploadUserContentManager.Instance.UploadUserContent(coverData, (bool res) =>
        {
            if (res)
            {
                SingletonMono<ComposerManager>.Instance.OnOpenNoticeDialog("Notice", "Publish midi file successfully !!!");
                Debug.Log("Publish successful !!!");
            }
            else
            {
                SingletonMono<ComposerManager>.Instance.OnOpenNoticeDialog("Notice", "Publish midi file failed !!!");
                Debug.Log("Publish failed !!!");
            }
            if (callBack != null)
                callBack(res);
        });
    }

    #region Midi sequence to an stream data

    /// <summary>
    /// Format One stores tracks that play together. The division, in ticks per quarter note, equals
    /// four rows. Track order matters, because OpenMidiFile reads only the first track, the full
    /// note track, back into rows.
    /// </summary>
    private MidiSequence CreateSequence()
    {
        // Create a new MIDI sequence with the default tempo and timing.
        var sequence = new MidiSequence(Format.One, (noteDivision * 4));
        sequence.Tracks.Add(CreateMusicTrack1());
        sequence.Tracks.Add(CreateMusicTrack2());
        return sequence;
    }

    private MidiTrack CreateMusicTrack1()
    {
        var track = new MidiTrack();
        var events = track.Events;

        // In MIDI time signature terms: 4 beats per bar, denominator 2^2 = 4, 24 MIDI clocks per
        // metronome click and 8 thirty-second notes per quarter note.
        events.Add(new TimeSignatureMetaMidiEvent(0, 4, 2, 24, 8));

        // Microseconds per quarter note; tempo 120 gives 500000.
        events.Add(new TempoMetaMidiEvent(0, (60000000/tempo)));

        events.Add(new SequenceTrackNameTextMetaMidiEvent(0, "Piano"));

        // Channel 0 is set to acoustic grand piano, and its controllers are reset and set before
        // any note.
        events.Add(new ProgramChangeVoiceMidiEvent(0, 0, GeneralMidiInstrument.AcousticGrandPiano));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.AllControllersOff, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.HoldPedal, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.EffectsLevel, 0x30));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Pan, 0x33));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Volume, 0x64));

        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.AllControllersOff, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.HoldPedal, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.EffectsLevel, 0x30));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Pan, 0x33));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Volume, 0x64));

        // Each start item becomes an On event on its row and an Off event length rows later.
        // Continuation items produce nothing, since their start item already covers them. For
        // example, "C:4:2" on row 3 gives On at row 3 and Off at row 5.
        List<NoteLineEvent> noteEvents = new List<NoteLineEvent>();
        for (int i = 0; i < listLineNotes.Count; i++)
        {
            string[] holdNotes = listLineNotes[i].Split(',');
            for (int j = 0; j < holdNotes.Length; j++)
            {
                if (!string.IsNullOrEmpty(holdNotes[j]))
                {
                    int length = int.Parse(holdNotes[j].Split(':')[2]);
                    if (length > 0)
                    {
                        string noteName = holdNotes[j].Split(':')[0];
                        string octave = holdNotes[j].Split(':')[1];
                        noteEvents.Add(new NoteLineEvent(i, noteName + octave, NoteEventType.On));
                        noteEvents.Add(new NoteLineEvent(i + length, noteName + octave, NoteEventType.Off));
                    }
                }
            }
        }
        if (noteEvents.Count > 0)
        {
            // NoteLineEvent.CompareTo decides the order of the events.
            noteEvents.Sort((p1, p2) => p1.CompareTo(p2));
        }

        // Deltas turn row gaps into ticks. An event whose row is past prevLine waits noteDivision
        // times the gap, and events on the same row get 0. With noteDivision 240, On at row 0
        // followed by Off at row 2 get deltas 0 and 480. An event whose row is not above prevLine
        // also gets 0, so the result depends on the sorted list never going back to an earlier
        // row.
        int prevLine = 0;
        for (int i = 0; i < noteEvents.Count; i++)
        {
            int deltaTime = 0;
            if (prevLine < noteEvents[i].lineNum)
            {
                deltaTime = noteDivision * (noteEvents[i].lineNum - prevLine);
                prevLine = noteEvents[i].lineNum;
            }
            else
            {
                deltaTime = 0;
            }
            if (noteEvents[i].eventType == NoteEventType.On)
            {
                // Note on with velocity 90; the off event below uses velocity 0.
                events.Add(new OnNoteVoiceMidiEvent(deltaTime, 0, noteEvents[i].noteName, 90));
            }
            else
            {
                events.Add(new OffNoteVoiceMidiEvent(deltaTime, 0, noteEvents[i].noteName, 0));
            }
        }

        events.Add(new EndOfTrackMetaMidiEvent(0));

        return track;
    }

    /// <summary>
    /// Builds a reduced track from the rows in four passes. It keeps only the highest start note of
    /// each row, shortens it to the blank gap that follows, merges notes shorter than the most
    /// common length into the next kept note, and then adds a second note to some rows. The result
    /// is written as a second piano track named "Note", with the same timing rules as the first
    /// track.
    /// </summary>
    private MidiTrack CreateMusicTrack2()
    {
        // get most 3 note on line
        List<string> topNotesOnLine = new List<string>();
        // Rows that get an extra note, keyed by row, with "name:octave" as the value.
        Dictionary<int, string> widenNoteForThreeLevel = new Dictionary<int, string>();

        for (int i = 0; i < listLineNotes.Count; i++)
        {
            string[] holdNotes = listLineNotes[i].Split(',');
            int countNoteOnLine = 0;
            string noteInLine = string.Empty;
            for (int j = 0; j < holdNotes.Length; j++)
            {
                if (!string.IsNullOrEmpty(holdNotes[j]))
                {
                    int length = int.Parse(holdNotes[j].Split(':')[2]);
                    if (length > 0)
                    {
                        string noteName = holdNotes[j].Split(':')[0];
                        int octave = int.Parse(holdNotes[j].Split(':')[1]);

                        // Pitch rank is the UI note index plus 12 per octave. It orders the notes
                        // and decides which ones count as low.
                        int holdIdx = Utils.GetIndexOfUINote(noteName) + octave * 12;
                        // Counts at most three start notes below rank 60 per row. When the third
                        // is reached, the row is marked for widening with that third note; three
                        // such notes on row 2 store row 2 with the third one's name:octave.
                        if (holdIdx < 60 && countNoteOnLine < 3)
                        {
                            countNoteOnLine += 1;
                            if (countNoteOnLine >= 3 && !widenNoteForThreeLevel.ContainsKey(i))
                            {
                                widenNoteForThreeLevel.Add(i, noteName + ":" + octave);
                            }
                        }

                        // Keeps the highest item seen so far. On equal rank the earlier item
                        // stays.
                        if (string.IsNullOrEmpty(noteInLine))
                        {
                            noteInLine = holdNotes[j];
                        }
                        else
                        {
                            string noteNameMax = noteInLine.Split(':')[0];
                            int octaveMax = int.Parse(noteInLine.Split(':')[1]);
                            int holdIdxMax = Utils.GetIndexOfUINote(noteNameMax) + octaveMax * 12;
                            if (holdIdxMax < holdIdx)
                            {
                                noteInLine = holdNotes[j];
                            }
                        }
                    }
                }
            }
            // Every row gets an entry, empty when it has no start item, so indexes here match row
            // indexes.
            topNotesOnLine.Add(noteInLine);
        }

        // Count how often each note length occurs
        Dictionary<int, int> lengthRange = new Dictionary<int, int>();
        for (int i = 0; i < topNotesOnLine.Count; i++)
        {
            if (!string.IsNullOrEmpty(topNotesOnLine[i]))
            {
                string[] holdNoteData = topNotesOnLine[i].Split(':');
                int length = int.Parse(holdNoteData[2]);
                // A kept note longer than 1 is cut to the rows up to the next kept note. "C:5:4"
                // on row 3, with row 4 empty and row 5 non-empty, has newLength 2 and becomes
                // "C:5:2".
                if (length > 1)
                {
                    string noteName = holdNoteData[0];
                    string octave = holdNoteData[1];
                    int newLength = 1;
                    for (int j = (i + 1); j < topNotesOnLine.Count; j++)
                    {
                        if (string.IsNullOrEmpty(topNotesOnLine[j]))
                        {
                            newLength++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (newLength < length)
                    {
                        topNotesOnLine[i] = noteName + ":" + octave + ":" + newLength;
                        length = newLength;
                    }
                }
                // Histogram of kept note lengths after shortening, including length 1.
                if (lengthRange.ContainsKey(length))
                {
                    lengthRange[length] = lengthRange[length] + 1;
                }
                else
                {
                    lengthRange.Add(length, 1);
                }
            }
        }

        // This picks the most frequent length, and on a tie the entry that comes later in
        // enumeration wins. Aggregate throws on an empty dictionary, so the callers check that a
        // row is not empty.
        durationOfBlackNote = lengthRange.Aggregate((l, r) => l.Value <= r.Value ? r : l).Key;
        Debug.LogError("durationOfBlackNote: " + durationOfBlackNote);

        for (int i = 0; i < topNotesOnLine.Count; i++)
        {
            if (!string.IsNullOrEmpty(topNotesOnLine[i]))
            {
                string[] holdNoteData = topNotesOnLine[i].Split(':');

                int length = int.Parse(holdNoteData[2]);
                // Notes shorter than the most common length absorb the next kept note. Its length
                // is added, its row is emptied, and if its pitch differs it becomes row i's extra
                // note. With durationOfBlackNote 2, row 0 "C:4:1" and row 1 "E:4:1" become row 0
                // "C:4:2", an empty row 1, and an extra E:4 on row 0.
                if (length > 0 && length < durationOfBlackNote)
                {
                    string noteName = holdNoteData[0];
                    string octave = holdNoteData[1];
                    for (int j = (i + 1); j < topNotesOnLine.Count; j++)
                    {
                        if (!string.IsNullOrEmpty(topNotesOnLine[j]))
                        {
                            string[] nextNoteData = topNotesOnLine[j].Split(':');
                            int lengthNext = int.Parse(nextNoteData[2]);
                            string noteNameNext = nextNoteData[0];
                            string octaveNext = nextNoteData[1];
                            length += lengthNext;
                            // Row j is emptied and j is greater than i, so the outer loop skips it
                            // later and each kept note is absorbed at most once.
                            topNotesOnLine[j] = string.Empty;
                            // change colors note follow length note
                            if (!noteName.Equals(noteNameNext) || !octave.Equals(octaveNext))
                            {
                                if (!widenNoteForThreeLevel.ContainsKey(i))
                                {
                                    widenNoteForThreeLevel.Add(i, noteNameNext + ":" + octaveNext);
                                }
                                else
                                {
                                    // If this row already has a widening entry, the next pitch up
                                    // (wrapping within 12 semitones) is used for the extra note.
                                    int widenIdx = Utils.GetIndexOfUINote(noteNameNext);
                                    widenIdx = (widenIdx + 1) % 12;
                                    widenNoteForThreeLevel[i] = Utils.GetNoteNameWithoutOctave((byte) widenIdx) + ":" + octaveNext;
                                }
                            }

                            break;
                        }
                    }
                    // The row is rewritten even when no kept note followed; in that case the
                    // length is unchanged.
                    topNotesOnLine[i] = noteName + ":" + octave + ":" + length;
                }
            }
        }

        // Each extra note copies its row's final length, giving for example "C:4:2,E:4:2". Rows
        // emptied by merging are skipped, so their entries are dropped.
        foreach (var widenKeyVal in widenNoteForThreeLevel)
        {
            if (!string.IsNullOrEmpty(topNotesOnLine[widenKeyVal.Key]))
            {
                string duration = topNotesOnLine[widenKeyVal.Key].Split(':')[2];
                topNotesOnLine[widenKeyVal.Key] = topNotesOnLine[widenKeyVal.Key] + "," +
                    widenKeyVal.Value + ":" + duration;
            }
        }

        var track = new MidiTrack();
        var events = track.Events;

        events.Add(new SequenceTrackNameTextMetaMidiEvent(0, "Note"));
        events.Add(new ProgramChangeVoiceMidiEvent(0, 0, GeneralMidiInstrument.AcousticGrandPiano));

        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.AllControllersOff, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.HoldPedal, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.EffectsLevel, 0x30));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Pan, 0x33));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Volume, 0x64));

        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.AllControllersOff, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.HoldPedal, 0x00));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.EffectsLevel, 0x30));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Pan, 0x33));
        events.Add(new ControllerVoiceMidiEvent(0, 0, Controller.Volume, 0x64));

        // Gen note events with best 3 notes
        List<NoteLineEvent> noteEvents = new List<NoteLineEvent>();
        for (int i = 0; i < topNotesOnLine.Count; i++)
        {
            // Rows may now hold two items, so they are split on commas as in the first track.
            string[] holdNotes = topNotesOnLine[i].Split(',');
            for (int j = 0; j < holdNotes.Length; j++)
            {
                if (!string.IsNullOrEmpty(holdNotes[j]))
                {
                    int length = int.Parse(holdNotes[j].Split(':')[2]);
                    if (length > 0)
                    {
                        string noteName = holdNotes[j].Split(':')[0];
                        string octave = holdNotes[j].Split(':')[1];
                        noteEvents.Add(new NoteLineEvent(i, noteName + octave, NoteEventType.On));
                        noteEvents.Add(new NoteLineEvent(i + length, noteName + octave, NoteEventType.Off));
                    }
                }
            }
        }
        if (noteEvents.Count > 0)
        {
            noteEvents.Sort((p1, p2) => p1.CompareTo(p2));
        }

        int prevLine = 0;
        for (int i = 0; i < noteEvents.Count; i++)
        {
            int deltaTime = 0;
            if (prevLine < noteEvents[i].lineNum)
            {
                deltaTime = noteDivision * (noteEvents[i].lineNum - prevLine);
                prevLine = noteEvents[i].lineNum;
            }
            else
            {
                deltaTime = 0;
            }
            if (noteEvents[i].eventType == NoteEventType.On)
            {
                events.Add(new OnNoteVoiceMidiEvent(deltaTime, 0, noteEvents[i].noteName, 90));
            }
            else
            {
                events.Add(new OffNoteVoiceMidiEvent(deltaTime, 0, noteEvents[i].noteName, 0));
            }
        }

        events.Add(new EndOfTrackMetaMidiEvent(0));

        return track;
    }

    #endregion

    #endregion

    #region Songs data

    /// <summary>
    /// Loads a file saved under fileName and rebuilds the rows from its first track, replacing the
    /// current song. noteDivision is derived as division / 4, the inverse of CreateSequence, and
    /// each event's delta is rounded to whole rows. After loading, ComposerManager is told to move
    /// to row 1 and refresh its list.
    /// </summary>
    public void OpenMidiFile(string fileName)
    {
        MidiSequence sequence;
        using (FileStream fileStream = new FileStream(Evvezo.PianoChallenge.FileSystem.SavePath(fileName), FileMode.Open))
        {
            sequence = MidiSequence.Open(fileStream);
            fileStream.Close();
        }
        Debug.Log("Open midi successful !!!");

        if (sequence != null)
        {
            noteDivision = sequence.Division / 4;
            songName = fileName;
            durationOfBlackNote = 1;

            if (sequence.Tracks.Count > 0)
            {
                // get notes from sequence
                InitNewListNote();

                int holdLineNum = 0;
                listLineNotes.Clear();
                for (int i = 0; i < sequence.Tracks[0].Events.Count; i++)
                {
                    MidiEvent eventItem = sequence.Tracks[0].Events[i];
                    // Pads blank rows up to the event's row. With noteDivision 240, a delta of 480
                    // adds 2 rows, while a delta of 100 rounds to 0 and adds none. Rows already
                    // created as continuations fall in the j < Count case of AddNoteAtIndex and
                    // are left unchanged.
                    if (eventItem.DeltaTime > 0)
                    {
                        int deltaLine = Mathf.RoundToInt(eventItem.DeltaTime * 1f / noteDivision);
                        for (int j = holdLineNum; j < holdLineNum + deltaLine; j++)
                        {
                            AddNoteAtIndex(j, string.Empty, 0);
                        }
                        holdLineNum += deltaLine;
                    }
                    if (eventItem is OnNoteVoiceMidiEvent)
                    {
                        OnNoteVoiceMidiEvent onNoteEvent = (OnNoteVoiceMidiEvent) eventItem;
                        // Only on events with positive velocity start a note.
                        if (onNoteEvent.Velocity > 0)
                        {
                            // Octave is the MIDI note number divided by 12, so note 60 gives
                            // octave 5.
                            int octave = onNoteEvent.Note / 12;
                            string noteName = Utils.GetNoteNameWithoutOctave(onNoteEvent.Note);
                            int finLineNum = holdLineNum;
                            // Scans forward, adding later deltas as rows, up to the first off
                            // event of the same pitch. The note is written from holdLineNum with
                            // the row gap as its length, so an On at row 2 and its Off at row 4
                            // give length 2 with a continuation on row 3. If no matching off event
                            // exists, nothing is written.
                            for (int j = (i+1); j < sequence.Tracks[0].Events.Count; j++)
                            {
                                var eventItemFin = sequence.Tracks[0].Events[j];
                                if (eventItemFin.DeltaTime > 0)
                                {
                                    finLineNum += Mathf.RoundToInt(eventItemFin.DeltaTime * 1f / noteDivision);
                                }
                                if (eventItemFin is OffNoteVoiceMidiEvent)
                                {
                                    OffNoteVoiceMidiEvent offNoteEvent = (OffNoteVoiceMidiEvent) eventItemFin;
                                    int octaveEnd = offNoteEvent.Note / 12;
                                    string noteNameEnd = Utils.GetNoteNameWithoutOctave(offNoteEvent.Note);
                                    if (octave == octaveEnd && noteName.Equals(noteNameEnd))
                                    {
                                        AddNoteAtIndex(holdLineNum, noteName, octave, finLineNum - holdLineNum);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (eventItem is TempoMetaMidiEvent)
                    {
                        TempoMetaMidiEvent tempoEvent = (TempoMetaMidiEvent) eventItem;
                        // Inverse of the tempo event written on export: 500000 gives 120.
                        tempo = 60000000 / tempoEvent.Value;
                    }
                }

                SingletonMono<ComposerManager>.Instance.SetCurRowIdx(1, true);
                SingletonMono<ComposerManager>.Instance.SetAndRefreshListNoteGroup(false);
                SingletonMono<ComposerManager>.Instance.ListNoteResetChildrenPositions();
            }
        }
    }

    #endregion

    #region Auto playing sound notes data

    /// <summary>
    /// Toggles playback: stops it if playing, otherwise plays from row 0.
    /// </summary>
    public void PlayStopSoundFromBegining()
    {
        if (isSoundPlaying)
        {
            StopSound();
        }
        else
        {
            curReadRow = 0;
            PlaySound();
        }
    }

    /// <summary>
    /// Toggles playback, starting from the row selected in ComposerManager.
    /// </summary>
    public void PlayStopSoundAtCurrent()
    {
        if (isSoundPlaying)
        {
            StopSound();
        }
        else
        {
            curReadRow = SingletonMono<ComposerManager>.Instance.curRowIdx;
            PlaySound();
        }
    }

    /// <summary>
    /// Next row the playback coroutine will read.
    /// </summary>
    private int curReadRow = -1;

    /// <summary>
    /// Setting the flag first raises OnChangedPlayStatus before the coroutine starts.
    /// </summary>
    private void PlaySound()
    {
        isSoundPlaying = true;
        lastPlaySoundRoutine = StartCoroutine(WaitAndPlayAllNotes());
    }

    /// <summary>
    /// Clears the flag and stops the coroutine stored by PlaySound, leaving curReadRow where
    /// playback stopped.
    /// </summary>
    private void StopSound()
    {
        isSoundPlaying = false;
        StopCoroutine(lastPlaySoundRoutine);
    }

    /// <summary>
    /// Plays one row per step. Only start items sound, so a held note sounds once, on its first
    /// row. After each row it reports the next index and waits noteDivision * 0.06 / tempo seconds,
    /// which is 0.12 s at 240 and 120. Reaching the end clears isSoundPlaying, which raises
    /// OnChangedPlayStatus.
    /// </summary>
    private IEnumerator WaitAndPlayAllNotes()
    {
        while (curReadRow < listLineNotes.Count)
        {
            string[] notes = listLineNotes[curReadRow].Split(',');
            for (int i = 0; i < notes.Length; i++)
            {
                // find noteName, length
                if (!string.IsNullOrEmpty(notes[i]))
                {
                    string noteName = notes[i].Split(':')[0];
                    string octave = notes[i].Split(':')[1];
                    int length = int.Parse(notes[i].Split(':')[2]);
                    if (length > 0)
                    {
                        PlayANote(noteName, octave);
                    }
                }
            }
            curReadRow++;
            if (OnUpdatePlaySound != null)
                OnUpdatePlaySound(curReadRow);
            yield return new WaitForSeconds(((noteDivision) * 0.06f / tempo));
        }
        isSoundPlaying = false;
    }

    #endregion
}
