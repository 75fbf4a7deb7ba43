// The account rules and the table start that rest on the PlayFab stand-in's answers, through the game's own classes:
// MainPlayfab.RegisterField's checks (L2), registering and logging in with the PIN of each build (L2, L3), and a
// table's OpenRoom / DealCardOne / CurrentHand as the table's own jobs send and read them (T3).
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using Pokdeng;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class PlayFabTests : IClassFixture<Server>, IDisposable
{
	readonly List<GameObject> made = new List<GameObject>();

	GameObject Make(string name)
	{
		var go = new GameObject(name);
		made.Add(go);
		return go;
	}

	// The server stand-in runs for this class (Server); popups are held off by one that is already up.
	public PlayFabTests(Server server)
	{
		ErrorScript.singleton = Make("popup up").AddComponent<ErrorScript>();
		if (BGMScript.Singleton == null) Make("bgm").AddComponent<BGMScript>().snapshots = new[] { new AudioMixerSnapshot(), new AudioMixerSnapshot(), new AudioMixerSnapshot() };
	}

	public void Dispose()
	{
		foreach (GameObject go in made) UnityEngine.Object.DestroyImmediate(go);
	}

	InputField Field(string text, int limit = 0)
	{
		var field = Make("field").AddComponent<InputField>();
		field.characterLimit = limit;
		field.text = text;
		return field;
	}

	MainPlayfab.RegisterField Form(string name, string pin, string again, string email, string phone, List<string> failed)
	{
		var form = new MainPlayfab.RegisterField {
			UserName = name == null ? null : Field(name), Password = Field(pin), RePassword = Field(again),
			Email = email == null ? null : Field(email), Telephone = Field(phone, 10),
			OnUserNameFailed = new MainPlayfab.ErrorEvent(), OnPasswordFailed = new MainPlayfab.ErrorEvent(),
			OnEmailFailed = new MainPlayfab.ErrorEvent(), OnTelephoneFailed = new MainPlayfab.ErrorEvent(), OnRegisterSuccessed = new UnityEvent(),
		};
		form.OnUserNameFailed.AddListener(m => failed.Add("name"));
		form.OnPasswordFailed.AddListener(m => failed.Add("pin"));
		form.OnEmailFailed.AddListener(m => failed.Add("email"));
		form.OnTelephoneFailed.AddListener(m => failed.Add("phone"));
		return form;
	}

	// The lobby's MainPlayfab for a new Facebook identity, with a chat that is switched off, so that the login sequence
	// stops once the login payload is kept.
	MainPlayfab Lobby(bool sixDigitBuild, string pin, List<string> loginFailed)
	{
		PF_User.FacebookID = "fb" + Guid.NewGuid().ToString("N").Substring(0, 12);
		GameObject go = Make("lobby");
		go.SetActive(false);
		MainPlayfab lobby = go.AddComponent<MainPlayfab>();
		go.AddComponent<SocketIOChat>().enabled = false;
		lobby.setting = new PlayFabSharedSettings { TitleId = "STANDIN" };
		lobby.IsPassword6DigitBuild = sixDigitBuild;
		lobby.register = Form(null, pin, pin, null, "0812345678", new List<string>());
		lobby.login = new MainPlayfab.LoginField { Password = Field(""), OnLogined = new UnityEvent(), OnLoginFailed = new MainPlayfab.ErrorEvent() };
		lobby.login.OnLoginFailed.AddListener(loginFailed.Add);
		go.SetActive(true);
		PF_User.info = null;
		lobby.RegisterAccount();
		Assert.True(Engine.RunUntil(() => PF_User.info != null, 15), "registered and logged in");
		return lobby;
	}

	[Theory]
	[InlineData("abc", "1234", "1234", "a@b.c", "0812345678", "")]
	[InlineData("abc", "123456", "123456", "a@b.c", "0812345678", "")]
	[InlineData("ab", "1234", "1234", "a@b.c", "0812345678", "name")]
	[InlineData("abc", "12345", "12345", "a@b.c", "0812345678", "pin")]
	[InlineData("abc", "1234", "4321", "a@b.c", "0812345678", "pin")]
	[InlineData("abc", "1234", "1234", "", "0812345678", "email")]
	[InlineData("abc", "1234", "1234", "a@b.c", "081234567", "phone")]
	public void RegisterField_names_each_field_that_fails(string name, string pin, string again, string email, string phone, string expected)
	{
		var failed = new List<string>();
		bool error = Form(name, pin, again, email, phone, failed).IsThereError();
		Assert.Equal(expected, string.Join(",", failed));
		Assert.Equal(expected != "", error);
	}

	[Fact]
	public void Four_digit_build_registers_the_pin_twice_over_and_logs_in_with_it()
	{
		var failed = new List<string>();
		MainPlayfab lobby = Lobby(false, "1234", failed);
		Assert.Equal(PF_User.FacebookID, PF_User.info.AccountInfo.Username);
		Assert.Equal(1000000, PF_User.info.UserVirtualCurrency["11"]);
		Assert.Equal("hasaccount", PlayerPrefs.GetString(PF_User.FacebookID + "_localaccount"));

		lobby.login.Password.text = "4321";
		lobby.Login();
		Assert.True(Engine.RunUntil(() => failed.Count > 0, 10));
		Assert.Equal("Invalid username or password", failed[0]);
	}

	[Fact]
	public void Six_digit_build_keeps_the_pin_on_the_server_and_refuses_another()
	{
		var failed = new List<string>();
		MainPlayfab lobby = Lobby(true, "123456", failed);
		Assert.Equal("", PF_User.info.TitleData["maintain_message"]);

		lobby.login.Password.text = "654321";
		lobby.Login();
		Assert.True(Engine.RunUntil(() => failed.Count > 0, 10));
		Assert.Equal("รหัสไม่ถูกต้อง", failed[0]);
	}

	static string Run(string function, object parameter)
	{
		var job = new deal_job();
		job.Start(function, parameter);
		Assert.True(Engine.RunUntil(() => job.IsDone, 10), function);
		return job.result;
	}

	[Fact]
	public void Table_opens_a_group_deals_two_cards_and_reads_the_hand_back()
	{
		Lobby(false, "1234", new List<string>());
		string me = PF_User.info.AccountInfo.PlayFabId;
		string group = JsonUtility.FromJson<S_StartGame.ReturnOpenRoom>(Run("OpenRoom", new S_StartGame.OpenRoomInput { room_index = 7, PlayerList = new[] { me + "_1", me + "_2" } })).id;
		Assert.False(string.IsNullOrEmpty(group));

		S_Result.WhoPokResult pok = JsonUtility.FromJson<S_Result.WhoPokResult>(Run("DealCardOne", new dealcardone_input { SharedGroupId = group, player = me + "_1" }));
		pok.Unpack();
		PokdengHand.CurrentHand hand = JsonUtility.FromJson<PokdengHand.CurrentHand>(Run("CurrentHand", new PokdengHand.CurrentHandInput { index = 1 }));
		Assert.Equal(2, hand.HowManyCard);
		Assert.Equal(-2, hand.Hand3);
		Assert.NotEqual(hand.Hand1, hand.Hand2);
		Assert.Equal(hand.type == "pok", pok.unpacked.Contains(me + "_1"));

		PokdengHand.CurrentHand other = JsonUtility.FromJson<PokdengHand.CurrentHand>(Run("CurrentHand", new PokdengHand.CurrentHandInput { index = 2 }));
		Assert.Equal(0, other.HowManyCard);
	}
}
