/*
 * Tests the lobby's account flows in two ways. Most tests drive a Player with text commands
 * ("wait", "click", "type", "drag", "texts") and read what it shows through WaitText, which
 * returns the whole "path: text" line it waited for. The others load the scene in-process with
 * Load, then drive it through Click, Type and Until, or call its singletons directly. Dispose
 * removes what an in-process scene left behind, so the next test starts with no lobby, popup or
 * logged-in player. The last tests check small helpers (Rank, TimeHelper, RegisterField) with no
 * scene at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The lobby's account side (scene "_MainMenu"): sign-in, register, login, logout, version, news, display name, stats,
/// duplicate login, connection loss, localization, numpad and popups; through Hosts, or the Host's scene in-process.
/// </summary>
public class LobbyAccountTests : IClassFixture<Server>, IDisposable
{
	/// <summary>
	/// Runs once before the class's first test, so each test finds the stage registrations in
	/// place.
	/// </summary>
	static LobbyAccountTests() { Host.Stage.RegisterAll(); }

	// A Host that has pressed the Facebook button (live once the SDK is ready).
	static Player SignIn(string fbId, string name)
	{
		var p = new Player("_MainMenu", fbId, name);
		p.Touch("wait 0.3");
		p.Touch("click FacebookLogin");
		return p;
	}

	// A new player: no account, so the register panel; PIN 1234; ends in the lobby.
	static Player Register(string fbId, string name)
	{
		var p = SignIn(fbId, name);
		p.WaitText("Register/Title");
		foreach (string t in new[] { "Email " + fbId + "@example.com", "Password 1234", "ConfirmPassword 1234", "Telephone 0812345678" }) p.Touch("type " + t);
		p.Touch("click SignUp");
		p.WaitText("Player/Name: " + name);
		return p;
	}

	static Player LogIn(string fbId, string name)
	{
		var p = SignIn(fbId, name);
		p.WaitText("Login/Title");
		// Typing the PIN alone completes the login: no button is pressed, and the wait for the
		// name covers it.
		p.Touch("type PIN 1234");
		p.WaitText("Player/Name: " + name);
		return p;
	}

	[Fact]
	public void L1_Facebook_sign_in_opens_register_without_an_account_and_the_PIN_login_with_one()
	{
		// Disposing the first Player leaves the account on the server, so the second sign-in with
		// the same id finds it and opens the login.
		Register("1101", "Ann").Dispose();
		using var p = SignIn("1101", "Ann");
		p.WaitText("Login/Title");
		// "texts" returns the shown texts under that path; an empty list means the register panel
		// is gone.
		Assert.Empty(p.Touch("texts Register/"));
	}

	[Fact]
	public void L2_Register_checks_the_fields_then_creates_the_account_and_logs_in()
	{
		using var p = SignIn("1201", "Ben");
		p.WaitText("Register/Title");
		// The email is left empty. Three ERR_ texts follow: the PIN pair (short and unequal), the
		// empty email and the short telephone.
		foreach (string t in new[] { "Password 12", "ConfirmPassword 1234", "Telephone 08123" }) p.Touch("type " + t);
		p.Touch("click SignUp");
		Assert.Equal(3, p.Touch("texts Register/ERR_").Count);
		// ConfirmPassword is not retyped; it already holds 1234, which now matches.
		foreach (string t in new[] { "Email ben@example.com", "Password 1234", "Telephone 0812345678" }) p.Touch("type " + t);
		p.Touch("click SignUp");
		p.WaitText("Player/Name: Ben");
		Assert.Empty(p.Touch("texts Register/"));
		// A new account starts with 10,000.00.
		Assert.Equal("Lobby/Canvas/Player/Money: 10,000.00", p.WaitText("Player/Money"));

		// The account made, then the network lost before NewAccount: the error is shown (its OK tries again).
		Load();
		Server.Unreachable(() =>
		{
			// Run while the server is cut off and with an empty result, so NewAccount cannot reach
			// the server and the error popup must appear.
			MainPlayfab.Singleton.Callback_RegisterAccount(new RegisterPlayFabUserResult());
			Until(() => ErrorScript.singleton != null);
		});
	}

	[Fact]
	public void L3_PIN_login_refuses_a_wrong_PIN_then_shows_the_player_and_joins_Photon()
	{
		Register("1301", "Cat").Dispose();
		using var p = SignIn("1301", "Cat");
		p.WaitText("Login/Title");
		p.Touch("type PIN 9999");
		p.WaitText("ErrorMessage: Invalid username or password");
		p.Touch("click ErrorButton");
		p.Touch("type PIN 1234");
		p.WaitText("Player/Name: Cat");
		Assert.Equal("Lobby/Canvas/Player/Rank: 1", p.WaitText("Player/Rank"));
		p.WaitText("Ping: PING");

		// A PIN shorter than four, logged in with: the server's refusal is shown.
		Load();
		// Set directly rather than typed, and Login is called without the four-digit wait, so the
		// two-digit PIN reaches the server.
		MainPlayfab.Singleton.login.Password.text = "12";
		MainPlayfab.Singleton.Login();
		Until(() => ErrorScript.singleton != null);
	}

	[Fact]
	public void L3_six_digit_build_checks_the_PIN_with_the_Login_CloudScript()
	{
		string fbId = StandIn.Settings.FacebookId, fbName = StandIn.Settings.FacebookName;
		// A new id on each run (D plus 12 hex characters) means no account exists yet, so the
		// register panel opens; finally puts the shared settings back for the other tests.
		StandIn.Settings.FacebookId = "D" + Guid.NewGuid().ToString("N").Substring(0, 12);
		StandIn.Settings.FacebookName = "Dan";
		try { SixDigitLogin(); }
		finally { StandIn.Settings.FacebookId = fbId; StandIn.Settings.FacebookName = fbName; }
	}

	static void SixDigitLogin()
	{
		// The 6-digit build: its inspector values, set before Start.
		Load(lobby =>
		{
			lobby.IsPassword6DigitBuild = true;
			// All three PIN fields get a limit of 6. InputField cuts text to characterLimit when
			// it is above zero, so the six digits are kept whole.
			lobby.login.Password.characterLimit = lobby.register.Password.characterLimit = lobby.register.RePassword.characterLimit = 6;
		});
		Click("FacebookLogin");
		Until(() => Visible("Register"));
		Type("Email", "dan@example.com");
		Type("Password", "123456");
		Type("ConfirmPassword", "123456");
		Type("Telephone", "0812345678");
		Click("SignUp");
		// Logging out only after the Photon lobby is joined keeps the logout from racing the
		// connection.
		Until(() => LobbyUI.Singleton.Name[0].text == "Dan" && PhotonNetwork.insideLobby);
		Click("Logout");
		Click("FacebookLogin");
		Until(() => Visible("Login"));
		Type("PIN", "654321");
		Until(() => ErrorScript.singleton != null);
		// A wrong six-digit PIN is refused by the CloudScript with this message.
		Assert.Equal("รหัสไม่ถูกต้อง", ErrorScript.singleton.tMessage.text);
		// OK is pressed through its button with a default event.
		ErrorScript.singleton.button.OnPointerClick(new PointerEventData());
		Type("PIN", "123456");
		Until(() => Visible("Player") && Visible("News"));
	}

	[Fact]
	public void L4_Test_login_preset_logs_in_as_the_registered_player()
	{
		Register("1001", "Alice").Dispose();
		using var p = new Player("_MainMenu", "1401", "Eve");
		p.Touch("wait 0.3");
		p.Touch("click Test1");
		p.WaitText("Player/Name: Alice");
		Assert.Equal("Lobby/Canvas/Player/Rank: 1", p.WaitText("Player/Rank"));

		// Typed in, more than 8 s after the start, for an account with no display name yet: shown by its login name.
		OlderTableTests.Accounts("1402");
		using var late = new Player("_MainMenu", "1403", "Eve");
		late.Touch("wait 8.5");
		// PIN 1234 is stored as the password 12341234, as the GetRequest check at the end of this
		// file shows.
		foreach (string t in new[] { "TestID 1402", "TestPassword 12341234" }) late.Touch("type " + t);
		late.Touch("click TestLogin");
		late.WaitText("Player/Name: 1402");
	}

	[Fact]
	public void L5_Log_out_returns_to_the_sign_in_and_a_new_login_works()
	{
		using var p = Register("1501", "Fay");
		p.Touch("click Logout");
		p.WaitText("Facebook/Title");
		Assert.Empty(p.Touch("texts Player/"));
		p.Touch("click FacebookLogin");
		p.WaitText("Login/Title");
		p.Touch("type PIN 1234");
		p.WaitText("Player/Name: Fay");
	}

	[Fact]
	public void L6_Version_check_tags_a_newer_game_and_sends_an_older_one_to_update()
	{
		Load();
		// The title data sets the server's version 1.0 and the URL that the update popup opens.
		PF_User.info = new GetPlayerCombinedInfoResultPayload { TitleData = new Dictionary<string, string> { { "version", "1.0" }, { "game_web", "https://example.com/pokdeng" } } };
		string version = Application.version;
		try
		{
			Application.version = "1.1";
			GameVersion.Singleton.DoOnLogin();
			Assert.Equal(GameVersion.Version.Higher, GameVersion.Singleton.state);
			// A newer game than the server's raises no popup.
			Assert.True(ErrorScript.singleton == null);
			Application.version = "0.9";
			GameVersion.Singleton.DoOnLogin();
			Assert.Equal(GameVersion.Version.Lower, GameVersion.Singleton.state);
			// The OK of the update popup opens the game_web URL.
			ErrorScript.singleton.button.OnPointerClick(new PointerEventData());
			Assert.Equal("https://example.com/pokdeng", Application.lastOpenedURL);
			PF_User.info.TitleData["version"] = "1.9";
			// This is compared part by part: 10 is above 9, so 1.10 counts as newer than 1.9,
			// though as a decimal it would be lower.
			Application.version = "1.10";
			GameVersion.Singleton.DoOnLogin();
			Assert.Equal(GameVersion.Version.Higher, GameVersion.Singleton.state);
		}
		finally { Application.version = version; }
	}

	[Fact]
	public void L7_News_shows_the_running_text_and_the_news_window()
	{
		using var p = Register("1701", "Gus");
		p.WaitText("RunningText(Clone): Welcome to the Pokdeng table");
		p.WaitText("News/Title");
		p.Touch("click CloseNews");
		// The wait covers the closing before the check that the title is gone.
		p.Touch("wait 0.5");
		Assert.Empty(p.Touch("texts News/Title"));
	}

	[Fact]
	public void L8_Display_name_refuses_a_short_name_and_cuts_a_long_one()
	{
		using var p = Register("1801", "Hal");
		p.Touch("click ChangeName");
		p.Touch("type NewName Al");
		p.Touch("click UpdateName");
		// "Al" has two characters, below the three of the rule.
		p.WaitText("ErrorMessage: Display name need to be 3-25 characters.");
		p.Touch("click ErrorButton");
		// This name has 39 characters, above the 25 of the rule, yet no error is awaited: the name
		// is cut instead.
		p.Touch("type NewName Alexandra Montgomery-Smithson the Third");
		p.Touch("click UpdateName");
		// The server keeps 24 characters; the lobby shows NameLimit (15) and "...".
		Assert.Equal("Lobby/Canvas/Player/Name: Alexandra Montg...", p.WaitText("Name: Alexandra"));
		Assert.Empty(p.Touch("texts DisplayName/Title"));
	}

	[Fact]
	public void L9_Refresh_shows_the_stats_the_server_holds_now()
	{
		using var p = Register("1901", "Ivy");
		GetPlayerCombinedInfoResultPayload info = Server.LogIn("1901");
		bool done = false;
		// The error callback does nothing, so a failure leaves done false and the Until below
		// fails at its limit.
		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "UpdatePlayTime", FunctionParameter = new { player_ids = new[] { info.AccountInfo.PlayFabId }, play_time = 90 } }, r => done = true, e => { });
		Until(() => done);
		p.Touch("click Refresh");
		// Refresh must show the play_time of 90 set just above.
		p.WaitText("PlayTime: 1 ชั่วโมง 30 นาที");

		// A refresh while logged out ends with nothing shown, and the next one, logged in, shows the stats.
		Load();
		var refresh = Object.FindObjectOfType<RefreshData>();
		refresh.Download();
		// PF_User.info is set only after the first download has had a second to end with nothing
		// shown.
		Engine.RunFor(1);
		PF_User.info = info;
		refresh.Download();
		Until(() => LobbyUI.Singleton.playTime.text.StartsWith("1 ชั่วโมง 30 นาที"));
	}

	[Fact]
	public void L16_A_second_login_of_an_online_account_is_logged_out_with_a_popup()
	{
		using var first = Register("1601", "Jo");
		using var second = LogInDuplicate("1601", "Jo");
		second.WaitText("Facebook/Title");
		Assert.Empty(second.Touch("texts Player/"));
		// The first player stays logged in; only the second is sent back to the sign-in.
		Assert.Single(first.Touch("texts Player/Name: Jo"));
	}

	static Player LogInDuplicate(string fbId, string name)
	{
		var p = SignIn(fbId, name);
		p.WaitText("Login/Title");
		p.Touch("type PIN 1234");
		p.WaitText("ErrorMessage: ล๊อคอินซ้อน");
		return p;
	}

	[Fact]
	public void L20_Photon_connection_failure_logs_out_and_a_lost_connection_reloads_the_lobby()
	{
		Load();
		Server.Unreachable(() => { PhotonNetwork.ConnectUsingSettings("pokdeng0.1"); Until(() => ErrorScript.singleton != null); });
		Assert.StartsWith("ไม่สามารถเชื่อมต่อกับเซิฟเวอร์", ErrorScript.singleton.tMessage.text);
		ErrorScript.singleton.button.OnPointerClick(new PointerEventData());
		// OK after the connection failure leaves the player at the Facebook panel.
		Assert.True(Visible("Facebook"));
		PhotonNetwork.ConnectUsingSettings("pokdeng0.1");
		Until(() => PhotonNetwork.insideLobby);
		// Kept so the wait below can tell that OK reloaded the scene and a new LobbyUI took its
		// place.
		LobbyUI before = LobbyUI.Singleton;
		PhotonNetwork.Disconnect();
		Until(() => ErrorScript.singleton != null);
		Assert.Equal("Disconnected from server", ErrorScript.singleton.tMessage.text);
		ErrorScript.singleton.button.OnPointerClick(new PointerEventData());
		Until(() => LobbyUI.Singleton != before && LobbyUI.Singleton != null);
	}

	[Fact]
	public void L22_Localization_reads_Lang_TH_for_text_font_and_scale_and_falls_back_to_TH()
	{
		Load();
		Text label = Find<Button>("FacebookLogin").GetComponentInChildren<Text>();
		// With no language chosen, the TH entries give the label its text, font and size.
		Assert.Equal("เข้าสู่ระบบด้วย Facebook", label.text);
		Assert.Equal("ThaiSans", label.font.name);
		Assert.Equal(17, label.fontSize);
		var lang = Object.FindObjectOfType<LocalizationManager>();
		// EN is asked for, yet the words come from TH.
		lang.Initialize("EN");
		Assert.Equal("ออกจากระบบ", lang.GetWordDict("BTN_LOGOUT"));
		Assert.Contains(Environment.NewLine, lang.GetWordDict("ERR_PASSWORD"));
		// An unknown key gives an empty string, not an exception.
		Assert.Equal("", lang.GetWordDict("NO_SUCH_KEY"));
	}

	[Fact]
	public void L23_Numpad_moves_by_its_handle_closes_on_a_tap_and_types_the_PIN()
	{
		Register("2301", "Kim").Dispose();
		using var p = SignIn("2301", "Kim");
		p.WaitText("Login/Title");
		// Dragging by the handle moves the numpad and leaves it open.
		p.Touch("drag Handle 200 -100");
		Assert.Single(p.Touch("texts Key1/Text"));
		// A drag of 0 0 counts as a tap, which closes the numpad.
		p.Touch("drag Handle 0 0");
		Assert.Empty(p.Touch("texts Key1/Text"));
		p.Touch("click Numpad");
		// 1, 2, 9, Delete, 3 leaves 123. The PIN field shows it masked as three asterisks.
		foreach (string key in new[] { "Key1", "Key2", "Key9", "Delete", "Key3" }) p.Touch("click " + key);
		Assert.Equal(new[] { "Lobby/Canvas/Login/PIN/Text: ***" }, p.Touch("texts PIN/Text"));
		// The fourth digit completes the PIN and logs in without a button, and the numpad closes.
		p.Touch("click Key4");
		p.WaitText("Player/Name: Kim");
		Assert.Empty(p.Touch("texts Key1/Text"));
	}

	[Fact]
	public void L24_One_error_popup_at_a_time_and_a_notice_per_call()
	{
		Load();
		int clicks = 0;
		ErrorScript.Popup("first", "OK", () => clicks++);
		// This popup comes while "first" is still open, so it is dropped and its action never
		// runs.
		ErrorScript.Popup("second", "OK", () => clicks++);
		Engine.Step();
		Assert.Equal(new[] { "first" }, Object.FindObjectsOfType<ErrorScript>().Select(e => e.tMessage.text));
		ErrorScript.singleton.button.OnPointerClick(new PointerEventData());
		NoticScript a = NoticScript.Show("gain", "OK", () => clicks += 10), b = NoticScript.Show("loss", "OK", () => clicks += 100);
		Engine.Step();
		Assert.Equal(2, Object.FindObjectsOfType<NoticScript>().Length);
		b.button.OnPointerClick(new PointerEventData());
		Engine.Step();
		// 1 from the first error's OK plus 100 from b gives 101. a is still open, so its 10 is not
		// added.
		Assert.Equal(101, clicks);
		Assert.True(ErrorScript.singleton == null);
		Assert.Equal(new[] { a }, Object.FindObjectsOfType<NoticScript>());
	}

	[Fact]
	public void Rank_counts_the_title_data_thresholds_reached()
	{
		Rank.Init(new Dictionary<string, string> { { "rank1", "0" }, { "rank2", "1000" }, { "rank3", "10000" }, { "rank4", "100000" }, { "rank5", "1000000" } });
		// 999 has only reached rank1's 0, so it is rank 1. 99999 reaches 10000 but not 100000, so
		// it is rank 3. 5000000 passes all five.
		Assert.Equal(new[] { 1, 1, 2, 3, 5 }, new[] { 0, 999, 1000, 99999, 5000000 }.Select(Rank.GetRank));
		// With no title data, every score is rank 0.
		Rank.Init(null);
		Assert.Equal(0, Rank.GetRank(5000));
	}

	[Fact]
	public void TimeHelper_round_trips_a_time_in_UTC()
	{
		// 18:30:15.250 local time must come back as the same instant in UTC, milliseconds
		// included.
		var local = new DateTime(2024, 3, 1, 18, 30, 15, 250, DateTimeKind.Local);
		string text = TimeHelper.TimeToString(local);
		Assert.EndsWith("Z", text);
		DateTime back = TimeHelper.StringToTime(text);
		Assert.Equal(DateTimeKind.Utc, back.Kind);
		Assert.Equal(local.ToUniversalTime(), back);
	}

	[Fact]
	public void Register_fields_refuse_a_short_name_unequal_PINs_an_empty_email_and_a_short_telephone()
	{
		var go = new GameObject("register");
		// characterLimit is set before text, so the text setter already cuts to it.
		InputField Field(string text, int limit = 0) { var f = go.AddComponent<InputField>(); f.characterLimit = limit; f.text = text; return f; }
		var failed = new List<string>();
		var r = new MainPlayfab.RegisterField
		{
			UserName = Field("ab"), Password = Field("1234"), RePassword = Field("1243"), Email = Field(""), Telephone = Field("081", 10),
			OnUserNameFailed = new MainPlayfab.ErrorEvent(), OnPasswordFailed = new MainPlayfab.ErrorEvent(),
			OnEmailFailed = new MainPlayfab.ErrorEvent(), OnTelephoneFailed = new MainPlayfab.ErrorEvent(),
		};
		r.OnUserNameFailed.AddListener(s => failed.Add("name"));
		r.OnPasswordFailed.AddListener(s => failed.Add("pin"));
		r.OnEmailFailed.AddListener(s => failed.Add("email"));
		r.OnTelephoneFailed.AddListener(s => failed.Add("telephone"));
		// IsThereError raises each failed event, in the order name, PIN, email, telephone, and
		// returns true.
		Assert.True(r.IsThereError());
		Assert.Equal(new[] { "name", "pin", "email", "telephone" }, failed);
		failed.Clear();
		r.UserName.text = "abc"; r.RePassword.text = "1234"; r.Email.text = "a@b.c"; r.Telephone.text = "0812345678";
		Assert.False(r.IsThereError());
		// PIN 1234 is sent as the password 12341234.
		Assert.Equal("12341234", r.GetRequest("T").Password);
		// Otherwise these InputFields would stay for FindObjectsOfType in later in-process tests.
		Object.DestroyImmediate(go);
	}

	// ---- the Host's scene in-process

	static void Load(Action<MainPlayfab> beforeStart = null)
	{
		// sceneLoaded runs after the scene's objects awake and before their Start, so beforeStart
		// can set inspector values in time.
		Action<Scene, LoadSceneMode> hook = (s, m) => beforeStart?.Invoke(Object.FindObjectOfType<MainPlayfab>());
		SceneManager.sceneLoaded += hook;
		SceneManager.LoadScene("_MainMenu");
		// Load ends only once FacebookLogin is live. The hook is removed in finally, so later
		// reloads, such as the one in L20, do not run beforeStart again.
		try { Until(() => Object.FindObjectsOfType<Button>().Any(b => b.name == "FacebookLogin" && b.interactable)); }
		finally { SceneManager.sceneLoaded -= hook; }
	}

	/// <summary>
	/// RunUntil returns false when the condition is not met within its limit of 60, and the assert
	/// then fails the test.
	/// </summary>
	static void Until(Func<bool> condition) { Assert.True(Engine.RunUntil(condition, 60)); }

	/// <summary>
	/// First throws when no component has that name.
	/// </summary>
	static T Find<T>(string name) where T : Component { return Object.FindObjectsOfType<T>().First(c => c.name == name); }

	/// <summary>
	/// A panel counts as shown when a Transform of that name sits directly under one named Canvas.
	/// </summary>
	static bool Visible(string panel) { return Object.FindObjectsOfType<Transform>().Any(t => t.name == panel && t.parent != null && t.parent.name == "Canvas"); }

	/// <summary>
	/// The click goes straight to the button, and one Step lets what it started run.
	/// </summary>
	static void Click(string name) { Find<Button>(name).OnPointerClick(new PointerEventData()); Engine.Step(); }

	static void Type(string name, string text)
	{
		var field = Find<InputField>(name);
		// Select must come first: DeactivateInputField does nothing unless the field is focused,
		// and onEndEdit would never fire.
		field.Select();
		field.text = text;
		field.DeactivateInputField();
		Engine.Step();
	}

	// The scene in-process is left: chat and Photon closed, popups and the lobby gone.
	public void Dispose()
	{
		// Tests that use only Hosts never load the scene here, so there is nothing to remove.
		if (SceneManager.GetActiveScene().name != "_MainMenu") return;
		if (SocketIOChat.singleton != null) SocketIOChat.singleton.Disconnect();
		foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects()) Object.DestroyImmediate(root);
		PhotonNetwork.Disconnect();
		// Gives the Photon disconnect and the destroyed objects time to settle before the popups
		// are looked for.
		Engine.RunFor(0.2f);
		// Popups live outside the scene, among the roots kept across loads, so destroying the
		// scene leaves them; they are removed here.
		foreach (var popup in Engine.DontDestroyRoots().Where(r => r.GetComponent<ErrorScript>() || r.GetComponent<NoticScript>())) Object.DestroyImmediate(popup);
		// The logged-in state is cleared, so the next test starts logged out.
		PF_User.Clear();
	}
}
