/*
 * Deals the third card to every non-dealer hand that chose to call, and fetches the card values
 * for this client's own hands from the server. It then moves to next_state. The owner advances
 * once every calling hand is viewing its card or ready for results, or when the timeout runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using ExitGames.Client.Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

using PlayFab;
using PlayFab.ClientModels;

namespace Pokdeng
{
	[Serializable]
	public class SS_DealCallCard
	{
		protected MyTimeout timeout;
		protected int flagReady = 0;
		protected List<PokdengHand> callcard_hands;

		protected MyTimeout my_update;

		protected virtual  PokdengMain.State next_state
		{
			get{ return PokdengMain.State.ViewCallCard;}
		}

		public virtual void OnEnter()
		{
			PokdengHand dealer = PokdengHand.Dealer;
			Vector3 dealer_position = Vector3.zero;
			if(dealer != null)
			{
				dealer_position = dealer.GetPosition;
			}

			// The calling hands include other players' hands, so each client animates every deal.
			callcard_hands = PokdengMain.Hands.FindAll(h=>{ return h.state == PokdengHand.State.CallCard && !h.IsDealerHand;});
			List<PokdengHand> my_hand = callcard_hands.FindAll(h=>{return h.IsMyHand;});
			List<PokdengHand> disconnect_hand = callcard_hands.FindAll(h=>{return h.photonView.isMine
					&& h.IsDisconnected; });

			int multi = 0;
			// Deals are staggered 0.1 seconds apart in list order; three hands start at 0, 0.1 and
			// 0.2 seconds.
			foreach(PokdengHand h in callcard_hands)
			{
				h.refer.SetCardToDefaultPosition(2);
				S_AnimateDealCard.DealACard(h,2, .33f,(.1f * multi), dealer_position);  //2 is reversed card index.
				multi++;
			}

			// Each own hand asks CurrentHand by its hand index, and the reply goes to
			// h.OnCallCardResult.
			foreach(PokdengHand h in my_hand)
			{

                PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
				{
					FunctionName = "CurrentHand",
					FunctionParameter = new PokdengHand.CurrentHandInput(){
						index = h.hand
					},
					GeneratePlayStreamEvent = true,
				}, h.OnCallCardResult, (PlayFabError error)=>{Debug.LogError("CurrentHand: " + error);},null);

			}

			// Owned disconnected hands are marked ready so they don't hold up the readiness check.
			foreach(PokdengHand h in disconnect_hand)
			{
				h.state = PokdengHand.State.ReadyToResult;
			}

			if(timeout == null)
			{
				timeout = new MyTimeout();
			}
			// Allows 4 seconds per calling hand plus 4; three hands give 16 seconds.
			timeout.Reset(callcard_hands.Count * 4f + 4f,()=>{
				Debug.Log("got timeout");
				if(PokdengMain.IsMine)
				{
					PokdengMain.Singleton.gameState = next_state;
				}
			},5f);


			if(my_update == null)
			{
				my_update = new MyTimeout();
			}
			my_update.Reset(0.5f,()=>{ 
				if(PokdengMain.IsMine)
				{
					// With no calling hands the count is 0 == 0, so the owner advances at the
					// first check.
					int count_ready = callcard_hands.Count(h=>{ return (h.state == PokdengHand.State.ViewingCard
											  								 || h.state == PokdengHand.State.ReadyToResult);                                                                         });
					if(count_ready == callcard_hands.Count)
					{
						Debug.Log("normal way");
						PokdengMain.Singleton.gameState = next_state;
					}
				}
			},0.5f);
		}

		public virtual void OnUpdate()
		{
			if(timeout != null)
			{
				timeout.Update();
			}
			if(my_update != null)
			{
				my_update.Update();
			}
		}
	}
}
