/*
 * Runs a networked card-game round whose current state lives in enState: the view's owner streams
 * it as a byte, and each client's Update notices a change, runs the entry hooks once and then
 * calls the per-frame hooks on psm (master only) and psa (every client). The PunRPC methods move
 * cards, bets, pok results, money and win results between clients. Most of them end by reporting a
 * player name to the master client, either directly through SendManagerAdd or through SMCheckGet.
 * Counters and flags such as iCountPok, iCountThird, isDealerMore3 and enNextState are public
 * fields filled in by these RPCs. TimeWaitSet must be called before TimeWaitUpdate is polled each
 * frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PhoStateSync : Photon.PunBehaviour {
	public bool isDebugState;
	public PhoPlayerSync pySync;
	public PhoInventSync inSync;
	public WriteEvent we;
	public PhoStateMaster psm;
	public PhoStateAllClient psa;

	public CardDeck cd;

	public StateEvent OnStateChange;
	public EnumState enState;

	public GameObject goLoading;
	public GameObject goMore2Player;

	public PDUICoinBet puiCoinBet;
	public PDUIWait puiWait;

	public GameObject goTestState;
	public Text textState;
	public Button btnNextState;

	[NonSerialized]
	public string[] sPlayerPokArray;
	public Dictionary<string,byte[]> playerPokDick;
	public string sGroupID;
	public bool isGetThird;
	[NonSerialized]
	public int iComeState;
	public bool IsDealerPok;
	public int iCountPok;
	public bool isDealerMore3;
	public Dictionary<string,byte> playerWinDict;

	public int iCountThird;

	private List<string> sClearSeat;

	/// <summary>
	/// Only the byte value of enState goes over the stream. Readers cast it back and fire
	/// OnStateChange at once, while the entry hooks wait until the next Update sees that
	/// enBuffState differs.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			stream.SendNext ((byte)enState);
		} else {
			enState = (EnumState)stream.ReceiveNext ();
			Debug.Log("Read State : "+ enState);
			ReadStateChange();
		}
	}

	/// <summary>
	/// Length in seconds that TimeWaitUpdate counts toward; TimeWaitSet overwrites it.
	/// </summary>
	public float fTimeWaitMax = 1.0f;

	/// <summary>
	/// Only playerWinDict and sClearSeat are created here; the other dictionaries start out null
	/// unless assigned elsewhere.
	/// </summary>
	private void Awake() {
		if (isDebugState) {
			goTestState.SetActive (true);
		} else {
			goTestState.SetActive (false);
		}
		playerWinDict = new Dictionary<string, byte> ();
		sClearSeat = new List<string> ();
	}

	public void ReadStateChange() {
		OnStateChange.Invoke (enState);
	}

	[NonSerialized]
	public float fMinPlayer =3.0f;
	[NonSerialized]
	public float fTimeWaitShow = 1.0f;

	/// <summary>
	/// Coroutine that sets enState to the given state after fTime seconds of scaled game time.
	/// </summary>
	private IEnumerator ieWaitTime(float fTime,EnumState enstate) {
		yield return new WaitForSeconds (fTime);
		enState = enstate;
	}

	/// <summary>
	/// Last state that Update has handled. Because it starts at Buff, the entry hooks run on the
	/// first frame unless enState is also Buff.
	/// </summary>
	public EnumState enBuffState = EnumState.Buff;

	/// <summary>
	/// On a state change the master's entry hook runs before the all-client one, and both run
	/// before this frame's update hooks. The label text follows the state.
	/// </summary>
	private void Update() {
		if (enBuffState != enState) {
			enBuffState = enState;
			if(PhotonNetwork.isMasterClient) {
				psm.StateMasterEnter();
			}
			psa.StateAllEnter();
			textState.text = enState.ToString ();
		}

		if(PhotonNetwork.isMasterClient) {
			psm.StateMasterUpdate ();
		}
		psa.StateAllUpdate ();
	}

	/// <summary>
	/// Seat positions are 1-based, so position 3 maps to pdPositionList[2]. An unknown sPlayerName
	/// throws KeyNotFoundException from the dictionary lookup.
	/// </summary>
	[PunRPC]
	public void RPCSendAllCard(string sPlayerName,byte bCard1,byte bCard2) {
		PDPosition pdPositionLocal = pySync.pdPositionList[pySync.LocalShowPlayerDict[sPlayerName].position-1];
		pdPositionLocal.psPlayer.iCardCount = 2;
		pdPositionLocal.pc.pdCard1.SetCard(bCard1,cd.DeckList[bCard1]);
		pdPositionLocal.pc.pdCard2.SetCard(bCard2,cd.DeckList[bCard2]);
		pdPositionLocal.pc.pdCard1.ShowCard ();
		pdPositionLocal.pc.pdCard2.ShowCard ();
	}

	/// <summary>
	/// Bets for names not in allPlayerDict are dropped. Every client stores the bet, but only the
	/// master records the reply.
	/// </summary>
	[PunRPC]
	public void RPCPlayerSentBet(string sPlayer,int iBet) {
		if (pySync.allPlayerDict.ContainsKey (sPlayer)) {
			pySync.allPlayerDict [sPlayer].Invent.iBet = iBet;
			if(PhotonNetwork.isMasterClient) {
				pySync.SendManagerAdd(sPlayer);
			}
		}
	}

	[PunRPC]
	public void RPCPFGroupID(string sgroupid) {
		sGroupID = sgroupid;
		Debug.Log ("sGroupID : " + sGroupID);
		SMCheckGet ();
	}

	[PunRPC]
	public void RPCPFCurrentHand2() {
		we.CurrentHand (1);
	}

	/// <summary>
	/// Runs on every client. The sender is recorded through SendManagerAdd here rather than through
	/// a reply to the master.
	/// </summary>
	[PunRPC]
	public void RPCPFSendPok(string sName, bool ispok) {
		if (ispok) {
			iCountPok++;
		}
		pySync.SendManagerAdd (sName);
		if (pySync.sDealerName == sName) {
			IsDealerPok = ispok;
		}
	}

	/// <summary>
	/// Moves to whatever enNextState holds and clears iComeState.
	/// </summary>
	[PunRPC]
	public void RPCPFEndIOCome(string sName) {
		if (enNextState == EnumState.ToEndGame) {
			Debug.Log ("ToEndGame");
		}
		iComeState = 0;
		enState = enNextState;
	}

	/// <summary>
	/// The local player's own seat keeps the values it already has, and only other seats take the
	/// sent cards and scores. bCard3 is applied only when the count is 3. iCountPok grows for every
	/// seat typed Pok, the local seat included, and the master is then acknowledged.
	/// </summary>
	[PunRPC]
	public void RPCPPFSendMyCard(string sPlayerName,byte bCardCount,byte bCard1,byte bCard2,byte bCard3,int iNumSum,int iNumCal,int iMulti,byte bType,bool isShowCard) {
		Debug.Log ("RPCPPFSendMyCard");
		if (pySync.LocalShowPlayerDict.ContainsKey (sPlayerName)) {
			PDPosition pdPositionLocal = pySync.pdPositionList [pySync.LocalShowPlayerDict [sPlayerName].position - 1];
			if (sPlayerName != pySync.sLocalPlayerName) {
				pdPositionLocal.psPlayer.iCardCount = bCardCount;
				pdPositionLocal.pc.pdCard1.SetCard (bCard1, cd.DeckList [bCard1]);
				pdPositionLocal.pc.pdCard2.SetCard (bCard2, cd.DeckList [bCard2]);
				if (bCardCount == 3) {
					pdPositionLocal.pc.pdCard3.SetCard (bCard3, cd.DeckList [bCard3]);
				}
				pdPositionLocal.psPlayer.iNumSum = iNumSum;
				pdPositionLocal.psPlayer.iNumCal = iNumCal;
				pdPositionLocal.psPlayer.iMulti = iMulti;
				pdPositionLocal.psPlayer.enType = (enumCardType)bType;
			}
			if (pdPositionLocal.psPlayer.enType == enumCardType.Pok) {
				iCountPok++;
			}
			if (isShowCard) {
				pdPositionLocal.psPlayer.ShowCard (true);
			}
		}

		SMCheckGet ();
	}

	/// <summary>
	/// The master's RPCPFClientGet passes this name to SendManagerAdd.
	/// </summary>
	public void SMCheckGet() {
		photonView.RPC ("RPCPFClientGet", PhotonTargets.MasterClient, pySync.sLocalPlayerName);
	}

	/// <summary>
	/// Sent to all clients, the sender included, so every client updates iCountThird.
	/// </summary>
	public void Call3rdCard(bool isget) {
		photonView.RPC ("RPCPFGetThirdCard",PhotonTargets.All,pySync.sLocalPlayerName,isget);
	}

	/// <summary>
	/// Only the seat at position 10 answers, with whether its iNumSum is above 3 (5 gives true, 3
	/// gives false). Every other seat only acknowledges.
	/// </summary>
	[PunRPC]
	public void RPCPFDealerMore3() {
		PlayerValue pvLocal = pySync.LocalShowPlayerDict[pySync.sLocalPlayerName];
		PDPlayer plLocal = pySync.pdPositionList[pvLocal.position - 1].psPlayer;
		bool ismore3 = false;
		if (pvLocal.position == 10) {
			if(plLocal.iNumSum > 3) {
				ismore3 = true;
			}else {
				ismore3 = false;
			}
			photonView.RPC ("RPCSendDealerMore3", PhotonTargets.MasterClient,pySync.sLocalPlayerName,ismore3);
		} else {
			SMCheckGet ();
		}
	}

	[PunRPC]
	public void RPCSendDealerMore3(string sName,bool ismore3) {
		Debug.Log ("RPCSendDealerMore3 : " + sName + " : " + ismore3);
		isDealerMore3 = ismore3;
		pySync.SendManagerAdd (sName);
	}

	/// <summary>
	/// pdCard3.iNum is sent even for two-card hands. Receivers apply it only when the count byte is
	/// 3.
	/// </summary>
	[PunRPC]
	public void RPCPFOpenAllCard() {
		PlayerValue pvLocal = pySync.LocalShowPlayerDict [pySync.sLocalPlayerName];
		PDPlayer plLocal = pySync.pdPositionList [pvLocal.position - 1].psPlayer;
		photonView.RPC("RPCPPFSendMyCard",PhotonTargets.All,pySync.sLocalPlayerName,(byte)plLocal.iCardCount,(byte)plLocal.pdCard1.iNum,
			(byte)plLocal.pdCard2.iNum,(byte)plLocal.pdCard3.iNum,
			plLocal.iNumSum,plLocal.iNumCal,plLocal.iMulti,(byte)plLocal.enType,
			true);
	}

	/// <summary>
	/// bState 1 reveals only Pok hands, 2 only three-card hands, and 3 only seats whose play type
	/// is Play. Any other value, or a hand that fails the filter, just acknowledges the master.
	/// </summary>
	[PunRPC]
	public void RPCPFSendOpenFilter(byte bState) {
		PlayerValue pvLocal = pySync.LocalShowPlayerDict [pySync.sLocalPlayerName];
		PDPlayer plLocal = pySync.pdPositionList [pvLocal.position - 1].psPlayer;
		bool isShowCard = false;
		switch (bState) {
		case 1:
			isShowCard = plLocal.enType == enumCardType.Pok;
			break;
		case 2:
			isShowCard = plLocal.iCardCount == 3;
			break;
		case 3:
			isShowCard = plLocal.pv.enPlayType == EnumPlayType.Play;
			break;
		}

		if (isShowCard) {
			photonView.RPC("RPCPPFSendMyCard",PhotonTargets.All,pySync.sLocalPlayerName,(byte)plLocal.iCardCount,(byte)plLocal.pdCard1.iNum,
				(byte)plLocal.pdCard2.iNum,(byte)plLocal.pdCard3.iNum,
				plLocal.iNumSum,plLocal.iNumCal,plLocal.iMulti,(byte)plLocal.enType,
				true);
		} else {
			SMCheckGet ();
		}
	}

	/// <summary>
	/// Reveals hands locally from data already held, with no card data sent. The codes here are 0
	/// Pok, 1 three cards and 2 Play, one lower than those of RPCPFSendOpenFilter.
	/// </summary>
	[PunRPC]
	public void RPCPFShowCard(byte bState) {
		foreach(PDPosition pdPos in pySync.pdPositionList) {
			switch (bState) {
			case 0:
				if (pdPos.psPlayer.enType == enumCardType.Pok) {
					pdPos.psPlayer.ShowCard (true);
				}
				SMCheckGet ();
				break;
			case 1:
				if (pdPos.psPlayer.iCardCount == 3) {
					pdPos.psPlayer.ShowCard (true);
				}
				break;
			case 2:
				if (pdPos.psPlayer.pv.enPlayType == EnumPlayType.Play) {
					pdPos.psPlayer.ShowCard (true);
				}
				break;
			}

		}
	}

	/// <summary>
	/// Each value is an enumWinType byte. Names missing from LocalShowPlayerDict are skipped.
	/// </summary>
	[PunRPC]
	public void RPCPFSetWin(Dictionary<string,byte> winDict) {
		foreach (KeyValuePair<string,byte> pair in winDict) {
			if (pySync.LocalShowPlayerDict.ContainsKey (pair.Key)) {
				pySync.pdPositionList [pySync.LocalShowPlayerDict [pair.Key].position - 1].psPlayer.enWin = (enumWinType)pair.Value;
			}
		}
		SMCheckGet ();
	}

	[PunRPC]
	public void RPCPFClientGet(string sName) {
		pySync.SendManagerAdd (sName);
	}

	[PunRPC]
	public void RPCPFAllUpdateMoney() {
		// The broadcast waits for WriteEvent.GetMoney to invoke its callback, so it carries the
		// money value as it is after that call.
		we.GetMoney (()=>{
			PlayerValue pvLocal = pySync.LocalShowPlayerDict[pySync.sLocalPlayerName];
			PDPlayer plLocal = pySync.pdPositionList[pvLocal.position-1].psPlayer;
			photonView.RPC ("RPCPFSentUpdateMoney", PhotonTargets.All,pySync.sLocalPlayerName,plLocal.pv.Invent.iMoney);
		});
	}

	/// <summary>
	/// The sender's own client skips reloading its money. The master counts every sender, even
	/// names it does not show.
	/// </summary>
	[PunRPC]
	public void RPCPFSentUpdateMoney(string sName,int iMoney) {
		if (pySync.LocalShowPlayerDict.ContainsKey (sName)) {
			if(pySync.sLocalPlayerName != sName) {
				PDPlayer plLocal = pySync.pdPositionList[pySync.LocalShowPlayerDict[sName].position-1].psPlayer;
				plLocal.LoadMoney(iMoney);
			}
		}
		if(PhotonNetwork.isMasterClient) {
			pySync.SendManagerAdd(sName);
		}
	}

	/// <summary>
	/// Only the named player receives real card faces. Every other client learns just the card
	/// count, so the hand stays hidden until it is revealed.
	/// </summary>
	[PunRPC]
	public void RPCPFGetPlayerCard(string sPlayerName,byte bCardCount,byte bCard1,byte bCard2,byte bCard3) {
		Debug.Log ("RPCPFGetPlayerCard");
		if (pySync.sLocalPlayerName == sPlayerName) {
			PDPosition pdPositionLocal = pySync.pdPositionList [pySync.LocalShowPlayerDict [sPlayerName].position - 1];
			pdPositionLocal.psPlayer.iCardCount = bCardCount;
			pdPositionLocal.pc.pdCard1.SetCard (bCard1, cd.DeckList [bCard1]);
			pdPositionLocal.pc.pdCard2.SetCard (bCard2, cd.DeckList [bCard2]);
			if (bCardCount == 3) {
				pdPositionLocal.pc.pdCard3.SetCard (bCard3, cd.DeckList [bCard3]);
			}
		} else {
			if (pySync.LocalShowPlayerDict.ContainsKey (sPlayerName)) {
				PDPosition pdPositionLocal = pySync.pdPositionList [pySync.LocalShowPlayerDict [sPlayerName].position - 1];
				pdPositionLocal.psPlayer.iCardCount = bCardCount;
			}
		}
	}

	[PunRPC]
	public void RPCPFDealerSendCheck3rd(bool ischeck3rd) {
		isCheck3rd = ischeck3rd;
	}

	/// <summary>
	/// Other clients mark the sender's seat as holding three cards. iCountThird grows on every
	/// client for each yes, and only the master records the reply.
	/// </summary>
	[PunRPC]
	public void RPCPFGetThirdCard(string sPlayer,bool isgetthird) {
		if (pySync.sLocalPlayerName != sPlayer) {
			if (pySync.LocalShowPlayerDict.ContainsKey (sPlayer)) {
				PDPosition pdPositionLocal = pySync.pdPositionList [pySync.LocalShowPlayerDict [sPlayer].position - 1];
				if(isgetthird) {
					pdPositionLocal.psPlayer.iCardCount = 3;
				}
			}
		}
		if (isgetthird) {
			iCountThird++;
		}
		if (PhotonNetwork.isMasterClient) {
			Debug.Log("Add 3rd : "+sPlayer + " : " + isgetthird + " , iCountThird : "+iCountThird);
			pySync.SendManagerAdd (sPlayer);
		}
	}

	/// <summary>
	/// Sets the seat type sent by the player and refreshes that seat.
	/// </summary>
	[PunRPC]
	public void RPCPFToSetState(string sPlayer,byte bSeatType) {
		Debug.Log ("RPCPFToSetState Set");
		PDPlayer pdPlayer = pySync.pdPositionList [pySync.LocalShowPlayerDict [sPlayer].position - 1].psPlayer;
		pdPlayer.pv.enSeatType = (EnumSeatType)bSeatType;
		pdPlayer.SetState ();
	}

	[PunRPC]
	public void RPCPFToSetState(string sPlayer) {
		PhotonNetwork.LeaveRoom ();
	}

	/// <summary>
	/// Same handling as RPCPFGetPlayerCard under a different RPC name.
	/// </summary>
	[PunRPC]
	public void RPCGetPlayerCard(string sPlayerName,byte bCardCount,byte bCard1,byte bCard2,byte bCard3) {
		Debug.Log ("RPCGetPlayerCard");
		if (pySync.sLocalPlayerName == sPlayerName) {
			PDPosition pdPositionLocal = pySync.pdPositionList [pySync.LocalShowPlayerDict [sPlayerName].position - 1];
			pdPositionLocal.psPlayer.iCardCount = bCardCount;
			pdPositionLocal.pc.pdCard1.SetCard (bCard1, cd.DeckList [bCard1]);
			pdPositionLocal.pc.pdCard2.SetCard (bCard2, cd.DeckList [bCard2]);
			if (bCardCount == 3) {
				pdPositionLocal.pc.pdCard3.SetCard (bCard3, cd.DeckList [bCard3]);
			}
		} else {
			if (pySync.LocalShowPlayerDict.ContainsKey (sPlayerName)) {
				PDPosition pdPositionLocal = pySync.pdPositionList [pySync.LocalShowPlayerDict [sPlayerName].position - 1];
				pdPositionLocal.psPlayer.iCardCount = bCardCount;
			}
		}
	}

	/// <summary>
	/// After the pok hands are revealed, the state jumps straight to CheckCardFirst.
	/// </summary>
	[PunRPC]
	public void RPCOpenPok(Dictionary<string,byte[]> PlayerDict) {
		OpenPlayerCard (PlayerDict);
		enState = EnumState.CheckCardFirst;
	}

	[PunRPC]
	public void RPCOpenAllCard(Dictionary<string,byte[]> PlayerDict) {
		OpenPlayerCard (PlayerDict);
	}

	/// <summary>
	/// Each array is [count, card1, card2, card3]. card3 is read only when the count is 3, so a
	/// two-card entry may hold three bytes. Every key must be in LocalShowPlayerDict, and CalCard
	/// rescores the revealed hand locally.
	/// </summary>
	public void OpenPlayerCard(Dictionary<string,byte[]> PlayerDick) {
		foreach(KeyValuePair<string,byte[]> pair in PlayerDick) {
			PDPosition pdPosition = pySync.pdPositionList[pySync.LocalShowPlayerDict[pair.Key].position - 1];
			pdPosition.psPlayer.iCardCount= pair.Value[0];
			pdPosition.pc.pdCard1.SetCard(pair.Value[1],cd.DeckList[pair.Value[1]]);
			pdPosition.pc.pdCard2.SetCard(pair.Value[2],cd.DeckList[pair.Value[2]]);
			if (pair.Value [0] == 3) {
				pdPosition.pc.pdCard3.SetCard(pair.Value[3],cd.DeckList[pair.Value[3]]);
			}
			pdPosition.psPlayer.ShowCard(true);
			PhoToolCalCard.CalCard (pdPosition.psPlayer);
		}
	}

	/// <summary>
	/// Clears with isEnd true, which puts every player in Wait, and then moves to SetMoneyEnd.
	/// </summary>
	[PunRPC]
	public void RPCClearAll() {
		ClearAll (true);
		enState = EnumState.SetMoneyEnd;
	}

	/// <summary>
	/// isEnd true sets each shown player to Wait and false sets them to Play. Every seat is then
	/// cleared, refreshed and given card backs.
	/// </summary>
	public void ClearAll(bool isEnd) {
		foreach (KeyValuePair<string,PlayerValue> pair in pySync.LocalShowPlayerDict) {
			PDPlayer plClear = pySync.pdPositionList [pair.Value.position - 1].psPlayer;
			if (isEnd) {
				pair.Value.enPlayType = EnumPlayType.Wait;
			} else {
				pair.Value.enPlayType = EnumPlayType.Play;
			}
			plClear.ClearGame ();

			plClear.SetState ();
			plClear.InitialCard (cd.CardBack);
		}
	}

	/// <summary>
	/// True when any seated, playing entry per ToolPhoState.InSitPlay sits at a position other than
	/// 10. An empty dictionary gives false.
	/// </summary>
	public bool CheckPlayerEnd() {
		bool isHavePlayer =false;
		foreach (KeyValuePair<string,PlayerValue> pair in pySync.allPlayerDict) {
			if (ToolPhoState.InSitPlay (pair.Value.enPlayType)) {
				if (pair.Value.position != 10) {
					isHavePlayer = true;
				}
			}
		}
		return isHavePlayer;
	}

	/// <summary>
	/// True when any entry's count byte is 3. An empty dictionary gives false.
	/// </summary>
	public bool IsHave3rdCard(Dictionary<string,byte[]> playerCardDict) {
		bool isOverCard = false;
		foreach (KeyValuePair<string,byte[]> pair in playerCardDict) {
			if (pair.Value [0] == 3) {
				isOverCard = true;
			}
		}
		return isOverCard;
	}

	/// <summary>
	/// Timings in seconds. NonSerialized keeps Unity from saving them, so the initializers always
	/// apply.
	/// </summary>
	[NonSerialized]
	public float fTimeSubBetIn = 1.0f;
	[NonSerialized]
	public float fTimeSubBetWait = 0.5f;
	[NonSerialized]
	public float fTimeSubBetOut = 0.5f;

	[NonSerialized]
	public float fTimeBetWait =0.25f;
	[NonSerialized]
	public float fTimeBetOut = 0.5f;

	[NonSerialized]
	public float fTimeWaitDealyTime = 0.3f;
	[NonSerialized]
	public float fTimeWaitBet = 4;

	[NonSerialized]
	public float fTimeAnim = 1f;
	[NonSerialized]
	public float fTimeAnimDelay = 0.5f;
	[NonSerialized]
	public float fWaitOpenCardFirst = 1.5f;

	[NonSerialized]
	public float fWaitDealCard3rd = 4;
	[NonSerialized]
	public float fWaitOpenCard3rd = 1.5f;

	[NonSerialized]
	public float fWaitDealerCheck3rd = 3;

	[NonSerialized]
	public float fWaitForNextTurn = 3;


	/// <summary>
	/// Only listed waiting or animation states advance, each to its fixed follower, and any other
	/// state is left alone. The caller sends this to the master, whose stream then carries the new
	/// state to the others.
	/// </summary>
	[PunRPC]
	public void RPCNextState() {
		switch(enState) {
		case EnumState.WaitBet:
			enState = EnumState.SendBet;
			break;
		case EnumState.AnimCardFirst:
			enState = EnumState.WaitOpenCardFirst;
			break;
		case EnumState.WaitOpenCardFirst:
			enState = EnumState.OpenPokCard;
			break;
		case EnumState.WaitDealCard3rd:
			enState = EnumState.DealCard3rd;
			break;
		case EnumState.AnimCard3rd:
			enState = EnumState.WaitOpenCard3rd;
			break;
		case EnumState.WaitOpenCard3rd:
			enState = EnumState.CheckDealerCheck3rd;
			break;
		case EnumState.WaitDealerCheck3rd:
			enState = EnumState.DealerCheck3rd;
			break;
		case EnumState.WaitDealerDealCard3rd:
			enState = EnumState.DealerDealCard3rd;
			break;
		case EnumState.AnimDealerCard3rd:
			enState = EnumState.WaitDealerOpenCard3rd;
			break;
		case EnumState.WaitDealerOpenCard3rd:
			enState = EnumState.CheckCardThird;
			break;
		case EnumState.WaitForNewTurn:
			enState = EnumState.WaitForPlay;
			break;
		}
	}

	public void enOnclickNextState() {
		photonView.RPC ("RPCNextState", PhotonTargets.MasterClient);
	}

	/// <summary>
	/// Any seat but 10 may exit, and seat 10 only when allPlayerDict holds at most one player.
	/// Within the None–WaitForPlay range the player leaves at once. Otherwise a pending ToExit seat
	/// type is toggled, broadcast to all and set locally.
	/// </summary>
	public void enOnclickToExit() {
		PlayerValue pvLocal = pySync.LocalShowPlayerDict [pySync.sLocalPlayerName];
		PDPlayer plLocal = pySync.pdPositionList [pvLocal.position - 1].psPlayer;
		if (plLocal.pv.position != 10 || (plLocal.pv.position == 10 && pySync.allPlayerDict.Count <= 1)) {
			if (ToolPhoState.InStateRange (enState, EnumState.None, EnumState.WaitForPlay)) {
				ToExitRoom ();
			} else {
				EnumSeatType seatNext = EnumSeatType.None;
				if (plLocal.pv.enSeatType == EnumSeatType.ToExit) {
					seatNext = EnumSeatType.None;
				} else {
					seatNext = EnumSeatType.ToExit;
				}
				photonView.RPC ("RPCPFToSetState", PhotonTargets.All, pySync.sLocalPlayerName, (byte)seatNext);
				plLocal.pv.enSeatType = seatNext;
			}
		}
	}

	public void ToExitRoom() {
		PhotonNetwork.LeaveRoom ();
		// Leaves the Photon room and unloads the gameplay scene by name.
		SceneManager.UnloadScene ("UI_GamePlay");
	}

	public void TimeWaitSet(float fTime) {
		fTimeWait = 0;
		fTimeWaitMax = fTime;
		isTimeEnd = false;
	}

	public float fTimeWait;
	public float fTimePercent;
	public bool isTimeEnd;
	public bool isCheck3rd;

	/// <summary>
	/// Adds the frame delta and returns true once the maximum is reached, then restarts from zero.
	/// With a max of 1.0 at 60 fps it ends after about 60 calls, and a max of 0 ends on the first
	/// call with fTimePercent infinite. In debug mode isTimeEnd stays false, although the return
	/// value still reports the end.
	/// </summary>
	public bool TimeWaitUpdate() {
		bool isEnd = false;
		fTimeWait += Time.deltaTime;
		fTimePercent = fTimeWait / fTimeWaitMax;
		if (fTimeWait >= fTimeWaitMax) {
			if (!isDebugState) {
				isTimeEnd = true;
			}
			isEnd = true;
			fTimeWait = 0f;
		}
		return isEnd;
	}



	/// <summary>
	/// The state that RPCPFEndIOCome switches to.
	/// </summary>
	public EnumState enNextState;
	public bool isEndInComeOutCome;

	/// <summary>
	/// Serializable so Unity can keep listeners assigned in the inspector; the payload is the new
	/// state.
	/// </summary>
	[Serializable]
	public class StateEvent : UnityEvent<EnumState>{}
}
