/*
 * Deals the dealer's third card and waits for the dealer's hand to be ready before moving on.
 * OnEnter animates the card into slot 2. It then marks a disconnected dealer owned here as
 * ReadyToResult, or fetches the real hand through the CurrentHand cloud script when the dealer is
 * this client. A 0.5-second timer checks for ViewingCard or ReadyToResult, and an 8-second timer
 * forces progress. Either timer calls ToNextState, which on the master picks TestAll for a
 * disconnected dealer and ViewDealerCallCard otherwise.
 */
using System;
using UnityEngine;

using Pokdeng.FSM;

using PlayFab;
using PlayFab.ClientModels;

namespace Pokdeng
{
    [System.Serializable]
    public class SS_DealerGetCallCard : SS_DealCallCard
    {
        public override void OnEnter()
        {
            PokdengHand dealer = PokdengHand.Dealer;
            // Without a dealer, nothing is dealt and neither timer is reset.
            if (dealer == null) return;

            dealer.refer.SetCardToDefaultPosition(2);
            S_AnimateDealCard.DealACard(dealer, 2, 0.33f, 0.1f, dealer.GetPosition);
            if (dealer.IsDisconnected)
            {
                if (dealer.photonView.isMine)
                {
                    dealer.state = PokdengHand.State.ReadyToResult;
                }
            }
            else if (dealer.IsMyHand)
            {
                ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() { FunctionName = "CurrentHand", FunctionParameter = new PokdengHand.CurrentHandInput() { index = dealer.hand }, GeneratePlayStreamEvent = true };
                PlayFabClientAPI.ExecuteCloudScript(request,
                    dealer.OnCallCardResult,
                    (PlayFabError error) => {
                        Debug.LogError("Dealer CurrentHand: " + error);
                    });
            }

            if (timeout == null)
            {
                timeout = new MyTimeout();
            }
            // Whichever timer fires first stops the other, so ToNextState is reached through only
            // one of them.
            timeout.Reset(8f, () =>
            {
                my_update.Stop = true;
                ToNextState(dealer);
            }, 5);

            if (my_update == null)
            {
                my_update = new MyTimeout();
            }
            // After 0.5 seconds it checks whether the dealer's hand has reached ViewingCard or
            // ReadyToResult.
            my_update.Reset(0.5f, () =>
            {
                if (dealer.state == PokdengHand.State.ViewingCard || dealer.state == PokdengHand.State.ReadyToResult)
                {
                    timeout.Stop = true;
                    my_update.Stop = true;
                    ToNextState(dealer);
                }
            }, 1f);
        }
        public override void OnUpdate()
        {
            if (timeout != null)
            {
                timeout.Update();
            }
            if (my_update != null)
            {
                my_update.Update();
            }
        }
        private void ToNextState(PokdengHand dealer)
        {
            if (PokdengMain.IsMine)
            {
                if (dealer.IsDisconnected)
                {
                    PokdengMain.Singleton.gameState = PokdengMain.State.TestAll;
                }
                else
                {
                    PokdengMain.Singleton.gameState = next_state;
                }
            }
        }
        protected override PokdengMain.State next_state { get { return PokdengMain.State.ViewDealerCallCard; } }
    }
}
