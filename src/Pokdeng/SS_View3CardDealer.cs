/*
 * Runs the dealer's third-card peel. The dealer hand is peeled only when it belongs to this
 * player; otherwise the list stays empty and Viewing3D has no cards to move. Polling and the
 * timeout work as in SS_View3Card, but OnDone always sends the owner to TestAll.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Pokdeng
{
    [System.Serializable]
    public class SS_View3CardDealer : SS_View3Card
    {
        public override void OnEnter()
        {
            is_initial = false;

            room_setting = RoomInfoHelper.GetInfo(PhotonNetwork.room);

            if (PokdengMain.Singleton.JoinMidGame)
            {
                MainTextUI.SetText = string.Empty;
                return;
            }

            if (hands == null) hands = new List<PokdengHand>();
            hands.Clear();

            PokdengHand dealer = PokdengHand.Dealer;
            // Runs before the dealer is added so a disconnected dealer is already ReadyToResult.
            ForceDCHandtoDoneViewing();
            if (dealer.IsMyHand) hands.Add(dealer);

            if (c_viewing != null) PokdengMain.Singleton.StopCoroutine(c_viewing);
            c_viewing = PokdengMain.Singleton.StartCoroutine(Viewing3D(PokdengHand.State.ReadyToResult, false, true));

            float timeoutDuration = baseTime + multiplyTime * room_setting.time + 12;
            if (timeout == null) timeout = new MyTimeout();
            timeout.Reset(timeoutDuration, OnDone, 5);

            _next_time = PhotonNetwork.time;
            is_initial = true;
        }

        public override void OnUpdate()
        {
            if (!is_initial) return;

            if (timeout != null) timeout.Update();

            if (PhotonNetwork.time < _next_time) return;

            ForceDCHandtoDoneViewing();

            _next_time = PhotonNetwork.time + 0.3;

            if (PokdengMain.Hands.Count(h => h.state == PokdengHand.State.ViewingCard) <= 0)
            {
                OnDone();
                is_initial = false;
            }
        }

        protected override void OnDone()
        {
            if (PokdengMain.IsMine)
            {
                PokdengMain.Singleton.gameState = PokdengMain.State.TestAll;
            }

            PokdengMain.Singleton.StopCoroutine(c_viewing);
        }


        /// <summary>
        /// Only the dealer is checked; a disconnected dealer this client owns skips straight to
        /// ReadyToResult.
        /// </summary>
        protected override void ForceDCHandtoDoneViewing()
        {
            PokdengHand dealer = PokdengHand.Dealer;

            if (dealer != null && dealer.photonView.isMine && dealer.IsDisconnected)
            {
                dealer.state = PokdengHand.State.ReadyToResult;
            }
        }
    }

}
