/*
 * Plays one round of a dealer-against-players card game as a state machine driven from Update.
 * StateEnter runs an Enter method once whenever ssState differs from the last handled state, and
 * StateUpdate then calls the matching Update method every frame. A round moves through shuffling,
 * seating ten players, fixed bets, a two-card deal, a first check, optional third cards for
 * players and dealer, and final checks. Each check marks shown hands as ended and hands off to the
 * settlement sub-machine in UpdateDealerInComeOutCome, which pays out step by step and then jumps
 * to ssNextState. Waits share one timer, and panel buttons answer the dealer's choices through two
 * state ints.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DemoDeck : MonoBehaviour
{
    [Header("Demo")]
    public List<Sprite> spAvatarList;
    public List<string> sNameList;



    [Header("Initial")]
    public CardDeck cd;
    public PosDeck pd;
    public GameObject playerParent;
    public GameObject pfPlayer;

    public GameObject goBetParent;
    public GameObject pfMoney;




    [Header("Game")]
    public List<PrefabPlayer> playerList;
   
    public PrefabPlayer ppDealer;



    [Header("UI")]
    public GameObject goCheckThirdPanel;
    public GameObject goGetThirdPanel;
    public Button btnGetThirdNo;
    public GameObject goFinishPanel;


    List<int> DeckNumList;





    /// <summary>
    /// Left at its default, the first enum value BuffState, so it differs from the starting Initial
    /// state and the very first frame runs EnterInitial.
    /// </summary>
    SceneState ssBuffState;
    public enum SceneState
    {
        BuffState,
        Initial,
        InitialCard,
        GenUser,
        GetCardPos,
        UserBet,
        DealCard,
        CheckFirst,
        Deal3rdCard,
        DealerCheck3rd,
        CheckSecond,
        DealerGet3rd,
        CheckThird,
        DealerInComeOutCome,
        Finish,
        End
    }
    SceneState ssState = SceneState.Initial;

    float fTimeWait;
    float fTimeWaitMax = 1f;
    Vector2 v2From;
    Vector2 v2To;
    /// <summary>
    /// Ten seats are created and the last one becomes the dealer, so pd.pfPosList, spAvatarList and
    /// sNameList each need at least this many entries.
    /// </summary>
    int iNumPlayer = 10;
    float fDelayTimeCount;
    /// <summary>
    /// Shared between AnimDealCard calls; it only holds the slot chosen by the latest call.
    /// </summary>
    PrefabCard pfCard;
    int iCheckThirdState;
    int iGetThirdState;

    float fTimeWaitShow = 2f;
    float fTimeSubBetIn = 2f;
    float fTimeSubBetWait = 0.5f;
    float fTimeSubBetOut = 1f;
    float fTimeBetWait = 0.5f;
    float fTimeBetOut = 1f;
    float fTimeWaitDealyTime = 0.3f;
    int iComeState;
    int iMulti = 3;
    int iAllBet;
    int iMultiMax;
    int iBetLoad;
    int iBetPlayer;
    bool isDealerGet;

    /// <summary>
    /// Where the settlement sub-machine jumps once its last step finishes: Finish, Deal3rdCard or
    /// DealerGet3rd.
    /// </summary>
    SceneState ssNextState;
    /// <summary>
    /// Players whose hands were just shown and newly marked ended; only they are paid out or
    /// charged in the current settlement.
    /// </summary>
    List<PrefabPlayer> ppToEndList;
    List<PrefabPlayer> ppAliveList;



    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Enter runs before Update in the same frame, so a state's first Update already sees the
        // timer and flags its Enter method set.
        StateEnter();
        StateUpdate();
    }

    void StateEnter()
    {
        if (ssBuffState != ssState)
        {
            ssBuffState = ssState;
            switch (ssState)
            {
                case SceneState.Initial:
                    EnterInitial();
                    break;
                case SceneState.InitialCard:
                    EnterInitialCard();
                    break;
                case SceneState.GenUser:
                    EnterGenUser();
                    break;
                case SceneState.UserBet:
                    EnterUserBet();
                    break;
                case SceneState.DealCard:
                    EnterDealCard();
                    break;
                case SceneState.CheckFirst:
                    EnterCheckFirst();
                    break;
                case SceneState.Deal3rdCard:
                    EnterDeal3rdCard();
                    break;
                case SceneState.DealerCheck3rd:
                    EnterDealerCheck3rd();
                    break;
                case SceneState.CheckSecond:
                    EnterCheckSecond();
                    break;
                case SceneState.DealerGet3rd:
                    EnterDealerGet3rd();
                    break;
                case SceneState.CheckThird:
                    EnterCheckThird();
                    break;
                case SceneState.DealerInComeOutCome:
                    EnterDealerInComeOutCome();
                    break;
                case SceneState.Finish:
                    EnterFinish();
                    break;

            }
        }
    }

    void StateUpdate()
    {
        switch (ssState)
        {
            case SceneState.GenUser:
                UpdateGenUser();
                break;

            case SceneState.UserBet:
                UpdateUserBet();
                break;

            case SceneState.DealCard:
                UpdateDealCard();
                break;
            case SceneState.Deal3rdCard:
                UpdateDeal3rdCard();
                break;
            case SceneState.DealerCheck3rd:
                UpdateDealerCheck3rd();
                break;

            case SceneState.DealerGet3rd:
                UpdateDealerGet3rd();
                break;

            case SceneState.DealerInComeOutCome:
                UpdateDealerInComeOutCome();
                break;

        }
    }



    // Function

    public void TimeWaitSet(float fTime)
    {
        // Restarts the one shared timer; a later TimeWaitSet anywhere replaces whatever wait was
        // running.
        fTimeWait = 0;
        fTimeWaitMax = fTime;
    }

    /// <summary>
    /// Adds this frame's time and returns true on the frame the total reaches fTimeWaitMax,
    /// resetting to zero so a further call would start another wait of the same length.
    /// </summary>
    public bool TimeWaitUpdate()
    {
        bool isTim = false;
        fTimeWait += Time.deltaTime;
        if (fTimeWait >= fTimeWaitMax)
        {
            isTim = true;
            fTimeWait = 0;
        }
        return isTim;
    }

    #region OnEnter

    public void EnterInitial()
    {
        ssState = SceneState.InitialCard;
    }

    public void EnterInitialCard()
    {
        // Every round reshuffles a fresh copy of CardDeck's index list; dealt cards are removed
        // from this copy only.
        DeckNumList = FnClearDeck();
        FnGetCardPos();
        ssState = SceneState.GenUser;
    }

    public void FnGetCardPos()
    {
        // Turns all three card slots of every seat face down with the card-back sprite before
        // anything is dealt.
        foreach (PrefabPosition pp in pd.pfPosList)
        {
            pp.pcp.pfCard1.InitialCard(cd.CardBack);
            pp.pcp.pfCard2.InitialCard(cd.CardBack);
            pp.pcp.pfCard3.InitialCard(cd.CardBack);
        }
    }

    public List<int> FnClearDeck()
    {
        List<int> listBuff = new List<int>(cd.DeckNumList.ToArray()); ;
        List<int> listNew = new List<int>();

        while (listBuff.Count > 0)
        {
            int iRan = Random.Range(0, listBuff.Count);
            listNew.Add(listBuff[iRan]);
            listBuff.RemoveAt(iRan);
        }

        return listNew;
    }


    public void EnterGenUser()
    {
        // Working copies let each drawn avatar and name be removed, so no two players share either
        // one.
        List<Sprite> spBuffList = new List<Sprite>(spAvatarList.ToArray());
        List<string> sBuffList = new List<string>(sNameList.ToArray());

        playerList = new List<PrefabPlayer>();
        for (int i = 0; i < iNumPlayer; i++)
        {
            GameObject goClone = Instantiate(pfPlayer, Vector3.zero, Quaternion.identity);
            goClone.transform.parent = playerParent.transform;

            PrefabPlayer ppClone = goClone.GetComponent<PrefabPlayer>();


            int iBuffSp = Random.Range(0, spBuffList.Count);
            int iBuffS = Random.Range(0, sBuffList.Count);
            // Range 1 to 200 inclusive, times 100,000, gives starting money from 100,000 up to
            // 20,000,000.
            int iBuffI = Random.Range(1, 200 + 1);

            ppClone.Initial(pd.pfPosList[i],spBuffList[iBuffSp], sBuffList[iBuffS], iBuffI * 100000);


            playerList.Add(ppClone);

            spBuffList.RemoveAt(iBuffSp);
            sBuffList.RemoveAt(iBuffS);
        }


        // The dealer is a fixed seat, the tenth created, and takes part in every loop over
        // playerList.
        ppDealer = playerList[9];


        TimeWaitSet(2f);
    }

    public void UpdateGenUser()
    {
        if (TimeWaitUpdate())
        {
            ssState = SceneState.UserBet;
        }
    }

    public void EnterUserBet()
    {
        foreach (PrefabPlayer player in playerList)
        {
            // The dealer bets nothing; every other player stakes a flat 100,000.
            if (player == ppDealer)
            {
                player.SetBet(0);
            }
            else
            {
                player.SetBet(100000);
            }

        }
        TimeWaitSet(2f);
    }

    public void UpdateUserBet()
    {
        if (TimeWaitUpdate())
        {
            ssState = SceneState.DealCard;
        }
    }

    public void EnterDealCard()
    {
        // Delays grow by 0.1 s per card across both passes, so ten players get first cards at 0 to
        // 0.9 s and second cards at 1.0 to 1.9 s, and the state waits about 3 s before checking.
        fDelayTimeCount = 0f;
        foreach (PrefabPlayer player in playerList)
        {
            AnimDealCard(player, 1, fDelayTimeCount);
            fDelayTimeCount += 0.1f;
        }
        foreach (PrefabPlayer player in playerList)
        {
            AnimDealCard(player, 2, fDelayTimeCount);
            fDelayTimeCount += 0.1f;
        }

        TimeWaitSet(fDelayTimeCount + 1f);
    }

    /// <summary>
    /// Callers pass 1, 2 or 3; the value selects the seat's card slot and becomes the player's card
    /// count before a card is drawn into that slot and its deal animation starts from the dealer.
    /// </summary>
    public void AnimDealCard(PrefabPlayer pp, int iCard, float fDelay)
    {
        switch (iCard)
        {
            case 1:
                pp.iCardCount = 1;
                pfCard = pp.ps.pcp.pfCard1;
                break;
            case 2:
                pp.iCardCount = 2;
                pfCard = pp.ps.pcp.pfCard2;
                break;
            case 3:
                pp.iCardCount = 3;
                pfCard = pp.ps.pcp.pfCard3;
                break;
        }

        FnDealSetCard(pfCard);
        pp.ps.pcp.AnimDealCard(ppDealer,pp,iCard,fDelay);
    }

    public void UpdateDealCard()
    {
        if (TimeWaitUpdate())
        {
            ssState = SceneState.CheckFirst;
        }
    }

    public void FnDealSetCard(PrefabCard pc)
    {
        // Draws from a random remaining position, then removes it, so no card index can be dealt
        // twice in one round.
        int iRan = Random.Range(0, DeckNumList.Count);
        int iDeckNum = DeckNumList[iRan];
        Sprite spCard = cd.DeckList[DeckNumList[iRan]];
        pc.SetCard(iDeckNum, spCard);
        DeckNumList.RemoveAt(iRan);
    }


    public void EnterCheckFirst()
    {
        // Hands and win results must be current before enType is read below.
        CheckCalCardAndCalWin();

        // A dealer Pok ends the round at once: every hand is shown, every player including the
        // dealer is settled, and play then goes to Finish.
        if (ppDealer.enType == enumCardType.Pok)
        {
            foreach (PrefabPlayer player in playerList)
            {
                player.ShowCard();
            }
            CheckToEndPlayer(true);
            ssNextState = SceneState.Finish;
            ssState = SceneState.DealerInComeOutCome;
        }
        else
        {
            // Otherwise only players holding Pok are shown and settled now; the rest carry on to
            // the third-card deal after settlement.
            bool isDealerHaveNext = false;
            foreach (PrefabPlayer player in playerList)
            {
                if (player != ppDealer)
                {
                    if (player.enType == enumCardType.Pok)
                    {
                        isDealerHaveNext = true;
                    }
                }
            }
            if (isDealerHaveNext)
            {
                foreach (PrefabPlayer player in playerList)
                {
                    if (player.enType == enumCardType.Pok)
                    {
                        player.ShowCard();
                    }
                }
                CheckToEndPlayer(false);

                ssNextState = SceneState.Deal3rdCard;
                ssState = SceneState.DealerInComeOutCome;
            }
            else
            {
                // With no Pok anywhere, settlement is skipped and play goes straight to third
                // cards.
                ssState = SceneState.Deal3rdCard;
            }
        }
    }

    /// <summary>
    /// Marks shown, not-yet-ended players as ended and collects them in ppToEndList; the isEnd flag
    /// keeps any player from being settled twice across the round's several checks. The dealer
    /// joins only when isHaveDealer is true.
    /// </summary>
    public void CheckToEndPlayer(bool isHaveDealer)
    {
        ppToEndList = new List<PrefabPlayer>();
        foreach (PrefabPlayer player in playerList)
        {
            if (player != ppDealer || isHaveDealer)
            {
                if (!player.isEnd && player.isShow)
                {
                    player.isEnd = true;
                    ppToEndList.Add(player);
                }
            }
        }

    }

    /// <summary>
    /// All hands are scored first because CalWin compares each player against the dealer's result,
    /// which the first loop must already have computed.
    /// </summary>
    public void CheckCalCardAndCalWin()
    {
        foreach (PrefabPlayer pp in playerList)
        {
            ToolCalCard.CalCard(pp);
        }

        foreach (PrefabPlayer pp in playerList)
        {
            ToolCalCard.CalWin(ppDealer, pp);
        }

    }

    public void EnterCheckSecond()
    {
        CheckCalCardAndCalWin();

        // The dealer's hand was already shown when entering DealerCheck3rd, so here only
        // non-dealers who drew a third card are revealed and settled.
        foreach (PrefabPlayer player in playerList)
        {
            if (player != ppDealer)
            {
                if (player.iCardCount == 3)
                {
                    player.ShowCard();
                }
            }
        }

        CheckToEndPlayer(false);
        Debug.Log("Second");

        // After these players are settled, the dealer still gets the choice of a third card.
        ssNextState = SceneState.DealerGet3rd;
        ssState = SceneState.DealerInComeOutCome;

    }

    /// <summary>
    /// The final check reveals everyone and settles every remaining player, the dealer included,
    /// before the round finishes.
    /// </summary>
    public void EnterCheckThird()
    {
        CheckCalCardAndCalWin();

        foreach (PrefabPlayer player in playerList)
        {
            player.ShowCard();
        }

        CheckToEndPlayer(true);
        Debug.Log("Third");
        ssNextState = SceneState.Finish;
        ssState = SceneState.DealerInComeOutCome;
    }

    public void EnterDeal3rdCard()
    {
        fDelayTimeCount = 0f;
        foreach (PrefabPlayer player in playerList)
        {
            // Not Dealer && not over
            if (player != ppDealer && !player.isEnd)
            {
                // Each still-open player's own rule decides whether a third card is drawn; only
                // drawn cards advance the delay, so the wait set below covers just those
                // animations.
                if (player.CalGet3rdCard())
                {
                    FnDealSetCard(player.ps.pcp.pfCard3);
                    player.iCardCount = 3;
                    player.ps.pcp.AnimDealCard(ppDealer,player, 3, fDelayTimeCount);
                    fDelayTimeCount += 0.1f;
                }
            }
        }

        TimeWaitSet(fDelayTimeCount + 1f);
    }

    public void UpdateDeal3rdCard()
    {
        if (TimeWaitUpdate())
        {
            bool isCheck = false;
            foreach (PrefabPlayer player in playerList)
            {
                if (player.iCardCount == 3)
                {
                    isCheck = true;
                }
            }

            // The dealer may check three-card players early only when at least one has three cards
            // and the dealer's sum is above 3; otherwise the dealer's own third-card choice comes
            // next.
            if (isCheck && ppDealer.iNumSum > 3)
            {
                ssState = SceneState.DealerCheck3rd;
            }
            else
            {
                ssState = SceneState.DealerGet3rd;
            }


        }
    }

    public void EnterDealerCheck3rd()
    {
        ppDealer.ShowCard();
        goCheckThirdPanel.SetActive(true);
        iCheckThirdState = 0;
    }
    /// <summary>
    /// Waits with state 0 until a panel button sets 1, which checks the three-card players, or 2,
    /// which skips to the dealer's draw.
    /// </summary>
    public void UpdateDealerCheck3rd()
    {
        switch (iCheckThirdState)
        {
            case 1:
                ssState = SceneState.CheckSecond;
                break;

            case 2:
                ssState = SceneState.DealerGet3rd;
                break;
        }
    }
    public void FnClickCheck3rdYes()
    {
        goCheckThirdPanel.SetActive(false);
        iCheckThirdState = 1;
    }
    public void FnClickCheck3rdNo()
    {
        goCheckThirdPanel.SetActive(false);
        iCheckThirdState = 2;
    }



    public void EnterDealerGet3rd()
    {
        ppDealer.ShowCard();
        goGetThirdPanel.SetActive(true);
        // The No button works only when the dealer's sum is above 3, so a dealer at 3 or below has
        // to press Yes and draw.
        if (ppDealer.iNumSum > 3)
        {
            btnGetThirdNo.interactable = true;
        }
        else
        {
            btnGetThirdNo.interactable = false;
        }
        iGetThirdState = 0;
    }

    public void UpdateDealerGet3rd()
    {
        switch (iGetThirdState)
        {
            // Deals the dealer's third card face up, then moves to state 3 to wait out the
            // animation before the final check.
            case 1:
                fDelayTimeCount = 0f;
                FnDealSetCard(ppDealer.ps.pcp.pfCard3);
                ppDealer.iCardCount = 3;
                ppDealer.ps.pcp.AnimDealCard(ppDealer,ppDealer, 3, fDelayTimeCount);
                ppDealer.ps.pcp.pfCard3.ShowCard();
                fDelayTimeCount += 0.1f;
                iGetThirdState = 3;
                TimeWaitSet(fDelayTimeCount + 1f);
                break;

            case 2:
                ssState = SceneState.CheckThird;
                break;

            // Also reached directly from FnClickGet3rdNo, in which case it waits on whatever timer
            // length was set last.
            case 3:
                if (TimeWaitUpdate())
                {
                    ssState = SceneState.CheckThird;
                }
                break;
        }
    }
    public void FnClickGet3rdYes()
    {
        goGetThirdPanel.SetActive(false);
        iGetThirdState = 1;
    }
    public void FnClickGet3rdNo()
    {
        goGetThirdPanel.SetActive(false);
        iGetThirdState = 3;
    }

    public void EnterDealerInComeOutCome()
    {
        foreach (PrefabPlayer player in ppToEndList)
        {
            Debug.Log(player.name + " isEnd:" + player.isEnd + " isShow:" + player.isShow + " Score:" + player.iNumCal + " " + player.enType + "," + player.enWin);
        }
        // Time ShowCardToCount
        TimeWaitSet(fTimeWaitShow);
        // State 1 waits the show time, then settles losers first (states 2 to 5) and winners after
        // (6 to 8), followed by returning stakes (9 to 10) and the jump to ssNextState in 11.
        iComeState = 1;
    }

    public void UpdateDealerInComeOutCome()
    {
        switch (iComeState)
        {
            case 1:
                if (TimeWaitUpdate())
                {
                    bool isCheckHaveLose = false;
                    foreach (PrefabPlayer player in ppToEndList)
                    {
                        if (player.enWin == enumWinType.Lose)
                        {
                            isCheckHaveLose = true;
                        }
                    }
                    // Without a loser the collection steps are skipped and winners are paid
                    // straight away.
                    if (isCheckHaveLose)
                    {
                        iComeState = 2;
                    }
                    else
                    {
                        Debug.Log("Not Have Lost");
                        iComeState = 6;
                    }
                }
                break;

            case 2:
                iMultiMax = 0;
                iBetLoad = 0;
                isDealerGet = true;
                foreach (PrefabPlayer player in ppToEndList)
                {
                    if (player.enWin == enumWinType.Lose)
                    {
                        if (player != ppDealer)
                        {
                            iBetPlayer = 0;
                            // A loser pays their bet once per unit of the dealer's multiplier: the
                            // first unit animates as the sub-bet and each extra one as a pool bet
                            // delayed 0.3 s per step. With dealer multiplier 2 and two losers
                            // betting 100,000, each pays 200,000 and iBetLoad reaches 400,000.
                            for (int i = 0; i < ppDealer.iMulti; i++)
                            {
                                if (i == 0)
                                {
                                    iBetPlayer += player.iMoneyBet;
                                    player.SetMoneySubBet(player.iMoneyBet);
                                    player.ps.pmp.AnimSubBet(ppDealer, player, fTimeSubBetIn, isDealerGet);
                                }
                                else
                                {
                                    iBetPlayer += player.iMoneyBet;
                                    player.ps.pmp.AnimPoolBet(ppDealer, player, fTimeSubBetIn, fTimeWaitDealyTime * i, player.iMoneyBet, isDealerGet);
                                }
                                // iMultiMax ends as the largest extra-unit step across all losers,
                                // so the wait below lasts until the latest animation finishes.
                                if (i > iMultiMax)
                                {
                                    iMultiMax = i;
                                }
                            }
                            iBetLoad += iBetPlayer;
                            // The payment already holds the stake. A balance of 1,000,000 with
                            // bet 100,000 at multiplier 2 heads to 800,000.
                            player.ps.pmp.AnimMoneyBetLoad(player.iMoney, player.iMoney - iBetPlayer, fTimeWaitDealyTime * iMultiMax,player, false, isDealerGet);
                        }
                    }
                }
                // The dealer's shown bet grows by the total collected from every loser in this
                // settlement.
                ppDealer.ps.pmp.AnimMoneyBetLoad(ppDealer.iMoneyBet, ppDealer.iMoneyBet + iBetLoad, fTimeWaitDealyTime * iMultiMax, ppDealer, true, isDealerGet);
                // With iMultiMax 2 this waits 2 + 0.5 + (0.3 * 2) = 3.1 seconds.
                TimeWaitSet(fTimeSubBetIn + fTimeSubBetWait + (fTimeWaitDealyTime * iMultiMax));
                iComeState = 3;
                break;
            case 3:
                if (TimeWaitUpdate())
                {
                    iComeState = 4;
                }
                break;
            case 4:
                TimeWaitSet(fTimeWaitShow);
                iComeState = 5;
                break;
            case 5:
                if (TimeWaitUpdate())
                {
                    int iHaveWin = 0;
                    foreach (PrefabPlayer player in ppToEndList)
                    {
                        if (player.enWin == enumWinType.Win)
                        {
                            iHaveWin++;
                        }
                    }
                    // Without winners the payout steps 6 and 7 are skipped.
                    if (iHaveWin != 0)
                    {
                        iComeState = 6;
                    }
                    else
                    {
                        Debug.Log("Not Have Win");
                        iComeState = 8;
                    }
                }
                break;
            case 6:
                iMultiMax = 0;
                iBetLoad = 0;
                isDealerGet = false;
                foreach (PrefabPlayer player in ppToEndList)
                {
                    if (player.enWin == enumWinType.Win)
                    {
                        if (player != ppDealer)
                        {
                            player.ps.pmp.ShowMoneyBet();
                            iBetPlayer = 0;
                            // Winners are paid by their own multiplier, unlike losers, who pay by
                            // the dealer's.
                            for (int i = 0; i < player.iMulti; i++)
                            {
                                if (i == 0)
                                {
                                    iBetPlayer += player.iMoneyBet;
                                    player.SetMoneySubBet(player.iMoneyBet);
                                    player.ps.pmp.AnimSubBet(ppDealer, player, fTimeSubBetIn, isDealerGet);
                                }
                                else
                                {
                                    iBetPlayer += player.iMoneyBet;
                                    player.ps.pmp.AnimPoolBet(ppDealer, player, fTimeSubBetIn, fTimeWaitDealyTime * i, player.iMoneyBet, isDealerGet);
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
                // The dealer's shown bet drops by the total paid out to winners.
                ppDealer.ps.pmp.AnimMoneyBetLoad(ppDealer.iMoneyBet, ppDealer.iMoneyBet - iBetLoad, fTimeWaitDealyTime * iMultiMax, ppDealer, true, isDealerGet);
                TimeWaitSet(fTimeSubBetIn + fTimeSubBetWait + (fTimeWaitDealyTime * iMultiMax));
                iComeState = 7;
                break;
            case 7:
                if (TimeWaitUpdate())
                {
                    foreach (PrefabPlayer player in ppToEndList)
                    {
                        if (player.enWin == enumWinType.Win)
                        {
                            if (player != ppDealer)
                            {
                                player.ps.pmp.AnimSubBetToBet(fTimeSubBetOut);
                                // The winnings held as the sub-bet are merged into the bet here,
                                // and state 8 then clears the sub-bet.
                                player.SetMoneyBet(player.iMoneyBet + player.iMoneySubBet);
                            }
                        }
                    }
                    TimeWaitSet(fTimeSubBetOut);
                    iComeState = 8;
                }
                break;
            case 8:
                if (TimeWaitUpdate())
                {
                    foreach (PrefabPlayer player in ppToEndList)
                    {
                        if (player.enWin == enumWinType.Win)
                        {
                            if (player != ppDealer)
                            {
                                player.SetMoneySubBet(0);
                            }
                        }
                    }
                    TimeWaitSet(fTimeBetWait);
                    iComeState = 9;

                }
                break;
            case 9:
                if (TimeWaitUpdate())
                {

                    foreach (PrefabPlayer player in ppToEndList)
                    {
                        // Any result other than Lose gets its bet back to the main balance; losers
                        // get nothing back. The stake never left iMoney, so only the rest is added.
                        if (player.enWin != enumWinType.Lose)
                        {
                            player.ps.pmp.AnimBetToMain(fTimeSubBetOut);
                            player.SetMoneyMain(player.iMoney + player.iMoneyBet - player.iMoneyStartBet);
                        }
                    }

                    TimeWaitSet(fTimeBetOut);
                    iComeState = 10;
                }
                break;
            case 10:
                if (TimeWaitUpdate())
                {
                    foreach (PrefabPlayer player in ppToEndList)
                    {
                        // Bets are zeroed only for players who got them back in state 9; losers'
                        // bets are not touched here.
                        if (player.enWin != enumWinType.Lose)
                        {
                            player.SetMoneyBet(0);
                        }
                    }
                    TimeWaitSet(fTimeBetWait);
                    iComeState = 11;
                }
                break;
            case 11:

                if (ssNextState == SceneState.Finish)
                {
                    Debug.Log("Finish");
                }

                iComeState = 0;
                // Resetting iComeState to 0 leaves the sub-machine idle until
                // EnterDealerInComeOutCome starts it again at 1.
                ssState = ssNextState;

                break;
        }
    }


    public void EnterFinish()
    {
        goFinishPanel.SetActive(true);
    }

    public void FnClickFinish()
    {
        // Reloads the scene by name to begin a new round from the Initial state.
        SceneManager.LoadScene("ProtoScene01");
    }






    #endregion OnEnter
}
