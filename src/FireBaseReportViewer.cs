/*
 * Runs an on-screen IMGUI tool that connects to a Firebase database and downloads error, report
 * and dump logs, then lets the user browse, filter and delete them. OnGUI picks one of three
 * screens: the connect form while no client exists, the report list while ViewList has entries,
 * and the landing screen otherwise. Downloads arrive through OnGet, which fills temps or dumpLogs.
 * Error and report downloads are also saved to temp_logs.txt in persistentDataPath, which the
 * landing screen can load back later. Deletions go to the server through the static singleton set
 * in Start.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using SimpleFirebaseUnity;
using UnityEngine.CrashReportHandler;
using System.IO;

public class FireBaseReportViewer : MonoBehaviour
{
    [Serializable]
    public class MyDumpLog
    {
        public bool confirmDelete;
        public string key;
        public string timeStamp;
        public string base64;

        MyDebug.MyJson _obj;
        /// <summary>
        /// Decodes on first read and caches the result: Base64 to bytes, bytes to a UTF-16 string,
        /// then JSON to MyJson. This reverses FireBaseErrorDebug.UploadDumpLog.
        /// </summary>
        public MyDebug.MyJson obj
        {
            get
            {
                if(this._obj == null)
                {
                    byte[] bytes = System.Convert.FromBase64String(this.base64);
                    string json = System.Text.Encoding.Unicode.GetString(bytes);
                    this._obj = JsonUtility.FromJson<MyDebug.MyJson>(json);
                }
                return this._obj;
            }
        }

        /// <summary>
        /// The key is the Firebase child key, which is later needed to delete the entry. Fields
        /// missing from the dictionary keep their default values.
        /// </summary>
        public static MyDumpLog ToDumpLog(Dictionary<string, object> obj, string key)
        {
            MyDumpLog entry = new MyDumpLog();
            entry.key = key;
            if(obj.ContainsKey("timeStamp")) { entry.timeStamp = obj["timeStamp"].ToString(); }
            if(obj.ContainsKey("base64")) { entry.base64 = obj["base64"].ToString(); }
            return entry;
        }
    }
    private static FireBaseReportViewer singleton;
    void Start()
    {
        // DeleteEntryFromServer reads the client through this static, so deletions work only after
        // Start has run on an instance.
        singleton = this;
    }
    [Tooltip("example: hostname.firebaseio.com\n with no https://")]
    public string url = "hostname.firebaseio.com";    
    public string credential;
    public List<MyDebug.Entry> ViewList;
    public List<MyDebug.Entry> temps;
    public List<MyDumpLog> dumpLogs;
    public string filter;
    string _prev_filter;
    List<MyDebug.Entry> filtered_list;
    SimpleFirebaseUnity.Firebase _firebase;
    Vector2 _scrollview;
     bool _tool, _sure;
    void OnGUI()
    {
        if(this._firebase == null)
        {
            DrawConnectFirebase();
            return;
        }
        if (ViewList.Count > 0)
        {
            DrawGUIReport();
            return;
        }

        DrawLandingScreen();
    }

    void OnGet(SimpleFirebaseUnity.Firebase sender, DataSnapshot snapshot)
    {
        // Error and report logs are both appended to temps, so the two downloads end up in one
        // list. The whole list is then written to the local file after each response.
        if(sender.Key == "error logs" || sender.Key == "report logs")
        {
             var dict = SimpleFirebaseUnity.MiniJSON.Json.Deserialize(snapshot.RawJson) as Dictionary<string, object>;
            if (dict != null)
            {
                foreach (KeyValuePair<string, object> pair in dict)
                {
                    temps.Add(ToEntry(pair.Value as Dictionary<string, object>, pair.Key));
                }
            }
            WriteFile(temps);
            return;
        }
        if(sender.Key == "dump logs")
        {
            // A new dump list replaces the old one on each download instead of being added to it.
            dumpLogs = new List<MyDumpLog>();
            var dict = SimpleFirebaseUnity.MiniJSON.Json.Deserialize(snapshot.RawJson) as Dictionary<string, object>;
            if (dict != null)
            {
                foreach (KeyValuePair<string, object> pair in dict)
                {
                    dumpLogs.Add(MyDumpLog.ToDumpLog(pair.Value as Dictionary<string, object>, pair.Key));
                }
            }
            return;
        }
    }

    void DrawConnectFirebase()
    {
        GUILayout.BeginHorizontal();
        url = GUILayout.TextField(url);
        if(GUILayout.Button("Connect"))
        {
            // The click only creates the client and hooks up OnGet. Nothing is fetched until a
            // download button is pressed.
            this._firebase = Firebase.CreateNew(url, credential);
            this._firebase.OnGetSuccess += OnGet;
        }
        GUILayout.EndHorizontal();

        if(GUILayout.Button("Website"))
        {
            Application.OpenURL("https://" + url);
        }
    }

    void DrawLandingScreen()
    { 
        if (GUILayout.Button("Load Local File"))
        {
            string path = Application.persistentDataPath + "/temp_logs.txt";
            if(File.Exists(path))
            {
                // Only the logs field is read, which matches WriteFile, since WriteFile stores
                // entries only there.
                string json = System.IO.File.ReadAllText(Application.persistentDataPath + "/temp_logs.txt");
                MyDebug.MyJson obj = JsonUtility.FromJson<MyDebug.MyJson>(json);
                ViewList = new List<MyDebug.Entry>();
                ViewList.AddRange(obj.logs);
            }
            else
            {
                Debug.Log("no local file");
            }
        }
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Download Error/Report"))
        {
            this._firebase.Child("error logs", true).GetValue();
            this._firebase.Child("report logs", true).GetValue();
            // OnGet adds the results of both requests to temps.
            temps.Clear();
        }
        // Because of the && short-circuit, the View button is drawn only after temps has entries.
        if(temps.Count > 0 && GUILayout.Button("View"))
        {
            this.ViewList.AddRange(temps);
        }
        GUILayout.EndHorizontal();
        DrawDownloadDumpLog();
            
    }

    void DrawGUIReport()
    {
        // The filtered list is built once from ViewList. After that it is rebuilt only by the
        // filter check below or after a dump is opened, which sets it back to null.
        if(filtered_list == null)
        {
            filtered_list = new List<MyDebug.Entry>();
            filtered_list.AddRange(ViewList);
        }

        // Top bar====
        filter = GUI.TextField(new Rect(0, 0, Screen.width - 100, 20), filter);
        // Recomputes only when the text changes or after Back, not every frame.
        if(filter != _prev_filter)
        {
            filtered_list = new List<MyDebug.Entry>();
            filtered_list.AddRange(ViewList);
            if(!string.IsNullOrEmpty(filter))
            {
                // Matching is a plain substring test on the message, time stamp or stack trace.
                // For example, a filter of "Null" keeps any entry whose message contains "Null".
                filtered_list = ViewList.FindAll(v =>
                { 
                    return v.message.Contains(filter)
                    || v.timeStamp.Contains(filter)
                    || v.stackTrace.Contains(filter); 
                });
            }
            _prev_filter = filter; 
        }
        if(GUI.Button(new Rect(Screen.width - 100, 0, 100, 20), "Back"))
        {
            ViewList.Clear();
            // Clearing ViewList makes OnGUI show the landing screen from the next frame. Setting
            // _prev_filter to null makes the filter check run again the next time a report opens.
            _prev_filter = null;
        }

        //=====Tool
        if(_tool)
        {
            if(_sure)
            {
                // Deleting takes two clicks: the first only sets _sure, and this second one calls
                // DeleteThis on every entry that passes the current filter.
                if(GUI.Button(new Rect(Screen.width - 200, 20, 200, 20), "Are you sure to Delete: " + filtered_list.Count))
                {
                    for(int i = 0; i < filtered_list.Count; i ++)
                    {
                       filtered_list[i].DeleteThis();
                    }
                    _sure = false;
                }
            }
            else if(GUI.Button(new Rect(Screen.width - 200, 20, 200, 20), "Delete: " + filtered_list.Count))
            {
                _sure = true;
            }
            if(GUI.Button(new Rect(0, 20, 20, 20), "X"))
            {
                _tool = false;
            }
        }
        else
        {
            if(GUI.Button(new Rect(0, 20, Screen.width, 20), "MENU BAR"))
            {
                _tool = true;
                // Opening the menu resets _sure, so a confirmation left pending from before is not
                // shown again.
                _sure = false;
            }
        }

        // List
        GUILayout.BeginArea(new Rect(0, 40, Screen.width, Screen.height - 40));
        _scrollview = GUILayout.BeginScrollView(_scrollview);
        for (int i = 0; i < filtered_list.Count; i ++ )
        {
            GUILayout.BeginHorizontal();
            GUILayout.Box(filtered_list[i].timeStamp, GUILayout.Width(155));
            filtered_list[i].DrawGUI2();
            GUILayout.EndHorizontal();
            filtered_list[i].DrawDetail();
            filtered_list[i].DrawTool();

            // Flagged entries are removed while the list is drawn. The i-- keeps the next entry
            // from being skipped after RemoveAt shifts the list down.
            if(filtered_list[i].IsDeleting)
            {
                filtered_list[i] = null;
                filtered_list.RemoveAt(i--);
            }
        }

        // Delete
        for(int i = 0; i < ViewList.Count; i ++)
        {
            // The same sweep runs over the unfiltered ViewList, and the local file is rewritten
            // after each removal so that it matches what is left.
            if(ViewList[i].IsDeleting)
            {
                ViewList[i] = null;
                ViewList.RemoveAt(i--);
                WriteFile(ViewList);
            }
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    void DrawDownloadDumpLog()
    {
        if (GUILayout.Button("Download Dump Log"))
        {
            this._firebase.Child("dump logs", true).GetValue();
        }
        if(dumpLogs.Count > 0)
        {
            for(int i = 0; i < dumpLogs.Count; i ++)
            {
                GUILayout.BeginHorizontal();
                if(GUILayout.Button((i + 1) + ": " + dumpLogs[i].timeStamp))
                {
                    // Opening a dump replaces the view with its logs followed by its reports.
                    // Clearing filter and filtered_list makes DrawGUIReport rebuild its filtered
                    // list from the new entries.
                    this.ViewList.Clear();
                    this.ViewList.AddRange(dumpLogs[i].obj.logs);
                    this.ViewList.AddRange(dumpLogs[i].obj.reports);
                    this.filter = string.Empty;
                    this.filtered_list = null;
                }
                if(dumpLogs[i].confirmDelete)
                {
                    if(GUILayout.Button("Confirm"))
                    {
                        // This removes the dump from the server and from the local list. The i--
                        // keeps the loop index lined up with the shortened list.
                        DeleteEntryFromServer("dump logs", dumpLogs[i].key);
                        dumpLogs[i].confirmDelete = false;
                        dumpLogs.RemoveAt(i--);
                    }
                    if(GUILayout.Button("Cancel"))
                    {
                        dumpLogs[i].confirmDelete = false;
                    }
                }
                else
                {
                    if(GUILayout.Button("Delete"))
                    {
                        // A Delete click only arms the row. The server call waits for Confirm.
                        dumpLogs[i].confirmDelete = true;
                    }
                }
                GUILayout.EndHorizontal();
            }
        }
    }

    public void WriteFile(List<MyDebug.Entry> logs)
    {
        MyDebug.MyJson obj = new MyDebug.MyJson();
        obj.logs = new List<MyDebug.Entry>();
        obj.logs.AddRange(logs);
        // The file is overwritten each time, and only the logs field of MyJson is filled.
        System.IO.File.WriteAllText(Application.persistentDataPath + "/temp_logs.txt", JsonUtility.ToJson(obj));
    }

    MyDebug.Entry ToEntry(Dictionary<string, object> obj, string key = "")
    {
        MyDebug.Entry entry = new MyDebug.Entry();
        entry.key = key;
        if(obj.ContainsKey("message")) { entry.message = obj["message"].ToString(); }
        if(obj.ContainsKey("stackTrace")) { entry.stackTrace = obj["stackTrace"].ToString(); }
        if(obj.ContainsKey("type")) { entry.type = obj["type"].ToString(); }
        if(obj.ContainsKey("timeStamp")) { entry.timeStamp = obj["timeStamp"].ToString(); }
        // Keys missing from the dictionary leave fields at their defaults. An image texture is
        // built only when the base64 value is non-empty.
        if(obj.ContainsKey("base64"))
        { 
            entry.base64 = obj["base64"].ToString(); 
            if(!string.IsNullOrEmpty(entry.base64)) { entry.image = Base64ToImage(entry.base64); }
        }
        return entry;
    }

    Texture2D Base64ToImage(string base64)
    {
        byte[] bytes = System.Convert.FromBase64String(base64);
        // The 2x2 size is only a starting size, since LoadImage resizes the texture to the decoded
        // image.
        Texture2D tex = new Texture2D(2,2);
        tex.LoadImage(bytes);
        return tex;
    }

    public static void DeleteEntryFromServer(string child1, string childkey)
    {
        singleton._firebase.Child(child1).Child(childkey).Delete();
    }
}
