using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The tools: the debug console and its uploads (MyDebug, FireBaseErrorDebug), the report viewer, the admin monitor,
/// the Photon quick test and the small test scripts; through Hosts, or the Host's scenes in this process.
/// </summary>
public class ToolsTests : IClassFixture<Server>
{
	static ToolsTests() { Host.Stage.RegisterAll(); }

	static string Firebase(string path)
	{
		using var http = new HttpClient();
		return http.GetStringAsync(StandIn.Settings.Server + "/firebase/" + Uri.EscapeDataString(path) + ".json").Result;
	}

	// One OnGUI pass after pressing a button (a press counts in the next frame).
	static IReadOnlyList<string> Press(string label)
	{
		GUI.Press(label);
		Engine.Step(0.02f);
		Engine.Step(0.02f);
		return GUI.Shown;
	}

	[Fact]
	public void D1_D2_The_debug_console_shows_logs_dumps_and_deletes_them_and_uploads_errors_reports_and_dumps()
	{
		// A fresh console (an earlier test's console may hold an upload waiting for a screenshot), a new profile folder.
		foreach (var old in Object.FindObjectsOfType<MyDebug>()) Object.Destroy(old.gameObject);
		Engine.Step(0.02f);
		StandIn.Settings.Profile = Path.Combine(Path.GetTempPath(), "standin-tools-" + Guid.NewGuid().ToString("N"));
		SceneManager.LoadScene("ReportViewer");
		Engine.RunFor(0.2f);
		Debug.LogError("D1 broken " + StandIn.Settings.Profile);
		Engine.Step(0.02f);
		Engine.Step(0.02f);
		Assert.Contains("Box: D1 broken " + StandIn.Settings.Profile, GUI.Shown);
		Assert.DoesNotContain(GUI.Shown, l => l.Contains("ReadPixels"));	// its screenshot is read once the frame is drawn
		Assert.Contains("Button: D1 broken " + StandIn.Settings.Profile, Press("debug"));

		// The console: dump the log to a file, delete the dumps, a screenshot report (a second after the error's
		// screenshot: one a second), the dump uploaded.
		Assert.Contains("Button: Dump Log", GUI.Shown);
		Press("Dump Log");
		Assert.Single(Directory.GetFiles(StandIn.Settings.Profile, "my_log_file_*.txt"));
		Engine.RunFor(1f);
		Press("Take ScreenShot");
		Press("debug");
		Press("Delete All Logs History");
		Assert.Empty(Directory.GetFiles(StandIn.Settings.Profile, "my_log_file_*"));
		Debug.Log("D1 after the dump");
		Press("Upload Dump Log");
		Engine.RunFor(1f);

		// FireBaseErrorDebug's uploads: the error (with its screenshot), the report, the dump of the console's log.
		var errors = (Dictionary<string, object>)SimpleFirebaseUnity.MiniJSON.Json.Deserialize(Firebase("error logs"));
		var error = errors.Values.Cast<Dictionary<string, object>>().Single(e => (string)e["message"] == "D1 broken " + StandIn.Settings.Profile);
		Assert.Equal("Error", error["type"]);
		Assert.NotEmpty((string)error["base64"]);
		Assert.Contains("\"message\":\"report\"", Firebase("report logs"));
		var dumps = (Dictionary<string, object>)SimpleFirebaseUnity.MiniJSON.Json.Deserialize(Firebase("dump logs"));
		var dump = FireBaseReportViewer.MyDumpLog.ToDumpLog((Dictionary<string, object>)dumps.Values.Last(), dumps.Keys.Last());
		Assert.Contains(dump.obj.logs, e => e.message == "D1 after the dump");
		Assert.Contains(dump.obj.reports, e => e.message == "report");

		// A console that MyDebug.singleton makes keeps itself; a second one (a scene's, text or JSON) goes without
		// writing or clearing the first one's log.
		foreach (var old in Object.FindObjectsOfType<MyDebug>()) Object.Destroy(old.gameObject);
		Engine.Step(0.02f);
		MyDebug made = MyDebug.singleton;
		Engine.Step(0.02f);
		Debug.Log("D1 kept");
		foreach (bool json in new[] { false, true })
		{
			Object.Instantiate(Resources.Load<MyDebug>("Debugger")).WriteJsonFormat = json;
			Engine.Step(0.02f);
		}
		Assert.Contains(made.list, e => e.message == "D1 kept");
		Assert.DoesNotContain(made.list, e => e.log == LogType.Exception);

		// The hidden gesture: a release in the bottom-right corner opens the console only 5 s after a press in the
		// bottom-left one.
		made.ui.UsingHiddenGesture = true;
		Action<float, bool> touch = (x, down) => { Input.SetPointer(new Vector3(x, 1), down); Engine.Step(0.02f); };
		Engine.Step(5f);
		touch(Screen.width - 1, true);
		touch(Screen.width - 1, false);
		Assert.False(made.ui.IsShow);
		touch(1, true);
		Engine.Step(5f);
		touch(Screen.width - 1, false);
		Assert.True(made.ui.IsShow);
	}

