/*
 * Builds one AvatarItem per texture in avatars on each Open and marks as in use the index saved
 * under the user's "avatar" data; Select highlights one cell. Confirm writes the selected index to
 * PlayFab and, only on success, to the cached PF_User.info.UserData and the in-use marks.
 * GetProfileAvatar maps such an index string back to a texture through the Singleton set in Awake.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Avatar picker: one AvatarItem cell per built-in avatar; the choice is kept as user data
/// "avatar", the index of the built-in avatar.
/// </summary>
public class SelectAvatarUI : MonoBehaviour
{
    public static SelectAvatarUI Singleton;

    public Texture2D[] avatars;
    public AvatarItem prefab;
    public Transform root;

    private List<AvatarItem> items = new List<AvatarItem>();
    private int selected = -1;

    private void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// The built-in avatar of an id, or null for any other id (such as "-1": none chosen).
    /// </summary>
    public static Texture2D GetProfileAvatar(string id)
    {
        int index;
        // Gives null when no instance has woken yet, when the text is not a whole number, or when
        // the index is out of range; with five avatars, "3" gives avatars[3] and "5" gives null.
        if (Singleton == null || !int.TryParse(id, out index) || index < 0 || index >= Singleton.avatars.Length)
            return null;
        return Singleton.avatars[index];
    }

    private static string Current
    {
        get
        {
            UserDataRecord record;
            if (PF_User.info != null && PF_User.info.UserData != null && PF_User.info.UserData.TryGetValue("avatar", out record))
                return record.Value;
            // Gives -1 when there is no user data or no avatar record, so no cell shows as in use.
            return "-1";
        }
    }

    public void Open()
    {
        foreach (var item in items)
            Destroy(item.gameObject);
        items.Clear();

        for (int i = 0; i < avatars.Length; i++)
        {
            // A copy is made on each pass because the loop variable itself is shared; handlers
            // that captured i would all see avatars.Length.
            int index = i;
            var item = Instantiate(prefab, root, false);
            item.image.texture = avatars[i];
            item.Using.SetActive(i.ToString() == Current);
            item.Selected.SetActive(false);
            item.button.onClick.AddListener(() => Select(index));
            item.gameObject.SetActive(true);
            items.Add(item);
        }
        // Reset so that Confirm does nothing until a cell is chosen.
        selected = -1;
        gameObject.SetActive(true);
    }

    public void Select(int index)
    {
        selected = index;
        for (int i = 0; i < items.Count; i++)
            items[i].Selected.SetActive(i == index);
    }

    public void Confirm()
    {
        if (selected < 0)
            return;

        string id = selected.ToString();
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest() { Data = new Dictionary<string, string>() { { "avatar", id } } }, delegate (UpdateUserDataResult r)
        {
            PF_User.info.UserData["avatar"] = new UserDataRecord() { Value = id };
            for (int i = 0; i < items.Count; i++)
                items[i].Using.SetActive(i == selected);
        }, delegate (PlayFabError e)
        {
            ErrorScript.Popup(e.ErrorMessage, "OK", () => { });
        });
    }
}
