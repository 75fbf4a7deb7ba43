using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

/// <summary>
/// Two devices in one Photon room through the relay: this process's game, and a second copy of the game's assembly
/// in its own AssemblyLoadContext (its own engine loop and PhotonNetwork, on its own thread). The owner's RPC
/// (PhotonGameStateManager.SetState) and synced variable (PUN_VarSerialize / PUN_Var) reach the other device.
/// </summary>
public class PhotonTests : IClassFixture<Server>
{
	// A networked object as a prefab would hold it: synced variables and a state machine with two states.
	static void RegisterProbe()
	{
		Engine.RegisterResource("Probe", () => Engine.Asset(() =>
		{
			var go = new GameObject("Probe");
			go.AddComponent<PUN_VarSerialize>();
			go.AddComponent<PhotonGameStateManager>().current = "";
			go.AddComponent<MyGameState>().Name = "";
			go.AddComponent<MyGameState>().Name = "play";
			return go;
		}));
	}

	[Fact]
	public void The_owners_state_RPC_and_synced_variable_reach_the_other_device_and_a_non_owner_cannot_change_state()
	{
		RegisterProbe();
		PhotonNetwork.autoJoinLobby = false;
		PhotonNetwork.ConnectUsingSettings("tests");
		Assert.True(Engine.RunUntil(() => PhotonNetwork.connected, 10));
		PhotonNetwork.CreateRoom("table", new RoomOptions { MaxPlayers = 2 }, TypedLobby.Default);
		Assert.True(Engine.RunUntil(() => PhotonNetwork.inRoom, 10));
		GameObject probe = PhotonNetwork.Instantiate("Probe", Vector3.zero, Quaternion.identity, 0);
		var sync = probe.GetComponent<PUN_VarSerialize>();
		var manager = probe.GetComponent<PhotonGameStateManager>();
		sync.Var.Add("n", new PUN_Var(0));
		Assert.True(sync.IsInitial);

		Task<string> other = SecondDevice();
		Assert.True(Engine.RunUntil(() => PhotonNetwork.otherPlayers.Any(p => Equals(p.CustomProperties["ready"], true)), 60));
		manager.SetState("play");
		sync.Var["n"].Value = (byte)7;
		Assert.True(Engine.RunUntil(() => other.IsCompleted, 60));

		// The second device saw the state and the value with its type, and its own SetState changed nothing.
		Assert.Equal("play|0 Int32,7 Byte", other.Result);
		Engine.RunFor(0.5f);
		Assert.Equal("play", manager.current);
		Assert.Equal((byte)7, sync.Var["n"].Value);

		PhotonNetwork.Disconnect();
		Assert.True(Engine.RunUntil(() => probe == null, 5));
		PhotonNetwork.autoJoinLobby = true;
	}

	// The other device's part: joins the room, follows the owner's object, then tries to change its state itself.
	public static string OtherDevice(string server)
	{
		StandIn.Settings.Server = server;
		RegisterProbe();
		PhotonNetwork.autoJoinLobby = false;
		PhotonNetwork.ConnectUsingSettings("tests");
		if (!Engine.RunUntil(() => PhotonNetwork.connected, 30)) return "not connected";
		PhotonNetwork.JoinRoom("table");
		if (!Engine.RunUntil(() => Object.FindObjectOfType<PhotonGameStateManager>() != null, 30)) return "no object";
		var manager = Object.FindObjectOfType<PhotonGameStateManager>();
		var seen = new List<string>();
		var n = new PUN_Var(0);
		n.OnValueChange.AddListener((value, previous) => seen.Add(value + " " + value.GetType().Name));
		manager.GetComponent<PUN_VarSerialize>().Var.Add("n", n);
		if (!Engine.RunUntil(() => seen.Count > 0, 30)) return "no update";
		PhotonNetwork.player.SetCustomProperties(new Hashtable { { "ready", true } });
		if (!Engine.RunUntil(() => manager.current == "play" && seen.Contains("7 Byte"), 30)) return manager.current + "|" + string.Join(",", seen.Distinct());
		manager.SetState("");
		Engine.RunFor(0.3f);
		string result = manager.current + "|" + string.Join(",", seen.Distinct());
		PhotonNetwork.Disconnect();
		Engine.RunFor(0.1f);
		return result;
	}

	static Task<string> SecondDevice()
	{
		var device = new Device();
		Type tests = device.LoadFromAssemblyPath(typeof(PhotonTests).Assembly.Location).GetType(typeof(PhotonTests).FullName);
		string server = StandIn.Settings.Server;
		return Task.Factory.StartNew(() => (string)tests.GetMethod(nameof(OtherDevice)).Invoke(null, new object[] { server }), TaskCreationOptions.LongRunning);
	}

	// Loads the game (and these tests) anew, so the second device has its own statics; the rest is shared.
	class Device : AssemblyLoadContext
	{
		static readonly string[] own = { typeof(PhotonNetwork).Assembly.GetName().Name, typeof(PhotonTests).Assembly.GetName().Name };

		protected override Assembly Load(AssemblyName name)
		{
			return own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
		}
	}
}
