/*
 * Moves a seat's money labels between its main money spot, its bet and sub-bet anchors, and the
 * dealer's anchors. Each tween is handed to PDMoney. AnimPoolBet takes a label from a pool for
 * each transfer and returns it.
 */
using UnityEngine;

public class PDPosMoney : MonoBehaviour {

	public PDPosition pd;

	public RectTransform rtfPosMoneyBet;
	public RectTransform rtfPosMoneySubBet;

	public GameObject goPFMoney;

	public PDMoney pdMoneyBet;
	public PDMoney pdMoneySubBet;

	public Vector2 v2MainMoney;

	Vector2 v2From, v2To;

	void Awake()
	{
		// The sit and status offsets are scaled by the seat scale and added to its anchor. For
		// example, anchor (100,0), scale 0.5 and offsets (20,0)+(10,0) give (115,0). Computed
		// once, so it does not follow later seat moves.
		v2MainMoney = pd.rtfPos.anchoredPosition
					+ ( pd.rtfSit.anchoredPosition + pd.ps.rtfMoney.anchoredPosition) * pd.rtfPos.localScale.x;
	}

	public void AnimBet( float fTime)
	{
		pdMoneyBet.AnimMoveIn( v2MainMoney, rtfPosMoneyBet.anchoredPosition, fTime);
	}
	public void AnimSubBetToBet( float fTime)
	{
		pdMoneySubBet.AnimMoveOut( rtfPosMoneySubBet.anchoredPosition, rtfPosMoneyBet.anchoredPosition, fTime);
	}
	public void AnimBetToMain( float fTime)
	{
		pdMoneyBet.AnimMoveOut( rtfPosMoneyBet.anchoredPosition, v2MainMoney, fTime);
	}

	public void SetMoneyBet( int i )
	{
		pdMoneyBet.SetMoney(i);
	}

	public void ShowMoneyBet()
	{
		pdMoneyBet.GetComponent<RectTransform>().anchoredPosition = rtfPosMoneyBet.anchoredPosition;
		pdMoneyBet.cg.alpha = 1;
	}

	public void SetMoneySubBet( int i )
	{
		pdMoneySubBet.SetMoney(i);
	}

	/// <summary>
	/// If the dealer gets the bet, the player's bet label slides to the dealer's anchor and goes
	/// transparent at the end. Otherwise, the sub-bet label fades in while moving from the dealer's
	/// bet anchor to the player's sub-bet anchor.
	/// </summary>
	public void AnimSubBet( PDPlayer pdDealer, PDPlayer pdPlayer, float fTimeSubBet, bool isDealerGet )
	{
		if(isDealerGet)
		{
			v2From = pdPlayer.ps.pm.rtfPosMoneyBet.anchoredPosition;
			v2To = pdDealer.ps.pm.rtfPosMoneyBet.anchoredPosition;
			pdMoneyBet.AnimMoveInOff(v2From,v2To, fTimeSubBet);
		}
		else
		{
			v2From = pdDealer.ps.pm.rtfPosMoneyBet.anchoredPosition;
			v2To = pdPlayer.ps.pm.rtfPosMoneySubBet.anchoredPosition;
			pdMoneySubBet.AnimMoveIn(v2From,v2To, fTimeSubBet);
		}
	}

	public GameObject AnimPoolBet( PDPlayer pdDealer, PDPlayer pdPlayer, float fTime,  float fDelay, int iMoneyBet, bool isDealerGet  ) {

		//#### New InGame Money
		GameObject go = PoolObject.GetPoolItem( goPFMoney );
		PDMoney pdMoney = go.GetComponent<PDMoney> ();
		go.SetActive(true);
		pdMoney.SetMoney(iMoneyBet);

		if(isDealerGet)
		{
			v2From = pdPlayer.ps.pm.v2MainMoney;
			v2To = pdDealer.ps.pm.rtfPosMoneyBet.anchoredPosition;
			// Both branches pass pdPlayer, which AnimMoveCom stores for its completion callback.
			pdMoney.AnimMoveCom(v2From,v2To, fTime,fDelay, pdPlayer);
		}
		else
		{
			v2From = pdDealer.ps.pm.v2MainMoney;
			v2To = pdPlayer.ps.pm.rtfPosMoneySubBet.anchoredPosition;
			pdMoney.AnimMoveCom(v2From,v2To, fTime,fDelay, pdPlayer);
		}

		return go;
	}

	public void AnimMoneyBetLoad( int iFrom, int iTo,  float fTime, PDPlayer pp, bool isdealer, bool isGet)
	{
		pdMoneyBet.AnimMoneyBet(iFrom, iTo, fTime, pp, isdealer, isGet );
	}
}
