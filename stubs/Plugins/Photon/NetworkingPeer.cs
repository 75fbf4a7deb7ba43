// Stand-in for PUN classic's NetworkingPeer: one websocket (System.Net.WebSockets.ClientWebSocket) to the relay at
// ws://<StandIn.Settings.Server>/photon, JSON messages (stubs/server/photon.js lists them). Everything that reaches
// the game runs on the engine loop's thread: received messages through Engine.Post, serialization and pings on
// Engine.Frame. Callbacks go by name to every active script (GameObject.SendMessage), as PUN sends them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the client's copy of PUN state (room list, current room, actors, master id, views by id).
/// Handle updates it as relay messages arrive on the engine thread, and Tick runs each frame to
/// send pings and view data. Unlike PUN's peer, it has no offline mode, name server or region
/// choice: Connect opens one socket to one address, and every operation goes to that relay.
/// </summary>
public class NetworkingPeer
{
	/// <summary>Milliseconds for a message to the relay and back, smoothed.</summary>
	public int RoundTripTime { get; private set; }

	internal readonly PhotonPlayer local = new PhotonPlayer(true, -1, "");
	internal readonly Dictionary<int, PhotonPlayer> actors = new Dictionary<int, PhotonPlayer>();
	internal RoomInfo[] rooms = new RoomInfo[0];
	internal Room room;
	internal int masterId;
	internal bool connected, insideLobby, leaving;

	readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	readonly Dictionary<int, int> replayOwners = new Dictionary<int, int>();
	// Delta compression, as PUN's ReliableDeltaCompressed: a view's data goes out only when it changed (or a player
	// joined, or once a second for a script that reads it late), and a received value equal to the last one is handed
	// on as that same object.
	readonly Dictionary<int, KeyValuePair<string, double>> lastSent = new Dictionary<int, KeyValuePair<string, double>>();
	readonly Dictionary<(int, int), object[]> lastReceived = new Dictionary<(int, int), object[]>();
	readonly Stopwatch clock = Stopwatch.StartNew();
	double serverOffset, lastPing, lastSerialize;
	string gameVersion;
	Link link;

	class Link
	{
		public readonly ClientWebSocket socket = new ClientWebSocket();
		public readonly BlockingCollection<string> outbox = new BlockingCollection<string>();
	}

	internal NetworkingPeer() { Engine.Frame += Tick; }

	double Now { get { return clock.Elapsed.TotalMilliseconds; } }
	internal double ServerTime { get { return Now + serverOffset; } }

	// ---- connection

