/*
 * Keeps one background music object alive across scene loads and gives static access to its mixer
 * snapshots and its audio sources. Later copies destroy themselves in Awake.
 */
using UnityEngine;
using UnityEngine.Audio;

public class BGMScript : MonoBehaviour {

	public static BGMScript Singleton;

	public AudioMixer mixer;
	public AudioMixerSnapshot[] snapshots;

	public AudioSource[] sources;

	public enum MySnapshot{
		Lobby,
		Gameplay,
		Result
	}

	void Awake(){
		if (Singleton == null) {
			Singleton = this;
			DontDestroyOnLoad (gameObject);
		} else {
			Destroy (gameObject);
		}

		sources = GetComponents<AudioSource> ();
	}

	public static void SetMixer(MySnapshot to){
		// The enum value is used as an index, so the snapshots array must follow the order Lobby,
		// Gameplay, Result. The blend takes 2 seconds.
		Singleton.snapshots [(int)to].TransitionTo (2);
	}

	public static void SetMute(bool IsMute){
		foreach (AudioSource goAudioSource in Singleton.sources) {
			goAudioSource.mute = IsMute;
		}
	}
}
