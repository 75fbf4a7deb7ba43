/*
 * Shows one money amount as short text and animates it as a chip: fading it, moving it between
 * anchored positions, and counting a number up or down. Each movement tween names a completion
 * method. CompletePoolBet hides and deactivates a pooled chip so the pool can hand it out again,
 * and CompleteAlphaOff leaves the chip invisible. AnimMoneyBet records which PrefabPlayer to
 * update and whether it is the dealer, and UpdateMoneyTo then writes each tweened value to that
 * player's bet or main money.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabMoney : MonoBehaviour {
    public int iMoney;
    public Text textMoney;
    public CanvasGroup cg;
    public RectTransform rtfMoney;

    /// <summary>
    /// Player credited by CompletePoolBet or updated by UpdateMoneyTo; it is set by AnimMoveCom or
    /// AnimMoneyBet.
    /// </summary>
    private PrefabPlayer ppPlayer;

    /// <summary>
    /// Both flags are set by AnimMoneyBet; isDealerGet is also read when a pooled chip finishes
    /// moving.
    /// </summary>
    private bool isDealer = false;
    private bool isDealerGet = false;
    private PrefabPlayer ppDealer;

    private iTween.EaseType etAlphaTo = iTween.EaseType.easeOutCubic;
    private iTween.EaseType etMoveTo = iTween.EaseType.easeOutCubic;

    public void SetMoney (int money) {
        iMoney = money;
        textMoney.text = CalTextMoney(money);
    }

    /// <summary>
    /// Divides by 1000 while the magnitude is above 1000, counting the steps to pick a suffix, and
    /// keeps one decimal. For example, 1500000 becomes 1500 and then 1.5 after two steps, giving
    /// "1.5M", and -2500 gives "-2.5k". Exactly 1000 stays "1000.0" because the test is strict.
    /// </summary>
    public string CalTextMoney (int money) {

        float fMoney = money;
        int iCount = 0;

        if (fMoney >= 0) {
            while (fMoney > 1000) {
                fMoney /= 1000;
                iCount++;
            }
        } else {
            while (fMoney < -1000) {
                fMoney /= 1000;
                iCount++;
            }
        }

        string sText = string.Empty;

        switch (iCount) {
            case 0:
                sText = string.Empty;
                break;
            case 1:
                sText = "k";
                break;
            case 2:
                sText = "M";
                break;
            case 3:
                sText = "G";
                break;
            case 4:
                sText = "T";
                break;
            case 5:
                sText = "P";
                break;
            default:
                sText = "?";
                break;
        }

        return fMoney.ToString("0.0") + sText;
    }

    #region Animation
    public void AnimShowIn () {
        // Stopping first keeps an earlier tween on this object from fighting the new one; the
        // other animations here do the same.
        iTween.Stop(this.gameObject);

        AlphaTo(0.0f, 1.0f, 1.5f, 0.0f, etAlphaTo);
    }

    public void AnimMoveIn (Vector2 v2From, Vector2 v2To, float fTime, float fDelay) {
        iTween.Stop(this.gameObject);
        AlphaTo(0.0f, 1.0f, fTime, fDelay, etAlphaTo);
        MoveTo(v2From, v2To, fTime, fDelay, etMoveTo, "CompleteDummy");
    }

    public void AnimMoveOut(Vector2 v2From, Vector2 v2To, float fTime, float fDelay) {
        iTween.Stop(this.gameObject);
        AlphaTo(1.0f, 0.0f, fTime, fDelay, etAlphaTo);
        MoveTo(v2From, v2To, fTime, fDelay, etMoveTo, "CompleteDummy");
    }

    /// <summary>
    /// Fades in over the first half and out over the second half while moving across the whole
    /// time. For example, fTime 2 and fDelay 0 fade in from 0 to 1 s and out from 1 to 2 s.
    /// </summary>
    public void AnimMoveInOut (Vector2 v2From, Vector2 v2To, float fTime, float fDelay) {
        iTween.Stop(this.gameObject);
        AlphaTo(0.0f, 1.0f, fTime / 2, fDelay, etAlphaTo);
        AlphaTo(1.0f, 0.0f, fTime / 2, fDelay + fTime / 2, etAlphaTo);
        MoveTo(v2From, v2To, fTime, fDelay, etMoveTo, "CompleteDummy");
    }

    /// <summary>
    /// Moves without touching alpha, then CompleteAlphaOff hides the chip when it arrives.
    /// </summary>
    public void AnimMoveInOff (Vector2 v2From, Vector2 v2To, float fTime, float fDelay) {
        iTween.Stop(this.gameObject);
        MoveTo(v2From, v2To, fTime, fDelay, etMoveTo, "CompleteAlphaOff");
    }

    /// <summary>
    /// Stores the player so CompletePoolBet, which runs when the move ends, knows whose sub-bet to
    /// add to.
    /// </summary>
    public void AnimMoveCom (Vector2 v2From, Vector2 v2To, float fTime, float fDelay, PrefabPlayer pp) {
        ppPlayer = pp;
        iTween.Stop(this.gameObject);
        AlphaTo(0.0f, 1.0f, fTime, fDelay, etAlphaTo);
        MoveTo(v2From, v2To, fTime, fDelay, etMoveTo, "CompletePoolBet");
    }

    //==============================================================
    public void AnimMoveIn (Vector2 v2From, Vector2 v2To, float fTime) {

        AnimMoveIn(v2From, v2To, fTime, 0.0f);
    }

    public void AnimMoveOut (Vector2 v2From, Vector2 v2To, float fTime) {

        AnimMoveOut(v2From, v2To, fTime, 0.0f);
        
    }

    public void AnimMoveInOut (Vector2 v2From, Vector2 v2To, float fTime) {

        AnimMoveInOut(v2From, v2To, fTime, 0.0f);        
    }

    public void AnimMoveInOff (Vector2 v2From, Vector2 v2To, float fTime) {

        AnimMoveInOff(v2From, v2To, fTime, 0.0f);        
    }

    public void AnimMoneyBet (int iFrom, int iTo, float fTime, PrefabPlayer pp, bool isdealer, bool isGet) {
        isDealer = isdealer;
        isDealerGet = isGet;
        if (isDealer) {
            ppDealer = pp;
        } else {
            ppPlayer = pp;
        }
        // Runs with no delay and without first stopping other tweens.
        MoneyTo(iFrom, iTo, fTime, iTween.EaseType.easeOutCubic);
    }
    #endregion

    #region iTween

    //from, to, time, delay, onupdatetarget, updatename, easetype, oncompletetarget, oncompletename, orientToPath

    public void AlphaTo (float fStart, float fEnd, float fTime, float fDelay, iTween.EaseType es) {
        iTween.ValueTo(gameObject, iTween.Hash("from", fStart, "to", fEnd, "time", fTime, "delay", fDelay, "onupdatetarget", gameObject, "onupdate", "UpdateAlphaTo", "easetype", es));
    }

    public void UpdateAlphaTo (float alpha) {
        cg.alpha = alpha;
    }

    public void MoveTo (Vector2 v2From, Vector2 v2To, float fTime, float fDelay, iTween.EaseType es, string sComFn) {
        iTween.ValueTo(gameObject, iTween.Hash("from", v2From, "to", v2To, "time", fTime, "delay", fDelay, "onupdatetarget", gameObject, "onupdate", "UpdateMoveTo", "oncompletetarget", gameObject, "oncomplete", sComFn, "easetype", es));
    }

    public void UpdateMoveTo (Vector2 position) {
        rtfMoney.anchoredPosition = position;
    }

    public void MoneyTo (int iStart, int iEnd, float fTime, iTween.EaseType es) {
        iTween.ValueTo(gameObject, iTween.Hash("from", iStart, "to", iEnd, "time", fTime, "onupdatetarget", gameObject, "onupdate", "UpdateMoneyTo", "easetype", es));
    }

    /// <summary>
    /// Casts each tweened value to int before writing it. The value goes to the dealer's bet when
    /// isDealer is set, and otherwise to the player's main money.
    /// </summary>
    public void UpdateMoneyTo (float money) {
        if (isDealer) {
            ppDealer.SetMoneyBet((int)money);
        } else {
            ppPlayer.SetMoneyMain((int)money);
        }        
    }

    /// <summary>
    /// Used as the completion method for moves that need nothing done when they end.
    /// </summary>
    public void CompleteDummy () {
        return;
    }

    /// <summary>
    /// When the player is not paying the dealer, the player's bet is added to their sub-bet total
    /// before the chip is hidden. In both cases the chip is deactivated, which marks it as free in
    /// its pool.
    /// </summary>
    public void CompletePoolBet () {
        if (isDealerGet) {
            cg.alpha = 0.0f;
            gameObject.SetActive(false);
        }
        else
        {
            ppPlayer.SetMoneySubBet(ppPlayer.iMoneySubBet + ppPlayer.iMoneyBet);
            cg.alpha = 0.0f;
            gameObject.SetActive(false);
        }
    }

    // 當off後，alpha還是會變1， 所以設定一個reset為0的
    public void CompleteAlphaOff () {
        cg.alpha = 0.0f;
    }
    #endregion
}
