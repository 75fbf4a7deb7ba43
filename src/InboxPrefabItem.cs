/*
 * Fills one inbox row from a mail record, shows the sender's avatar and display name, and deletes
 * that mail on the server when asked. The record's value is split on '_' into a sender name and an
 * amount. InboxUI creates the row and passes itself and the row's key number. Deleting locks the
 * row and the owner's canvas until the server answers, then updates the owner's cached data, badge
 * count and delete-all button. When no avatar is cached for the sender, the user's data is loaded
 * before the row is filled.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine.UI;
using Facebook.Unity;

public class InboxPrefabItem : MonoBehaviour
{

    public RawImage image;
    public Text userName;
    public Text message;
    public Text date;
    public int index;
    public InboxUI ui;
    public Button deleteButton;

    void Start()
    {

    }

    public void Set(UserDataRecord mail_data, int index, InboxUI ui)
    {
        this.ui = ui;
        this.index = index;

        // The value needs at least two parts: data[0] is the sender and data[1] an integer amount;
        // int.Parse throws if the second part is not a number.
        var data = mail_data.Value.Split('_');
        var avatar = PlayerPrefs.GetString(data[0] + "_avatar", "nodata");
        if (avatar == "nodata")
        {

            UserViewWindow.LoadData(data[0], delegate
            {
                SetData(data[0]);

            });
        }
        else
        {
            SetData(data[0]);
        }



        // The amount is divided by 100 with integer division and grouped, e.g. "12345" gives 123
        // and "99" gives 0.
        message.text = "ส่งของขวัญให้คุณ " + (int.Parse(data[1]) / 100).ToString("N0") + " บาท";

        date.text = mail_data.LastUpdated.ToShortDateString();
    }

    void SetData(string username)
    {
        var data = PlayerPrefs.GetString(username + "_avatar", "-1");
        var ava = SelectAvatarUI.GetProfileAvatar(data);
        if (ava == null)
        {
            if (FB.IsLoggedIn)
            {


                FB.API(username + "/picture?width=100&height=100", HttpMethod.GET, delegate (IGraphResult result)
                {
                    if (result.Texture != null)
                    {
                        image.texture = result.Texture;
                    }
                });
            }
        }
        else
        {
            image.texture = ava;
        }
        // The display name comes from the "_dn" key and falls back to the user name itself.
        userName.text = PlayerPrefs.GetString(username + "_dn", username);
    }

    public void ClickDelete()
    {
        deleteButton.interactable = false;
        ui.canvas.interactable = false;
        List<string> s_keys = new List<string>();
        // index is the key number this row was built from, so the removed key is exactly "mail" +
        // index.
        s_keys.Add("mail" + index);
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest() { KeysToRemove = s_keys },
            delegate (UpdateUserDataResult r)
            {
                ui.temp.Data.Remove("mail" + index);
                ui.deleteAllButton.interactable = ui.temp.Data.Count > 0;
                ui.canvas.interactable = true;
                // This row's delete button is still disabled, so UpdateTextCount leaves it out
                // even though Destroy only takes effect at the end of the frame.
                ui.UpdateTextCount();
                Destroy(gameObject);
            },
            delegate (PlayFabError e)
            {
                // On failure the mail stays, and its button and the list are usable again.
                deleteButton.interactable = true;
                ui.canvas.interactable = true;
            });
    }

    public void ClickImage()
    {
        UserViewWindow.Open(userName.text, delegate
        {

        });
    }
}
