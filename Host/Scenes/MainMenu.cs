// Scene "_MainMenu": the lobby. This part: the lobby root with its managers, the account panels (Facebook sign-in,
// PIN login, register, test login, display name), the player's stats, news, version and localization, as the scene
// file holds them; and the lobby's prefabs loaded by name ("error", "notification window", "OnScreenKeyboard Numpad",
// "Debugger") with the font that Lang/TH names. The rooms and social panels are in MainMenuRooms.cs.
using PlayFab;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnitySocketIO;

namespace Host
{
	public static partial class MainMenu
	{
		/// <summary>
		/// Registers the lobby's named prefabs, the font resource and the "_MainMenu" scene
		/// factory; each factory runs only when its name is loaded.
		/// </summary>
		public static void Register()
		{
			// Popup builds the script, a message label and a button; the lambda copies them into
			// the script's fields. The part name sets the child names, such as "ErrorMessage" and
			// "ErrorButton" here or "NoticeMessage" and "NoticeButton" below.
			Build.Prefab("error", () => Popup<ErrorScript>("error", "Error", (p, message, label, button) => { p.tMessage = message; p.tButton = label; p.button = button; }));
			Build.Prefab("notification window", () => Popup<NoticScript>("notification window", "Notice", (p, message, label, button) => { p.tMessage = message; p.tButton = label; p.button = button; }));
			// This uses RegisterResource directly rather than Build.Prefab, because Build.Prefab
			// runs Fill after the delegate, and Fill would replace the cleared inputField with a
			// placeholder. The object keeps the name Numpad gave it.
			Engine.RegisterResource("OnScreenKeyboard Numpad", () =>
			{
				var keyboard = Numpad();
				// Fill has to run before inputField is cleared; clearing it first would only have
				// Fill create a new one.
				Fill.Tree(keyboard.gameObject);
				// Bound to a field only when shown (OnScreenKeyboard.Show).
				Object.DestroyImmediate(keyboard.inputField.gameObject);
				// The reference is cleared as well, so the field holds null rather than a
				// destroyed object.
				keyboard.inputField = null;
				return keyboard.gameObject;
			});
			Build.Prefab("Debugger", () =>
			{
				// The ui field is dereferenced right after AddComponent, before any Fill, so
				// MyDebug must already hold an instance in it at that point.
				var debug = Build.Obj<MyDebug>("Debugger");
				debug.gameObject.AddComponent<FireBaseErrorDebug>();
				debug.UploadErrorToFirebase = true;
				debug.ui.EasyMenu = true;
				return debug.gameObject;
			});
			// A blank font named ThaiSans with no glyph data, served under this resource path.
			Engine.RegisterResource("Fonts/ThaiSans", () => new Font { name = "ThaiSans" });

			// The account part must be built before the rooms part, because BuildRooms looks up
			// LobbyUI, MyChatUI, PingHandle and MainPlayfab on the root that BuildAccount fills.
			Engine.RegisterScene("_MainMenu", () =>
			{
				var lobby = Build.Obj("Lobby");
				BuildAccount(lobby);
				BuildRooms(lobby);
				// Fill also gives the null UserName fields placeholder input objects, named after
				// their paths such as "register.UserName"; the following lines remove them again.
				Fill.Tree(lobby);
				// Left empty in the inspector: the account's username is the Facebook id (RegisterField.GetRequest).
				var playfab = lobby.GetComponent<MainPlayfab>();
				Object.DestroyImmediate(playfab.register.UserName.gameObject);
				Object.DestroyImmediate(playfab.login.UserName.gameObject);
				// Both fields are cleared after their objects are destroyed, while every other
				// null in the tree stays filled.
				playfab.register.UserName = playfab.login.UserName = null;
			});
		}

		// Host/Scenes/MainMenuRooms.cs: room list, room creation, inbox, chat, profile, avatar, ping, sound.
		static partial void BuildRooms(GameObject lobby);

