/*
 * Shows one modal popup at a time, loaded from the Resources prefab "error", with a message and
 * one button whose action runs on click. The popup survives scene loads and is destroyed after the
 * click unless destory_on_click is false.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class ErrorScript : MonoBehaviour
{
    public static ErrorScript singleton;

    public Text tMessage;
    public Text tButton;
    public Button button;

    public static void Popup(string message, string button, Action onButton, bool destory_on_click = true)
    {
        // Calls are ignored while a popup exists; once it is destroyed, Unity's null comparison
        // lets the next call show a new one.
        if (singleton != null)
            return;

        ErrorScript prefab = Resources.Load<ErrorScript>("error");
        ErrorScript script = Instantiate(prefab);

        singleton = script;
        DontDestroyOnLoad(script.gameObject);

        script.tMessage.text = message;
        script.tButton.text = button;
        script.button.onClick.AddListener(() =>
        {
            onButton();
            if (destory_on_click)
                Destroy(script.gameObject);
        });

        Debug.Log("show error: " + message + "_" + button);
    }
}
