/*
 * Holds the table layout and is reached through a static Singleton set in Awake. Start spawns
 * pooled empty-seat markers at each location and keeps the canvas non-interactive until
 * PokdengMain and every hand in the scene have initialised their synced variables, then waits
 * DelayBeforeEnableAddHand seconds more. SortLocalSeat and SortSeat remap seats so the local
 * player's hands land in fixed slots. zoomView, hintArrows and hintViewCard are driven by the
 * card-viewing states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pokdeng
{
    public class TableRefer : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened table wins.
        /// </summary>
        public static TableRefer Singleton;
        public Transform[] locations;
        public Transform[] moneys;
        public List<Transform> localSeats;
        public List<Transform> localMoneys;
        public List<EmptySeat> seats;
        public EmptySeat emptySeatPrefab;
        public Transform root;

        /// <summary>
        /// Needs at least three entries: slots 0 and 1 serve several hands, slot 2 a single hand.
        /// </summary>
        public Transform[] zoomView;
        public bool isSort;
        public CanvasGroup canvas;

        public GameObject hintViewCard;

        public GameObject[] hintArrows;
        public float DelayBeforeEnableAddHand = 5;

        /// <summary>
        /// One hand shows only the centred slot 2; any other count, zero included, shows slots 0
        /// and 1.
        /// </summary>
        public void ResetZoomActive(int hand_count)
        {
            if (hand_count == 1)
            {
                zoomView[0].gameObject.SetActive(false);
                zoomView[1].gameObject.SetActive(false);
                zoomView[2].gameObject.SetActive(true);
            }
            else
            {
                zoomView[0].gameObject.SetActive(true);
                zoomView[1].gameObject.SetActive(true);
                zoomView[2].gameObject.SetActive(false);
            }
        }

        void Awake()
        {
            Singleton = this;
        }

        IEnumerator Start()
        {
            seats = new List<EmptySeat>();

            for (int i = 0; i < locations.Length; i++)
            {
                // Markers come from the pool, are parented without keeping world position and then
                // placed on their location; each marker's index equals its location's index.
                GameObject seat = PoolObject.GetPoolItem(emptySeatPrefab.gameObject);
                seat.transform.SetParent(root, false);
                seat.transform.position = locations[i].position;
                seat.SetActive(true);
                var empty = seat.GetComponent<EmptySeat>();
                empty.index = i;
                seats.Add(empty);
            }

            canvas.interactable = false;
            // Each wait yields a frame at a time until the main script, its synced variables and
            // their initialisation are all present.
            while (PokdengMain.Singleton == null)
            {
                yield return null;
            }

            while (PokdengMain.Singleton.varSync == null)
            {
                yield return null;
            }

            while (!PokdengMain.Singleton.varSync.IsInitial)
            {
                yield return null;
            }

            yield return new WaitForSeconds(1);

            bool ready = false;

            // Rescans every frame until all PokdengHand objects have initialised synced variables;
            // with no hands in the scene this passes immediately.
            while (!ready)
            {
                ready = true;
                PokdengHand[] hands = FindObjectsOfType<PokdengHand>();
                for (int i = 0; i < hands.Length; i++)
                {
                    if (hands[i] == null || hands[i].varSync == null || !hands[i].varSync.IsInitial)
                        ready = false;
                }

                yield return null;
            }

            yield return new WaitForSeconds(DelayBeforeEnableAddHand);
            canvas.interactable = true;
        }

        public void RemoveEmptySeat(int index)
        {
        }

        public void RefillEmptySeat(int index)
        {
        }

        /// <summary>
        /// With a null player the local lists copy locations and moneys in order; this also
        /// requires moneys to be at least as long as locations.
        /// </summary>
        public void SortLocalSeat(PokdengPlayerScript player)
        {
            if (player == null)
            {
                if (localSeats == null) localSeats = new List<Transform>();
                if (localMoneys == null) localMoneys = new List<Transform>();
                localSeats.Clear();
                localMoneys.Clear();
                for (int i = 0; i < locations.Length; i++)
                {
                    localSeats.Add(locations[i]);
                    localMoneys.Add(moneys[i]);
                }

                return;
            }

            // After one sort, later calls with a player do nothing until isSort is cleared
            // elsewhere.
            if (isSort) return;

            int my_seat1 = -1;
            int my_seat2 = -1;
            int my_seat3 = -1;
            // A value of -1 means the player has no such hand; otherwise the hand's network view
            // gives its seat number.
            if (player.hand1 != -1)
            {
                my_seat1 = PhotonView.Find(player.hand1).GetComponent<PokdengHand>().seat;
            }

            if (player.hand2 != -1)
            {
                my_seat2 = PhotonView.Find(player.hand2).GetComponent<PokdengHand>().seat;
            }

            if (player.hand3 != -1)
            {
                my_seat3 = PhotonView.Find(player.hand3).GetComponent<PokdengHand>().seat;
            }

            Debug.Log("player: " + player.photonView.viewID + " seat1: " + my_seat1 + "_seat2: " + my_seat2 + "_seat3: " + my_seat3);

            isSort = true;
            List<Transform> newLocs = new List<Transform>();
            newLocs.AddRange(locations);
            List<Transform> newMoneys = new List<Transform>();
            newMoneys.AddRange(moneys);

            if (localSeats == null) localSeats = new List<Transform>();
            if (localMoneys == null) localMoneys = new List<Transform>();
            localSeats.Clear();
            localMoneys.Clear();
            // Null placeholders let each seat number be indexed directly before the player's slots
            // are written.
            for (int i = 0; i < locations.Length; i++)
            {
                localSeats.Add(null);
                localMoneys.Add(null);
            }

            // Hand 1's seat gets location 4, hand 2's location 5 and hand 3's location 3. With six
            // locations and hand 1 in seat 0, seat 0 gets L4 and seats 1 to 5 get L0, L1, L2, L3
            // and L5.
            if (my_seat1 != -1)
            {
                localSeats[my_seat1] = locations[4];
                localMoneys[my_seat1] = moneys[4];
                newLocs.Remove(locations[4]);
                newMoneys.Remove(moneys[4]);
            }

            if (my_seat2 != -1)
            {
                localSeats[my_seat2] = locations[5];
                localMoneys[my_seat2] = moneys[5];
                newLocs.Remove(locations[5]);
                newMoneys.Remove(moneys[5]);
            }

            if (my_seat3 != -1)
            {
                localSeats[my_seat3] = locations[3];
                localMoneys[my_seat3] = moneys[3];
                newLocs.Remove(locations[3]);
                newMoneys.Remove(moneys[3]);
            }

            for (int i = 0; i < localSeats.Count; i++)
            {
                if (localSeats[i] == null)
                {
                    localSeats[i] = newLocs[0];
                    newLocs.RemoveAt(0);
                    localMoneys[i] = newMoneys[0];
                    newMoneys.RemoveAt(0);
                }
            }

            // Moves each empty-seat marker to its remapped location, so seats must not outnumber
            // localSeats.
            for (int i = 0; i < seats.Count; i++)
            {
                seats[i].transform.position = localSeats[i].position;
            }
        }

        /// <summary>
        /// Maps RoomInfoStruct.MaxSeat screen slots to seat markers: hand 1's marker goes to slot
        /// 4, hand 2's to slot 3 and hand 3's to slot 5; the remaining markers fill the other slots
        /// in seat order. It assumes seats holds at least MaxSeat markers, and unlike SortLocalSeat
        /// it ignores isSort.
        /// </summary>
        public void SortSeat(PokdengPlayerScript player)
        {
            localSeats = new List<Transform>();
            for (int i = 0; i < RoomInfoStruct.MaxSeat; i++) localSeats.Add(null);

            List<Transform> newSeats = new List<Transform>();
            for (int i = 0; i < seats.Count; i++) newSeats.Add(seats[i].transform);

            PokdengHand hand1 = GetHand(player.hand1);
            if (hand1 != null)
            {
                localSeats[4] = seats[hand1.seat].transform;
                newSeats.Remove(seats[hand1.seat].transform);
            }

            PokdengHand hand2 = GetHand(player.hand2);
            if (hand2 != null)
            {
                localSeats[3] = seats[hand2.seat].transform;
                newSeats.Remove(seats[hand2.seat].transform);
            }

            PokdengHand hand3 = GetHand(player.hand3);
            if (hand3 != null)
            {
                localSeats[5] = seats[hand3.seat].transform;
                newSeats.Remove(seats[hand3.seat].transform);
            }

            for (int i = 0; i < localSeats.Count; i++)
            {
                if (localSeats[i] == null)
                {
                    localSeats[i] = newSeats[0];
                    newSeats.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// A view id of -1 means no hand and gives null.
        /// </summary>
        private PokdengHand GetHand(int view_id)
        {
            if (view_id == -1)
            {
                return null;
            }
            return PhotonView.Find(view_id).GetComponent<PokdengHand>();
        }
    }
}
