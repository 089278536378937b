using Evvezo.Utils;
using UnityEngine;

/// <summary>
/// Sounds notes from one piano clip recorded at note 60.
/// </summary>
public class AudioManager : SingletonMono<AudioManager> {
	[SerializeField]
	AudioSource audioSource;
	[SerializeField]
	AudioClip pianoClip;

	/// <summary>
	/// Each semitone away from note 60 scales the pitch by 2^(1/12).
	/// </summary>
	public void PlaySound (int note, float volume) {
		audioSource.pitch = Mathf.Pow (2, (note - 60) / 12f);
		audioSource.PlayOneShot (pianoClip, volume);
	}
}
