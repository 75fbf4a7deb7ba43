/*
 * Serialises requests for new hands through the master client. A client broadcasts its account id,
 * and the master appends it to a comma-separated queue held in a synced var. The master works
 * through the queue one entry at a time, skipping a head that is empty or already holds two hands.
 * Otherwise the head gets the first free seat or a failure notice, both sent by RPC to all
 * clients; on accept, the matching client instantiates the hand. A five-second timeout drops the
 * head if no success arrives. Initial must run before the queue is used, since it registers the
 * synced var.
 */
using UnityEngine;
using System;

namespace Pokdeng
{
    public class CreateHandScript : Photon.PunBehaviour
    {
        public string handPrefab = "Pokdeng/[Online] Hand";

        public PUN_VarSerialize varSync;
        private MyTimeout timeout;
        /// <summary>
        /// True while the master is handling the head request; new requests only join the queue.
        /// </summary>
        public bool IsProcessing;

        /// <summary>
        /// The queue lives in a synced string var, so every change replaces the whole comma-joined
        /// text.
        /// </summary>
        public string MyList
        {
            get { return (string)varSync.Var["CHS_list"].Value; }
            set { varSync.Var["CHS_list"].Value = value; }
        }

        /// <summary>
        /// An empty list yields an empty string instead of being split.
        /// </summary>
        private string GetItem(int index)
        {
            if (string.IsNullOrEmpty(MyList))
            {
                return string.Empty;
            }
            string[] split = MyList.Split(',');
            return split[index];
        }
        private void AddItem(string playfab_id)
        {
            if (string.IsNullOrEmpty(MyList))
            {
                MyList = playfab_id;
            }
            else
            {
                MyList += "," + playfab_id;
            }
        }
        /// <summary>
        /// Rebuilds the list without the entry at index and joins it again.
        /// </summary>
        private void RemoveItem(int index)
        {
            if (string.IsNullOrEmpty(MyList))
            {
                return;
            }

            string[] split = MyList.Split(',');
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            list.AddRange(split);
            list.RemoveAt(index);
            MyList = string.Join(",", list.ToArray());
        }
        /// <summary>
        /// Entry count. An empty string counts as zero, rather than as the single empty entry that
        /// Split would give.
        /// </summary>
        private int GetCount
        {
            get
            {
                if (string.IsNullOrEmpty(MyList))
                {
                    return 0;
                }
                string[] split = MyList.Split(',');
                return split.Length;
            }
        }

        public void Initial()
        {
            varSync = GetComponent<PUN_VarSerialize>();

            varSync.Var.Add("CHS_list", new PUN_Var(string.Empty));
        }

        /// <summary>
        /// The timeout only advances here.
        /// </summary>
        void FixedUpdate()
        {
            if(timeout != null)
            {
                timeout.Update();
            }
        }

        public void CreateHand()
        {
            photonView.RPC("RpcRequestCreateHand", PhotonTargets.All, PF_User.info.AccountInfo.PlayFabId);
        }

        [PunRPC]
        private void RpcRequestCreateHand(string from_playfab_id)
        {
            // Sent to all clients, but the other clients return at once. Each request restarts the
            // five-second countdown. If a request is already in progress, the new id just waits in
            // the queue.
            if(!PhotonNetwork.isMasterClient)
            {
                return;
            }

            Debug.Log("Add Hand: " + from_playfab_id);
            AddItem(from_playfab_id);

            if(timeout == null)
            {
                timeout = new MyTimeout();
            }
            timeout.Reset(5f, () =>
            {
                timeout.Stop = true;
                DoNext();
            }, 5f);

            if(IsProcessing)
            {
                return;
            }

            DoCreate();
        }

        private void DoCreate()
        {
            IsProcessing = true;

            string first_in_list = GetItem(0);
            Debug.Log("Create: " + first_in_list);

            // For example, a head id that already owns two Hand-tagged objects is dropped, and the
            // next entry is tried.
            if (string.IsNullOrEmpty(first_in_list) || HowManyHandThisPlayerHave(first_in_list) >= 2)
            {
                IsProcessing = false;
                DoNext();
                return;
            }


            // A seat index of zero or more is accepted. Otherwise every client is told of the
            // failure, and the queue moves on.
            int empty_seat = FindEmptySeat();
            if(empty_seat >= 0)
            {
                photonView.RPC("RpcAccept", PhotonTargets.All, empty_seat, first_in_list);
            }
            else
            {
                photonView.RPC("RpcFail", PhotonTargets.All, first_in_list);
                IsProcessing = false;
                DoNext();
            }
        }

