/*
 * Fills the lobby from the PlayFab data in PF_User.info, so that data must be loaded before
 * OnLogined runs. OnLogined shows the stats and then starts a Photon connection only if there
 * isn't one already. A joined room hides the lobby canvas and loads the table scene on top of it.
 * Online and offline notices add and remove friend buttons, kept in a dictionary so each user has
 * at most one button. Awake publishes the instance as Singleton for other scripts to reach.
 */
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Lobby root: shows the logged-in player, connects to Photon after login, opens the table scene
/// once a room is joined, and keeps a button for each friend online.
/// </summary>
public class LobbyUI : Photon.PunBehaviour
{
    [Serializable]
    public class Friends
    {
        public Texture2D defaultAvatar;
        public FriendButtonItem prefab;
        public Transform root;
    }

    public static LobbyUI Singleton;

    public int NameLimit = 15;
    public Text[] Name;
    public Text money;
    public Text exp;
    public Text rank;
    public Text pok;
    public Text tong;
    public Text straight;
    public Text sean;
    public Text reang;
    public Text playTime;
    public RawImage banner;
    public Friends friends;
    public CanvasGroupFunction canvas;

    public string gameVersion = "pokdeng0.1";
    public string gameScene = "_PokdengGame";

    /// <summary>
    /// Keyed by username; each entry owns its instantiated button, and OnUserOffline removes the
    /// entry and destroys that button together.
    /// </summary>
    private Dictionary<string, FriendButtonItem> friendButtons = new Dictionary<string, FriendButtonItem>();

    private void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// After login: the player's stats, then the connection to Photon.
    /// </summary>
    public void OnLogined()
    {
        ShowPlayerStat();
        if (!PhotonNetwork.connected)
            PhotonNetwork.ConnectUsingSettings(gameVersion);
    }

    public void ShowPlayerStat()
    {
        var info = PF_User.info;
        foreach (Text txt in Name)
            txt.SetName(info.AccountInfo.TitleInfo.DisplayName ?? PF_User.UserName, NameLimit);

        // Currency "11" is divided by 100 and shown with two decimals, e.g. 12345 shows as 123.45.
        // The dictionary indexer throws if the key is absent.
        money.text = (info.UserVirtualCurrency["11"] / 100f).ToString("N2");
        pok.text = ReadOnly("pok");
        tong.text = ReadOnly("tong");
        straight.text = ReadOnly("straight");
        sean.text = ReadOnly("sean");
        reang.text = ReadOnly("reang");
        playTime.text = float.Parse(ReadOnly("play_time")).ToTimeSpan().ToNiceString();

        // Stays 0 without an "exp" statistic, and the last "exp" entry wins. Integer division
        // drops the remainder, e.g. 250 gives 2, and Rank gets this scaled value.
        int value = 0;
        foreach (var stat in info.PlayerStatistics)
        {
            if (stat.StatisticName == "exp")
                value = stat.Value / 100;
        }
        exp.text = value.ToString("N0");
        rank.text = Rank.GetRank(value).ToString();
    }

    /// <summary>
    /// Falls back to "0" when there is no read-only data or no such key, so the texts show 0 and
    /// float.Parse for play_time still gets a number.
    /// </summary>
    private static string ReadOnly(string key)
    {
        UserDataRecord record;
        if (PF_User.info.UserReadOnlyData != null && PF_User.info.UserReadOnlyData.TryGetValue(key, out record))
            return record.Value;
        return "0";
    }

    /// <summary>
    /// The table opens over the lobby; HandlePhotonCallback unloads it again when the room is left.
    /// </summary>
    public override void OnJoinedRoom()
    {
        canvas.Show(false);
        SceneManager.LoadScene(gameScene, LoadSceneMode.Additive);
    }

    public void OnUserOnline(string user)
    {
        // Skips the player's own username and any user who already has a button; a repeated online
        // notice would otherwise make Add throw.
        if (friendButtons.ContainsKey(user) || user == PF_User.info.AccountInfo.Username)
            return;
        // The copy is parented under root with worldPositionStays false and then activated, so the
        // prefab can be an inactive template.
        var button = Instantiate(friends.prefab, friends.root, false);
        button.gameObject.SetActive(true);
        button.Set(user);
        friendButtons.Add(user, button);
    }

    public void OnUserOffline(string user)
    {
        FriendButtonItem button;
        if (!friendButtons.TryGetValue(user, out button))
            return;
        friendButtons.Remove(user);
        Destroy(button.gameObject);
    }
}
