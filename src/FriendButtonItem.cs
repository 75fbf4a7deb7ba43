/*
 * Shows a friend's picture on a button. It starts with the default avatar, and once the user's
 * data has loaded it uses an avatar matching the stored avatar setting. When none matches and
 * Facebook is logged in, it requests the Facebook profile picture instead. Clicking opens the user
 * view, and the picture is reloaded when that view closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class FriendButtonItem : MonoBehaviour
{
    public RawImage profile_image;
    public string userName;

    public FriendButtonItem()
    {

    }

    public void Set(string user_name)
    {
        profile_image.texture = LobbyUI.Singleton.friends.defaultAvatar;

        // The avatar key is read inside the callback, so it reflects PlayerPrefs after LoadData
        // completes; "-1" is used when no key is stored.
        UserViewWindow.LoadData(user_name, delegate
        {
            string data = PlayerPrefs.GetString(user_name + "_avatar", "-1");
            DoSetData(user_name, data);

        });
    }

    void DoSetData(string user_name, string avatar)
    {
        // userName is assigned only here, so it stays unset until the first load callback has run.
        userName = user_name;
        var data = SelectAvatarUI.GetProfileAvatar(avatar);
        if (data == null)
        {
            if (FB.IsLoggedIn)
            {
                FB.API(user_name + "/picture?width=100&height=100", HttpMethod.GET, delegate (IGraphResult result)
                {
                    if (result.Texture != null)
                    {
                        profile_image.texture = result.Texture;

                    }
                });
            }
        }
        else
        {
            profile_image.texture = data;
            
        }
    }

    public void Click()
    {
        UserViewWindow.Open(userName, delegate
        {
            Set(userName);
        });
    }


}
