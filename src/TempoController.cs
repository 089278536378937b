using Evvezo.Utils;
using UnityEngine;

/// <summary>
/// Tempo dialog: shows the song's tempo and sets the one typed in.
/// </summary>
public class TempoController : MonoBehaviour {
	[SerializeField]
	UIInput tempoInput;

	public void Setup () {
		tempoInput.value = SingletonMono<MidiGengerator>.Instance.tempo.ToString ();
	}

	/// <summary>
	/// Text that is not a number above 0 leaves the tempo as it was; the dialog closes either way.
	/// </summary>
	public void OnOkClick () {
		int tempo;
		if (int.TryParse (tempoInput.value, out tempo) && tempo > 0) {
			SingletonMono<MidiGengerator>.Instance.tempo = tempo;
		}
		SingletonMono<ComposerManager>.Instance.OnCloseTempoClick ();
	}
}
