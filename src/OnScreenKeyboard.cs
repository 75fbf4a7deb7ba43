/*
 * Drives one shared on-screen numeric keypad that writes into a Unity InputField. Show creates the
 * keypad from a Resources prefab on first use, then points it at the field and clears it. Each key
 * press changes a list of strings, and their concatenation is copied into the field after every
 * change. Enter raises the field's onEndEdit with that text.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnScreenKeyboard : MonoBehaviour {
    public static OnScreenKeyboard Singleton;

    public CanvasGroup canvas;
    public UnityEngine.UI.Image panel;
    public UnityEngine.UI.InputField inputField;
    public List<string> Current;

    public static bool IsUsing { get { return Singleton != null; } }
    public string GetText
    {
        get { return string.Join(string.Empty, Current.ToArray()); }
    }

    public static OnScreenKeyboard Show(UnityEngine.UI.InputField field, bool show_panel, int sorting_order = -1) {
        if (Singleton == null)
        {
            var prefab = Resources.Load<OnScreenKeyboard>("OnScreenKeyboard Numpad");
            Singleton = Instantiate(prefab);
        }

        // A value of -1 keeps the sorting order the prefab's canvas already has.
        if (sorting_order != -1) {
            Singleton.GetComponent<Canvas>().sortingOrder = sorting_order;
        }
        Singleton.inputField = field;
        Singleton.Reset();
        Singleton.panel.enabled = show_panel;
        Singleton.GetComponent<CanvasGroupFunction>().Show(true);
        Singleton.canvas = Singleton.GetComponent<CanvasGroup>();
        return Singleton;
    }

    public void Close () {
        Destroy(gameObject);
    }

    public void ClickKey(string key) {
        if (Current == null) 
            Current = new List<string>();

        // With a positive character limit, a key is dropped once the list holds that many entries,
        // and a limit of 0 or less means no cap. The limit counts list entries, so a key that adds
        // several characters counts once.
        if (inputField != null) 
            if (inputField.characterLimit > 0)
                if (Current.Count == inputField.characterLimit)
                {
                    return;
                }

        Current.Add(key);
        UpdateInputField();
    }

    public void ClickDeleteKey()
    {
        if (Current == null)
            Current = new List<string>();

        if(Current.Count > 0)
            Current.RemoveAt(Current.Count -1);
        UpdateInputField();
    }

    public void ClickEnter()
    {
        if (Current == null)
            Current = new List<string>();
        OnEndInputField();
    }

    public void Reset()
    {
        if (Current == null)
            Current = new List<string>();
        Current.Clear();
        UpdateInputField();
    }

    void UpdateInputField() {
        if (inputField != null) {
            inputField.text = GetText;
        }
    }

    void OnEndInputField()
    {
        if (inputField != null)
        {
            inputField.text = GetText;
            inputField.onEndEdit.Invoke(inputField.text);
        }
    }

}
