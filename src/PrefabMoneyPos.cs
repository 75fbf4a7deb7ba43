/*
 * Places a seat's three money displays (main, bet and sub-bet), each resting at the origin of its
 * own slot, and animates money between them and between seats. Offsets are one slot's position
 * minus another's, so a display can start or end at another slot while being tweened in its own
 * slot's space. Moves between seats also add and subtract the seats' and containers' anchored
 * positions. AnimPoolBet takes a chip from the prefab's pool and flies it between this player's
 * bet area and the dealer's.
 */
using UnityEngine;

public class PrefabMoneyPos : MonoBehaviour {
    public RectTransform rtfMoneyPos;
    public RectTransform rtfMoneyPos1;
    public RectTransform rtfMoneyPos2;
    public RectTransform rtfMoneyPos3;

    public GameObject goPFMoney;

    public PrefabMoney pfMoneyMain;
    public PrefabMoney pfMoneyBet;
    public PrefabMoney pfMoneySubBet;

    private Vector2 v2From;
    private Vector2 v2To;

    public void AnimShowMoney () {
        pfMoneyMain.AnimShowIn();
    }

    public void AnimBet (float fTime) {
        // Starts the bet display at the main slot, measured from the bet slot, and brings it back
        // to its own slot while fading it in.
        pfMoneyBet.AnimMoveIn(rtfMoneyPos1.anchoredPosition - rtfMoneyPos2.anchoredPosition, Vector2.zero, fTime);
    }

    public void AnimDealerPay () {

    }

    public void AnimSubBetToBet (float fTime) {
        // Sends the sub-bet display toward the bet slot while it fades out.
        pfMoneySubBet.AnimMoveOut(Vector2.zero, rtfMoneyPos2.anchoredPosition - rtfMoneyPos3.anchoredPosition, fTime);
    }

    public void AnimBetToMain (float fTime) {
        pfMoneyBet.AnimMoveOut(Vector2.zero, rtfMoneyPos1.anchoredPosition - rtfMoneyPos2.anchoredPosition, fTime);
    }

    public void SetMoneyMain (int i) {
        pfMoneyMain.SetMoney(i);
    }

    public void SetMoneyBet (int i) {
        pfMoneyBet.SetMoney(i);
    }

    public void ShowMoneyBet () {
        // Puts the bet display back on its slot, fully visible, without animating.
        pfMoneyBet.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        pfMoneyBet.cg.alpha = 1.0f;
    }

    public void SetMoneySubBet (int i) {
        pfMoneySubBet.SetMoney(i);
    }

    /// <summary>
    /// If the dealer collects, the bet display moves from its slot to the dealer's bet slot,
    /// expressed relative to this bet slot, and is hidden when it arrives. Otherwise the sub-bet
    /// display flies from the dealer's bet slot into its own slot while fading in.
    /// </summary>
    public void AnimSubBet (PrefabPlayer ppDealer, PrefabPlayer ppPlayer, float fTimeSubBet, bool isDealerGet) {
        if (isDealerGet) {
            v2From = Vector2.zero;
            v2To = ppDealer.ps.rtfPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos2.anchoredPosition - (ppPlayer.ps.rtfPos.anchoredPosition + rtfMoneyPos.anchoredPosition + rtfMoneyPos2.anchoredPosition);
            pfMoneyBet.AnimMoveInOff(v2From, v2To, fTimeSubBet);
        } else {
            v2From = ppDealer.ps.rtfPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos2.anchoredPosition - (ppPlayer.ps.rtfPos.anchoredPosition + rtfMoneyPos.anchoredPosition + rtfMoneyPos3.anchoredPosition);
            v2To = Vector2.zero;
            pfMoneySubBet.AnimMoveIn(v2From, v2To, fTimeSubBet);
        }
    }

    /// <summary>
    /// The pooled chip is activated here because the pool returns it inactive, and it is returned
    /// to the caller. Its move starts and ends at summed seat, container and slot positions, and
    /// CompletePoolBet deactivates it on arrival.
    /// </summary>
    public GameObject AnimPoolBet(PrefabPlayer ppDealer, PrefabPlayer ppPlayer, float fTime, float fDelay, int iMoneyBet, bool isDealerGet) {
        GameObject go = goPFMoney.GetPoolItem();
        PrefabMoney pm = go.GetComponent<PrefabMoney>();
        go.SetActive(true);

        pm.SetMoney(iMoneyBet);

        if (isDealerGet) {
            v2From = ppPlayer.ps.rtfPos.anchoredPosition + ppPlayer.ps.pmp.rtfMoneyPos.anchoredPosition + ppPlayer.ps.pmp.rtfMoneyPos2.anchoredPosition;
            v2To = ppDealer.ps.rtfPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos2.anchoredPosition;
            pm.AnimMoveCom(v2From, v2To, fTime, fDelay, ppPlayer);
        } else {
            v2From = ppDealer.ps.rtfPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos.anchoredPosition + ppDealer.ps.pmp.rtfMoneyPos2.anchoredPosition;
            v2To = ppPlayer.ps.rtfPos.anchoredPosition + rtfMoneyPos.anchoredPosition + rtfMoneyPos3.anchoredPosition;
            pm.AnimMoveCom(v2From, v2To, fTime, fDelay, ppPlayer);
        }
        
        
        
        return go;
    }

    public void AnimMoneyBetLoad (int iFrom, int iTo, float fTime, PrefabPlayer pp, bool isdealer, bool isGet) {
        pfMoneyBet.AnimMoneyBet(iFrom, iTo, fTime, pp, isdealer, isGet);
    }
}
