/*
 * Persists the background-music and effects mute switches in PlayerPrefs and drives two toggles
 * from them. On Start the saved flags (missing keys read as 0, meaning unmuted) are pushed into
 * the toggles, and changes come back through the two OnMute handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioLobby : MonoBehaviour
{
    public Toggle bgm;
    public Toggle fx;

    // Use this for initialization
    void Start ()
    {
        bool mute_bgm = PlayerPrefs.GetInt("mute_bgm") > 0;
        bool mute_fx = PlayerPrefs.GetInt("mute_fx") > 0;

        bgm.isOn = mute_bgm;
        fx.isOn = mute_fx;

        // Setting isOn to the value it already holds raises no change event, so the handlers are
        // invoked directly to apply the saved state.
        bgm.onValueChanged.Invoke(mute_bgm);
        fx.onValueChanged.Invoke(mute_fx);
	}

    public void OnMuteBGMChange(bool is_mute)
    {
        PlayerPrefs.SetInt("mute_bgm", is_mute ? 1 : 0);
        BGMScript.SetMute(is_mute);
    }

    public void OnMuteFXChange(bool is_mute)
    {
        PlayerPrefs.SetInt("mute_fx", is_mute ? 1 : 0);
    }
}
