/*
 * Photon room chat. Send serializes the local MessageStruct to JSON and RPCs it to every client,
 * sender included. Each client's RpcAddText builds a coloured line from the pool, caps the history
 * at messageLimit, scrolls to the newest line, and briefly shows the chat when the parent panel is
 * hidden. Start waits for the account data before filling in the sender fields.
 */
using ExitGames.Client.Photon;
using Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoomChat : PunBehaviour
{
    public List<GameObject> list;
    public ScrollRect scrollView;
    public Transform root;
    public GameObject prefab;
    public Color senderColor;
    public Color textColor;

    [System.Serializable]
    public class MessageStruct
    {
        public string s;
        public string id;
        public string m;

        static string closeTag = "</color>";
        /// <summary>
        /// Produces sender colour tag, escaped sender name, ": ", closing tag, then text colour
        /// tag, escaped message and closing tag.
        /// </summary>
        public override string ToString() { return tempSenderHex + EscapeRichText(s) + ": " + closeTag + tempTextHex + EscapeRichText(m) + closeTag; }

        // Keeps chat text literal inside the colour tags by breaking up any tag opener.
        private static string EscapeRichText(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace("<", "<\u200B");
        }
    }

    public MessageStruct temp;

    public int messageLimit = 100;

    /// <summary>
    /// Static and set in each instance's Start, so every instance uses the colours of the last one
    /// started.
    /// </summary>
    static string tempSenderHex;
    static string tempTextHex;

    public CanvasGroupFunction canvas;
    public CanvasGroupFunction parentCanvas;

    public float dim = 0.9f;
    public float dimTime = 2f;

    private Coroutine _coroutine;

    IEnumerator Start()
    {
        tempSenderHex = ColorHelper.ToHexTag(this.senderColor);
        tempTextHex = ColorHelper.ToHexTag(this.textColor);

        // Polls once per frame until account data exists; before then temp has no sender id or
        // name.
        while (PF_User.info == null)
        {
            yield return null;
        }

        OnLoginEvent();
    }

    void OnLoginEvent()
    {
        temp.id = PF_User.info.AccountInfo.Username;
        temp.s = PF_User.info.AccountInfo.TitleInfo.DisplayName;
    }

    public void Send(InputField input)
    {
        if (string.IsNullOrEmpty(input.text))
            return;

        temp.m = input.text;
        input.text = string.Empty;

        // PhotonTargets.All includes the sender, so its own line is added through the same RPC
        // path.
        photonView.RPC("RpcAddText", PhotonTargets.All, JsonUtility.ToJson(temp));
    }

    [PunRPC]
    void RpcAddText(string message_json)
    {
        MessageStruct message_obj = JsonUtility.FromJson<MessageStruct>(message_json);

        GameObject clone = PoolObject.GetPoolItem(prefab);
        clone.transform.SetParent(root, false);

        Text text = clone.GetComponent<Text>();
        text.text = message_obj.ToString();

        clone.name = message_obj.s;

        Button button = clone.GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
         {
             UserViewWindow.Open(message_obj.id, () => { });
         });

        // The local player's own lines (matched on the unique id) are right-aligned.
        text.alignment = message_obj.id == temp.id ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;

        clone.transform.SetAsLastSibling();
        clone.SetActive(true);

        list.Add(clone);

        // With the default limit of 100, the 101st line deactivates the oldest and drops it from
        // the list.
        while (list.Count > messageLimit)
        {
            list[0].SetActive(false);
            list.RemoveAt(0);
        }

        // 0 is the bottom of a vertical ScrollRect, where the newest line sits.
        scrollView.verticalNormalizedPosition = 0;

        // Each new message restarts the dim timer, so the chat stays visible while messages keep
        // coming.
        if (_coroutine != null)
            StopCoroutine(_coroutine);

        // A parent alpha of 0.5 or lower counts as hidden: the chat is shown at dim alpha and
        // cleared after dimTime; otherwise it is made fully opaque.
        if (parentCanvas.Alpha <= 0.5f)
            _coroutine = StartCoroutine(dim_canvas_fx());
        else
            canvas.Alpha = 1f;
    }

    IEnumerator dim_canvas_fx()
    {
        canvas.Alpha = dim;
        yield return new WaitForSeconds(dimTime);

        // Rechecked because the parent may have been shown during the wait.
        if (parentCanvas.Alpha <= 0.5f)
            canvas.Alpha = 0f;
    }
}