        /// <summary>
        /// Drops the head and starts the next request if any entries remain.
        /// </summary>
        private void DoNext()
        {
            Debug.Log("Create Hand Next");

            RemoveItem(0);

            if(GetCount > 0)
            {
                DoCreate();
            }
        }

        [PunRPC]
        private void RpcAccept(int seat_index, string playfab_id)
        {
            // Every client receives this, but only the one whose account id matches creates the
            // hand. It creates the hand as a networked object and fills in the owner view, account
            // id, seat and first free hand slot.
            if(PF_User.info.AccountInfo.PlayFabId != playfab_id)
            {
                return;
            }
            Debug.Log("Create Hand OK" + seat_index);
            GameObject hand_object = PhotonNetwork.Instantiate(handPrefab, Vector3.zero, Quaternion.identity, 0);
            PokdengHand hand = hand_object.GetComponent<PokdengHand>();

            hand._owner = PokdengPlayerScript.LocalPlayer.photonView.viewID;
            hand._playfabID = PF_User.info.AccountInfo.PlayFabId;
            hand._seat = seat_index;

            hand._hand = GetHand();
        }

        [PunRPC]
        private void RpcFail(string playfab_id)
        {
            if(PF_User.info.AccountInfo.PlayFabId != playfab_id)
            {
                return;
            }
            Debug.Log("Create Hand Failed");

            int hand_count = 0;
            GameObject[] hands = GameObject.FindGameObjectsWithTag("Hand");
            foreach (var hand in hands)
            {
                PokdengHand hand_comp = hand.GetComponent<PokdengHand>();
                if (hand_comp.playfabID == PF_User.info.AccountInfo.PlayFabId)
                {
                    hand_count++;
                }
            }

            // With no hands yet, the player has no place at the table, so the popup offers to
            // leave the room. Otherwise it only says that no more hands can be added.
            if (hand_count == 0)
            {
                ErrorScript.Popup(TextData.sorry_full_is_full, TextData.leave, () =>
                {
                    if (PhotonNetwork.inRoom)
                    {
                        PhotonNetwork.LeaveRoom();
                    }
                }, true);
            }
            else
            {
                ErrorScript.Popup(TextData.sorry_cant_add_more_hand, TextData.yes, () =>
                {
                }, true);
            }
        }

        [PunRPC]
        private void RpcSuccessedCreateHand(int seat, int hand_view_id)
        {
            // Ends the countdown. Where PokdengMain.IsMine holds, the seat is taken for the new
            // hand's view id and the queue moves on.
            timeout.Stop = true;

            if (PokdengMain.IsMine)
            {
                IsProcessing = false;
                RoomScript room = this.GetComponent<RoomScript>();
                room.TakeSeat(seat, hand_view_id.ToString());
                DoNext();
            }
        }

        public static int FindEmptySeat()
        {
            RoomScript room = PokdengMain.Singleton.GetComponent<RoomScript>();
            return room.FindEmptySeat();
        }

        /// <summary>
        /// Returns the first free hand slot from 1 to 3, or -1 when all three are used.
        /// </summary>
        public static int GetHand()
        {
            int hand = -1;
            if (PokdengPlayerScript.LocalPlayer.hand1 == -1)
            {
                hand = 1;
            }
            else if (PokdengPlayerScript.LocalPlayer.hand2 == -1)
            {
                hand = 2;
            }
            else if (PokdengPlayerScript.LocalPlayer.hand3 == -1)
            {
                hand = 3;
            }

            return hand;
        }

        /// <summary>
        /// Counts the Hand-tagged objects whose playfabID matches.
        /// </summary>
        public static int HowManyHandThisPlayerHave(string player_id)
        {
            int hand_count = 0;
            GameObject[] hands = GameObject.FindGameObjectsWithTag("Hand");
            for (int i = 0; i < hands.Length; i++)
            {
                PokdengHand hand = hands[i].GetComponent<PokdengHand>();
                if (hand.playfabID == player_id)
                {
                    hand_count++;
                }
            }

            return hand_count;
        }
    }
}
