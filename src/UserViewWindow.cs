using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Profile window of another player: display name and avatar, loaded from the server and cached
/// in PlayerPrefs as "[user]_dn" and "[user]_avatar".
/// </summary>
public class UserViewWindow : MonoBehaviour
{
    public static UserViewWindow Singleton;

    public GameObject window;
    public Text displayName;
    public RawImage avatar;

    private string userName;
    private Action onClose;

    private void Awake()
    {
        Singleton = this;
    }

    public static void Open(string user, Action callback)
    {
        Singleton.onClose = callback;
        Singleton.userName = user;
        LoadData(user, delegate
        {
            Singleton.displayName.text = PlayerPrefs.GetString(user + "_dn", user);
            var texture = SelectAvatarUI.GetProfileAvatar(PlayerPrefs.GetString(user + "_avatar", "-1"));
            Singleton.avatar.texture = texture != null ? texture : LobbyUI.Singleton.friends.defaultAvatar;
            Singleton.window.SetActive(true);
        });
    }

    public void Close()
    {
        window.SetActive(false);
        if (onClose != null)
            onClose();
    }

    /// <summary>
    /// Opens a private chat with the player shown.
    /// </summary>
    public void ClickMessage()
    {
        PrivateChatUI.Open(userName, displayName.text);
    }

    /// <summary>
    /// The callback runs once the data is cached, or at once when the user can't be found.
    /// </summary>
    public static void LoadData(string user, Action callback)
    {
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest() { Username = user }, delegate (GetAccountInfoResult account)
        {
            if (!string.IsNullOrEmpty(account.AccountInfo.TitleInfo.DisplayName))
                PlayerPrefs.SetString(user + "_dn", account.AccountInfo.TitleInfo.DisplayName);

            PlayFabClientAPI.GetUserData(new GetUserDataRequest() { PlayFabId = account.AccountInfo.PlayFabId, Keys = new List<string>() { "avatar" } }, delegate (GetUserDataResult data)
            {
                UserDataRecord record;
                if (data.Data.TryGetValue("avatar", out record))
                    PlayerPrefs.SetString(user + "_avatar", record.Value);
                callback();
            }, delegate (PlayFabError e) { callback(); });
        }, delegate (PlayFabError e) { callback(); });
    }
}
