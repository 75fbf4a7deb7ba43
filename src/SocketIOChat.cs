/*
 * Socket.IO chat client kept as a singleton. Start registers handlers: on connect it announces the
 * user and sets IsReady, the "isOnline" reply sets IsOK and logs out on a duplicate login, and
 * incoming messages and whispers go to MyChatUI. Outgoing public and private messages are JSON
 * nested inside JSON before being emitted.
 */
using UnityEngine;
using UnitySocketIO;
using System;
using UnitySocketIO.Events;

public class SocketIOChat : MonoBehaviour
{

    /// <summary>
    /// Assigned in Start, so it is unset until this component has started.
    /// </summary>
    public static SocketIOChat singleton;
    public SocketIOController io;

    public MyChatUI ui;
    public bool IsReady;

    [System.Serializable]
    public class isOnlineRes
    {
        public bool result;
    }

    /// <summary>
    /// -1 means no reply yet (reset by Login), 1 means not online elsewhere, 2 means a duplicate
    /// login was found.
    /// </summary>
    public int IsOK = -1;

    [System.Serializable]
    public class _NewUser
    {
        public string username;
    }
    [System.Serializable]
    public class _SendMessage
    {
        public string message;
    }
    [System.Serializable]
    public class _SM_with_channel : _SendMessage
    {
        public string channel;
    }
    [System.Serializable]
    public class _Whisper
    {
        public string username;
        public string whisperto;
        public string message;
    }
    public class _Message
    {
        public string channel;
        public string message;
    }
    [System.Serializable]
    public class _NewMessage
    {
        public string username;
        public string message;
        public _Message GetMessage
        {
            get
            {
                return JsonUtility.FromJson<_Message>(message);
            }
        }

        public override string ToString()
        {
            return username + ": " + GetMessage.message;
        }
    }

    // Use this for initialization
    void Start ()
    {
        singleton = this;

        if (io == null)
            io = GetComponent<SocketIOController>();

        io.On("connect", e =>
         {
             io.Emit("new user", new _NewUser() { username = PF_User.info.AccountInfo.Username });

             IsReady = true;
         });

        io.On("disconnect", e =>
        {
            IsReady = false;
        });

        io.On("isOnline", e =>
        {
            // A true result logs the player out and shows a popup.
            isOnlineRes res = JsonUtility.FromJson<isOnlineRes>(e.data);
            if (res.result)
            {
                IsOK = 2;
                MainPlayfab.Singleton.Logout();
                ErrorScript.Popup("ล๊อคอินซ้อน กรุณาออกเกมจากเครื่องอื่น\nก่อนล๊อคอินใหม่", "ปิด", () => { }, true);
            }
            else
            {
                IsOK = 1;
            }
        });

        io.On("new message", (e) =>
        {
            try
            {
                // The payload is double-encoded: its message field is itself JSON holding channel
                // and message. Any parsing failure drops the message silently.
                _NewMessage rec = JsonUtility.FromJson<_NewMessage>(e.data);
                _Message _msg = rec.GetMessage;

                ui.OnGetMessages(_msg.channel, new string[] { rec.username }, new object[] { _msg.message });
            }
            catch (Exception)
            {

            }
        });

        io.On("whisper", (e) =>
        {
            try
            {
                _Whisper msg = JsonUtility.FromJson<_Whisper>(e.data);
                // An empty string is passed as the third argument.
                ui.OnPrivateMessage(msg.username, msg.message, string.Empty);
            }
            catch (Exception)
            {

            }
        });
    }

    public void Login()
    {
        IsOK = -1;

        // IsOK is reset even when the component is disabled and no connection is made.
        if (enabled)
        {
            io.Connect();
        }
    }

    public void Disconnect()
    {
        IsReady = false;
        io.Close();
    }

    public void PublishMessage(string channel, string message)
    {
        // Three layers of JSON: the GotMessage goes into the channel wrapper's message, which goes
        // into the emitted message field.
        var chatMessage = new MyChatUI.GotMessage()
        {
            username = PF_User.info.AccountInfo.Username,
            displayname = PF_User.info.AccountInfo.TitleInfo.DisplayName,
            message = message
        };

        var messageWithChannel = new _SM_with_channel
        {
            channel = channel,
            message = JsonUtility.ToJson(chatMessage)
        };

        io.Emit("send message", new _SendMessage() { message = JsonUtility.ToJson(messageWithChannel) });
    }

    public void PrivateMessage(string target_username, string target_displayname, string message)
    {
        var pm = new MyChatUI.PM()
        {
            to_username = target_username,
            to_display_name = target_displayname,
            my_display_name = PF_User.info.AccountInfo.TitleInfo.DisplayName,
            message = message
        };

        // The whisper carries the sender and target usernames, with the full PM object as JSON in
        // message.
        var toPeer = new _Whisper
        {
            username = PF_User.info.AccountInfo.Username,
            whisperto = target_username,
            message = JsonUtility.ToJson(pm)
        };

        io.Emit("whisper", toPeer);
    }
}