	internal bool Connect(string version)
	{
		if (link != null) { Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'."); return false; }
		gameVersion = version;
		// The address comes only from StandIn.Settings.Server. No AppId, region or protocol from
		// PUN's PhotonServerSettings is read, and the game version goes out in the hello message.
		var uri = new UriBuilder(StandIn.Settings.Server);
		uri.Scheme = uri.Scheme == "https" ? "wss" : "ws";
		uri.Path = uri.Path.TrimEnd('/') + "/photon";
		Link l = link = new Link();
		Task.Run(async () =>
		{
			try { await l.socket.ConnectAsync(uri.Uri, CancellationToken.None); }
			catch (Exception e) { Engine.Post(() => Failed(l, e)); return; }
			Engine.Post(() => Opened(l));
			_ = Task.Run(() => SendLoop(l));
			await ReceiveLoop(l);
		});
		return true;
	}

	internal void Disconnect()
	{
		Link l = link;
		if (l == null) return;
		link = null;
		connected = insideLobby = false;
		l.outbox.CompleteAdding();
		Engine.Post(() =>
		{
			LeftRoomCleanup();
			Call("OnDisconnectedFromPhoton");
		});
	}

	void Opened(Link l)
	{
		if (link != l) return;
		Send(new JObject { ["op"] = "hello", ["version"] = gameVersion, ["name"] = local.nickName });
		Call("OnConnectedToPhoton");
	}

	void Failed(Link l, Exception e)
	{
		if (link != l) return;
		link = null;
		Debug.LogWarning("Connect to " + StandIn.Settings.Server + " failed: " + e.Message);
		Call("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
		Call("OnDisconnectedFromPhoton");
	}

	void Lost(Link l, DisconnectCause cause)
	{
		if (link != l) return;
		link = null;
		connected = insideLobby = false;
		l.outbox.CompleteAdding();
		Call("OnConnectionFail", cause);
		LeftRoomCleanup();
		Call("OnDisconnectedFromPhoton");
	}

	async Task SendLoop(Link l)
	{
		try
		{
			foreach (string text in l.outbox.GetConsumingEnumerable())
				await l.socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
			await l.socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
		}
		catch (Exception) { l.socket.Abort(); }
	}

	async Task ReceiveLoop(Link l)
	{
		var buffer = new byte[1 << 16];
		var message = new MemoryStream();
		DisconnectCause cause = DisconnectCause.DisconnectByServerLogic;
		try
		{
			while (true)
			{
				WebSocketReceiveResult r = await l.socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				if (r.MessageType == WebSocketMessageType.Close) break;
				message.Write(buffer, 0, r.Count);
				if (!r.EndOfMessage) continue;
				JObject m = Wire.Parse(Encoding.UTF8.GetString(message.ToArray()));
				message.SetLength(0);
				m["at"] = Now;
				Engine.Post(() => { if (link == l) Handle(m); });
			}
		}
		catch (Exception) { cause = DisconnectCause.Exception; }
		Engine.Post(() => Lost(l, cause));
	}

	/// <summary>
	/// Each message is queued for SendLoop at once. PUN instead gathers outgoing operations and
	/// sends them at PhotonNetwork.sendRate, which this stub does not have.
	/// </summary>
	void Send(JObject message)
	{
		Link l = link;
		if (l != null && !l.outbox.IsAddingCompleted) l.outbox.Add(message.ToString(Formatting.None));
	}

	void Tick()
	{
		if (connected && Now - lastPing >= 1000)
		{
			lastPing = Now;
			Send(new JObject { ["op"] = "ping", ["c"] = Now });
		}
		if (room == null || leaving || Now - lastSerialize < 1000.0 / PhotonNetwork.sendRateOnSerialize) return;
		lastSerialize = Now;
		var list = new JArray();
		foreach (PhotonView view in views.Values.ToList())
		{
			if (view == null || !view.isMine || !view.gameObject.activeInHierarchy) continue;
			var data = new JArray();
			var info = new PhotonMessageInfo(local, PhotonNetwork.time, view);
			foreach (MonoBehaviour mb in Observed(view))
			{
				var stream = new PhotonStream(true, null);
				try { Serialize(mb, stream, info); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				data.Add(Wire.PackAll(stream.data));
			}
			string sent = data.ToString(Formatting.None);
			if (lastSent.TryGetValue(view.viewID, out var before) && before.Key == sent && Now - before.Value < 1000) continue;
			lastSent[view.viewID] = new KeyValuePair<string, double>(sent, Now);
			if (data.Any(d => d.HasValues)) list.Add(new JArray(view.viewID, data));
		}
		if (list.Count > 0) Send(new JObject { ["op"] = "ser", ["d"] = list });
	}

	// ---- messages from the relay

	void Handle(JObject m)
	{
		switch ((string)m["ev"])
		{
			case "welcome":
				serverOffset = (double)m["time"] - (double)m["at"];
				connected = true;
				Send(new JObject { ["op"] = "ping", ["c"] = lastPing = Now });
				if (PhotonNetwork.autoJoinLobby) Send(new JObject { ["op"] = "lobby" });
				else Call("OnConnectedToMaster");
				break;
			case "pong":
				double rtt = (double)m["at"] - (double)m["c"];
				serverOffset = (double)m["time"] + rtt / 2 - (double)m["at"];
				RoundTripTime = RoundTripTime == 0 ? (int)rtt : (int)(RoundTripTime + (rtt - RoundTripTime) / 8);
				break;
			case "lobby":
				insideLobby = true;
				Call("OnJoinedLobby");
				break;
			case "rooms":
				rooms = m["list"].Select(r => new RoomInfo((string)r["name"], (byte)(int)r["max"], (bool)r["open"], true, Wire.Table(r["props"])) { count = (int)r["count"] }).ToArray();
				Call("OnReceivedRoomListUpdate");
				break;
			case "fail":
				string op = (string)m["op"];
				Call(op == "create" ? "OnPhotonCreateRoomFailed" : op == "random" ? "OnPhotonRandomJoinFailed" : "OnPhotonJoinRoomFailed",
					new object[] { (short)(int)m["code"], (string)m["msg"] });
				break;
			case "joined": Joined(m); break;
			case "left":
				LeftRoomCleanup();
				if (PhotonNetwork.autoJoinLobby) Send(new JObject { ["op"] = "lobby" });
				else Call("OnConnectedToMaster");
				break;
			case "player":
				PhotonPlayer joined = AddPlayer(m["player"]);
				lastSent.Clear();
				Call("OnPhotonPlayerConnected", joined);
				break;
			case "gone": PlayerGone((int)m["actor"], (int)m["master"]); break;
			case "name":
				PhotonPlayer named = Player((int)m["actor"]);
				if (named != null) named.nickName = (string)m["name"];
				break;
			case "props":
				int actor = (int)m["actor"];
				PhotonPlayer target = actor == 0 ? null : Player(actor);
				if (actor == 0 ? room == null : target == null) break;
				Hashtable changes = Wire.Table(m["p"]);
				Merge(target == null ? room.CustomProperties : target.CustomProperties, changes);
				PropertiesChanged(target, changes);
				break;
			case "master":
				masterId = (int)m["actor"];
				lastSent.Clear();
				Call("OnMasterClientSwitched", Player(masterId));
				break;
			case "kick":
				if ((int)m["s"] == masterId) LeaveRoom();
				break;
			case "rpc":
				PhotonView view = View((int)m["v"]);
				if (view == null) Debug.LogWarning("Received RPC \"" + m["m"] + "\" for viewID " + m["v"] + " but this PhotonView does not exist!");
				else ExecuteRpc(view, (string)m["m"], Wire.UnpackAll(m["a"]), Player((int)m["s"]), (double)m["t"] / 1000.0);
				break;
			case "inst":
				if (View((int)m["v"][0]) == null)
					Spawn((string)m["p"], (Vector3)Wire.Unpack(m["pos"]), (Quaternion)Wire.Unpack(m["rot"]), m["v"].Select(v => (int)v).ToArray(),
						m["d"] == null || m["d"].Type == JTokenType.Null ? null : Wire.UnpackAll(m["d"]), (int)m["s"], (bool)m["scene"], (double)m["t"] / 1000.0);
				break;
			case "destroy":
				foreach (JToken id in m["v"])
				{
					PhotonView gone = View((int)id);
					if (gone != null) RemoveLocally(gone.gameObject);
				}
				break;
			case "ser": Deserialize(m); break;
			case "request": OwnershipRequest(m); break;
			case "owner":
				PhotonView owned = View((int)m["v"]);
				if (owned == null) break;
				int previous = owned.ownerId;
				lastSent.Remove(owned.viewID);
				owned.ownerId = (int)m["actor"];
				Call("OnOwnershipTransfered", new object[] { owned, Player(owned.ownerId), Player(previous) });
				break;
		}
	}

	void Joined(JObject m)
	{
		JToken r = m["room"];
		insideLobby = false;
		leaving = false;
		room = new Room((string)r["name"], (byte)(int)r["max"], (bool)r["open"], (bool)r["visible"], Wire.Table(r["props"]), (bool)r["cleanup"]);
		actors.Clear();
		local.actor = (int)m["actor"];
		masterId = (int)m["master"];
		foreach (JToken p in m["players"])
			if ((int)p["actor"] == local.actor) actors[local.actor] = local;
			else AddPlayer(p);
		if ((bool)m["created"]) Call("OnCreatedRoom");
		Call("OnJoinedRoom");
		replayOwners.Clear();
		foreach (JToken pair in m["owners"]) replayOwners[(int)pair[0]] = (int)pair[1];
		foreach (JObject e in m["cache"])
		{
			try { Handle(e); }
			catch (Exception ex) { Debug.LogException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex); }
		}
		foreach (var pair in replayOwners)
		{
			PhotonView view = View(pair.Key);
			if (view != null) view.ownerId = pair.Value;
		}
		replayOwners.Clear();
	}

	PhotonPlayer AddPlayer(JToken p)
	{
		var player = new PhotonPlayer(false, (int)p["actor"], (string)p["name"]) { CustomProperties = Wire.Table(p["props"]) };
		actors[player.ID] = player;
		return player;
	}

	void PlayerGone(int actor, int newMaster)
	{
		PhotonPlayer player = Player(actor);
		if (player == null || room == null) return;
		if (newMaster != masterId)
		{
			masterId = newMaster;
			lastSent.Clear();
			Call("OnMasterClientSwitched", Player(newMaster));
		}
		if (room.autoCleanUp)
		{
			foreach (PhotonView view in views.Values.ToList())
				if (view != null && view.CreatorActorNr == actor && view.instantiationId > 0) RemoveLocally(view.gameObject);
			foreach (PhotonView view in views.Values)
				if (view != null && view.ownerId == actor) view.ownerId = view.CreatorActorNr;
		}
		actors.Remove(actor);
		Call("OnPhotonPlayerDisconnected", player);
	}

	void LeftRoomCleanup()
	{
		if (room == null) return;
		bool cleanup = room.autoCleanUp;
		room = null;
		lastSent.Clear();
		lastReceived.Clear();
		leaving = false;
		actors.Clear();
		masterId = 0;
		local.actor = -1;
		if (cleanup)
			foreach (PhotonView view in views.Values.ToList())
				if (view != null && view.instantiationId > 0) RemoveLocally(view.gameObject);
		Call("OnLeftRoom");
	}

	// ---- rooms and players

	internal PhotonPlayer Player(int id)
	{
		PhotonPlayer player;
		return actors.TryGetValue(id, out player) ? player : null;
	}

	bool Ready(string what)
	{
		if (connected && room == null) return true;
		Debug.LogError(what + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}

	internal bool CreateRoom(string name, RoomOptions options)
	{
		if (!Ready("CreateRoom")) return false;
		Send(new JObject
		{
			["op"] = "create", ["name"] = name, ["max"] = options.MaxPlayers, ["open"] = options.IsOpen, ["visible"] = options.IsVisible,
			["props"] = Wire.Pairs(options.CustomRoomProperties), ["lobbyKeys"] = new JArray(options.CustomRoomPropertiesForLobby ?? new string[0]),
			["cleanup"] = options.CleanupCacheOnLeave, ["player"] = Wire.Pairs(local.CustomProperties)
		});
		return true;
	}

	/// <summary>A room by name, or a random open one for a null name.</summary>
	internal bool JoinRoom(string name)
	{
		if (!Ready(name == null ? "JoinRandomRoom" : "JoinRoom")) return false;
		Send(new JObject { ["op"] = name == null ? "random" : "join", ["name"] = name, ["player"] = Wire.Pairs(local.CustomProperties) });
		return true;
	}

	internal bool LeaveRoom()
	{
		if (room == null) { Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one."); return false; }
		leaving = true;
		Send(new JObject { ["op"] = "leave" });
		return true;
	}

	internal void SetName(string name)
	{
		if (string.IsNullOrEmpty(name) || name == local.nickName) return;
		local.nickName = name;
		if (room != null) Send(new JObject { ["op"] = "name", ["name"] = name });
	}

	internal bool SetMasterClient(PhotonPlayer player)
	{
		if (room == null || player == null) return false;
		Send(new JObject { ["op"] = "master", ["actor"] = player.ID, ["expected"] = masterId });
		return true;
	}

	internal bool CloseConnection(PhotonPlayer player)
	{
		if (!PhotonNetwork.isMasterClient) { Debug.LogError("CloseConnection: Only the masterclient can kick another player."); return false; }
		if (player == null) return false;
		Send(new JObject { ["op"] = "kick", ["actor"] = player.ID });
		return true;
	}

	/// <summary>Room properties for a null player.</summary>
	internal void SetProperties(PhotonPlayer player, Hashtable props, Hashtable expected)
	{
		if (props == null || props.Count == 0 || (player == null && room == null)) return;
		bool check = expected != null && expected.Count > 0;
		bool online = player == null ? room != null : player.ID > 0;
		if (!check) Merge(player == null ? room.CustomProperties : player.CustomProperties, props);
		if (online && room != null)
			Send(new JObject { ["op"] = "props", ["actor"] = player == null ? 0 : player.ID, ["p"] = Wire.Pairs(props), ["expected"] = check ? Wire.Pairs(expected) : null });
		if (!check || !online) PropertiesChanged(player, props);
	}

	/// <summary>
	/// Keys of any type are kept here, whereas PUN's SetCustomProperties first strips the changes
	/// down to string keys.
	/// </summary>
	static void Merge(Hashtable target, Hashtable changes)
	{
		foreach (DictionaryEntry e in changes)
			if (e.Value == null) target.Remove(e.Key);
			else target[e.Key] = e.Value;
	}

	void PropertiesChanged(PhotonPlayer player, Hashtable changes)
	{
		if (player == null) Call("OnPhotonCustomRoomPropertiesChanged", changes);
		else Call("OnPhotonPlayerPropertiesChanged", new object[] { player, changes });
	}

	// ---- views, instantiation, RPCs, serialization

	internal PhotonView View(int id)
	{
		PhotonView view;
		return views.TryGetValue(id, out view) && view != null ? view : null;
	}

	internal void Register(PhotonView view)
	{
		if (view.viewID != 0) views[view.viewID] = view;
	}

	internal void Unregister(PhotonView view)
	{
		PhotonView known;
		if (views.TryGetValue(view.viewID, out known) && ReferenceEquals(known, view)) views.Remove(view.viewID);
	}

	internal GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, bool scene)
	{
		if (room == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
		if (scene && !PhotonNetwork.isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room."); return null; }
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); return null; }
		int count = prefab.GetComponentsInChildren<PhotonView>(true).Length;
		if (count == 0) { Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName); return null; }
		int first = (scene ? 0 : local.ID) * PhotonNetwork.MAX_VIEW_IDS;
		int[] ids = Enumerable.Range(first + 1, PhotonNetwork.MAX_VIEW_IDS - 1).Where(id => View(id) == null).Take(count).ToArray();
		Send(new JObject
		{
			["op"] = "inst", ["p"] = prefabName, ["pos"] = Wire.Pack(position), ["rot"] = Wire.Pack(rotation), ["v"] = new JArray(ids),
			["d"] = data == null ? null : Wire.PackAll(data), ["scene"] = scene
		});
		return Spawn(prefabName, position, rotation, ids, data, local.ID, scene, PhotonNetwork.time);
	}

	// As PUN does: the prefab's views carry the ids while it is copied, so the copy's Awake sees its own.
	GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int[] ids, object[] data, int creator, bool scene, double time)
	{
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); return null; }
		PhotonView[] templates = prefab.GetComponentsInChildren<PhotonView>(true);
		if (templates.Length != ids.Length) { Debug.LogError("Error in Instantiation! The resource's PhotonView count is not the same as in incoming data."); return null; }
		GameObject go;
		try
		{
			for (int i = 0; i < ids.Length; i++) Mark(templates[i], ids[i], ids[0], scene ? 0 : creator);
			go = (GameObject)Object.Instantiate(prefab, position, rotation);
		}
		finally
		{
			foreach (PhotonView template in templates) template.viewID = template.ownerId = template.instantiationId = 0;
		}
		PhotonView[] copies = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < copies.Length; i++)
		{
			Mark(copies[i], ids[i], ids[0], scene ? 0 : creator);
			copies[i].instantiationData = data;
			Register(copies[i]);
		}
		go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(Player(creator), time, copies[0]), SendMessageOptions.DontRequireReceiver);
		return go;
	}

	void Mark(PhotonView view, int id, int instantiation, int owner)
	{
		int transferred;
		view.viewID = id;
		view.instantiationId = instantiation;
		view.ownerId = replayOwners.TryGetValue(id, out transferred) ? transferred : owner;
	}

	internal void Destroy(GameObject go)
	{
		if (go == null) return;
		PhotonView view = go.GetComponent<PhotonView>();
		if (view == null) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + go); return; }
		if (view.instantiationId < 1) { Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + view + ". Not Destroying GameObject or PhotonViews!"); return; }
		if (room != null && !view.isMine) { Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view); return; }
		if (room != null) Send(new JObject { ["op"] = "destroy", ["v"] = new JArray(go.GetComponentsInChildren<PhotonView>(true).Select(v => v.viewID)) });
		RemoveLocally(go);
	}

	void RemoveLocally(GameObject go)
	{
		foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true)) Unregister(view);
		Object.Destroy(go);
	}

	internal void Rpc(PhotonView view, string method, PhotonTargets target, PhotonPlayer player, object[] args)
	{
		if (room == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" gets executed locally only, if at all."); return; }
		args = args ?? new object[0];
		var message = new JObject { ["op"] = "rpc", ["v"] = view.viewID, ["m"] = method, ["a"] = Wire.PackAll(args) };
		bool here = false;
		if (player != null)
		{
			if (player.ID == local.ID) here = true;
			else message["to"] = player.ID;
		}
		else switch (target)
		{
			case PhotonTargets.All: message["to"] = "others"; here = true; break;
			case PhotonTargets.Others: message["to"] = "others"; break;
			case PhotonTargets.AllBuffered: message["to"] = "others"; message["buffered"] = true; here = true; break;
			case PhotonTargets.OthersBuffered: message["to"] = "others"; message["buffered"] = true; break;
			case PhotonTargets.MasterClient:
				if (PhotonNetwork.isMasterClient) here = true;
				else message["to"] = "master";
				break;
			case PhotonTargets.AllViaServer: message["to"] = "all"; break;
			case PhotonTargets.AllBufferedViaServer: message["to"] = "all"; message["buffered"] = true; break;
		}
		if (message["to"] != null) Send(message);
		if (here) ExecuteRpc(view, method, args, local, PhotonNetwork.time);
	}

	// Every script on the view's GameObject with a [PunRPC] method of that name and matching parameters (plus a
	// trailing PhotonMessageInfo where it takes one); a method returning IEnumerator runs as a coroutine.
	void ExecuteRpc(PhotonView view, string method, object[] args, PhotonPlayer sender, double time)
	{
		int found = 0;
		foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
		{
			foreach (MethodInfo m in Methods(mb.GetType(), method))
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] call = args;
				if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo))
					call = args.Concat(new object[] { new PhotonMessageInfo(sender, time, view) }).ToArray();
				if (ps.Length != call.Length) continue;
				bool fits = true;
				for (int i = 0; i < ps.Length; i++)
					fits &= call[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(call[i]);
				if (!fits) continue;
				found++;
				object result = m.Invoke(mb, call);
				if (result is IEnumerator routine) mb.StartCoroutine(routine);
				break;
			}
		}
		if (found == 0)
			Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + method + "\" marked with the [PunRPC](C#) or @RPC(JS) property! Args: "
				+ string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)));
	}

	static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();

	static MethodInfo[] Methods(Type type, string name)
	{
		MethodInfo[] found;
		if (rpcMethods.TryGetValue((type, name), out found)) return found;
		var list = new List<MethodInfo>();
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.IsDefined(typeof(PunRPC), true) && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
		return rpcMethods[(type, name)] = list.ToArray();
	}

	static IEnumerable<MonoBehaviour> Observed(PhotonView view)
	{
		return view.GetComponents<MonoBehaviour>().Where(mb => SerializeMethod(mb.GetType()) != null);
	}

	static readonly Dictionary<Type, MethodInfo> serializeMethods = new Dictionary<Type, MethodInfo>();

	static MethodInfo SerializeMethod(Type type)
	{
		MethodInfo found;
		if (!serializeMethods.TryGetValue(type, out found))
			serializeMethods[type] = found = type.GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
		return found;
	}

	static void Serialize(MonoBehaviour mb, PhotonStream stream, PhotonMessageInfo info)
	{
		SerializeMethod(mb.GetType()).Invoke(mb, new object[] { stream, info });
	}

	void Deserialize(JObject m)
	{
		PhotonPlayer sender = Player((int)m["s"]);
		foreach (JToken entry in m["d"])
		{
			PhotonView view = View((int)entry[0]);
			if (view == null || view.isMine) continue;
			var info = new PhotonMessageInfo(sender, (double)m["t"] / 1000.0, view);
			JToken data = entry[1];
			int i = 0;
			foreach (MonoBehaviour mb in Observed(view).ToList())
			{
				if (i >= data.Count()) break;
				object[] values = Wire.UnpackAll(data[i]);
				if (lastReceived.TryGetValue((view.viewID, i), out object[] last))
					for (int k = 0; k < values.Length && k < last.Length; k++)
						if (Equals(values[k], last[k])) values[k] = last[k];
				lastReceived[(view.viewID, i++)] = values;
				try { Serialize(mb, new PhotonStream(false, values), info); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}
	}

	internal void RequestOwnership(PhotonView view)
	{
		if (room != null) Send(new JObject { ["op"] = "request", ["v"] = view.viewID, ["owner"] = view.ownerId });
	}

	// As PUN's "Request" ownership option: the owner (or the master client, for a view whose owner is gone) is asked.
	void OwnershipRequest(JObject m)
	{
		PhotonView view = View((int)m["v"]);
		if (view == null) return;
		bool master = PhotonNetwork.isMasterClient;
		if ((int)m["owner"] != local.ID && !master) return;
		if (view.ownerId == local.ID || (master && !view.isOwnerActive))
			Call("OnOwnershipRequest", new object[] { view, Player((int)m["s"]) });
	}

	internal void TransferOwnership(PhotonView view, int newOwner)
	{
		view.ownerId = newOwner;
		if (room != null) Send(new JObject { ["op"] = "owner", ["v"] = view.viewID, ["actor"] = newOwner });
	}

	// ---- callbacks

	static void Call(string callback, object argument = null)
	{
		foreach (GameObject go in Object.FindObjectsOfType<MonoBehaviour>().Select(mb => mb.gameObject).Distinct().ToList())
			if (go != null) go.SendMessage(callback, argument, SendMessageOptions.DontRequireReceiver);
	}
}
