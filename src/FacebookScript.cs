/*
 * Signs the player in with Facebook, reads the profile fields into PF_User and checks whether a
 * matching PlayFab account exists. It raises UnityEvents that report init, success, failure or a
 * missing account. Login either asks for read permissions or refreshes an existing token, and both
 * paths reach DoLogin. DoLogin then runs two Graph API calls: one for id, email and name, and one
 * for the profile picture, which is shown on every listed RawImage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.Events;

public class FacebookScript : MonoBehaviour {

	public string AppID;
	public bool IsDebug;
	public List<string> debug;
	public RawImage[] profile_picture;
	public Texture2D profile_texture;

	public MyEvent OnInitReady;
	public UnityEvent OnSuccessedLogin;
	public MyStringEvent OnFailedLogin;
	public UnityEvent OnNoAccount;

	[System.Serializable]
	public class MyEvent : UnityEvent<bool>{}
	[System.Serializable]
	public class MyStringEvent : UnityEvent<string>{}

	ILoginResult fb_login_result;

	public bool DoRegister;

	public string RegisterURL = string.Empty;

	private void Start ()
	{
		if (FB.IsInitialized) {
			OnInit ();
		} else {
			FB.Init (OnInit, null);
		}
	}

	void OnInit()
	{
		OnInitReady.Invoke (true);
	}

	public void Logout(){
		FB.LogOut ();
	}

	public void Login ()
	{
		if (!FB.IsLoggedIn) {
			List<string> permissions = new List<string> {
				"public_profile",
				"email",
				"user_friends"
			};
			FB.LogInWithReadPermissions (permissions, OnFBAuth);
		} else {
			// When a session already exists, the token is refreshed first and DoLogin runs after a
			// successful refresh.
			FB.Mobile.RefreshCurrentAccessToken(OnLogin);
		}
	}

	void OnLogin(IAccessTokenRefreshResult result)
	{
		if (result.Cancelled || result.Error != null) {
			// On a failed refresh it falls back to a full login, which is handled by the
			// ILoginResult overload of OnLogin.
			FB.LogInWithPublishPermissions (new string[]{ "public_profile", "email", "user_friends" }, OnLogin);
		} else {
			DoLogin ();
		}
	}

	void OnLogin(ILoginResult result)
	{
		fb_login_result = result;
		// Cancel and error are checked separately, so a result that has both raises OnFailedLogin
		// twice.
		if (result.Cancelled)
		{
			OnFailedLogin.Invoke ("ยกเลิก");
		}
		if (result.Error != null)
		{
			OnFailedLogin.Invoke (result.Error);
		}
		if (result.Cancelled || result.Error != null) {
			return;
		}
		DoLogin ();
	}

	void OnFBAuth(ILoginResult result){
		if (result.Cancelled)
		{
			OnFailedLogin.Invoke ("ยกเลิก");
		}
		if (result.Error != null)
		{
			OnFailedLogin.Invoke (result.Error);
		}
		if (result.Cancelled || result.Error != null) {
			return;
		}
		DoLogin ();
	}

	void DoLogin(){
		if (!FB.IsLoggedIn)
			return;

		Debug.Log ("1");
		FB.API ("me?fields=id,email,name", HttpMethod.GET, callback => {
			Debug.Log (callback.RawResult);
			if(callback.ResultDictionary.ContainsKey("id"))PF_User.FacebookID = callback.ResultDictionary ["id"].ToString();
			Debug.Log ("2");
			if(callback.ResultDictionary.ContainsKey("email"))PF_User.Email = callback.ResultDictionary ["email"].ToString();
			Debug.Log ("3");
			if(callback.ResultDictionary.ContainsKey("name"))PF_User.FacebookName = callback.ResultDictionary ["name"].ToString();
			Debug.Log ("4");

			// A stored value under the Facebook id plus "_localaccount" counts as a known account,
			// and the PlayFab check is skipped.
			string local_account = PlayerPrefs.GetString (PF_User.FacebookID +"_localaccount", "nolocalaccount");
			Debug.Log ("5");
			if (local_account == "nolocalaccount") {
				// Probes for an account by logging in with the Facebook id as username and a
				// random password. The outcome is read from the error code only, and the success
				// callback does nothing.
				LoginWithPlayFabRequest login = new LoginWithPlayFabRequest{
					TitleId = GetComponent<MainPlayfab> ().setting.TitleId,
					Username = PF_User.FacebookID,
					Password = randomPassword()
				};
				PlayFabClientAPI.LoginWithPlayFab (login, (LoginResult login_callback) => {}, (PlayFabError error) => {
					if(error.Error == PlayFabErrorCode.AccountNotFound){
						if(DoRegister){
							debug.Add ("No Account");
							OnNoAccount.Invoke();
						} else {
							OnFailedLogin.Invoke ("no account");
							Application.OpenURL (RegisterURL);
						}
					} else if(error.Error == PlayFabErrorCode.InvalidUsernameOrPassword){
						debug.Add ("had online account");
						OnSuccessedLogin.Invoke ();
					} else {
						OnFailedLogin.Invoke (error.ErrorMessage);
					}
				}, null);
			} else {
				debug.Add ("had local account");
				OnSuccessedLogin.Invoke ();
			}

		});

		/* make the API request */
		FB.API("me/picture?width=100&height=100", HttpMethod.GET, delegate (IGraphResult callback) {
			profile_texture = callback.Texture;
			foreach(RawImage img in profile_picture){
				img.texture = profile_texture;
			}
		});
	}

	/// <summary>
	/// Builds a 30-character string of random decimal digits.
	/// </summary>
	string randomPassword(){
		string ret = string.Empty;
		for (int i = 0; i < 30; i++) {
			ret += Random.Range (0, 10).ToString();
		}
		return ret;
	}
}
