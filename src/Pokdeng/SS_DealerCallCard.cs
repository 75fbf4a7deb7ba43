/*
 * Runs the dealer's turn to decide on a third card and the request that follows. OnEnter asks the
 * local dealer player through MainTextUI buttons, which autoplay, a low score or timeout2 can
 * press on the player's behalf. When the dealer's hand is owned here but disconnected, the stored
 * pok list or the Bot_ShouldICall3RdCard cloud script decides instead. A yes leads to
 * EndDealerCallCard and a no to TestAll. OnSendToServer then submits the dealer's id through
 * CallCardGroup, and on the master the state moves to DealDealerCallCard once the call replies or
 * once timeout3 fires with no request pending.
 */
using UnityEngine;
using System.Collections.Generic;

using Pokdeng.FSM;

using PlayFab;
using PlayFab.ClientModels;

namespace Pokdeng
{
    [System.Serializable]
    public class SS_DealerCallCard : SS_CallCard
    {
        public override void OnEnter()
        {
            MainTextUI.SetText = string.Empty;
            if (timeout == null)
            {
                timeout = new MyTimeout();
            }
            // Backstop: if nothing has changed the state after GetWaitTime + 8 seconds, the master
            // jumps to TestAll.
            timeout.Reset(GetWaitTime + 8f, () => { if (PokdengMain.IsMine) PokdengMain.Singleton.gameState = PokdengMain.State.TestAll; }, 4f);

            if (PokdengMain.IsMine)
            {
                // Only the master sets end_time, to PhotonNetwork.time plus the wait; OnUpdate
                // derives the fill from it.
                end_time = PhotonNetwork.time + GetWaitTime;
            }

            if (PokdengHand.IsDealer)
            {
                PokdengHand dealer_hand = PokdengHand.Dealer;
                MainTextUI.SetText = "จะขอไพ่เพิ่มหรือไม่";
                // Both answers change the game state from this client; yes first broadcasts the
                // dealer hand's CallCard state to every client by RPC.
                MainTextUI.SetButton(TextData.yes_more_card, TextData.no, (bool yes) =>
                {
                    if (yes)
                    {
                        dealer_hand.photonView.RPC("RpcChangeState", PhotonTargets.All, (int)PokdengHand.State.CallCard);
                        PokdengMain.Singleton.gameState = PokdengMain.State.EndDealerCallCard;
                    }
                    else
                    {
                        PokdengMain.Singleton.gameState = on_noone_callcard;
                    }
                });

                // autoplay
                PokdengPlayerScript pps = dealer_hand.GetOwner;
                // Autoplay answers right away by pressing the same buttons a person would.
                if (pps.autoplay.IsAutoplay)
                {
                    if (pps.autoplay.ShouldICallCard(dealer_hand.localData))
                    {
                        MainTextUI.Singleton.ClickYes(); // call pok cards
                    }
                    else
                    {
                        MainTextUI.Singleton.ClickNo();
                    }
                }

                // สกอร์ต่ำ
                if (dealer_hand.localData.score <= ForceCallCardIfScoreLowerThan)
                {
                    // This check runs after the autoplay block and presses yes regardless of what
                    // autoplay chose.
                    MainTextUI.Singleton.windows[0].text.text = "ได้แต้มต่ำกว่า 3 จะบังคับจั่ว";
                    MainTextUI.Singleton.ClickYes();// call pok cards
                }

                if (timeout2 == null)
                {
                    timeout2 = new MyTimeout();
                }
                // If the dealer player has not answered within GetWaitTime, timeout2 sets its own
                // Stop flag and presses no.
                timeout2.Reset(GetWaitTime, () =>
                {
                    timeout2.Stop = true;
                    MainTextUI.Singleton.ClickNo();
                }, 5f);
            }
            else
            {
                MainTextUI.SetText = "รอเจ้ามือจั่วไพ่";
            }

            PokdengHand dealer = PokdengHand.Dealer;
            // A disconnected dealer whose hand is owned by this client is decided here without
            // prompting.
            if (dealer.photonView.isMine && dealer.IsDisconnected)
            {
                S_Result.WhoPokResult who_pok = null;
                if (!string.IsNullOrEmpty(PokdengMain.Singleton.pokResult))
                {
                    who_pok = JsonUtility.FromJson<S_Result.WhoPokResult>(PokdengMain.Singleton.pokResult);
                    who_pok.Unpack();
                }
                if (who_pok != null)
                {
                    // Built in the same playfabID_hand form as the entries of lower_unpacked, so a
                    // plain string match finds the dealer.
                    string dealer_pack = dealer.playfabID + "_" + dealer.hand;
                    bool found = false;
                    for (int i = 0; i < who_pok.lower_unpacked.Length; ++i)
                    {
                        if (who_pok.lower_unpacked[i] == dealer_pack)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)// Bot is already low, no need to ask.
                    {
                        // Here the state is set locally on the hand, not by RPC as in the button
                        // path.
                        dealer.state = PokdengHand.State.CallCard;
                        PokdengMain.Singleton.gameState = PokdengMain.State.EndDealerCallCard;
                    }
                    else
                    {
                    // OnShouldICallCard applies the cloud reply to the dealer hand, whose
                    // resulting state picks EndDealerCallCard or TestAll; an error counts as no.
                    PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() // get result
                        {
                            FunctionName = "Bot_ShouldICall3RdCard",
                            FunctionParameter = new bot_input() { player_id = dealer.playfabID + "_" + dealer.hand },
                            GeneratePlayStreamEvent = true
                        },
                        (ExecuteCloudScriptResult r) => {
                            dealer.OnShouldICallCard(r);

                            if (dealer.state == PokdengHand.State.CallCard)
                                PokdengMain.Singleton.gameState = PokdengMain.State.EndDealerCallCard;
                            else
                                PokdengMain.Singleton.gameState = on_noone_callcard;
                        },
                        (PlayFabError e) => {
                            PokdengMain.Singleton.gameState = on_noone_callcard;
                        });
                    }
                }
                else
                {
                    // Without pok data there is no list to check, so the cloud script decides.
                    PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() // get result
                        {
                           FunctionName = "Bot_ShouldICall3RdCard",
                           FunctionParameter = new bot_input() { player_id = dealer.playfabID + "_" + dealer.hand },
                           GeneratePlayStreamEvent = true
                        },
                        (ExecuteCloudScriptResult r) => {
                            dealer.OnShouldICallCard(r);

                            if (dealer.state == PokdengHand.State.CallCard)
                                PokdengMain.Singleton.gameState = PokdengMain.State.EndDealerCallCard;
                            else
                                PokdengMain.Singleton.gameState = on_noone_callcard;
                        },
                        (PlayFabError e) => {
                            PokdengMain.Singleton.gameState = on_noone_callcard;
                        });
                }
            }
        }

        public override void OnUpdate()
        {
            if (timeout2 != null) timeout2.Update(); // timeout to say no, because disconnect user may prevent game to runs

            // The fill is the share of the wait still left; for example, 4 seconds remaining of a
            // 10-second wait gives 0.4.
            MainTextUI.Fill = (float)(end_time - PhotonNetwork.time) / GetWaitTime;
            if (timeout != null) timeout.Update();
        }

        private MyTimeout timeout3;
        private bool _wait_for_response;
        /// <summary>
        /// The master submits the dealer's call for a card; timeout3 is then armed on every client.
        /// </summary>
        public override void OnSendToServer()
        {
            if (PokdengHand.IsDealer)
                MainTextUI.SetText = string.Empty;
            else
                MainTextUI.SetText = "รอเจ้ามือจั่วไพ่";

            if (PokdengMain.IsMine) // call card group
            {
                List<string> list = new List<string>();
                PokdengHand dealer = PokdengHand.Dealer;
                list.Add(dealer.playfabID + "_" + dealer.hand);
                
                // While CallCardGroup is pending, this flag is true and timeout3's callback does
                // nothing.
                _wait_for_response = true;
                PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "CallCardGroup",
                        FunctionParameter = new S_AskMoreCard.CallCardInput() { SharedGroupId = PokdengMain.Singleton.groupID, PlayerList = list.ToArray() },
                        GeneratePlayStreamEvent = true
                    },
                    (ExecuteCloudScriptResult result) => {
                        PokdengMain.Singleton.gameState = on_deal_callcard;
                        _wait_for_response = false;
                    },
                    (PlayFabError error) => {
                        Debug.LogError("CallCardGroup: " + error);
                        _wait_for_response = false;
                    });
            }

            if (timeout3 == null)
            {
                timeout3 = new MyTimeout();
            }
            // After 12 seconds, if the request has finished, including after an error, the master
            // moves to DealDealerCallCard; the success callback does the same sooner.
            timeout3.Reset(12f, () =>
            {
                if (!_wait_for_response && PokdengMain.IsMine)
                {
                    PokdengMain.Singleton.gameState = on_deal_callcard;
                }
            }, 5);
        }

        public override void OnSendToServerUpdate()
        {
            if (timeout3 != null) timeout3.Update();
        }

        // give callback
        protected override PokdengMain.State on_noone_callcard { get { return PokdengMain.State.TestAll; } }
        /// <summary>
        /// A refused call goes to TestAll, and an accepted one goes to DealDealerCallCard.
        /// </summary>
        protected override PokdengMain.State on_deal_callcard { get { return PokdengMain.State.DealDealerCallCard; } }
    }
}
