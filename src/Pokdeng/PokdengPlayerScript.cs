/*
 * Networked player object for the Pokdeng table. It keeps its synced state in a PUN_VarSerialize
 * dictionary exposed as typed properties, and refers to up to three hands by PhotonView ID. Start
 * registers every variable. The owning client then fills in identity, rank, money and avatar and
 * creates hands, while remote copies keep requesting data by RPC until dirty becomes non-zero. A
 * remote copy whose playfabId matches the current user takes ownership and becomes LocalPlayer.
 * Value-change listeners push money, disconnect and avatar changes onto the hands' UI, and RPCs
 * carry focus state and autoplay settings.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

namespace Pokdeng {
    public class PokdengPlayerScript : Photon.PunBehaviour {
        /// <summary>
        /// Set by the instance that belongs to this PlayFab user, either at spawn or after
        /// reclaiming ownership; AutoplaySetting reads its money.
        /// </summary>
        public static PokdengPlayerScript LocalPlayer;
        public AutoplaySetting autoplay;
        public Texture2D profileImage;
        [HideInInspector]
        public PUN_VarSerialize varSync;
        /// <summary>
        /// Pixel width and height requested for the Facebook profile picture.
        /// </summary>
        public float ProfileSize = 300;
        /// <summary>
        /// Deadline after which an unfocused player is kicked; RpcLostFocus sets it to now plus
        /// idleTime, and RpcHasFocus pushes it far ahead.
        /// </summary>
        public float lostFocusEnd;
        public bool hasFocus = true;
        private float idleTime = 15;

        /// <summary>
        /// Most setters skip writing while Var is null, but the getters index Var directly, so they
        /// work only after Start has added the keys.
        /// </summary>
        public byte dirty { get { return (byte)Var["PPS_dirty"].Value; } set { if (Var != null) Var["PPS_dirty"].Value = value; } }
        public string displayName { get { return (string)Var["PPS_name"].Value; } set { if (Var != null) Var["PPS_name"].Value = value; } }
        public string userName { get { return (string)Var["PPS_username"].Value; } set { if (Var != null) Var["PPS_username"].Value = value; } }
        public string playfabId { get { return (string)Var["PPS_playfabId"].Value; } set { if (Var != null) Var["PPS_playfabId"].Value = value; } }
        public string facebookId { get { return (string)Var["PPS_facebookId"].Value; } set { if (Var != null) Var["PPS_facebookId"].Value = value; } }
        public int state { get { return (int)Var["PPS_state"].Value; } set { if (Var != null) Var["PPS_state"].Value = value; } }
        public float money { get { return (float)Var["PPS_money"].Value; } set { if (Var != null) Var["PPS_money"].Value = value; } }
        /// <summary>
        /// bet alone tolerates a missing key: it reads 0 and ignores writes. IsBetOk reports
        /// whether the key exists.
        /// </summary>
        public int bet { get { return Var.ContainsKey("PPS_bet") ? (int)Var["PPS_bet"].Value : 0; } set { if (Var != null && Var.ContainsKey("PPS_bet")) Var["PPS_bet"].Value = value; } }
        public bool IsBetOk { get { if (Var == null) return false; else return Var.ContainsKey("PPS_bet"); } }
        public int rank { get { return (int)Var["PPS_rank"].Value; } set { if (Var != null) Var["PPS_rank"].Value = value; } }

        /// <summary>
        /// Hand slots hold PhotonView IDs, with -1 meaning empty; GetHand resolves them to objects.
        /// </summary>
        public int hand1 { get { return (int)Var["PPS_hand1"].Value; } set { if (Var != null) Var["PPS_hand1"].Value = value; } }
        public int hand2 { get { return (int)Var["PPS_hand2"].Value; } set { if (Var != null) Var["PPS_hand2"].Value = value; } }
        public int hand3 { get { return (int)Var["PPS_hand3"].Value; } set { if (Var != null) Var["PPS_hand3"].Value = value; } }

        public int handCount {
            get {
                int count = 0;
                if (hand1 != -1) count++;
                if (hand2 != -1) count++;
                if (hand3 != -1) count++;
                return count;
            }
        }

        /// <summary>
        /// Compares PlayFab IDs against the dealer recorded on PokdengHand; false when there is no
        /// dealer.
        /// </summary>
        public bool IsDealer {
            get {
                if (PokdengHand.Dealer == null) return false;
                return PokdengHand.Dealer.playfabID == playfabId;
            }
        }
        /// <summary>
        /// Requires both Photon ownership and a matching PlayFab ID, so an instance owned here but
        /// belonging to another account does not count.
        /// </summary>
        public bool IsMe { get { return photonView.isMine && PF_User.info.AccountInfo.PlayFabId == playfabId; } }

        public bool IsPlaying {
            get {
                for (int i = 0; i < 3; i++) {
                    var hand = GetHand(i + 1);
                    if (hand != null && hand.IsPlaying)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Unlike the other properties, these setters write without checking Var for null.
        /// </summary>
        public bool IsDisconnect { get { return (bool)Var["PPS_disconnect"].Value; } set { Var["PPS_disconnect"].Value = value; } }
        public string Avatar { get { return (string)Var["PPS_avatar"].Value; } set { Var["PPS_avatar"].Value = value; } }

        public Dictionary<string, PUN_Var> Var { get { return varSync.Var; } }

        /// <summary>
        /// Ownership is handed over only when PokdengHand.MayOwn approves the view and the
        /// requesting player.
        /// </summary>
        public override void OnOwnershipRequest(object[] viewAndPlayer) {
            PhotonView view = viewAndPlayer[0] as PhotonView;
            PhotonPlayer requestingPlayer = viewAndPlayer[1] as PhotonPlayer;
            if (!PokdengHand.MayOwn(view, requestingPlayer)) return;
            view.TransferOwnership(requestingPlayer);
        }

        IEnumerator Start() {
            hasFocus = true;
            // Waits for the table to exist, because later steps and the RPC handlers reach
            // TableRefer.Singleton.
            while (TableRefer.Singleton == null)
                yield return null;
            varSync = GetComponent<PUN_VarSerialize>();
            // Every key must be added before any property getter runs; the -1 defaults mark empty
            // hand slots and no rank.
            Var.Add("PPS_dirty", new PUN_Var((byte)0));
            Var.Add("PPS_hand1", new PUN_Var(-1));
            Var.Add("PPS_hand2", new PUN_Var(-1));
            Var.Add("PPS_hand3", new PUN_Var(-1));
            Var.Add("PPS_name", new PUN_Var(string.Empty));
            Var.Add("PPS_username", new PUN_Var(string.Empty));
            Var.Add("PPS_playfabId", new PUN_Var(string.Empty));
            Var.Add("PPS_facebookId", new PUN_Var(string.Empty));
            Var.Add("PPS_state", new PUN_Var(0));
            Var.Add("PPS_money", new PUN_Var(0f));
            Var.Add("PPS_bet", new PUN_Var(0));
            Var.Add("PPS_rank", new PUN_Var(-1));
            Var.Add("PPS_disconnect", new PUN_Var(false));
            Var.Add("PPS_lostfocus", new PUN_Var(false));
            Var.Add("PPS_avatar", new PUN_Var("-1"));
            Var["PPS_money"].OnValueChange.AddListener(UpdateMoney);
            Var["PPS_disconnect"].OnValueChange.AddListener(UpdateDisconnect);
            // Resolves the avatar texture by id and, when one is found, assigns it to the profile
            // image of each existing hand.
            Var["PPS_avatar"].OnValueChange.AddListener(delegate (object to, object prev) {
                string id = to.ToString();
                for (int i = 0; i < 3; i++) {
                    var tex = SelectAvatarUI.GetProfileAvatar(id);
                    if (tex != null) {
                        var hand = GetHand(i + 1);
                        if (hand != null)
                            hand.refer.profile.texture = tex;
                    }
                }
            });
            /*
             * 
             * Local Player
             */
            if (photonView.isMine) {
                LocalPlayer = this;
                // Starts the asynchronous PlayFab download of autoplay settings; its callback runs
                // later, after the steps below.
                SendAutoplaySetting();
                state = 0;
                userName = PF_User.info.AccountInfo.Username;
                playfabId = PF_User.info.AccountInfo.PlayFabId;
                if (FB.IsLoggedIn)
                    facebookId = PF_User.info.AccountInfo.Username;
                // Rank comes from the "exp" statistic divided by 100 with integer division, so
                // 2350 gives 23, which is passed to Rank.GetRank.
                for (int i = 0; i < PF_User.info.PlayerStatistics.Count; i++) {
                    if (PF_User.info.PlayerStatistics[i].StatisticName == "exp")
                        rank = Rank.GetRank(PF_User.info.PlayerStatistics[i].Value / 100);
                }
                // A display name equal to the username counts as unset. The Facebook name is then
                // fetched, or the username is used when not logged in to Facebook.
                if (PF_User.info.AccountInfo.TitleInfo.DisplayName == PF_User.info.AccountInfo.Username) {
                    if (FB.IsLoggedIn) {
                        FB.API("me?fields=name", HttpMethod.GET, delegate (IGraphResult fb_callback) {
                            if (fb_callback.ResultDictionary.ContainsKey("name"))
                                displayName = (string)fb_callback.ResultDictionary["name"];
                        }, null);
                    }
                    else
                    {
                        displayName = PF_User.info.AccountInfo.Username;
                    }
                }
                else
                    displayName = PF_User.info.AccountInfo.TitleInfo.DisplayName;


                // Polls once per second for a hand owned by this PlayFab ID, and calls CreateHand
                // again after every six polls that still find none.
                var create = PokdengMain.Singleton.GetComponent<CreateHandScript>();
                create.CreateHand();
                int hand_count = 0;
                int test_count = 0;
                while (hand_count == 0) {
                    hand_count = CreateHandScript.HowManyHandThisPlayerHave(PF_User.info.AccountInfo.PlayFabId);
                    yield return new WaitForSeconds(1);
                    test_count++;
                    if (test_count >= 6) {
                        test_count = 0;
                        create.CreateHand();
                    }
                }
                // Currency is held in hundredths, so 12345 becomes 123.45.
                money = (PF_User.info.UserVirtualCurrency["11"] / 100f);

                if (PF_User.info.UserData.ContainsKey("avatar")) {
                    Avatar = PF_User.info.UserData["avatar"].Value;
                }
            } /*
             * 
             * non Local Player
             */
            else {
                // A remote copy asks the owner to publish its data once per second until dirty
                // turns non-zero, which RpcRequestData sets on the owning side.
                float time_out = Time.time + 1;
                while (dirty == 0) {
                    if (Time.time > time_out) {
                        time_out = Time.time + 1;
                        photonView.RPC("RpcRequestData", PhotonTargets.All);
                    }
                    yield return null;
                }
            }
            if (FB.IsLoggedIn) {
                StartCoroutine(load_profile());
            }
            /*
             * 
             * Set UI
             * 
             */
            while (string.IsNullOrEmpty(playfabId))
                yield return null;

            yield return null;

            if (photonView.isMine) {

            }
            else if (playfabId == PF_User.info.AccountInfo.PlayFabId) {
                // This branch runs for a copy owned elsewhere that belongs to this user. It claims
                // ownership and waits until the transfer arrives before writing any synced values.
                LocalPlayer = this;
                photonView.RequestOwnership();
                while (!photonView.isMine) yield return null;

                SendAutoplaySetting();

                money = (PF_User.info.UserVirtualCurrency["11"] / 100f);
                // Clearing the flag lets other clients hide the disconnect marker through
                // UpdateDisconnect.
                IsDisconnect = false;
                if (PF_User.info.AccountInfo.TitleInfo.DisplayName == PF_User.info.AccountInfo.Username) {
                    EmptySeat.RefreshState();

                    if (FB.IsLoggedIn) {
                        FB.API("me?fields=name", HttpMethod.GET, delegate (IGraphResult fb_callback) {
                            if (fb_callback.ResultDictionary.ContainsKey("name"))
                                displayName = (string)fb_callback.ResultDictionary["name"];
                        }, null);
                    }
                    else
                    {
                        displayName = PF_User.info.AccountInfo.Username;
                    }
                }
                else
                    displayName = PF_User.info.AccountInfo.TitleInfo.DisplayName;

                while (PokdengMain.Hands == null) yield return null;

                yield return null;

                // Seats are arranged around this player only if the table has not been sorted yet.
                if (!TableRefer.Singleton.isSort)
                    TableRefer.Singleton.SortLocalSeat(this);

                // Past EndBet, asks every client to run RpcShowBetMoney.
                if ((int)PokdengMain.Singleton.gameState > (int)PokdengMain.State.EndBet)
                    PokdengMain.Singleton.photonView.RPC("RpcShowBetMoney", PhotonTargets.All);
            }
        }

        /// <summary>
        /// Each client counts idleTime seconds from focus loss. When the deadline passes it
        /// restarts, and the owner's connection is closed either by the client that owns the first
        /// focused, connected player GetActivePlayer finds, or, if none is found, by any client.
        /// Returns early while already disconnected.
        /// </summary>
        private void updateLostFocus() {
            if (IsDisconnect) return;
            if (!hasFocus) {
                if (lostFocusEnd == 0) {
                    lostFocusEnd = Time.time + idleTime;
                }
                if (Time.time > lostFocusEnd) {
                    lostFocusEnd = Time.time + idleTime;
                    var view = GetActivePlayer();
                    if (view != null) {
                        if (view.isMine)
                            PhotonNetwork.CloseConnection(photonView.owner);
                    }
                    else {
                        PhotonNetwork.CloseConnection(photonView.owner);
                        Debug.LogError("kick him self");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the PhotonView of the first Player-tagged object that has focus and is
        /// connected, in FindGameObjectsWithTag order, or null if there is none.
        /// </summary>
        private PhotonView GetActivePlayer() {
            var ppss = GameObject.FindGameObjectsWithTag("Player");
            foreach (var item in ppss) {
                var pps = item.GetComponent<PokdengPlayerScript>();
                if (pps.hasFocus && !pps.IsDisconnect)
                    return item.GetComponent<PhotonView>();
            }
            return null;
        }


        [PunRPC]
        private void RpcRequestData() {
            if (photonView.isMine) {
                // Random.Range with int bounds excludes the maximum, so the value is 1 to 99 and
                // always non-zero, which ends the wait loop remote copies run in Start.
                dirty = (byte)UnityEngine.Random.Range(1, 100);
                TableRefer.Singleton.GetComponent<AutoplaySettingScript>().SendSettingToOther(this);
            }
        }

        /// <summary>
        /// Once the download finishes, copies the setting into the settings UI's temp, marks
        /// autoplay as in use, then calls Close(false) on that UI.
        /// </summary>
        private void SendAutoplaySetting() {
            autoplay.Download(() => {
                var setting_script = TableRefer.Singleton.GetComponent<AutoplaySettingScript>();
                if (setting_script != null) {
                    setting_script.temp = new AutoplaySettingScript.SettingValue(autoplay.setting);
                    autoplay.setting.isUsing = true;
                    setting_script.Close(false);
                }
            });
        }

        IEnumerator load_profile() {
            // Waits for facebookId, which the owner sets only when logged in to Facebook.
            while (string.IsNullOrEmpty(facebookId))
                yield return null;
            // An in-game avatar takes priority; the Facebook picture is requested only when none
            // resolves.
            var avatar_texture = SelectAvatarUI.GetProfileAvatar(Avatar);
            if (avatar_texture == null) {
                if (FB.IsLoggedIn) {
                    FB.API(facebookId + "/picture?width=" + ProfileSize + "&height=" + ProfileSize, HttpMethod.GET, delegate (IGraphResult fb_callback) {
                        if (fb_callback.Texture != null) {
                            profileImage = fb_callback.Texture;
                        }
                    }, null);
                }
            }
            else {
                profileImage = avatar_texture;
            }
        }

        private Coroutine c_animate_money;
        /// <summary>
        /// Stops any running animation so two tweens never write the money text at once.
        /// </summary>
        private void UpdateMoney(object to_money, object prev_money) {
            if (c_animate_money != null) StopCoroutine(c_animate_money);
            c_animate_money = StartCoroutine(animate_money((float)to_money));
        }

        /// <summary>
        /// Resolves slot 1 to 3 to its PokdengHand; returns null for an empty slot, a view ID not
        /// found, or any other index.
        /// </summary>
        private PokdengHand GetHand(int index) {
            if (index == 1 && hand1 != -1) {
                var view = PhotonView.Find(hand1);
                if (view != null) {
                    return view.GetComponent<PokdengHand>();
                }
            }
            if (index == 2 && hand2 != -1) {
                var view = PhotonView.Find(hand2);
                if (view != null) {
                    return view.GetComponent<PokdengHand>();
                }
            }
            if (index == 3 && hand3 != -1) {
                var view = PhotonView.Find(hand3);
                if (view != null) {
                    return view.GetComponent<PokdengHand>();
                }
            }
            return null;
        }

        private IEnumerator animate_money(float to_money) {
            List<PokdengHand> hands = new List<PokdengHand>();
            for (int i = 0; i < 3; i++) {
                var hand = GetHand(i + 1);
                if (hand != null)
                    hands.Add(hand);
            }
            if (hands.Count > 0) {
                // Starts from the number currently shown on the first hand, which must parse as a
                // float; every hand's label then tweens together.
                float start = float.Parse(hands[0].refer.money.text);
                float end = to_money;
                float value = 0f;
                while (value < 1) {
                    // Advances by twice the frame time, so the tween lasts about half a second; at
                    // 60 fps each frame adds about 0.033.
                    value = Mathf.Clamp(value + Time.deltaTime * 2f, 0f, 1f);
                    for (int i = 0; i < hands.Count; i++) {
                        hands[i].refer.money.text = Mathf.Lerp(start, end, value).ToString("N0");
                    }
                    yield return null;
                }
            }
            // Only the owning instance for this account refreshes the seat state after the
            // animation.
            if (photonView.isMine && playfabId == PF_User.info.AccountInfo.PlayFabId)
                EmptySeat.RefreshState();
        }

        private void UpdateDisconnect(object to_dis, object prev_dis) {
            bool dis = (bool)to_dis;
            for (int i = 0; i < 3; i++) {
                var hand = GetHand(i + 1);
                if (hand != null) {
                    hand.refer.disconnect.gameObject.SetActive(dis);
                }
            }
        }

        /// <summary>
        /// Entries are "playfabID_hand" for hands with an owner ID and a hand index above -1; ID X
        /// with hand 2 gives "X_2".
        /// </summary>
        public static string[] GetHandList() {
            List<string> list = new List<string>();
            foreach (var item in PokdengMain.Hands) {
                if (!string.IsNullOrEmpty(item.playfabID) && item.hand > -1) {
                    list.Add(item.playfabID + "_" + item.hand);
                }
            }
            return list.ToArray();
        }

        public static string[] GetHandListWithPlay() {
            List<string> list = new List<string>();
            foreach (var item in PokdengMain.Hands) {
                if (!string.IsNullOrEmpty(item.playfabID) && item.hand > -1 && item.IsPlaying) {
                    list.Add(item.playfabID + "_" + item.hand);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Distinct IDs in PokdengMain.Hands order; unlike the lists above, empty IDs are not
        /// filtered out.
        /// </summary>
        public static string[] GetPlayfabIDList() {
            List<string> list = new List<string>();
            foreach (var item in PokdengMain.Hands) {
                if (!list.Contains(item.playfabID)) {
                    list.Add(item.playfabID);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Finds every PokdengHand in the scene, ordered by its CompareTo.
        /// </summary>
        public static PokdengHand[] GetHandObjList() {
            var hands = FindObjectsOfType<PokdengHand>();
            Array.Sort(hands, delegate (PokdengHand a, PokdengHand b) { return a.CompareTo(b); });
            return hands;
        }

        /// <summary>
        /// Steps run in order: sub-hands are removed, hand 1 moves to seat 9, and this client
        /// requests master status. Only once it is master does it take seat 9 in the room and
        /// publish room properties. Hand 1 must exist.
        /// </summary>
        public IEnumerator SetToDealer() {
            RemoveSubHand();
            var hand = GetHand(1);
            hand.seat = 9;
            TableRefer.Singleton.isSort = false;
            hand.UpdatePosition(hand.seat, 0);
            PhotonNetwork.SetMasterClient(PhotonNetwork.player);
            while (!PhotonNetwork.isMasterClient)
                yield return null;
            var room_script = PokdengMain.Singleton.GetComponent<RoomScript>();
            room_script.TakeSeat(9, hand.photonView.viewID.ToString());
            room_script.UpdateRoomProperties();
        }

        [ContextMenu("Disconnect")]
        void Disconnect() {
            PhotonNetwork.Disconnect();
        }

        [PunRPC]
        void RpcLostFocus() {
            hasFocus = false;
            lostFocusEnd = Time.time + idleTime;
        }

        [PunRPC]
        void RpcHasFocus() {
            hasFocus = true;
            // Pushes the kick deadline far ahead while the player is focused.
            lostFocusEnd = Time.time + 100000000;
        }

        [PunRPC]
        void RpcUpdateAPS(string json_setting) {
            // Applies the settings; then, if autoplay is on, records current money, truncated to
            // int, as the auto-leave baseline.
            RpcUpdateAPS_WithoutSetMoney(json_setting);
            if (autoplay.setting.isUsing == true)
                autoplay.InitialMoneyForAutoLeave = (int)money;
        }

        [PunRPC]
        void RpcUpdateAPS_WithoutSetMoney(string json_setting) {
            // The parsed value passes through the copy constructor before being stored.
            var temp = JsonUtility.FromJson<AutoplaySettingScript.SettingValue>(json_setting);
            autoplay.setting = new AutoplaySettingScript.SettingValue(temp);
        }

        public void RemoveSubHand() {
            // Removes slots 2 and 3, then publishes room properties once.
            RemoveSubHand(2);
            RemoveSubHand(3);
            PokdengMain.Singleton.GetComponent<RoomScript>().UpdateRoomProperties();
        }

        public void RemoveSubHand(int index) {
            PokdengHand hand = GetHand(index);
            if (hand == null) return;
            var seat = hand.seat;
            // Clears the slot before destroying the networked hand, so this player no longer
            // refers to it.
            if (index == 2)
                hand2 = -1;
            else if (index == 3)
                hand3 = -1;

            PhotonNetwork.Destroy(hand.gameObject);
            EmptySeat.RefreshState();
        }
    }

    public static class ArrayTestHelper {
        /// <summary>
        /// Joins with "_" by default, the separator the hand list entries use.
        /// </summary>
        public static string ArrayToString(this string[] array, string join = "_") {
            return string.Join(join, array);
        }
    }
}
