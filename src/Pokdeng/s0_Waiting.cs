/*
 * Once every interval seconds, counts the hands that are ready. On the master client, the game
 * starts when at least needPlayerToPlay are found. Otherwise it shows the waiting text.
 */
using UnityEngine;

namespace Pokdeng
{
    [System.Serializable]
    public class S0_Waiting
    {
        public int current = 0;
        public int needPlayerToPlay = 4; // default
        public int interval = 1;
        float _next_time;
        public void FixedUpdate()
        {
            if(Time.time > _next_time)
            {
                _next_time = Time.time + interval;
                Do();
            }
        }
        
        void Do()
        {
            MainTextUI.Fill = 0;
            current = 0;

            PokdengHand[] list = GameObject.FindObjectsOfType<PokdengHand>();

            foreach (PokdengHand item in list)
            {
                if (item.varSync == null) continue;
                if (item.varSync.IsInitial == false) continue;
                // A hand counts only when its synced variables are initialised and its hand value
                // is not -1.
                if (item.hand == -1) continue;
                current++;
            }

            // On a client other than the master, reaching the count changes nothing here.
            if(current >= needPlayerToPlay)
            {
                if(PokdengMain.IsMine)
                PokdengMain.Singleton.gameState = PokdengMain.State.StartGame;
            }
            else
            {
                MainTextUI.SetText = TextData.waiting_for_player;
            }
        }
    }
}
