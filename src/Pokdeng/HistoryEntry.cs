/*
 * Fills one history row from a finished game's results. It shows the dealer's cards and balance,
 * up to two of the local player's hands, and the player's total money change coloured by its sign.
 * The return value is false when the player neither had a hand nor is the dealer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Pokdeng
{
	public class HistoryEntry : MonoBehaviour
	{
		public Text dealer;
		public Text hand1;
		public Text hand2;
		public Text money;
		public Text balance;

		public bool Set (PokdengMain.AGameResult game_result)
		{
			List<PokdengMain.ResultEntry> my_hands = new List<PokdengMain.ResultEntry>();

			float total_diff = 0;
			PokdengHand dealer_entry = PokdengHand.Dealer;
			// Every result with the player's id adds its money to the total, even when the player
			// is dealer, but only non-dealer hands are listed.
			foreach (var hand in game_result.results) {
				if (hand.playfab_id == PF_User.info.AccountInfo.PlayFabId) {
					
					if (!PokdengHand.IsDealer) {
						my_hands.Add (hand);
					}
					total_diff += hand.money;
				}
                if (dealer_entry != null)
                {
                    if (hand.playfab_id == dealer_entry.playfabID)
                    {
                        dealer.text = hand.cards.toString();
                        // This dealer balance is overwritten below by the player's last hand
                        // balance whenever the player has hands.
                        balance.text = hand.balance.ToString("N2");
                    }
                }
            }

			if (my_hands.Count == 2) {
				hand1.text = my_hands [0].cards.toString ();
				hand2.text = my_hands [1].cards.toString ();

			} else if (my_hands.Count == 1) {
				hand1.text = my_hands [0].cards.toString ();
				hand2.gameObject.SetActive (false);
			} else if (my_hands.Count == 0) {
				hand1.gameObject.SetActive (false);
				hand2.gameObject.SetActive (false);
			}


			money.text = total_diff.ToString ("N2");

			// A total of exactly zero keeps the text's existing colour.
			if (total_diff > 0) {
				money.color = PokdengMain.Singleton.m_result.GotMoneyColor;
            } else {
                if(total_diff < 0)
                    money.color = PokdengMain.Singleton.m_result.LoseMoneyColor;
            }

            if (my_hands.Count != 0) {
				// The balance is taken from the player's last listed hand and shown without
				// decimals.
				balance.text = my_hands [my_hands.Count - 1].balance.ToString ("N0");
            }

			return my_hands.Count > 0 || PokdengHand.IsDealer;
		}
    }
}
