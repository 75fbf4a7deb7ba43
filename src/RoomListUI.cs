/*
 * Shows the Photon lobby's rooms as buttons cloned from prefab under root, rebuilt on each
 * room-list update with the current filter text. Each button passes its room's settings to Join.
 * Join enters a table that has no password at once; otherwise it keeps the table in joining and
 * opens the password window, where OnPasswordEnd checks the entry. TestPlaying scans the same list
 * to set the static IsPlayingInSomeRoom and InRoomNumber.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The list of tables from Photon's lobby, filtered by room number; joins a table, asking for its
/// 4-digit password when it has one.
/// </summary>
public class RoomListUI : Photon.PunBehaviour
{
    public static bool IsPlayingInSomeRoom;
    public static int InRoomNumber;

    public InputField filter;
    public Button prefab;
    public Transform root;

    public GameObject passwordWindow;
    public InputField password;

    private List<Button> items = new List<Button>();
    private RoomInfoStruct joining;

    /// <summary>
    /// Finds the table this player still plays in (is seated at, or left to play on autoplay).
    /// </summary>
    public static void TestPlaying()
    {
        // Cleared first, so when no room matches, the player counts as not playing.
        IsPlayingInSomeRoom = false;
        int dc_room = PlayerPrefs.GetInt("is_using_dc_play", -1);
        foreach (var room in PhotonNetwork.GetRoomList())
        {
            var info = RoomInfoHelper.GetInfo(room);
            // The first room that seats this username or has the saved room number wins, and later
            // matches are not looked at.
            if (info.IsInRoom(PF_User.info.AccountInfo.Username) || info.number == dc_room)
            {
                IsPlayingInSomeRoom = true;
                InRoomNumber = info.number;
                return;
            }
        }
    }

    public override void OnReceivedRoomListUpdate()
    {
        FilterNumber(filter.text);
    }

    public void FilterNumber(string number)
    {
        foreach (var item in items)
            Destroy(item.gameObject);
        items.Clear();

        foreach (var room in PhotonNetwork.GetRoomList())
        {
            var info = RoomInfoHelper.GetInfo(room);
            // This is a substring test: filter "12" keeps rooms 1234 and 5120, and an empty filter
            // keeps every room.
            if (!string.IsNullOrEmpty(number) && !info.number.ToString().Contains(number))
                continue;

            var item = Instantiate(prefab, root, false);
            item.GetComponentInChildren<Text>().text = info.number + " " + info.name + " " + room.PlayerCount + "/" + room.MaxPlayers
                + " " + info.betMin.ToString("N0") + " - " + info.betMax.ToString("N0") + (string.IsNullOrEmpty(info.password) ? "" : " *");
            // info is declared inside the loop, so each button's handler keeps its own room.
            item.onClick.AddListener(() => Join(info));
            item.gameObject.SetActive(true);
            items.Add(item);
        }
    }

    public void Join(RoomInfoStruct info)
    {
        if (string.IsNullOrEmpty(info.password))
        {
            PhotonNetwork.JoinRoom(info.name);
            return;
        }
        joining = info;
        password.text = string.Empty;
        passwordWindow.SetActive(true);
    }

    public void OnPasswordEnd(string value)
    {
        // With fewer than 4 characters the window stays open; with 4 or more it closes whether or
        // not the password matches.
        if (value.Length < 4)
            return;
        passwordWindow.SetActive(false);
        if (value == joining.password)
            PhotonNetwork.JoinRoom(joining.name);
        else
            ErrorScript.Popup("รหัสผ่านไม่ถูกต้อง", "OK", () => { });
    }
}
