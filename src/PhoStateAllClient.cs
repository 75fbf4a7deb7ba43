/*
 * Drives the client side of one card round: StateAllEnter sets up a state once and StateAllUpdate
 * advances it on each call. Both branch on stSync.enBuffState, while the wait panel is picked from
 * stSync.enState. Entering a state arms the timer shared through stSync, starts deal, bet or
 * card-open animations, or sends Photon RPCs. Updating ticks that timer and drains the wait bar.
 * The settle phase is a numbered sub-state machine in stSync.iComeState: EnterDealerInComeOutCome
 * must set it to 1 before UpdateDealerInComeOutCome walks it through loser payouts, winner payouts
 * and end-of-round cleanup.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps per-round scratch values between StateAllEnter and StateAllUpdate. The timer, state fields
/// and UI objects live on stSync, and seat data lives on pySync.
/// </summary>
public class PhoStateAllClient : MonoBehaviour
{

    public PhoStateSync stSync;
    public PhoPlayerSync pySync;

    /// <summary>
    /// Seat object at pdPositionList[9]. It is set in StateAllEnter only when the local name is in
    /// LocalShowPlayerDict, so it can still be null or hold the value from an earlier call.
    /// </summary>
    private PDPlayer pdDealer;
    private PDPlayer pdLocal;
    /// <summary>
    /// Running start delay for staggered deal animations. It is reset to 0 in each deal state,
    /// raised by 0.1 per card, and then reused to size that state's wait.
    /// </summary>
    private float fDelayTimeCount;
    /// <summary>
    /// True when the local player sits at position 10. It is compared with the isdealer argument of
    /// WaitDealCard3rd and DealCard3rd to decide whether this client acts in the current 3rd-card
    /// phase.
    /// </summary>
    private bool isDealer;
    /// <summary>
    /// An expired timer in StateAllUpdate sets this to true, which stops further wait-bar fills.
    /// Enter handlers and WaitDealCard3rd set it back to false.
    /// </summary>
    private bool isAnimFinish;
    /// <summary>
    /// Set in EnterDealerInComeOutCome: false if any non-dealer still has play type Play. When
    /// true, the dealer seat is included in steps 9 and 10 of the settle machine.
    /// </summary>
    private bool isEndGame;
    private int iMulti;
    /// <summary>
    /// Largest chip index queued in the current payout step across all players. It scales the
    /// money-load delays and the wait that follows.
    /// </summary>
    private int iMultiMax;
    /// <summary>
    /// Sum of every player's chip total in the current payout step. The dealer's bet pile is raised
    /// by it for losers and lowered by it for winners.
    /// </summary>
    private int iBetLoad;
    /// <summary>
    /// One player's chip total in a payout step, rebuilt from zero for each player.
    /// </summary>
    private int iBetPlayer;
    /// <summary>
    /// True in the loser payout and false in the winner payout. It is passed unchanged to every
    /// money animation of that step.
    /// </summary>
    private bool isDealerGet;
    /// <summary>
    /// Scratch seat reference reused by each loop of the settle code. It holds whichever seat the
    /// last loop visited.
    /// </summary>
    private PDPlayer pp;

    public void StateAllEnter()
    {
        // Position 10 is the dealer seat at index 9, and any other position p maps to index p - 1.
        // Example: position 3 uses pdPositionList[2].
        if (pySync.LocalShowPlayerDict.ContainsKey(pySync.sLocalPlayerName))
        {
            isDealer = pySync.LocalShowPlayerDict[pySync.sLocalPlayerName].position == 10;
            pdDealer = pySync.pdPositionList[9].psPlayer;
            pdLocal = pySync.pdPositionList[pySync.LocalShowPlayerDict[pySync.sLocalPlayerName].position - 1].psPlayer;
        }

        //clear
        stSync.puiWait.Clear();//wait object
        // puiWait was just cleared, so any panel set below replaces the previous state's. The
        // loading object shows only in state None. The second object shows only while waiting for
        // play or a new turn with fewer table players than fMinPlayer.
        stSync.goLoading.SetActive(stSync.enState == EnumState.None);
        stSync.goMore2Player.SetActive((stSync.enState == EnumState.WaitForPlay || stSync.enState == EnumState.WaitForNewTurn) && stSync.pySync.CountTablePlayer() < stSync.fMinPlayer);
        //wait show
        if (pdLocal != null)
        {
            //play type
            if (ToolPhoState.InSitPlay(pdLocal.pv.enPlayType))
            {
                //state
                if (stSync.enState == EnumState.WaitBet)
                {
                    // For a seated local player whose play type passes InSitPlay, these checks
                    // pick the wait panel. At most one matches, since all of them test the single
                    // value enState, and isDealer is passed along each time.
                    stSync.puiWait.Setting(EnumState.WaitBet, isDealer);
                }
                if (stSync.enState == EnumState.WaitOpenCardFirst)
                {
                    stSync.puiWait.Setting(EnumState.WaitOpenCardFirst, isDealer);
                }

                //state 3rd card
                if (stSync.enState == EnumState.WaitDealCard3rd)
                {
                    stSync.puiWait.Setting(EnumState.WaitDealCard3rd, isDealer);
                }
                if (stSync.enState == EnumState.WaitOpenCard3rd)
                {
                    stSync.puiWait.Setting(EnumState.WaitOpenCard3rd, isDealer);
                }

                //state dealer
                if (stSync.enState == EnumState.WaitDealerCheck3rd)
                {
                    stSync.puiWait.Setting(EnumState.WaitDealerCheck3rd, isDealer);
                }
                if (stSync.enState == EnumState.WaitDealerDealCard3rd)
                {
                    stSync.puiWait.Setting(EnumState.WaitDealerDealCard3rd, isDealer);
                }
                if (stSync.enState == EnumState.WaitDealerOpenCard3rd)
                {
                    stSync.puiWait.Setting(EnumState.WaitDealerOpenCard3rd, isDealer);
                }
            }
            else// no play type
            {
                // A local player who is present but fails InSitPlay gets the WaitEnd panel in any
                // state outside the None..WaitForPlay range. During WaitBet a second Setting call
                // with WaitBet follows.
                if (!ToolPhoState.InStateRange(stSync.enState, EnumState.None, EnumState.WaitForPlay))
                {
                    stSync.puiWait.Setting(EnumState.WaitEnd, isDealer);
                }
                //state 
                if (stSync.enState == EnumState.WaitBet)
                {
                    stSync.puiWait.Setting(EnumState.WaitBet, isDealer);
                }
            }
        }
        if (pySync.LocalShowPlayerDict.ContainsKey(pySync.sLocalPlayerName))
        {
            // The dealer never gets the coin-bet control, and other players see it only during
            // WaitBet. pdLocal is current here because it was assigned under the same ContainsKey
            // test.
            if (pdLocal.pv.position != 10)
            {
                stSync.puiCoinBet.SetActive(stSync.enState == EnumState.WaitBet);
            }
        }
        //buff state
        switch (stSync.enBuffState)
        {
            // From here on, actions branch on enBuffState rather than on the enState value used
            // for the panel above.
            case EnumState.WaitBet:
                {
                    // Starts the fTimeWaitBet countdown and clears isAnimFinish, so StateAllUpdate
                    // drains the bar again.
                    stSync.ClearAll(false);
                    isAnimFinish = false;
                    stSync.TimeWaitSet(stSync.fTimeWaitBet);
                }
                break;
            case EnumState.SendBet:
                {
                    // Commits the bet locally first. The RPC then sends the local name and the
                    // amount read from puiCoinBet to every client, this one included.
                    stSync.we.SetBet();
                    stSync.photonView.RPC("RPCPlayerSentBet", PhotonTargets.All, pySync.sLocalPlayerName,stSync.puiCoinBet.Bet());
                }
                break;
            case EnumState.AnimBet:
                {
                    isAnimFinish = false;
                    // Runs SetBet on each occupied seat whose play type passes InSitPlay. Seats
                    // with a null pv are skipped.
                    foreach (PDPosition pdpTemp in pySync.pdPositionList)
                    {
                        if (pdpTemp.psPlayer.pv != null)
                        {
                            if (ToolPhoState.InSitPlay(pdpTemp.psPlayer.pv.enPlayType))
                            {
                                pdpTemp.psPlayer.SetBet();
                            }
                        }
                    }
                }
                break;
            case EnumState.AnimCardFirst:
                {
                    fDelayTimeCount = 0;
                    // Deals card 1 to every listed player, then card 2, spacing each start by 0.1
                    // s. Example: three entries start card 1 at 0, 0.1 and 0.2 and card 2 at 0.3,
                    // 0.4 and 0.5; the count ends at 0.6, giving a 1.6 s wait. The delay rises for
                    // every entry, including those AnimDealCard skips.
                    for (int iTemp = 1; iTemp <= 2; iTemp++)
                    {
                        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                        {
                            AnimDealCard(kvpTemp.Value, iTemp, fDelayTimeCount);
                            fDelayTimeCount += 0.1f;
                        }
                    }
                    stSync.TimeWaitSet(fDelayTimeCount + 1.0f);
                }
                break;
            case EnumState.WaitOpenCardFirst:
                {
                    // Starts the open-card countdown and calls ShowCard(false) on the local seat.
                    // Both 3rd-card open states use the same pattern.
                    stSync.TimeWaitSet(stSync.fWaitOpenCardFirst);
                    isAnimFinish = false;
                    if (pdLocal != null) pdLocal.ShowCard(false);
                }
                break;

            // Player 3rd Card
            case EnumState.WaitDealCard3rd:
                {                    
                    // Player phase of the 3rd card: with false, only a non-dealer local client
                    // gets the choice buttons.
                    WaitDealCard3rd(false);
                }
                break;
            case EnumState.DealCard3rd:
                {
                    // A non-dealer client sends its own 3rd-card decision; the dealer's client
                    // sends false.
                    DealCard3rd(false);
                }
                break;
            case EnumState.AnimCard3rd:
                {
                    fDelayTimeCount = 0;
                    // Only seats already holding three cards get the animation and add 0.1 s.
                    // Example: with two such seats the wait is 0.2 + 1.0 = 1.2 s.
                    foreach (PDPosition pdpTemp in pySync.pdPositionList)
                    {
                        if (pdpTemp.psPlayer.pv != null)
                        {
                            if (pdpTemp.psPlayer.iCardCount ==3)
                            {
                                AnimDealCard(pdpTemp.psPlayer.pv, 3, fDelayTimeCount);
                                fDelayTimeCount += 0.1f;
                            }
                        }
                    }
                    stSync.TimeWaitSet(fDelayTimeCount + 1.0f);
                }
                break;
            case EnumState.WaitOpenCard3rd:
                {
                    stSync.TimeWaitSet(stSync.fWaitOpenCard3rd);
                    isAnimFinish = false;
                    if (pdLocal != null) pdLocal.ShowCard(false);
                }
                break;

            // Dealer Check 3rd Card
            case EnumState.WaitDealerCheck3rd:
                {
                    // Both dealer 3rd-card wait states reuse this setup with true, so only the
                    // dealer's client gets the choice buttons.
                    WaitDealCard3rd(true);
                }
                break;
            case EnumState.WaitDealerDealCard3rd:
                {
                    WaitDealCard3rd(true);
                }
                break;
            case EnumState.DealerDealCard3rd:
                {
                    DealCard3rd(true);
                }
                break;
            case EnumState.AnimDealerCard3rd:
                {
                    fDelayTimeCount = 0;
                    // dealer
                    if (pdDealer != null)
                    {
                        if (pdDealer.iCardCount == 3)
                        {
                            AnimDealCard(pdDealer.pv, 3, fDelayTimeCount);
                            fDelayTimeCount += 0.1f;
                        }
                    }
                    stSync.TimeWaitSet(fDelayTimeCount + 1.0f);
                }
                break;
            case EnumState.WaitDealerOpenCard3rd:
                {
                    stSync.TimeWaitSet(stSync.fWaitOpenCard3rd);
                    isAnimFinish = false;
                    if (pdLocal != null) pdLocal.ShowCard(false);
                }
                break;
            case EnumState.DealerInComeOutCome:
                {
                    // Starts the settle sub-state machine, which UpdateDealerInComeOutCome needs
                    // to begin at iComeState 1.
                    EnterDealerInComeOutCome();
                }
                break;
            // ToEndGame has no entry action.
            case EnumState.ToEndGame:
                {
                }
                break;
        }


    }




    /// <summary>
    /// Update Clear
    /// </summary>
    public void UpdateClearSeatPlayer()
    {
        // Does nothing when the dict is null, lacks the local name, or maps it to null. A local
        // player marked ToExit leaves the room. Otherwise every seat whose player name is missing
        // from allPlayerDict is cleared.
        if (pySync.LocalShowPlayerDict != null)
        {
            if (pySync.LocalShowPlayerDict.ContainsKey(pySync.sLocalPlayerName))
            {
                PlayerValue pv = pySync.LocalShowPlayerDict[pySync.sLocalPlayerName];
                if (pv != null)
                {
                    if (pv.enSeatType == EnumSeatType.ToExit)
                    {
                        stSync.ToExitRoom();
                    }
                    else
                    {
                        foreach (PDPosition pdpTemp in pySync.pdPositionList)
                        {
                            if (!pySync.allPlayerDict.ContainsKey(pdpTemp.psPlayer.sName))
                            {
                                pdpTemp.SetClear();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each call ticks stSync's timer for the current buff state. Seat clearing runs only while the
    /// main state is in the None..WaitForPlay range. Buff states without a case here, such as
    /// SendBet, AnimBet or DealCard3rd, get no per-call work.
    /// </summary>
    public void StateAllUpdate()
    {
        //clear
        if (ToolPhoState.InStateRange(stSync.enState, EnumState.None, EnumState.WaitForPlay))
        {
            UpdateClearSeatPlayer();
        }
        //buff state
        switch (stSync.enBuffState)
        {
            case EnumState.WaitBet:
                {
                    // Pattern shared by every wait state. While TimeWaitUpdate returns false, the
                    // bar fill is 1 - fTimePercent (0.25 gives 0.75). Once isTimeEnd is seen,
                    // isAnimFinish latches true and the bar stops updating until an Enter handler
                    // clears it.
                    if (!stSync.TimeWaitUpdate())
                    {
                        if (stSync.isTimeEnd)
                        {
                            isAnimFinish = true;
                        }

                        if (!isAnimFinish)
                        {
                            stSync.puiWait.SetFillAmount(1 - stSync.fTimePercent);
                        }
                    }
                }
                break;
            case EnumState.AnimCardFirst:
                {
                    // Deal animation states only keep the timer ticking; its result is ignored.
                    stSync.TimeWaitUpdate();
                }
                break;
            case EnumState.WaitOpenCardFirst:
                {
                    if (!stSync.TimeWaitUpdate())
                    {
                        if (stSync.isTimeEnd)
                        {
                            isAnimFinish = true;
                        }

                        if (!isAnimFinish)
                        {
                            stSync.puiWait.SetFillAmount(1 - stSync.fTimePercent);
                        }
                    }
                }
                break;

            // Player 3rd Card
            case EnumState.WaitDealCard3rd:
                {
                    // Same countdown handling as WaitBet, armed by WaitDealCard3rd.
                    if (!stSync.TimeWaitUpdate())
                    {
                        if (stSync.isTimeEnd)
                        {
                            isAnimFinish = true;
                        }

                        if (!isAnimFinish)
                        {
                            stSync.puiWait.SetFillAmount(1 - stSync.fTimePercent);
                        }
                    }
                }
                break;
            case EnumState.AnimCard3rd:
                {
                    stSync.TimeWaitUpdate();
                }
                break;
            case EnumState.WaitOpenCard3rd:
                {
                    if (!stSync.TimeWaitUpdate())
                    {
                        if (stSync.isTimeEnd)
                        {
                            isAnimFinish = true;
                        }

                        if (!isAnimFinish)
                        {
                            stSync.puiWait.SetFillAmount(1 - stSync.fTimePercent);
                        }
                    }
                }
                break;

            // Dealer Check 3rd Card
            case EnumState.WaitDealerCheck3rd:
                {
                    // Both dealer wait states drain the same bar on every client, whether or not
                    // that client was given choice buttons.
                    if (!stSync.TimeWaitUpdate())
                    {
                        if (stSync.isTimeEnd)
                        {
                            isAnimFinish = true;
                        }

                        if (!isAnimFinish)
                        {
                            stSync.puiWait.SetFillAmount(1 - stSync.fTimePercent);
                        }
                    }
                }
                break;
            case EnumState.WaitDealerDealCard3rd:
                {
                    if (!stSync.TimeWaitUpdate())
                    {
                        if (stSync.isTimeEnd)
                        {
                            isAnimFinish = true;
                        }

                        if (!isAnimFinish)
                        {
                            stSync.puiWait.SetFillAmount(1 - stSync.fTimePercent);
                        }
                    }
                }
                break;
            case EnumState.AnimDealerCard3rd:
                {
                    stSync.TimeWaitUpdate();
                }
                break;
            case EnumState.WaitDealerOpenCard3rd:
                {
                    if (!stSync.TimeWaitUpdate())
                    {
                        if (stSync.isTimeEnd)
                        {
                            isAnimFinish = true;
                        }

                        if (!isAnimFinish)
                        {
                            stSync.puiWait.SetFillAmount(1 - stSync.fTimePercent);
                        }
                    }
                }
                break;
            case EnumState.DealerInComeOutCome:
                {
                    // Runs one step of the settle sub-state machine per call.
                    UpdateDealerInComeOutCome();
                }
                break;
        }
    }


    /// <summary>
    /// Anim Deal Card
    /// </summary>
    /// <param name="pv"></param>
    /// <param name="iCard"></param>
    /// <param name="fDelay"></param>
    public void AnimDealCard(PlayerValue pv, int iCard, float fDelay)
    {
        // Players failing InSitPlay are skipped. The card moves from the dealer seat at index 9 to
        // the player's seat at position - 1; for the dealer, both ends are the same seat.
        if (ToolPhoState.InSitPlay(pv.enPlayType))
        {
            PDPlayer pdpTemp = pySync.pdPositionList[pv.position - 1].psPlayer;
            pdpTemp.ps.pc.AnimDealCard(pySync.pdPositionList[9].psPlayer, pdpTemp, iCard, fDelay);
        }
    }

    /// <summary>
    /// Works in two passes. First, every playing seat, the dealer included, gets its cards scored.
    /// Then each non-dealer is passed to CalWin together with the dealer, so the dealer is scored
    /// before any comparison. The dealer's iNumCal is also written to its seat's textTest label.
    /// </summary>
    public void CheckCalCardAndCalWin()
    {
        //cal
        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
        {
            if (ToolPhoState.InSitPlay(kvpTemp.Value.enPlayType))
            {
                PDPosition pdpTemp = pySync.pdPositionList[kvpTemp.Value.position - 1];
                PhoToolCalCard.CalCard(pdpTemp.psPlayer);
            }
        }
        PDPosition pdp = pySync.pdPositionList[9];
        pdp.textTest.text = "Score : " + pdp.psPlayer.iNumCal;


        //cal win and active
        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
        {
            if (ToolPhoState.InSitPlay(kvpTemp.Value.enPlayType))
            {
                PlayerValue pv = pySync.LocalShowPlayerDict[kvpTemp.Key];
                // The dealer is not compared with itself.
                if (pv.position != 10)
                {
                    PDPosition pdpTemp = pySync.pdPositionList[pv.position - 1];
                    PhoToolCalCard.CalWin(pdp.psPlayer, pdpTemp.psPlayer);
                    pdpTemp.ShowWin();
                }
            }
        }

    }

    /// <summary>
    /// Shows and logs the result of each ShowCard player, decides isEndGame, arms the fTimeWaitShow
    /// timer and puts the sub-state machine at step 1.
    /// </summary>
    public void EnterDealerInComeOutCome()
    {
        //dealer in/out
        isEndGame = true;
        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
        {
            if (kvpTemp.Value.enPlayType == EnumPlayType.ShowCard)
            {
                pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                pp.ps.ShowWin();
                Debug.Log(pp.name + " Score:" + pp.iNumCal + " " + pp.enType.ToString() + "," + pp.enWin.ToString() + " : " + pp.pv.enPlayType.ToString());
            }
            // Any non-dealer still marked Play keeps isEndGame false. An empty dict leaves it
            // true.
            if (kvpTemp.Value.enPlayType == EnumPlayType.Play && kvpTemp.Value.position != 10)
            {
                isEndGame = false;
            }
        }

        stSync.TimeWaitSet(stSync.fTimeWaitShow);
        stSync.iComeState = 1;
    }

    /// <summary>
    /// Each call runs one step keyed on stSync.iComeState, and wait steps move on only when
    /// TimeWaitUpdate returns true. The path is: 1 check losers, 2 to 4 collect from losers, 5
    /// check winners, 6 and 7 pay winners, 8 clear sub-bets, 9 move bets to main money, 10 end play
    /// and notify the master client, 11 idle. With no losers, step 1 jumps to 5; with no winners,
    /// step 5 jumps to 8.
    /// </summary>
    public void UpdateDealerInComeOutCome()
    {
        //dealer in/out
        switch (stSync.iComeState)
        {
            //wait and check all player
            case 1:
                {
                    if (stSync.TimeWaitUpdate())
                    {
                        // Only a losing seat with play type ShowCard leads to the loser payout;
                        // losers with other play types do not count.
                        bool isHaveLose = false;
                        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                        {
                            pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                            if (pp.enWin == enumWinType.Lose)
                            {
                                if (pp.pv.enPlayType == EnumPlayType.ShowCard)
                                {
                                    isHaveLose = true;
                                }
                            }
                        }
                        if (isHaveLose)
                        {
                            stSync.iComeState = 2;
                        }
                        else
                        {
                            Debug.Log("Not Have Lose");
                            stSync.iComeState = 5;
                        }
                    }
                }
                break;
            //play animLose
            case 2:
                {
                    // The loser payout runs whole in a single call. Totals are reset, then each
                    // losing ShowCard non-dealer is marked EndPlay and pays iMoneyStartBet once
                    // per dealer multiplier.
                    iMultiMax = 0;
                    iBetLoad = 0;
                    isDealerGet = true;
                    foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                    {
                        pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                        if (pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer.enWin == enumWinType.Lose)
                        {
                            if (pp.pv.enPlayType == EnumPlayType.ShowCard)
                            {
                                if (pp != pdDealer)
                                {
                                    //play once
                                    pp.pv.enPlayType = EnumPlayType.EndPlay;
                                    Debug.Log(pp.sName + " : Is EndPlay " + pp.pv.enPlayType.ToString());
                                    pp.SetState();
                                    iBetPlayer = 0;
                                    // The chip count comes from the dealer's iMulti. Example:
                                    // start bet 100 and dealer iMulti 3 give iBetPlayer 300, chip
                                    // delays of 0, d and 2d for d = fTimeWaitDealyTime, and
                                    // iMultiMax 2. With iMulti 0 the loop is skipped and
                                    // iBetPlayer stays 0.
                                    for (int i = 0; i < pdDealer.iMulti; i++)
                                    {
                                        if (i == 0)
                                        {
                                            // Only the first chip sets the sub-bet, to one start
                                            // bet. Later chips call AnimPoolBet with a delay of
                                            // fTimeWaitDealyTime * i.
                                            iBetPlayer += pp.iMoneyStartBet;
                                            pp.SetMoneySubBet(pp.iMoneyStartBet);
                                            pp.ps.pm.AnimSubBet(pdDealer, pp, stSync.fTimeSubBetIn, isDealerGet);
                                        }
                                        else
                                        {
                                            iBetPlayer += pp.iMoneyStartBet;
                                            pp.ps.pm.AnimPoolBet(pdDealer, pp, stSync.fTimeSubBetIn, stSync.fTimeWaitDealyTime * i, pp.iMoneyBet, isDealerGet);
                                        }
                                        if (i > iMultiMax)
                                        {
                                            iMultiMax = i;
                                        }
                                    }
                                    iBetLoad += iBetPlayer;
                                    // The player's money display runs from iMoney down to iMoney -
                                    // iBetPlayer. It is delayed by the largest chip index seen so
                                    // far in this step, which can be below the final iMultiMax.
                                    pp.ps.pm.AnimMoneyBetLoad(pp.iMoney, pp.iMoney - iBetPlayer, stSync.fTimeWaitDealyTime * iMultiMax, pp, false, isDealerGet);
                                }
                            }
                        }
                    }

                    // The dealer's bet pile grows by the total from all losers, starting after the
                    // last chip's delay.
                    pdDealer.ps.pm.AnimMoneyBetLoad(pdDealer.iMoneyBet, pdDealer.iMoneyBet + iBetLoad, stSync.fTimeWaitDealyTime * iMultiMax, pdDealer, true, isDealerGet);
                    // The wait ends fTimeSubBetWait after the last chip lands: that chip starts at
                    // fTimeWaitDealyTime * iMultiMax. Example: delay 0.2 and iMultiMax 2 start it at
                    // 0.4.
                    stSync.TimeWaitSet(stSync.fTimeSubBetIn + stSync.fTimeSubBetWait + (stSync.fTimeWaitDealyTime * iMultiMax));
                    stSync.iComeState = 3;
                }
                break;
            //wait anim lose
            case 3:
                {
                    // Waits out the loser animation, then step 4 arms the fTimeWaitShow pause.
                    if (stSync.TimeWaitUpdate())
                    {
                        stSync.iComeState = 4;
                    }
                }
                break;
            case 4:
                {
                    stSync.TimeWaitSet(stSync.fTimeWaitShow);
                    stSync.iComeState = 5;
                }
                break;
            //check win
            case 5:
                {
                    // When step 1 jumped straight here, no new wait was armed, so this checks the
                    // timer that step 1 already saw finish.
                    if (stSync.TimeWaitUpdate())
                    {
                        // Counts only ShowCard winners. Any nonzero count starts the winner
                        // payout.
                        int iCountWin = 0;
                        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                        {
                            pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                            if (pp.enWin == enumWinType.Win)
                            {
                                if (pp.pv.enPlayType == EnumPlayType.ShowCard)
                                {
                                    iCountWin += 1;
                                }
                            }
                        }
                        if (iCountWin != 0)
                        {
                            stSync.iComeState = 6;
                        }
                        else
                        {
                            Debug.Log("Not Have Win");
                            stSync.iComeState = 8;
                        }
                    }
                }
                break;
            //start multi
            case 6:
                {
                    // Mirrors step 2, but the chip count comes from each winner's own iMulti,
                    // winners keep their play type, and the dealer's pile shrinks by the total.
                    // Example: start bet 50 and iMulti 2 add 100 to iBetLoad.
                    iMultiMax = 0;
                    iBetLoad = 0;
                    isDealerGet = false;
                    foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                    {
                        pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                        if (pp.enWin == enumWinType.Win)
                        {
                            if (pp.pv.enPlayType == EnumPlayType.ShowCard)
                            {
                                if (pp != pdDealer)
                                {
                                    pp.ps.pm.ShowMoneyBet();
                                    iBetPlayer = 0;
                                    for (int i = 0; i < pp.iMulti; i++)
                                    {
                                        if (i == 0)
                                        {
                                            iBetPlayer += pp.iMoneyStartBet;
                                            pp.SetMoneySubBet(pp.iMoneyStartBet);
                                            pp.ps.pm.AnimSubBet(pdDealer, pp, stSync.fTimeSubBetIn, isDealerGet);
                                        }
                                        else
                                        {
                                            iBetPlayer += pp.iMoneyStartBet;
                                            pp.ps.pm.AnimPoolBet(pdDealer, pp, stSync.fTimeSubBetIn, stSync.fTimeWaitDealyTime * i, pp.iMoneyBet, isDealerGet);
                                        }
                                        if (i > iMultiMax)
                                        {
                                            iMultiMax = i;
                                        }
                                    }
                                    iBetLoad += iBetPlayer;
                                }
                            }
                        }
                    }

                    pdDealer.ps.pm.AnimMoneyBetLoad(pdDealer.iMoneyBet, pdDealer.iMoneyBet - iBetLoad, stSync.fTimeWaitDealyTime * iMultiMax, pdDealer, true, isDealerGet);
                    // Same wait formula as the loser phase.
                    stSync.TimeWaitSet(stSync.fTimeSubBetIn + stSync.fTimeSubBetWait + (stSync.fTimeWaitDealyTime * iMultiMax));
                    stSync.iComeState = 7;
                }
                break;
            //wait anim win
            case 7:
                {
                    // After the chip wait, each winning ShowCard non-dealer's sub-bet is animated
                    // into its bet and added to iMoneyBet. The sub-bet itself is zeroed in step 8.
                    if (stSync.TimeWaitUpdate())
                    {
                        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                        {
                            pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                            if (pp.enWin == enumWinType.Win)
                            {
                                if (pp.pv.enPlayType == EnumPlayType.ShowCard)
                                {
                                    if (pp != pdDealer)
                                    {
                                        pp.ps.pm.AnimSubBetToBet(stSync.fTimeSubBetOut);
                                        pp.SetMoneyBet(pp.iMoneyBet + pp.iMoneySubBet);
                                    }
                                }
                            }
                        }

                        stSync.TimeWaitSet(stSync.fTimeSubBetOut);
                        stSync.iComeState = 8;
                    }

                }
                break;
            //move money from bet chip to betmoney
            case 8:
                {
                    // Reached from step 7, or from step 5 when there are no winners. In that
                    // second case no new wait was armed, so the timer step 5 saw finish is checked
                    // again.
                    if (stSync.TimeWaitUpdate())
                    {
                        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                        {
                            pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                            if (pp.enWin == enumWinType.Win)
                            {
                                if (pp.pv.enPlayType == EnumPlayType.ShowCard)
                                {
                                    if (pp != pdDealer)
                                    {
                                        pp.SetMoneySubBet(0);
                                    }
                                }
                            }
                        }
                        stSync.TimeWaitSet(stSync.fTimeBetWait);
                        stSync.iComeState = 9;
                    }
                }
                break;
            //animbet to main
            case 9:
                {
                    if (stSync.TimeWaitUpdate())
                    {
                        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                        {
                            pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                            // Since && binds tighter than ||, this selects any Win, a Draw with
                            // ShowCard at a non-dealer seat, or the dealer seat when isEndGame is
                            // true.
                            if (pp.enWin == enumWinType.Win || (pp.enWin == enumWinType.Draw && pp.pv.enPlayType == EnumPlayType.ShowCard && kvpTemp.Value.position != 10
                                || (kvpTemp.Value.position == 10 && isEndGame)))
                            {
                                pp.ps.pm.AnimBetToMain(stSync.fTimeSubBetOut);
                                // Example: iMoney 1000, iMoneyBet 400 and iMoneyStartBet 100 set
                                // main money to 1300.
                                pp.SetMoneyMain(pp.iMoney + pp.iMoneyBet - pp.iMoneyStartBet);
                            }
                        }

                        stSync.TimeWaitSet(stSync.fTimeBetOut);
                        stSync.iComeState = 10;
                    }

                }
                break;
            //wait now endplay and chip=0
            case 10:
                {
                    if (stSync.TimeWaitUpdate())
                    {
                        foreach (KeyValuePair<string, PlayerValue> kvpTemp in pySync.LocalShowPlayerDict)
                        {
                            pp = pySync.pdPositionList[kvpTemp.Value.position - 1].psPlayer;
                            if (pp.enWin == enumWinType.Win || (pp.enWin == enumWinType.Draw && pp.pv.enPlayType == EnumPlayType.ShowCard && kvpTemp.Value.position != 10
                                || (kvpTemp.Value.position == 10 && isEndGame)))
                            {
                                // Seats picked by the same test as step 9 become EndPlay with a
                                // zero bet.
                                pp.pv.enPlayType = EnumPlayType.EndPlay;
                                pp.SetState();
                                pp.SetMoneyBet(0);
                                Debug.Log(pp.sName + " : Is EndPlay " + pp.pv.enPlayType.ToString());
                            }
                        }
                        stSync.TimeWaitSet(stSync.fTimeBetWait);
                        stSync.iComeState = 11;
                        // The step moves to 11 in the same call, so this RPC with the local name
                        // reaches the master client once per pass through step 10.
                        stSync.photonView.RPC("RPCPFClientGet", PhotonTargets.MasterClient, pySync.sLocalPlayerName);
                    }
                }
                break;
            // Idle end step: no case here moves iComeState away from 11.
            case 11:
                {

                }
                break;
        }
    }

    /// <summary>
    /// Arms the fWaitDealCard3rd countdown and resets isGetThird to false. The local player gets a
    /// choice only when present, with iNumSum at most 3 and a role matching isdealer. A Pok hand
    /// shows only No and keeps isGetThird false; any other hand shows only Yes and sets it true.
    /// Every other case shows No and leaves the Yes button as it was.
    /// </summary>
    public void WaitDealCard3rd(bool isdealer)
    {
        stSync.isGetThird = false;
        stSync.TimeWaitSet(stSync.fWaitDealCard3rd);
        isAnimFinish = false;

        if (pdLocal != null && pdLocal.iNumSum <= 3 && isDealer == isdealer)
        {
            if (pdLocal.enType == enumCardType.Pok)
            {
                stSync.puiWait.SetBtnYesActive(false);
                stSync.puiWait.SetBtnNoActive(true);
                stSync.isGetThird = false;
            }
            else
            {
                stSync.puiWait.SetBtnYesActive(true);
                stSync.puiWait.SetBtnNoActive(false);
                stSync.isGetThird = true;
            }
        }
        else
        {
            stSync.puiWait.SetBtnNoActive(true);
        }
    }
    /// <summary>
    /// The client whose role matches isdealer acts on isGetThird: true requests one card through
    /// we.CallCard(1), and false is passed to Call3rdCard. Clients of the other role always pass
    /// false.
    /// </summary>
    public void DealCard3rd(bool isdealer)
    {
        if (isDealer == isdealer)
        {
            if (stSync.isGetThird)
            {
                stSync.we.CallCard(1);
            }
            else
            {
                stSync.Call3rdCard(stSync.isGetThird);
            }
        }
        else
        {
            stSync.Call3rdCard(false);
        }
    }
}
