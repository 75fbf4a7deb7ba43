/*
 * Runs the third-card peel for local hands in the ViewingCard state, reusing Viewing3D to open
 * cards[2] and end at ReadyToResult. Unlike the base class, OnUpdate ticks the timeout every frame
 * and only throttles the state checks. When no hand at the table is still ViewingCard, or the
 * timeout fires, OnDone runs. On the owning client OnDone picks the next game state from the
 * dealer's card count and the number of unresolved non-dealer hands, then stops the peel
 * coroutine.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Pokdeng
{
    [System.Serializable]
    public class SS_View3Card : SS_View2Card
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

            // The list is replaced by a new one from FindAll; only local playing hands still
            // viewing are peeled.
            hands = PokdengMain.Hands.FindAll(h => h.IsMyHand && h.state == PokdengHand.State.ViewingCard && h.IsPlaying);

            ForceDCHandtoDoneViewing();
            if (c_viewing != null) PokdengMain.Singleton.StopCoroutine(c_viewing);
            c_viewing = PokdengMain.Singleton.StartCoroutine(Viewing3D(PokdengHand.State.ReadyToResult, false, true));

            // The timeout allows twelve seconds beyond the peel window.
            float timeoutDuration = baseTime + multiplyTime * room_setting.time + 12;
            if (timeout == null) timeout = new MyTimeout();
            timeout.Reset(timeoutDuration, OnDone, 5);

            _next_time = PhotonNetwork.time;
            is_initial = true;
        }

        public override void OnUpdate()
        {
            if (!is_initial) return;

            // Ticked before the throttle so the timeout advances every frame.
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

        /// <summary>
        /// Decision order on the owner: a two-card dealer with any unresolved two-card player goes
        /// to AskTest3Card; a three-card dealer with any unresolved player goes to TestAll;
        /// otherwise no unresolved players closes the game and any remaining go to
        /// AskDealerCallCard. For example, a two-card dealer facing two unresolved three-card hands
        /// reaches AskDealerCallCard.
        /// </summary>
        protected virtual void OnDone()
        {
            // Non-owning clients return here without stopping their coroutine.
            if (!PokdengMain.IsMine) return;

            int count_who_ready = PokdengMain.Hands.Count(h => !h.isResult && !h.IsDealerHand);
            PokdengHand dealer = PokdengHand.Dealer;
            int dealer_card_count = dealer.cardCountByGraphics;
            Debug.Log("Dealer Card Count: " + dealer_card_count);
            Debug.Log("Is Someone Have 2 Card: " + IsSomeoneHave2Cards());
            Debug.Log("How many to ready to result: " + count_who_ready);

            if (dealer_card_count == 2 && IsSomeoneHave2Cards())
            {
                PokdengMain.Singleton.gameState = PokdengMain.State.AskTest3Card;
            }
            else if (dealer_card_count == 3 && count_who_ready > 0)
            {
                PokdengMain.Singleton.gameState = PokdengMain.State.TestAll;
            }
            else
            {
                if (count_who_ready == 0)
                {
                    PokdengMain.Singleton.gameState = PokdengMain.State.CloseGame;
                }
                else
                {
                    PokdengMain.Singleton.gameState = PokdengMain.State.AskDealerCallCard;
                }
            }

            // Ends the local peel animation wherever it has reached on this client.
            PokdengMain.Singleton.StopCoroutine(c_viewing);
        }

        /// <summary>
        /// True when at least one non-dealer hand without a result shows exactly two cards.
        /// </summary>
        protected bool IsSomeoneHave2Cards()
        {
            return PokdengMain.Hands.Count(h => h.cardCountByGraphics == 2 && !h.isResult && !h.IsDealerHand) >= 1;
        }


        /// <summary>
        /// Disconnected hands still viewing their third card go straight to ReadyToResult here,
        /// skipping the peel.
        /// </summary>
        protected override void ForceDCHandtoDoneViewing()
        {
            // The dealer hand is excluded here; SS_View3CardDealer handles a disconnected dealer.
            var my_viewing = PokdengMain.Hands.FindAll(h =>
                h.photonView.isMine
                && h.state == PokdengHand.State.ViewingCard
                && h.IsDisconnected
                && !h.IsDealerHand
            );

            foreach (var ph in my_viewing)
            {
                ph.state = PokdengHand.State.ReadyToResult;
            }
        }
    }
}
