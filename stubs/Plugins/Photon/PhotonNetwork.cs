// Stand-in for PUN classic's PhotonNetwork: the static API over NetworkingPeer, which talks to the relay of the
// server stand-in (stubs/server/photon.js) at StandIn.Settings.Server.
using System.Linq;
using UnityEngine;

/// <summary>
/// Forwards each call to the one shared NetworkingPeer. CreateRoom ignores typedLobby, and both
/// Instantiate calls ignore group, where PUN uses them for lobby types and interest groups.
/// </summary>
public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;

	/// <summary>The connection (PUN keeps it internal; PingHandle reads its RoundTripTime).</summary>
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

	public static bool autoJoinLobby = true;
	public static bool autoCleanUpPlayerObjects = true;
	/// <summary>OnPhotonSerializeView calls per second for the views this client controls.</summary>
	public static int sendRateOnSerialize = 10;

	/// <summary>The relay's clock in seconds, the same on every client.</summary>
	public static double time { get { return networkingPeer.ServerTime / 1000.0; } }

	public static bool connected { get { return networkingPeer.connected; } }
	public static bool insideLobby { get { return networkingPeer.insideLobby; } }
	public static bool inRoom { get { return networkingPeer.room != null && !networkingPeer.leaving; } }
	public static Room room { get { return networkingPeer.room; } }
	public static PhotonPlayer player { get { return networkingPeer.local; } }
	public static PhotonPlayer masterClient { get { return networkingPeer.Player(networkingPeer.masterId); } }
	public static bool isMasterClient { get { return networkingPeer.room != null && networkingPeer.masterId == networkingPeer.local.ID; } }
	public static PhotonPlayer[] playerList { get { return networkingPeer.actors.Values.OrderBy(p => p.ID).ToArray(); } }
	public static PhotonPlayer[] otherPlayers { get { return playerList.Where(p => !p.isLocal).ToArray(); } }

	public static string playerName
	{
		get { return networkingPeer.local.nickName; }
		set { networkingPeer.SetName(value); }
	}

	public static bool ConnectUsingSettings(string gameVersion) { return networkingPeer.Connect(gameVersion); }
	public static void Disconnect() { networkingPeer.Disconnect(); }

	public static RoomInfo[] GetRoomList() { return networkingPeer.rooms.ToArray(); }

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return networkingPeer.CreateRoom(roomName, roomOptions ?? new RoomOptions());
	}

	public static bool JoinRoom(string roomName) { return networkingPeer.JoinRoom(roomName); }
	public static bool JoinRandomRoom() { return networkingPeer.JoinRoom(null); }
	public static bool LeaveRoom() { return networkingPeer.LeaveRoom(); }

	public static bool SetMasterClient(PhotonPlayer masterClientPlayer) { return networkingPeer.SetMasterClient(masterClientPlayer); }

	public static bool CloseConnection(PhotonPlayer kickPlayer) { return networkingPeer.CloseConnection(kickPlayer); }

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
	{
		return networkingPeer.Instantiate(prefabName, position, rotation, null, false);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		return networkingPeer.Instantiate(prefabName, position, rotation, data, true);
	}

	public static void Destroy(PhotonView targetView)
	{
		if (targetView != null) networkingPeer.Destroy(targetView.gameObject);
	}

	public static void Destroy(GameObject targetGo) { networkingPeer.Destroy(targetGo); }
}
