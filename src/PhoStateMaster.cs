/*
 * Runs the master client's side of a card round as a state machine. StateMasterEnter does the
 * one-time work for a state when it is entered: it sends RPCs, starts backend calls through
 * stSync.we, or jumps straight to another state. StateMasterUpdate is polled and moves on once a
 * timer ends or pySync.SendManagerCal reports completion, after which SendManagerClear resets that
 * gate. Both switches read stSync.enBuffState and write stSync.enState. The round goes from
 * waiting for a dealer and enough players, through opening a group, betting and the first deal,
 * then check stages around the players' and dealer's third cards, to settlement and a wait for the
 * next turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;

public class PhoStateMaster : MonoBehaviour {

	public PhoStateSync stSync;
	[HideInInspector]
	public PhoPlayerSync pySync;
	/// <summary>
	/// Set on every state entry from pdPositionList index 9, the seat whose position value is 10,
	/// because list indexes are position minus one.
	/// </summary>
	private PDPlayer pdDealer;
	/// <summary>
	/// Makes CheckStartPlayer start UpdateDealerHand only once per check stage; CalWin sets it back
	/// to false.
	/// </summary>
	private bool isCalUpdateHand = false;
	private PDPlayer pd;

	Dictionary<string, byte[]> playerPokDick;
	private int iShowCardMax = 0;
	private int iSentCalWin = 0;
	public Dictionary<string, byte[]> playerFilterDict = new Dictionary<string, byte[]>();
	public Dictionary<string, byte[]> playerCardDict;
	/// <summary>
	/// ToDealCard draws cards from this list and removes each card it draws.
	/// </summary>
	private List<int> DeckNumList;

	/// <summary>
	/// Creates the collections here and on pySync, so the Clear and Add calls made on later state
	/// entries have lists to work on.
	/// </summary>
	private void Awake() {
		playerPokDick = new Dictionary<string, byte[]> ();
		playerCardDict = new Dictionary<string, byte[]> ();
		playerFilterDict = new Dictionary<string, byte[]> ();
		pySync.playerPFIDList = new List<string> ();
		pySync.playerNameDict = new Dictionary<string,bool> ();
		pySync.playerNameList = new List<string> ();
	}
	public void StateMasterEnter() {

		pdDealer = pySync.pdPositionList [9].psPlayer;

		switch (stSync.enBuffState) {
		case EnumState.OpenGroup:
			// Waiting or finished players join the round as Play, and a bet of zero is replaced by
			// BetFirst.
			foreach (KeyValuePair<string, PlayerValue> pair in stSync.pySync.allPlayerDict) {
				if (pair.Value.enPlayType == EnumPlayType.Wait
				    || pair.Value.enPlayType == EnumPlayType.EndPlay) {
					pair.Value.enPlayType = EnumPlayType.Play;
					if (pair.Value.Invent.iBet == 0) {
						pair.Value.Invent.iBet = stSync.puiCoinBet.BetFirst ();
					}

				}
			}
			stSync.iCountPok = 0;
			pySync.playerPFIDList.Clear ();
			pySync.playerNameDict.Clear ();
			pySync.playerNameList.Clear ();
			// Builds the deal order passed to DealCard: the dealer (position 10) is inserted first
			// and the others are appended in enumeration order. For example, A(3), D(10), B(5)
			// gives [D, A, B].
			foreach (KeyValuePair<string, PlayerValue> pair in pySync.TablePlayerDict) {
				if (pair.Value.enPlayType == EnumPlayType.Play) {
					if (pair.Value.position == 10) {
						Debug.Log("Dealer : " + pair.Value.PlayfabID);
						pySync.playerPFIDList.Insert (0,pair.Value.PlayfabID);
						pySync.sDealerPFID = pair.Value.PlayfabID;
						pySync.sDealerName = pair.Key;
					} else {
						pySync.playerPFIDList.Add (pair.Value.PlayfabID);
					}
					// The keys come from one dictionary and the lists were cleared above, so each
					// Add gets a name that is not yet present.
					pySync.playerNameDict.Add (pair.Key, false);
					pySync.playerNameList.Add (pair.Key);
				}
			}
			Debug.Log ("DealCard : " + pySync.playerPFIDList.Count);
			foreach(string s in pySync.playerPFIDList){
				Debug.Log ("s : " + s);
			}
			stSync.pySync.UpdateLocalShowPlayerSeat();
			// The callback clears the send gate before broadcasting the group ID, so the OpenGroup
			// case in StateMasterUpdate counts only the replies to that RPC.
			stSync.we.OpenGroup (()=>{ 
				pySync.SendManagerClear ();
				stSync.photonView.RPC ("RPCPFGroupID", PhotonTargets.All,stSync.sGroupID);
			});

			break;
		case EnumState.SetMoneyStart:
			stSync.photonView.RPC ("RPCPFAllUpdateMoney", PhotonTargets.All);
			break;
		case EnumState.WaitBet:
			
			break;
		case EnumState.SendBet:
			pySync.SendManagerClear ();
			break;
		case EnumState.AnimBet:
			// AnimBet lasts the animation time plus its delay; StateMasterUpdate polls
			// TimeWaitUpdate until it ends.
			stSync.TimeWaitSet (stSync.fTimeAnim + stSync.fTimeAnimDelay);
			break;
		case EnumState.DealCardFirst:
			stSync.we.DealCard (pySync.playerPFIDList.ToArray ());
			break;
		case EnumState.OpenPokCard:
			stSync.enState = EnumState.CheckCardFirst;
			break;
		case EnumState.CheckCardFirst:
			Debug.Log ("CheckCardFirst");
			// If the dealer has pok, the pok count is reset, filter 3 is sent and the round heads
			// to ToEndGame. Otherwise filter 1 is sent only when some player has pok.
			if (stSync.IsDealerPok) {
				Debug.Log ("Dealer is Pok");
				stSync.iCountPok = 0;
				stSync.photonView.RPC("RPCPFSendOpenFilter",PhotonTargets.All,(byte)3);
				stSync.enNextState = EnumState.ToEndGame;
			} else {
				Debug.Log ("Dealer is Not Pok");
				if (stSync.iCountPok > 0) {
					Debug.Log ("Have Pok");
					stSync.photonView.RPC("RPCPFSendOpenFilter",PhotonTargets.All,(byte)1);
					stSync.enNextState = EnumState.CheckEndPlayerFirst;
				} else {
					Debug.Log ("No Pok");
					// No RPC is sent here, so there is nothing to wait for and the state jumps
					// straight ahead.
					stSync.enState = EnumState.CheckEndPlayerFirst;

				}
			}

			break;
		case EnumState.CheckStartPlayerFirst:
			Debug.Log ("CheckStartPlayerFirst : B");
			CalWin ();
			Debug.Log ("CheckStartPlayerFirst : A");
			break;
		case EnumState.CheckEndPlayerFirst:
			// True continues to the third-card stage; false ends the round into WaitForNewTurn.
			if (stSync.CheckPlayerEnd ()) {
				stSync.enState = EnumState.WaitDealCard3rd;
			} else {
				stSync.enState = EnumState.WaitForNewTurn;
			}
			break;
		case EnumState.WaitDealCard3rd:
			pySync.SendManagerClear ();
			// Resets the count that DealCard3rd reads to choose between animating third cards and
			// skipping them.
			stSync.iCountThird = 0;
			break;
		case EnumState.CheckDealerCheck3rd:
			pySync.SendManagerClear ();
			// Cleared before the RPC so that DealerCheck3rd reads only a value set in reply to it.
			stSync.isCheck3rd = false;
			stSync.photonView.RPC ("RPCPFDealerMore3", PhotonTargets.All);
			break;
		case EnumState.DealerCheck3rd:
			Debug.Log ("DealerCheck3rd");
			if (stSync.isCheck3rd) {
				stSync.enState = EnumState.CheckCardSecond;
			} else {
				stSync.enState = EnumState.WaitDealerDealCard3rd;
			}
			break;
		case EnumState.CheckCardSecond:
			Debug.Log ("Second");
			pySync.SendManagerClear ();
			stSync.photonView.RPC("RPCPFSendOpenFilter",PhotonTargets.All,(byte)2);
			stSync.enNextState = EnumState.CheckEndPlayerSecond;
			break;
		case EnumState.CheckStartPlayerSecond:
			CalWin ();
			break;
		case EnumState.CheckEndPlayerSecond:
			if (stSync.CheckPlayerEnd ()) {
				stSync.enState = EnumState.DealerDealCard3rd;
			} else {
				stSync.enState = EnumState.ToEndGame;
			}
			break;
		case EnumState.WaitDealerDealCard3rd:
			pySync.SendManagerClear ();
			stSync.iCountThird = 0;
			break;
		case EnumState.CheckCardThird:
			Debug.Log ("Third");
			pySync.SendManagerClear ();
			stSync.photonView.RPC("RPCPFSendOpenFilter",PhotonTargets.All,(byte)3);
			stSync.enNextState = EnumState.CheckEndPlayerThird;
			break;
		case EnumState.CheckStartPlayerThird:
			
			CalWin ();
			break;
		case EnumState.CheckEndPlayerThird:
			// Either result of CheckPlayerEnd leads to ToEndGame.
			if (stSync.CheckPlayerEnd ()) {
				stSync.enState = EnumState.ToEndGame;
			} else {
				stSync.enState = EnumState.ToEndGame;
			}
			break;
		case EnumState.ToEndGame:
			// Disconnected players are skipped. Players who finished go back to Wait, and a bet of
			// zero is set to BetFirst for the next round.
			foreach (KeyValuePair<string, PlayerValue> pair in stSync.pySync.TablePlayerDict) {
				if (pair.Value.enConType == EnumConType.Disconnect) {
					continue;
				}
				if (pair.Value.enPlayType == EnumPlayType.EndPlay) {
					pair.Value.enPlayType = EnumPlayType.Wait;
					if(pair.Value.Invent.iBet == 0){
						pair.Value.Invent.iBet = stSync.puiCoinBet.BetFirst ();
					}
				}
			}
			stSync.we.CloseGroup ();
			stSync.photonView.RPC ("RPCClearAll", PhotonTargets.All);
			break;
		case EnumState.SetMoneyEnd:
			stSync.photonView.RPC ("RPCPFAllUpdateMoney", PhotonTargets.All);
			break;
		case EnumState.WaitForNewTurn:
			stSync.TimeWaitSet (stSync.fWaitForNextTurn);
			break;
		case EnumState.DealerInComeOutCome:
			playerFilterDict.Clear ();
			break;
		}
	}
	public void StateMasterUpdate() {

		// Players are removed only in the states between None and WaitForPlay, as InStateRange
		// judges it, so seats stay unchanged during a round.
		if (ToolPhoState.InStateRange (stSync.enState, EnumState.None, EnumState.WaitForPlay)) {
			UpdateRemovePlayer ();
		}
		switch (stSync.enBuffState) {
		case EnumState.None:
			if (stSync.pySync.IsHaveDealer ()) {
				stSync.enState = EnumState.WaitForPlay;
			}
			break;

		case EnumState.WaitForPlay:
			// The table player count is compared against the float minimum player setting.
			if (stSync.pySync.CountTablePlayer () >= stSync.fMinPlayer) {
				stSync.enState = EnumState.OpenGroup;
			}
			break;
		case EnumState.OpenGroup:
			// Most cases follow the same gate: wait for SendManagerCal, clear it, then advance.
			if (pySync.SendManagerCal ()) {
				Debug.Log ("Group ID : " + stSync.sGroupID);
				pySync.SendManagerClear ();
				stSync.enState = EnumState.SetMoneyStart;
			}
			break;
		case EnumState.SetMoneyStart:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				stSync.enState = EnumState.WaitBet;
			}
			break;
		case EnumState.WaitBet:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.SendBet;
			}
			break;
		case EnumState.SendBet:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				stSync.enState = EnumState.AnimBet;
			}
			break;
		case EnumState.AnimBet:
			if (stSync.TimeWaitUpdate ()) {
				stSync.enState = EnumState.DealCardFirst;
			}
			break;
		case EnumState.DealCardFirst:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				stSync.enState = EnumState.AnimCardFirst;
			}
			break;
		case EnumState.AnimCardFirst:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.WaitOpenCardFirst;
			}
			break;
		case EnumState.WaitOpenCardFirst:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.OpenPokCard;
			}
			break;
		case EnumState.CheckCardFirst:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				stSync.enState = EnumState.CheckStartPlayerFirst;
			}
			break;
		case EnumState.CheckStartPlayerFirst:
			CheckStartPlayer ();
			break;
		case EnumState.WaitDealCard3rd:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.DealCard3rd;
			}
			break;
		case EnumState.DealCard3rd:
			// Goes to AnimCard3rd if anyone took a third card, otherwise straight to
			// DealerDealCard3rd.
			DealCard3rd (EnumState.AnimCard3rd, EnumState.DealerDealCard3rd);
			break;
		case EnumState.AnimCard3rd:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.WaitOpenCard3rd;
			}
			break;
		case EnumState.WaitOpenCard3rd:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.CheckDealerCheck3rd;
			}
			break;
		case EnumState.CheckDealerCheck3rd:
			if (pySync.SendManagerCal ()) {
				// The dealer check is waited for only if someone took a third card and
				// isDealerMore3 is set. In either case the count is reset for the dealer's own
				// draw.
				if (stSync.iCountThird != 0 && stSync.isDealerMore3) {
					Debug.Log("- - WaitDealerCheck3rd");
					stSync.enState =  EnumState.WaitDealerCheck3rd;
				}else{
					Debug.Log("- - WaitDealerDealCard3rd");
					stSync.enState = EnumState.WaitDealerDealCard3rd;
				}
				stSync.iCountThird = 0;
			}
			break;
		case EnumState.WaitDealerCheck3rd:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.DealerCheck3rd;
			}
			break;
		case EnumState.CheckCardSecond:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				stSync.enState = EnumState.CheckStartPlayerSecond;
			}
			break;
		case EnumState.CheckStartPlayerSecond:
			CheckStartPlayer ();
			break;
		case EnumState.WaitDealerDealCard3rd:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.DealerDealCard3rd;
			}
			break;
		case EnumState.DealerDealCard3rd:
			// After the dealer's draw, play goes to the dealer animation, or straight to
			// CheckCardThird when no card was drawn.
			DealCard3rd (EnumState.AnimDealerCard3rd, EnumState.CheckCardThird);
			break;
		case EnumState.AnimDealerCard3rd:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.WaitDealerOpenCard3rd;
			}
			break;
		case EnumState.WaitDealerOpenCard3rd:
			if (stSync.isTimeEnd) {
				stSync.enState = EnumState.CheckCardThird;
			}
			break;
		case EnumState.CheckCardThird:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				stSync.enState = EnumState.CheckStartPlayerThird;
			}
			break;
		case EnumState.CheckStartPlayerThird:
			CheckStartPlayer ();
			break;
		case EnumState.WaitForNewTurn:
			
			if (stSync.TimeWaitUpdate ()) {
				stSync.enState = EnumState.WaitForPlay;
			}
			break;
		case EnumState.SetMoneyEnd:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				stSync.enState = EnumState.WaitForNewTurn;
			}
			break;
		case EnumState.DealerInComeOutCome:
			if (pySync.SendManagerCal ()) {
				pySync.SendManagerClear ();
				// No state change happens here; this only reports the local player's name to the
				// master client.
				stSync.photonView.RPC("RPCPFEndIOCome" ,PhotonTargets.MasterClient, pySync.sLocalPlayerName);
	
			}
			break;
		}
	}
	// ===================== Function ===================== //

	public void UpdateRemovePlayer() {
		// Players marked ToExit or disconnected are removed through RemovePlayerDict.
		foreach(KeyValuePair<string, PlayerValue> pair in pySync.allPlayerDict) {
			if (pair.Value.enSeatType == EnumSeatType.ToExit 
			    || pair.Value.enConType == EnumConType.Disconnect) {
				pySync.RemovePlayerDict (pair.Key);
			}
		}
	}

	/// <summary>
	/// Picks a random index, returns that card and removes it, so a deck gives each card at most
	/// once. On an empty list, Random.Range(0, 0) returns 0 and indexing throws.
	/// </summary>
	public int ToDealCard() {

		int i = Random.Range (0, DeckNumList.Count);
		int iCard = DeckNumList [i];
		DeckNumList.RemoveAt (i);
		return iCard;
	}

	/// <summary>
	/// Gives two drawn cards to each table player whose type is neither Wait nor None. It records
	/// type 2 with the cards and 255 in the third slot, then broadcasts the same values by RPC.
	/// </summary>
	public void FirstDealCard() {
		Debug.Log ("FirstDealCard");
		playerCardDict.Clear ();
		byte type = 2; // FirstDeal
		foreach(KeyValuePair<string, PlayerValue> pair in pySync.TablePlayerDict){
			if(pair.Value.enPlayType != EnumPlayType.Wait && pair.Value.enPlayType != EnumPlayType.None) {
				byte cardID1 = (byte)ToDealCard();
				byte cardID2 = (byte)ToDealCard();
				byte cardID3 = 255;
				// Add throws on a duplicate key; the Clear above makes each player's first entry
				// unique.
				playerCardDict.Add(pair.Key, new byte[]{type,cardID1,cardID2,cardID3});
				stSync.photonView.RPC ("RPCGetPlayerCard",PhotonTargets.All,pair.Key,type,cardID1,cardID2,cardID3);

			}
		}
			
	}

	/// <summary>
	/// Resets the once-only flag for CheckStartPlayer, then starts settlement as a coroutine so the
	/// backend calls can span frames.
	/// </summary>
	public void CalWin() {
		
		Debug.Log ("Calwin");
		isCalUpdateHand = false;
		StartCoroutine (SendResulting ());

	}

	/// <summary>
	/// Settles each showing player, other than the one at position 10, one at a time. The next
	/// Resulting call is not sent until the previous callback sets isEnd. This keeps backend
	/// settlements for the same dealer strictly ordered. Resulting calls back when its call fails
	/// too, so the coroutine goes on to RPCPFSetWin.
	/// </summary>
	public IEnumerator SendResulting(){
		Debug.Log ("SendResulting");

		stSync.playerWinDict.Clear ();

		foreach(KeyValuePair<string, PlayerValue> pair in pySync.LocalShowPlayerDict){
			Debug.Log ("v "+pair.Key+" : " + pair.Value.enPlayType + " , " + pair.Value.position);
			if (pair.Value.enPlayType == EnumPlayType.ShowCard &&pair.Value.position != 10) {
					// The seat object comes from index position minus one; for example, position 3
					// reads index 2.
					PDPlayer pp = pySync.pdPositionList[pair.Value.position - 1].psPlayer; 
					Debug.Log ("v.Value.PlayfabID : "+pair.Value.PlayfabID);
					bool isSend = false;
					bool isEnd = false;
					// Yields one frame at a time until the Resulting callback sets isEnd.
					while (!isEnd) {
						if (!isSend) {
							Debug.Log ("Send ");
							isSend = true;
								stSync.we.Resulting (pySync.sDealerPFID, pair.Value.PlayfabID, pair.Key, pp, () => {
									Debug.Log("End : " +pp.sName+" : "+ pp.enWin);
									isEnd = true;
								});

						}
						yield return null;
					}
					Debug.Log ("EndWhile");
			}
		}
		Debug.Log ("ToSetWin");
		// Broadcasts playerWinDict, which was cleared when this coroutine began.
		stSync.photonView.RPC ("RPCPFSetWin",PhotonTargets.All, stSync.playerWinDict);
		yield return null;
	}

	/// <summary>
	/// Once the send gate passes, a nonzero third-card count chooses enHave3rd and zero chooses
	/// enNotHave3rd. The gate is then cleared for the next state.
	/// </summary>
	public void DealCard3rd(EnumState enHave3rd, EnumState enNotHave3rd) {
		if (pySync.SendManagerCal ()) {
			if (stSync.iCountThird != 0) {
				Debug.Log ("Have 3rdCard" + enHave3rd.ToString());
				stSync.enState = enHave3rd;
			} else {

				Debug.Log ("NotHave 3rdCard" + enNotHave3rd.ToString());
				stSync.enState = enNotHave3rd;
			}
			Debug.Log (stSync.iCountThird);
			pySync.SendManagerClear ();

		}
	}
	/// <summary>
	/// Polled every frame in the CheckStartPlayer states. The flag stops further UpdateDealerHand
	/// calls while one is pending, and its callback moves the round to DealerInComeOutCome.
	/// </summary>
	public void CheckStartPlayer(){
		if (!isCalUpdateHand) {
			if (pySync.SendManagerCal ()) {
				isCalUpdateHand = true;
				Debug.Log ("CheckStartPlayer");
				stSync.we.UpdateDealerHand (pySync.sDealerPFID, () => {
					pySync.SendManagerClear ();
					Debug.Log ("OK");

					stSync.enState = EnumState.DealerInComeOutCome;
				});
			}
		}
	}

	/// <summary>
	/// Shuffles a copy of cd.DeckNumList, leaving the source list unchanged. Each step moves a
	/// random remaining card to the new list; for example, [a,b,c] picking index 1 adds b and
	/// leaves [a,c].
	/// </summary>
	public List<int> FnClearDeck(){
		List<int> listBuff = new List<int>(stSync.cd.DeckNumList.ToArray ());
		List<int> listNew = new List<int> ();

		while(listBuff.Count > 0){
			int iRan = Random.Range (0, listBuff.Count);
			listNew.Add (listBuff [iRan]);
			listBuff.RemoveAt (iRan);
		}

		return listNew;
	}
}