	[Fact]
	public void D3_The_report_viewer_downloads_filters_expands_and_deletes_entries_and_opens_dumps()
	{
		// Two errors (with their screenshots) and a dump, uploaded by FireBaseErrorDebug.
		SceneManager.LoadScene("ReportViewer");
		Engine.RunFor(0.2f);
		var uploader = new GameObject("Uploader").AddComponent<FireBaseErrorDebug>();
		Engine.Step(0.02f);
		foreach (string message in new[] { "D3 first", "D3 second" })
			uploader.OnGetNewError(new MyDebug.Entry { log = LogType.Error, message = message, stackTrace = "", image = new Texture2D(4, 4) });
		uploader.UploadDumpLog(new MyDebug.MyJson { logs = new List<MyDebug.Entry> { new MyDebug.Entry { message = "D3 dumped" } }, reports = new List<MyDebug.Entry>() });
		Engine.RunFor(1f);

		using var p = new Player("ReportViewer", "3001", "Viewer");
		p.Touch("press Connect");
		p.Touch("press Download Error/Report");
		p.Touch("wait 0.5");
		p.Touch("press View");
		p.Touch("wait 0.1");
		Assert.Contains("Button: D3 second", p.Touch("gui"));
		p.Touch("guitype 0 D3 first");
		p.Touch("wait 0.1");
		var shown = p.Touch("gui");
		Assert.Contains("Button: D3 first", shown);
		Assert.DoesNotContain("Button: D3 second", shown);
		p.Touch("press D3 first");
		p.Touch("wait 0.1");
		Assert.Contains("Button: Delete From Server", p.Touch("gui"));
		p.Touch("press MENU BAR");
		p.Touch("press Delete: 1 0");
		p.Touch("press Are you sure to Delete: 1 0");
		p.Touch("wait 0.5");
		Assert.DoesNotContain("D3 first", Firebase("error logs"));
		Assert.Contains("D3 second", Firebase("error logs"));
		p.Touch("press Back");
		p.Touch("press Download Dump Log");
		p.Touch("wait 0.5");
		string dump = p.Touch("gui").Last(l => System.Text.RegularExpressions.Regex.IsMatch(l, "^Button: [0-9]+: ")).Substring("Button: ".Length);
		p.Touch("press " + dump);
		p.Touch("wait 0.1");
		Assert.Contains("Button: D3 dumped", p.Touch("gui"));
		// Back, then the local file (the entries left after the delete): the list shows them, not the dump's.
		p.Touch("press Back");
		p.Touch("press Load Local File");
		p.Touch("wait 0.1");
		Assert.Contains("Button: D3 second", p.Touch("gui"));
	}

