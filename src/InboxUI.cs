/*
 * Polls the server for up to max mail keys named "mail0", "mail1" and so on, and rebuilds a list
 * of inbox rows when the number of non-empty mails changes. Refresh waits for a player id, then
 * repeatedly fetches the keys into temp, which the rows and the delete paths also edit.
 * UpdateGraphics waits for any fetch in flight before replacing rows. DeleteAll removes keys in
 * batches of limit, waits for every batch result, and only on full success clears temp and the
 * rows. The badge objects number and rootNumber show the count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using PlayFab.ClientModels;
using PlayFab;
using System;

public class InboxUI : MonoBehaviour
{
    public InboxPrefabItem prefab;
    public Transform root;
    /// <summary>
    /// Number of keys removed per request in DeleteAll; it must be above zero, since it divides
    /// max.
    /// </summary>
    public int limit = 10;
    /// <summary>
    /// Number of mail keys polled, from mail0 to mail(max-1).
    /// </summary>
    public int max = 20;
    public GetUserDataResult temp;
    List<GameObject> list;
    public int refreshRate = 60;
    List<string> keys;
    public Button deleteAllButton;
    public CanvasGroup canvas;
    public Text number;
    public GameObject rootNumber;
    /// <summary>
    /// Non-empty mail count from the last fetch; a change triggers a rebuild.
    /// </summary>
    public int count = 0;
    /// <summary>
    /// Forces UpdateGraphics past its 30-second throttle.
    /// </summary>
    public bool updateFlag;
    public bool isRefreshing = false;

    void Start()
    {
        StartCoroutine(Refresh());
        // Delete-all stays disabled until the first rebuild enables it.
        deleteAllButton.interactable = false;
    }
    [ContextMenu("open")]
    public void Open()
    {
    }

    public void UpdateTextCount()
    {
        int c = 0;
        for (int i = 0, iMax = root.childCount; i < iMax; i++)
        {
            var t = root.GetChild(i);
            var g = t.gameObject;
            var item = g.GetComponent<InboxPrefabItem>();
            // Rows whose delete is in flight have a disabled button and are not counted.
            if (g.activeSelf && item.deleteButton.interactable)
            {
                c++;
            }
        }
        if (c <= 0)
        {
            rootNumber.SetActive(false);
        }
        else
        {
            rootNumber.SetActive(true);
            number.text = c.ToString("N0");
        }

    }

    public void DeleteAll()
    {
        StartCoroutine(UpdateDeleteAll());
    }

    IEnumerator UpdateDeleteAll()
    {
        int succeeded = 0;
        bool failed = false;
        // Integer division: max 20 and limit 10 give 2 batches, while max 25 and limit 10 also
        // give 2, covering mail0 to mail19.
        int time = max / limit;
        canvas.interactable = false;
        deleteAllButton.interactable = false;
        Debug.Log("time:" + time);
        for (int i = 0; i < time; i++)
        {
            List<string> s_keys = new List<string>();
            // Batch i covers keys i*limit up to (i+1)*limit-1, e.g. batch 1 with limit 10 is
            // mail10 to mail19.
            int to = (i + 1) * limit;
            Debug.Log("to:" + to);
            for (int k = i * limit; k < to; k++)
            {
                s_keys.Add("mail" + k);
            }
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest() { KeysToRemove = s_keys },
                delegate (UpdateUserDataResult r)
                {
                    succeeded++;
                },
                delegate (PlayFabError e)
                {
                    failed = true;
                });

            // Requests are spaced a second apart without waiting for their answers; the loop below
            // collects the results.
            yield return new WaitForSeconds(1);
        }

        // Waits until every batch succeeds; after a failed batch the list stays as it is, usable
        // again, and the next refresh shows what the server still holds.
        while (succeeded != time && !failed)
        {
            yield return new WaitForSeconds(0.25f);
        }
        if (failed)
        {
            canvas.interactable = true;
            deleteAllButton.interactable = true;
            yield break;
        }
        temp.Data.Clear();
        canvas.interactable = true;
        // Rows are destroyed 0.1 seconds apart, and the badge is hidden after the last one.
        StartCoroutine(AnimCleanObjects());
        UpdateTextCount();
    }

    IEnumerator Refresh()
    {
        while (PF_User.info == null)
        {
            yield return new WaitForSeconds(1);
        }

        // Polling starts only once user info exists and holds a non-empty PlayFab id.
        while (String.IsNullOrEmpty(PF_User.info.AccountInfo.PlayFabId))
        {
            yield return new WaitForSeconds(1);
        }
        while (true)
        {
            if (PF_User.info == null)
            {
                yield return new WaitForSeconds(10);
            }
            else
            {
                // isRefreshing is cleared in both callbacks, so UpdateGraphics can wait for this
                // request to finish.
                isRefreshing = true;
                // Keys are rebuilt in order each pass, and UpdateGraphics walks them in the same
                // order.
                keys = new List<string>();
                for (int i = 0; i < max; i++)
                {
                    keys.Add("mail" + i);
                }
                int _count = 0;
                PlayFabClientAPI.GetUserData(new GetUserDataRequest() { PlayFabId = PF_User.info.AccountInfo.PlayFabId, Keys = keys },
                    delegate (GetUserDataResult mails)
                    {
                        temp = mails;
                        isRefreshing = false;

                        foreach (var kb in temp.Data)
                        {
                            if (!string.IsNullOrEmpty(kb.Value.Value))
                            {
                                _count++;
                            }
                        }

                        // Rebuilds only when the count changes; on the first pass an empty inbox
                        // gives 0 against 0, so no rows are built and delete-all stays disabled.
                        if (_count != count)
                        {
                            updateFlag = true;
                            StartCoroutine(UpdateGraphics());
                        }

                        count = _count;
                        number.text = count.ToString("N0");
                        if (rootNumber != null)
                        {
                            rootNumber.SetActive(count > 0);

                        }
                    },
                    delegate (PlayFabError error)
                    {
                        isRefreshing = false;
                    });
                // The next poll starts after refreshRate seconds whether or not this request has
                // answered.
                yield return new WaitForSeconds(refreshRate);
            }
        }
    }

    IEnumerator UpdateGraphics()
    {
        // The default of 2000-01-01 lets the first rebuild on a device pass the 30-second check.
        var last_time = TimeHelper.StringToTime(PlayerPrefs.GetString("inbox_update", TimeHelper.TimeToString(new DateTime(2000, 1, 1))));
        var now = DateTime.UtcNow;
        // Refresh always sets updateFlag before starting this coroutine, so calls from there
        // always rebuild.
        if (now < last_time.AddSeconds(30) && updateFlag == false)
        {
            // do nothing
        }
        else
        {
            updateFlag = false;
            PlayerPrefs.SetString("inbox_update", TimeHelper.TimeToString(DateTime.UtcNow));
            while (isRefreshing)
            {
                yield return null;
            }
            CleanObjects();
            // index advances for every key, present or not, so each row's index equals its key
            // number: with only mail0 and mail3 present, the rows get 0 and 3.
            int index = 0;
            foreach (var k in keys)
            {
                if (temp.Data.ContainsKey(k))
                {
                    var go = Instantiate<InboxPrefabItem>(prefab);
                    go.transform.SetParent(root, false);
                    go.gameObject.SetActive(true);
                    go.Set(temp.Data[k], index, this);
                    list.Add(go.gameObject);
                    // Rows are added one per frame.
                    yield return null;
                }
                index++;
            }
            deleteAllButton.interactable = true;
        }
    }

    void CleanObjects()
    {
        if (list == null)
        {
            list = new List<GameObject>();
        }
        for (int i = 0; i < list.Count; i++)
        {
            Destroy(list[i]);
        }
        list.Clear();
    }
    IEnumerator AnimCleanObjects()
    {
        if (list == null)
        {
            list = new List<GameObject>();
        }
        for (int i = 0; i < list.Count; i++)
        {
            Destroy(list[i]);
            yield return new WaitForSeconds(0.1f);
        }
        list.Clear();
        number.text = string.Empty;
        rootNumber.SetActive(false);
    }


}