		/// <summary>
		/// The managers go on the root first, then the localization manager and the canvas, then
		/// each panel. The panel switches are wired last, since Switch needs every panel object and
		/// playfab.login to exist.
		/// </summary>
		static void BuildAccount(GameObject lobby)
		{
			var playfab = lobby.AddComponent<MainPlayfab>();
			var facebook = lobby.AddComponent<FacebookScript>();
			var io = lobby.AddComponent<SocketIOController>();
			var socket = lobby.AddComponent<SocketIOChat>();
			var refresh = lobby.AddComponent<RefreshData>();
			var lobbyUI = lobby.AddComponent<LobbyUI>();
			var chat = lobby.AddComponent<MyChatUI>();
			lobby.AddComponent<HandleCallbackLobby>().MainMenuScene = "_MainMenu";
			lobby.AddComponent<PingHandle>();
			// The chat socket is linked to the IO controller and the chat UI on the same root.
			socket.io = io;
			socket.ui = chat;
			playfab.setting = new PlayFabSharedSettings { name = "PlayFabSharedSettings", TitleId = "POKDENG" };
			facebook.AppID = "100000000000000";
			facebook.DoRegister = true;

			// Every LocalizationText made by Text() below points at this one manager.
			var lang = Build.Obj<LocalizationManager>("Localization", lobby.transform);
			lang.enlang = LocalizationManager.enLang.TH;
			lobbyUI.canvas = Build.Obj<CanvasGroupFunction>("Canvas", lobby.transform);
			Transform ui = lobbyUI.canvas.transform;

			// Facebook sign-in: the button works once the SDK is ready.
			var signIn = Build.Obj("Facebook", ui);
			Text(Build.Label("Title", signIn.transform), lang, "TITLE_SIGN_IN");
			var fbButton = Build.Button("FacebookLogin", signIn.transform, facebook, "Login");
			Text(fbButton.GetComponentInChildren<Text>(true), lang, "BTN_FACEBOOK");
			// The button starts disabled; OnInitReady calls the interactable property's setter by
			// its accessor name "set_interactable".
			fbButton.interactable = false;
			facebook.OnInitReady.AddPersistentListener(fbButton, "set_interactable");
			// A failed Facebook login writes into a Status label through the Text's text setter.
			facebook.OnFailedLogin.AddPersistentListener(Build.Label("Status", signIn.transform), "set_text");

			// Test login: an id and password typed, or a preset (the README's players once registered with PIN 1234).
			var quick = Build.Obj("QuickLogin", ui);
			// Both the test-login button and the preset buttons below read these two input fields.
			playfab.TestLogin = new MainPlayfab.TestLoginStruct { ID = Build.Input("TestID", quick.transform), Password = Build.Input("TestPassword", quick.transform) };
			Build.Button("TestLogin", quick.transform, playfab, "DoTestLogin");
			foreach (string[] preset in new[] { new[] { "Test1", "1001" }, new[] { "Test2", "1002" } })
			{
				// The button is made with no listener because its click target, TestQuickLogin, is
				// added only on the next line; the wiring follows once that component exists.
				var button = Build.Button(preset[0], quick.transform, null, null);
				var q = button.gameObject.AddComponent<TestQuickLogin>();
				// preset[1] is the account id; preset[0] only names the button.
				q.sID = preset[1];
				q.sPassword = "12341234";
				q.ifID = playfab.TestLogin.ID;
				q.ifPassword = playfab.TestLogin.Password;
				q.OnClick.AddPersistentListener(playfab, "DoTestLogin");
				button.onClick.AddPersistentListener(q, "EventOnclick");
			}

			// PIN login: the PIN logs in when full; the numpad types into it.
			var login = Panel("Login", ui, false);
			Text(Build.Label("Title", login.transform), lang, "TITLE_PIN");
			var pin = Build.Input("PIN", login.transform, 4);
			pin.contentType = InputField.ContentType.Pin;
			var pinUI = pin.gameObject.AddComponent<PinUI>();
			pinUI.Root = Build.Obj("Pins", pin.transform).transform;
			// PinUI places copies of this Toggle asset under Root.
			pinUI.prefab = Engine.Asset(() => Build.Obj<Toggle>("Pin"));
			pinUI.carat = Build.Obj<Image>("Carat", pin.transform);
			pinUI.OnPinLimit.AddPersistentListener(playfab, "Login");
			var numpad = pin.gameObject.AddComponent<OnScreenKeyboardFunction>();
			// The numpad is bound to the PIN field it types into.
			numpad.inputField = pin;
			numpad.ShowPanel = true;
			numpad.SortingOrder = 10;
			// When DetectInputField reports the field done, the numpad closes.
			pin.gameObject.AddComponent<DetectInputField>().OnDone.AddPersistentListener(numpad, "Close");
			Build.Button("Numpad", login.transform, numpad, "Show");
			// The events are created here because Fill never creates non-Object values, and
			// listeners are added to them right away.
			playfab.login = new MainPlayfab.LoginField { Password = pin, OnLogined = new UnityEvent(), OnLoginFailed = new MainPlayfab.ErrorEvent() };
			// A failed login opens the numpad again for another attempt.
			playfab.login.OnLoginFailed.AddPersistentListener(numpad, "Show");

			// Register: PIN twice, e-mail and a telephone number of exactly its character limit.
			var register = Panel("Register", ui, false);
			Text(Build.Label("Title", register.transform), lang, "TITLE_REGISTER");
			// UserName is left unset here; Fill fills it and the scene factory then removes it.
			var r = playfab.register = new MainPlayfab.RegisterField
			{
				Email = Build.Input("Email", register.transform, 64),
				Password = Build.Input("Password", register.transform, 4),
				RePassword = Build.Input("ConfirmPassword", register.transform, 4),
				Telephone = Build.Input("Telephone", register.transform, 10),
				OnUserNameFailed = new MainPlayfab.ErrorEvent(), OnPasswordFailed = new MainPlayfab.ErrorEvent(),
				OnEmailFailed = new MainPlayfab.ErrorEvent(), OnTelephoneFailed = new MainPlayfab.ErrorEvent(), OnRegisterSuccessed = new UnityEvent(),
			};
			r.Email.contentType = InputField.ContentType.EmailAddress;
			r.Password.contentType = r.RePassword.contentType = InputField.ContentType.Pin;
			r.Telephone.contentType = InputField.ContentType.IntegerNumber;
			// Sign-up is built with no listener so that the order is explicit: the error labels
			// are hidden first, and RegisterAccount is added after them.
			var signUp = Build.Button("SignUp", register.transform, null, null);
			Text(signUp.GetComponentInChildren<Text>(true), lang, "BTN_REGISTER");
			// Each entry pairs a failure event with a key that serves as both the label's object
			// name and its localization key.
			foreach (var check in new[] { new { e = r.OnPasswordFailed, key = "ERR_PASSWORD" }, new { e = r.OnEmailFailed, key = "ERR_EMAIL" }, new { e = r.OnTelephoneFailed, key = "ERR_TELEPHONE" } })
			{
				var error = Build.Label(check.key, register.transform);
				Text(error, lang, check.key);
				error.gameObject.SetActive(false);
				// The event shows its label through GameObject.SetActive with a stored true; each
				// sign-up click hides it again with a stored false.
				check.e.AddPersistentListener(error.gameObject, "SetActive", true);
				signUp.onClick.AddPersistentListener(error.gameObject, "SetActive", false);
			}
			signUp.onClick.AddPersistentListener(playfab, "RegisterAccount");
			// A successful registration hides the register panel.
			r.OnRegisterSuccessed.AddPersistentListener(register, "SetActive", false);

			// The logged-in player: stats, refresh, display name, log out; the news bar and the news window.
			var player = Panel("Player", ui, false);
			lobbyUI.Name = new[] { Build.Label("Name", player.transform) };
			lobbyUI.money = Build.Label("Money", player.transform);
			lobbyUI.exp = Build.Label("Exp", player.transform);
			lobbyUI.rank = Build.Label("Rank", player.transform);
			lobbyUI.pok = Build.Label("Pok", player.transform);
			lobbyUI.tong = Build.Label("Tong", player.transform);
			lobbyUI.straight = Build.Label("Straight", player.transform);
			lobbyUI.sean = Build.Label("Sean", player.transform);
			lobbyUI.reang = Build.Label("Reang", player.transform);
			lobbyUI.playTime = Build.Label("PlayTime", player.transform);
			facebook.profile_picture = new[] { Build.Obj<RawImage>("ProfilePicture", player.transform) };
			lobbyUI.banner = Build.Obj<RawImage>("Banner", player.transform);
			Build.Button("Refresh", player.transform, refresh, "Download");
			Text(Build.Button("Logout", player.transform, playfab, "Logout").GetComponentInChildren<Text>(true), lang, "BTN_LOGOUT");

			var rename = Panel("DisplayName", ui, false);
			Text(Build.Label("Title", rename.transform), lang, "TITLE_DISPLAY_NAME");
			playfab.displayName = new MainPlayfab.UpdateDisplayName
			{
				input = Build.Input("NewName", rename.transform), panel = rename,
				updateButton = Build.Button("UpdateName", rename.transform, playfab, "ClickUpdateDisplayName"),
			};
			// These buttons call GameObject.SetActive on the rename panel directly with stored
			// bools, so no script is involved.
			Build.Button("CancelName", rename.transform, rename, "SetActive", false);
			Build.Button("ChangeName", player.transform, rename, "SetActive", true);

			var window = Panel("News", ui, false);
			var windowCanvas = window.AddComponent<CanvasGroupFunction>();
			Text(Build.Label("Title", window.transform), lang, "TITLE_NEWS");
			// The news window closes through CanvasGroupFunction.ShowTranslate(false) rather than
			// being deactivated.
			Build.Button("CloseNews", window.transform, windowCanvas, "ShowTranslate", false);
			var news = playfab.news = Build.Obj<NewsUI>("NewsBar", player.transform);
			news.news = window;
			news.image = Build.Obj<RawImage>("NewsImage", window.transform);
			news.area = (RectTransform)news.transform;
			// The running news text moves inside an 800×40 area, with its copies made from the
			// Text asset under the "Running" child.
			news.area.sizeDelta = new Vector2(800, 40);
			news.root = (RectTransform)Build.Obj("Running", news.transform).transform;
			news.prefab = Engine.Asset(() => Build.Label("RunningText", null));

			var version = Build.Obj<GameVersion>("Version", ui);
			// The version text sits on the same object as GameVersion.
			version.version = version.gameObject.AddComponent<Text>();

			// Panel switches and the lobby's work after a login, as the inspector wires them.
			Switch(facebook.OnSuccessedLogin, new[] { signIn, quick }, new[] { login });
			// After a Facebook login the numpad opens at once, so the PIN can be typed.
			facebook.OnSuccessedLogin.AddPersistentListener(numpad, "Show");
			Switch(facebook.OnNoAccount, new[] { signIn, quick }, new[] { register });
			// A successful PIN login swaps the panels, closes the numpad and starts the lobby's
			// post-login work on the UI, chat, version and news.
			var logined = playfab.login.OnLogined;
			Switch(logined, new[] { signIn, quick, login, register }, new[] { player });
			logined.AddPersistentListener(numpad, "Close");
			logined.AddPersistentListener(lobbyUI, "OnLogined");
			logined.AddPersistentListener(chat, "OnLogin");
			logined.AddPersistentListener(version, "DoOnLogin");
			logined.AddPersistentListener(news, "GetNews");
			// Logging out reverses the login switches, hiding every panel that might be open.
			playfab.OnLogout = new UnityEvent();
			Switch(playfab.OnLogout, new[] { player, rename, window, login, register }, new[] { signIn, quick });
		}

