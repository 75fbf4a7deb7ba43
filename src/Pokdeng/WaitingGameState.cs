/*
 * A waiting state that, every interval seconds, counts the PokdengHand objects in the scene that
 * are initialised and hold a hand other than -1. Once at least needPlayerToPlay are ready it
 * switches to StartGame, and otherwise it shows the waiting text.
 */
using UnityEngine;

namespace Pokdeng
{
    public class WaitingGameState : MyGameState
    {
        public int current;
        public int interval = 1;
        public int needPlayerToPlay = 2;

        float _next_time;

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // _next_time starts at 0, so the first check runs on the first update, and later
            // checks are spaced interval seconds apart.
            if (Time.time > _next_time)
            {
                _next_time = Time.time + interval;
                TestReady();
            }
        }

        void TestReady()
        {
            MainTextUI.Fill = 0;
            current = 0;

            var playerHands = GameObject.FindObjectsOfType<PokdengHand>();
            foreach (var hand in playerHands)
            {
                if (hand.varSync.IsInitial && hand.hand != -1)
                {
                    current++;
                }
            }

            if (current >= needPlayerToPlay)
            {
                PokdengGSM.Singleton.SetState(PokdengMain.State.StartGame);
            }
            else
            {
                MainTextUI.SetText = TextData.waiting_for_player;
            }
        }

        public override void OnExit()
        {

        }

        public override void OnTimeOut()
        {

        }
    }
}
