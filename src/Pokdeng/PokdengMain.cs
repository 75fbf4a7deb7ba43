/*
 * Runs a networked Pokdeng table over Photon. The shared game data lives in named synced variables
 * held by PUN_VarSerialize: state, session, hand list, timers, dealer queue and pause flag. Only
 * the view's owner writes the state; any client asks for a change with an RPC that reaches every
 * client, and only the owner applies it. FixedUpdate sends the current state to the matching state
 * object's per-tick method, and OnChangeState calls that state's enter method when the synced
 * value changes. Start registers the variables and waits for players and hands to initialise
 * before setting IsReadyToPlay, which gates both paths.
 */
using System.Collections;
using System.Collections.Generic;
using Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pokdeng
{
    public class PokdengMain : PunBehaviour
    {
        /// <summary>
        /// Start assigns this to the instance that ran most recently. Static members such as IsMine
        /// read through it, so they need Start to have run first.
        /// </summary>
        public static PokdengMain Singleton;

        [HideInInspector]
        public PUN_VarSerialize varSync;

        [Header("State Setting")]
        public S0_Waiting m_waiting;
        public S_StartGame m_startGame;
        public S_Bet m_bet;
        public S_DealCard m_dealCard;
        public S_ViewCard m_viewCard;
        public S_AnimateDealCard m_animateDealCard;
        public S_AskMoreCard m_askMoreCard;
        public S_Result m_result;

        /// <summary>
        /// True only on the client that owns this view. That client's writes through setMyGameState
        /// are the ones that drive the synced state.
        /// </summary>
        public static bool IsMine { get { return Singleton.photonView.isMine; } }
        /// <summary>
        /// The getter returns 0 when the variables are unavailable or the key is not registered
        /// yet. The setter is ignored when Var is null, but it indexes without a key check, so
        /// Start must have added PM_timestamp.
        /// </summary>
        public double TimeStamp
        {
            get
            {
                if (Var == null || !Var.ContainsKey("PM_timestamp"))
                    return 0;
                return ((double)Var["PM_timestamp"].Value);
            }
            set
            {
                if (Var != null)
                    Var["PM_timestamp"].Value = value;
            }
        }
        /// <summary>
        /// The getter has no null or key guard, so PM_pause must already be registered. FixedUpdate
        /// checks varSync before it reads this value.
        /// </summary>
        public bool IsPause
        {
            get
            {
                return ((bool)Var["PM_pause"].Value);
            }
            set
            {
                if (Var != null) Var["PM_pause"].Value = value;
            }
        }

        [System.Serializable]
        public class history_item
        {
            public string key;
            public AGameResult game;
        }

        [System.Serializable]
        public class history_packed
        {
            public List<history_item> list;
            public history_packed() { }
            /// <summary>
            /// Flattens the dictionary in its enumeration order and keeps only the last ten
            /// entries. For example, 14 entries start the copy at index 4, so indices 4 to 13 are
            /// kept. Nine entries are all copied.
            /// </summary>
            public history_packed(Dictionary<string, AGameResult> result)
            {
                list = new List<history_item>();

                List<history_item> rawList = new List<history_item>();

                foreach (KeyValuePair<string, AGameResult> pair in result)
                {
                    history_item item = new history_item();
                    item.key = pair.Key;
                    item.game = pair.Value;

                    rawList.Add(item);
                }

                if (rawList.Count >= 10)
                {
                    for (int i = (rawList.Count - 10); i < rawList.Count; i++)
                    {
                        list.Add(rawList[i]);
                    }
                }
                else
                    list.AddRange(rawList);
            }
        }

        /// <summary>
        /// States are synced as ints numbered from 0 in declaration order, so reordering the
        /// members would change what values already sent mean. None (-1) is what the getter reports
        /// when no state is registered.
        /// </summary>
        public enum State
        {
            Waiting,
            StartGame,
            Bet,
            EndBet,
            DealCard,
            ConfirmDealCard,
            EndDealCard,
            ViewDealCard,
            TestPok,
            CallCard,
            EndCallCard,
            DealCallCard,
            ViewCallCard,
            AskTest3Card,
            Test3Card,
            AskDealerCallCard,
            EndDealerCallCard,
            DealDealerCallCard,
            ViewDealerCallCard,
            TestAll,
            CloseGame,
            NextGame,
            None = -1
        }

        /// <summary>
        /// The getter casts the synced int back to State. The setter writes nothing locally; it
        /// broadcasts RpcChangeGameState, and the value changes only once the owner applies it and
        /// the variable syncs.
        /// </summary>
        public State gameState
        {
            get
            {
                if (Var.ContainsKey("PM_gameState"))
                    return (State)Var["PM_gameState"].Value;

                return State.None;
            }
            set
            {
                photonView.RPC("RpcChangeGameState", PhotonTargets.All, (int)value);
            }
        }
        /// <summary>
        /// Writes the synced variable directly. It is called only where photonView.isMine holds: in
        /// Start and in RpcChangeGameState.
        /// </summary>
        State setMyGameState
        {
            set
            {
                if (Var != null)
                    Var["PM_gameState"].Value = (int)value;
            }
        }

        /// <summary>
        /// The getter has no null guard, so Var must exist and PM_session must be registered before
        /// it is read.
        /// </summary>
        public string gameSession
        {
            get
            {
                return (string)Var["PM_session"].Value;
            }
            set
            {
                if (Var != null) Var["PM_session"].Value = value;
            }
        }
        public string groupID
        {
            get
            {
                return (string)Var["PM_groupID"].Value;
            }
            set
            {
                if (Var != null) Var["PM_groupID"].Value = value;
            }
        }
        /// <summary>
        /// A comma-separated list of photon view IDs, one per hand. A change to it triggers
        /// OnHandListChange, which rebuilds Hands from the list.
        /// </summary>
        public string handList
        {
            get
            {
                return (string)Var["PM_handList"].Value;
            }
            set
            {
                if (Var != null) Var["PM_handList"].Value = value;
            }
        }
        public string pokResult
        {
            get
            {
                return (string)Var["PM_pokResult"].Value;
            }
            set
            {
                if (Var != null) Var["PM_pokResult"].Value = value;
            }
        }

        /// <summary>
        /// Fetches the PUN_VarSerialize component the first time and caches it. It returns null
        /// when there is no such component, which is why most setters check for null.
        /// </summary>
        public Dictionary<string, PUN_Var> Var
        {
            get
            {
                if (varSync == null)
                    varSync = GetComponent<PUN_VarSerialize>();

                if (varSync == null)
                    return null;

                return varSync.Var;
            }
        }

        /// <summary>
        /// Singleton list of running Hand in this room
        /// </summary>
        static List<PokdengHand> _hands;
        /// <summary>
        /// A static list shared by every instance and created on first access. findingHand clears
        /// it and refills it whenever the hand list changes.
        /// </summary>
        public static List<PokdengHand> Hands
        {
            get
            {
                if (_hands == null) _hands = new List<PokdengHand>();
                return _hands;
            }
            set
            {
                _hands = value;
            }
        }

        /// <summary>
        /// Get Button from Reference
        /// </summary>
        [Header("Reference")]
        public GameObject DealerQuitButton;
        public GameObject RequestDealerButton;
        /// <summary>
        /// Searches inactive children too, so the label is found even while the button is hidden.
        /// </summary>
        Text requestButtonText { get { return RequestDealerButton.GetComponentInChildren<Text>(true); } }

        /// <summary>
        /// The photon view ID of the queued player, or -1 for none, as seeded in Start and reset in
        /// RpcQueueDealer. Neither accessor is null-guarded.
        /// </summary>
        public int DealerQueue
        {
            get
            {
                return (int)Var["PM_dealer_queue"].Value;
            }
            set
            {
                Var["PM_dealer_queue"].Value = value;
            }
        }
        public bool WannaQuitDealer
        {
            get
            {
                return (bool)Var["PM_quit_dealer"].Value;
            }
            set
            {
                Var["PM_quit_dealer"].Value = value;
            }
        }

        public int MaxSubHand = 2;
        public bool JoinMidGame = true;
        public int MaxHistory = 75;
        /// <summary>
        /// Game results keyed by session string. RpcGetGameHistory replaces the whole dictionary
        /// when history arrives from the owner.
        /// </summary>
        public Dictionary<string, AGameResult> result;

        /// <summary>
        /// Separate begin to play as flag indicates when wait list child are to ready to play
        /// </summary>
        public bool IsReadyToPlay;
        Coroutine find_hand;
        Coroutine c_result;
        public bool got_history;

        /// <summary>
        /// Adds up every entry for pfid in the current session, so a player with two hands counts
        /// both. For example, entries of 1.5 and -2.0 give -0.5. It returns 0 when there is no
        /// result or the current session has none.
        /// </summary>
        public float GetCurrentResultTotalMoney(string pfid)
        {
            if (result == null || !result.ContainsKey(gameSession)) return 0;

            AGameResult game = result[gameSession];
            float money = 0;

            for (int j = 0; j < game.results.Count; j++)
            {
                if (game.results[j].playfab_id == pfid)
                    money += game.results[j].money;
            }

            return money;
        }

        private IEnumerator Start()
        {
            // Assigns this instance whatever the previous value was.
            if (Singleton != null) Singleton = null;
            Singleton = this;

            JoinMidGame = true;

            // Every key must exist before anything reads it. Dictionary.Add throws on a duplicate
            // key, so this sequence can run only once per PUN_VarSerialize; a missing component
            // would throw here.
            Var.Add("PM_timestamp", new PUN_Var(PhotonNetwork.time));
            Var.Add("PM_pause", new PUN_Var(false));

            Var.Add("PM_gameState", new PUN_Var((int)State.Waiting));
            Var.Add("PM_session", new PUN_Var(string.Empty));
            Var.Add("PM_groupID", new PUN_Var(string.Empty));
            Var.Add("PM_handList", new PUN_Var(string.Empty));

            // Timer end times are seeded with 0.0 so they are stored as doubles.
            Var.Add("SB_endtime", new PUN_Var(0.0));
            Var.Add("CC_endtime", new PUN_Var(0.0));

            Var.Add("PM_dealer_queue", new PUN_Var(-1));
            Var.Add("PM_quit_dealer", new PUN_Var(false));

            Var.Add("PM_pokResult", new PUN_Var(string.Empty));

            m_startGame.InitialProperties();

            /// Add Listener of watching game state changed for manage each state
            Var["PM_gameState"].OnValueChange.AddListener(OnChangeState);
            Var["PM_handList"].OnValueChange.AddListener(OnHandListChange);

            /// initial create class of hand script to instance all live hand in room
            GetComponent<CreateHandScript>().Initial();

            /// Set state to waiting players as the initial state of the game
            if (photonView.isMine)
            {
                // Only the owner seeds the initial state; other clients receive it through the
                // sync.
                setMyGameState = State.Waiting;
            }

            /// wait for local player prefab is initial completed 
            while (PokdengPlayerScript.LocalPlayer == null || !PokdengPlayerScript.LocalPlayer.varSync.IsInitial)
                yield return null;

            /// wait for table reference is set
            while (TableRefer.Singleton.seats == null)
                yield return null;

            /// set seat title to local player
            EmptySeat.RefreshState();

            // Non-owners ask the owner for recent results. The owner holds its own result
            // dictionary.
            if (!photonView.isMine)
            {
                RequestHistory();
            }

            /// insure before set game play is ready until all resource are set
            while (!_isReadyToPlay)
                yield return null;

            IsReadyToPlay = true;
        }

        /// <summary>
        /// Scans the scene on every read. Any Player- or Hand-tagged object that lacks its script,
        /// its varSync or initialisation makes this false. A scene with no tagged objects yields
        /// true.
        /// </summary>
        bool _isReadyToPlay
        {
            get
            {
                GameObject[] player_prefabs = GameObject.FindGameObjectsWithTag("Player");
                foreach (var p in player_prefabs)
                {
                    PokdengPlayerScript script = p.GetComponent<PokdengPlayerScript>();

                    if (script == null)
                        return false;

                    if (script.varSync == null)
                        return false;

                    if (!script.varSync.IsInitial)
                        return false;
                }

                GameObject[] hand_prefabs = GameObject.FindGameObjectsWithTag("Hand");
                foreach (var p in hand_prefabs)
                {
                    PokdengHand script = p.GetComponent<PokdengHand>();

                    if (script == null)
                        return false;

                    if (script.varSync == null)
                        return false;

                    if (!script.varSync.IsInitial)
                        return false;
                }

                return true;
            }
        }

        public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            Debug.Log("On Master Switched: " + newMasterClient.ID + " " + newMasterClient.NickName);
        }

        /// <summary>
        /// Only logs the element at index 1 of the array; the view and new owner are extracted but
        /// not used.
        /// </summary>
        public override void OnOwnershipTransfered(object[] viewAndPlayers)
        {
            PhotonView view = viewAndPlayers[0] as PhotonView;
            PhotonPlayer auth = viewAndPlayers[1] as PhotonPlayer;
            PhotonPlayer newOwner = viewAndPlayers[2] as PhotonPlayer;

            Debug.Log("On Ownership Transfered to " + auth.ID + " " + auth.NickName);
        }

        /// <summary>
        /// Polls the current state's per-tick method. States with no case here, such as EndBet and
        /// ConfirmDealCard, do nothing per tick. Nothing runs while paused or before ready.
        /// </summary>
        private void FixedUpdate()
        {
            if (varSync == null || !IsReadyToPlay) return;
            if (IsPause) return;

            switch (gameState)
            {
                case State.Waiting:
                    m_waiting.FixedUpdate();
                    break;
                case State.StartGame: m_startGame.Update_StartGameTimeout(); break;
                case State.Bet: m_bet.FixedUpdate(); break;
                case State.DealCard: m_dealCard.Update_DealCardTimeout(); break;
                case State.EndDealCard: m_animateDealCard.Update_AnimatedTimeout(); break;
                case State.ViewDealCard: m_viewCard.sView2Card.OnUpdate(); break;
                case State.TestPok: m_result.sTestPokCard.OnUpdate(); break;
                case State.CallCard: m_askMoreCard.sCallCard.OnUpdate(); break;
                case State.EndCallCard: m_askMoreCard.sCallCard.OnSendToServerUpdate(); break;
                case State.DealCallCard: m_askMoreCard.sDealCallcard.OnUpdate(); break;
                case State.ViewCallCard: m_viewCard.sView3Card.OnUpdate(); break;
                case State.AskTest3Card: m_result.WaitForAskTest3Card(); break;
                case State.Test3Card: m_result.sTest3Card.OnUpdate(); break;
                case State.AskDealerCallCard: m_askMoreCard.sDealerCallCard.OnUpdate(); break;
                case State.EndDealerCallCard: m_askMoreCard.sDealerCallCard.OnSendToServerUpdate(); break;
                case State.DealDealerCallCard: m_askMoreCard.sDealerGetCallcard.OnUpdate(); break;
                case State.ViewDealerCallCard: m_viewCard.sView3CardDealer.OnUpdate(); break;
                case State.TestAll: m_result.sTestAllCard.OnUpdate(); break;
                case State.CloseGame: m_result.sCloseGame.OnUpdate(); break;
                case State.NextGame: m_startGame.Update_WaitForNextGame(); break;
                default: break;
            }
        }

        /// <summary>
        /// Changes that arrive before IsReadyToPlay are dropped. A client that becomes ready in the
        /// middle of a state never runs that state's enter method; it only polls the state in
        /// FixedUpdate.
        /// </summary>
        void OnChangeState(object to, object from)
        {
            if (!IsReadyToPlay) return;

            if (to == from) return;
            if (to != null && from != null)
                Debug.Log("from: " + (State)from + " to: " + (State)to);

            // Clears the main message before each new state's enter method runs.
            MainTextUI.SetText = string.Empty;

            switch ((State)to)
            {
                case State.Waiting: break;
                case State.StartGame: m_startGame.OnEnter_StartGame(); break;
                case State.Bet: m_bet.OnEnter(); break;
                case State.EndBet: m_bet.OnEndBet(); break;
                case State.DealCard: m_dealCard.OnEnter(); break;
                case State.EndDealCard: m_animateDealCard.OnEnter(); break;
                case State.ViewDealCard: m_viewCard.sView2Card.OnEnter(); break;
                case State.TestPok: m_result.sTestPokCard.OnEnter(); break;
                case State.CallCard: m_askMoreCard.sCallCard.OnEnter(); break;
                case State.EndCallCard: m_askMoreCard.sCallCard.OnSendToServer(); break;
                case State.DealCallCard: m_askMoreCard.sDealCallcard.OnEnter(); break;
                case State.ViewCallCard: m_viewCard.sView3Card.OnEnter(); break;
                case State.AskTest3Card: m_result.OnAskTest3Card(); break;
                case State.Test3Card: m_result.sTest3Card.OnEnter(); break;
                case State.AskDealerCallCard: m_askMoreCard.sDealerCallCard.OnEnter(); break;
                case State.EndDealerCallCard: m_askMoreCard.sDealerCallCard.OnSendToServer(); break;
                case State.DealDealerCallCard: m_askMoreCard.sDealerGetCallcard.OnEnter(); break;
                case State.ViewDealerCallCard: m_viewCard.sView3CardDealer.OnEnter(); break;
                case State.TestAll: m_result.sTestAllCard.OnEnter(); break;
                case State.CloseGame: m_result.sCloseGame.OnEnter(); break;
                case State.NextGame: m_startGame.OnEnter_StartNextGame(); break;
            }
        }

        /// <summary>
        /// An empty list is ignored, so the existing Hands are kept.
        /// </summary>
        void OnHandListChange(object to, object from)
        {
            if (to == from) return;

            string list = (string)to;
            if (string.IsNullOrEmpty(list)) return;

            // Stops any earlier rebuild so only one coroutine fills Hands at a time.
            if (find_hand != null) StopCoroutine(find_hand);
            find_hand = StartCoroutine(findingHand(list));
        }

        /// <summary>
        /// Clears Hands and adds hands in the order they are listed, waiting for each one's
        /// variables to initialise. While it waits, Hands holds only part of the list. For
        /// "1001,2001", both IDs are looked up, and IDs whose view or PokdengHand is missing are
        /// skipped. int.Parse throws on a non-numeric entry.
        /// </summary>
        IEnumerator findingHand(string list)
        {
            if (Hands == null) Hands = new List<PokdengHand>();
            Hands.Clear();

            string[] split = list.Split(',');

            for (int i = 0; i < split.Length; i++)
            {
                int view_id = int.Parse(split[i]);
                PhotonView view = PhotonView.Find(view_id);

                if (view == null) continue;

                PokdengHand hand = view.GetComponent<PokdengHand>();
                if (hand == null) continue;
                while (hand.varSync == null || !hand.varSync.IsInitial)
                {
                    yield return null;
                }

                Hands.Add(hand);
            }

            Debug.Log("found hand: " + Hands.Count);
        }

        [System.Serializable]
        public class AGameResult
        {
            public List<ResultEntry> results;

            public AGameResult()
            {
                results = new List<ResultEntry>();
            }

            public override string ToString()
            {
                string data = string.Empty;

                for (int i = 0; i < results.Count; i++)
                    data += results[i].ToString() + "\n";

                return data;
            }

            /// <summary>
            /// Replaces any earlier entries rather than appending to them. Money and balance are
            /// divided by 100, so a reported 2550 becomes 25.5.
            /// </summary>
            public void AddGameResult(SS_CloseGame.Report report)
            {
                results = new List<ResultEntry>();

                foreach (SS_CloseGame.Player player in report.player)
                {
                    ResultEntry entry = new ResultEntry();

                    entry.playfab_id = player.playfab_id;
                    entry.hand = player.hand;
                    entry.money = player.money / 100f;
                    entry.balance = player.balance / 100f;

                    entry.cards = new PokdengHand.CurrentHand();
                    entry.cards.Hand1 = player.card_1;
                    entry.cards.Hand2 = player.card_2;
                    entry.cards.Hand3 = player.card_3;
                    entry.cards.score = player.score;
                    entry.cards.deng = player.deng;
                    entry.cards.type = player.type;

                    this.results.Add(entry);
                }
            }

            /// <summary>
            /// Returns the first initialised player script whose playfabId matches, or null when
            /// none matches.
            /// </summary>
            private PokdengPlayerScript FindPlayer(string pfid)
            {
                GameObject[] player_stats = GameObject.FindGameObjectsWithTag("Player");
                foreach (GameObject p in player_stats)
                {
                    PokdengPlayerScript script = p.GetComponent<PokdengPlayerScript>();

                    if (script != null && script.varSync.IsInitial)
                    {
                        if (script.playfabId == pfid)
                        {
                            return script;
                        }
                    }
                }

                return null;
            }
        }

        [System.Serializable]
        public class ResultEntry
        {
            public string playfab_id;
            public int hand;
            public float money;
            public float balance;
            public PokdengHand.CurrentHand cards;

            public ResultEntry()
            {
                cards = new PokdengHand.CurrentHand();
            }

            /// <summary>
            /// Produces text like "id_1: 25.5/, " followed by the hand's card value.
            /// AGameResult.ToString joins these lines.
            /// </summary>
            public override string ToString()
            {
                return playfab_id + "_" + hand + ": " + money + "/, " + cards.value;
            }
        }

        /// <summary>
        /// Replaces the local history with what the owner sent. Dictionary.Add throws if the JSON
        /// contains the same key twice.
        /// </summary>
        [PunRPC]
        void RpcGetGameHistory(string json)
        {
            result = new Dictionary<string, AGameResult>();
            history_packed target = JsonUtility.FromJson<history_packed>(json);

            foreach (history_item item in target.list)
            {
                result.Add(item.key, item.game);
            }
        }

        /// <summary>
        /// Sends the local player's Photon ID to the owner of this view so the owner knows whom to
        /// reply to.
        /// </summary>
        void RequestHistory()
        {
            photonView.RPC("RpcRequestHistory", photonView.owner, PhotonNetwork.player.ID);
        }

        /// <summary>
        /// Runs on the owner. With no results yet it sends nothing, so the requester's result stays
        /// as it was. Otherwise it sends the last ten sessions packed as JSON.
        /// </summary>
        [PunRPC]
        void RpcRequestHistory(int pun_player_id)
        {
            if (result == null) return;

            PhotonPlayer player = PhotonPlayer.Find(pun_player_id);
            string json = JsonUtility.ToJson(new history_packed(result));

            photonView.RPC("RpcGetGameHistory", player, json);
        }

        /// <summary>
        /// Every client receives this, but only the owner writes the state. Other clients see the
        /// change through the synced variable.
        /// </summary>
        [PunRPC]
        void RpcChangeGameState(int game_state)
        {
            if (photonView.isMine)
            {
                setMyGameState = (State)game_state;
            }
        }

        /// <summary>
        /// The receiving client makes itself master client unless it already is.
        /// </summary>
        [PunRPC]
        void RpcChangeMasterClient()
        {
            if (!PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.SetMasterClient(PhotonNetwork.player);
                Debug.Log("change master client: " + PhotonNetwork.player.NickName);
            }
        }

        /// <summary>
        /// A new result stops any animation still running and starts over with the new JSON.
        /// </summary>
        [PunRPC]
        void RpcGotResult(string json)
        {
            if (c_result != null) StopCoroutine(c_result);
            c_result = StartCoroutine(animate_result(json));
        }

        /// <summary>
        /// Shows the dealer hand, then reveals each result entry 0.25 s apart, holds for 3 s, and
        /// restores the gameplay mix. Four entries take 0.25 + 4 × 0.25 + 3 = 4.25 s before the
        /// owner moves to the next state.
        /// </summary>
        IEnumerator animate_result(string json)
        {
            BGMScript.SetMixer(BGMScript.MySnapshot.Result);
            S_Result.ProcessedResult report = JsonUtility.FromJson<S_Result.ProcessedResult>(json);
            report.UpdateAndShowDealerHand();

            yield return new WaitForSeconds(0.25f);

            for (int i = 0; i < report.result.Length; i++)
            {
                report.result[i].SetIsResult();
                report.result[i].UpdateAndShowClientHand();
                report.result[i].UpdateMoneyBalance();

                MoneyUI.AnimateMoney(report.result[i].amount, report.result[i].exp, report.result[i].loseSeat, report.result[i].winSeat);

                PokdengHand winner = report.result[i].GetWinHand;
                PokdengHand loser = report.result[i].GetLostHand;

                winner.refer.rootTotalMoney.SetActive(true);
                loser.refer.rootTotalMoney.SetActive(true);

                // The winner's total rises by amount minus exp, and the loser's falls by amount.
                // With an amount of 100 and exp of 5, the winner gains 95 and the loser loses 100.
                winner.AnimateGotMoney(winner.got_money + report.result[i].amount - report.result[i].exp);
                loser.AnimateGotMoney(loser.got_money - report.result[i].amount);

                yield return new WaitForSeconds(0.25f);
            }

            yield return new WaitForSeconds(3);

            BGMScript.SetMixer(BGMScript.MySnapshot.Gameplay);

            // Only the owner advances the state. It does so through the gameState setter, which
            // broadcasts RpcChangeGameState.
            if (IsMine)
                Singleton.gameState = report.GetNextState;
        }

        [PunRPC]
        void RpcShowBetMoney()
        {
            if (!IsReadyToPlay) return;

            PokdengHand CurrentDealer = PokdengHand.Dealer;
            // Every hand whose playfabID matches the dealer's is skipped, so none of the dealer's
            // hands shows a bet.
            foreach (PokdengHand hand in Hands)
            {
                if (CurrentDealer != null && CurrentDealer.playfabID == hand.playfabID)
                    continue;

                PokdengPlayerScript script = hand.GetOwner;
                if (script != null)
                    MoneyUI.ShowBetMoney(script.bet, hand.seat);
            }
        }

        /// <summary>
        /// On the owner, this toggles the queue: the same view ID clears it and hides both buttons,
        /// and a new ID replaces it. Other clients re-enable the request button. Every client then
        /// shows the button labelled with the named player's display name, even after the queue is
        /// cleared.
        /// </summary>
        [PunRPC]
        void RpcQueueDealer(int player_view_id)
        {
            if (photonView.isMine)
            {
                if (DealerQueue == player_view_id)
                {
                    DealerQuitButton.SetActive(false);
                    RequestDealerButton.SetActive(false);
                    DealerQueue = -1;
                }
                else
                {
                    RequestDealerButton.GetComponent<Button>().interactable = false;
                    DealerQuitButton.SetActive(true);
                    DealerQueue = player_view_id;
                }
            }
            else
            {
                RequestDealerButton.GetComponent<Button>().interactable = true;
            }

            requestButtonText.text = PhotonView.Find(player_view_id).GetComponent<PokdengPlayerScript>().displayName;
            RequestDealerButton.SetActive(true);
        }

        [PunRPC]
        void RpcNewDealer(int player_view_id)
        {
        }

        /// <summary>
        /// Restores the button's default label and refreshes the dealer status before choosing the
        /// request button's visibility. It then repositions all hands at offset 0.
        /// </summary>
        [PunRPC]
        void RpcResetQueueUI()
        {
            DealerQuitButton.SetActive(false);
            requestButtonText.text = "ขอเป็นเจ้ามือ";

            PokdengHand.UpdateDealer();

            RequestDealerButton.SetActive(!PokdengHand.IsDealer);
            RequestDealerButton.GetComponent<Button>().interactable = !PokdengHand.IsDealer;

            for (int i = 0; i < Hands.Count; i++)
            {
                if (Hands[i].photonView.isMine)
                {
                    // Sorting is turned off before positioning. Hands owned by this client are
                    // placed in the first loop and all other hands in the second.
                    TableRefer.Singleton.isSort = false;
                    Hands[i].UpdatePosition(Hands[i].seat, 0);
                }
            }

            for (int i = 0; i < Hands.Count; i++)
            {
                if (!Hands[i].photonView.isMine)
                    Hands[i].UpdatePosition(Hands[i].seat, 0);
            }
        }

        /// <summary>
        /// Marks that history has been received before passing the JSON to the close-game state.
        /// </summary>
        [PunRPC]
        void RpcAddHistory(string json)
        {
            got_history = true;
            m_result.sCloseGame.AddHistory(json);
        }

        [PunRPC]
        void RpcSetMessage(string message)
        {
            MainTextUI.SetText = message;
        }
        
        /// <summary>
        /// Removes the player with this id through HandlePhotonCallback.
        /// </summary>
        [PunRPC]
        void RpcLeaveRoom(string playfab_id)
        {
            HandlePhotonCallback.DeletePlayer(playfab_id);
        }
    }
}
