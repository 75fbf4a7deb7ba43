/*
 * Collects every Unity log message into an in-memory list, skipping repeats, and for errors grabs
 * a screenshot and can hand the entry to a Firebase helper on the same GameObject. One persistent
 * instance, reached through the static singleton, owns the JSON-serializable log and report lists.
 * The capture coroutine, the file dump and the GUI all share those lists. OnGUI shows the newest
 * messages as short-lived boxes or, once the hidden gesture or easy-menu button opens it, a full
 * panel whose buttons dump, delete or upload logs or make a screenshot report. WriteFile empties
 * the log list and resets the screenshot counter.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MyDebug : MonoBehaviour
{
    /// <summary>
    /// Set by Start on the first instance to start, or by the singleton getter when it instantiates
    /// one.
    /// </summary>
    private static MyDebug _singleton;

    public MyJson json;

    public bool UploadErrorToFirebase;
    public bool CompressErrorImage;
    public bool WriteJsonFormat;
    /// <summary>
    /// Screenshots taken since the last WriteFile; compared with MaxImageCount in CaptureImage.
    /// </summary>
    private int _cur_image_count;

    [Header("Setting")]
    public string FileName = "my_log_file";
    public string ExtensionName = ".txt";
    [Tooltip("After close app, will auto dump log file.")]
    public bool AutoDumpLogOnCloseApp = true;
    [Tooltip("if error occur will take screenshot of gameplay.")]
    public bool CaptureErrorScreenShot = true;
    [Tooltip("There is 1 sec cooldown after take error screenshot.")]
    public bool PreventCaptureSpamError = true;
    [Tooltip("Limit take error screenshot count per log\nSet to -1 for unlimit")]
    public int MaxImageCount = 20;
    /// <summary>
    /// Time.time before which CaptureImage skips a new shot when PreventCaptureSpamError is on; set
    /// one second past each capture.
    /// </summary>
    private float _delay_capture_image;

    [Header("View")]
    public bool DrawLogOnScreen = true;
    /// <summary>
    /// How many of the newest entries OnGUI lists; older ones are not drawn.
    /// </summary>
    public int ShowLimit = 15;
    /// <summary>
    /// Seconds an entry stays visible in the on-screen list after it is created.
    /// </summary>
    public float ViewTime = 5f;
    public DebugUI ui;
    public MyGUIStyle skin;

    //--------------------------
    // Property
    //--------------------------

    public static MyDebug singleton
    {
        get
        {
            // With no instance yet, the asset loaded from Resources under "Debugger" is
            // instantiated and stored. Entry's constructor reads this property, so creating an
            // Entry can create the debugger.
            if (_singleton == null)
            {
                _singleton = Instantiate(Resources.Load<MyDebug>("Debugger"));
            }
            return _singleton;
        }
    }
    /// <summary>
    /// Alias for json.logs, the list the log callback fills and WriteFile empties.
    /// </summary>
    public List<Entry> list
    {
        get { return json.logs; }
        set { json.logs = value; }
    }

    private FireBaseErrorDebug _firebase;
    public FireBaseErrorDebug firebase
    {
        get
        {
            if (_firebase == null)
            {
                // Looked up lazily on the same GameObject and cached after the first successful
                // lookup.
                _firebase = GetComponent<FireBaseErrorDebug>();
            }
            return _firebase;
        }
    }

    //--------------------------
    // Method
    //--------------------------
    void Start()
    {
        // Any instance that starts while another one is the singleton destroys its own
        // GameObject, so one debugger survives scene loads.
        if (_singleton != null && _singleton != this)
        {
            Destroy(gameObject);
            return;
        }
        _singleton = this;
        DontDestroyOnLoad(gameObject);
        // Fresh lists for the session; the log callback, WriteFile and the panel all read these.
        json.logs = new List<Entry>();
        json.reports = new List<Entry>();
    }

    void OnEnable()
    {
        // The subscription lives only while enabled, so a disabled instance collects nothing.
        Application.logMessageReceived += Application_logMessageReceived;
    }
    void OnDisable()
    {
        Application.logMessageReceived -= Application_logMessageReceived;
        // OnDisable also runs when the object is destroyed, including on quit, so the log is
        // dumped then.
        if (AutoDumpLogOnCloseApp)
        {
            WriteFile();
        }
    }

    /// <summary>
    /// Called by Unity for each log message; the Entry constructor stamps the time and the
    /// on-screen end time.
    /// </summary>
    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        Entry new_entry = new Entry
        {
            log = type,
            message = condition,
            stackTrace = stackTrace
        };
        // Linear scan: an entry with the same message and stack trace as any stored one is
        // dropped, so a repeating error is kept once until WriteFile clears the list.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].message == new_entry.message && list[i].stackTrace == new_entry.stackTrace)
            {
                return;
            }
        }
        list.Add(new_entry);
        // Assert, Error and Exception entries get a screenshot at the next end of frame, subject
        // to the limits in CaptureImage.
        if (IsErrorLog(new_entry))
        {
            StartCoroutine(CaptureImage(new_entry, CompressErrorImage));
            if (UploadErrorToFirebase)
            {
                firebase.OnGetNewError(new_entry);
            }
        }
    }

    void Update()
    {
        ui.Update();
    }

    void OnGUI()
    {
        ui.DrawEasyMenu();
        if (ui.IsShow)
        {
            ui.DrawGUI();
            return;
        }
        if (DrawLogOnScreen == false)
        {
            return;
        }
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        // Walks back from the newest entry; with 4 entries and ShowLimit 15, i from 0 to 3 gives
        // indexes 3 to 0 and the remaining steps go negative and are skipped.
        for (int i = 0; i < ShowLimit; i++)
        {
            int index = list.Count - 1 - i;
            if (index > -1)
            {
                list[index].DrawGUI();
            }
        }
        GUILayout.EndArea();
    }

    public void CreateNewReport()
    {
        // Reports go to json.reports, not the log list, so text dumps and the on-screen list never
        // show them; they reach a file only in JSON mode or through an upload of json.
        Entry new_entry = new Entry
        {
            message = "report",
            stackTrace = "",
            log = LogType.Assert
        };
        json.reports.Add(new_entry);
        // Uncompressed, and the Firebase helper is notified whatever UploadErrorToFirebase says.
        StartCoroutine(CaptureImage(new_entry, false));
        firebase.OnGetNewReport(new_entry);
    }

    bool IsErrorLog(Entry entry)
    {
        return entry.log == LogType.Assert || entry.log == LogType.Error || entry.log == LogType.Exception;
    }

    public IEnumerator CaptureImage(Entry entry, bool compress_image)
    {
        // The screen is read once the frame is drawn.
        yield return new WaitForEndOfFrame();
        // Checked after the wait; the cooldown also applies to reports, so a report right after an
        // error capture gets no image.
        if (PreventCaptureSpamError && Time.time < _delay_capture_image)
        {
            yield break;
        }
        if (CaptureErrorScreenShot)
        {
            // -1 means no limit; otherwise, with MaxImageCount 20, the 21st capture since the last
            // WriteFile is skipped.
            if (_cur_image_count < MaxImageCount || MaxImageCount == -1)
            {
                entry.image = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false, false);
                entry.image.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
                entry.image.Apply();
                if (compress_image)
                {
                    // Passes half the screen size, for example 960 by 540 on a 1920 by 1080
                    // screen.
                    TextureScale.Bilinear(entry.image, Screen.width / 2, Screen.height / 2);
                }
                _cur_image_count++;
                _delay_capture_image = Time.time + 1f;
            }
        }
    }

    public void WriteFile()
    {
        // Nothing is written for an empty log list, even if reports exist.
        if (list.Count <= 0)
        {
            return;
        }
        List<string> lines = new List<string>();
        // JSON mode only fills each entry's base64 field and then serializes the whole json
        // object, reports included; text mode writes five lines per entry: type, message, stack
        // trace, base64 image and a blank separator.
        if (WriteJsonFormat)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i].TryToGetBase64String();
            }
        }
        else
        {
            for (int i = 0; i < list.Count; i++)
            {
                lines.Add(list[i].log.ToString());
                lines.Add(list[i].message);
                lines.Add(list[i].stackTrace);
                list[i].TryToGetBase64String();
                lines.Add(list[i].base64);
                lines.Add(string.Empty);
            }
        }
        string directoryName = Application.persistentDataPath;
        // The stamp has one-second resolution, so a second dump within the same second writes to
        // the same path and replaces the first.
        string fileName = "/" + FileName + "_" + GetTime(System.DateTime.Now) + ExtensionName;
        if (!Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }
        if (WriteJsonFormat)
        {
            File.WriteAllText(directoryName + fileName, JsonUtility.ToJson(json));
        }
        else
        {
            File.WriteAllLines(directoryName + fileName, lines.ToArray());
        }
        // Clearing also resets the duplicate filter, so a repeated error is logged again after a
        // dump.
        list.Clear();
        _cur_image_count = 0;
        Debug.Log("wrote file: " + (directoryName + fileName));
    }

    public void DeleteAllLogs()
    {
        int delete_count = 0;
        // Deletes every file in persistentDataPath whose full path contains FileName, which can
        // include files WriteFile did not create.
        var files = Directory.GetFiles(Application.persistentDataPath);
        foreach (var file in files)
        {
            if (file.Contains(FileName))
            {
                File.Delete(file);
                delete_count++;
            }
        }
        Debug.Log("Delete Files: " + delete_count);
    }

    [ContextMenu("Open Folder")]
    public void OpenFolder()
    {
        Application.OpenURL(Application.persistentDataPath);
    }

    public static string GetTime(System.DateTime time)
    {
        // Fields are not zero-padded: hour 14, minute 7, second 9 give "14h7m9s".
        return "" + time.Day + "d" + time.Month + "m" + time.Year + "y_" + time.Hour + "h" + time.Minute + "m" + time.Second + "s";
    }


    /// <summary>
    /// One log or report record; JsonUtility serializes only the public fields, which is why the
    /// log setter mirrors the LogType into type, while the image, display timer and expand flag
    /// stay runtime-only.
    /// </summary>
    [System.Serializable]
    public class Entry
    {
        /// <summary>
        /// Server-side id; only entries that have one can be deleted through DeleteThis.
        /// </summary>
        public string key;
        public string type;
        public string message;
        public string stackTrace;
        [HideInInspector] public string base64;
        public string timeStamp;
        bool _deleting;

        float endTime;
        LogType _log;
        Texture2D _image;
        bool _extend;

        public Entry()
        {
            // Reads the singleton, so building an Entry instantiates the debugger if none exists.
            endTime = Time.time + MyDebug.singleton.ViewTime;
            timeStamp = MyDebug.GetTime(System.DateTime.Now);
        }

        public LogType log
        {
            get { return _log; }
            set
            {
                _log = value;
                type = _log.ToString();
            }
        }
        public Texture2D image
        {
            get { return _image; }
            set
            {
                _image = value;
            }
        }
        public bool IsDeleting
        {
            get { return _deleting; }
        }

        /// <summary>
        /// Caches the JPG-encoded image as base64 for the file dump; without an image, base64 keeps
        /// its previous value.
        /// </summary>
        public void TryToGetBase64String()
        {
            if (image != null)
            {
                base64 = getImageBase64;
            }
        }
        public string getImageBase64
        {
            get
            {
                if (image != null)
                {
                    return System.Convert.ToBase64String(image.EncodeToJPG());
                }
                return string.Empty;
            }
        }

        public void DrawGUI()
        {
            // Draws nothing once ViewTime seconds have passed since creation, so boxes vanish from
            // the screen while the entry stays in the list.
            if (Time.time < endTime)
            {
                Color old_color = GUI.color;
                if (log == LogType.Assert || log == LogType.Error || log == LogType.Exception)
                {
                    GUI.color = Color.red;
                }
                else if (log == LogType.Warning)
                {
                    GUI.color = Color.yellow;
                }
                GUILayout.Box(message);
                GUI.color = old_color;
            }
        }
        public void DrawGUI2()
        {
            Color old_color = GUI.color;
            // Compares the type string rather than log, matching the names LogType.ToString
            // produces.
            if (type == "Error" || type == "Exception" || type == "Assert")
            {
                GUI.color = Color.red;
            }
            else if (type == "Warning")
            {
                GUI.color = Color.yellow;
            }
            if (GUILayout.Button(message, MyDebug.singleton.skin.button))
            {
                _extend = !_extend;
            }
            GUI.color = old_color;
        }
        public void DrawDetail()
        {
            if (_extend)
            {
                GUILayout.Box(stackTrace, MyDebug.singleton.skin.box);
                if (image != null)
                {
                    GUILayout.Box(image, MyDebug.singleton.skin.box);
                }
            }
        }
        public void DrawTool()
        {
            // The delete button shows only while the entry is expanded, which DrawGUI2 toggles.
            if (_extend && GUILayout.Button("Delete From Server", MyDebug.singleton.skin.button))
            {
                DeleteThis();
            }
        }

        public void DeleteThis()
        {
            if(string.IsNullOrEmpty(key) == false)
            {
                // _deleting is set right after the request call, whatever its outcome; IsDeleting
                // exposes it.
                FireBaseReportViewer.DeleteEntryFromServer("error logs", key);

                _deleting = true;
            }
        }
    }

    [System.Serializable]
    public class MyJson
    {
        public List<Entry> logs;
        public List<Entry> reports;
    }

    [System.Serializable]
    public class DebugUI
    {
        [Tooltip("[Click Down] on left-bottom screen\nthen [Release Click] on right-bottom screen\nafter 5 sec of holding")]
        public bool UsingHiddenGesture;
        public bool IsShow;
        public bool EasyMenu;

        /// <summary>
        /// MaxValue means no valid press, so a release without a corner press gives a negative
        /// hold.
        /// </summary>
        float _start_time = float.MaxValue;
        Vector2 _scroll_view;

        public void Update()
        {
            if (!UsingHiddenGesture)
            {
                return;
            }
            if (Input.GetMouseButtonDown(0))
            {
                _start_time = float.MaxValue;
                // 5% of screen width is used for both axes; on a 1000-pixel-wide screen both
                // corners are 50 by 50 pixel zones at the bottom, since mouse y counts from the
                // bottom.
                float reach = Screen.width * 0.05f;
                if (Input.mousePosition.x < reach)
                {
                    if (Input.mousePosition.y < reach)
                    {
                        _start_time = Time.time;
                    }
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                float reach = Screen.width * 0.05f;
                if (Input.mousePosition.x > Screen.width - reach)
                {
                    if (Input.mousePosition.y < reach)
                    {
                        float hold = Time.time - _start_time;
                        // Only opens the panel; closing it is left to the X button in DrawGUI.
                        if (hold > 5f)
                        {
                            IsShow = true;
                        }
                    }
                }
            }
        }

        public void DrawGUI()
        {
            if (GUI.Button(new Rect(Screen.width - 50, 0, 50, 50), "X"))
            {
                IsShow = false;
            }
            if (GUI.Button(new Rect(Screen.width - 100, 50, 100, 50), "Dump Log"))
            {
                MyDebug.singleton.WriteFile();
            }
            if (GUI.Button(new Rect(Screen.width - 150, 100, 150, 50), "Delete All Logs History"))
            {
                MyDebug.singleton.DeleteAllLogs();
            }
            if (GUI.Button(new Rect(Screen.width - 100, 150, 100, 50), "Open Folder"))
            {
                MyDebug.singleton.OpenFolder();
            }
            if (GUI.Button(new Rect(Screen.width - 120, 200, 120, 50), "Take ScreenShot"))
            {
                IsShow = false;
                MyDebug.singleton.CreateNewReport();
            }
            if (GUI.Button(new Rect(Screen.width - 150, 250, 150, 50), "Upload Dump Log"))
            {
                MyDebug.singleton.firebase.UploadDumpLog(MyDebug.singleton.json);
            }

            // Leaves the right 200 pixels to the buttons; each entry draws as a toggle button
            // followed by its details when expanded.
            GUILayout.BeginArea(new Rect(0, 0, Screen.width - 200, Screen.height));
            _scroll_view = GUILayout.BeginScrollView(_scroll_view, GUI.skin.box);
            for (int i = 0; i < MyDebug.singleton.list.Count; i++)
            {
                MyDebug.singleton.list[i].DrawGUI2();
                MyDebug.singleton.list[i].DrawDetail();
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        public void DrawEasyMenu()
        {
            if(EasyMenu)
            {
                // The debug button occupies the same rectangle as DrawGUI's X button and shows
                // only while the panel is closed.
                if(IsShow == false && GUI.Button(new Rect(Screen.width - 50, 0, 50, 50), "debug"))
                {
                    IsShow = true;
                }
            }
        }
    }

    [System.Serializable]
    public class MyGUIStyle
    {
        public GUIStyle box;
        public GUIStyle button;
    }
}
