/*
 * Runs the third-card phase of a round in two stages. OnEnter and OnUpdate open a timed decision
 * window: this client's own hands get a prompt per hand, with autoplay and forced calls, and hands
 * it owns for other accounts are decided from the pok result or a cloud script. The owning side
 * closes the window at the deadline, or early once every non-dealer hand has answered.
 * OnSendToServer and OnSendToServerUpdate then collect the calling hands and, on the owning side,
 * send them to the server in batches before moving to the deal state.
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
	public class SS_CallCard
	{
		/// <summary>
		/// Fallback timer: if the window never closes normally, the owner still moves to
		/// EndCallCard GetWaitTime + 8 seconds after OnEnter.
		/// </summary>
		protected MyTimeout timeout;
		/// <summary>
		/// Gates OnUpdate. It stays false until OnEnter has finished, and update sets it false
		/// again once the deadline passes, so that branch fires once.
		/// </summary>
		protected bool is_initial = false;
		protected MyTimeout timeout2;
		/// <summary>
		/// True while a CallCardGroup request is in flight; the timeout2 fallback does not advance
		/// while it is set.
		/// </summary>
		bool wait_for_res;

		public float baseTime = 5;
		public float multiplyTime = 8;
		public int ForceCallCardIfScoreLowerThan = 3;

		/// <summary>
		/// Room property "t" is read as a byte. With the default fields, t = 2 gives 2 * 8 + 5 = 21
		/// seconds.
		/// </summary>
		public float GetWaitTime
		{
			get { return (byte)PhotonNetwork.room.CustomProperties["t"] * multiplyTime + baseTime; }
		}

		/// <summary>
		/// Kept in PokdengMain.Singleton.Var rather than a field. Only the owning side writes it,
		/// and update compares against it.
		/// </summary>
		protected double end_time
		{
			set { PokdengMain.Singleton.Var["CC_endtime"].Value = value; }
			get { return ((double)PokdengMain.Singleton.Var["CC_endtime"].Value); }
		}

		public virtual void OnEnter()
		{
			is_initial = false;
			if(timeout == null)
			{
				timeout = new MyTimeout();
			}
			timeout.Reset(GetWaitTime + 8f,()=>{ 
				if(PokdengMain.IsMine)
				{
					PokdengMain.Singleton.gameState = PokdengMain.State.EndCallCard;
				}
			},5f);
			enter ();


			// is_initial is raised only after this, so update cannot run before enter and the
			// deadline write are done.
			if(PokdengMain.IsMine)
			{
				end_time = PhotonNetwork.time + GetWaitTime;
            }
			is_initial = true;
		}

		public virtual void OnUpdate()
		{
			if(!is_initial)
				return;

			if(timeout != null)
			{
				timeout.Update();
			}
			update ();
		}
		
		void enter()
		{
			// Stays null when pokResult is empty; every owned bot hand then goes to the cloud
			// script.
			S_Result.WhoPokResult who_pok_result = null;
			if(!string.IsNullOrEmpty(PokdengMain.Singleton.pokResult))
			{
				who_pok_result = JsonUtility.FromJson<S_Result.WhoPokResult>(PokdengMain.Singleton.pokResult);
				who_pok_result.Unpack();
			}

			if(PokdengPlayerScript.LocalPlayer.IsPlaying)
			{
				
				if(PokdengHand.IsDealer)
				{
					MainTextUI.SetText = TextData.wait_for_other_call_card;
				}
				else
				{
					MainTextUI.SetText = TextData.wanna_get_more_card;
					MainTextUI.SetButton(TextData.yes_more_card, TextData.no, (bool yes)=>{

					},0);
				}
			}
			else
			{
				MainTextUI.SetText = string.Empty;
			}

			List<PokdengHand> my_hands = PokdengMain.Hands.FindAll(h=>{ return h.IsMyHand && !h.IsDealerHand && h.IsPlaying;});

			// Hands this client's photonView owns but whose PlayFab id is not the signed-in
			// account; their decision is made here instead of through a prompt.
			List<PokdengHand> my_weird_hand = PokdengMain.Hands.FindAll(h=>{ return h.photonView.isMine && h.playfabID != PF_User.info.AccountInfo.PlayFabId && !h.IsDealerHand && h.IsPlaying;});

			foreach(PokdengHand wh in my_weird_hand)
			{
				if(who_pok_result != null)
				{
					// Tags take the form "playfabID_hand", the same form OnSendToServer builds.
					string tag = wh.playfabID + "_" + wh.hand;
					bool should_call_card = false;
					for(int a=0;a<who_pok_result.lower_unpacked.Length;a++)
					{
						if(who_pok_result.lower_unpacked[a] == tag)
						{
							should_call_card = true;
							break;
						}
					}

					// A tag listed in lower_unpacked calls at once. Otherwise the hand waits, and
					// the cloud script answers through wh.OnShouldICallCard or
					// wh.OnError_should_i_call_card.
					if(should_call_card)
					{
						wh.state = PokdengHand.State.CallCard;
					}
					else
					{
						wh.state = PokdengHand.State.WaitingForCallCard;
                        PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
						{
							FunctionName = "Bot_ShouldICall3RdCard",
							FunctionParameter = new bot_input(){player_id = wh.playfabID + "_" + wh.hand},
							GeneratePlayStreamEvent = true,
						}, wh.OnShouldICallCard, wh.OnError_should_i_call_card, null);
					}
				}
				else
				{
					wh.state = PokdengHand.State.WaitingForCallCard;
                    PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
					{
						FunctionName = "Bot_ShouldICall3RdCard",
						FunctionParameter = new bot_input(){player_id = wh.playfabID + "_" + wh.hand},
						GeneratePlayStreamEvent = true,
					}, wh.OnShouldICallCard, wh.OnError_should_i_call_card, null);
				}
			}

			foreach(PokdengHand h in my_hands)
			{
				h.state = PokdengHand.State.WaitingForCallCard;
			}

			// Index a selects both the hand and MainTextUI window a, so window order follows
			// my_hands.
			for(int a=0;a<my_hands.Count;a++)
			{
				// Pok hands and scores of 8 or more skip the prompt and go to ReadyToResult, which
				// update counts as answered.
				if(my_hands[a].localData.type == "pok" || my_hands[a].localData.score >= 8)
				{
					MainTextUI.Singleton.windows[a].root.SetActive(false);
					my_hands[a].state = PokdengHand.State.ReadyToResult;
				}
				else
				{
					if(my_hands.Count == 1)
						MainTextUI.Singleton.windows[a].text.text = "<color=white>" + my_hands[a].localData.toString()+"</color>\n" + TextData.wanna_get_more_card;
					else
						MainTextUI.Singleton.windows[a].text.text = "ขา" + (a + 1) + " <color=white>" + my_hands[a].localData.toString()+"</color>\n" + TextData.wanna_get_more_card;

					MainTextUI.Singleton.windows[a].root.SetActive(true);
					MainTextUI.Singleton.windows[a].buttonRoot.SetActive(true);
					MainTextUI.Singleton.windows[a].OnClick.AddListener(my_hands[a].OnClickAskMoreCard);

					
					if(PokdengPlayerScript.LocalPlayer.autoplay.IsAutoplay)
					{
						if(PokdengPlayerScript.LocalPlayer.autoplay.ShouldICallCard(my_hands[a].localData))
						{
							MainTextUI.Singleton.ClickYes(a);
						}
						else
						{
							MainTextUI.Singleton.ClickNo(a);
						}
					}

					// Runs after the autoplay branch, so a low score still ends in ClickYes even
					// when autoplay chose no.
					if(my_hands[a].localData.score <= ForceCallCardIfScoreLowerThan)
					{
						string say = "ได้แต้มต่ำกว่า 3 จะบังคับจั่ว";
						if(my_hands.Count > 1)
							say = say.Insert(0,"ขา" + (a + 1) + " ");

						MainTextUI.Singleton.windows[a].text.text = say;
						MainTextUI.Singleton.ClickYes(a);
					}
				}
			}
		}

		void update()
		{
			// Past the deadline, the owner switches to EndCallCard, and every client stops calling
			// update.
			if(PhotonNetwork.time > end_time)
			{
				Debug.Log("cur time: " + PhotonNetwork.time + " / " + end_time);
				if(PokdengMain.IsMine)
				{
					PokdengMain.Singleton.gameState = PokdengMain.State.EndCallCard;
				}
				is_initial = false;
			}
			else
			{
				if(PokdengMain.IsMine)
				{
					// Counts non-dealer hands that have answered. With 4 hands including the
					// dealer, 3 answers equal Hands.Count - 1, and the owner pulls end_time to now
					// to close early.
					var whose_answer = 
					PokdengMain.Hands.Count(h=>{ return (h.state == PokdengHand.State.EndOrRecievedCallCard 
						|| h.state == PokdengHand.State.CallCard
						|| h.state == PokdengHand.State.ReadyToResult)
											  	&& !h.IsDealerHand;
												});

					// Without the Count >= 2 check, a table holding only the dealer hand would
					// match 0 == 0 and close at once.
					if(whose_answer == PokdengMain.Hands.Count-1 && PokdengMain.Hands.Count >= 2)
					{
						end_time = PhotonNetwork.time;
					}
				}

				// Remaining share of the window; 10.5 seconds left of 21 gives 0.5.
				MainTextUI.Fill = (float)(end_time - PhotonNetwork.time) / GetWaitTime;
			}
		}

		/// <summary>
		/// State chosen when no hand calls; overridable, as is on_deal_callcard below.
		/// </summary>
		protected virtual PokdengMain.State on_noone_callcard
		{
			get
			{
				return PokdengMain.State.AskDealerCallCard;
			}
		}

		protected virtual PokdengMain.State on_deal_callcard
		{
			get
			{
				return PokdengMain.State.DealCallCard;
			}
		}

		public virtual void OnSendToServer()
		{
			if(PokdengHand.IsDealer)
			{
				MainTextUI.SetText = "รอผู้เล่นอื่นจั่วไพ่";
			}
			else
			{
				MainTextUI.SetText = string.Empty;
			}
			
			list = new List<string>();
			for(int a=0;a<PokdengMain.Hands.Count;a++)
			{
				if(PokdengMain.Hands[a].state == PokdengHand.State.CallCard)
				{
					list.Add(PokdengMain.Hands[a].playfabID + "_" + PokdengMain.Hands[a].hand);
				}

				// Owned hands still waiting when the window closed are treated as finished without
				// a card.
				if(PokdengMain.Hands[a].photonView.isMine && PokdengMain.Hands[a].state == PokdengHand.State.WaitingForCallCard)
				{
					PokdengMain.Hands[a].state = PokdengHand.State.EndOrRecievedCallCard;
				}
			}

			// With nothing to send, the owner skips batching and the timer and moves straight to
			// on_noone_callcard.
			if(list.Count == 0)
			{
				if(PokdengMain.IsMine)
				{
					PokdengMain.Singleton.gameState = on_noone_callcard;
				}
				return;
			}

			
			if(PokdengMain.IsMine)
			{
				PokdengMain.Singleton.StartCoroutine(LoopCall());
			}

			if(timeout2 == null)
			{
				timeout2 = new MyTimeout();
			}
			// After 12 seconds, the owner advances to on_deal_callcard unless a batch is still
			// awaiting its reply.
			timeout2.Reset(12f,()=>{ 
				if(!wait_for_res && PokdengMain.IsMine)
				{
					PokdengMain.Singleton.gameState = on_deal_callcard;
				}
			},5f);
		}

		public virtual void OnSendToServerUpdate()
		{
			if(timeout2 != null)
			{
				timeout2.Update();
			}
		}

		List<string> list;

		/// <summary>
		/// Sends the shared queue to CallCardGroup in batches of at most three, one request at a
		/// time, each after a half-second wait; 7 tags go as 3, 3 and 1. Success starts the next
		/// batch, or moves to on_deal_callcard once the queue is empty. An error only logs and
		/// clears wait_for_res, which leaves timeout2 to advance.
		/// </summary>
		IEnumerator LoopCall()
		{
			yield return new WaitForSeconds(.5f);

			List<string> new_list = new List<string>();
			for(int a=0;a<3;a++)
			{
				if(list.Count > 0)
				{
					new_list.Add(list[0]);
					list.RemoveAt(0);
				}
			}

			wait_for_res = true;
			PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
			{
				FunctionName = "CallCardGroup",
				FunctionParameter = new S_AskMoreCard.CallCardInput(){
					SharedGroupId = PokdengMain.Singleton.groupID,
					PlayerList = new_list.ToArray()
				},
				GeneratePlayStreamEvent = true,
			}, (ExecuteCloudScriptResult result) => {
				wait_for_res = false;
				if(list.Count == 0)
				{
					PokdengMain.Singleton.gameState = on_deal_callcard;
				}
				else
				{
					PokdengMain.Singleton.StartCoroutine(LoopCall());
				}
			},(PlayFabError error)=>{wait_for_res = false;
				Debug.LogError("CallCardGroup: " + error);},null);
		}
	}

	/// <summary>
	/// Cloud script parameter carrying one "playfabID_hand" tag.
	/// </summary>
	[Serializable]
	public class bot_input
	{
		public string player_id;
	}
}
