/*
 * Room-creation screen for a Photon lobby. CreateButton builds bet and timer toggles from the
 * Refer arrays; picking one writes the tier or time into the RoomInfoStruct info, and BetUI keeps
 * the tier list, where the last entry is a VIP tier whose limits are loaded from and saved to
 * PlayerPrefs. CreateRoom refuses if the player is still in a room or lacks funds, otherwise it
 * asks Photon to create the room; the Photon callbacks forward success or failure to the two
 * UnityEvents.
 */
using Photon;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vega;

public class CreateRoomUI : PunBehaviour
{
    #region classes
    [System.Serializable]
    public class Refer
    {
        public int[] Bets;
        public int[] Timers;

        public string[] timeTexts;

        public Transform betRoot;
        public Transform timeRoot;

        public GameObject betPrefab;
        public GameObject timePrefab;

        public List<GameObject> betTemp;
        public List<GameObject> timeTemp;
    }

    [System.Serializable]
    public class BetUI
    {
        public Text mainButton;
        public BetButton[] buttons;

        public VIPBetButton vipButton;

        public InputField min;
        public InputField max;
        public Text vipText;

        public GameObject ui;
        public GameObject vipFilter;

        public int currentOption;
        public bool isVIP;

        public void OnStart()
        {
            foreach (var item in buttons)
            {
                // Label example: min 100 and max 500 give "100 - 500 ( ทุน > 22,500)", with digit
                // grouping from the current culture. C# foreach gives each lambda its own item,
                // and RemoveAllListeners keeps repeated OnStart calls from stacking handlers.
                item.text.text = item.min.ToString("N0") + " - " + item.max.ToString("N0") + " ( ทุน > " + (item.max * 45).ToString("N0") + ")";
                item.button.onClick.RemoveAllListeners();
                item.button.onClick.AddListener(() => OnClick(item));
            }

            mainButton.text = buttons[currentOption].text.text;
            vipButton.min = PlayerPrefs.GetInt("vip_min", 100);
            vipButton.max = PlayerPrefs.GetInt("vip_max", 500);
            vipButton.minField.text = vipButton.min.ToString("N0");
            vipButton.maxField.text = vipButton.max.ToString("N0");

            // The last button is treated as the VIP tier and takes the saved limits, defaulting to
            // 100 and 500.
            buttons[buttons.Length - 1].min = vipButton.min;
            buttons[buttons.Length - 1].max = vipButton.max;
            buttons[buttons.Length - 1].text.text = "( ทุน > " + (vipButton.max * 45).ToString("N0") + ")";
        }

        public void OnOpen()
        {
            // The filter covers the picker whenever the player is not VIP.
            vipFilter.SetActive(!isVIP);
        }

        void OnClick(BetButton button)
        {
            // SetBetMoney later reads this as an index into buttons, so each button's option must
            // equal its position.
            currentOption = button.option;
            mainButton.text = button.text.text;
            ui.SetActive(false);
        }
    }

    [System.Serializable]
    public class BetButton
    {
        public int option;

        public int min;
        public int max;

        public int[] values;

        public Button button;
        public Text text;
    }

    [System.Serializable]
    public class VIPBetButton : BetButton
    {
        public InputField minField;
        public InputField maxField;
    }
    #endregion

    /// <summary>
    /// Applied as characterLimit on the input fields in Start.
    /// </summary>
    public int maxNameLength = 20;
    public int maxPassLength = 4;

    public RoomInfoStruct info;
    public InputField roomName;
    public InputField password;
    public Text roomLength;
    public List<string> roomNameDefaults;
    public bool resetOnEnable;
    public Toggle[] onStartToggles;

    public MyFailedEvent OnFailedCreateRoomEvent;
    public UnityEvent OnCreatedRoomEvent;

    public string GetRandomRoomName
    {
        get
        {
            // Random.Range with ints excludes the upper bound, so any element can be chosen; the
            // list must not be empty.
            return roomNameDefaults[UnityEngine.Random.Range(0, roomNameDefaults.Count)];
        }
    }

    public Refer refer;
    public BetUI betUI;

