/*
 * Handles Photon room events for the Pokdeng table. It removes disconnected players' networked
 * objects, closes the room when the dealer is removed and tears the game down after leaving. On
 * the master client, a disconnect marks that player's script, and removal goes ahead only while
 * the game is waiting or between games. The removal coroutine destroys the player's hands and
 * player object, then, if that player was the dealer, sets "closegame" on the local player's
 * properties. Every client sees that change and leaves the room, and OnLeftRoom unloads the table
 * scene through CleanUpGame. Start sets Singleton, which the static members use.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ExitGames.Client.Photon;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;

namespace Pokdeng
{
    public class HandlePhotonCallback : Photon.PunBehaviour
    {
        public static HandlePhotonCallback Singleton;
        
        private void Start()
        {
            Singleton = this;
        }

        /// <summary>
        /// These hold the running removal coroutine and the playfab id it works on; DeletePlayer
        /// uses both to restart a removal of the same player.
        /// </summary>
        private Coroutine deleteing_player;
        private string deleteing_id;

        bool TestDealer()
        {
            // Returns true only when the room has a non-empty "dealer" property.
            if (PhotonNetwork.room.CustomProperties.ContainsKey("dealer"))
            {
                if (string.IsNullOrEmpty((string)PhotonNetwork.room.CustomProperties["dealer"]))
                    return false;

                return true;
            }

            return false;
        }
        private void KickPlayer()
        {
            NoticScript.Show("ห้องปิดตัวลง เนื่องจากไม่มีเจ้ามือ", "รับทราบ", () => { }, "notification window");
            TableRefer.Singleton.GetComponent<StartGame>().Quit();
        }

        public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            // Index 1 of the array holds the changed properties, and index 0 holds the player they
            // belong to.
            ExitGames.Client.Photon.Hashtable propertiesThatChanged = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;

            if (propertiesThatChanged.ContainsKey("closegame"))
                if ((bool)propertiesThatChanged["closegame"])
                {
                    // The dealer gets no notice but still leaves like everyone else.
                    if (!(PokdengPlayerScript.LocalPlayer.IsDealer))
                    {
                        NoticScript.Show("ห้องปิดตัวลง เนื่องจากไม่มีเจ้ามือ", "รับทราบ", () => { }, "notification window");
                    }
                    PhotonNetwork.LeaveRoom();
                }

            if (propertiesThatChanged.ContainsKey("online"))
            {
                int isOnline = (int)propertiesThatChanged["online"];
                if (isOnline == 1)
                {
                }
                else if (isOnline == 0)
                {
                }
            }
            else
            {

            }

        }

        public override void OnDisconnectedFromPhoton()
        {
            // Skips the popup when the application is not playing.
            if (!Application.isPlaying)
                return;

            Debug.Log("Legit Disconnected: " + photonView);

            ErrorScript.Popup("อินเทอร์เน็ตของท่านไม่เสถียร เพื่อป้องกันการเงินของท่าน\nระบบจึงจำเป็นตัดท่านออก กรุณากดเข้าเล่นใหม่อีกครั้งค่ะ", "กลับสู่หน้าเมนูหลัก", () =>
            {
                SceneManager.LoadScene("_MainMenu");
            }, true);
        }

        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            Debug.Log("on player disconnect: " + otherPlayer.NickName);

            // Only the master client removes players, so each removal runs once per room.
            if (!PhotonNetwork.isMasterClient)
                return;

            PokdengPlayerScript player = GetPlayer(otherPlayer);
            if (player != null)
            {
                Debug.Log("disconnect: " + player.displayName);
                // TryToRemoveDCedPlayer checks this flag before removing anyone.
                player.IsDisconnect = true;
                TryToRemoveDCedPlayer(player);
            }
        }

        public override void OnLeftRoom()
        {
            if (!Application.isPlaying)
                return;

            Debug.Log(DateTime.Now.ToString() + " leave room...");

            StartGame startGame = TableRefer.Singleton.GetComponent<StartGame>();

            // This runs on every client that leaves, including after a "closegame" change.
            CleanUpGame(startGame.SceneName, startGame.QuitScene);

            BGMScript.SetMixer(BGMScript.MySnapshot.Lobby);
        }

        public static void CleanUpGame(string current_scene, string next_scene)
        {
            if (LobbyUI.Singleton != null)
                LobbyUI.Singleton.canvas.Show(true);

            PoolObject.DestroyPool();

            // Coroutines are stopped before Destroy, because Destroy only takes effect at the end
            // of the frame.
            PokdengMain[] mains = GameObject.FindObjectsOfType<PokdengMain>();
            for (int i = 0; i < mains.Length; i++)
            {
                mains[i].StopAllCoroutines();
                GameObject.Destroy(mains[i].gameObject);
            }


            PokdengPlayerScript[] players = GameObject.FindObjectsOfType<PokdengPlayerScript>();
            for (int i = 0; i < players.Length; i++)
            {
                players[i].StopAllCoroutines();
                GameObject.Destroy(players[i].gameObject);
            }

            PokdengHand[] hands = GameObject.FindObjectsOfType<PokdengHand>();
            for (int i = 0; i < hands.Length; i++)
            {
                hands[i].StopAllCoroutines();
                GameObject.Destroy(hands[i]);
            }

            PokdengConnection[] connects = GameObject.FindObjectsOfType<PokdengConnection>();
            for (int i = 0; i < connects.Length; i++)
                GameObject.Destroy(connects[i]);

            // The table scene is unloaded asynchronously; the lobby canvas was already shown
            // above.
            SceneManager.UnloadSceneAsync(current_scene);

        }

        //remove player's hand
        public static void DeletePlayer(string playfab_id)
        {
            if (!PhotonNetwork.isMasterClient)
                return;

            Debug.Log("delete player: " + playfab_id);
            // Only a removal of the same player starts over; another player's removal runs on.
            if (Singleton.deleteing_player != null && Singleton.deleteing_id == playfab_id)
                Singleton.StopCoroutine(Singleton.deleteing_player);

            Singleton.deleteing_id = playfab_id;
            Singleton.deleteing_player = Singleton.StartCoroutine(Singleton.CoroutineDeletePlayer(playfab_id));
        }

        public static void TryToRemoveDCedPlayer(PokdengPlayerScript player)
        {

            if (player != null)
                if (player.IsDisconnect)
                {
                    // A player whose autoplay goes on after a disconnect stays at the table.
                    if (player.autoplay.Is_DC_continue_playing()) return;
                    // Removal happens only in the Waiting or NextGame state; in any other state
                    // this call does nothing.
                    if (PokdengMain.Singleton.gameState == PokdengMain.State.Waiting
                        || (PokdengMain.Singleton.gameState == PokdengMain.State.NextGame))
                        DeletePlayer(player.playfabId);
                }
        }

        IEnumerator CoroutineDeletePlayer(string playfab_id)
        {
            // These arrays are taken once, so objects spawned later are not seen by this
            // coroutine.
            PokdengPlayerScript[] players = GameObject.FindObjectsOfType<PokdengPlayerScript>();

            PokdengHand[] hands = GameObject.FindObjectsOfType<PokdengHand>();

            bool is_dealer = false;

            for (int i = 0; i < hands.Length; i++)
                if (hands[i].playfabID == playfab_id)
                {
                    // PhotonNetwork.Destroy is called only once this client owns the view, so the
                    // coroutine yields one frame at a time until it does.
                    while (!hands[i].photonView.isMine)
                        yield return null;
                    PhotonNetwork.Destroy(hands[i].photonView);
                }

            for (int i = 0; i < players.Length; i++)
                if (players[i].playfabId == playfab_id)
                {
                    while (!players[i].photonView.isMine)
                        yield return null;

                    // This is read before the destroy, while the player object still exists.
                    is_dealer = players[i].IsDealer;
                    PhotonNetwork.Destroy(players[i].photonView);
                }

            // Half a second passes before the room is closed or its properties updated.
            yield return new WaitForSeconds(0.5f);

            if (is_dealer)
                OnDealerHandGotDeleted();

            PokdengMain.Singleton.GetComponent<RoomScript>().UpdateRoomProperties();

        }

        public void OnDealerHandGotDeleted()
        {
            CloseRoom();
        }

        public static void CloseRoom()
        {
            PhotonPlayer player = PhotonNetwork.player;

            ExitGames.Client.Photon.Hashtable action = new ExitGames.Client.Photon.Hashtable();
            action.Add("closegame", true);

            // Setting it on the local player makes every client, this one included, get
            // OnPhotonPlayerPropertiesChanged with "closegame" true and leave.
            player.SetCustomProperties(action);
        }



        void DrawPlayerGUI(PhotonPlayer player)
        {
            // Lists the player's id and nickname, then each custom property, as GUILayout boxes.
            GUILayout.Box(player.ID + ": " + player.NickName);

            foreach (System.Collections.DictionaryEntry entry in player.CustomProperties)
                GUILayout.Box(entry.Key + ": " + entry.Value.ToString());
        }


        #region try to fix dc bug

        [System.Serializable]
        public class SendFlagDisconnectInput
        {
            /// <summary>
            /// This object is sent as the Cloud Script argument, so the field name is the key the
            /// server receives.
            /// </summary>
            public string player_id;
        }

        public static void SetDisconnectMoneyOnServer(string playfab_id)
        {
            // Calls the PlayFab Cloud Script function SaveDCPlayer with the player id and raises a
            // PlayStream event; success is ignored and failures are only logged.
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "SaveDCPlayer",
                FunctionParameter = new SendFlagDisconnectInput()
                {
                    player_id = playfab_id
                },
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(request,
                (ExecuteCloudScriptResult result) =>
                {
                    //do nothing
                },
                (PlayFabError error) =>
                {
                    Debug.LogError("SaveDCPlayer: " + error.ToString());
                });
        }

        #endregion

        PokdengPlayerScript GetPlayer(PhotonPlayer player)
        {
            PokdengPlayerScript[] scripts = FindObjectsOfType<PokdengPlayerScript>();
            PokdengPlayerScript found = null;
            foreach (PokdengPlayerScript script in scripts)
            {
                // Compares the Photon player's "id" custom property with each script's playfabId;
                // if several match, the last one found is returned, and if none match the result
                // is null.
                if (script.playfabId == (string)player.CustomProperties["id"])
                    found = script;
            }
            return found;
        }
    }
}
