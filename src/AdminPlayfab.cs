/*
 * Signs an administrator in to PlayFab with a username and password taken from two input fields,
 * then moves the UI on from one canvas group to the next and notifies the attached
 * FirebaseMonitor. It also runs a named cloud script for a given player and passes the parsed JSON
 * result to a caller's callback.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class AdminPlayfab : MonoBehaviour {

	public FirebasePlayerView view;

	public string TitleId = string.Empty;
	public InputField ID;
	public InputField PASS;

	public CanvasGroupFunction my,next;

	public void Login(){
		Login (ID.text, PASS.text);
	}

	public void Login(string id, string pass){
		LoginWithPlayFabRequest request = new LoginWithPlayFabRequest {
			TitleId = this.TitleId,
			Username = id,
			Password = pass,
		};

		// On success the current group is hidden before the next one is shown. The OnLogin call
		// needs a FirebaseMonitor on this same GameObject.
		PlayFabClientAPI.LoginWithPlayFab (request, (LoginResult result) => {
			my.Show(false);
			next.ShowTranslate(true);
			GetComponent<FirebaseMonitor>().OnLogin();
		}, (PlayFabError error) => {
			Debug.LogError (error.ToString());
		}, null);
	}

	public void GetPlayerData(string pfid, UnityAction<playerResponse> onReceive){
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest(){
			FunctionName = "GetPlayerData",
			FunctionParameter = new playerReqeust(){PlayFabId = pfid},
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript (request, (ExecuteCloudScriptResult result) => {
			// The cloud function result is turned to text with ToString and parsed into
			// playerResponse by JsonUtility.
			onReceive.Invoke(JsonUtility.FromJson<playerResponse>(result.FunctionResult.ToString()));
		}, (PlayFabError error) => {
		}, null);
	}

	[Serializable]
	public class playerReqeust
	{
		public string PlayFabId;
	}
	[Serializable]
	public class playerResponse{
	}
}
