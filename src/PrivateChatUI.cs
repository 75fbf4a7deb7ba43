/*
 * Keeps each private conversation in memory and redraws the window for the chosen peer. AddMessage
 * appends to the peer's list, creating it on the first message, and then calls Open. Open records
 * the peer, sets the title and rebuilds the shown lines. Send does not store anything itself; it
 * passes the text to MyChatUI. The static methods go through Singleton, so Awake must have run
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Private chat window: the lines of each conversation, keyed by the other player's username.
/// </summary>
public class PrivateChatUI : MonoBehaviour
{
    [Serializable]
    public class ChatLine
    {
        public string name;
        public string message;
        public bool mine;
    }

    public static PrivateChatUI Singleton;

    public GameObject window;
    public Text title;
    public InputField input;
    public ChatLineItem prefab;
    public Transform root;

    /// <summary>
    /// shown holds the items currently on screen, so Show can destroy them before rebuilding from
    /// the stored lines.
    /// </summary>
    private Dictionary<string, List<ChatLine>> chats = new Dictionary<string, List<ChatLine>>();
    private List<ChatLineItem> shown = new List<ChatLineItem>();
    private string peerUser;
    private string peerName;

    private void Awake()
    {
        Singleton = this;
    }

    public static void AddMessage(string peer_user, string peer_name, string sender_user, string sender_name, string message)
    {
        if (!Singleton.chats.ContainsKey(peer_user))
            Singleton.chats.Add(peer_user, new List<ChatLine>());
        // mine is true when the sender is the logged-in user; Show right-aligns those lines.
        Singleton.chats[peer_user].Add(new ChatLine() { name = sender_name, message = message, mine = sender_user == PF_User.info.AccountInfo.Username });
        // Every incoming message switches the window to that peer, even if another conversation
        // was open.
        Open(peer_user, peer_name);
    }

    public static void Open(string peer_user, string peer_name)
    {
        Singleton.peerUser = peer_user;
        Singleton.peerName = peer_name;
        Singleton.title.text = peer_name;
        Singleton.Show();
        Singleton.window.SetActive(true);
    }

    private void Show()
    {
        foreach (var item in shown)
            Destroy(item.gameObject);
        shown.Clear();

        List<ChatLine> lines;
        // A peer with no stored lines, such as one opened before any message, leaves the window
        // empty.
        if (!chats.TryGetValue(peerUser, out lines))
            return;
        foreach (var line in lines)
        {
            var item = Instantiate(prefab, root, false);
            item.SetText(line, line.mine ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft);
            shown.Add(item);
        }
    }

    public void Send()
    {
        // Nothing is sent for empty input; the field is cleared only after the hand-off.
        if (string.IsNullOrEmpty(input.text))
            return;
        MyChatUI.Singleton.PrivateMessage(peerUser, peerName, PF_User.info.AccountInfo.TitleInfo.DisplayName, input.text);
        input.text = string.Empty;
    }

    public void Close()
    {
        window.SetActive(false);
    }
}
