// Scenes of the tools, and the prefabs of the Photon quick test:
//   "ReportViewer"   FireBaseReportViewer (OnGUI): connect, download the error and report logs or the dump logs, view,
//                    filter, expand, delete; with the debug console (the "Debugger" prefab: MyDebug and
//                    FireBaseErrorDebug, which upload to "error logs", "report logs" and "dump logs").
//   "AdminMonitor"   AdminPlayfab's login (id, password), then FirebaseMonitor's results, one ReportButton each, and
//                    FirebasePlayerView's search by PlayFab id (OnGUI).
//   "PhotonTest"     PhotonTest: log in (id, password, or TestQuickLogin's presets), connect, join a random room or
//                    make one; its prefabs "Pokdeng/Main" (the room's maker spawns it as a scene object) and
//                    "Pokdeng/Pokdeng Player" (each player's own, with PhoTestView) are registered here, the table's
//                    prefabs being "Pokdeng/MainGame" and "Pokdeng/Player".
// The debug console is also placed in "OlderTable"; the older table's test scripts are in Older.cs.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Tools
	{
		public static void Register()
		{
			Build.Prefab("Pokdeng/Main", () => Networked("Main", "Pokdeng Main"));
			Build.Prefab("Pokdeng/Pokdeng Player", () =>
			{
				var go = Networked("Pokdeng Player", "Pokdeng Player");
				go.AddComponent<PhoTestView>();
				return go;
			});
			Engine.RegisterScene("ReportViewer", () =>
			{
				var viewer = Build.Obj<FireBaseReportViewer>("ReportViewer");
				Debugger();
				Fill.Tree(viewer.gameObject);
			});
			Engine.RegisterScene("AdminMonitor", BuildAdmin);
			Engine.RegisterScene("PhotonTest", () =>
			{
				var test = Build.Obj<PhotonTest>("PhotonTest");
				test.titleId = "POKDENG";
				test.loginUI = Build.Obj("LoginUI", test.transform);
				test.id = Build.Input("id", test.loginUI.transform);
				test.pass = Build.Input("pass", test.loginUI.transform);
				Build.Button("Login", test.loginUI.transform, test, "Login");
				QuickLogin(test.loginUI.transform, test.id, test.pass, test, "Login");
				Fill.Tree(test.gameObject);
			});
		}

		/// <summary>The debug console, as a scene holds the "Debugger" prefab (it keeps itself across scenes).</summary>
		public static void Debugger()
		{
			var prefab = Resources.Load<GameObject>("Debugger");
			if (prefab != null) Object.Instantiate(prefab).name = "Debugger";
		}

		/// <summary>TestQuickLogin buttons filling a login form with the README's test players (PIN 1234 as their password).</summary>
		public static void QuickLogin(Transform parent, InputField id, InputField pass, Object target, string method)
		{
			foreach (string user in new[] { "1001", "1002", "1003" })
			{
				var button = Build.Button("Quick" + user, parent, null, null);
				var quick = button.gameObject.AddComponent<TestQuickLogin>();
				quick.sID = user;
				quick.sPassword = "12341234";
				quick.ifID = id;
				quick.ifPassword = pass;
				quick.OnClick.AddPersistentListener(target, method);
				button.onClick.AddPersistentListener(quick, "EventOnclick");
			}
		}

		static GameObject Networked(string name, string title)
		{
			var go = Build.Obj(name);
			go.AddComponent<PhotonView>();
			Build.Label("Title", go.transform, title);
			return go;
		}

		static void BuildAdmin()
		{
			var admin = Build.Obj<AdminPlayfab>("Admin");
			var monitor = admin.gameObject.AddComponent<FirebaseMonitor>();
			admin.TitleId = "POKDENG";
			admin.my = Build.Obj<CanvasGroupFunction>("LoginPanel", admin.transform);
			admin.ID = Build.Input("ID", admin.my.transform);
			admin.PASS = Build.Input("PASS", admin.my.transform);
			Build.Button("Login", admin.my.transform, admin, "Login");
			admin.next = Build.Obj<CanvasGroupFunction>("Results", admin.transform);
			monitor.root = Build.Obj("Reports", admin.next.transform).transform;
			monitor.loading = Build.Obj<Animator>("Loading", admin.next.transform);
			monitor.loading.gameObject.SetActive(false);
			monitor.prefabButton = Engine.Asset(() =>
			{
				var button = Build.Obj<Button>("Report").gameObject.AddComponent<ReportButton>();
				button.title = Build.Label("Title", button.transform);
				button.detail = Build.Obj("Detail", button.transform);
				button.detail.SetActive(false);
				return button;
			});
			admin.view = Build.Obj<FirebasePlayerView>("PlayerView", admin.next.transform);
			admin.view.monitor = monitor;
			admin.next.gameObject.SetActive(false);
			Fill.Tree(admin.gameObject);
		}
	}
}
