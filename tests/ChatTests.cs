using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnitySocketIO;
using Xunit;

/// <summary>
/// The lobby chat (SocketIOChat, MyChatUI) and the report tools (FirebaseMonitor) against the server stand-in.
/// </summary>
public class ChatTests : IClassFixture<Server>
{
	static void As(string user, string display)
	{
		PF_User.info = new GetPlayerCombinedInfoResultPayload { AccountInfo = new UserAccountInfo { Username = user, TitleInfo = new UserTitleInfo { DisplayName = display } } };
	}

	// One lobby's chat objects as the scene holds them, logged in to the chat server as the given user.
	static MyChatUI Lobby(string user, string display)
	{
		var go = new GameObject("lobby " + user);
		go.SetActive(false);
		go.AddComponent<SocketIOController>();
		SocketIOChat chat = go.AddComponent<SocketIOChat>();
		MyChatUI ui = chat.ui = go.AddComponent<MyChatUI>();
		ui.online = new MyChatUI.TestOnline { OnNewUserOnline = new MyChatUI.TestOnline.MyEvent(), OnUserOffline = new MyChatUI.TestOnline.MyEvent() };
		ui.color = new MyChatUI.PresetColor();
		ui.root = new GameObject("chat list").transform;
		ui.prefab = Engine.Asset(() =>
		{
			var line = new GameObject("line");
			line.AddComponent<Button>();
			return line.AddComponent<Text>();
		});
		go.SetActive(true);
		Engine.Step();
		As(user, display);
		chat.Login();
		Assert.True(Engine.RunUntil(() => chat.IsOK != -1, 10));
		return ui;
	}

	[Fact]
	public void A_lobby_chat_line_reaches_every_client()
	{
		MyChatUI alice = Lobby("alice", "Alice"), bob = Lobby("bob", "Bob");
		As("alice", "Alice");
		alice.PublishMessage("hello");
		Assert.True(Engine.RunUntil(() => alice.list.Count == 1 && bob.list.Count == 1, 10));
		Assert.Contains("Alice: </color>", bob.list[0].text);
		Assert.Contains(">hello</color>", bob.list[0].text);
		Assert.Equal("alice", bob.list[0].name);
		alice.Logout();
		bob.Logout();
	}

	[Fact]
	public void A_second_login_of_an_online_user_is_logged_out_with_a_popup()
	{
		MyChatUI first = Lobby("carol", "Carol");
		var go = new GameObject("main");
		go.SetActive(false);
		go.AddComponent<FacebookScript>();
		MainPlayfab.Singleton = go.AddComponent<MainPlayfab>();
		MainPlayfab.Singleton.OnLogout = new UnityEvent();
		Engine.RegisterResource("error", () => Engine.Asset(() =>
		{
			var popup = new GameObject("error").AddComponent<ErrorScript>();
			popup.tMessage = popup.gameObject.AddComponent<Text>();
			popup.tButton = new GameObject("label").AddComponent<Text>();
			popup.button = popup.gameObject.AddComponent<Button>();
			return popup;
		}));

		MyChatUI second = Lobby("carol", "Carol");
		Assert.Equal(1, first.socket.IsOK);
		Assert.Equal(2, second.socket.IsOK);
		Assert.Null(PF_User.info);
		Assert.StartsWith("ล๊อคอินซ้อน", ErrorScript.singleton.tMessage.text);
		Assert.True(Engine.RunUntil(() => !second.socket.IsReady, 5));
		first.Logout();
	}

	[Fact]
	public void A_status_ping_shows_a_user_online_until_the_pings_stop_for_longer_than_the_timeout()
	{
		MyChatUI dave = Lobby("dave", "Dave"), erin = Lobby("erin", "Erin");
		var seen = new List<string>();
		erin.online.OnNewUserOnline.AddListener(id => seen.Add("online " + id));
		erin.online.OnUserOffline.AddListener(id => seen.Add("offline " + id));
		erin.online.enable = true;
		erin.online.timeout = 1;
		erin.online.delayTimeout = 0.25f;
		erin.online.SetStartTime();

		As("dave", "Dave");
		dave.socket.PublishMessage(dave.Channels[1], dave.online.GetEchoString());
		Assert.True(Engine.RunUntil(() => seen.Count == 1, 10));
		Assert.Equal("online dave", seen[0]);
		Assert.True(Engine.RunUntil(() => seen.Count == 2, 10));
		Assert.Equal("offline dave", seen[1]);
		Assert.False(erin.online.logs.ContainsKey("dave"));
		dave.Logout();
		erin.Logout();
	}

