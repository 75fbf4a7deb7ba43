/*
 * Holds static UI text picked by index from a two-entry array per property, so each read builds a
 * fresh array. hand_value builds the visible label for a hand's result, and hand_audio_value
 * builds the ordered clip names played for it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextData
{
    /// <summary>
    /// 0 selects the first entry of each array and 1 the second; any other value throws on the next
    /// read.
    /// </summary>
    public static int index = 0;
    /// <summary>
    /// Carries rich-text size tags and ends with a newline, so it is prefixed to a label.
    /// </summary>
    public static string sub_hand { get { return new string[] { "<size=18>ขา</size>\n", "<size=14>extra</size>\n" }[index]; } }
    public static string waiting_for_player { get { return new string[] { "รอให้มีผู้เล่นเพียงพอก่อนเริ่มเกม", "" }[index]; } }
    public static string waiting_for_next_game { get { return new string[] { "รอเริ่มเกมถัดไป", "" }[index]; } }
    public static string start_bet { get { return new string[] { "เลือกจำนวนเงินที่จะลง", "" }[index]; } }
    public static string ask_to_test_3_cards { get { return new string[] { "จะเลือกตรวจ 3 ใบ ก่อนหรือไม่?", "" }[index]; } }
    public static string wait_for_dealer_make_decision { get { return new string[] { "รอเจ้ามือตัดสินใจ", "" }[index]; } }
    public static string wanna_get_more_card { get { return new string[] { "จะเรียกไพ่เพิ่มหรือไม่?", "" }[index]; } }
    public static string wait_for_other_call_card { get { return new string[] { "รอผู้เล่นอื่นจั่วไพ่", "" }[index]; } }
    /// <summary>
    /// These read the same in both languages.
    /// </summary>
    public static string sorry_full_is_full { get { return new string[] { "Sorry, room is full, please join other room", "Sorry, room is full, please join other room" }[index]; } }
    public static string sorry_cant_add_more_hand { get { return new string[] { "Sorry, can't add more hand.", "Sorry, can't add more hand." }[index]; } }
    public static string leave { get { return new string[] { "leave", "leave" }[index]; } }
    public static string no { get { return new string[] { "ไม่", "" }[index]; } }
    public static string yes { get { return new string[] { "ใช่", "" }[index]; } }
    public static string yes_more_card { get { return new string[] { "ขอไพ่เพิ่ม", "" }[index]; } }
    public static string waiting_for_calculate_result { get { return new string[] { "กำลังประมวลผล", "" }[index]; } }
    /// <summary>
    /// Special types map to fixed labels, pok appends the score, and any other type shows the score
    /// with a points suffix. A deng above 1 adds a space, the count and a suffix, so a pok 8 with
    /// deng 2 ends in " 2" plus that suffix.
    /// </summary>
    public static string hand_value(Pokdeng.PokdengHand.CurrentHand hand)
    {
        string text = string.Empty;
        switch (hand.type)
        {
            case "pok":
                text += "ป๊อก" + hand.score;
                break;
            case "tong":
                text = "ตอง";
                break;
            case "straight":
                // This label is the English word in both places it is used.
                text ="straight";
                break;
            case "sean":
                text = "เซียน";
                break;
            case "reang":
                text = "เรียง";
                break;
            case "bod":
                text = "บอด";
                break;
            default:
                text = hand.score + "แต้ม";
                break;
        }

        if (hand.deng > 1)
        {
            text += " " + hand.deng + "เด้ง";
        }

        return text;
    }

    /// <summary>
    /// Builds clip names in play order. A player with two hands, hand index 1 and a pok 9 with deng
    /// 2, gets ["hand1", "pok9", "deng2"].
    /// </summary>
    public static string[] hand_audio_value(Pokdeng.PokdengHand.CurrentHand hand, Pokdeng.PokdengPlayerScript player, int hand_index)
    {
        List<string> arr = new List<string>();
        // The hand label is added only when the player holds more than one hand.
        if (player.handCount > 1)
        {
            arr.Add("hand" + hand_index);
        }

        if (hand.type != "none")
        {
            if (hand.type == "pok")
            {
                arr.Add("pok" + hand.score);
                if (hand.deng > 1)
                {
                    arr.Add("deng" + hand.deng);
                }
            }
            else
            {
                // Any other named type plays as its type name alone, without a deng clip.
                arr.Add(hand.type);
            }
        }
        else
        {
            // Type "none" plays the score as a number clip, e.g. "5", followed by the deng clip
            // when deng is above 1.
            arr.Add(hand.score.ToString());
            if (hand.deng > 1)
            {
                arr.Add("deng" + hand.deng);
            }
        }

        return arr.ToArray();
    }
}
