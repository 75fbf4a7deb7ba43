/*
 * Keeps the table's seat map as synced string variables named TS_seat0 up to TS_seat{MaxSeat-1}.
 * Each holds a hand's PhotonView id, or an empty string for a free seat. TakeSeat and SwitchSeat
 * restart a coroutine that rebuilds the map from the PokdengHand objects in the scene. It then
 * publishes the seated owners' Facebook ids and the value of seat 9 to the Photon room properties.
 * The master client also republishes through a timer driven from FixedUpdate. Start must run
 * before any seat accessor, because it creates the seat keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pokdeng
{

    public class RoomScript : Photon.PunBehaviour
    {
        /// <summary>
        /// Supplies the shared variable dictionary; it is looked up in Start, so Var cannot be used
        /// before then.
        /// </summary>
        PUN_VarSerialize varSync;
        private Dictionary<string,PUN_Var> Var {
            get { return varSync.Var; }
        }
        
        public string GetSeat(int index)
        {
            return (string)Var["TS_seat" + index].Value;
        }
        
        public PUN_Var GetSeatObj(int index)
        {
            return Var["TS_seat" + index];
        }
        
        public int MaxSeat = 10;
        
        public int TryTakeEmptySeat(string view_id)
        {
            int emptySeat = FindEmptySeat();
            if (emptySeat != -1) TakeSeat(emptySeat, view_id);
            return emptySeat;
        }

        Coroutine c_update_room_props;
        MyTimeout refreshRoom;

        public int FindEmptySeat()
        {
            int index = -1;
            // The last seat is tried first, so with the default MaxSeat of 10 a newcomer takes
            // seat 9 when it is free, otherwise the lowest free index; -1 means every seat is
            // taken.
            if(string.IsNullOrEmpty(GetSeat(MaxSeat - 1)))
            {
                return MaxSeat - 1;
            }
            for (int i = 0; i < MaxSeat; i++)
            {
                PUN_Var seat = GetSeatObj(i);

                if (string.IsNullOrEmpty((string)seat.Value))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }
        
        public void SwitchSeat(int from_index, int to_index)
        {
            // Both values are read before either is written, so the two seats trade contents, and
            // the room properties are then republished.
            var v2 = GetSeatObj(to_index).Value;
            var v1 = GetSeatObj(from_index).Value;
            GetSeatObj(to_index).Value = v1;
            GetSeatObj(from_index).Value = v2;
            UpdateRoomProperties();
        }
        
        public void LeaveSeat(int index)
        {
            // Unlike TakeSeat, clearing a seat does not republish the room properties.
            GetSeatObj(index).Value = string.Empty;
        }
        
        public void TakeSeat(int index, int view_id)
        {
            TakeSeat(index, view_id.ToString());
        }
        
        public void TakeSeat(int index, string view_id)
        {
            GetSeatObj(index).Value = view_id;
            UpdateRoomProperties();
        }

        public void UpdateRoomProperties()
        {
            // Stopping the running coroutine first means only the latest request reaches
            // SetCustomProperties.
            if (c_update_room_props != null) StopCoroutine(c_update_room_props);
            c_update_room_props = StartCoroutine(doUpdateRoomProperties());
        }

        IEnumerator doUpdateRoomProperties()
        {
            ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();

            var temp = new List<string>();

            // First pass: each hand writes its own view id into the seat it reports, waiting frame
            // by frame until its PH_seat value has arrived and its seat is no longer -1.
            var hands = GameObject.FindObjectsOfType<PokdengHand>();
            foreach(var item in hands)
            {
                while(!item.Var.ContainsKey("PH_seat")) yield return null;
                while(item.seat == -1) yield return null;
                if(item.seat != -1) GetSeatObj(item.seat).Value = item.photonView.viewID.ToString();
            }

            // Second pass: seats whose view no longer exists are cleared; otherwise the owner's
            // Facebook id is collected in seat order, waiting until the owner data has synced.
            for (int i = 0; i < MaxSeat; i++)
            {
                string view_id = GetSeatObj(i).Value.ToString();

                if (string.IsNullOrEmpty(view_id)) continue;

                var view = PhotonView.Find(int.Parse(view_id));
                if (view == null)
                {
                    GetSeatObj(i).Value = string.Empty;
                    continue;
                }
                var hand = view.GetComponent<PokdengHand>();

                while(!hand.Var.ContainsKey("PH_owner")) yield return null;
                while(hand.ownerViewID == -1) yield return null;

                var owner = hand.GetOwner;

                while(owner.facebookId == string.Empty) yield return null;

                temp.Add(owner.facebookId);
            }
            
            // The packed id list is prefixed with one random digit from 0 to 8, since the int
            // overload of Random.Range excludes its upper bound.
            hash.Add("us", Random.Range(0, 9)+RoomHelper.Pack(temp.ToArray()));
            
            // The dealer entry is seat index 9, which is the last seat when MaxSeat is 10.
            hash.Add("dealer", GetSeat(9));
            PhotonNetwork.room.SetCustomProperties(hash);
        }
        
        void Start()
        {
            varSync = GetComponent<PUN_VarSerialize>();
            for (int i = 0; i < MaxSeat; i++)
            {
                // Every seat starts as an empty string, which FindEmptySeat treats as free.
                Var.Add("TS_seat"+i, new PUN_Var(string.Empty));
            }

            refreshRoom = new MyTimeout();
            // SetRoomDirty is the timer's callback, with 30 passed for both values; the timer only
            // advances from FixedUpdate.
            refreshRoom.Reset(30f, ()=>SetRoomDirty(), 30f);
        }
        
        void FixedUpdate()
        {
            if(refreshRoom != null)
                refreshRoom.Update();
        }
        
        public void SetRoomDirty()
        {
            // Only the master client republishes on this timer.
            if (!PhotonNetwork.isMasterClient) return;

            UpdateRoomProperties();
        }
    }
    
}
