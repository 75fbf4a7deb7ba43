/*
 * Renders one PrivateChatUI.ChatLine into the Text on the same object as "name: message", with
 * middle-left alignment by default, then activates the object so pooled or hidden lines appear.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatLineItem : MonoBehaviour
{
    private Text _text;
    public Text text
    {
        get
        {
            if (_text == null)
                _text = GetComponent<Text>();
            return _text;
        }
    }

    public void SetText (PrivateChatUI.ChatLine line, TextAnchor alignment = TextAnchor.MiddleLeft)
    {
        text.alignment = alignment;
        text.text = line.name + ": " + line.message;
        gameObject.SetActive(true);
    }
}
