/*
 * Controls the game scene: on Start it waits for the shared main game object to be spawned and
 * synced, spawns this player's connection object, listens to game-state changes, and then unlocks
 * the table. Leaving is a toggle carried out only in the Waiting or NextGame state; if pressed
 * mid-round it is deferred until a state change reaches one of those. An owner timestamp refreshed
 * on every state change lets each client disconnect when the game stalls. The nested Setting class
 * draws a per-round history graph of card values and money.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Pokdeng;
using UnityEngine.UI.Extensions;

public class StartGame : MonoBehaviour {

    public string MainGame;
    public string PlayerConnection;
    public string SceneName = "_PokdengGame";
    public string QuitScene = "_MainMenu";

    public Text roomNumber;
    public GameObject QuitButton;
    public GameObject[] ToggleQuitFX;

    public CanvasGroup table;
    public GameObject RoomText;

    public bool IsWaitForQuit = false;
    /// <summary>
    /// Setting this also shows the quit indicators and hides the room text, or the reverse.
    /// </summary>
    public bool WannaQuit {
        get { return IsWaitForQuit; }
        set {
            IsWaitForQuit = value;
            for (int i = 0; i < ToggleQuitFX.Length; i++)
            {
                ToggleQuitFX[i].SetActive(value);
            }
            RoomText.SetActive(!value);
        }
    }
    /// <summary>
    /// Guards DoQuit so the leave sequence runs only once.
    /// </summary>
    bool is_quiting = false;
    public GameObject build;
    void Awake() {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    /// <summary>
    /// When the build object is active the whole setup is skipped and the table stays
    /// non-interactive. Otherwise only the master client spawns the main game object, and every
    /// client waits for it and its synced vars before creating a player connection.
    /// </summary>
    IEnumerator Start () {
        table.interactable = false;
        BGMScript.SetMixer(BGMScript.MySnapshot.Gameplay);
        is_quiting = false;
        WannaQuit = false;
        QuitButton.SetActive(false);
        if (LobbyUI.Singleton != null) {
            LobbyUI.Singleton.GetComponent<MainPlayfab>().news.news.SetActive(false);
        }
        if (!build.activeSelf) {
            if (PhotonNetwork.isMasterClient) {
                // Instantiate hand and terminal
                PhotonNetwork.InstantiateSceneObject(MainGame, Vector3.zero, Quaternion.identity, 0, null);
            }
            // Wait until can get the main game
            yield return new WaitForSeconds(1f);
            while (PokdengMain.Singleton == null) {
                yield return null;
            }
            while (PokdengMain.Singleton.varSync == null) {
                yield return null;
            }
            while (!PokdengMain.Singleton.varSync.IsInitial) {
                yield return null;
            }
            yield return null;

            CreatePlayerConnection();
            
            QuitButton.SetActive(true);
            
            PokdengMain.Singleton.Var["PM_gameState"].OnValueChange.AddListener(OnGameStateChange);
            AudioManager.Play("welcome", Vector3.zero);
            RoomInfoStruct room_setting = RoomInfoHelper.GetInfo(PhotonNetwork.room);
            roomNumber.text = "ห้อง " + room_setting.number + " <color=white>" + PhotonNetwork.room.Name + "</color>";
            // A further 2 seconds pass before the table accepts input.
            yield return new WaitForSeconds(2f);
            table.interactable = true;
        }
    }

    bool IsKicking = false;
    /// <summary>
    /// Outside Waiting, if more than 120 seconds of Photon time pass since the owner last stamped a
    /// state change, the client disconnects once; e.g. stamp 1000 and time 1121 triggers it. A
    /// stamp of 0 is treated as not yet set.
    /// </summary>
    void FixedUpdate() {
        if (IsKicking)
            return;
        if (PokdengMain.Singleton != null) {
            if (PokdengMain.Singleton.gameState != PokdengMain.State.Waiting && PokdengMain.Singleton.TimeStamp != 0 && PhotonNetwork.time > PokdengMain.Singleton.TimeStamp + 120) {
                IsKicking = true;
                PhotonNetwork.Disconnect();
            }
        }
    }
    
    /// <summary>
    /// A player already listed in the room always gets in; anyone else gets in only if the room is
    /// not full, otherwise a popup offers to leave.
    /// </summary>
    void CreatePlayerConnection() {
        RoomInfoStruct room_setting = RoomInfoHelper.GetInfo(PhotonNetwork.room);
        bool isPlaying_in_here = room_setting.IsInRoom(PF_User.info.AccountInfo.Username);
        bool isFull = room_setting.IsRoomFull();
        bool pass = false;
        if (isPlaying_in_here) {
            pass = true;
        }
        else {
            if (isFull) {
                pass = false;
            }
            else {
                pass = true;
            }
        }
        if (pass) { 
            // enter room
            PhotonNetwork.Instantiate(PlayerConnection, Vector3.zero, Quaternion.identity, 0);
        }
        else {
            ErrorScript.Popup(TextData.sorry_full_is_full, TextData.leave, () => {
                PhotonNetwork.LeaveRoom();
            }, true);
        }
    }

    
    /// <summary>
    /// A second press cancels a pending quit; the attempt below succeeds only in a waiting state.
    /// </summary>
    public void Quit() {
        WannaQuit = !WannaQuit;
        DoQuit(PokdengMain.Singleton.gameState);
    }

    bool IsWaitingState(PokdengMain.State state) {
        return state == PokdengMain.State.Waiting || state == PokdengMain.State.NextGame;
    }
    /// <summary>
    /// The dealer also sets a "closegame" player property before the leave RPC, and the local
    /// client leaves the room last.
    /// </summary>
    void DoQuit(PokdengMain.State state) {
        if (is_quiting) return;
        if (IsWaitingState(state)) {
            // Quit it properly
            is_quiting = true;
            AudioManager.Play("leave", Vector3.zero);
            PlayerPrefs.DeleteKey("is_using_dc_play");
            if (PokdengHand.Dealer == null) {
                PokdengHand.UpdateDealer();
            }
            if (PokdengPlayerScript.LocalPlayer.IsDealer) {
                // close game
                PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable {
                    { "closegame", true }
                });
            }
            PokdengMain.Singleton.photonView.RPC("RpcLeaveRoom", PhotonTargets.All, PF_User.info.AccountInfo.PlayFabId);
            PhotonNetwork.LeaveRoom();
        }


    }
    

    /// <summary>
    /// On Waiting or NextGame the master client tries to remove disconnected players; a pending
    /// quit is retried on every state change, and the owner refreshes the timestamp checked by
    /// FixedUpdate.
    /// </summary>
    void OnGameStateChange(object state, object prev_state) {
        PokdengMain.State _state = (PokdengMain.State)state;
        if (PhotonNetwork.isMasterClient && (_state == PokdengMain.State.Waiting || _state == PokdengMain.State.NextGame)) {
            PokdengPlayerScript[] players = GameObject.FindObjectsOfType<PokdengPlayerScript>();
            for (int i = 0; i < players.Length; i++) {
                HandlePhotonCallback.TryToRemoveDCedPlayer(players[i]);
            }
        }
        if (WannaQuit) {
            DoQuit(_state);
        }
        // Ping to Master Client for checking anti-leaving
        if (PokdengMain.IsMine) {
            PokdengMain.Singleton.TimeStamp = PhotonNetwork.time;
        }
    }
    public void ClickQueueDealer() {
        // A queue request is sent only when no one is already queued, carrying the local player's
        // view ID.
        if (PokdengMain.Singleton.DealerQueue == -1) {
            PokdengMain.Singleton.photonView.RPC("RpcQueueDealer", PhotonTargets.All, PokdengPlayerScript.LocalPlayer.photonView.viewID);
        }
    }
    /// <summary>
    /// Toggles the flag read by S_StartGame when it decides whether to hand over the dealer seat.
    /// </summary>
    public void ClickQuitDealer() {
        PokdengMain.Singleton.WannaQuitDealer = !PokdengMain.Singleton.WannaQuitDealer;
    }

    public void ClickDisconnectContinuePlay() {

    }

    public GraphDrawer graph;
    /// <summary>
    /// Both setting handlers do nothing until a local player exists.
    /// </summary>
    public void OpenSetting() {
        if (PokdengPlayerScript.LocalPlayer == null)
            return;
        graph.DrawHistroyEntry();
    }
    public void CloseSetting() {
        if (PokdengPlayerScript.LocalPlayer == null)
            return;
        graph.CleanUpTemp();
    }

    [System.Serializable]
    public class Setting {

        public Dropdown dropdown1;
        public Dropdown dropdown2;
        public int temp1;
        public int temp2;
        public UILineRenderer uiLine;
        public RectTransform rect;
        public AnimationCurve curve;
        public Transform root;

        public float leftSpace = 10f;
        public float rightSpace = 25f;
        public float textSpace = 20f;

        public GameObject scorePrefab;
        public Text textPrefab;
        public List<GameObject> lineTemp;
        public List<GameObject> scoreTemp;
        public List<GameObject> textTemp;
        public ScrollRect scrollview;
        public Color[] textColor;
        /// <summary>
        /// Number of rounds that fit across the visible width; it sets the spacing between points.
        /// </summary>
        public int MaxEntryPerScene = 20;

        /// <summary>
        /// Replaces all keys so card value maps to a height fraction: 0 gives 0, 9 gives 0.7, and
        /// values between are interpolated.
        /// </summary>
        void CreateCurve() {
            while (curve.length > 0) {
                curve.RemoveKey(0);
            }
            curve.AddKey(0f, 0f);
            curve.AddKey(9f, 0.7f);
            curve.AddKey(10000f, 1f);
        }



        /// <summary>
        /// For a dealer, a line is drawn for every hand in play; otherwise lines are drawn for the
        /// dealer's first hand and the local account's three hands, whose money is summed per round
        /// and written under each round.
        /// </summary>
        public void DrawLine() {
            if (PokdengHand.Dealer != null && PokdengHand.IsDealer) {
                for (int i = 0; i < PokdengMain.Hands.Count; i++) {
                    DrawLine(PokdengMain.Hands[i].playfabID, PokdengMain.Hands[i].hand);
                }
            }
            else {
                // Dealer
                if (PokdengHand.Dealer != null)
                    DrawLine(PokdengHand.Dealer.playfabID, 1);

                // Mine
                List<DrawLineResult> my1 = DrawLine(PF_User.info.AccountInfo.PlayFabId, 1);
                List<DrawLineResult> my2 = DrawLine(PF_User.info.AccountInfo.PlayFabId, 2);
                List<DrawLineResult> my3 = DrawLine(PF_User.info.AccountInfo.PlayFabId, 3);
                List<DrawLineResult> my = DrawLineResult.Merge(my1, my2);
                my = DrawLineResult.Merge(my, my3);

                for (int i = 0; i < my.Count; i++) {
                    DrawText(my[i].money, my[i].point, my[i].offset);
                }
            }
            
        }

        [System.Serializable]
        public class DrawLineResult {
            public float money;
            public Vector3 point;
            public Vector3 offset;
            /// <summary>
            /// Sums the entries of the same round (the same point); a round in only one list keeps its
            /// own money.
            /// </summary>
            public static List<DrawLineResult> Merge(List<DrawLineResult> list1, List<DrawLineResult> list2) {
                // round by round
                List<DrawLineResult> lists = new List<DrawLineResult>();
                for (int i = 0; i < list1.Count; i++) {
                    // Rounds are matched by their x position, since every line uses the same x for
                    // the same round index.
                    DrawLineResult same = list2.Find(r => r.point.x == list1[i].point.x);
                    lists.Add(new DrawLineResult{
                        money = list1[i].money + (same != null ? same.money : 0f),
                        point = list1[i].point,
                        offset = list1[i].offset
                    });
                }
                // Rounds found only in list2 are appended after all of list1's entries, so the
                // result is not sorted by x; list1 at x 10 and 30 with list2 at 30 and 50 gives
                // 10, 30 (summed), 50.
                lists.AddRange(list2.FindAll(r => !list1.Exists(l => l.point.x == r.point.x)));
                return lists;
            }
        }
        /// <summary>
        /// Takes a pooled line and plots one point per round in which this player's given hand
        /// appears, using the first matching entry; x is leftSpace plus the round index times the
        /// spacing, and y is the curved card value times the height.
        /// </summary>
        List<DrawLineResult> DrawLine(string _player_id, int _hand) {
            GameObject gLine = PoolObject.GetPoolItem(uiLine.gameObject);
            UILineRenderer lineRenderer = gLine.GetComponent<UILineRenderer>();
            lineRenderer.transform.SetParent(root, false);
            lineRenderer.transform.localPosition = Vector3.zero;
            gLine.SetActive(true);
            lineTemp.Add(gLine);
            // get content of dictionary
            Dictionary<string, PokdengMain.AGameResult> result = PokdengMain.Singleton.result;
            RectTransform rootTransform = root.GetComponent<RectTransform>();
            float widthRect = rect.rect.width;
            float heightRect = rect.rect.height - 20;
            // With a 400-unit-wide view and 20 entries per screen, each round takes 20 units, so
            // 30 rounds make the content 30 * 20 + 25 = 625 wide.
            float fWidth = widthRect / MaxEntryPerScene;
            rootTransform.sizeDelta = new Vector2(result.Count * fWidth + rightSpace, heightRect);
            // Half the content size converts points measured from the bottom-left into anchored
            // positions relative to the centre.
            Vector3 offset = new Vector3(rootTransform.sizeDelta.x / 2f, rootTransform.sizeDelta.y / 2f, 0);
            List<Vector2> points = new List<Vector2>();
            int index = 0;
            List<DrawLineResult> results = new List<DrawLineResult>();
            foreach (var roundResult in result) {
                for (int j = 0; j < roundResult.Value.results.Count; j++) {
                    // find a card that me or dealer in this round 
                    PokdengMain.ResultEntry entry = roundResult.Value.results[j];
                    if (entry.playfab_id == _player_id && entry.hand == _hand) {
                        // draw
                        Vector3 point = new Vector3(leftSpace + index * fWidth, curve.Evaluate(entry.cards.value) * heightRect, 0);
                        points.Add(point);
                        
                        DrawScore(point, offset);
                        results.Add(new DrawLineResult {
                            money = entry.money,
                            point = point,
                            offset = offset
                        });
                        break;
                    }
                }
                // The index advances even for rounds without this hand, keeping rounds in the same
                // x column across every line.
                index++;
            }
            lineRenderer.Points = points.ToArray();
            // Scrolls to the right end so the latest round is visible.
            scrollview.horizontalNormalizedPosition = 1;
            return results;
        }

        void DrawScore(Vector3 point, Vector3 offset) {
            GameObject score = PoolObject.GetPoolItem(scorePrefab);
            score.transform.SetParent(root, false);
            score.GetComponent<RectTransform>().anchoredPosition3D = point - offset;
            score.SetActive(true);
            scoreTemp.Add(score);
        }

        /// <summary>
        /// Writes money with two decimals at height textSpace under a round; textColor is indexed 0
        /// for a loss, 1 for zero and 2 for a gain, so it needs at least three colours.
        /// </summary>
        void DrawText(float money, Vector3 point, Vector3 offset) {
            int type;
            if (money == 0) {
                type = 1;
            }
            else if (money > 0) {
                type = 2;
            }
            else {
                type = 0;
            }
            GameObject txt = PoolObject.GetPoolItem(textPrefab.gameObject);
            Text uiText = txt.GetComponent<Text>();
            uiText.text = money.ToString("N2");
            uiText.color = textColor[type];
            Vector3 _point = new Vector3(point.x, textSpace, 0);
            txt.transform.SetParent(root, false);
            txt.GetComponent<RectTransform>().anchoredPosition3D = _point - offset;
            txt.SetActive(true);
            textTemp.Add(txt);
        }
    }

}
