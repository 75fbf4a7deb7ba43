/*
 * Keeps a text label that lists the current Photon room's settings and its players. It also moves
 * the room's "st" property from 1 to 2 once enough players are present. The label is rebuilt on
 * joining or creating a room, on room property changes and on player disconnects. Player connects
 * and player property changes go through CheckPlayerCount, which rebuilds the label and then
 * checks the count on the master client only.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using System.Collections;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhoCheckPlayer : Photon.PunBehaviour 
{
	public Text textPlayer;

	private float fTimeCount;
	private float fTimeMax = 5f;

	private bool isChange;

	void Start () 
	{
		// Outside a room there is nothing to show yet; the join and create callbacks show it.
		if (PhotonNetwork.inRoom)
			ShowPlayer();
	}

	void Update () 
	{
	}

	public override void OnJoinedRoom()
	{
		Debug.Log("Joined");
		ShowPlayer();
	}

	public override void OnCreatedRoom()
	{
		Debug.Log("Created");
		ShowPlayer();
	}

	public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
	{
		string msg = string.Empty;
		// Each entry overwrites msg, so only the last changed property is logged.
		foreach (DictionaryEntry e in propertiesThatChanged)
		{
			msg = e.Key + " : ";
			msg += e.Value.ToString();
		}
		Debug.Log(msg);

		Debug.Log("isChange");

		Debug.Log("OnRoom");
		ShowPlayer();
	}

	public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		Debug.Log("Changed New");
		CheckPlayerCount();
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		Debug.Log("Joined New");
		CheckPlayerCount();
	}

	public void CheckPlayerCount()
	{
		Debug.Log("Count : " + PhotonNetwork.room.playerCount);
		Debug.Log("OnPlayer");
		ShowPlayer();
		if (PhotonNetwork.isMasterClient)
		{
			Debug.Log(PhotonNetwork.room.customProperties["st"].ToString());
			// The "st" property must exist and print as an integer, or this parse throws.
			int iSt = int.Parse(PhotonNetwork.room.customProperties["st"].ToString());
			if (iSt == 1)
			{
				// Example: with st at 1, a fourth player arriving sets st to 2; with three players
				// nothing changes.
				if (PhotonNetwork.room.playerCount >= 4)
				{
					Debug.Log("1");
					PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "st", 2 } }, null, false);
				}
			}
		}
	}

	public override void OnPhotonPlayerDisconnected(PhotonPlayer newPlayer)
	{
		Debug.Log("Discon");
		ShowPlayer();
	}

	public void ShowPlayer()
	{
		string head = string.Empty;

		head += PhotonNetwork.room.customProperties["st"];
		head += " room: " + PhotonNetwork.room.customProperties["rn"];
		head += " dealer: " + PhotonNetwork.room.customProperties["dl"];
		head += " bet: " + PhotonNetwork.room.customProperties["b"];
		head += " time: " + PhotonNetwork.room.customProperties["t"];
		head += "\n";

		foreach(PhotonPlayer pp in PhotonNetwork.playerList)
		{
			// Name, username, coin and ID appear only for players who have both username and coin
			// set; the master and local tags are added either way.
			if (pp.customProperties.ContainsKey("username") && pp.customProperties.ContainsKey("coin"))
			{
				head += pp.name + " : " + pp.customProperties["username"] + " : " + pp.customProperties["coin"] + " : " + pp.ID;
			}

			if (pp.isMasterClient)
			{
				head += " [Master]";
			}
	
			if (pp.isLocal)
			{
				head += " [Local]";
			}
			// The log runs before the dealer tag is appended, so the logged line lacks that tag
			// for this player.
			Debug.Log(head);

			if (pp.customProperties.ContainsKey("isDealer") && (bool)pp.customProperties["isDealer"] == true)
			{
				head += " [Dealer]";
			}

			head += "\n";
		}

		textPlayer.text = head;
	}
}