    /// <summary>
    /// Kept so OnPasswordEnd can close the keyboard it opened.
    /// </summary>
    private OnScreenKeyboard keyboard;
    public GameObject removePassButton;

    public void CreateButton()
    {
        Debug.Log("On Create Button");

        if (refer.betTemp == null)
            refer.betTemp = new List<GameObject>();

        // Destroy is deferred to the end of the frame, but the list is cleared at once so only the
        // new clones are tracked.
        foreach (var item in refer.betTemp)
        {
            Destroy(item);
        }

        refer.betTemp.Clear();

        foreach (var item in refer.Bets)
        {
            var clone = Instantiate(refer.betPrefab);
            clone.transform.SetParent(refer.betRoot, false);
            clone.GetComponentInChildren<Text>().text = item.ToString("N0");
            var toggle = clone.GetComponent<Toggle>();
            // The label shows the bet; the toggle picks the tier at its own place in the list, as
            // SetBetMoney takes an index into betUI.buttons.
            toggle.onValueChanged.AddListener((bool bValue) =>
            {
                if (bValue)
                {
                    SetBetMoney(refer.betTemp.IndexOf(clone));
                }
            });

            refer.betTemp.Add(clone);
            clone.SetActive(true);
        }

        if (refer.timeTemp == null)
            refer.timeTemp = new List<GameObject>();

        foreach (var item in refer.timeTemp)
        {
            Destroy(item);
        }

        refer.timeTemp.Clear();

        int textCount = 0;
        foreach (var item in refer.Timers)
        {
            var clone = Instantiate(refer.timePrefab);
            clone.transform.SetParent(refer.timeRoot, false);
            // timeTexts is read in step with Timers and needs at least as many entries.
            clone.GetComponentInChildren<Text>().text = refer.timeTexts [textCount++];
            var toggle = clone.GetComponent<Toggle>();
            toggle.onValueChanged.AddListener((bool bValue) =>
            {
                if (bValue)
                {
                    // Each toggle captures its own timer value from the loop.
                    SetTimer(item);
                }
            });

            refer.timeTemp.Add(clone);
            clone.SetActive(true);
        }

        // Element 0 is read from both lists, so Bets and Timers each need at least one entry.
        SimClickHelper.Click(refer.betTemp[0].GetComponent<Toggle>());
        SimClickHelper.Click(refer.timeTemp[0].GetComponent<Toggle>());

        // The tier picked in the bet UI overrides the tier from the toggle just clicked.
        SetBetMoney(betUI.currentOption);
    }

    public void SetTimer(int value)
    {
        // The cast keeps only the low byte, so 300 becomes 44.
        info.time = (byte)value;
    }

    public void SetBetMoney(int value)
    {
        info.betOption = (byte)value;
        info.UpdateBetOption();

        betUI.currentOption = value;
        // value must be a valid index into betUI.buttons; the room's limits are copied from that
        // tier.
        info.betMin = betUI.buttons[value].min;
        info.betMax = betUI.buttons[value].max;
    }

    public void OnNameEnd(string value)
    {
        info.name = value;
        // Shows the count against the limit, for example "7/20".
        roomLength.text = info.name.Length + "/" + maxNameLength;
    }

    public void OnOpenPassword(InputField field)
    {
        keyboard = OnScreenKeyboard.Show(field, true, 100);
    }

    public void RemovePassword()
    {
        password.text = string.Empty;
        info.password = string.Empty;

        removePassButton.SetActive(false);
    }

    public void OnPasswordEnd(InputField field)
    {
        // Shorter passwords clear the field and the password, which together with maxPassLength
        // means exactly four characters.
        if (field.text.Length < 4)
        {
            field.text = string.Empty;
            info.password = string.Empty;
            return;
        }

        // The remove button appears only after a password has been accepted.
        removePassButton.SetActive(true);

        password.text = field.text;
        info.password = field.text;

        // Unity's bool conversion is false for both a null and a destroyed keyboard.
        if (keyboard)
            keyboard.Close();
    }

    /// <summary>
    /// Unlike the InputField overload, a short value here is ignored and the previous password is
    /// kept.
    /// </summary>
    public void OnPasswordEnd(string value)
    {
        if (value.Length < 4)
            return;

        info.password = value;
    }