	[Fact]
	public void D4_The_admin_monitor_lists_the_results_searches_a_player_and_reads_player_data()
	{
		OlderTableTests.Accounts("4001");
		// A round closed on the server: its report goes to "results".
		string group = null;
		PlayFabClientAPI.LoginWithPlayFab(new LoginWithPlayFabRequest { Username = "4001", Password = "12341234" }, login =>
			PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "OpenRoom" }, open =>
			{
				string id = ((PlayFab.Json.JsonObject)open.FunctionResult)["id"].ToString();
				PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "DealCard", FunctionParameter = new WriteEvent.DealCardStruct { SharedGroupId = id, PlayerList = new[] { login.PlayFabId } } }, dealt =>
					PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "CloseRoom", FunctionParameter = new WriteEvent.CloseGroupStruct { SharedGroupId = id } }, closed => group = id, null), null);
			}, null), null);
		Assert.True(Engine.RunUntil(() => group != null, 10));

		SceneManager.LoadScene("AdminMonitor");
		Engine.RunFor(0.2f);
		var admin = Object.FindObjectOfType<AdminPlayfab>();
		admin.ID.text = "4001";
		admin.PASS.text = "12341234";
		admin.my.GetComponentInChildren<Button>().onClick.Invoke();
		var monitor = admin.GetComponent<FirebaseMonitor>();
		Assert.True(Engine.RunUntil(() => monitor.buttons.Count > 0, 10));
		Assert.False(admin.my.gameObject.activeSelf);
		monitor.OnLogin();	// the results fetched again: each one listed once
		Assert.True(Engine.RunUntil(() => !monitor.loading.gameObject.activeSelf, 10));
		ReportButton button = monitor.buttons.Single(b => b.name == group);
		Assert.StartsWith(group + " ", button.title.text);
		button.GetComponent<Button>().onClick.Invoke();
		Assert.True(button.detail.activeSelf);

		GUI.Type(0, PlayerIn(monitor, group));
		Engine.Step(0.02f);
		Press("search");
		Assert.Equal(group, admin.view.list.Single().game_id);

		AdminPlayfab.playerResponse data = null;
		admin.GetPlayerData(admin.view.playfab_id, r => data = r);
		Assert.True(Engine.RunUntil(() => data != null, 10));
	}

	static string PlayerIn(FirebaseMonitor monitor, string group)
	{
		return monitor.reports.Single(r => r.game_id == group).player.Single().playfab_id;
	}

	[Fact]
	public void D5_D6_The_Photon_quick_test_logs_in_joins_or_makes_a_room_and_spawns_each_player_and_the_test_scripts_run()
	{
		OlderTableTests.Accounts("1001", "1002");
		using (var maker = new Player("PhotonTest", "1001", "Maker"))
		{
			maker.Touch("click Quick1001");
			maker.WaitText("Pokdeng Player(Clone)");
			SceneManager.LoadScene("PhotonTest");
			Engine.RunFor(0.2f);
			Object.FindObjectsOfType<Button>().Single(b => b.name == "Quick1002").onClick.Invoke();
			Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<PhoTestView>().Length == 2, 10));
			Assert.Equal("1002", PF_User.UserName);
			Assert.Single(Object.FindObjectsOfType<PhotonView>(), v => v.isSceneView && v.name == "Main(Clone)");
			for (int i = 0; i < 50 && maker.Touch("texts Player(Clone)/Title").Count < 2; i++) maker.Touch("wait 0.1");
			Assert.Equal(2, maker.Touch("texts Player(Clone)/Title").Count);
			PhotonNetwork.Disconnect();
			Engine.RunFor(0.2f);
			PhotonNetwork.autoJoinLobby = PhotonNetwork.autoCleanUpPlayerObjects = true;
			Object.Destroy(Object.FindObjectOfType<PhotonTest>());
		}

		// The older table's test scripts, on its "Tests" panel, with the table's room around them.
		using var p = new Player("OlderTable", "1001", "Tester");
		p.Touch("click Quick1001");
		p.WaitText("UI/State: WaitForPlay");
		p.Touch("click ShowTests");
		Assert.Equal("GamePlay/Tests/TestButton/TestBet: 60", p.WaitText("TestBet"));
		Assert.Equal("GamePlay/Tests/RoomState: State : 1", p.WaitText("RoomState"));
		for (int i = 0; i < 5; i++) p.Touch("click TestButton/Buttons/Plus");
		p.Touch("click TestButton/Buttons/Minus");
		Assert.Equal("GamePlay/Tests/TestButton/TestBet: 90", p.WaitText("TestBet"));
		lock (p.Log) Assert.Contains(p.Log, l => l != null && l.StartsWith("[Log] :("));
	}
}
