/*
 * Queues log entries passed in from outside and uploads them one at a time to a Firebase database
 * under "error logs" and "report logs", and can also push a whole dump under "dump logs". Start
 * must run first, because it creates the Firebase client and both queues. Each new entry restarts
 * one shared coroutine, which empties the error queue before it starts on the report queue.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleFirebaseUnity;
using UnityEngine.CrashReportHandler;

public class FireBaseErrorDebug : MonoBehaviour
{
    [Tooltip("example: hostname.firebaseio.com\n with no https://")]
    public string url = "hostname.firebaseio.com";    
    public string credential;
    SimpleFirebaseUnity.Firebase firebase;

    List<MyDebug.Entry> list;
    List<MyDebug.Entry> reports;

    Coroutine _coroutine;
    void Start()
    {
        firebase = Firebase.CreateNew(url, credential);
        firebase.OnPushSuccess += delegate (Firebase _sender, DataSnapshot _snapshot) {
        };
        firebase.OnPushFailed += delegate (Firebase _sender, FirebaseError _err) {
            Debug.Log("failed to push: " + _err);
        };

        list = new List<MyDebug.Entry>();
        reports = new List<MyDebug.Entry>();
    }

    /// <summary>
    /// Stopping the running coroutine before starting a new one keeps a single upload loop at work,
    /// and the new loop starts again from the head of both queues.
    /// </summary>
    public void OnGetNewError(MyDebug.Entry entry)
    {
        this.list.Add(entry);
        if(this._coroutine != null) this.StopCoroutine(this._coroutine);
        this._coroutine = StartCoroutine(UploadList());
    }

    public void OnGetNewReport(MyDebug.Entry entry)
    {
        this.reports.Add(entry);
        if(this._coroutine != null) this.StopCoroutine(this._coroutine);
        this._coroutine = StartCoroutine(UploadList());
    }

    /// <summary>
    /// The dump is JSON, turned into UTF-16 bytes with Encoding.Unicode and then into Base64.
    /// FireBaseReportViewer.MyDumpLog.obj reverses this with the same encoding, so the two must
    /// stay in step.
    /// </summary>
    public void UploadDumpLog(MyDebug.MyJson obj)
    {
        for(int i = 0; i < obj.logs.Count; i ++) obj.logs[i].TryToGetBase64String();
        for(int i = 0; i < obj.reports.Count; i ++) obj.reports[i].TryToGetBase64String();
        FireBaseReportViewer.MyDumpLog dumpLog = new FireBaseReportViewer.MyDumpLog();
        dumpLog.timeStamp = System.DateTime.Now.GetTime();
        string json = JsonUtility.ToJson(obj);
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes(json);
        string base64_dump = System.Convert.ToBase64String(bytes);
        dumpLog.base64 = base64_dump;
        firebase.Child("dump logs").Push(JsonUtility.ToJson(dumpLog), true);
    }

    IEnumerator UploadList()
    {
        // An entry leaves the queue only once its image string is non-empty. An entry still empty
        // stays at the head and is tried again every 0.1 s, and every entry behind it waits.
        while(list.Count > 0)
        {
            yield return new WaitForSeconds(0.1f);
            list[0].base64 = list[0].getImageBase64;
            if(!string.IsNullOrEmpty(list[0].base64))
            {
                firebase.Child("error logs").Push(JsonUtility.ToJson(list[0]), true);
                list.RemoveAt(0);
            }
        }
        while(reports.Count > 0)
        {
            yield return new WaitForSeconds(0.1f);
            reports[0].base64 = reports[0].getImageBase64;
            if(!string.IsNullOrEmpty(reports[0].base64))
            {
                firebase.Child("report logs").Push(JsonUtility.ToJson(reports[0]), true);
                reports.RemoveAt(0);
            }
        }
    }
}
