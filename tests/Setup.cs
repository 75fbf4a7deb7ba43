using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PlayFab;
using PlayFab.ClientModels;
using Xunit;

// The engine stand-in is one player loop per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The server stand-in (node stubs/server/server.js) on a free loopback port, for one test class.
/// </summary>
public class Server : IDisposable
{
	readonly Process node;

	public Server()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "stubs/server/server.js"))) dir = Path.GetDirectoryName(dir);
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		node = Process.Start(new ProcessStartInfo("node", "stubs/server/server.js " + port) { WorkingDirectory = dir, RedirectStandardOutput = true });
		node.StandardOutput.ReadLine();
		StandIn.Settings.Server = "http://127.0.0.1:" + port;
	}

	public void Dispose()
	{
		Reset();
		node.Kill();
	}

	/// <summary>Runs with the server out of this process's reach (a closed port), as when the network is lost.</summary>
	public static void Unreachable(Action run)
	{
		string server = StandIn.Settings.Server;
		StandIn.Settings.Server = "http://127.0.0.1:9";
		try { run(); }
		finally { StandIn.Settings.Server = server; }
	}

	/// <summary>Logs this process in as a player registered with PIN 1234; returns the account info and currency.</summary>
	public static GetPlayerCombinedInfoResultPayload LogIn(string user)
	{
		GetPlayerCombinedInfoResultPayload info = null;
		var parameters = new GetPlayerCombinedInfoRequestParams { GetUserAccountInfo = true, GetUserVirtualCurrency = true };
		PlayFabClientAPI.LoginWithPlayFab(new LoginWithPlayFabRequest { Username = user, Password = "12341234", InfoRequestParameters = parameters },
			r => info = r.InfoResultPayload, e => { });
		Assert.True(UnityEngine.Engine.RunUntil(() => info != null, 10));
		return info;
	}

	// What a test class ran in this process ends with it: every scene's objects (their sockets close with them),
	// the Photon connection and the signed-in user.
	static void Reset()
	{
		var roots = new List<UnityEngine.GameObject>(UnityEngine.Engine.DontDestroyRoots());
		for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
			roots.AddRange(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects());
		foreach (var root in roots) UnityEngine.Object.DestroyImmediate(root);
		if (PhotonNetwork.connected) PhotonNetwork.Disconnect();
		UnityEngine.Engine.RunFor(0.3f);
		PF_User.Clear();
	}
}

/// <summary>
/// One player's device: a Host process in a scene, signed in to Facebook as its own identity, driven by typed touches.
/// </summary>
public class Player : IDisposable
{
	readonly Process host;

	public Player(string scene, string fbId, string fbName)
	{
		string profile = Path.Combine(Path.GetTempPath(), "standin-test-" + Guid.NewGuid().ToString("N"));
		string args = string.Join(" ", Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--scene", scene, "--server", StandIn.Settings.Server,
			"--fb-id", fbId, "--fb-name", fbName, "--fb-email", fbId + "@example.com", "--profile", profile);
		host = Process.Start(new ProcessStartInfo("dotnet", args) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
		host.ErrorDataReceived += (s, e) => { lock (Log) Log.Add(e.Data); };
		host.BeginErrorReadLine();
	}

	/// <summary>What the game logged (Debug.Log), in order.</summary>
	public readonly List<string> Log = new List<string>();

	/// <summary>Sends one touch and returns what it printed; a touch that fails throws.</summary>
	public List<string> Touch(string line)
	{
		host.StandardInput.WriteLine(line);
		host.StandardInput.Flush();
		var output = new List<string>();
		for (string l = Next(line); l != "ok"; l = Next(line))
		{
			if (l == null || l.StartsWith("error: ")) throw new InvalidOperationException(line + " -> " + (l ?? "Host ended") + "\n" + string.Join("\n", Log));
			output.Add(l);
		}
		return output;
	}

	// A touch that gets no answer in two minutes ends the Host, so a stuck game fails its test instead of hanging the run.
	string Next(string line)
	{
		var read = host.StandardOutput.ReadLineAsync();
		if (read.Wait(TimeSpan.FromMinutes(2))) return read.Result;
		host.Kill();
		throw new TimeoutException(line + " -> no answer\n" + string.Join("\n", Log));
	}

	/// <summary>Repeats a touch until a line of its answer holds the word (and passes the test); returns that line.</summary>
	public string Until(string touch, string word, Func<string, bool> test, double seconds)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (true)
		{
			string line = Touch(touch).Find(l => l.Contains(word) && (test == null || test(l)));
			if (line != null) return line;
			if (DateTime.UtcNow > end) throw new TimeoutException(touch + ": nothing holds " + word + "\n" + string.Join("\n", Touch(touch)));
			Touch("wait 0.2");
		}
	}

	/// <summary>Waits until a visible text holds the word; returns that line.</summary>
	public string WaitText(string word, double seconds = 20)
	{
		var until = DateTime.UtcNow.AddSeconds(seconds);
		while (true)
		{
			var found = Touch("texts " + word);
			if (found.Count > 0) return found[0];
			if (DateTime.UtcNow > until) throw new TimeoutException("no text holds " + word + "\n" + string.Join("\n", Touch("texts")));
			Touch("wait 0.2");
		}
	}

	public void Dispose()
	{
		try { host.StandardInput.WriteLine("quit"); host.WaitForExit(3000); } catch (IOException) { }
		if (!host.HasExited) host.Kill();
	}
}
