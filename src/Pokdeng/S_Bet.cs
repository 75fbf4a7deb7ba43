/*
 * Runs the betting phase. On entry it resets the hands and the dealer, and the master client
 * stores a shared deadline. Each FixedUpdate shows the time left until the master moves to EndBet.
 * OnEndBet then sends every player's bet to the SetBetGroup cloud script, and the game advances to
 * DealCard once that call succeeds.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

namespace Pokdeng
{
    [System.Serializable]
    public class S_Bet
    {
        public float baseTime = 4;
        public float multiplyTime = 1;

        public float wait
        {
            get
            {
                // The room property "t" must be stored as a byte, or the unboxing cast throws;
                // with "t" = 3 and the defaults, the wait is 3 * 1 + 4 = 7 seconds.
                return (byte)PhotonNetwork.room.CustomProperties["t"] * multiplyTime + baseTime;
            }
        }
        
        double end_time
        {
            get
            {
                // The deadline is kept in PokdengMain's SB_endtime variable and must hold a double
                // for the cast to succeed.
                return (double)PokdengMain.Singleton.Var["SB_endtime"].Value;
            }
            set
            {
                PokdengMain.Singleton.Var["SB_endtime"].Value = value;
            }
        }

        public void OnEnter()
        {
            PokdengMain.Singleton.m_result.sCloseGame.ResetAllHand();
            PokdengMain.Singleton.GetComponent<RoomScript>().UpdateRoomProperties();
            PokdengHand.UpdateDealer();
            
            // Only the master sets the deadline, measured in Photon network time.
            if(PokdengMain.IsMine) end_time = PhotonNetwork.time + wait;

            if(PokdengHand.IsDealer) MainTextUI.SetText = TextData.start_bet;
            else
            {
                MainTextUI.SetText = string.Empty;
                MainTextUI.ShowBetUI = true;
            }
            for (int i = 0; i < PokdengMain.Hands.Count; i++)
            {
                PokdengMain.Hands[i].AnimateGotMoney(0);
                PokdengMain.Hands[i].refer.rootTotalMoney.SetActive(false);
                // Only hands owned by this client are reset to NoCard, while the money display is
                // cleared for all of them.
                if(PokdengMain.Hands[i].photonView.isMine) PokdengMain.Hands[i].state = PokdengHand.State.NoCard;
            }
        }
        
        public void FixedUpdate()
        {
            // Fill is the fraction of time left: with 3.5 s remaining of a 7 s wait it is 0.5, and
            // it is clamped to 0 after the deadline.
            MainTextUI.Fill = Mathf.Clamp( (float)(end_time - PhotonNetwork.time) / wait, 0, 1);
            if (PhotonNetwork.time > end_time)
                if(PokdengMain.IsMine)
                    PokdengMain.Singleton.gameState = PokdengMain.State.EndBet;
        }

        public void OnEndBet()
        {
            // If no dealer is known yet, the seat map is republished and the dealer looked up
            // again, because its position is needed for the shuffle sound.
            if(PokdengHand.Dealer == null)
            {
                PokdengMain.Singleton.GetComponent<RoomScript>().UpdateRoomProperties();
                PokdengHand.UpdateDealer();
            }
            MainTextUI.ShowBetUI = false;
            MainTextUI.SetText = string.Empty;
            MainTextUI.Fill = 0;
            AudioManager.Play("shuffle", PokdengHand.Dealer.transform.position);
            if(PokdengMain.IsMine)
            {
                var request = new ExecuteCloudScriptRequest() {
                    FunctionName = "SetBetGroup",
                    FunctionParameter = new SetBetInput(),
                    GeneratePlayStreamEvent = true,
                };
            
                // Only a successful reply advances to DealCard; a failure is logged and the state
                // is left as it is.
                PlayFabClientAPI.ExecuteCloudScript(request, res => {
                    PokdengMain.Singleton.gameState = PokdengMain.State.DealCard;
                }, err => {
                    Debug.LogError("SetBetGroup: " + err);
                });

                // The bet-money RPC goes out at once, without waiting for the cloud script.
                PokdengMain.Singleton.photonView.RPC("RpcShowBetMoney", PhotonTargets.All);
            }

        }

        public class SetBetInput
        {
            public string[] playerList;
            public int[] bet;

            /// <summary>
            /// Builds parallel arrays from every PokdengPlayerScript in the scene, so playerList[i]
            /// and bet[i] describe the same player.
            /// </summary>
            public SetBetInput()
            {
                var pokdeng_player_list = GameObject.FindObjectsOfType<PokdengPlayerScript>();

                playerList = new string[pokdeng_player_list.Length];
                bet = new int[pokdeng_player_list.Length];

                int i = 0;
                foreach (var p in pokdeng_player_list)
                {
                    playerList[i] = p.playfabId;
                    bet[i] = p.bet;
                    i++;
                }
            }
        }
    }
}
