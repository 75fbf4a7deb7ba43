/*
 * Registers and logs in a player against PlayFab using their Facebook ID as the username, then
 * fills the static PF_User store. Registration first validates the form and registers the user. It
 * then runs the NewAccount cloud script with the telephone number and finally calls Login. In the
 * 6-digit build the PlayFab password is derived from a SHA-256 of the Facebook ID, and the typed
 * PIN is checked afterward by the Login cloud script. Otherwise the first four PIN characters,
 * doubled, are the password. Every successful login ends in the on_login_seq coroutine, which
 * waits for the chat socket, reconciles disconnect money, fixes the display name and raises
 * OnLogined.
 */
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainPlayfab : MonoBehaviour {
	/// <summary>
	/// Assigned in Start rather than Awake, so other components' Awake methods run before it is
	/// set.
	/// </summary>
	public static MainPlayfab Singleton;

	public PlayFabSharedSettings setting;

	[SerializeField]
	public RegisterField register;

	[Serializable]
	public class RegisterField {
		public InputField UserName;
		public InputField Password;
		public InputField RePassword;
		public InputField Email;
		public InputField Telephone;

		public ErrorEvent OnUserNameFailed;
		public ErrorEvent OnPasswordFailed;
		public ErrorEvent OnEmailFailed;
		public ErrorEvent OnTelephoneFailed;
		public UnityEvent OnRegisterSuccessed;

		public RegisterPlayFabUserRequest GetRequest(string title_id) {
			var result = new RegisterPlayFabUserRequest () {
				TitleId = title_id,
				Password = Password.text,
			};

			// A 4-character PIN is doubled, so 1234 becomes 12341234; RegisterAccount sets the
			// password again before sending.
			if (Password.text.Length == 4) {
				result.Password = Password.text + Password.text;
			}
				
			// Without a UserName field the Facebook ID becomes the PlayFab username, matching what
			// GenLoginRequest sends at login.
			result.Username = UserName != null ? UserName.text : PF_User.FacebookID;
			if (Email != null) {
				result.Email = Email.text;
			}

			if (Email == null) {
				result.RequireBothUsernameAndEmail = false;
			}

			return result;
		}

		/// <summary>
		/// Runs every check instead of stopping at the first, so each failing field's event fires;
		/// returns true when any check failed, and a password can raise OnPasswordFailed twice.
		/// </summary>
		public bool IsThereError() {
			bool have_error = false;
			if (UserName != null && UserName.text.Length < 3) {
				OnUserNameFailed.Invoke (string.Empty);
				have_error = true;
			}

			// Only passwords of exactly 4 or 6 characters pass.
			if (Password.text.Length != 4 && Password.text.Length != 6) {
				OnPasswordFailed.Invoke (string.Empty);
				have_error = true;
			}

			if (Password.text != RePassword.text) {
				OnPasswordFailed.Invoke (string.Empty);
				have_error = true;
			}

			if (Email != null && string.IsNullOrEmpty(Email.text)) {
				OnEmailFailed.Invoke (string.Empty);
				have_error = true;
			}

			// The telephone must fill the input's characterLimit exactly, for example 10 digits
			// for a limit of 10; with a limit of 0 any non-empty number fails.
			if (string.IsNullOrEmpty (Telephone.text) || Telephone.text.Length != Telephone.characterLimit) {
				OnTelephoneFailed.Invoke (string.Empty);
				have_error = true;
			}

			return have_error;
		}
	}

	/// <summary>
	/// Serialized as the argument of the NewAccount cloud script.
	/// </summary>
	public class NewAccountParameter {
		public string telephone;
	}

	[Serializable]
	public class LoginField {
		public InputField UserName;
		public InputField Password;
		public UnityEvent OnLogined;
		public ErrorEvent OnLoginFailed;
		public float delay = 5;

		public bool IsThereError() {
			bool have_error = false;

			// The last login is kept in PlayerPrefs as a local-time string; when none is stored
			// the default is now, so the check passes.
			System.DateTime login = DateTime.Parse (PlayerPrefs.GetString ("LastLogin", DateTime.Now.ToLocalTime ().ToString()));

			// Blocks only when the stored time lies more than delay seconds after the current
			// time: with delay 5, a stored time 10 seconds ahead fails and one 3 seconds ahead
			// passes.
			if (DateTime.Now.ToLocalTime ().AddSeconds (delay) < login) {
				have_error = true;
			}

			return have_error;
		}

		public void RememberLastLogin() {
			PlayerPrefs.SetString ("LastLogin", DateTime.Now.ToLocalTime ().ToString());
		}
	}

	/// <summary>
	/// Read-only data keys requested at login and reused by RefreshData; dc_money among them drives
	/// the disconnect reconciliation in on_login_seq.
	/// </summary>
	public List<string> readonlyKeys = new List<string> (){ "pok","tong","straight","sean","reang","play_time","dc_money" };

	public CreateRoomUI createRoom;

	public bool IsPassword6DigitBuild = false;

	void Awake() {
		// Set in Awake so the title id is in place before any Start or button handler issues a
		// PlayFab call.
		PlayFabSettings.TitleId = setting.TitleId;
	}

	void Start() {
		Singleton = this;
		BGMScript.SetMixer (BGMScript.MySnapshot.Lobby);
	}

	public void RegisterAccount() {
		// Validation failures stop here, with the matching field events already raised.
		if (register.IsThereError ()){
			return;
		}
		var request = register.GetRequest (setting.TitleId);

		// The PlayFab password is the first 16 hex characters of the Facebook ID's hash, the same
		// value Login derives; the typed PIN is not sent.
		if (IsPassword6DigitBuild) {
			request.Password = sha256_hash (PF_User.FacebookID).Substring( 0, 16 );
		} else {
			// The first 4 characters are doubled as in Login, so a 6-digit entry 123456 registers
			// as 12341234.
			request.Password = register.Password.text.Substring(0, 4) + register.Password.text.Substring(0, 4);
		}

		PlayFabClientAPI.RegisterPlayFabUser (request, Callback_RegisterAccount, Callback_Error);
	}

	/// <summary>
	/// NewAccount must succeed before the login chain starts; on failure the popup button reruns
	/// this whole callback with the same registration result.
	/// </summary>
	public void Callback_RegisterAccount(RegisterPlayFabUserResult result) {

		ExecuteCloudScriptRequest new_account = new ExecuteCloudScriptRequest ();
		new_account.FunctionName = "NewAccount";
		new_account.FunctionParameter = new NewAccountParameter () {
			telephone = register.Telephone.text
		};
		new_account.GeneratePlayStreamEvent = true;

		PlayFabClientAPI.ExecuteCloudScript (new_account, (ExecuteCloudScriptResult ok) => {
			PlayerPrefs.SetString(PF_User.FacebookID + "_localaccount", "hasaccount");
			Debug.Log ("register accounted");

			PF_User.UserName = result.Username;
			PF_User.PlayfabID = result.PlayFabId;
			PF_User.SessionTicket = result.SessionTicket;

			// Login reads login.Password, so the registered password is copied into the login form
			// first.
			login.Password.text = register.Password.text;
			register.OnRegisterSuccessed.Invoke ();


			Login();

		}, (PlayFabError error) => {
			ErrorScript.Popup (error.ErrorMessage, "OK", () => Callback_RegisterAccount(result));
		});

	}

	public void Callback_Error(PlayFabError error) {
		Debug.Log (error.ToString());
		ErrorScript.Popup (error.ErrorMessage, "OK", () => {});
	}

	/// <summary>
	/// The username is always the Facebook ID; the raw typed password placed here is replaced by
	/// callers before sending. Title data keys feed the maintenance check and Rank.Init.
	/// </summary>
	public LoginWithPlayFabRequest GenLoginRequest() {
		var request =  new LoginWithPlayFabRequest () {
			TitleId = setting.TitleId,
			Username = PF_User.FacebookID,
			Password = login.Password.text,
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams () {
				GetUserAccountInfo = true,
				GetUserVirtualCurrency = true,
				GetPlayerStatistics = true,
				GetUserReadOnlyData = true,
				UserReadOnlyDataKeys = readonlyKeys,
				GetUserData = true,
				UserDataKeys = new List<string> () { "avatar" },
				GetTitleData = true,
				TitleDataKeys = new List<string>() {
					"version", 
					"game_android", 
					"game_ios",
					"game_web",
					"max_ping",
					"maintain_message",
					"rank1",
					"rank2",
					"rank3",
					"rank4",
					"rank5"
				}
			}
		};

		return request;
	}
	/// <summary>
	/// Returns the lowercase hex of the UTF-8 SHA-256, 64 characters long; callers keep only the
	/// first 16.
	/// </summary>
	public static string sha256_hash(string value) {
		StringBuilder Sb = new StringBuilder();

		using (SHA256 hash = SHA256Managed.Create()) {
			Encoding enc = Encoding.UTF8;
			byte[] result = hash.ComputeHash(enc.GetBytes(value));

			foreach (byte b in result)
				Sb.Append(b.ToString("x2"));
		}

		return Sb.ToString();
	}

	public void Login() {

		if (login.IsThereError ()){
			return;
		}

		// Start point for the 8-second limit checked in on_login_seq.
		start_login_time = Time.time;

		var request = GenLoginRequest ();

		if (IsPassword6DigitBuild) {


			request.Password = sha256_hash (PF_User.FacebookID).Substring( 0, 16 );

			// The first step logs in with the derived password, and the typed PIN is verified only
			// afterward by the Login cloud script.
			PlayFabClientAPI.LoginWithPlayFab (request, (LoginResult pre_login) => {
				if (!isTestSystem) { 
					// Outside the test system, a non-empty maintain_message stops login; the
					// indexer expects that key in the returned title data.
					string msg = pre_login.InfoResultPayload.TitleData ["maintain_message"];
					if (!string.IsNullOrEmpty (msg)) {
						login.OnLoginFailed.Invoke(msg);
						ErrorScript.Popup(msg, "ปิด", () => {});
						return;
					}
				} else {
					GameVersion.Singleton.version.text += " TEST SYSTEM";
				}

				ExecuteCloudScriptRequest request_login = new ExecuteCloudScriptRequest();
				request_login.FunctionName = "Login";
				request_login.FunctionParameter = new MyLoginInput () {
					id     = pre_login.PlayFabId,
					password = login.Password.text
				};

				request_login.GeneratePlayStreamEvent = true;

				PlayFabClientAPI.ExecuteCloudScript(request_login, (ExecuteCloudScriptResult login_ok) => {
					// The function result is turned back into JSON and parsed; only login == true
					// lets the session go on to Callback_Login.
					MyLoginResult result = JsonUtility.FromJson<MyLoginResult>(login_ok.FunctionResult.ToString());

					if (result.login == true) {
						Callback_Login(pre_login);
					} else {
						login.OnLoginFailed.Invoke("รหัสไม่ถูกต้อง");
						ErrorScript.Popup("รหัสไม่ถูกต้อง", "ปิด", () => {});
					}
					
				}, (PlayFabError login_failed) => {
					
						login.OnLoginFailed.Invoke (login_failed.ErrorMessage);

						string message = login_failed.ErrorMessage;
						if (login_failed.Error == PlayFabErrorCode.AccountBanned) {
							message = "รหัสคุณถูกระงับชั่วคราว\nกรุณาติดต่อ แอดมินเกม line @examplegameadmin";
						}

						ErrorScript.Popup (message, "ปิด", () => {});
					
				});
			}, 
				(PlayFabError error) => {

					// An unknown Facebook ID hands off to FacebookScript's OnNoAccount instead of
					// showing an error.
					if (error.Error == PlayFabErrorCode.AccountNotFound) {
						GetComponent<FacebookScript> ().OnNoAccount.Invoke ();
					} else {
						login.OnLoginFailed.Invoke (error.ErrorMessage);
						ErrorScript.Popup (error.ErrorMessage, "OK", () => {});
					}

				});

			// Recorded as soon as the request is sent, before any answer arrives.
			login.RememberLastLogin ();

			return;
		}

		// Takes at most 4 characters and doubles them: 123456 gives 12341234 and 12 gives 1212,
		// matching RegisterAccount.
		string pin = login.Password.text.Substring(0, Math.Min(4, login.Password.text.Length));
		request.Password = pin + pin;

		PlayFabClientAPI.LoginWithPlayFab (request, Callback_Login, 
			(PlayFabError error)=>{
				login.OnLoginFailed.Invoke(error.ErrorMessage);
				ErrorScript.Popup (error.ErrorMessage, "OK", () => {});
				
			});
		login.RememberLastLogin ();
	}

	private IEnumerator on_login_seq(LoginResult result) {
		PF_User.info = result.InfoResultPayload;

		//Set user
		SocketIOChat socket = GetComponent<SocketIOChat> ();
		socket.Login ();

		// Waits a frame at a time while the socket reports -1; if it reports 2 the sequence ends
		// with nothing further stored.
		while (socket.IsOK == -1) {
			yield return null;
		}

		if (socket.IsOK == 2) {
			yield break;
		}

		Rank.Init (result.InfoResultPayload.TitleData);

		// If more than 8 seconds have passed since start_login_time, the scene reloads and this
		// login is abandoned.
		if (Time.time - start_login_time > 8) {
			SceneManager.LoadScene (SceneManager.GetActiveScene ().name);

			ErrorScript.Popup ("Too long login", "ok", () => {});
			yield break;
		}

		if (result.InfoResultPayload.UserReadOnlyData.ContainsKey ("dc_money")) {
			// Compares the integer dc_money with currency 11 divided by 100: dc_money 50 against
			// 4520 gives 45.20 and a loss notice of 4.80.
			int dc_money = int.Parse (result.InfoResultPayload.UserReadOnlyData ["dc_money"].Value);
			float now_money = (float)result.InfoResultPayload.UserVirtualCurrency ["11"] / 100f;

			Debug.Log ("dc_money: " + dc_money);

			// In either case the server is told to settle the disconnect money; equal amounts show
			// no notice.
			if (dc_money > now_money) {	
				//ตอนหลุด เสียเงิน
				NoticScript.Show ("คุณเสียเงิน " + (dc_money - now_money).ToString ("N2"), "รับทราบ", () => {}, "notification window");
				Pokdeng.HandlePhotonCallback.SetDisconnectMoneyOnServer (result.InfoResultPayload.AccountInfo.PlayFabId);
			} else if (dc_money < now_money) {
				//ตอนหลุด ได้เงิน
				NoticScript.Show ("คุณได้เงิน " + (now_money - dc_money).ToString ("N2"), "รับทราบ", () => {}, "notification window");
				Pokdeng.HandlePhotonCallback.SetDisconnectMoneyOnServer (result.InfoResultPayload.AccountInfo.PlayFabId);
			}

		}

		PlayerPrefs.SetString (PF_User.FacebookID + "_localaccount", "hasaccount");

		// The Facebook name, not the PlayFab username, becomes the Photon player name.
		PF_User.UserName = PF_User.FacebookName;
		PhotonNetwork.playerName = PF_User.UserName;

		PF_User.PlayfabID = result.PlayFabId;
		PF_User.SessionTicket = result.SessionTicket;

		//Title Display Name
		bool need_update_display_name = false;
		string auto_name = string.Empty;
		// A rename is needed when the display name is empty, longer than 24 characters (then cut
		// to 24), or equal to the username.
		if (string.IsNullOrEmpty (PF_User.info.AccountInfo.TitleInfo.DisplayName)) {
			need_update_display_name = true;
		} else {
			if (PF_User.info.AccountInfo.TitleInfo.DisplayName.Length > 24) {
				need_update_display_name = true;
				auto_name = PF_User.info.AccountInfo.TitleInfo.DisplayName.Substring (0, 24);
			}

			if (PF_User.info.AccountInfo.TitleInfo.DisplayName == PF_User.info.AccountInfo.Username) {
				need_update_display_name = true;
			}
		}

		if (need_update_display_name) {
			// With no cut name ready, the Facebook name is fetched and capped at 24 characters as
			// well.
			if (string.IsNullOrEmpty (auto_name)) {
				FB.API ("me?fields=name", Facebook.Unity.HttpMethod.GET, (Facebook.Unity.IGraphResult fb_result) => {
					if (fb_result.ResultDictionary.ContainsKey ("name")) {
						auto_name = fb_result.ResultDictionary ["name"].ToString ();

						if (auto_name.Length > 24) {
							auto_name = auto_name.Substring (0, 24);
						}

						// OnLogined fires whether the update succeeds or fails, so login never
						// stalls on the rename.
						PlayFabClientAPI.UpdateUserTitleDisplayName (
							new UpdateUserTitleDisplayNameRequest () {
								DisplayName = auto_name
							},
							(UpdateUserTitleDisplayNameResult r) => {
								PF_User.info.AccountInfo.TitleInfo.DisplayName = r.DisplayName;
								login.OnLogined.Invoke ();
							},
							(PlayFabError e) => {
								login.OnLogined.Invoke ();
							});

					} else {
						login.OnLogined.Invoke ();
					}

				}, (IDictionary<string, string>)null);
			} else {
				PlayFabClientAPI.UpdateUserTitleDisplayName (
					new UpdateUserTitleDisplayNameRequest () {
						DisplayName = auto_name
					},
					(UpdateUserTitleDisplayNameResult r) => {
						PF_User.info.AccountInfo.TitleInfo.DisplayName = r.DisplayName;
						login.OnLogined.Invoke ();
					},
					(PlayFabError e) => {
						login.OnLogined.Invoke ();
					});
			}

		} else {
			login.OnLogined.Invoke ();
		}

	}

	void Callback_Login(LoginResult result) {

		StartCoroutine (on_login_seq (result));

	}

	/// <summary>
	/// Logs in with typed test credentials and skips the maintenance check, the cloud password
	/// check and the login throttle; errors are ignored.
	/// </summary>
	public void DoTestLogin() {

		PF_User.FacebookName = TestLogin.ID.text;
		start_login_time = Time.time;

		var request = new LoginWithPlayFabRequest () {
			Username = TestLogin.ID.text,
			Password = TestLogin.Password.text,
			TitleId = setting.TitleId,
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams () {
				GetUserAccountInfo = true,
				GetUserVirtualCurrency = true,
				GetPlayerStatistics = true,
				GetUserReadOnlyData = true,
				UserReadOnlyDataKeys = readonlyKeys,
				GetUserData = true,
				UserDataKeys = new List<string>() {"avatar"},
				GetTitleData = true,
			}
		};

		PlayFabClientAPI.LoginWithPlayFab (request, Callback_Login, (PlayFabError error)=>{
		});
	}

	public void Logout() {
		GetComponent<FacebookScript> ().Logout ();
		PF_User.Clear ();
		MyChatUI.Singleton.Logout ();

		OnLogout.Invoke ();
	}

	public UnityEvent OnLogout;

	[Serializable]
	public class MyLoginResult {
		public bool login;
	}

	[Serializable]
	public class MyLoginInput {
		public string id;
		public string password;
	}

	[Serializable]
	public class ErrorEvent : UnityEvent<string> {

	}

	public bool isTestSystem = false;
	float start_login_time;

	[SerializeField]
	public LoginField login;

	[Serializable]
	public class TestLoginStruct {
		public InputField ID;
		public InputField Password;
	}
	public TestLoginStruct TestLogin;

	[SerializeField]
	public NewsUI news;

	[Serializable]
	public class UpdateDisplayName {
		public InputField      input;
		public GameObject      panel;
		public Button          updateButton;

		public void UploadDisplayName(string display_name) {
			// Capped at 24 characters, the same limit used when renaming at login.
			if (display_name.Length > 24) {
				display_name = display_name.Substring (0, 24);
			}
			PlayFabClientAPI.UpdateUserTitleDisplayName (
				new UpdateUserTitleDisplayNameRequest () {
					DisplayName = display_name
				},
				(UpdateUserTitleDisplayNameResult result) => {
					Debug.Log ("updated display name: " + display_name);
					PF_User.info.AccountInfo.TitleInfo.DisplayName = result.DisplayName;
					int lobby_limit = LobbyUI.Singleton.NameLimit;
					foreach (Text txt in LobbyUI.Singleton.Name) {
						txt.text = result.DisplayName;
						txt.SetName(txt.text, lobby_limit);
					}
					panel.SetActive (false);
					updateButton.interactable = true;
				},
				(PlayFabError error) => {
					
					// The HttpCode value picks the message, with a generic one for any other
					// failure; the button is re-enabled in every case.
					if (error.HttpCode == 1234) {
						ErrorScript.Popup ("This " + display_name + " isn't availavle.",
							"OK", () => {
							});
						
					} else if (error.HttpCode == 1009) {
						ErrorScript.Popup ("This " + display_name + " already in used.",
							"OK", () => {
							});
						
					} else {
						ErrorScript.Popup ("Failed to update display name.",
							"OK", () => {
							});
					}

					updateButton.interactable = true;
				});	
		}

		public void UpdateToServer() {
			UploadDisplayName (input.text);
		}
	}
	public UpdateDisplayName displayName;

	public void ClickUpdateDisplayName() {
		// Names under 3 characters are rejected; the button stays disabled until the server
		// answers, which blocks repeat submits.
		if (displayName.input.text.Length < 3) {
			ErrorScript.Popup ("Display name need to be 3-25 characters.", "OK", () => {});
			return;
		}
		displayName.updateButton.interactable = false;
		displayName.UpdateToServer ();
	}
}