	[Fact]
	public void A_chat_record_is_read_through_its_nested_json()
	{
		var rec = new SocketIOChat._NewMessage { username = "frank", message = "{\"channel\":\"public\",\"message\":\"hi\"}" };
		Assert.Equal("public", rec.GetMessage.channel);
		Assert.Equal("frank: hi", rec.ToString());
	}

	[Fact]
	public void An_uploaded_dump_log_is_listed_by_the_report_viewer_and_deleted_from_the_server()
	{
		var go = new GameObject("debug tools");
		go.SetActive(false);
		FireBaseErrorDebug upload = go.AddComponent<FireBaseErrorDebug>();
		FireBaseReportViewer viewer = go.AddComponent<FireBaseReportViewer>();
		viewer.ViewList = new List<MyDebug.Entry>();
		viewer.temps = new List<MyDebug.Entry>();
		viewer.dumpLogs = new List<FireBaseReportViewer.MyDumpLog>();
		go.SetActive(true);
		Engine.Step();

		upload.UploadDumpLog(new MyDebug.MyJson { logs = new List<MyDebug.Entry>(), reports = new List<MyDebug.Entry>() });
		var http = new System.Net.Http.HttpClient();
		Func<string> stored = () => http.GetStringAsync(StandIn.Settings.Server + "/firebase/dump%20logs.json").Result;
		Assert.True(Engine.RunUntil(() => stored() != "null", 10));
		GUI.Press("Connect");
		Engine.RunFor(0.1f);
		GUI.Press("Download Dump Log");
		Assert.True(Engine.RunUntil(() => viewer.dumpLogs.Count == 1, 10));
		Assert.Empty(viewer.dumpLogs[0].obj.logs);
		GUI.Press("Delete");
		Engine.RunFor(0.1f);
		GUI.Press("Confirm");
		Assert.True(Engine.RunUntil(() => stored() == "null", 10));
		Assert.Empty(viewer.dumpLogs);
	}

	[Fact]
	public void The_results_monitor_lists_each_stored_game()
	{
		string results = "{\"g1\":{\"game_id\":\"g1\",\"server_time\":\"t1\",\"player\":[{\"playfab_id\":\"p1\",\"hand\":1,\"bet\":100,\"card_1\":3,\"card_2\":4,\"card_3\":-1,\"score\":7,\"deng\":1,\"type\":\"None\",\"money\":900}]},"
			+ "\"g2\":{\"game_id\":\"g2\",\"server_time\":\"t2\",\"player\":[{\"playfab_id\":\"p2\",\"hand\":2,\"bet\":50,\"card_1\":0,\"card_2\":8,\"card_3\":-1,\"score\":9,\"deng\":2,\"type\":\"Pok\"}]}}";
		using (var http = new System.Net.Http.HttpClient())
			http.PutAsync(StandIn.Settings.Server + "/firebase/results.json", new System.Net.Http.StringContent(results)).Result.EnsureSuccessStatusCode();

		var go = new GameObject("monitor");
		go.SetActive(false);
		FirebaseMonitor monitor = go.AddComponent<FirebaseMonitor>();
		monitor.reports = new List<FirebaseMonitor.report>();
		monitor.buttons = new List<ReportButton>();
		monitor.loading = new GameObject("loading").AddComponent<Animator>();
		monitor.root = new GameObject("root").transform;
		monitor.prefabButton = Engine.Asset(() =>
		{
			var b = new GameObject("report").AddComponent<ReportButton>();
			b.title = b.gameObject.AddComponent<Text>();
			b.gameObject.AddComponent<Button>();
			return b;
		});
		go.SetActive(true);
		Engine.Step();

		monitor.OnLogin();
		Assert.True(monitor.loading.gameObject.activeSelf);
		Assert.True(Engine.RunUntil(() => !monitor.loading.gameObject.activeSelf, 10));
		Assert.Equal(new[] { "g1", "g2" }, monitor.buttons.ConvertAll(b => b.name));
		Assert.Equal("g2 t2", monitor.buttons[1].title.text);
		Assert.Equal("p2: 9 2", monitor.reports[1].player[0].ToString());
		Assert.Equal(900, monitor.reports[0].player[0].money);
		Assert.Equal(0, monitor.reports[1].player[0].money);
	}
}