    public void OnOpenBetUI()
    {
        betUI.OnOpen();
    }

    public void MinField(string value)
    {
        // Empty or non-numeric input leaves the minimum as it was; the value is not bounded.
        int val;
        // NumberStyles.Number with a null provider accepts the current culture's group separators,
        // so "1,000" parses as 1000.
        if (!int.TryParse(value, System.Globalization.NumberStyles.Number, null, out val))
            return;
        betUI.vipButton.min = val;
        betUI.buttons[betUI.buttons.Length - 1].min = val;

        PlayerPrefs.SetInt("vip_min", val);
    }

    public void MaxField(string value)
    {
        int val;
        if (!int.TryParse(value, System.Globalization.NumberStyles.Number, null, out val))
            return;
        // The VIP tier's label is refreshed along with its max, and the value is saved for the
        // next OnStart.
        betUI.vipButton.max = val;
        betUI.buttons[betUI.buttons.Length - 1].max = val;
        betUI.buttons[betUI.buttons.Length - 1].text.text = (val * 45).ToString();

        PlayerPrefs.SetInt("vip_max", val);
    }

    private void OnEnable()
    {
        // Clears the inputs, restores default room info and rebuilds the toggles each time the
        // screen is enabled.
        if (resetOnEnable)
        {
            roomName.text = string.Empty;
            password.text = string.Empty;
            info = RoomInfoStruct.GetDefault();

            CreateButton();
        }
    }

    private void Start()
    {
        roomName.characterLimit = maxNameLength;
        password.characterLimit = maxPassLength;

        betUI.OnStart();
    }

    public void CreateRoom()
    {
        // TestPlaying is called before IsPlayingInSomeRoom and InRoomNumber are read.
        RoomListUI.TestPlaying();

        if (RoomListUI.IsPlayingInSomeRoom)
        {
            NoticScript.Show("คุณยังเล่นอยู่ในห้อง: " + RoomListUI.InRoomNumber
                + "\nกรุณาออกจากห้องเดิมก่อน ตั้งห้องใหม่.",
                "รับทราบ", () =>
                {
                    // On acknowledgement the screen closes and the room list is filtered down to
                    // the room the player is still in.
                    Cancel();

                    RoomListUI list;
                    list = FindObjectOfType<RoomListUI>();
                    list.filter.text = RoomListUI.InRoomNumber.ToString();
                    list.FilterNumber(list.filter.text);

                }, "notification window");

            return;
        }

        // Example: betMax 500 needs 22,500; a currency "11" balance of 2,500,000 divided by 100
        // gives 25,000, which passes.
        int userCanBet = info.betMax * 45;

        if (PF_User.info.UserVirtualCurrency["11"] / 100f >= userCanBet)
        {
            RoomOptions option = info.GetRoomOption();

            // With no name entered, a random default name plus the room number is used.
            if (string.IsNullOrEmpty(info.name))
                info.name = GetRandomRoomName + " " + info.number;

            // The result arrives later through OnCreatedRoom or OnPhotonCreateRoomFailed.
            PhotonNetwork.CreateRoom(info.name, option, TypedLobby.Default);
        }
        else
            ErrorScript.Popup("คุณมีเงินไม่พอที่จะตั้งห้อง\nต้องการทุนขั้นต่ำ: " + userCanBet, "OK", () => { }, true);
    }

    public void Cancel()
    {
        // Needs a CanvasGroupFunction on this object; the panel fades out and then deactivates.
        GetComponent<CanvasGroupFunction>().ShowTranslate(false);
    }

    public override void OnPhotonCreateRoomFailed(object [] codeAndMsg)
    {
        Debug.LogError (codeAndMsg);
        // The Photon code-and-message array is passed to listeners unchanged.
        OnFailedCreateRoomEvent.Invoke(codeAndMsg);
    }

    public override void OnCreatedRoom()
    {
        OnCreatedRoomEvent.Invoke();
    }

    [System.Serializable]
    public class MyFailedEvent : UnityEvent<object []>
    {

    }
}
