/*
 * Each public method builds a PlayFab request, usually a cloud script call with one of the small
 * parameter classes below, and handles the reply in a callback. CurrentHand and CallCard share the
 * same parsing: card indices go into hands and the seat's card views, and the score fields and
 * type go into the seat's PDPlayer. OpenGroup stores the new group id in group_id and
 * stSync.sGroupID. DealCard and CloseGroup send group_id and CallCard sends stSync.sGroupID, so
 * OpenGroup has to succeed before those calls. Results reach other clients through Photon RPCs on
 * stSync's view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Sends one cloud script request per action and applies the reply to the local player's seat
/// through stSync. Each success callback does its work only when the call succeeds; a call that
/// takes atDone logs its error and still calls atDone (OpenGroup instead sends the table back to
/// wait for a new turn), and the other error callbacks are empty.
/// </summary>
public class WriteEvent : MonoBehaviour
{
	/// <summary>
	/// Source of the player dictionary, seat list, deck, bet UI and Photon view that every callback
	/// uses.
	/// </summary>
	public PhoStateSync stSync;
	/// <summary>
	/// Set by OpenGroup and sent by DealCard and CloseGroup.
	/// </summary>
	public string group_id;
	/// <summary>
	/// Card indices; the hand parsers write slots 0 to 2, so the array needs at least three
	/// entries.
	/// </summary>
	public int[] hands;

	void Start()
	{

	}

	// sets the bet amount for the current player
	[ContextMenu("Set Bet")]
	public void SetBet()
	{
		// The bet is read from stSync.puiCoinBet when the request is built, and the reply is
		// ignored.
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "SetBet",
			FunctionParameter = new BetStruct()
			{
				Bet = stSync.puiCoinBet.Bet()
			},
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
		},
		error =>
		{
		});
	}

	// fetches the current score of the local player
	[ContextMenu("Current Score")]
	public void CurrentScore(int index)
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "CurrentScore",
		};

		ScoreStruct Normaldata = new ScoreStruct();
		Normaldata.index = index;

		request.FunctionParameter = Normaldata;
		request.GeneratePlayStreamEvent = true;

		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			PlayFab.Json.JsonObject data = (PlayFab.Json.JsonObject)result.FunctionResult;
			object score;
			// TryGetValue leaves the out value null when the key is absent.
			data.TryGetValue("value", out score);
			object Scorepoint;
			data.TryGetValue("score", out Scorepoint);
			object type;
			data.TryGetValue("type", out type);
			object deng;
			data.TryGetValue("deng", out deng);

			Debug.Log("value "+score+" ,score "+Scorepoint+",type "+type+" ,deng "+deng);

			// Each listed string picks an enumCardType; any string not listed leaves None.
			string sType = (string)type;
			enumCardType enTypeVal = enumCardType.None;
			if (sType == "pok")
			{
				enTypeVal = enumCardType.Pok;
			}
			else if (sType == "tong")
			{
				enTypeVal = enumCardType.Pok;
			}
			else if (sType == "straight")
			{
				enTypeVal = enumCardType.Straight;
			}
			else if (sType == "sean")
			{
				enTypeVal = enumCardType.Sean;
			}
			else if (sType == "reang")
			{
				enTypeVal = enumCardType.Reang;
			}
			else if (sType == "none")
			{
				enTypeVal = enumCardType.None;
			}
			else if (sType == "bod")
			{
				enTypeVal = enumCardType.Bod;
			}
			// Seat positions are 1-based, so position 1 maps to pdPositionList[0].
			PDPlayer psPlayer = stSync.pySync.pdPositionList[stSync.pySync.LocalShowPlayerDict[stSync.pySync.sLocalPlayerName].position - 1].psPlayer;
			// JSON numbers arrive as objects, so each is turned into text and parsed back to int.
			psPlayer.iNumSum = int.Parse(Scorepoint.ToString());
			psPlayer.iNumCal = int.Parse(score.ToString());
			psPlayer.iMulti = int.Parse(deng.ToString());
			psPlayer.enType = enTypeVal;
		} ,
		error=>
		{
		});
	}

	// fetches the hand of the local player
	[ContextMenu("Current Hand")]
	public void CurrentHand(int index)
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "CurrentHand",
		};

		ScoreStruct Normaldata = new ScoreStruct();
		Normaldata.index = index;

		request.FunctionParameter = Normaldata;
		request.GeneratePlayStreamEvent = true;

		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			PlayFab.Json.JsonObject data = (PlayFab.Json.JsonObject)result.FunctionResult;
            object getHand1;
            object getHand2;
            object getHand3;

            data.TryGetValue("Hand1", out getHand1);
            data.TryGetValue("Hand2", out getHand2);
            data.TryGetValue("Hand3", out getHand3);

            object score;
			data.TryGetValue("value", out score);
			object Scorepoint;
			data.TryGetValue("score", out Scorepoint);
			object type;
			data.TryGetValue("type", out type);
			object deng;
			data.TryGetValue("deng", out deng);

			Debug.Log("value "+score+" ,score "+Scorepoint+",type "+type+" ,deng "+deng);

            Debug.Log("Hand1 " + getHand1 + " ,Hand2 " + getHand2 + ",Hand3 " + getHand3);
			

			string sType = (string)type;
			enumCardType enTypeVal = enumCardType.None;
			if (sType == "pok")
			{
				enTypeVal = enumCardType.Pok;
			}
			else if (sType == "tong")
			{
				enTypeVal = enumCardType.Pok;
			}
			else if (sType == "straight")
			{
				enTypeVal = enumCardType.Straight;
			}
			else if (sType == "sean")
			{
				enTypeVal = enumCardType.Sean;
			}
			else if (sType == "reang")
			{
				enTypeVal = enumCardType.Reang;
			}
			else if (sType == "none")
			{
				enTypeVal = enumCardType.None;
			}
			else if (sType == "bod")
			{
				enTypeVal = enumCardType.Bod;
			}
			PlayerValue pcPValue = stSync.pySync.LocalShowPlayerDict[stSync.pySync.sLocalPlayerName];
			PDPosition pdPos = stSync.pySync.pdPositionList[pcPValue.position - 1];
			PDPlayer pdPlayer = pdPos.psPlayer;

			// byte.Parse keeps card indices within 0..255, and each one indexes stSync.cd.DeckList
			// to pick the card shown.
			hands[0] = byte.Parse(getHand1.ToString());
            hands[1] = byte.Parse(getHand2.ToString());
            pdPos.pc.pdCard1.SetCard(hands[0], stSync.cd.DeckList[hands[0]]);
            pdPos.pc.pdCard2.SetCard(hands[1], stSync.cd.DeckList[hands[1]]);

            // A negative Hand3 marks a two-card hand: -1 sets iCardCount to 2 and leaves hands[2]
            // and the third card view as they were.
            if (int.Parse(getHand3.ToString()) < 0)
            {
                pdPlayer.iCardCount = 2;
            }
            else
            {
                pdPlayer.iCardCount = 3;
                hands[2] = byte.Parse(getHand3.ToString());
                pdPos.pc.pdCard3.SetCard(hands[2], stSync.cd.DeckList[hands[2]]);
            }
            pdPlayer.iNumSum = int.Parse(Scorepoint.ToString());
			pdPlayer.iNumCal = int.Parse(score.ToString());
			pdPlayer.iMulti = int.Parse(deng.ToString());
			pdPlayer.enType = enTypeVal;

			// True only for types mapped to Pok above.
			bool pok;
			if (enTypeVal == enumCardType.Pok)
			{
				pok = true;
			}
			else
			{
				pok = false;
			}

			// Only position 10 also logs the flag.
			if (pcPValue.position == 10)
			{
				Debug.Log("Dealer is Pok : "+ pok);
			}

			// Sends the local player's name and the flag to the master client alone.
			stSync.photonView.RPC("RPCPFSendPok", PhotonTargets.MasterClient, stSync.pySync.sLocalPlayerName, pok);



		} ,
		error=>
		{
		});
	}

	// Deals the cards to the players
	[ContextMenu("Deal Card")]
	public void DealCard(string[] sPlayerIDArray)
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "DealCard",
		};


		// The script receives the group id from OpenGroup and the player IDs to deal to.
		DealCardStruct Normaldata = new DealCardStruct();
		Normaldata.SharedGroupId = this.group_id;
		
		Normaldata.PlayerList= sPlayerIDArray;


		request.FunctionParameter = Normaldata;
		request.GeneratePlayStreamEvent = true;
		

		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			// On success every client runs RPCPFCurrentHand2; on error nothing is sent.
			stSync.photonView.RPC("RPCPFCurrentHand2", PhotonTargets.All);
		} ,
		error=>
		{
		});
	}

	//update dealer hand after deal card
	[ContextMenu("Update Dealer Hand")]
	public void UpdateDealerHand(string sDealerPFID ,Action atDone)
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "UpdateDealerHand",
		};


		PlayerIDStruct Normaldata = new PlayerIDStruct();
		Normaldata.player_id = sDealerPFID;

		request.FunctionParameter = Normaldata;
		request.GeneratePlayStreamEvent = true;
		
		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			// atDone runs on both paths, so the caller's sequence goes on even when the script
			// fails.
			atDone.Invoke();
		} ,
		error=>
		{
			Debug.LogError("UpdateDealerHand: " + error);
			atDone.Invoke();
		});
	}

	// called when a player calls for a third card
	[ContextMenu("Call Card")]
	public void CallCard(int index)
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "CallCard",
		};

		PlayerStruct Normaldata = new PlayerStruct();
		Normaldata.SharedGroupId = stSync.sGroupID;
		// The player id joins the PlayFab ID and index with an underscore: ID "A1" and index 2
		// give "A1_2".
		Normaldata.player_id = PF_User.PlayfabID+"_"+index;

		request.FunctionParameter = Normaldata;
		request.GeneratePlayStreamEvent = true;

		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			PlayFab.Json.JsonObject data = (PlayFab.Json.JsonObject)result.FunctionResult;
			
			object getHand1;
            object getHand2;
            object getHand3;
	
            data.TryGetValue("Hand1", out getHand1);
            data.TryGetValue("Hand2", out getHand2);
            data.TryGetValue("Hand3", out getHand3);

            object score;
			data.TryGetValue("value", out score);
			object Scorepoint;
			data.TryGetValue("score", out Scorepoint);
			object type;
			data.TryGetValue("type", out type);
			object deng;
			data.TryGetValue("deng", out deng);

			Debug.Log("value "+score+" ,score "+Scorepoint+",type "+type+" ,deng "+deng);

            Debug.Log("Hand1 " + getHand1 + " ,Hand2 " + getHand2 + ",Hand3 " + getHand3);
			

			string sType = (string)type;
			enumCardType enTypeVal = enumCardType.None;
			if (sType == "pok")
			{
				enTypeVal = enumCardType.Pok;
			}
			else if (sType == "tong")
			{
				enTypeVal = enumCardType.Pok;
			}
			else if (sType == "straight")
			{
				enTypeVal = enumCardType.Straight;
			}
			else if (sType == "sean")
			{
				enTypeVal = enumCardType.Sean;
			}
			else if (sType == "reang")
			{
				enTypeVal = enumCardType.Reang;
			}
			else if (sType == "none")
			{
				enTypeVal = enumCardType.None;
			}
			else if (sType == "bod")
			{
				enTypeVal = enumCardType.Bod;
			}
			PlayerValue pcPValue = stSync.pySync.LocalShowPlayerDict[stSync.pySync.sLocalPlayerName];
			PDPosition pdPos = stSync.pySync.pdPositionList[pcPValue.position - 1];
			PDPlayer pdPlayer = pdPos.psPlayer;

			hands[0] = byte.Parse(getHand1.ToString());
            hands[1] = byte.Parse(getHand2.ToString());
            pdPos.pc.pdCard1.SetCard(hands[0], stSync.cd.DeckList[hands[0]]);
            pdPos.pc.pdCard2.SetCard(hands[1], stSync.cd.DeckList[hands[1]]);

            if (int.Parse(getHand3.ToString()) < 0)
            {
                pdPlayer.iCardCount = 2;
            }
            else
            {
                pdPlayer.iCardCount = 3;
                hands[2] = byte.Parse(getHand3.ToString());
                pdPos.pc.pdCard3.SetCard(hands[2], stSync.cd.DeckList[hands[2]]);
            }
            pdPlayer.iNumSum = int.Parse(Scorepoint.ToString());
			pdPlayer.iNumCal = int.Parse(score.ToString());
			pdPlayer.iMulti = int.Parse(deng.ToString());
			pdPlayer.enType = enTypeVal;

			// After the three-card reply is applied, the flag is set and passed on to Call3rdCard.
			stSync.isGetThird = true;
            stSync.Call3rdCard(stSync.isGetThird);

		} ,
		error=>
		{
		});
	}

	/// <summary>
	/// These parameter classes are serialized as FunctionParameter, so their field names are the
	/// keys the cloud script reads.
	/// </summary>
	public class CloseGroupStruct
	{
		public string SharedGroupId;
	}

	public class DealCardStruct
	{
		public string SharedGroupId;
		public string[] PlayerList;
	}

	public class ResultStruct
	{
		public string player1_id;
		public string player2_id;
	}

	public class BetStruct
	{
		public int Bet;
	}

	public class WhoPokStruct
	{
		public string SharedGroupId;
	}

	public class ScoreStruct
	{
    	public int index;
	}

	public class PlayerStruct
	{
    	public string SharedGroupId;
    	public string player_id;
	}
	public class PlayerIDStruct
	{
    	public string player_id;
	}

	// called at the end of each round to settle the dealer against a player
	[ContextMenu("Result")]
	public void Resulting(string sDealerPFID, string sPlayerPFID,string sName , PDPlayer pd ,Action atDone)
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "Result",
			FunctionParameter = new ResultStruct()
			{
				player1_id = sDealerPFID,
				player2_id = sPlayerPFID
			},
			GeneratePlayStreamEvent = true
		};
		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			PlayFab.Json.JsonObject data = (PlayFab.Json.JsonObject)result.FunctionResult;
			object finalresult;
			// Without a "result" key (a script error has no reply at all) nothing is recorded, and
			// atDone is still called.
			if (data != null && data.TryGetValue("result", out finalresult))
			{
				enumWinType winTypeVal = enumWinType.None;
				// Maps the script's outcome; "tie" becomes Draw and any other string leaves None,
				// which is still recorded.
				switch (finalresult.ToString())
				{
					case "win":
						winTypeVal = enumWinType.Win;
						break;
					case "tie":
						winTypeVal = enumWinType.Draw;;
						break;
					case "lose":
						winTypeVal = enumWinType.Lose;
						break;
				}
				pd.enWin = winTypeVal;
				// Dictionary.Add throws on a name already present, so each name can be recorded
				// only once while the dictionary holds it.
				stSync.playerWinDict.Add(sName, (byte)winTypeVal);
			}
			atDone.Invoke();
		} ,
		error=>
		{
			Debug.LogError("Result: " + error);
			atDone.Invoke();
		});
	}

	// opens a new group
	[ContextMenu("Open Group")]
	public void OpenGroup(Action atDone)
	{
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "OpenRoom",
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
			PlayFab.Json.JsonObject data = (PlayFab.Json.JsonObject)result.FunctionResult;
			object Returndata;
			// The returned id goes to both group_id and stSync.sGroupID, the two places later
			// calls read it from.
			data.TryGetValue("id", out Returndata);
			group_id = (string)Returndata;
			stSync.sGroupID = group_id;
			// Only a successful open lets the caller go on.
			atDone.Invoke();
		} ,
		error=>
		{
			// No group to deal in: the table waits for a new turn instead of playing on.
			Debug.LogError("OpenRoom: " + error);
			stSync.enState = EnumState.WaitForNewTurn;
		});
	}

	// closes the current group/room
	[ContextMenu("Close Group")]
	public void CloseGroup()
	{
		// Sends the stored group_id; the reply is ignored and group_id is not cleared.
		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "CloseRoom",
			FunctionParameter = new CloseGroupStruct()
			{
				SharedGroupId = group_id
			},
			GeneratePlayStreamEvent = true
		};
		PlayFabClientAPI.ExecuteCloudScript(request, result =>
		{
		} ,
		error=>
		{
		});
	}

	[ContextMenu("View Hand")]
	public void ViewHand()
	{
		// Reads the read-only user data kept under the three hand keys.
		GetUserDataRequest request = new GetUserDataRequest () {
			PlayFabId = PF_User.PlayfabID,
			Keys = new List<string> () {
                 "Hand1_1",
				 "Hand2_1",
				 "Hand3_1"
			}
		};
		PlayFabClientAPI.GetUserReadOnlyData (request, result => {
			for (int i = 0; i < hands.Length; i++) {
				// Key names come from the slot: i = 0 reads "Hand1_1", and each value is parsed as
				// int.
				hands[i] = int.Parse(result.Data ["Hand" + (i+1) + "_1"].Value);
				Debug.Log ("hands["+i+"] : "+hands[i]);
			}

			// Mathf.Abs turns a negative third value into a positive byte, -1 becoming 1, and the
			// card count passed is 2.
			stSync.RPCPFGetPlayerCard(stSync.pySync.sLocalPlayerName,2,(byte)hands[0],(byte)hands[1],(byte)Mathf.Abs(hands[2]));
		}, error => {
		}, null);
	}

	public void GetMoney(Action atDone)
	{
		// The seat is looked up before the request, so the balance goes to the seat the player
		// held when GetMoney was called.
		PlayerValue pcPValue = stSync.pySync.LocalShowPlayerDict[stSync.pySync.sLocalPlayerName];
		PDPosition pdPos = stSync.pySync.pdPositionList[pcPValue.position - 1];
		PDPlayer pdPlayer = pdPos.psPlayer;

		GetUserInventoryRequest request = new GetUserInventoryRequest ();
		PlayFabClientAPI.GetUserInventory (request, result => {

			// The balance under currency key "11" is loaded into the seat before atDone runs.
			pdPlayer.LoadMoney(result.VirtualCurrency["11"]);
			atDone.Invoke();

		}, error => {
			// The seat keeps the balance it shows.
			Debug.LogError("GetUserInventory: " + error);
			atDone.Invoke();
		}, null);
	}
}
