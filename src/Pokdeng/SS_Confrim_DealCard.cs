/*
 * Drives the confirm-deal step. On entry, the local client marks its own playing hands as having
 * received two cards. The master then checks every 0.1 seconds and moves the game to EndDealCard
 * once all hands are done.
 */
using UnityEngine;
using System;

namespace Pokdeng
{
    [System.Serializable]
    public class SS_Confrim_DealCard
    {
        float _next_tick;

        public void OnEnter()
        {
            _next_tick = Time.time + 0.1f;

            var my_playing_hands = PokdengMain.Hands.FindAll(
                (h) => h.IsMyHand && h.IsPlaying
            );

            var my_playing_hands2 = PokdengMain.Hands.FindAll(
                (h) => h.photonView.isMine && h.IsPlaying
            );

            // Hands for which IsMyHand holds wait for GetCurrentHandValue to call back before
            // switching state.
            foreach(var item in my_playing_hands)
            {
                item.GetCurrentHandValue(()=>{
                    item.state = PokdengHand.State.Recieve2Card;
                });
            }

            // Hands whose PhotonView is owned locally switch at once, without waiting for a hand
            // value.
            foreach (var hand in my_playing_hands2)
            {
                hand.state = PokdengHand.State.Recieve2Card;
            }
        }

        public void OnUpdate()
        {
            // Only the client for which PokdengMain.IsMine holds advances the state.
            if (!PokdengMain.IsMine) return;

            if (Time.time > _next_tick)
            {
                _next_tick = Time.time + 0.1f;

                int count = 0;
                for (int i = 0; i < PokdengMain.Hands.Count; i++)
                {
                    if (PokdengMain.Hands[i].state == PokdengHand.State.Recieve2Card || !PokdengMain.Hands[i].IsPlaying) count++;
                }

                // Every playing hand in Hands must reach Recieve2Card; hands not playing this round
                // count as done.
                if (count == PokdengMain.Hands.Count) PokdengMain.Singleton.gameState = PokdengMain.State.EndDealCard;
            }

        }

        public void Timeout()
        {
            
        }
    }
}
