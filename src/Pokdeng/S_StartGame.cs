/*
 * Runs the start-game and between-games phases of a networked Pokdeng table. When a game starts,
 * the room owner asks PlayFab CloudScript to open a group for the seated hands, clears each hand
 * with one ClearHand call per hand, then switches every client to betting. Between games it resets
 * hands, checks each local player's money, and counts down a delay shared through
 * PokdengMain.Singleton.Var, after which the owner returns the state to Waiting. A queued dealer
 * change pauses that countdown: the queued client takes ownership of the main view, rearranges
 * seats, becomes master client and then restarts the countdown.
 */
using Photon;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace Pokdeng {
    /// <summary>
    /// Holds no game data of its own beyond timers and flags; StartTime and IsChangingDealer live
    /// in the synced Var table, so InitialProperties must run before either property is read.
    /// </summary>
    [System.Serializable]
    public class S_StartGame {

        /// <summary>
        /// Turned on by OnEnter_StartNextGame and off when the countdown ends; while false,
        /// Update_WaitForNextGame does nothing.
        /// </summary>
        private bool IsInitial;
        public DateTime start_time;

        public float baseTime = 5;
        public float multiplyTime = 5;
        /// <summary>
        /// Countdown length in seconds, grown by the room's "t" property, which must be stored as a
        /// byte or the unboxing cast throws; with t = 2 the result is 5 * 2 + 5 = 15.
        /// </summary>
        public float GetDelay {
            get {
                return multiplyTime * (byte)PhotonNetwork.room.CustomProperties["t"] + baseTime;
            }
        }
        MyTimeout delay;
        /// <summary>
        /// True while an OpenRoom request is pending, so the timeout callback does not send a
        /// second one.
        /// </summary>
        bool waitingForRes;

        /// <summary>
        /// Photon time at which the between-games countdown began; kept in the shared Var table so
        /// every client counts from the same moment.
        /// </summary>
        private double StartTime {
            get {
                return (double)PokdengMain.Singleton.Var["SG_StartTime"].Value;
            }
            set {
                PokdengMain.Singleton.Var["SG_StartTime"].Value = value;
            }
        }

        /// <summary>
        /// Shared flag that freezes the countdown on every client while the dealer seat is being
        /// handed over.
        /// </summary>
        private bool IsChangingDealer {
            get {
                return (bool)PokdengMain.Singleton.Var["SG_CD"].Value;
            }
            set {
                PokdengMain.Singleton.Var["SG_CD"].Value = value;
            }
        }

        public void InitialProperties() {
            PokdengMain.Singleton.Var.Add("SG_StartTime", new PUN_Var(0d));
            PokdengMain.Singleton.Var.Add("SG_CD", new PUN_Var(false));
        }

        /// <summary>
        /// Only the owner of the main object rebuilds the shared hand list, a comma-joined string
        /// of the view IDs of hands that still have a PhotonView.
        /// </summary>
        void RefreshHandList() {
            if (PokdengMain.IsMine) {
                PokdengHand[] allHands = PokdengPlayerScript.GetHandObjList();
                List<string> hands = new List<string>();
                for (int i = 0; i < allHands.Length; i++) {
                    if (allHands[i] != null && allHands[i].photonView != null) {
                        hands.Add(allHands[i].photonView.viewID.ToString());
                    }

                }
                PokdengMain.Singleton.handList = string.Join(",", hands.ToArray());
            }
        }

        /// <summary>
        /// Runs on every client, not only the owner, so all tables show reset hands before a new
        /// group is opened.
        /// </summary>
        void ForceUpdatGraphics() {
            PokdengHand[] all_hands = GameObject.FindObjectsOfType<PokdengHand>();

            foreach (PokdengHand hand in all_hands) {
                hand.localData.ResetHand();
                hand.refer.ForceGraphics(hand.localData);
            }
        }

        void CreateGroupInServer() {
            ForceUpdatGraphics();
            if (PokdengMain.IsMine) {
                string[] hand_list = PokdengPlayerScript.GetHandList();

                // With zero or one hand there is nobody to play against, so the owner drops back
                // to Waiting instead of opening a group.
                if (hand_list.Length <= 1) {
                    PokdengMain.Singleton.gameState = PokdengMain.State.Waiting;
                    return;
                }

                var request = new ExecuteCloudScriptRequest() {
                    FunctionName = "OpenRoom",
                    FunctionParameter = new OpenRoomInput() {
                        room_index = RoomInfoHelper.GetInfo(PhotonNetwork.room).number,
                        PlayerList = PokdengPlayerScript.GetHandList()
                    },
                    GeneratePlayStreamEvent = true,
                };
                // The reply arrives asynchronously; waitingForRes is set after the request is
                // issued and cleared by either callback, letting a later timeout tick retry after
                // an error.
                PlayFabClientAPI.ExecuteCloudScript(request, (result) => {
                    Debug.Log("Open Room: " + result.FunctionResult);
                    ReturnOpenRoom return_result = JsonUtility.FromJson<ReturnOpenRoom>(result.FunctionResult.ToString());
                    PokdengMain.Singleton.groupID = return_result.id;
                    // The session ID is just the local clock's tick count at the moment the room
                    // opened.
                    PokdengMain.Singleton.gameSession = DateTime.Now.Ticks.ToString();
                    // Betting only starts after every hand has been cleared on the server, so the
                    // RPCs and the state change wait for the jobs coroutine to finish.
                    PokdengMain.Singleton.StartCoroutine(jobs(() => {
                        foreach (PokdengHand hand in PokdengMain.Hands) {
                            hand.photonView.RPC("RpcSetPlaying", PhotonTargets.All, true);
                        }
                        // set state to bet
                        PokdengMain.Singleton.gameState = PokdengMain.State.Bet;
                        waitingForRes = false;
                    }));

                }, (error) => {
                    Debug.LogError("OpenRoom: " + error);
                    waitingForRes = false;
                });
                waitingForRes = true;

            }
        }

        [System.Serializable]
        public class clearhand_input {
            public string hand;
            public string time;
        }

        /// <summary>
        /// Wraps one CloudScript call and exposes IsDone for polling; on failure the same function
        /// and parameters are sent again, so IsDone turns true only after a call succeeds.
        /// </summary>
        [System.Serializable]
        public class start_job {
            public bool IsDone = false;


            string _func;
            object _para;
            public string result;
            public void Start(string func, object para) {
                _func = func;
                _para = para;
                var request = new ExecuteCloudScriptRequest() {
                    FunctionName = func,
                    FunctionParameter = para,
                    GeneratePlayStreamEvent = true,
                };
                PlayFabClientAPI.ExecuteCloudScript(request, OnDone, OnFailed);
            }

            public void OnDone(ExecuteCloudScriptResult result) {
                // result stays null when the function returned nothing, but IsDone is still set.
                if (result.FunctionResult != null)
                    this.result = result.FunctionResult.ToString();
                IsDone = true;
            }

            public void OnFailed(PlayFabError error) {
                Start(_func, _para);
            }
        }
        /// <summary>
        /// Starts one ClearHand job per hand, 0.1 seconds apart, then polls every frame until all
        /// report done before calling on_done; with an empty hand list on_done runs at once.
        /// </summary>
        IEnumerator jobs(Action on_done) {
            string[] hand_list = PokdengPlayerScript.GetHandList();
            List<start_job> jobs = new List<start_job>();
            foreach (string item in hand_list) {
                start_job j = new start_job();
                j.Start("ClearHand", new clearhand_input() {
                    hand = item,
                    time = TimeHelper.TimeToString(DateTime.UtcNow)
                });
                jobs.Add(j);
                yield return new WaitForSeconds(0.1f);
            }
            int count = 0;
            while (count != jobs.Count) {
                count = 0;
                for (int i = 0; i < jobs.Count; i++) {
                    if (jobs[i].IsDone) count++;
                }
                yield return null;
            }
            on_done();
        }

        [System.Serializable]
        public class ReturnOpenRoom {
            public string id;
        }

        [System.Serializable]
        public class OpenRoomInput {
            public int room_index;
            public string[] PlayerList;
        }

        [System.Serializable]
        public class SetPlayInput {
            public string[] PlayerList;
            public string Time;
        }

        /// <summary>
        /// Entered when a game begins: it arms a timer, driven by Update_StartGameTimeout, whose
        /// callback refreshes the hand list and opens the group if no reply is pending.
        /// </summary>
        public void OnEnter_StartGame() {
            waitingForRes = false;
            start_time = DateTime.UtcNow;
            PokdengMain.Singleton.JoinMidGame = false;
            if (delay == null) {
                delay = new MyTimeout();
            }
            delay.Reset(1f, () => {
                RefreshHandList();
                if (!waitingForRes)
                    CreateGroupInServer();
            }, 10);

            if (PokdengPlayerScript.LocalPlayer != null) {
                if (PokdengPlayerScript.LocalPlayer.varSync.IsInitial) {
                    // Saves the local money as an int, dropping any fraction, once the player's
                    // synced vars have arrived.
                    PlayerPrefs.SetInt("temp_money", (int)PokdengPlayerScript.LocalPlayer.money);
                }
            }
        }

        public void Update_StartGameTimeout() {
            if (delay != null)
                delay.Update();
        }

        /// <summary>
        /// Resets the table after a round: removes sub-hands queued for removal, applies auto-leave
        /// and money rules, returns cards, clears mid-game flags for the local account's hands, and
        /// starts the shared countdown.
        /// </summary>
        public void OnEnter_StartNextGame() {
            FxUI.ClearedFX();

            MoneyUI.HideBetMoney();

            // Clear Join Mid
            if (PokdengMain.Singleton.JoinMidGame) {
                PokdengMain.Singleton.JoinMidGame = false;
            }

            PokdengHand[] hands = GameObject.FindObjectsOfType<PokdengHand>();
            for (int i = 0; i < hands.Length; i++) {
                if (hands[i].queueToRemove)
                    hands[i].RemoveSubHand();
            }

            if (PokdengPlayerScript.LocalPlayer != null) {
                if (PokdengPlayerScript.LocalPlayer.autoplay.TestAutoLeaveByMoneyTarget()) {
                    NoticScript.Show("ยอดเงินได้-เสียถึงที่กำหนด ออกเกมอัตโนมัติ", "รับทราบ", () => { }, "notification window");
                    QuitRoom();
                }
            }

            TestMoneyRequirementForPlayAGame();

            // Allows CheckRequestChangeDealer to start a new ownership handover in this round.
            _flag_send = false;
            for (int i = 0; i < PokdengMain.Hands.Count; i++) {
                if (PokdengMain.Hands[i] == null)
                    continue;
                PokdengMain.Hands[i].got_money = 0f;
                PokdengMain.Hands[i].SendCardBackToDealer();
                if (PokdengMain.Hands[i].playfabID == PF_User.info.AccountInfo.PlayFabId) {
                    if (PokdengMain.Hands[i].midGame) {
                        PokdengMain.Hands[i].midGame = false;
                    }
                }
            }

            MainTextUI.SetText = TextData.waiting_for_next_game;
            StartTime = PhotonNetwork.time;

            EmptySeat.RefreshState();
            IsInitial = true;
        }



        public void Update_WaitForNextGame() {
            if (!IsInitial) return;
            CheckRequestChangeDealer();
            if (IsChangingDealer) return;
            // The fill bar shrinks from 1 to 0 over the delay; with a 15-second delay and 6
            // seconds elapsed it shows 1 - 6 / 15 = 0.6.
            MainTextUI.Fill = Mathf.Clamp(1f - (float)(PhotonNetwork.time - StartTime) / GetDelay, 0, 1);
            if (PhotonNetwork.time > StartTime + GetDelay) {
                IsInitial = false;
                // Every client stops its countdown, but only the owner writes the new state.
                if (PokdengMain.IsMine) {
                    PokdengMain.Singleton.gameState = PokdengMain.State.Waiting;
                }
            }
        }

        void TestMoneyRequirementForPlayAGame() {
            // Test Money requirement
            RoomInfoStruct room = RoomInfoHelper.GetInfo(PhotonNetwork.room);
            PokdengPlayerScript[] players = GameObject.FindObjectsOfType<PokdengPlayerScript>();
            for (int i = 0; i < players.Length; i++) {
                // Only players this client controls are checked; others are checked by their own
                // client.
                if (players[i].photonView.isMine) {
                    TestMoney(players[i], room);
                }
            }
        }

        /// <summary>
        /// A dealer is kicked below the room's dealer minimum. Any other player first has the bet
        /// stepped down, at most once per bet value, until the money exceeds what the bet needs;
        /// then, below the minimum times the hand count, a single-hand player or one below even one
        /// hand's minimum is kicked, and anyone else loses sub-hands. Example: minimum 100, three
        /// hands, money 250: 250 &lt; 300 and 250 &gt;= 100, so only the sub-hands go.
        /// </summary>
        void TestMoney(PokdengPlayerScript player, RoomInfoStruct room) {
            int count = player.handCount;
            bool isDealer = player.IsDealer;
            bool kicked = false;
            bool lostSubHand = false;
            if (isDealer) {
                if (player.money < room.MinimumDealerMoneyNeed) {
                    kicked = true;
                }
            } else {
                // Find a proper bet it possible
                for (int j = 0; j < BetUI.singleton.betValues.Length; j++) {
                    if (player.money > BetUI.CurrentReqMoney(player.bet, player.handCount))
                        break;
                    if (player.IsMe) {
                        BetUI.singleton.ClickMinus();
                    } else {
                        BetUI.singleton.ClickMinus(player);
                    }
                }

                if (player.money < room.MinimumClientMoneyNeed * count) {
                    // player don't have enough money to play in this room
                    // and we have to kick him
                    if (count == 1) {
                        kicked = true;
                    } else if (player.money < room.MinimumClientMoneyNeed) {
                        kicked = true;
                    } else {
                        lostSubHand = true;
                    }
                }
            }
            // A kicked local player leaves through the quit flow; players this client controls
            // that are not the local one are destroyed over the network.
            if (kicked) {
                if (player.IsMe) {
                    NoticScript.Show("มีเงินไม่พอในการเล่น", "รับทราบ", () => { }, "notification window");
                    QuitRoom();
                } else {
                    RemovePlayer(player);
                }
            } else if (lostSubHand) {
                if (player.IsMe) {
                    NoticScript.Show("มีเงินไม่พอสำหรับเพิ่มขา", "รับทราบ", () => { }, "notification window");
                }
                player.RemoveSubHand();
                if (player.IsMe) {
                    // The local bet is reset to zero after losing sub-hands, since the old bet was
                    // sized for more hands.
                    TableRefer.Singleton.GetComponent<BetUI>().SetBet(0);
                }
            }
        }
        bool _flag_send = false;
        /// <summary>
        /// Every client marks the dealer change as running, but only the client whose local player
        /// is the one in DealerQueue starts the handover coroutine, once per round.
        /// </summary>
        void CheckRequestChangeDealer() {
            if (_flag_send) return;
            if (PokdengMain.Singleton.DealerQueue != -1 && PokdengMain.Singleton.WannaQuitDealer) {
                if (PokdengPlayerScript.LocalPlayer != null && PokdengPlayerScript.LocalPlayer.photonView.viewID == PokdengMain.Singleton.DealerQueue) {
                    // quit dealer
                    if (c_change_owner != null)
                        PokdengMain.Singleton.StopCoroutine(c_change_owner);
                    c_change_owner = PokdengMain.Singleton.StartCoroutine(waiting_for_change_owner());
                    _flag_send = true;
                }
                IsChangingDealer = true;
            }
        }
        Coroutine c_change_owner;
        /// <summary>
        /// Takes ownership of the main view and waits until it holds it, because the seat and
        /// room-property writes that follow must come from the owner.
        /// </summary>
        IEnumerator waiting_for_change_owner() {
            PokdengMain.Singleton.photonView.RequestOwnership();
            PokdengMain.Singleton.photonView.RPC("RpcSetMessage", PhotonTargets.All, "กำลังเปลี่ยนเจ้ามือ");
            while (true) {
                if (PokdengMain.IsMine)
                    break;

                yield return null;
            }
            yield return null;
            // swap dealer left and dealer right
            RoomScript table = PokdengMain.Singleton.GetComponent<RoomScript>();

            // The queued player's first hand moves to seat 9 and swaps with whoever held it;
            // sub-hands are removed and their network objects destroyed so only one hand remains.
            PokdengHand hand1 = PhotonView.Find(PokdengPlayerScript.LocalPlayer.hand1).GetComponent<PokdengHand>();
            int hand1_seat = hand1.seat;
            TableRefer.Singleton.isSort = false;
            hand1.seat = 9;
            table.SwitchSeat(9, hand1_seat);
            PokdengPlayerScript.LocalPlayer.RemoveSubHand();
            if (PokdengPlayerScript.LocalPlayer.hand2 != -1) {
                PokdengHand hand2 = PhotonView.Find(PokdengPlayerScript.LocalPlayer.hand2).GetComponent<PokdengHand>();
                PokdengPlayerScript.LocalPlayer.hand2 = -1;
                PhotonNetwork.Destroy(hand2.photonView);

                table.LeaveSeat(hand2.seat);
            }
            if (PokdengPlayerScript.LocalPlayer.hand3 != -1) {
                PokdengHand hand3 = PhotonView.Find(PokdengPlayerScript.LocalPlayer.hand3).GetComponent<PokdengHand>();
                PokdengPlayerScript.LocalPlayer.hand3 = -1;
                PhotonNetwork.Destroy(hand3.photonView);

                table.LeaveSeat(hand3.seat);
            }
            PokdengHand.UpdateDealer();

            // find old dealer and swap its seat with who quit dealer
            int old_dealer_hand_id = int.Parse(table.GetSeat(hand1_seat));
            PokdengHand old_dealer_hand = PhotonView.Find(old_dealer_hand_id).GetComponent<PokdengHand>();
            old_dealer_hand.photonView.RPC("RpcChangeSeat", PhotonTargets.All, hand1_seat);
            while (old_dealer_hand.seat != hand1_seat) {
                yield return null;
            }

            table.UpdateRoomProperties();
            RefreshHandList();

            // The new owner also becomes master client, then restarts the countdown and clears the
            // queue so the next round proceeds normally.
            PhotonNetwork.SetMasterClient(PhotonNetwork.player);
            StartTime = PhotonNetwork.time;
            PokdengMain.Singleton.WannaQuitDealer = false;
            PokdengMain.Singleton.DealerQueue = -1;
            PokdengMain.Singleton.photonView.RPC("RpcSetMessage", PhotonTargets.All, "รอเริ่มเกมต่อ");
            PokdengMain.Singleton.photonView.RPC("RpcResetQueueUI", PhotonTargets.All);
            IsChangingDealer = false;
        }

        void QuitRoom() {
            TableRefer.Singleton.GetComponent<StartGame>().Quit();
        }

        /// <summary>
        /// Destroys every hand with the player's PlayFab ID before the player object, then writes
        /// the seat layout back to the room properties.
        /// </summary>
        public static void RemovePlayer(PokdengPlayerScript player) {
            // remove all hands
            PokdengHand[] hands = GameObject.FindObjectsOfType<PokdengHand>();
            foreach (PokdengHand item in hands) {
                if (item.playfabID == player.playfabId) {
                    PhotonNetwork.Destroy(item.photonView);
                }
            }
            // remove player gameobject
            PhotonNetwork.Destroy(player.photonView);
            // save table state
            PokdengMain.Singleton.GetComponent<RoomScript>().UpdateRoomProperties();
        }

    }
}
