// Stand-in for PUN classic's PhotonPlayer, RoomInfo, Room, RoomOptions and TypedLobby: players with actor numbers,
// names and custom properties; rooms with name, player count, limits and custom properties. SetCustomProperties
// merges at once (unless expected values are given: then the relay checks them and announces the change to all),
// tells the relay, and calls OnPhotonPlayerPropertiesChanged / OnPhotonCustomRoomPropertiesChanged.
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonPlayer
{
	internal readonly bool isLocal;
	internal int actor;
	internal string nickName = "";

	internal PhotonPlayer(bool isLocal, int actor, string name)
	{
		this.isLocal = isLocal;
		this.actor = actor;
		nickName = name ?? "";
	}

	public int ID { get { return actor; } }

	public string NickName
	{
		get { return nickName; }
		set
		{
			if (!isLocal) { UnityEngine.Debug.LogError("Error: Cannot change the name of a remote player!"); return; }
			PhotonNetwork.playerName = value;
		}
	}

	public string name { get { return NickName; } set { NickName = value; } }

	public Hashtable CustomProperties { get; internal set; } = new Hashtable();
	public Hashtable customProperties { get { return CustomProperties; } }

	public bool isMasterClient { get { return actor > 0 && PhotonNetwork.networkingPeer.masterId == actor; } }

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		// The webForward argument is ignored in this stub, unlike PUN, which forwards the change
		// to the room's web hooks when it is true.
		PhotonNetwork.networkingPeer.SetProperties(this, propertiesToSet, expectedValues);
	}

	public static PhotonPlayer Find(int ID) { return PhotonNetwork.networkingPeer.Player(ID); }

	public override string ToString() { return "#" + ID.ToString("00") + " '" + NickName + "'" + (isMasterClient ? "(master)" : ""); }
}

public class RoomInfo
{
	internal int count;

	internal RoomInfo(string name, byte maxPlayers, bool open, bool visible, Hashtable properties)
	{
		Name = name;
		MaxPlayers = maxPlayers;
		IsOpen = open;
		IsVisible = visible;
		CustomProperties = properties ?? new Hashtable();
	}

	public string Name { get; private set; }
	public byte MaxPlayers { get; private set; }
	public bool IsOpen { get; private set; }
	public bool IsVisible { get; private set; }
	public Hashtable CustomProperties { get; private set; }
	public virtual int PlayerCount { get { return count; } }

	public Hashtable customProperties { get { return CustomProperties; } }
	public int playerCount { get { return PlayerCount; } }

	public override string ToString() { return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + PlayerCount + "/" + MaxPlayers + " players."; }
}

public class Room : RoomInfo
{
	internal readonly bool autoCleanUp;

	internal Room(string name, byte maxPlayers, bool open, bool visible, Hashtable properties, bool autoCleanUp)
		: base(name, maxPlayers, open, visible, properties)
	{
		this.autoCleanUp = autoCleanUp;
	}

	public override int PlayerCount { get { return PhotonNetwork.playerList.Length; } }

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		// webForward is ignored here too, unlike PUN, where true forwards the room property change
		// to web hooks.
		PhotonNetwork.networkingPeer.SetProperties(null, propertiesToSet, expectedValues);
	}
}

public class RoomOptions
{
	public byte MaxPlayers;
	public bool IsOpen = true;
	public bool IsVisible = true;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby = new string[0];
	/// <summary>Whether a leaving player's objects and buffered RPCs go with them (PhotonNetwork.autoCleanUpPlayerObjects by default).</summary>
	public bool CleanupCacheOnLeave = PhotonNetwork.autoCleanUpPlayerObjects;
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
}
