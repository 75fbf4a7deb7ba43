/*
 * Handles clicks on an empty table seat. A click locks the seat canvas for one second and
 * re-checks through RefreshState whether the local player may add a hand. If so, it asks
 * CreateHandScript for one and disables every seat. RefreshState switches all seats in TableRefer
 * on or off together, based on hand count, dealer status and money.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Pokdeng
{
    public class EmptySeat : MonoBehaviour
    {
        public string prefab = "Pokdeng/[Online] Hand";
        public int index;
        public Button button;
        public CanvasGroup canvas;
        public MyEvent OnInteractChange;

        public void Click()
        {
            if(PokdengMain.Singleton == null)
            {
                return;
            }

            // The cooldown starts before the checks, so a refused click still locks the canvas for
            // a second.
            StartCoroutine(GlobalCooldown());

            RefreshState();
            if(!button.interactable)
            {
                return;
            }
            CreatePlayer();
        }

        IEnumerator GlobalCooldown()
        {
            canvas.interactable = false;
            yield return new WaitForSeconds(1f);
            canvas.interactable = true;
        }

        void CreatePlayer()
        {
            PokdengHand.UpdateDealer();

            // A player needs ten times the current bet; with a bet of 100, money below 1000 is
            // refused.
            int min_bet = PokdengPlayerScript.LocalPlayer.bet * 10;
            if (PokdengPlayerScript.LocalPlayer.money < min_bet)
            {
                EmptySeat.RefreshState();
                return;
            }

            // The dealer cannot request a hand here.
            if (PokdengHand.Dealer.playfabID == PF_User.info.AccountInfo.PlayFabId)
            {
                EmptySeat.RefreshState();
                return;
            }

            CreateHandScript create_hand = PokdengMain.Singleton.GetComponent<CreateHandScript>();
            create_hand.CreateHand();

            // Seats are disabled right after the request, so no second request goes out until a
            // later RefreshState switches them back on.
            for (int i = 0; i < TableRefer.Singleton.seats.Count; i++)
            {
                TableRefer.Singleton.seats[i].Set(false);
            }
        }

        public static void RefreshState()
        {
            if(PokdengPlayerScript.LocalPlayer == null || PokdengMain.Singleton == null)
            {
                return;
            }

            int hand_count = EmptySeat.GetHandCount();
            // Seats go off when the player already has MaxSubHand hands, is the dealer, or has
            // less than ten times the bet. Otherwise all seats go on.
            bool cond_full = hand_count >= PokdengMain.Singleton.MaxSubHand;
            bool cond_is_dealer = PokdengHand.IsDealer;
            bool cond_not_enough = PokdengPlayerScript.LocalPlayer.money < PokdengPlayerScript.LocalPlayer.bet * 10;

            if (cond_full || cond_is_dealer || cond_not_enough)
            {
                for (int i = 0; i < TableRefer.Singleton.seats.Count; i++)
                {
                    TableRefer.Singleton.seats[i].Set(false);
                }
            }
            else
            {
                for (int i = 0; i < TableRefer.Singleton.seats.Count; i++)
                {
                    TableRefer.Singleton.seats[i].Set(true);
                }
            }
        }

        /// <summary>
        /// Finds its Button on first use, raises OnInteractChange with the new state, and caches
        /// the parent CanvasGroup that GlobalCooldown locks.
        /// </summary>
        public void Set(bool active)
        {
            if(button == null)
            {
                button = GetComponent<Button>();
            }

            button.interactable = active;
            OnInteractChange.Invoke(active);
            canvas = this.transform.parent.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Counts hand slots not equal to -1, giving a value from 0 to 3.
        /// </summary>
        public static int GetHandCount()
        {
            if (PokdengPlayerScript.LocalPlayer == null)
            {
                return 0;
            }

            int count = 0;
            if (PokdengPlayerScript.LocalPlayer.hand1 != -1)
            {
                ++count;
            }
            if (PokdengPlayerScript.LocalPlayer.hand2 != -1)
            {
                ++count;
            }
            if (PokdengPlayerScript.LocalPlayer.hand3 != -1)
            {
                ++count;
            }

            return count;
        }

        [System.Serializable]
        public class MyEvent : UnityEngine.Events.UnityEvent<bool>
        {
        }
    }
}
