using UnityEngine;

/// <summary>
/// The game's sound effects: each call plays its own clip through this object's AudioSource.
/// </summary>
public class AudioFX : MonoBehaviour {

	public static AudioFX Instance;

	public AudioClip clipButtonTap;
	public AudioClip clipWindA;
	public AudioClip clipWindB;
	public AudioClip clipHurcColl;
	public AudioClip clipPlayerDie;
	public AudioClip clipActionHide;
	public AudioClip clipActionFail;
	public AudioClip clipActionSprint;

	private AudioSource audioSource;

	void Awake () {
		Instance = this;
		audioSource = GetComponent<AudioSource> ();
	}

	public void buttonTap () {
		audioSource.PlayOneShot (clipButtonTap);
	}

	public void winda (float volume) {
		audioSource.PlayOneShot (clipWindA, volume);
	}

	public void windb (float volume) {
		audioSource.PlayOneShot (clipWindB, volume);
	}

	public void hurcColl () {
		audioSource.PlayOneShot (clipHurcColl);
	}

	public void playerDie () {
		audioSource.PlayOneShot (clipPlayerDie);
	}

	public void actionHide () {
		audioSource.PlayOneShot (clipActionHide);
	}

	public void actionFail () {
		audioSource.PlayOneShot (clipActionFail);
	}

	public void actionSprint () {
		audioSource.PlayOneShot (clipActionSprint);
	}
}
