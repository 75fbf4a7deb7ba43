/*
 * Holds the player's autoplay (bot) preferences, decides bot actions from them, and syncs them
 * with PlayFab user data. Download requests the nine keys from GetKeys. If every key comes back,
 * it parses them into setting and calls OnDone; otherwise it falls back to Upload, which writes
 * GetPackedData and then calls OnDone. The decision methods read setting and the local player's
 * money, so setting must be loaded and InitialMoneyForAutoLeave recorded before their answers mean
 * anything.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Pokdeng {
    [System.Serializable]
    public class AutoplaySetting {
        /// <summary>
        /// These strings are PlayFab user-data keys; GetPackedData, GetKeys and Download each name
        /// the same nine, so adding a key means changing all three.
        /// </summary>
        const string key_min_score = "bot_call";
        const string key_min_score2deng = "bot_call2";
        const string key_auto_leave_lose = "bot_leave_lose";
        const string key_auto_leave_win = "bot_leave_win";
        const string key_lose_money = "bot_lose_money";
        const string key_win_money = "bot_win_money";
        const string key_test_3_card = "bot_test_3";
        const string key_test_3_card_call = "bot_test_3_call";

        const string key_disconnect_play = "bot_DC_play";

        /// <summary>
        /// Money baseline for auto-leave: TestAutoLeaveByMoneyTarget measures gains and losses
        /// relative to this value.
        /// </summary>
        public int InitialMoneyForAutoLeave;

        public bool is_b;

        

        public AutoplaySettingScript.SettingValue setting;

        public bool IsAutoplay {
            get {
                return setting.isUsing;
            }
            set {
                setting.isUsing = value;
            }
        }

        /// <summary>
        /// Builds a fresh dictionary on each read, storing ints and bools as ToString text such as
        /// "True" so Download can read them back with int.Parse and bool.Parse.
        /// </summary>
        public Dictionary<string, string> GetPackedData {
            get {
                Dictionary<string, string> temp = new Dictionary<string, string>();
                temp.Add(key_min_score, setting.setting1_value.ToString());
                temp.Add(key_min_score2deng, setting.setting2_value.ToString());
                temp.Add(key_auto_leave_lose, setting.toggle1.ToString());
                temp.Add(key_auto_leave_win, setting.toggle2.ToString());
                temp.Add(key_lose_money, setting.field1);
                temp.Add(key_win_money, setting.field2);
                temp.Add(key_test_3_card, setting.toggle3.ToString());
                temp.Add(key_test_3_card_call, setting.setting3_value.ToString());
                temp.Add(key_disconnect_play, setting.toggle4.ToString());
                // A dealer never stores the disconnect-play flag as true, whatever toggle4 holds.
                if (PokdengHand.IsDealer)
                {
                    temp[key_disconnect_play] = false.ToString();
                }
                return temp;
            }
        }

        public List<string> GetKeys {
            get {
                return new List<string>() {
                    key_min_score,
                    key_min_score2deng,
                    key_auto_leave_lose,
                    key_auto_leave_win,
                    key_lose_money,
                    key_win_money,
                    key_test_3_card,
                    key_test_3_card_call,
                    key_disconnect_play
                };
            }
        }

        /// <summary>
        /// Example: InitialMoneyForAutoLeave 1000, field1 "200", money 750 gives 750 - 1000 = -250
        /// &lt; -200, so with toggle1 on it returns true. field1 and field2 are parsed on every
        /// call, so they must hold integer text while their toggle is on.
        /// </summary>
        public bool TestAutoLeaveByMoneyTarget() {
            if (IsAutoplay) {
                if (setting.toggle1 && PokdengPlayerScript.LocalPlayer.money - InitialMoneyForAutoLeave < -int.Parse(setting.field1))
                    return true;
                if (setting.toggle2 && PokdengPlayerScript.LocalPlayer.money - InitialMoneyForAutoLeave > int.Parse(setting.field2))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With more than one deng the threshold is setting2_value, otherwise setting1_value; a
        /// score of 3 or below calls regardless of settings. Example: deng 1, score 4,
        /// setting1_value 5 returns true.
        /// </summary>
        public bool ShouldICallCard(PokdengHand.CurrentHand hand) {
            if (hand.deng > 1 && hand.score <= setting.setting2_value)
                return true;
            else if (hand.deng <= 1 && hand.score <= setting.setting1_value)
                return true;
            else if (hand.score <= 3)
                return true;
            return false;
        }

        public bool ShouldITest3Card(PokdengHand.CurrentHand hand) {
            // Disabled unless toggle3 is set; then true once the score reaches setting3_value.
            if (!setting.toggle3) return false;
            if (hand.score >= setting.setting3_value)
                return true;
            return false;
        }

        public bool Is_DC_continue_playing() {
            // is_b overrides the settings and yields false.
            if (is_b)
                return false;
            return setting.isUsing && setting.toggle4;
        }

        public void Download(UnityAction OnDone) {
            var req = new GetUserDataRequest() {
                PlayFabId = PF_User.info.AccountInfo.PlayFabId,
                Keys = GetKeys
            };
            // Only a complete set of all nine keys is accepted; a partial set is treated like no
            // data and replaced by uploading the current local settings.
            PlayFabClientAPI.GetUserData(req, result => {
                bool is_passed_empty_data = true;
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_min_score));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_min_score2deng));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_auto_leave_lose));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_auto_leave_win));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_lose_money));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_win_money));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_test_3_card));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_test_3_card_call));
                is_passed_empty_data = is_passed_empty_data && (result.Data.ContainsKey(key_disconnect_play));
                if (is_passed_empty_data) {
                    setting.setting1_value = int.Parse(result.Data[key_min_score].Value);
                    setting.setting2_value = int.Parse(result.Data[key_min_score2deng].Value);
                    setting.toggle1 = bool.Parse(result.Data[key_auto_leave_lose].Value);
                    setting.toggle2 = bool.Parse(result.Data[key_auto_leave_win].Value);
                    setting.toggle3 = bool.Parse(result.Data[key_test_3_card].Value);
                    setting.setting3_value = int.Parse(result.Data[key_test_3_card_call].Value);
                    // Mirrors GetPackedData: a dealer's disconnect-play flag is forced false even
                    // if stored true.
                    if (PokdengHand.IsDealer)
                    {
                        setting.toggle4 = false;
                    }
                    else
                    {
                        setting.toggle4 = bool.Parse(result.Data[key_disconnect_play].Value);
                    }
                    setting.field1 = result.Data[key_lose_money].Value;
                    setting.field2 = result.Data[key_win_money].Value;
                    OnDone.Invoke();
                }
                else {
                    // OnDone still runs, from Upload's success callback.
                    Upload(OnDone);
                }
            }, error => {

            });
        }

        /// <summary>
        /// OnDone is invoked only from the success callback; the error callback calls nothing.
        /// </summary>
        public void Upload(UnityAction OnDone) {
            var req = new UpdateUserDataRequest();
            req.Data = GetPackedData;
            PlayFabClientAPI.UpdateUserData(req, result => {
                OnDone.Invoke();
            }, error => {

            });
        }
    }
}
