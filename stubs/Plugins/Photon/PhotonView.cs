// Stand-in for PUN classic's PhotonView and the script side of PUN: Photon.MonoBehaviour (photonView),
// Photon.PunBehaviour and IPunCallbacks (the callbacks, called by name on every active script, as PUN does),
// PunRPC, PhotonTargets, PhotonStream, PhotonMessageInfo and DisconnectCause. A PhotonView has a view id (owner actor
// * 1000 + n; scene objects under 1000), an owner (a scene object's owner is 0: the master client's to run), RPCs by
// method name, and ownership requests/transfers. Its observed components are the scripts on its GameObject that have
// OnPhotonSerializeView (the prefabs are built by the Host, without an inspector list).
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using OperationResponse = ExitGames.Client.Photon.OperationResponse;

/// <summary>
/// Registers each PhotonView with the shared peer in Awake, and again whenever viewID changes after
/// Awake, so lookups by id follow the change. Unlike PUN's PhotonView, it has no synchronization
/// mode, so every view with observed scripts is serialized.
/// </summary>
public class PhotonView : Photon.MonoBehaviour
{
	[UnityEngine.SerializeField] int viewIdField;
	public int ownerId;
	public int instantiationId;
	public object[] instantiationData;
	bool didAwake;

	public int viewID
	{
		get { return viewIdField; }
		set
		{
			if (didAwake) PhotonNetwork.networkingPeer.Unregister(this);
			viewIdField = value;
			if (didAwake) PhotonNetwork.networkingPeer.Register(this);
		}
	}

	public int CreatorActorNr { get { return viewIdField / PhotonNetwork.MAX_VIEW_IDS; } }
	public bool isSceneView { get { return CreatorActorNr == 0; } }
	public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }
	public bool isOwnerActive { get { return ownerId != 0 && PhotonPlayer.Find(ownerId) != null; } }

	/// <summary>Ours to control: we own it, or we are the master client and its owner is gone (or it is a scene object).</summary>
	public bool isMine { get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); } }

	void Awake()
	{
		didAwake = true;
		PhotonNetwork.networkingPeer.Register(this);
	}

	void OnDestroy() { PhotonNetwork.networkingPeer.Unregister(this); }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.networkingPeer.Rpc(this, methodName, target, null, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (targetPlayer == null) { UnityEngine.Debug.LogError("RPC can't be sent to target PhotonPlayer being null! Did not send \"" + methodName + "\" call."); return; }
		PhotonNetwork.networkingPeer.Rpc(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
	}

	/// <summary>
	/// There is no ownershipTransfer option here, so a request always goes to the owner (or the
	/// master) to answer in OnOwnershipRequest. In PUN, Takeover would grant it at once and Fixed
	/// would ignore it.
	/// </summary>
	public void RequestOwnership() { PhotonNetwork.networkingPeer.RequestOwnership(this); }

	public void TransferOwnership(PhotonPlayer newOwner) { TransferOwnership(newOwner.ID); }
	public void TransferOwnership(int newOwnerId) { PhotonNetwork.networkingPeer.TransferOwnership(this, newOwnerId); }

	public static PhotonView Find(int viewID) { return PhotonNetwork.networkingPeer.View(viewID); }

	public override string ToString() { return "View (" + viewID + ") " + (gameObject != null ? gameObject.name : "GO==null") + (isSceneView ? " (scene)" : ""); }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

/// <summary>
/// Members take the default values 0 to 11 here. PUN gives each one the number of the matching
/// Photon status or error code, so casting a cause to int gives other numbers than in PUN.
/// </summary>
public enum DisconnectCause
{
	DisconnectByServerUserLimit, ExceptionOnConnect, DisconnectByServerTimeout, DisconnectByServerLogic, Exception,
	InvalidAuthentication, MaxCcuReached, InvalidRegion, SecurityExceptionOnConnect, DisconnectByClientTimeout,
	InternalReceiveException, AuthenticationTicketExpired
}

[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute
{
}

public class PhotonStream
{
	readonly bool write;
	internal readonly List<object> data;
	int next;

	internal PhotonStream(bool write, object[] incoming)
	{
		this.write = write;
		data = incoming == null ? new List<object>() : new List<object>(incoming);
	}

	public bool isWriting { get { return write; } }
	public bool isReading { get { return !write; } }

	public void SendNext(object obj)
	{
		if (!write) { UnityEngine.Debug.LogError("Error: you cannot write/send to a stream that's being read!"); return; }
		data.Add(obj);
	}

	public object ReceiveNext()
	{
		if (write) { UnityEngine.Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
		return data[next++];
	}
}

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;
	readonly double time;

	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
	{
		sender = player;
		time = timestamp;
		photonView = view;
	}

	public double timestamp { get { return time; } }
}

public interface IPunCallbacks
{
	void OnConnectedToPhoton();
	void OnLeftRoom();
	void OnMasterClientSwitched(PhotonPlayer newMasterClient);
	void OnPhotonCreateRoomFailed(object[] codeAndMsg);
	void OnPhotonJoinRoomFailed(object[] codeAndMsg);
	void OnCreatedRoom();
	void OnJoinedLobby();
	void OnLeftLobby();
	void OnFailedToConnectToPhoton(DisconnectCause cause);
	void OnConnectionFail(DisconnectCause cause);
	void OnDisconnectedFromPhoton();
	void OnPhotonInstantiate(PhotonMessageInfo info);
	void OnReceivedRoomListUpdate();
	void OnJoinedRoom();
	void OnPhotonPlayerConnected(PhotonPlayer newPlayer);
	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer);
	void OnPhotonRandomJoinFailed(object[] codeAndMsg);
	void OnConnectedToMaster();
	void OnPhotonMaxCccuReached();
	void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged);
	void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps);
	void OnUpdatedFriendList();
	void OnCustomAuthenticationFailed(string debugMessage);
	void OnCustomAuthenticationResponse(Dictionary<string, object> data);
	void OnWebRpcResponse(OperationResponse response);
	void OnOwnershipRequest(object[] viewAndPlayer);
	void OnLobbyStatisticsUpdate();
	void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer);
	void OnOwnershipTransfered(object[] viewAndPlayers);
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		PhotonView pvCache;

		public PhotonView photonView
		{
			get
			{
				if (pvCache == null) pvCache = GetComponent<PhotonView>();
				return pvCache;
			}
		}
	}

	public class PunBehaviour : MonoBehaviour, IPunCallbacks
	{
		public virtual void OnConnectedToPhoton() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnLeftLobby() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnConnectionFail(DisconnectCause cause) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
		public virtual void OnReceivedRoomListUpdate() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnPhotonMaxCccuReached() { }
		public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
		public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
		public virtual void OnUpdatedFriendList() { }
		public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
		public virtual void OnCustomAuthenticationResponse(Dictionary<string, object> data) { }
		public virtual void OnWebRpcResponse(OperationResponse response) { }
		public virtual void OnOwnershipRequest(object[] viewAndPlayer) { }
		public virtual void OnLobbyStatisticsUpdate() { }
		public virtual void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer) { }
		public virtual void OnOwnershipTransfered(object[] viewAndPlayers) { }
	}
}