		static GameObject Panel(string name, Transform parent, bool active)
		{
			var panel = Build.Obj(name, parent);
			// Panels are created and set active or inactive here, before any children are added.
			panel.SetActive(active);
			return panel;
		}

		static void Switch(UnityEventBase e, GameObject[] hide, GameObject[] show)
		{
			// Hide listeners are added before show listeners, so when listeners run in the order
			// they were added, an object in both lists ends up shown.
			foreach (var go in hide) e.AddPersistentListener(go, "SetActive", false);
			foreach (var go in show) e.AddPersistentListener(go, "SetActive", true);
		}

		static void Text(Text text, LocalizationManager lang, string key)
		{
			// The LocalizationText is placed beside the Text it localizes.
			var t = text.gameObject.AddComponent<LocalizationText>();
			t.LM = lang;
			t.KeyID = key;
		}

		// A popup: the message, and the button whose label the caller sets.
		static GameObject Popup<T>(string name, string part, System.Action<T, Text, Text, Button> set) where T : Component
		{
			var popup = Build.Obj<T>(name);
			// The popup's button gets no click listener here; set only hands over the message
			// label, the button's caption and the button.
			var button = Build.Button(part + "Button", popup.transform, null, null);
			set(popup, Build.Label(part + "Message", popup.transform), button.GetComponentInChildren<Text>(true), button);
			return popup.gameObject;
		}

