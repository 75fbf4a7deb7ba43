/*
 * Each client's connection object checks with the master client that its PlayFab id isn't already
 * playing before a player object is made. The owner publishes the id as a Photon player property,
 * waits for the table, and sends the id to the master client. The master compares it with every
 * existing PokdengPlayerScript and replies to all clients with either a create or a destroy call,
 * which only the owner acts on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using System.Linq;

namespace Pokdeng
{
	public class PokdengConnection : Photon.PunBehaviour
	{
		public string PlayerPath = "Pokdeng/Player";

		IEnumerator Start ()
		{
			if(photonView.isMine){
				ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable { { "id", PF_User.info.AccountInfo.PlayFabId } };
				PhotonNetwork.player.SetCustomProperties(props, null, false);
			}

			while (TableRefer.Singleton == null) {
				yield return null;
			}

			if (photonView.isMine)
				photonView.RPC ("RpcTestConnect", PhotonTargets.MasterClient, PF_User.info.AccountInfo.PlayFabId);
		}

		[PunRPC]
		void RpcTestConnect(string playfab_id)
		{
			bool isDuplicate = false;

			if(!PhotonNetwork.isMasterClient)
				return;

			PokdengPlayerScript[] players = FindObjectsOfType<PokdengPlayerScript>();

			if(players == null || players.Length == 0)
			{
				photonView.RPC("RpcCreatePlayer",PhotonTargets.All);
				return;
			}

			foreach(var player in players)
			{
				if(playfab_id == player.playfabId)
				{
					isDuplicate = true;
				}
			}

			if (isDuplicate)
			{
				photonView.RPC("RpcDestroy",PhotonTargets.All);
			}
			else
			{
				photonView.RPC("RpcCreatePlayer",PhotonTargets.All);
			}
		}

		[PunRPC]
		public void RpcCreatePlayer ()
		{
			// The call is sent to all clients, but only the owner spawns, so the player is created
			// once.
			if (!photonView.isMine)
				return;
			PhotonNetwork.Instantiate (PlayerPath, Vector3.zero, Quaternion.identity, 0);
			PhotonNetwork.Destroy (photonView);
		}

		[PunRPC]
		public void RpcDestroy()
		{
			if (photonView.isMine){
				PhotonNetwork.Destroy (photonView);
			}
		}
	}
}
