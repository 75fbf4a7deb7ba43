/*
 * Plays named sound effects at world positions and keeps the mute settings for effects and
 * background music in PlayerPrefs. At Start it restores both settings, pushes them through the
 * toggles' change events and builds a name lookup from the inspector array. Each name maps to a
 * weighted set of clips, and one clip is picked at random on every play. Static Play methods go
 * through the Singleton set in Start, either at once, after a delay, or as a sequence. Open and
 * Close scale a settings panel in and out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour {

	public static AudioManager Singleton;

	#region bgm
	[System.Serializable]
	public class NewClip{
		public string name;
		public ClipStruct[] clips;
		/// <summary>
		/// Weighted pick: with weights 10 and 30 the total is 40, and Random.Range returns 0 to 39.
		/// Values 0 to 9 return the first clip and 10 to 39 the second. When every weight is zero
		/// the total is 0, no weight matches, and clips[0] is returned.
		/// </summary>
		public AudioClip GetClip
		{
			get{
				int total_weight = 0;
				for(int i=0; i<clips.Length; i++)total_weight += clips [i].weight;

				int weight = Random.Range (0, total_weight);
				for (int i = 0; i < clips.Length; i++) {
					if (weight < clips [i].weight)return clips [i].clip;
					weight -= clips [i].weight;
				}
				return clips[0].clip;
			}
		}
	}

	[System.Serializable]
	public class ClipStruct{
		public AudioClip clip;
		public int weight = 10;
	}
	#endregion

	public NewClip[] newClips;

	public Dictionary<string,NewClip> newDict;

	bool _mute_fx;
	bool _mute_bgm;

	public bool MuteFX{
		get{ 
			return _mute_fx; 
		} 
		set{ 
			_mute_fx = value; 
			// Stored as 1 or 0, which Start reads back with any value above 0 meaning muted.
			PlayerPrefs.SetInt ("mute_fx",value?1:0);
		}
	}

	public bool MuteBGM{
		get{ 
			return _mute_bgm; 
		} 
		set{ 
			_mute_bgm = value; 
			PlayerPrefs.SetInt ("mute_bgm",value?1:0);
			// Also mutes the looping background sources at once, so BGMScript.Singleton must exist
			// when this runs.
			BGMScript.SetMute (_mute_bgm);
		}
	}

	public Toggle toggleBGM;
	public Toggle toggleFX;
	public Transform panel;
	public GameObject cancelPanel;
	public bool IsPanelOpen;

	void Start()
	{
		Singleton = this;

		bool isMuteBGM = PlayerPrefs.GetInt ("mute_bgm",0) <= 0?false:true;
		bool isMuteFX = PlayerPrefs.GetInt ("mute_fx",0) <= 0?false:true;
		// Setting isOn fires onValueChanged only when the value changes, so the explicit Invoke
		// calls below make sure the listeners always get the stored state.
		toggleBGM.isOn = isMuteBGM;
		toggleFX.isOn = isMuteFX;

		toggleBGM.onValueChanged.Invoke (isMuteBGM);
		toggleFX.onValueChanged.Invoke (isMuteFX);

		IsPanelOpen = false;

		newDict = new Dictionary<string, NewClip> ();
		for (int i = 0; i < newClips.Length; i++) {
			// Dictionary.Add throws on a repeated name, so each entry in newClips needs a distinct
			// name.
			newDict.Add(newClips[i].name,newClips[i]);
		}
	}
		
	public static void Play(string clip, Vector3 position)
	{
		Singleton.PlayClip (clip, position);
	}

	public static void Play(string clip, Vector3 position, float delay)
	{
		Singleton.StartCoroutine (Singleton.PlayClipWith (clip, position, delay));
	}

	public static void Play(string[] clips, Vector3 position, float delay)
	{
		Singleton.StartCoroutine (Singleton.PlayClips (clips, position, delay));
	}

	void PlayClip(string clip, Vector3 position)
	{
		// An unknown name is only logged, so callers can pass any name without a guard.
		if (!Singleton.newDict.ContainsKey (clip)) {
			Debug.Log ("no audio clip: " + clip);
			return;
		}
		AudioClip target_clip = Singleton.newDict[clip].GetClip;
		if (target_clip != null && !MuteFX) {
			AudioSource.PlayClipAtPoint (target_clip, position);
		}
	}

    /// <summary>
    /// Sums one randomly picked clip for each known name. A later PlayClips call picks again, so
    /// with clips of different lengths the real duration can differ from this total.
    /// </summary>
    public static float GetClipsTime(string[] clips)
    {
        float total = 0;
		for (int i = 0; i < clips.Length; i++)
		{
			if (!Singleton.newDict.ContainsKey (clips[i])) {
				continue;
			}
			AudioClip target_clip = Singleton.newDict[clips[i]].GetClip;
			if (target_clip != null)
			{
				total += target_clip.length;
			}
		}
        return total;
    }

	IEnumerator PlayClips(string[] clips, Vector3 position, float delay)
	{
		yield return new WaitForSeconds (delay);

		for (int i = 0; i < clips.Length; i++)
		{
			if (!Singleton.newDict.ContainsKey (clips[i])) {
				continue;
			}
			AudioClip target_clip = Singleton.newDict[clips[i]].GetClip;
			if (target_clip != null)
			{
				// The wait below still runs while effects are muted, so the timing of a sequence
				// stays the same.
				if (!MuteFX) {
					AudioSource.PlayClipAtPoint (target_clip, position);
				}
				yield return new WaitForSeconds (target_clip.length);
			}
		}
	}

	IEnumerator PlayClipWith(string clip, Vector3 position, float delay)
	{
		yield return new WaitForSeconds (delay);

		PlayClip (clip, position);
	}

	public void Switch(){
		if(IsPanelOpen){
			Close ();
		} else {
			Open ();
		}
	}

	public void Open ()
	{
		this.cancelPanel.SetActive (true);
		this.IsPanelOpen = true;
		// Stopping any running tween first keeps an unfinished open or close from fighting the new
		// scale.
		iTween.Stop (panel.gameObject);
		iTween.ScaleTo (panel.gameObject, iTween.Hash (
			"scale", Vector3.one,
			"time", .25f
		));
	}

	public void Close(){
		this.cancelPanel.SetActive (false);
		this.IsPanelOpen = false;
		iTween.Stop (panel.gameObject);
		iTween.ScaleTo (panel.gameObject, iTween.Hash (
			"scale", Vector3.zero,
			"time", .25f
		));
	}
}
