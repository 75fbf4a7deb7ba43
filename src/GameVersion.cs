/*
 * Shows the app version and, after login, compares it part by part with the version in the PlayFab
 * title data. A newer client runs the "SetTag" cloud script with tag "extra", and an equal one
 * just records Current. An older one shows a popup whose button opens the game_web URL from the
 * title data.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;

public class GameVersion : MonoBehaviour {

	[System.Serializable]
	public class AddTag {
		public string tag;
	}

	public enum Version {
		Current,
		Lower,
		Higher
	}

	public static GameVersion Singleton;
	public Text version;
	public Version state;

	void Start() {
		Singleton = this;
		version.text = "Version " + Application.version;
	}

	public void DoOnLogin() {
		Debug.Log("server version: " + PF_User.info.TitleData["version"] + ", game version: " + Application.version);
		// Versions compare part by part, so "1.10" is newer than "1.9".
		var current = new System.Version(Application.version);
		var server = new System.Version(PF_User.info.TitleData["version"]);
		if (current > server) {

			state = Version.Higher;
			var request = new ExecuteCloudScriptRequest(){
				FunctionName = "SetTag",
				FunctionParameter = new AddTag() {
					tag = "extra"
				},
				GeneratePlayStreamEvent = true
			};
			// Both callbacks are empty, so the result of the cloud script is not acted on.
			PlayFabClientAPI.ExecuteCloudScript(request, result=>{
			}, error=>{
			});
		}
		else if (current == server) {
			state = Version.Current;
		}
		else {
			state = Version.Lower;
			Failed();
		}
	}

	void Failed() {
		ErrorScript.Popup("มี Version ใหม่ของเกม", "อัพเดท", (System.Action)(()=>{ 
			Application.OpenURL(PF_User.info.TitleData["game_web"]);
		}));
	}
}
