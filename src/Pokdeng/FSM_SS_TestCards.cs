/*
 * Settles the round's results for groups of non-dealer hands through cloud script calls and
 * broadcasts them to every client. SS_Test3Card picks hands that show three cards and targets
 * AskDealerCallCard. SS_TestAllCard picks every unresolved playing hand and targets CloseGame.
 * SS_TestPokCard reads the stored pok result and either picks hands or sets another state
 * directly. On the master client, DoTestCard builds "playfabID_hand" ids for CallResult, which
 * fetches one result per hand; PackNewResult adds the dealer's balance and hand, and
 * BroadcastResult sends the processed report by RPC. A timeout reruns DoTestCard, and the _loop
 * counter lets only the newest run's replies count.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Pokdeng.FSM;

using PlayFab;
using PlayFab.ClientModels;

namespace Pokdeng
{
    /// <summary>
    /// OnEnter must run before OnUpdate has anything to tick: it creates and arms the retry timer
    /// and resets the fill input.
    /// </summary>
    [System.Serializable]
    public class SS_Test3Card
    {
        #region data
        /// <summary>
        /// Maps the seconds elapsed since OnEnter, held in _curve, to the fill shown in MainTextUI
        /// while waiting.
        /// </summary>
        public AnimationCurve waitingCurve;
        public float TimeoutLimit = 12f;

        protected MyTimeout timeout;
        /// <summary>
        /// The running CallResult coroutine is kept so that a new DoTestCard can stop the old one
        /// before starting another.
        /// </summary>
        protected Coroutine c_call_result;
        /// <summary>
        /// Run counter: each CallResult run takes ++_loop as its own number, and its replies are
        /// packed only while that number is still the latest.
        /// </summary>
        protected int _loop;

        protected float _curve;
        #endregion

        #region state
        public virtual void OnEnter()
        {
            _curve = 0f;
            MainTextUI.SetText = TextData.waiting_for_calculate_result;
            // DoTestCard runs before the timer is armed; only the master client sends requests,
            // and other clients just animate.
            DoTestCard();

            if (timeout == null)
            {
                timeout = new MyTimeout();
            }
            // The timer's callback, OnTimeout, calls DoTestCard again; with the default
            // TimeoutLimit of 12 it fires after 12 + 6 = 18 seconds.
            timeout.Reset(TimeoutLimit+6, OnTimeout);
        }
        /// <summary>
        /// Selects hands that are not the dealer's, show exactly three cards, have no result yet
        /// and are still playing, and passes their ids to CallResult with AskDealerCallCard as the
        /// next state.
        /// </summary>
        protected virtual void DoTestCard()
        {
            if (PokdengMain.IsMine)
            {
                // testing all cards (with handcount >= 3)
                List<PokdengHand> list = PokdengMain.Hands.FindAll((PokdengHand h) => { return !h.IsDealerHand && h.cardCountByGraphics == 3 && !h.isResult && h.IsPlaying; });
                List<string> hand_ids = new List<string>();
                for (int i = 0; i < list.Count; ++i)
                {
                    // The id joins the PlayFab id and the hand index with an underscore, so hand 1
                    // of player "P" becomes "P_1".
                    hand_ids.Add(list[i].playfabID + "_" + list[i].hand);
                }

                // get result
                if (c_call_result != null) PokdengMain.Singleton.StopCoroutine(c_call_result);
                // Stopping the previous coroutine halts its request loop, but a reply already in
                // flight can still call back; the _loop check in CallResult discards it.
                c_call_result = PokdengMain.Singleton.StartCoroutine(CallResult(hand_ids, PokdengMain.State.AskDealerCallCard));
            }
        }
        /// <summary>
        /// Retry path: DoTestCard rebuilds the hand list and restarts CallResult, which bumps _loop
        /// so that replies from the abandoned attempt are ignored.
        /// </summary>
        protected virtual void OnTimeout()
        {
            Debug.Log("timeout: result 3 cards");
            DoTestCard();
        }

        /// <summary>
        /// _curve counts seconds since OnEnter, so 1.5 seconds in, the fill is waitingCurve
        /// evaluated at 1.5.
        /// </summary>
        public void OnUpdate()
        {
            if (timeout != null)
            {
                timeout.Update();
            }

            // anim wait for card ---------------------
            _curve += Time.deltaTime;
            MainTextUI.Fill = waitingCurve.Evaluate(_curve);
        }
        #endregion

        #region StateCoroutine
        /// <summary>
        /// Requests results one hand at a time, and each GetResult call is awaited until its
        /// success or error callback runs before the next is sent. An empty list skips the cloud
        /// entirely: on the master it moves straight to to_state, and nothing is broadcast.
        /// </summary>
        protected IEnumerator CallResult(List<string> list, PokdengMain.State to_state)
        {
            Debug.Log("call result list; " + ArrayTestHelper.ArrayToString(list.ToArray(), "_"));
            if (list.Count <= 0)
            {
                if (PokdengMain.IsMine)
                    PokdengMain.Singleton.gameState = to_state;
            }
            else
            {
                // Dealer data is blanked when the target is CallCard; in this file only
                // SS_TestPokCard passes that state, while the other two classes keep the dealer's
                // hand.
                bool ignore_dealer_data = to_state == PokdengMain.State.CallCard;
                List<S_Result.ResultEntry> reports = new List<S_Result.ResultEntry>();
                // count tallies non-null replies, and loop snapshots this run's number after
                // incrementing the shared _loop.
                int count = 0, loop = ++_loop;
                foreach (string item in list)
                {
                    bool is_done = false;
                    PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() // get result
                        {
                            FunctionName = "GetResult",
                            FunctionParameter = new S_Result.GetResultInput() { dealer = PokdengHand.Dealer.playfabID, playerList = new string[] { item } },
                            GeneratePlayStreamEvent = true
                        },
                        (ExecuteCloudScriptResult r) => {
                            is_done = true;
                            if (r.FunctionResult != null) count++;
                            Debug.Log(count + " result: " + r.FunctionResult);
                            if (r.FunctionResult != null)
                            {
                                // The reply text is parsed with JsonUtility, and its result array
                                // is appended to reports, which all requests of this run share.
                                S_Result.GetResult get_result = JsonUtility.FromJson<S_Result.GetResult>(r.FunctionResult.ToString());
                                reports.AddRange(get_result.result);
                                // Packing starts only when every request of the latest loop has
                                // returned a non-null result; a failed or empty reply leaves count
                                // short, and the timeout retry starts over.
                                if (count == list.Count && loop == _loop)
                                {
                                    PackNewResult(reports, ignore_dealer_data, to_state);
                                }
                            }
                        },
                        (PlayFabError e) => {
                            Debug.LogError("GetResult: " + e);
                            is_done = true;
                        });

                    // Yielding once per frame until the callback runs keeps the requests
                    // sequential, so reports fill in list order.
                    while (!is_done)
                    {
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the dealer's balance and hand with the "aaaa" cloud script for this room's
        /// shared group. It merges them with the collected player reports and passes the combined
        /// GetResult to BroadcastResult. An error only logs, leaving the retry timer to start a new
        /// run.
        /// </summary>
        protected void PackNewResult(List<S_Result.ResultEntry> reports, bool ignore_dealer_data, PokdengMain.State to_state)
        {
            // get new result from cloud
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() // get result
                {
                    FunctionName = "aaaa",
                    FunctionParameter = new S_Result.WhoPokInput(){ SharedGroupId = PokdengMain.Singleton.groupID  },
                    GeneratePlayStreamEvent = true
                },
                (ExecuteCloudScriptResult result) => {
                    Debug.Log("dealer: " + result.FunctionResult);
                    S_Result.DealerResult dealer_result = JsonUtility.FromJson<S_Result.DealerResult>(result.FunctionResult.ToString());
                    S_Result.GetResult report = new S_Result.GetResult() { dealer_bal = dealer_result.balance, result = reports.ToArray() };
                    report.dealer_hand = new PokdengHand.CurrentHand();
                    report.dealer_hand.Set(dealer_result.hand);
                    BroadcastResult(report, ignore_dealer_data, to_state);
                },
                (PlayFabError error) => {
                    Debug.LogError("aaaa: " + error);
                });
        }

        /// <summary>
        /// Turns the raw report into a ProcessedResult with one entry per player report, tags it
        /// with to_state as an int, and sends it as JSON to every client, this one included,
        /// through the RpcGotResult RPC.
        /// </summary>
        protected void BroadcastResult(S_Result.GetResult report, bool ignore_dealer_data, PokdengMain.State to_state)
        {
            Debug.Log("broadcast: " + report);

            PokdengHand dealer = PokdengHand.Dealer;
            S_Result.ProcessedResult processed = new S_Result.ProcessedResult(report.result.Length);
            processed.nextState = (int)to_state;
            if (ignore_dealer_data)
            {
                // When dealer data is ignored, both dealer hand slots are set to -1 instead of
                // copying the report's dealer hand.
                processed.dealer_hand = new PokdengHand.CurrentHand() { Hand1 = -1, Hand2 = -1 };
            }
            else
            {
                processed.dealer_hand.Set(report.dealer_hand);
            }

            // CalculateResult
            for (int i = 0; i < report.result.Length; ++i)
            {
                // Each entry is built from the player's report, the dealer's balance and
                // PokdengHand, the player's hand and the dealer hand chosen above, so blanked
                // dealer data reaches every entry.
                processed.result[i] = new S_Result.ProcessedResultEntry(report.result[i], report.dealer_bal, dealer, report.result[i].GetHand(), processed.dealer_hand);
            }

            // broadcast the result to everyone
            PokdengMain.Singleton.photonView.RPC("RpcGotResult", PhotonTargets.All, JsonUtility.ToJson(processed));
        }
        #endregion
    }

    /// <summary>
    /// Same flow as SS_Test3Card, but it selects every non-dealer hand still playing without a
    /// result, whatever its card count, and targets CloseGame.
    /// </summary>
    [System.Serializable]
    public class SS_TestAllCard : SS_Test3Card
    {
        protected override void DoTestCard()
        {
            if (PokdengMain.IsMine)
            {
                // testing all cards
                List<PokdengHand> list = PokdengMain.Hands.FindAll((PokdengHand h) => { return !h.IsDealerHand  && !h.isResult && h.IsPlaying; });
                List<string> hand_ids = new List<string>();
                for (int i = 0; i < list.Count; ++i)
                {
                    hand_ids.Add(list[i].playfabID + "_" + list[i].hand);
                }

                // get result
                if (c_call_result != null) PokdengMain.Singleton.StopCoroutine(c_call_result);
                c_call_result = PokdengMain.Singleton.StartCoroutine(CallResult(hand_ids, PokdengMain.State.CloseGame));
            }
        }

        protected override void OnTimeout()
        {
            // The log text tells the timeouts of the three classes apart.
            Debug.Log("timeout: result all cards");
            DoTestCard();
        }
    }

    /// <summary>
    /// Uses PokdengMain.Singleton.pokResult to choose between two outcomes: broadcast results for
    /// the non-dealer pok hands with CallCard as the next state, or set the game state directly.
    /// </summary>
    [System.Serializable]
    public class SS_TestPokCard : SS_Test3Card
    {
        /// <summary>
        /// Repeats the base OnEnter step for step; only the overridden DoTestCard differs.
        /// </summary>
        public override void OnEnter()
        {
            _curve = 0f;
            MainTextUI.SetText = TextData.waiting_for_calculate_result;
            DoTestCard();

            if (timeout == null)
            {
                timeout = new MyTimeout();
            }
            timeout.Reset(TimeoutLimit+6, OnTimeout);
        }
        protected override void DoTestCard()
        {
            if (PokdengMain.IsMine)
            {
                // testing pok cards
                if (string.IsNullOrEmpty(PokdengMain.Singleton.pokResult))
                {
                    // With no pok data on record, it goes straight to CallCard and broadcasts
                    // nothing.
                    PokdengMain.Singleton.gameState = next_state;
                }
                else
                {
                    Debug.Log(PokdengMain.Singleton.pokResult);
                    S_Result.WhoPokResult result = JsonUtility.FromJson<S_Result.WhoPokResult>(PokdengMain.Singleton.pokResult);
                    // Unpack fills result.unpacked, which Process reads; if Process returns false,
                    // the state also goes straight to CallCard.
                    result.Unpack();
                    S_Result.ProcessedWhoPok p_result = new S_Result.ProcessedWhoPok();
                    if (p_result.Process(result.unpacked))
                    {
                        // Fast mode is judged on all pok view ids, the dealer's included, before
                        // the dealer is filtered out of the id list.
                        bool should_use_pok_fast_mode = IsPokFastGame(p_result.viewIDs);

                        // get list
                        List<string> hand_ids = new List<string>();
                        if (p_result.viewIDs.Length > 0)  // some people got pok
                        {
                            for (int i = 0; i < p_result.viewIDs.Length; ++i)
                            {
                                // View ids are resolved to hands through PhotonView.Find; the
                                // dealer's hand is skipped because results are fetched per player.
                                PokdengHand hand = PhotonView.Find(p_result.viewIDs[i]).GetComponent<PokdengHand>();
                                if (!hand.IsDealerHand)
                                    hand_ids.Add(hand.playfabID + "_" + hand.hand);
                            }

                            if (should_use_pok_fast_mode)
                            {
                                // Fast mode moves to TestAll without fetching any result in this
                                // state.
                                PokdengMain.Singleton.gameState = PokdengMain.State.TestAll;
                            }
                            else
                            {
                                // process to the state called "CallCard". The next state of this state is "CloseGame"
                                //get result
                                if (c_call_result != null) PokdengMain.Singleton.StopCoroutine(c_call_result);
                                // Since next_state is CallCard, CallResult blanks the dealer hand
                                // in this broadcast.
                                c_call_result = PokdengMain.Singleton.StartCoroutine(CallResult(hand_ids, next_state));
                            }
                        }
                        else
                        {
                            // Nobody got pok, so there is nothing to broadcast.
                            PokdengMain.Singleton.gameState = next_state;
                        }
                    }
                    else
                    {
                        PokdengMain.Singleton.gameState = next_state;
                    }
                }
            }
        }

        protected override void OnTimeout()
        {
            Debug.Log("timeout: result pok cards");
            DoTestCard();
        }

        /// <summary>
        /// Every path through DoTestCard that is not fast mode ends at CallCard, either directly or
        /// through the broadcast result.
        /// </summary>
        protected PokdengMain.State next_state { get { return PokdengMain.State.CallCard; } }

        #region Pok Fast Method
        // true if the dealer got pok or every player hand got pok
        public bool IsPokFastGame(int[] hand_viewids)
        {
            // Example: with Hands.Count of 5 and four non-dealer ids, hand_count is 4, which
            // equals 5 - 1, so the result is true. With three ids, it is true only if the dealer's
            // id is also in the array. An empty array gives false unless Hands.Count is 1.
            bool has_dealer = false;
            int hand_count = 0;

            foreach (int viewid in hand_viewids)
            {
                PokdengHand hand = PhotonView.Find(viewid).GetComponent<PokdengHand>();
                if (hand.IsDealerHand)
                {
                    has_dealer = true;
                }
                else
                {
                    hand_count++;
                }
            }

            bool should_use_pok_fast_mode = false;
            if (has_dealer) should_use_pok_fast_mode = true;
            if (hand_count == PokdengMain.Hands.Count - 1) should_use_pok_fast_mode = true;

            return should_use_pok_fast_mode;
        }
        #endregion
    }
}
