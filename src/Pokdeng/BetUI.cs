/*
 * Manages the local player's bet selector. Each panel keeps an option index, which is turned into
 * money as betMin plus multiply times the index; the main panel writes that amount into the
 * player's bet. A second queue panel lets the player pick the next round's bet ahead of time, and
 * on entering the Bet state the main option takes the queue option. Start waits for the room, the
 * synced game state and the local player to be ready before subscribing and drawing the text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Pokdeng
{
    public class BetUI : MonoBehaviour
    {
        public int betMin;

        /// <summary>
        /// main holds the bet in effect; queue holds the value picked for the next betting round.
        /// </summary>
        public BetStruct main;
        public BetStruct queue;

        public int optionMax = 5;
        public int multiply = 10;

        public int[] betValues;

        private Vector3 tempPosition;

        public static CreateRoomUI.BetUI BetData
        {
            get { return MainPlayfab.Singleton.createRoom.betUI; }
        }

        /// <summary>
        /// Set in Start. CurrentReqMoney reads betMin and multiply through it.
        /// </summary>
        public static BetUI singleton;

        public int[] GetBetOption { get { return betValues; } }

        [System.Serializable]
        public class BetStruct
        {
            public GameObject root;
            public Text text;
            public Button add;
            public Button minus;
            public int option;

            /// <summary>
            /// add stays enabled while option is below max, and minus while option is above zero.
            /// </summary>
            public void RefreshButton(int max)
            {
                add.interactable = option < max;
                minus.interactable = option > 0;
            }
        }

        /// <summary>
        /// Linear step: with betMin 100 and multiply 20, option 3 gives 160.
        /// </summary>
        private int OptionToMoney(int option)
        {
            return betMin + (multiply * option);
        }

        IEnumerator Start()
        {
            singleton = this;

            RoomInfoStruct room_setting = RoomInfoHelper.GetInfo(PhotonNetwork.room);
            // optionMax is the last valid index into the room's betValues.
            optionMax = room_setting.betValues.Length - 1;
            betValues = room_setting.betValues;

            // Remembers where the queue panel sits, so OnGameStateChange can move it back there.
            tempPosition = queue.root.transform.position;

            while (PokdengMain.Singleton == null)
            {
                yield return null;
            }
            while(PokdengMain.Singleton.varSync == null)
            {
                yield return null;
            }
            // Waits one extra frame after the synced vars exist before subscribing to
            // PM_gameState.
            yield return null;
            PokdengMain.Singleton.Var["PM_gameState"].OnValueChange.AddListener(OnGameStateChange);

            // Options are reset to zero, and the bet limits are taken from the room settings
            // before any text is drawn.
            main.option = 0;
            queue.option = 0;
            betMin = room_setting.betMin;
            multiply = room_setting.GetBetMultiply(optionMax);

            while (PokdengPlayerScript.LocalPlayer == null)
            {
                yield return null;
            }
            while (!PokdengPlayerScript.LocalPlayer.varSync.IsInitial)
            {
                yield return null;
            }

            yield return null;

            UpdateText();
            UpdateTextQ();
        }

        /// <summary>
        /// Also writes the chosen amount into the local player's bet, not only into the label. Does
        /// nothing until the player reports IsBetOk.
        /// </summary>
        public void UpdateText()
        {
            if (PokdengPlayerScript.LocalPlayer == null)
            {
                return;
            }
            if (!PokdengPlayerScript.LocalPlayer.IsBetOk)
            {
                return;
            }

            PokdengPlayerScript.LocalPlayer.bet = betMin + (main.option * multiply);

            main.text.text = PokdengPlayerScript.LocalPlayer.bet.ToString("N0");
        }
        public void UpdateTextQ()
        {
            queue.text.text = (betMin + (queue.option * multiply)).ToString("N0");
        }
        /// <summary>
        /// Inverse of OptionToMoney using integer division, so 170 with betMin 100 and multiply 20
        /// gives option 3.
        /// </summary>
        public int BetMoneyConvertToOption(int bet_money)
        {
            return (bet_money - betMin) / multiply;
        }

        /// <summary>
        /// On a change into Bet, main takes queue's option. For a non-dealer outside Bet, the queue
        /// panel slides back to its saved spot. During Bet it slides onto the main panel over 0.15
        /// s and hides at 0.16 s, just after the slide ends. A dealer has the queue panel switched
        /// off.
        /// </summary>
        public void OnGameStateChange(object state, object old_state)
        {
            PokdengHand.UpdateDealer();

            if (state != old_state)
            {
                PokdengMain.State game_state = (PokdengMain.State)state;

                if (game_state == PokdengMain.State.Bet)
                {
                    main.option = queue.option;
                    main.RefreshButton(optionMax);
                    UpdateText();
                }

                if (PokdengHand.IsDealer)
                {
                    queue.root.SetActive(false);
                }
                else if (game_state != PokdengMain.State.Bet)
                {
                    queue.root.GetComponent<CanvasGroupFunction>().Show(true);
                    iTween.MoveTo(queue.root, iTween.Hash("position", tempPosition, "time", 0.15f));
                }
                else if (game_state == PokdengMain.State.Bet)
                {
                    iTween.MoveTo(queue.root, iTween.Hash("position", main.root.transform.position, "time", 0.15f));
                    queue.root.GetComponent<CanvasGroupFunction>().WaitForHideIn(0.16f);
                }
            }
        }

        /// <summary>
        /// Money needed to keep a bet on every hand, which is five times the stake per hand. With
        /// betMin 100, multiply 50, bet 200 and two hands: index 2, stake 200, result 2000.
        /// </summary>
        public static int CurrentReqMoney(int bet, int hand_count)
        {
            int index = (bet - singleton.betMin) / singleton.multiply;
            return singleton.OptionToMoney(index) * hand_count * 5;
        }

        public void ClickAdd()
        {
            if(!PokdengPlayerScript.LocalPlayer.IsBetOk)
            {
                return;
            }

            // Raising is refused unless money covers five times the next stake for each hand. For
            // example, a next stake of 160 with two hands needs 1600.
            int temp = OptionToMoney(main.option + 1) * PokdengPlayerScript.LocalPlayer.handCount * 5;
            if (PokdengPlayerScript.LocalPlayer.money >= temp)
            {
                main.option = Mathf.Min(main.option + 1, optionMax);
                SetBet(main.option);
            }
        }

        /// <summary>
        /// Lowers the given player's bet by one step without touching the panels. At the lowest
        /// step the bet stays unchanged.
        /// </summary>
        public void ClickMinus(PokdengPlayerScript player)
        {
            int index = (player.bet - betMin) / multiply;
            if (index > 0)
            {
                --index;
                player.bet = (index * multiply) + betMin;
            }
        }

        public void ClickMinus()
        {
            if (!PokdengPlayerScript.LocalPlayer.IsBetOk)
            {
                return;
            }

            // Lowering needs no money check and is clamped at zero.
            main.option = Mathf.Max(main.option - 1, 0);
            SetBet(main.option);
        }

        public void ClickAddQ()
        {
            if (!PokdengPlayerScript.LocalPlayer.IsBetOk)
            {
                return;
            }
            
            int temp = OptionToMoney(queue.option + 1) * PokdengPlayerScript.LocalPlayer.handCount * 5;
            if (PokdengPlayerScript.LocalPlayer.money >= temp)
            {
                queue.option = Mathf.Min(queue.option + 1, optionMax);
                this.UpdateTextQ();
                queue.RefreshButton(optionMax);
            }
        }

        public void ClickMinusQ()
        {
            if (!PokdengPlayerScript.LocalPlayer.IsBetOk)
            {
                return;
            }
            
            queue.option = Mathf.Max(queue.option - 1, 0);
            this.UpdateTextQ();
            queue.RefreshButton(optionMax);
        }

        /// <summary>
        /// Also copies the main option into the queue, so both panels show the same amount.
        /// </summary>
        public void SetBet(int option)
        {
            main.option = option;
            UpdateText();
            main.RefreshButton(optionMax);

            queue.option = main.option;
            UpdateTextQ();
            queue.RefreshButton(optionMax);
        }
    }
}
