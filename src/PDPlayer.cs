/*
 * One seat's player state: money, bet amounts, three cards and hand result. PlayerValue is the
 * data source and ps is the view it drives. Setters update a field and its label together.
 * ClearGame resets per-round values, and SetBet and ShowCard push a round's bet and cards to the
 * seat.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDPlayer : MonoBehaviour {

	public PDPosition ps;
	public Sprite spFace;

	public PlayerValue pv;

	public string sName;
	public bool isSitPos;

	// 0.Default
	public int iMoney;
	public int iMoneyStartBet;
	public int iMoneyBet;
	public int iMoneySubBet;

	//1 Card Zone
	public PDCard pdCard1;
	public PDCard pdCard2;
	public PDCard pdCard3;

	// Extra
	public enumWinType enWin;
	public int iCardCount;
	public bool isCal;
	public enumCardType enType;
	public string sType;
	public int iNumCal;
	public int iNumSum;
	public int iMulti;

	float fTimeBetIn = 2.0f;

	void Awake()
	{
		// Runs in Awake, so the card fields are copied from the seat before other components'
		// Start methods use them.
		SetCard();
	}

	public void LoadMoney(int imoney)
	{
		// Updates the stored inventory and the label, but not the iMoney field.
		pv.Invent.iMoney = imoney;
		ps.ps.SetMoneyMain(imoney);
	}

	public void InitialPV(string sname, PlayerValue playervalue )
	{
		isSitPos = true;

		pv = playervalue;

		// A null or empty name keeps the current sName.
		if( sname != null && sname != string.Empty)
			sName = sname;

		ps.SetProperty(null, sName, pv.Invent.iMoney );
		ps.SetState(pv.enPlayType, pv.enSeatType, pv.enConType );
	}

	public void ClearPV()
	{
	}

	public void InitialCard(Sprite spi)
	{
		pdCard1.InitialCard(spi);
		pdCard2.InitialCard(spi);
		pdCard3.InitialCard(spi);
	}

	public void ClearGame()
	{
		enWin = enumWinType.None;
		iCardCount = 0;
		isCal = false;
		enType = enumCardType.None;
		sType = string.Empty;
		iNumCal = 0;
		iNumSum = 0;
		iMulti = 1;

		SetMoneyBet(0);
		SetMoneySubBet(0);

		pdCard1.ClearCard();
		pdCard2.ClearCard();
		pdCard3.ClearCard();

		ps.ps.HideScore();
		ps.ps.HideWin();
	}

	public void SetCard()
	{
		pdCard1 = ps.pc.pdCard1;
		pdCard2 = ps.pc.pdCard2;
		pdCard3 = ps.pc.pdCard3;
	}

	public void SetState()
	{
		ps.SetState(pv.enPlayType, pv.enSeatType, pv.enConType );
	}


	public void SetBet()
	{
		if(pv.position == 10) { // Dealer
			iMoneyBet = 0;
		}
		else {
			iMoneyBet = pv.Invent.iBet;
		}
			iMoney	= pv.Invent.iMoney;

		iMoneyStartBet = iMoneyBet;

		// The bet is shown as already taken out of main money. For example, iMoney 1000 and bet
		// 200 show 800 main while a 200 bet label slides in over 2 seconds. iMoney keeps the full
		// amount.
		ps.ps.SetMoneyMain(iMoney-iMoneyBet);
		ps.pm.pdMoneyBet.SetMoney(iMoneyBet);
		ps.pm.AnimBet(fTimeBetIn);
	}

	public void SetMoneyMain( int i )
	{
		iMoney = i;
		ps.ps.SetMoneyMain(i);
	}

	public void SetMoneyBet( int i )
	{
		iMoneyBet = i;
		ps.pm.SetMoneyBet(i);
	}

	public void SetMoneySubBet( int i )
	{
		iMoneySubBet = i;
		ps.pm.SetMoneySubBet(i);
	}

	public void ShowCard(bool isGlobalShow)
	{
		if(pv.enPlayType == EnumPlayType.Play || pv.enPlayType == EnumPlayType.ShowCard ){

			if(isGlobalShow) { 
				pv.enPlayType = EnumPlayType.ShowCard;
			}

			// Only counts 2 and 3 flip cards; the score line below runs for every count.
			switch(iCardCount) {
				case 2:
					pdCard1.ShowCard();
					pdCard2.ShowCard();
					break;
				case 3:
					pdCard1.ShowCard();
					pdCard2.ShowCard();
					pdCard3.ShowCard();
					break;
			}

		}

		ps.ps.ShowScore(iCardCount,iNumSum,iMulti,enType);
	}
}
