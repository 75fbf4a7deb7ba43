/*
 * Runs the dealer's optional "test 3 cards" decision in a Pokdeng round and holds the data shapes
 * exchanged with PlayFab cloud scripts when results are settled. OnAskTest3Card shows the prompt,
 * may answer it at once, and arms a deadline; each later WaitForAskTest3Card call drains the
 * progress fill and, on the client where PokdengMain.IsMine holds, moves the game to
 * AskDealerCallCard once the deadline passes. The two methods share is_initial, start_time and
 * end_time. Cloud results key hands as "<playfabID>_<hand>", which are matched against
 * PokdengMain.Hands and turned into ProcessedResultEntry objects whose win code picks the winning
 * and losing side.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Pokdeng
{
	[Serializable]
	public class S_Result
	{
		public SS_TestPokCard sTestPokCard;
		public SS_Test3Card sTest3Card;
		public SS_TestAllCard sTestAllCard;
		public SS_CloseGame sCloseGame;

		/// <summary>
		/// Both are in PhotonNetwork.time seconds and are set at the end of OnAskTest3Card.
		/// </summary>
		double start_time, end_time;

		public Color GotMoneyColor;
		public Color LoseMoneyColor;

		/// <summary>
		/// Read fresh on every access from the room property "t", so a change to it shifts the
		/// countdown; with the defaults and t = 2 the wait is 4 + 4 * 2 = 12 seconds.
		/// </summary>
		public float GetWaitTime_Ask3Cards { get { return baseTime + multiplyTime * (byte)(PhotonNetwork.room.CustomProperties[ "t" ]); } }

		public float baseTime = 4;
		public float multiplyTime = 4;

		PokdengMain.State AskDealerCallCard { get { return PokdengMain.State.AskDealerCallCard; } }

		/// <summary>
		/// Arms WaitForAskTest3Card; it is cleared by a yes or no answer or by the timeout,
		/// whichever comes first.
		/// </summary>
		bool is_initial = false;
		public void OnAskTest3Card()
		{
			var dealer = PokdengHand.Dealer;
			// For a disconnected dealer the cloud script decides; a null result or a failed call
			// both fall back to AskDealerCallCard, so the round never stalls on this request.
			if ( dealer != null && dealer.IsDisconnected )
			{
				PlayFabClientAPI.ExecuteCloudScript( new ExecuteCloudScriptRequest()
				{
					FunctionName = "Bot_ShouldTest3Card",
					FunctionParameter = new bot_test_input() { player_id = dealer.playfabID },
					GeneratePlayStreamEvent = true
				}, r =>
				{
					if ( r.FunctionResult != null )
					{
						bot_test_result result = JsonUtility.FromJson<bot_test_result>( r.FunctionResult.ToString() );
						if ( result.test )
							PokdengMain.Singleton.gameState = PokdengMain.State.Test3Card;
						else
							PokdengMain.Singleton.gameState = AskDealerCallCard;
					}
					else
					{
						PokdengMain.Singleton.gameState = AskDealerCallCard;
					}
				}, e =>
				{
					PokdengMain.Singleton.gameState = AskDealerCallCard;
				} );
			}

			// is_initial is set before the buttons and any automatic click, so an answer given
			// during this call leaves the timer disarmed.
			is_initial = true;

			// Only the dealer's client gets the yes/no buttons; every other client just shows a
			// waiting message.
			if ( PokdengHand.IsDealer )
			{
				MainTextUI.SetText = TextData.ask_to_test_3_cards;
				MainTextUI.SetButton( TextData.yes, TextData.no, yes =>
				{
					if ( yes )
					{
						PokdengMain.Singleton.gameState = PokdengMain.State.Test3Card;
						is_initial = false;
					}
					else
					{
						PokdengMain.Singleton.gameState = AskDealerCallCard;
						is_initial = false;
					}
				} );
				
				
				Debug.Log( "on ask test 3 card: dealer score " + dealer.localData.toString() );
				
				// A dealer score of 3 or less is answered "no" immediately, so for a score of 3
				// the prompt closes without a choice.
				if ( dealer.localData.score <= 3 )
				{
					Debug.Log( "on ask test 3 card: got score lower than 3 -> skip" );
					MainTextUI.Singleton.ClickNo();
				}
				else if ( PokdengPlayerScript.LocalPlayer.autoplay.IsAutoplay )
				{
					// Under autoplay the bot logic chooses, using the same dealer hand data as the
					// score check.
					if ( PokdengPlayerScript.LocalPlayer.autoplay.ShouldITest3Card( dealer.localData ) )
					{
						MainTextUI.Singleton.ClickYes();
						Debug.Log( "on ask test 3 card: bot yes" );
					}
					else
					{
						MainTextUI.Singleton.ClickNo();
						Debug.Log( "on ask test 3 card: bot no" );
					}
				}
			}
			else
				MainTextUI.SetText = TextData.wait_for_dealer_make_decision;

			// The deadline is stamped after the buttons are set up, so it counts from when the
			// prompt was shown.
			start_time = PhotonNetwork.time;
			end_time = start_time + GetWaitTime_Ask3Cards;
		}

		public void WaitForAskTest3Card()
		{
			if ( !is_initial )
				return;

			// Fill runs from 1 down to 0; with a 12 second wait and 3 seconds elapsed it is 1 -
			// 3/12 = 0.75.
			MainTextUI.Fill = (float)(1 - (PhotonNetwork.time - start_time) / (GetWaitTime_Ask3Cards));
			// Only this client mirrors the fill onto the dealer's load effect and ends the wait,
			// so the state change happens once.
			if ( PokdengMain.IsMine )
			{
				PokdengHand.Dealer.loadFx = MainTextUI.Fill;
				if ( PhotonNetwork.time > end_time )
				{
					PokdengMain.Singleton.gameState = AskDealerCallCard;
					is_initial = false;
				}
			}
		}

		[Serializable]
		public class bot_test_input
		{
			public string player_id;
		}

		[Serializable]
		public class bot_test_result
		{
			public bool test;
		}

		[Serializable]
		public class GetResultInput
		{
			public string dealer;
			public string[] playerList;
		}

		/// <summary>
		/// Raw cloud result; balances and amounts are whole hundredths, which ProcessedResultEntry
		/// divides by 100.
		/// </summary>
		[Serializable]
		public class GetResult
		{
			public PokdengHand.CurrentHand dealer_hand;
			public int dealer_bal;
			public ResultEntry[] result;
		}

		[Serializable]
		public class ResultEntry
		{
			public string pfid;
			public int win;
			public int amount;
			public int exp;
			public int bal1;
			public int bal2;
			public PokdengHand.CurrentHand client_hand;

			public override string ToString()
			{
				return win + ": " + amount;
			}

			/// <summary>
			/// Splits a key such as "abc_1" into "abc" and hand 1, then searches PokdengMain.Hands
			/// linearly; returns null when no hand matches.
			/// </summary>
			public PokdengHand GetHand()
			{
				string[] s = pfid.Split( new char[] {  '_' } );
				string pfid_ = s[ 0 ];
				int hand = int.Parse( s[ 1 ] );
				for ( int i = 0 ; i < PokdengMain.Hands.Count ; i++ )
				{
					PokdengHand h = PokdengMain.Hands[ i ];
					if ( h.playfabID == pfid_ && h.hand == hand )
						return h;
				}
				return null;
			}
		}

		[Serializable]
		public class ProcessedResult
		{
			public int nextState;
			public PokdengHand.CurrentHand dealer_hand;
			public ProcessedResultEntry[] result;

			public ProcessedResult( int count )
			{
				dealer_hand = new PokdengHand.CurrentHand();
				result = new ProcessedResultEntry[ count ];
			}

			/// <summary>
			/// The int is cast straight to the enum, so it must hold a defined PokdengMain.State
			/// value.
			/// </summary>
			public PokdengMain.State GetNextState { get { return (PokdengMain.State)nextState; } }

			public void UpdateAndShowDealerHand()
			{
				// Hand1 and Hand2 both being -1 marks the dealer hand as not yet set; in that
				// case, or when this client does not own the dealer, nothing is sent.
				bool is_not_set = ( dealer_hand.Hand1 == -1 && dealer_hand.Hand2 == -1 );
				var dealer = PokdengHand.Dealer;
				if ( dealer == null )
					return;

				if ( dealer.photonView.isMine && !is_not_set )
				{
					// The cloud copy of the dealer hand is broadcast to all clients when it comes
					// back; a null result or a failed call broadcasts the local dealer_hand
					// instead.
					PlayFabClientAPI.ExecuteCloudScript( new ExecuteCloudScriptRequest()
					{
						FunctionName = "bbbb",
						FunctionParameter = new DealerHandInput() { SharedGroupId = dealer.playfabID },
						GeneratePlayStreamEvent = true
					}, r =>
					{
						if ( r.FunctionResult != null )
						{
							DealerHandResult dealer_result = JsonUtility.FromJson<DealerHandResult>( r.FunctionResult.ToString() );
							Debug.Log( "on dealer show: " + dealer_result.data.Hand1 + "," + dealer_result.data.Hand2 + "," + dealer_result.data.Hand3 + " " + dealer_result.data.toString() );
							dealer.photonView.RPC( "RpcShowCard", PhotonTargets.All, JsonUtility.ToJson( dealer_result.data ) );
						}
						else
						{
							dealer.photonView.RPC( "RpcShowCard", PhotonTargets.All, JsonUtility.ToJson( dealer_hand ) );
						}
					}, e =>
					{
						dealer.photonView.RPC( "RpcShowCard", PhotonTargets.All, JsonUtility.ToJson( dealer_hand ) );
					} );
				}
			}
		}

		[Serializable]
		public class DealerHandInput
		{
			public string SharedGroupId;
		}

		[Serializable]
		public class DealerHandResult
		{
			public PokdengHand.CurrentHand data;
		}

		[Serializable]
		public class ProcessedResultEntry
		{
			public int win;
			public int dealer_viewid;
			public int dealer_handid;
			public int dealer_seat;

			public int client_viewid;
			public int client_handid;
			public int client_seat;

			public float dealer_balance;
			public float client_balance;

			public float amount;
			public float exp;

			public PokdengHand.CurrentHand client_hand;
			public PokdengHand.CurrentHand dealer_hand;

			/// <summary>
			/// Money fields are converted from hundredths, so a dealer_bal of 12345 becomes 123.45;
			/// the client balance comes from bal1. When client_hand is null the client ids, seat
			/// and balance keep their zero defaults.
			/// </summary>
			public ProcessedResultEntry( ResultEntry result, int dealer_bal, PokdengHand dealer_hand, PokdengHand client_hand, PokdengHand.CurrentHand dealer_data )
			{
				win = result.win;

				this.dealer_viewid = dealer_hand.ownerViewID;
				this.dealer_handid = dealer_hand.photonView.viewID;
				this.dealer_seat = dealer_hand.seat;
				this.dealer_balance = dealer_bal / 100f;

				if ( client_hand != null )
				{
					this.client_viewid = client_hand.ownerViewID;
					this.client_handid = client_hand.photonView.viewID;
					this.client_seat = client_hand.seat;
					this.client_balance = result.bal1 / 100f;
				}

				this.amount = result.amount / 100f;
				this.exp = result.exp / 100f;

				this.client_hand = new PokdengHand.CurrentHand();
				this.client_hand.Set( result.client_hand );

				this.dealer_hand = new PokdengHand.CurrentHand();
				this.dealer_hand.Set( dealer_data );

			}

			/// <summary>
			/// win 1 means the dealer won and 2 the client; any other value is treated as a dealer
			/// win in all four win accessors.
			/// </summary>
			public int winHandID
			{
				get
				{
					if ( win == 1 )
						return dealer_handid;
					else if ( win == 2 )
						return client_handid;

					return dealer_handid;
				}
			}
			public float winBalance
			{
				get
				{
					if ( win == 1 )
						return dealer_balance;
					else if ( win == 2 )
						return client_balance;

					return dealer_balance;
				}
			}
			public int winSeat
			{
				get
				{
					if ( win == 1 )
						return dealer_seat;
					else if ( win == 2 )
						return client_seat;

					return dealer_seat;
				}
			}
			public PokdengHand.CurrentHand winHand
			{
				get
				{
					if ( win == 1 )
						return dealer_hand;
					else if ( win == 2 )
						return client_hand;

					return dealer_hand;
				}
			}

			/// <summary>
			/// Mirror of the win accessors: the client loses on win 1 or any value other than 2,
			/// and the dealer loses on win 2.
			/// </summary>
			public int loseHandID
			{
				get
				{
					if ( win == 1 )
						return client_handid;
					else if ( win == 2 )
						return dealer_handid;

					return client_handid;
				}
			}

			public float loseBalance
			{
				get
				{
					if ( win == 1 )
						return client_balance;
					else if ( win == 2 )
						return dealer_balance;

					return client_balance;
				}
			}

			public int loseSeat
			{
				get
				{
					if ( win == 1 )
						return client_seat;
					else if ( win == 2 )
						return dealer_seat;

					return client_seat;
				}
			}

			public PokdengHand.CurrentHand loseHand
			{
				get
				{
					if ( win == 1 )
						return client_hand;
					else if ( win == 2 )
						return dealer_hand;

					return client_hand;
				}
			}

			/// <summary>
			/// Both look the hand up by its view id each time they are read.
			/// </summary>
			public PokdengHand GetWinHand { get { return PhotonView.Find( winHandID ).GetComponent<PokdengHand>(); } }
			public PokdengHand GetLostHand { get { return PhotonView.Find( loseHandID ).GetComponent<PokdengHand>(); } }



			/// <summary>
			/// Each side is updated only on the client that owns it. A balance of exactly 0 is
			/// treated as unknown and fetched with GetCurrentMoney; until that reply arrives the
			/// money is left as it was, and a failed call is only logged.
			/// </summary>
			public void UpdateMoneyBalance()
			{
				PokdengPlayerScript dealer = PhotonView.Find( dealer_viewid ).GetComponent<PokdengPlayerScript>();
				PokdengPlayerScript client = PhotonView.Find( client_viewid ).GetComponent<PokdengPlayerScript>();

				if ( dealer.photonView.isMine )
				{
					if ( dealer_balance == 0 )
					{
						ExecuteCloudScriptRequest r = new ExecuteCloudScriptRequest();
						r.FunctionName = "GetCurrentMoney";
						r.FunctionParameter = new S_Result.GetCurrentMoneyInput() { playfab_id = dealer.playfabId };
						r.GeneratePlayStreamEvent = true;



						PlayFabClientAPI.ExecuteCloudScript( r, ( rr ) =>
						{
							// A null FunctionResult leaves the money unchanged.
							if ( rr.FunctionResult == null ) return;
							S_Result.GetCurrentMoneyResult result = JsonUtility.FromJson<S_Result.GetCurrentMoneyResult>( rr.FunctionResult.ToString() );
							dealer.money = result.GetMoney;
						}, e =>
						{
							Debug.LogError( "GetCurrentMoney: " + e );
						} );

					}
					else
						dealer.money = dealer_balance;
				}

				if ( client.photonView.isMine )
				{
					if ( client_balance == 0 )
					{
						ExecuteCloudScriptRequest r = new ExecuteCloudScriptRequest();
						r.FunctionName = "GetCurrentMoney";
						r.FunctionParameter = new S_Result.GetCurrentMoneyInput() { playfab_id = client.playfabId };
						r.GeneratePlayStreamEvent = true;

						PlayFabClientAPI.ExecuteCloudScript( r, ( rr ) =>
						{
							if ( rr.FunctionResult == null ) return;
							S_Result.GetCurrentMoneyResult result = JsonUtility.FromJson<S_Result.GetCurrentMoneyResult>( rr.FunctionResult.ToString() );
							client.money = result.GetMoney;
						}, e =>
						{
							Debug.LogError( "GetCurrentMoney: " + e );
						} );
					}
					else
						client.money = client_balance;

				}

			}

			/// <summary>
			/// Calls RpcShowCard directly, so the client hand is revealed on this client only, not
			/// broadcast.
			/// </summary>
			public void UpdateAndShowClientHand()
			{
				PokdengHand h = PhotonView.Find( client_handid ).GetComponent<PokdengHand>();
				h.RpcShowCard( JsonUtility.ToJson( client_hand ) );
			}

			/// <summary>
			/// Only the owner of the client hand flags it as having a result.
			/// </summary>
			public void SetIsResult()
			{
				PokdengHand h = PhotonView.Find( client_handid ).GetComponent<PokdengHand>();
				if ( h.photonView.isMine )
					h.isResult = true;
			}

		}

		[Serializable]
		public class GetCurrentMoneyInput
		{
			public string playfab_id;
		}

		[Serializable]
		public class GetCurrentMoneyResult
		{
			public int money;

			/// <summary>
			/// Money arrives in hundredths; 250 becomes 2.5.
			/// </summary>
			public float GetMoney { get { return money / 100f; } }
		}

		[Serializable]
		public class WhoPokInput
		{
			public string SharedGroupId;
		}

		[Serializable]
		public class WhoPokResult
		{
			public string PokList;
			public string LowerList;

			public string[] unpacked;
			public string[] lower_unpacked;

			/// <summary>
			/// Empty or null lists give empty arrays, so callers can use both arrays without null
			/// checks.
			/// </summary>
			public void Unpack()
			{
				if ( string.IsNullOrEmpty( PokList ) ) unpacked = new string[ 0 ];
				else unpacked = RoomHelper.GetUsers( PokList );

				if ( string.IsNullOrEmpty( LowerList ) ) lower_unpacked = new string[ 0 ];
				else lower_unpacked = RoomHelper.GetUsers( LowerList );

			}

		}

		[Serializable]
		public class ProcessedWhoPok
		{
			public int[] viewIDs;

			/// <summary>
			/// viewIDs lines up with the input order; an entry whose key matches no hand leaves 0
			/// in its slot. Returns true whenever the input is non-empty, even if nothing matched.
			/// </summary>
			public bool Process( string[] unpacked )
			{
				viewIDs = new int[ unpacked.Length ];

				int i = 0;
				foreach ( var s in unpacked )
				{
					var parts = s.Split( new char[] { '_' } );
					for ( int j = 0 ; j < PokdengMain.Hands.Count ; j++ )
					{
						// Each entry must be "<playfabID>_<hand>"; a malformed entry throws from
						// parts[1] or int.Parse.
						if ( PokdengMain.Hands[ j ].playfabID == parts[ 0 ] && PokdengMain.Hands[ j ].hand == int.Parse( parts[ 1 ] ) )
						{
							viewIDs[ i ] = PokdengMain.Hands[ j ].photonView.viewID;
							break;
						}
					}
					i++;
				}

				return viewIDs.Length > 0;
			}
		}

		[Serializable]
		public class PlayTimeStuck
		{
			public string[] player_ids;
			public float play_time;
		}

		[Serializable]
		public class DealerResult
		{
			public PokdengHand.CurrentHand hand;
			public int balance;

			/// <summary>
			/// Converts the stored hundredths, so 500 gives 5.
			/// </summary>
			public float GetBalance { get { return balance / 100f; } }
		}
	}
}
