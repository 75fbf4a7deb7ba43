/*
 * Builds a one-button notice from a Resources prefab, by default the one named "notification
 * window". It fills in the message and button label, and the button runs the caller's action and
 * then destroys the notice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NoticScript : MonoBehaviour
{
    public Text tMessage, tButton;
    public Button button;

    public static NoticScript Show(string message, string button, UnityAction onClick, string custom_prefab = "notification window")
    {
        NoticScript prefab = Resources.Load<NoticScript>(custom_prefab);
        NoticScript notice = Instantiate(prefab);
        notice.tMessage.text = message;
        notice.tButton.text = button;
        notice.button.onClick.AddListener(() => {
            // onClick is invoked without a null check, so callers must pass an action.
            onClick();
            Destroy(notice.gameObject);
        });
        Debug.Log("show noti: " + message + "_" + button);
        return notice;
    }
}
