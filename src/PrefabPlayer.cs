/*
 * Holds one seat's player state (money, bet, cards and hand result) and pushes it to the seat's
 * face, money and card displays. Initial links player and seat both ways and shows the face and
 * money. Reset clears the per-round card count, calculated number, multiplier and end flag. The
 * SetMoney methods keep each field and its display in step, ShowCard reveals the dealt cards with
 * a result line, and CalGet3rdCard decides at random whether to draw a third card.
 */
using System;
using UnityEngine;

public class PrefabPlayer : MonoBehaviour {

    public PrefabPosition ps;
    
    public Sprite spFace;
    public string sName;
    public int iMoney;
    public int iMoneyBet;
    public int iMoneyStartBet;
    public int iMoneySubBet;

    public bool isEnd;
    public bool isShow;

    public enumWinType enWin;

    public int iCardCount;
    public PrefabCard pfCard1;
    public PrefabCard pfCard2;
    public PrefabCard pfCard3;

    public bool isCal;
    public enumCardType enType;

    public string sType;

    public int iNumCal;
    public int iNumSum;
    public int iMulti;

    private float fTimeBetIn = 2.0f;

    public void Initial (PrefabPosition pos, Sprite face, string name, int money) {
        ps = pos;
        ps.psPlayer = this;
        spFace = face;
        sName = name;
        iMoney = money;

        pfCard1 = ps.pcp.pfCard1;
        pfCard2 = ps.pcp.pfCard2;
        pfCard3 = ps.pcp.pfCard3;

        PfPosUpdate();
    }

    public void Reset () {
        iCardCount = 0;
        iNumCal = 0;
        iMulti = 1;
        isEnd = false;
    }

    public void SetBet (int iBet) {
        iMoneyBet = iBet;
        iMoneyStartBet = iBet;
        // Only the display is reduced: with iMoney 1000 and a bet of 200, the main display shows
        // "800.0" while iMoney stays 1000.
        ps.pmp.pfMoneyMain.SetMoney(iMoney - iMoneyBet);
        ps.pmp.pfMoneyBet.SetMoney(iMoneyBet);
        
        ps.pmp.AnimBet(fTimeBetIn);
    }

    public void SetMoneyMain (int i) {
        iMoney = i;
        ps.pmp.SetMoneyMain(i);
    }

    public void SetMoneyBet (int i) {
        iMoneyBet = i;
        ps.pmp.SetMoneyBet(i);
    }

    public void SetMoneySubBet (int i) {
        iMoneySubBet = i;
        ps.pmp.SetMoneySubBet(i);
    }

    public void PfPosUpdate() {
        if (ps != null) {
            ps.SetProperty(spFace, sName, iMoney);
        }
    }

    public void ShowCard () {

        isShow = true;
        Debug.Log("ShowCard " + isEnd + " " + isShow);
        string sWord = string.Empty;
        
        
        if (enType != enumCardType.None) {
            ps.pcp.textPlayer.color = Color.yellow;
            sWord = enType.ToString();
        } else {
            ps.pcp.textPlayer.color = Color.white;
            sWord = string.Empty;
        }

        string sWin = string.Empty;

        if (enWin != enumWinType.None) {
            sWin = enWin.ToString();
        } else {
            sWin = string.Empty;
        }

        // For example, enWin None, iNumSum 7, enType None and iMulti 1 give " 7 ", with a space at
        // each end.
        string sMain = sWin + " " + iNumSum.ToString() + " " + sWord;

        if (iMulti > 1) {
            sMain += " x" + iMulti;
        }

        // Card counts other than 2 or 3 reveal no cards.
        switch (iCardCount)
        {
            case 2:
                ps.pcp.pfCard1.ShowCard();
                ps.pcp.pfCard2.ShowCard();

                break;
            case 3:
                ps.pcp.pfCard1.ShowCard();
                ps.pcp.pfCard2.ShowCard();
                ps.pcp.pfCard3.ShowCard();
                break;
        }

        if (enWin == enumWinType.Lose)
            ps.pcp.SetGreyCard();

        ps.pcp.textPlayer.text = sMain;
    }

    public bool CalGet3rdCard () {
        bool isGetThird = false;
        // The integer Range excludes its upper bound, so the threshold is 4 to 7. A sum of 4 or
        // less always draws and a sum of 8 or more never does; a sum of 5 draws three times in
        // four, 6 half the time, and 7 once in four.
        int iThreshold = UnityEngine.Random.Range(4, 8);

        if (iNumSum <= iThreshold) {
            isGetThird = true;
        }

        return isGetThird;
    }
}
