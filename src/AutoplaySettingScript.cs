/*
 * Drives a panel where the local Pokdeng player edits autoplay settings. Open builds the option
 * toggles through GenMenu, copies the player's stored SettingValue into the working copy temp, and
 * pushes that copy into the widgets. The UI callbacks then write each change back into temp. Close
 * records whether autoplay is on. Only when temp differs from the stored setting does Close store
 * a copy, upload it, update a PlayerPrefs key and broadcast the JSON to all clients over a Photon
 * RPC. Start, Open and Close share the isPlayerDownloadData flag, which gates both the button and
 * Open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pokdeng;

public class AutoplaySettingScript : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject prefabToggleSetting;
    public GameObject prefabToggleMoney;

    [Header("References")]
    public Transform rootSetting1;
    public Transform rootSetting2;
    public Transform rootSetting3;
    public Transform rootMoney1;
    public Toggle toggle1;
    public Toggle toggle2;
    public Toggle toggle3;
    public Toggle toggle4;
    public InputField field1;
    public InputField field2;
    public GameObject tick;
    public Animator trailFx;
    public ParticleSystem particleFx;
    public GameObject[] onlyDealer;
    public GameObject[] onlyPlayer;

    public GenMenu menu;
    /// <summary>
    /// Working copy edited by the panel. Open replaces it with a fresh copy of the stored setting,
    /// so panel edits land on this copy and not on the stored object until Close copies it back.
    /// </summary>
    public SettingValue temp;
    /// <summary>
    /// Open returns early while this is false; Close sets it to true at its end.
    /// </summary>
    private bool isPlayerDownloadData = false;
    public Button button;

    /// <summary>
    /// Hides the tick at once, then waits one frame at a time for a local player and for
    /// isPlayerDownloadData to turn true before enabling the button.
    /// </summary>
    private IEnumerator Start()
    {
        tick.SetActive(false);

        while(PokdengPlayerScript.LocalPlayer == null)
        {
            yield return null;
        }

        while(!isPlayerDownloadData)
        {
            yield return null;
        }
        button.interactable = true;
    }

    public void OnToggle1()
    {
        temp.toggle1 = toggle1.isOn;
    }
    public void OnToggle2()
    {
        temp.toggle2 = toggle2.isOn;
    }
    public void OnToggle3()
    {
        temp.toggle3 = toggle3.isOn;

        // The group holding the setting3 options is shown or hidden together with toggle3.
        rootSetting3.parent.gameObject.SetActive(temp.toggle3);
    }
    public void OnToggle4()
    {
        temp.toggle4 = toggle4.isOn;
    }

    public void OnField1Change()
    {
        temp.field1 = field1.text;
    }
    public void OnField2Change()
    {
        temp.field2 = field2.text;
    }

    [ContextMenu("Open")]
    public void Open()
    {
        // Exits unless the flag is set and a local player exists.
        if(!isPlayerDownloadData)
        {
            return;
        }

        if(PokdengPlayerScript.LocalPlayer == null)
        {
            return;
        }

        // Gen has to run before UpdateValue, because UpdateValue walks the toggles that Gen puts
        // into menu.tempSetting.
        menu.Gen(this);
        temp = new SettingValue(PokdengPlayerScript.LocalPlayer.autoplay.setting);
        temp.UpdateValue(this);

        // Objects in onlyDealer show for the dealer and objects in onlyPlayer show for everyone
        // else, read from PokdengHand.IsDealer at the moment Open runs.
        for (int i = 0; i < onlyDealer.Length; i++)
        {
            onlyDealer[i].SetActive(PokdengHand.IsDealer);
        }
        for (int i = 0; i < onlyPlayer.Length; i++)
        {
            onlyPlayer[i].SetActive(!PokdengHand.IsDealer);
        }

        // For a dealer the setting3 group follows toggle3. The row of toggle4 is hidden for a
        // dealer and shown otherwise.
        if(PokdengHand.IsDealer)
        {
            rootSetting3.parent.gameObject.SetActive(temp.toggle3);
        }
        toggle4.transform.parent.gameObject.SetActive(!PokdengHand.IsDealer);
    }
    public void Close(bool apply)
    {
        if(PokdengPlayerScript.LocalPlayer == null)
        {
            return;
        }

        // apply becomes isUsing before the comparison, so switching autoplay off alone counts as a
        // change. For example, with stored isUsing true and nothing else edited, Close(false)
        // makes IsDifference true and goes through the upload path.
        temp.isUsing = apply;

        if (PokdengPlayerScript.LocalPlayer.autoplay.setting.IsDifference(temp))
        {
            // The button stays disabled until the Upload callback runs, so it cannot be clicked
            // while the upload is pending.
            button.interactable = false;

            // A copy is stored rather than temp itself, so later panel edits to temp do not alter
            // the stored setting.
            PokdengPlayerScript.LocalPlayer.autoplay.setting = new SettingValue(temp);
            PokdengPlayerScript.LocalPlayer.autoplay.Upload(() =>
            {
                button.interactable = true;
            });

            // The PlayerPrefs key holds the current room's number while autoplay is on with
            // toggle4 set. Any other combination deletes the key.
            if(temp.isUsing && temp.toggle4)
            {
                PlayerPrefs.SetInt("is_using_dc_play", RoomInfoHelper.GetInfo(PhotonNetwork.room).number);
            }
            else
            {
                PlayerPrefs.DeleteKey("is_using_dc_play");
            }

            // JsonUtility writes the public fields of the serializable SettingValue. The resulting
            // text goes to every client, this one included.
            string val = JsonUtility.ToJson(PokdengPlayerScript.LocalPlayer.autoplay.setting);
            PokdengPlayerScript.LocalPlayer.photonView.RPC("RpcUpdateAPS", PhotonTargets.All, val);
        }
        
        // The tick, trail animator and particles follow apply whether or not anything changed.
        tick.SetActive(apply);
        trailFx.enabled = apply;
        if(apply)
        {
            particleFx.Play();
        }
        else
        {
            particleFx.Stop();
        }

        isPlayerDownloadData = true;
    }

    /// <summary>
    /// Sends the given player's setting to the other clients only, through a different RPC than the
    /// one Close uses.
    /// </summary>
    public void SendSettingToOther(PokdengPlayerScript player)
    {
        string val = JsonUtility.ToJson(player.autoplay.setting);
        player.photonView.RPC("RpcUpdateAPS_WithoutSetMoney", PhotonTargets.Others, val);
    }

    /// <summary>
    /// Serializable settings record, so JsonUtility can turn it into the JSON sent over RPC. The
    /// three option values default to three, three and four, and both text fields default to
    /// "1000".
    /// </summary>
    [System.Serializable]
    public class SettingValue
    {
        public bool isUsing;

        public int setting1_value = 3;
        public int setting2_value = 3;
        public int setting3_value = 4;

        public string field1 = "1000";
        public string field2 = "1000";

        public bool toggle1;
        public bool toggle2;
        public bool toggle3;
        public bool toggle4;

        /// <summary>
        /// Field-by-field copy of all ten fields, used wherever a separate instance is needed.
        /// </summary>
        public SettingValue(SettingValue copy)
        {
            this.isUsing = copy.isUsing;
            this.setting1_value = copy.setting1_value;
            this.setting2_value = copy.setting2_value;
            this.setting3_value = copy.setting3_value;
            this.toggle1 = copy.toggle1;
            this.toggle2 = copy.toggle2;
            this.toggle3 = copy.toggle3;
            this.toggle4 = copy.toggle4;
            this.field1 = copy.field1;
            this.field2 = copy.field2;
        }

        /// <summary>
        /// True when any of the ten fields differs. The string fields compare by content, because
        /// C# string equality compares characters.
        /// </summary>
        public bool IsDifference(SettingValue other)
        {
            return !(this.setting1_value == other.setting1_value &&
                this.setting2_value == other.setting2_value &&
                this.setting3_value == other.setting3_value &&
                this.toggle1 == other.toggle1 &&
                this.toggle2 == other.toggle2 &&
                this.toggle3 == other.toggle3 &&
                this.toggle4 == other.toggle4 &&
                this.field1 == other.field1 &&
                this.field2 == other.field2 &&
                this.isUsing == other.isUsing);
        }

        /// <summary>
        /// Pushes this record into the panel widgets. Each generated option toggle is matched to
        /// its group by the name Gen gave it. It is switched on when its label, parsed as an
        /// integer, equals the stored value. For example, with setting2_value 3 and setting2
        /// toggles labelled 1, 3 and 5, the toggle labelled 3 is set on and the other two off.
        /// </summary>
        public void UpdateValue(AutoplaySettingScript script)
        {
            script.field1.text = this.field1;
            script.field2.text = this.field2;
            script.toggle1.isOn = this.toggle1;
            script.toggle2.isOn = this.toggle2;
            script.toggle3.isOn = this.toggle3;
            script.toggle4.isOn = this.toggle4;
            
            for (int i = 0; i < script.menu.tempSetting.Count; i++)
            {
                if (script.menu.tempSetting[i].name.Contains("setting1"))
                {
                    MyToggleScript my = script.menu.tempSetting[i].GetComponent<MyToggleScript>();
                    // int.Parse throws on a label that is not a whole number. Gen writes each
                    // label from an int, so the parse succeeds for toggles it created.
                    my.toggle.isOn = int.Parse(my.text.text) == this.setting1_value;
                }
                else if (script.menu.tempSetting[i].name.Contains("setting2"))
                {
                    MyToggleScript my = script.menu.tempSetting[i].GetComponent<MyToggleScript>();
                    my.toggle.isOn = int.Parse(my.text.text) == this.setting2_value;
                }
                else if (script.menu.tempSetting[i].name.Contains("setting3"))
                {
                    MyToggleScript my = script.menu.tempSetting[i].GetComponent<MyToggleScript>();
                    my.toggle.isOn = int.Parse(my.text.text) == this.setting3_value;
                }
            }
        }
    }

    /// <summary>
    /// Holds the option values for the three setting groups and the toggle objects generated for
    /// them.
    /// </summary>
    [System.Serializable]
    public class GenMenu
    {
        public int[] setting1;
        public int[] setting2;
        public int[] setting3;

        /// <summary>
        /// Every toggle built by the latest Gen call, in group order. UpdateValue walks this list.
        /// </summary>
        public List<GameObject> tempSetting;

        /// <summary>
        /// Deactivates and forgets the toggles from the previous call, then builds one pooled
        /// toggle per value in setting1, setting2 and setting3 under the matching root. For
        /// example, setting1 {1,3,5} yields three toggles named setting1, labelled 1, 3 and 5,
        /// under rootSetting1. All three share that root's ToggleGroup, so at most one stays on.
        /// </summary>
        public void Gen(AutoplaySettingScript script)
        {
            if (tempSetting == null)
            {
                tempSetting = new List<GameObject>();
            }

            // clear
            for (int i = 0; i < tempSetting.Count; i++)
            {
                tempSetting[i].SetActive(false);
            }
            tempSetting.Clear();

            // Static reference the toggles use to reach this panel. It is set before any toggle
            // gets its listener.
            MyToggleScript.refer = script;
            
            foreach (var item in setting1)
            {
                GameObject toggle_object = PoolObject.GetPoolItem(script.prefabToggleSetting);
                MyToggleScript my = toggle_object.GetComponent<MyToggleScript>();
                // UpdateValue tells which group a toggle belongs to by this name, so the name must
                // contain the group word.
                toggle_object.name = "setting1";

                my.text.text = item.ToString();
                my.Reset();
                my.setting1 = true;
                my.toggle.group = script.rootSetting1.GetComponent<ToggleGroup>();
                // Clearing before adding leaves exactly one runtime listener, even when the pool
                // hands back an object used before.
                my.toggle.onValueChanged.RemoveAllListeners();
                my.toggle.onValueChanged.AddListener(my.OnToggleChangeValue);

                // Passing false keeps the prefab's local position, rotation and scale instead of
                // its world placement. SetAsLastSibling keeps the on-screen order equal to the
                // array order.
                toggle_object.transform.SetParent(script.rootSetting1, false);
                toggle_object.transform.SetAsLastSibling();
                toggle_object.SetActive(true);

                tempSetting.Add(toggle_object);
            }
            
            foreach (var item in setting2)
            {
                GameObject toggle_object = PoolObject.GetPoolItem(script.prefabToggleSetting);
                MyToggleScript my = toggle_object.GetComponent<MyToggleScript>();
                toggle_object.name = "setting2";

                my.text.text = item.ToString();
                my.Reset();
                my.setting2 = true;
                my.toggle.group = script.rootSetting2.GetComponent<ToggleGroup>();
                my.toggle.onValueChanged.RemoveAllListeners();
                my.toggle.onValueChanged.AddListener(my.OnToggleChangeValue);

                toggle_object.transform.SetParent(script.rootSetting2, false);
                toggle_object.transform.SetAsLastSibling();
                toggle_object.SetActive(true);

                tempSetting.Add(toggle_object);
            }

            foreach (var item in setting3)
            {
                GameObject toggle_object = PoolObject.GetPoolItem(script.prefabToggleSetting);
                MyToggleScript my = toggle_object.GetComponent<MyToggleScript>();
                toggle_object.name = "setting3";

                my.text.text = item.ToString();
                my.Reset();
                my.setting3 = true;
                my.toggle.group = script.rootSetting3.GetComponent<ToggleGroup>();
                my.toggle.onValueChanged.RemoveAllListeners();
                my.toggle.onValueChanged.AddListener(my.OnToggleChangeValue);

                toggle_object.transform.SetParent(script.rootSetting3, false);
                toggle_object.transform.SetAsLastSibling();
                toggle_object.SetActive(true);

                tempSetting.Add(toggle_object);
            }
        }
    }
}