		// The numpad: keys 0-9, delete and enter, on a pad moved by its handle (a tap on the handle closes it).
		static OnScreenKeyboard Numpad()
		{
			var keyboard = Build.Obj<OnScreenKeyboard>("OnScreenKeyboard Numpad");
			keyboard.gameObject.AddComponent<Canvas>();
			keyboard.canvas = keyboard.gameObject.AddComponent<CanvasGroup>();
			keyboard.gameObject.AddComponent<CanvasGroupFunction>();
			((RectTransform)keyboard.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
			keyboard.panel = Build.Obj<Image>("Panel", keyboard.transform);
			var pad = Build.Obj("Pad", keyboard.transform);
			((RectTransform)pad.transform).sizeDelta = new Vector2(400, 300);
			// The handle drags the pad, and a click on it closes the keyboard.
			var handle = Build.Obj<DragableUI>("Handle", pad.transform);
			handle.target = pad.transform;
			handle.OnClick.AddPersistentListener(keyboard, "Close");
			for (int i = 0; i < 10; i++)
				Build.Button("Key" + i, pad.transform, keyboard, "ClickKey", i.ToString()).GetComponentInChildren<Text>(true).text = i.ToString();
			Build.Button("Delete", pad.transform, keyboard, "ClickDeleteKey");
			Build.Button("Enter", pad.transform, keyboard, "ClickEnter");
			return keyboard;
		}
	}
}
