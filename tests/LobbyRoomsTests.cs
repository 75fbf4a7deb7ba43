/*
 * Drives Host processes, one per player, with text touches ("click", "type", "texts", "buttons",
 * "wait") and waits on the lines they return through Until and Gone. SignUp has to bring a player
 * into the lobby before any other touch. Some tests also make this process a Photon client:
 * Connect must come before any PhotonNetwork room call, and Disconnect runs in a finally. InLobby
 * loads the lobby scene in this process for components that no touch reaches. PF_User.info is
 * static state shared across tests, so each test that sets it puts it back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The lobby's rooms and social side ("_MainMenu"): room creation and list, inbox, chat, private messages, presence,
/// profile, avatar, ping and sound, played on Host processes (one per player) against the server stand-in; and the
/// rules the room classes carry.
/// </summary>
public class LobbyRoomsTests : IClassFixture<Server>
{
	// ---- players

	// A new player's device: signs in with Facebook, has no account yet, registers with the PIN and is in the lobby.
	static Player SignUp(Player p, string fbId, string pin = "1234")
	{
		// The test passes only on a FacebookLogin line without "not interactable", so the click
		// waits for the button to become usable.
		Until(p, "buttons", "FacebookLogin", l => !l.Contains("not interactable"));
		p.Touch("click FacebookLogin");
		// The Register/Email field shows only for a Facebook id that has no account yet, which is
		// why every test uses fresh ids.
		Until(p, "buttons", "Register/Email");
		p.Touch("type Email " + fbId + "@example.com");
		p.Touch("type Password " + pin);
		p.Touch("type ConfirmPassword " + pin);
		// The id is left-padded to eight digits after "08": "3101" gives "0800003101".
		p.Touch("type Telephone 08" + fbId.PadLeft(8, '0'));
		p.Touch("click SignUp");
		// Player/Money is the lobby's money text; the sign-up is done once it shows.
		p.WaitText("Player/Money");
		return p;
	}

	static Player[] SignUp(params string[][] players)
	{
		// Each pair is a Facebook id and a display name; every player starts in the "_MainMenu"
		// scene.
		var started = players.Select(x => new Player("_MainMenu", x[0], x[1])).ToArray();
		// Players sign up one after another, each with its id as the Facebook id and the default
		// PIN.
		for (int i = 0; i < started.Length; i++) SignUp(started[i], players[i][0]);
		return started;
	}

	// Repeats a touch until one of its lines holds the word (and passes the test); returns that line.
	static string Until(Player p, string touch, string word, Func<string, bool> test = null, double seconds = 20)
	{
		return p.Until(touch, word, test, seconds);
	}

	static void Gone(Player p, string touch, string word, double seconds = 20)
	{
		// The deadline is set once, so the whole wait is bounded by seconds and not each poll.
		var end = DateTime.UtcNow.AddSeconds(seconds);
		// The touch is repeated until none of its lines holds the word, so a touch that returns
		// nothing ends the wait at once.
		while (p.Touch(touch).Any(l => l.Contains(word)))
		{
			if (DateTime.UtcNow > end) throw new TimeoutException(touch + ": still shows " + word);
			// The 0.2 s pause is a Host touch, so the player's own process advances between polls.
			p.Touch("wait 0.2");
		}
	}

	/// <summary>
	/// Only fills and submits the form; callers check the result themselves, either an error or the
	/// form disappearing.
	/// </summary>
	static void CreateRoom(Player p, string name, string password, string tier)
	{
		p.Touch("click OpenCreateRoom");
		p.Touch("type RoomName " + name);
		p.Touch("type RoomPassword " + password);
		p.Touch("click BetTier");
		p.Touch("click " + tier);
		p.Touch("click CreateRoomButton");
	}

	// ---- this process as another Photon client in the game's lobby (LobbyUI.gameVersion)

	static void Connect()
	{
		PhotonNetwork.ConnectUsingSettings("pokdeng0.1");
		// Fails the test if the lobby is not reached within 10 seconds of engine time.
		Assert.True(Engine.RunUntil(() => PhotonNetwork.insideLobby, 10));
	}

	static void Disconnect()
	{
		PhotonNetwork.Disconnect();
		// Gives the engine 0.2 s to process the disconnect before the test goes on.
		Engine.RunFor(0.2f);
	}

	// ---- jobs

	[Fact]
	public void L10_a_room_is_created_with_the_chosen_settings_unless_money_is_short()
	{
		using Player a = SignUp(new[] { "3101", "Maker10" })[0];
		// Opened again while it still fades out: the form stays.
		a.Touch("click OpenCreateRoom");
		a.Touch("click CancelCreateRoom");
		a.Touch("click OpenCreateRoom");
		// The half-second wait lets the form's fade finish before typing.
		a.Touch("wait 0.5");
		a.Touch("type RoomPassword 12");
		Assert.Empty(a.Touch("texts RoomPassword/"));
		CreateRoom(a, "Alpha", "1234", "Tier2");
		// The new player's money is below what Tier2 needs, so an error naming the minimum of
		// 22500 appears instead of a room.
		Assert.Contains("ต้องการทุนขั้นต่ำ: 22500", a.WaitText("ErrorMessage"));
		a.Touch("click ErrorButton");
		a.Touch("click BetTier");
		// The VIP tier takes its own minimum and maximum bets, here 20 and 60, typed before the
		// tier is picked.
		a.Touch("type VipMin 20");
		a.Touch("type VipMax 60");
		a.Touch("click TierVIP");
		a.Touch("click TimeToggle(Clone)#1");
		a.Touch("click CreateRoomButton");
		// The create form vanishing from the texts is the sign that the room was made.
		Gone(a, "texts", "OpenCreateRoom");

		Connect();
		try
		{
			Assert.True(Engine.RunUntil(() => PhotonNetwork.GetRoomList().Any(r => r.Name == "Alpha"), 10));
			RoomInfoStruct room = RoomInfoHelper.GetInfo(PhotonNetwork.GetRoomList().First(r => r.Name == "Alpha"));
			// Expected: password 1234, time 10 from the second time toggle, bet option 3 for VIP,
			// bets 20 to 60, and five bet values.
			Assert.Equal(("1234", (byte)10, (byte)3, 20, 60, 5), (room.password, room.time, room.betOption, room.betMin, room.betMax, room.betValues.Length));
			Assert.InRange(room.number, 1000, 9999);
		}
		finally { Disconnect(); }

		// Bet toggles made from bet amounts (their labels): each picks the tier at its place.
		InLobby(() =>
		{
			CreateRoomUI create = MainPlayfab.Singleton.createRoom;
			// Labels taken from Bets: clicking the toggle at place 1 should set betMax to Bets[1],
			// which is 100.
			create.refer.Bets = new[] { 50, 100, 500, 500 };
			create.GetComponent<CanvasGroupFunction>().ShowTranslate(true);
			Click(create.refer.betTemp[1].GetComponent<Toggle>());
			Assert.Equal((20, 100), (create.info.betMin, create.info.betMax));
		});
	}

	[Fact]
	public void L11_the_room_list_finds_the_room_still_played_in_filters_and_joins_with_the_password()
	{
		Player[] players = SignUp(new[] { "3111", "Host11" }, new[] { "3112", "Guest11" });
		using Player a = players[0], b = players[1];
		CreateRoom(a, "Beta", "4321", "Tier0");
		Connect();
		try
		{
			// A table the guest still plays at, its players published as RoomScript does (a digit, then the ids).
			var playing = RoomInfoStruct.GetDefault();
			playing.name = "Gamma";
			playing.number = 7777;
			// The users string is one digit followed by the packed ids; the guest 3112 is among
			// them, though not actually in the room.
			playing.users = "4" + RoomHelper.Pack(new[] { "3112", "3119" });
			PhotonNetwork.CreateRoom(playing.name, playing.GetRoomOption(), TypedLobby.Default);
			// This process now sits in Gamma, which is why that room lists one player.
			Assert.True(Engine.RunUntil(() => PhotonNetwork.inRoom, 10));

			string beta = Until(b, "texts", " Beta 1/10 10 - 50 *");
			b.Touch("click OpenCreateRoom");
			b.Touch("click CreateRoomButton");
			// A player listed in another room's users cannot make a new one; the notice names that
			// room's number.
			Assert.Contains("คุณยังเล่นอยู่ในห้อง: 7777", b.WaitText("NoticeMessage"));
			b.Touch("click NoticeButton");
			// After the notice the list is narrowed to the room still played in, each line written
			// as "number name count min - max".
			Assert.Equal(new[] { "7777 Gamma 1/10 0 - 0" }, b.Touch("texts RoomItem").Select(l => l.Split(": ")[1]));

			// The text after ": " starts with the room number; its first word becomes the filter.
			b.Touch("type RoomFilter " + beta.Split(": ")[1].Split(' ')[0]);
			b.Touch("click RoomItem(Clone)");
			b.Touch("type JoinPassword 1111");
			// The wrong password leaves the player in the lobby and shows an error.
			Assert.Contains("รหัสผ่านไม่ถูกต้อง", b.WaitText("ErrorMessage"));
			b.Touch("click ErrorButton");
			b.Touch("click RoomItem(Clone)");
			b.Touch("type JoinPassword 4321");
			// The right password joins, which takes the player out of the lobby.
			Gone(b, "texts", "OpenCreateRoom");
		}
		finally { Disconnect(); }
	}

	[Fact]
	public void L12_gifts_are_listed_and_deleted_one_and_all()
	{
		using Player a = SignUp(new[] { "3121", "Mail12" })[0];
		// Two gifts arrive: the backend writes them into the player's data as "<sender>_<amount in hundredths>".
		Gift("3121", "1234", new JObject { ["mail0"] = "3129_12345", ["mail3"] = "3129_500000" });
		// 500000 hundredths shows as "5,000"; the wait is up to 30 s because the gift has to reach
		// the client first.
		Until(a, "texts", "Gift: ส่งของขวัญให้คุณ 5,000 บาท", seconds: 30);
		// 12345 hundredths appears as 123 baht.
		Assert.Contains("ส่งของขวัญให้คุณ 123 บาท", a.WaitText("Gift: "));
		Assert.EndsWith("MailCount: 2", a.WaitText("MailCount"));

		// The second delete button removes the 5,000 gift, as the next assertions check.
		a.Touch("click DeleteMail#1");
		Until(a, "texts", "MailCount: 1");
		Assert.DoesNotContain(a.Touch("texts Gift"), l => l.Contains("5,000"));
		a.Touch("click DeleteAllMail");
		Gone(a, "texts", "Gift: ");
		Gone(a, "texts", "MailCount");

		// The inbox in this process, its deletes lost on the way: the gift stays and the list stays usable.
		Gift("3121", "1234", new JObject { ["mail1"] = "3129_100" });
		// Logs in here as the same player, so the InboxUI in this process loads that player's
		// mail.
		PF_User.info = Server.LogIn("3121");
		InLobby(() =>
		{
			var inbox = Object.FindObjectOfType<InboxUI>();
			// The delete-all button becoming interactable shows the inbox has finished loading.
			Assert.True(Engine.RunUntil(() => inbox.deleteAllButton.interactable, 10));
			Server.Unreachable(() =>
			{
				Click(inbox.root.GetComponentInChildren<InboxPrefabItem>().deleteButton);
				// Even when a delete fails, the canvas has to become interactable again within 5
				// s.
				Assert.True(Engine.RunUntil(() => inbox.canvas.interactable, 5));
				Click(inbox.deleteAllButton);
				Assert.True(Engine.RunUntil(() => inbox.canvas.interactable, 5));
			});
			// Neither failed delete removed the item from the list.
			Assert.Single(inbox.root.GetComponentsInChildren<InboxPrefabItem>());
		});
		// Resetting the shared login keeps later tests from running as this player.
		PF_User.info = null;
	}

	[Fact]
	public void L13_a_lobby_chat_line_reaches_every_player()
	{
		Player[] players = SignUp(new[] { "3131", "Talker13" }, new[] { "3132", "Reader13" });
		using Player a = players[0], b = players[1];
		a.Touch("type ChatInput hello lobby");
		a.Touch("click ChatSend");
		// Chat lines are rich text: the name in white, the message in black.
		Assert.Contains("Talker13: </color><color=#000000>hello lobby</color>", b.WaitText("hello lobby"));
		// The sender's line is named after the sender's id, which is what other tests click to
		// open a profile.
		Assert.EndsWith("ChatLines/3131: <color=#FFFFFF>Talker13: </color><color=#000000>hello lobby</color>", a.WaitText("hello lobby"));
		// The input is cleared once the line is sent.
		Assert.Empty(a.Touch("texts ChatInput/"));
	}

	[Fact]
	public void A_chat_record_is_read_through_its_nested_json()
	{
		// The message field is itself JSON carrying the channel and the text, and ToString joins
		// the username with that inner text.
		var rec = new SocketIOChat._NewMessage { username = "frank", message = "{\"channel\":\"public\",\"message\":\"hi\"}" };
		Assert.Equal("public", rec.GetMessage.channel);
		Assert.Equal("frank: hi", rec.ToString());
	}

	[Fact]
	public void L14_a_private_message_opens_the_private_chat_on_the_receiver()
	{
		Player[] players = SignUp(new[] { "3141", "Whisper14" }, new[] { "3142", "Hearer14" });
		using Player a = players[0], b = players[1];
		b.Touch("type ChatInput hi");
		b.Touch("click ChatSend");
		a.WaitText("ChatLines/3142");
		// Clicking the sender's chat line opens that sender's profile.
		a.Touch("click ChatLines/3142");
		a.WaitText("ProfileName: Hearer14");
		a.Touch("click ProfileMessage");
		a.Touch("type PrivateInput psst");
		a.Touch("click PrivateSend");
		Assert.EndsWith("PrivateLine(Clone): Whisper14: <color=white>psst</color>", b.WaitText("PrivateLine"));
		// The private chat opens on the receiver's side titled with the sender, and on the
		// sender's side titled with the receiver.
		Assert.EndsWith("PrivateTitle: Whisper14", b.WaitText("PrivateTitle"));
		Assert.EndsWith("PrivateTitle: Hearer14", a.WaitText("PrivateTitle"));
	}

	[Fact]
	public void L15_a_friend_button_comes_with_the_status_ping_and_goes_after_the_timeout()
	{
		Player[] players = SignUp(new[] { "3151", "Stayer15" }, new[] { "3152", "Leaver15" });
		using Player a = players[0];
		using (Player b = players[1])
		{
			Until(a, "buttons", "Friends/FriendButton(Clone)");
			Until(b, "buttons", "Friends/FriendButton(Clone)");
			// Each player sees exactly one friend button: the other player's.
			Assert.Single(a.Touch("buttons"), l => l.Contains("FriendButton"));
		}
		// Once b's process is gone, its button disappears only after the presence timeout, so the
		// wait is 50 s.
		Gone(a, "buttons", "FriendButton", 50);

		// The editor's "test online" simulation, logged in: its fake status pings list their ids as online.
		PF_User.info = new GetPlayerCombinedInfoResultPayload { AccountInfo = new UserAccountInfo { Username = "3151" } };
		InLobby(() =>
		{
			var chat = Object.FindObjectOfType<MyChatUI>();
			// The simulation is reached through SendMessage by method name.
			chat.SendMessage("SimulateGetMessages");
			Assert.True(Engine.RunUntil(() => chat.online.logs != null && chat.online.logs.ContainsKey("100000000000005"), 5));
		});
		PF_User.info = null;
	}

	[Fact]
	public void L17_a_profile_opens_from_a_chat_line_with_the_players_name()
	{
		Player[] players = SignUp(new[] { "3171", "Viewer17" }, new[] { "3172", "Shown17" });
		using Player a = players[0], b = players[1];
		b.Touch("type ChatInput look");
		b.Touch("click ChatSend");
		a.WaitText("ChatLines/3172");
		// No profile is open before the click.
		Assert.Empty(a.Touch("texts ProfileName"));
		a.Touch("click ChatLines/3172");
		Assert.EndsWith("ProfileWindow/ProfileName: Shown17", a.WaitText("ProfileName"));
		a.Touch("click ProfileClose");
		Assert.Empty(a.Touch("texts ProfileName"));
	}

	[Fact]
	public void L18_the_chosen_avatar_is_kept_in_the_players_data()
	{
		using (Player a = SignUp(new[] { "3181", "Face18" })[0])
		{
			a.Touch("click OpenAvatar");
			// A new player has no avatar marked as in use.
			Assert.Empty(a.Touch("texts Using"));
			a.Touch("click AvatarItem(Clone)#2");
			a.Touch("click AvatarConfirm");
			a.WaitText("AvatarItem(Clone)/Using");
		}
		// The same player on another device: logs in with the PIN; the picker marks the avatar from the user data.
		using (Player again = new Player("_MainMenu", "3181", "Face18"))
		{
			Until(again, "buttons", "FacebookLogin", l => !l.Contains("not interactable"));
			again.Touch("click FacebookLogin");
			Until(again, "buttons", "Login/PIN");
			again.Touch("type PIN 1234");
			again.WaitText("Player/Money");
			again.Touch("click OpenAvatar");
			// After a PIN login on a fresh process, exactly one avatar is marked, read back from
			// the stored user data.
			Assert.Single(again.Touch("texts Using"));
		}

		// Built-in ids give their avatar; any other id (none chosen, a Facebook picture) gives none.
		var go = new GameObject("avatars");
		var avatars = go.AddComponent<SelectAvatarUI>();
		avatars.avatars = new[] { new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2) };
		// The static lookup returns the instance's texture at the parsed index; "-1", "3" (past
		// the three textures) and "avatar" all give null.
		Assert.Same(avatars.avatars[2], SelectAvatarUI.GetProfileAvatar("2"));
		Assert.Null(SelectAvatarUI.GetProfileAvatar("-1"));
		Assert.Null(SelectAvatarUI.GetProfileAvatar("3"));
		Assert.Null(SelectAvatarUI.GetProfileAvatar("avatar"));
		Object.Destroy(go);
	}

	[Fact]
	public void L19_the_lobby_shows_the_ping_and_a_ping_past_max_ping_disconnects()
	{
		using (Player a = SignUp(new[] { "3191", "Pinger19" })[0])
			Assert.InRange(int.Parse(a.WaitText("Ping: PING ").Split("PING ")[1]), 0, 400);

		PingHandle NewPing()
		{
			var go = new GameObject("ping");
			var handle = go.AddComponent<PingHandle>();
			handle.text = go.AddComponent<Text>();
			handle.colors = new[] { Color.green, Color.yellow, Color.red };
			return handle;
		}
		// A login that asked for no title data (the Photon quick test's) still shows the ping.
		PF_User.info = new GetPlayerCombinedInfoResultPayload();
		PingHandle plain = NewPing();
		// One step runs the new component's startup with title data missing.
		Engine.Step();
		// max_ping from the title data: below any round trip, so the time limit runs out and Photon is left.
		PF_User.info = new GetPlayerCombinedInfoResultPayload { TitleData = new Dictionary<string, string> { { "max_ping", "-1" } } };
		PingHandle ping = NewPing();
		try
		{
			Connect();
			Assert.True(Engine.RunUntil(() => ping.text.text.StartsWith("PING ") && plain.text.text.StartsWith("PING "), 5));
			// The new text starts out green, the first of the three colours.
			Assert.Equal(Color.green, ping.text.color);
			// The disconnect must happen within 15 s of engine time.
			Assert.True(Engine.RunUntil(() => !PhotonNetwork.connected, 15));
		}
		finally
		{
			Disconnect();
			Object.Destroy(ping.gameObject);
			Object.Destroy(plain.gameObject);
			PF_User.info = null;
		}

		// Time past max_ping drains back while the ping is low, as fast as it came: 1 s up, then 0.5 s down.
		var high = new MyTimeout();
		high.Reset(10, () => { });
		Engine.Step(1f);
		// Twenty-five steps of 0.02 s give 0.5 s of draining through ReverseUpdate.
		for (int i = 0; i < 25; i++) { Engine.Step(0.02f); high.ReverseUpdate(); }
		Assert.InRange(high.GetFillTime, 0.04f, 0.06f);
	}

	[Fact]
	public void L21_the_mute_toggles_mute_music_and_effects_and_the_sound_panel_opens()
	{
		PF_User.info = null;
		InLobby(() =>
		{
			// AudioManager builds its dictionary after load; the test waits for it before touching
			// sound.
			Assert.True(Engine.RunUntil(() => AudioManager.Singleton != null && AudioManager.Singleton.newDict != null, 10));
			var bgm = BGMScript.Singleton;
			Assert.Equal("Lobby", bgm.mixer.currentSnapshot.name);
			var settings = Object.FindObjectOfType<AudioLobby>();
			Click(settings.bgm);
			Assert.True(bgm.sources.Length > 0 && bgm.sources.All(s => s.mute));
			// Muting the music is saved in PlayerPrefs as mute_bgm = 1.
			Assert.Equal(1, PlayerPrefs.GetInt("mute_bgm"));
			Click(settings.bgm);
			Assert.DoesNotContain(bgm.sources, s => s.mute);

			var audio = AudioManager.Singleton;
			Click(GameObject.Find("SoundButton").GetComponent<Button>());
			// Half a second lets the panel finish opening, so it reaches full scale.
			Engine.RunFor(0.5f);
			Assert.True(audio.IsPanelOpen && audio.cancelPanel.activeSelf);
			Assert.Equal(Vector3.one, audio.panel.localScale);
			int before = Object.FindObjectsOfType<AudioSource>().Length;
			AudioManager.Play("welcome", Vector3.zero);
			// Playing a sound adds exactly one AudioSource.
			Assert.Equal(before + 1, Object.FindObjectsOfType<AudioSource>().Length);
			Click(audio.toggleFX);
			Assert.True(audio.MuteFX);
			AudioManager.Play("welcome", Vector3.zero);
			// With effects muted, Play adds no source.
			Assert.Equal(before + 1, Object.FindObjectsOfType<AudioSource>().Length);
			// Effects are turned back on so the sound state does not carry over.
			Click(audio.toggleFX);
		});
	}

	/// <summary>
	/// Calls the click handler directly; no raycast or event system is involved.
	/// </summary>
	static void Click(Selectable widget)
	{
		((IPointerClickHandler)widget).OnPointerClick(new PointerEventData());
	}

	// The lobby scene in this process, for what no Host touch reaches; unloaded after.
	static void InLobby(Action run)
	{
		// Registers the Host's scenes so "_MainMenu" can be loaded by name.
		Host.Stage.RegisterAll();
		SceneManager.LoadScene("_MainMenu", LoadSceneMode.Additive);
		// One step runs the scene's startup code before run is called.
		Engine.Step();
		try { run(); }
		finally
		{
			SceneManager.UnloadSceneAsync("_MainMenu");
			Engine.Step();
			// The music singleton is destroyed explicitly after the unload, so none is left for
			// the next load.
			Object.Destroy(BGMScript.Singleton.gameObject);
			Engine.Step();
		}
	}

	// ---- rules

	[Fact]
	public void Room_settings_round_trip_through_the_rooms_properties_with_their_types()
	{
		var info = RoomInfoStruct.GetDefault();
		info.name = "Rules";
		info.password = "2468";
		info.time = 10;
		info.betOption = 2;
		info.betMin = 100;
		info.betMax = 500;
		info.betValues = new[] { 100, 200, 300, 400, 500 };
		info.users = "7" + RoomHelper.Pack(new[] { "5001", "5002" });
		RoomInfoStruct back;
		Connect();
		try
		{
			PhotonNetwork.CreateRoom(info.name, info.GetRoomOption(), TypedLobby.Default);
			Assert.True(Engine.RunUntil(() => PhotonNetwork.inRoom, 10));
			// The time setting is stored as a byte among the room properties.
			Assert.IsType<byte>(PhotonNetwork.room.CustomProperties["t"]);
			// Rooms are created with MaxSeat as their player limit.
			Assert.Equal(RoomInfoStruct.MaxSeat, PhotonNetwork.room.MaxPlayers);
			back = RoomInfoHelper.GetInfo(PhotonNetwork.room);
		}
		finally { Disconnect(); }
		Assert.Equal((info.name, info.password, info.time, info.betOption, info.betMin, info.betMax, info.number, info.users),
			(back.name, back.password, back.time, back.betOption, back.betMin, back.betMax, back.number, back.users));
		// Bet values are compared on their own, since the tuple holds only scalar fields.
		Assert.Equal(info.betValues, back.betValues);

		// The step between bet options, so that the last option bets betMax; the money a dealer and a hand need.
		Assert.Equal(100, back.GetBetMultiply(back.betValues.Length - 1));
		Assert.Equal(0, back.GetBetMultiply(0));
		// For betMax 500 the dealer needs 22500 and a player 500, the same 22500 the Tier2 error
		// named.
		Assert.Equal((22500, 500), (back.MinimumDealerMoneyNeed, back.MinimumClientMoneyNeed));
	}

	[Fact]
	public void The_user_list_packs_and_finds_a_player_with_or_without_the_tables_leading_digit()
	{
		string[] users = { "5001", "5002" };
		// Packing and then reading ids gives the same ids back, and an empty list stays empty.
		Assert.Equal(users, RoomHelper.GetUsers(RoomHelper.Pack(users)));
		Assert.Empty(RoomHelper.GetUsers(RoomHelper.Pack(new string[0])));

		var info = RoomInfoStruct.GetDefault();
		info.users = "3" + RoomHelper.Pack(users);
		Assert.True(info.IsInRoom("5001") && info.IsInRoom("5002"));
		// Only whole ids match: a part of an id, an empty string and null are all rejected.
		Assert.False(info.IsInRoom("500") || info.IsInRoom("001") || info.IsInRoom("") || info.IsInRoom(null));
		info.users = RoomHelper.Pack(users);
		// Without the leading digit the same id is still found.
		Assert.True(info.IsInRoom("5001"));

		string[] ten = Enumerable.Range(0, 10).Select(i => "60" + i).ToArray();
		info.users = "3" + RoomHelper.Pack(ten);
		// Ten ids fill the room; nine, or the digit alone, do not.
		Assert.True(info.IsRoomFull());
		info.users = "3" + RoomHelper.Pack(ten.Skip(1).ToArray());
		Assert.False(info.IsRoomFull());
		info.users = "3";
		Assert.False(info.IsRoomFull());
	}

	// A gift arriving: the backend writes user data of the player (logged in there with the PIN as password).
	static void Gift(string user, string pin, JObject data)
	{
		using var http = new HttpClient { BaseAddress = new Uri(StandIn.Settings.Server) };
		string Post(string api, JObject body, string ticket)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, "/Client/" + api) { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
			if (ticket != null) request.Headers.Add("X-Authorization", ticket);
			// Sends synchronously and fails the test on any status that is not a success.
			HttpResponseMessage response = http.Send(request);
			Assert.True(response.IsSuccessStatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}
		// The password is the PIN written twice, as the lobby registers it: "1234" becomes
		// "12341234".
		string login = Post("LoginWithPlayFab", new JObject { ["Username"] = user, ["Password"] = pin + pin, ["TitleId"] = "POKDENG" }, null);
		// The session ticket from the login authorises the data write through the X-Authorization
		// header.
		Post("UpdateUserData", new JObject { ["Data"] = data }, (string)JObject.Parse(login)["data"]["SessionTicket"]);
	}
}
