/*
 * Acts as the chat front end: it implements the Photon chat listener callbacks but sends
 * everything through a SocketIOChat component on the same object. Incoming batches are routed by
 * channel name. Entries on the first channel become clickable text lines under root, capped at
 * MaxLine. Entries on the second channel are JSON status pings that the nested TestOnline records
 * in its logs dictionary. While the socket is ready, FixedUpdate drives TestOnline's periodic self
 * echo and its timeout sweep, so Start must run first to wire Singleton, list, socket and
 * online.chat.
 */
using ExitGames.Client.Photon.Chat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MyChatUI : MonoBehaviour, IChatClientListener
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component has started.
    /// </summary>
    public static MyChatUI Singleton;
    /// <summary>
    /// The order matters: index 0 is the public chat channel and index 1 the status channel, and
    /// publishing and OnGetMessages both pick channels by these positions.
    /// </summary>
    public string[] Channels = new string[] { "public", "status" };
    public ChatChannel channel;
    public string appID;
    public string userID;

    /// <summary>
    /// getPublic destroys the oldest lines once list grows past this count.
    /// </summary>
    public int MaxLine = 100;
    public PresetColor color;
    public PresetColor privateColor;
    public Transform root;
    public List<Text> list;
    public Text prefab;
    public string status;

    [HideInInspector]
    public SocketIOChat socket;

    [System.Serializable]
    public class PM
    {
        public string to_username;
        public string to_display_name;
        public string my_display_name;
        public string message;
    }

    [System.Serializable]
    public class PresetColor
    {
        public Color header = Color.white;
        public Color main = Color.black;
    }

    public TestOnline online;
    /// <summary>
    /// When false, OnLogin returns early and neither sets userID nor schedules the first echo and
    /// timeout check.
    /// </summary>
    public bool loginChat;
    // Use this for initialization
    
    private void Start()
    {
        Singleton = this;
        list = new List<Text>();
        // TestOnline reaches the socket and channel names through this back reference, so its
        // update methods need Start to have run.
        online.chat = this;
        socket = GetComponent<SocketIOChat>();
    }

    public void OnLogin()
    {
        if (!loginChat)
            return;
        userID = PF_User.info.AccountInfo.TitleInfo.DisplayName;
        // Schedules the first echo 10 seconds from now and the first timeout sweep delayTimeout
        // seconds from now.
        online.SetStartTime();
    }

    public void Logout()
    {
        socket.Disconnect();
    }

    private void OnApplicationQuit()
    {
        if (socket != null)
        {
            socket.Disconnect();
        }
    }

    private void FixedUpdate()
    {
        if (!enabled)
            return;
        // Presence tracking only ticks while the socket reports ready; both TestOnline updates
        // also check their own enable flag.
        if (socket.IsReady)
        {
            online.EchoUpdate();
            online.OnlineUpdate();
        }
    }
    #region PUBLIC MESSAGE
    public void PublishMessage(string message)
    {
        if (!socket.IsReady)
            return;

        if (string.IsNullOrEmpty(message))
        {
            return;
        }
        socket.PublishMessage(Channels[0], message);
    }

    public void PublishMessage(InputField field)
    {
        PublishMessage(field.text);
        // The field is cleared even when nothing was sent because the socket was not ready or the
        // text was empty.
        field.text = string.Empty;
    }

    #endregion

    #region PRIVATE MESSAGE
    public void PrivateMessage(string to_username, string to_display_name, string my_display_name, string message)
    {
        socket.PrivateMessage(to_username, to_display_name, message);
    }
    #endregion

    #region NETWORK HANDLING
    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        Debug.Log(level + "_" + message);
    }

    public void OnDisconnected()
    {
        socket.Disconnect();
    }

    public void OnConnected()
    {
    }

    public void OnChatStateChange(ChatState state)
    {
        Debug.Log("On State Change: " + state);
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }
    #endregion

    [ContextMenu("test online")]
    void SimulateGetMessages()
    {
        // An earlier simulation is stopped, so one loop feeds the fake pings.
        if (simulation != null)
            StopCoroutine(simulation);
        simulation = StartCoroutine(UpdateSim());
    }

    IEnumerator UpdateSim()
    {
        IsTestingOnline = true;
        // Runs until IsTestingOnline is unset. Every 3 seconds it feeds five fake senders into the
        // status channel, each wrapped in a GotMessage exactly as real traffic is, so getStatus
        // and the online events can be exercised without a server.
        while (IsTestingOnline)
        {
            yield return new WaitForSeconds(3);
            Debug.Log(Time.time.ToString("0.0") + " : simulate onlines");
            OnGetMessages(Channels[1], new string[] {
                "100000000000001"
                , "100000000000002"
                , "100000000000003"
                , "100000000000004"
                , "100000000000005"   },
                new object[]
                {
                    JsonUtility.ToJson(new GotMessage { message = online.GetEchoString("100000000000001") })
                    , JsonUtility.ToJson(new GotMessage { message = online.GetEchoString("100000000000002") })
                    , JsonUtility.ToJson(new GotMessage { message = online.GetEchoString("100000000000003") })
                    , JsonUtility.ToJson(new GotMessage { message = online.GetEchoString("100000000000004") })
                    , JsonUtility.ToJson(new GotMessage { message = online.GetEchoString("100000000000005") })
                });
        }
    }



    #region Receive Message
    [System.Serializable]
    public class GotMessage
    {
        public string username;
        public string displayname;
        public string message;
    }


    [System.Serializable]
    public class StatusMessage
    {
        public string id;
        public string status;
        public string time;
    }

    /// <summary>
    /// A channel name matching neither entry of Channels is ignored.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        if (channelName == Channels[0])
        {
            getPublic(senders, messages);
        }
        else if (channelName == Channels[1])
        {
            getStatus(senders, messages);
        }
    }

    void getPublic(string[] senders, object[] messages)
    {
        for (int i = 0; i < senders.Length; i++)
        {
            Text line = Instantiate<Text>(prefab);
            // senders and messages are paired by index, and each message is a GotMessage
            // serialized as JSON.
            GotMessage gm = JsonUtility.FromJson<GotMessage>(messages[i].ToString());
            // The display name is tinted with the header color and the body with the main color,
            // each span closed by its own color tag.
            line.text = ColorHelper.ToHexTag(color.header) + gm.displayname + ": </color>" + ColorHelper.ToHexTag(color.main) + gm.message + "</color>";
            list.Add(line);
            line.transform.SetParent(root, false);
            line.name = senders[i];
            // gm is declared inside the loop, so each line's click handler opens the profile of
            // its own sender.
            line.GetComponent<Button>().onClick.AddListener(() =>
            {
                UserViewWindow.Open(gm.username, () => { });
            });
            line.gameObject.SetActive(true);
            // Lines from the local account are right-aligned and all others left-aligned, giving a
            // two-sided chat layout.
            if (gm.username == PF_User.info.AccountInfo.Username)
                line.alignment = TextAnchor.MiddleRight;
            else
                line.alignment = TextAnchor.MiddleLeft;
        }

        // Trims from the front, oldest first. For example, with MaxLine 100, 98 lines and a batch
        // of 5, the list reaches 103 and the three oldest lines are destroyed.
        while (list.Count > MaxLine)
        {
            Destroy(list[0].gameObject);
            list.RemoveAt(0);
        }
    }

    void getStatus(string[] senders, object[] messages)
    {
        // Created lazily here, because TestTimeout does nothing while logs is null.
        if (online.logs == null)
            online.logs = new Dictionary<string, TestOnline.OnlineState>();
        
                for (int i = 0; i < senders.Length; i++)
        {
            GotMessage gm = JsonUtility.FromJson<GotMessage>(messages[i].ToString());
            // The payload is nested JSON: the outer GotMessage's message field holds a serialized
            // StatusMessage.
            StatusMessage sm = JsonUtility.FromJson<StatusMessage>(gm.message);
            if (online.logs.ContainsKey(sm.id))
            {
                // A known id is only refreshed, without raising an event.
                online.logs[sm.id].SetValue(sm.status, sm.time);
            }
            else
            {
                online.logs.Add(sm.id, new TestOnline.OnlineState(sm.status, sm.time));
                // OnNewUserOnline fires only the first time an id appears, or again after a
                // timeout sweep has removed it.
                online.OnNewUserOnline.Invoke(sm.id);
            }
        }
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        Debug.Log(sender + ": " + message);
        PM pm = JsonUtility.FromJson<PM>(message.ToString());
        // When the sender is the local account, this is the echo of our own outgoing PM, so the
        // conversation partner is the recipient. Otherwise the partner is the sender. For example,
        // if alice sends to bob, alice keys it under bob and bob's display name, and bob keys it
        // under alice and pm.my_display_name.
        string to_username = sender == PF_User.info.AccountInfo.Username ? pm.to_username : sender;
        string to_name = sender == PF_User.info.AccountInfo.Username ? pm.to_display_name : pm.my_display_name;

        PrivateChatUI.AddMessage(to_username,to_name, sender,pm.my_display_name, "<color=white>" + pm.message + "</color>");
    }
    #endregion


    [Tooltip("for debug only, [Right Click => test online]\nto start testing simulate online people")]
    public bool IsTestingOnline;
    /// <summary>
    /// Kept so that a new simulation can stop the previous coroutine.
    /// </summary>
    Coroutine simulation;

    [System.Serializable]
    public class TestOnline {
        /// <summary>
        /// Gates both EchoUpdate and OnlineUpdate.
        /// </summary>
        public bool enable;
        public string state = "online";
        /// <summary>
        /// Seconds between status echoes after the first one.
        /// </summary>
        public float delayEcho = 60;
        /// <summary>
        /// Seconds between timeout sweeps.
        /// </summary>
        public float delayTimeout = 60;
        /// <summary>
        /// An entry whose last ping is older than this many seconds is dropped as offline.
        /// </summary>
        public float timeout = 180;
        public MyChatUI chat;
        /// <summary>
        /// Absolute Time.time deadlines for the next echo and the next sweep.
        /// </summary>
        float _next_time;
        float _next_timeout_time;

        [System.Serializable]
        public class OnlineState
        {
            public string status;
            public System.DateTime time;
            public OnlineState(string status, string time)
            {
                SetValue(status, time);
            }

            public void SetValue(string status, string time)
            {
                this.status = status;
                this.time = TimeHelper.StringToTime(time);
            }
        }

        public Dictionary<string, OnlineState> logs;
        List<string> offline_list;

        [System.Serializable]
        public class MyEvent : UnityEvent<string> { }

        public MyEvent OnNewUserOnline;
        public MyEvent OnUserOffline;


        public void SetStartTime()
        {
            _next_time = Time.time + 10;
            _next_timeout_time = Time.time + delayTimeout;
        }

        public void EchoUpdate()
        {
            if (!enable)
                return;
            if (!chat.socket.IsReady)
                return;
            if (Time.time > _next_time)
            {
                _next_time = Time.time + delayEcho;
                Echo();
            }
        }

        public void OnlineUpdate()
        {
            if (!enable)
                return;
            if (Time.time > _next_timeout_time)
            {
                _next_timeout_time = Time.time + delayTimeout;
                TestTimeout();
            }
        }

        /// <summary>
        /// Returns empty when there is no signed-in user info, and Echo then publishes nothing.
        /// </summary>
        public string GetEchoString()
        {
            if (PF_User.info != null)
                return GetEchoString(PF_User.info.AccountInfo.Username);
            return string.Empty;
        }

        public string GetEchoString(string user_name)
        {
            return GetEchoString(user_name, state);
        }

        public string GetEchoString(string user_name, string state)
        {
            StatusMessage message = new StatusMessage();
            message.id = user_name;
            message.status = state;
            // Stamped in UTC, because TestTimeout compares stored times against DateTime.UtcNow.
            message.time = TimeHelper.TimeToString(System.DateTime.UtcNow);
            return JsonUtility.ToJson(message);
        }

        void Echo()
        {
            string echo = GetEchoString();
            if (!string.IsNullOrEmpty(echo))
            {
                chat.socket.PublishMessage(chat.Channels[1], GetEchoString());
            }
        }

        void TestTimeout()
        {
            if (logs == null)
                return;
            if (offline_list == null)
                offline_list = new List<string>();
            // With timeout 180, an entry last pinged 200 seconds ago is before the limit and goes
            // offline, while one pinged 150 seconds ago stays.
            System.DateTime limit = System.DateTime.UtcNow.AddSeconds(-timeout);
            foreach (KeyValuePair<string, OnlineState> item in logs)
            {
                if (item.Value.time < limit)
                {
                    item.Value.status = "offline";
                    // Keys are collected first, because removing from logs inside the foreach
                    // would throw InvalidOperationException.
                    offline_list.Add(item.Key);
                }
            }
            for (int i = 0; i < offline_list.Count; i++)
            {
                logs.Remove(offline_list[i]);
                // OnUserOffline fires once for each removed id, after that id has left logs.
                OnUserOffline.Invoke(offline_list[i]);
            }
            // The list is reused across sweeps, so it is emptied here.
            offline_list.Clear();
        }
    }
}
