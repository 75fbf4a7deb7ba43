/*
 * Lets UI events open, clear and close the shared on-screen keypad for one input field, using this
 * component's panel and sorting settings.
 */
using UnityEngine;

public class OnScreenKeyboardFunction : MonoBehaviour {

    public int SortingOrder;
    public bool ShowPanel;
    public UnityEngine.UI.InputField inputField;

    public void Show()
    {
        OnScreenKeyboard.Show(inputField, ShowPanel, SortingOrder);
    }

    public void Close()
    {
        if (OnScreenKeyboard.IsUsing)
        {
            OnScreenKeyboard.Singleton.Close();
        }
    }

    public void Reset()
    {
        OnScreenKeyboard.Singleton.Reset();
    }

    /// <summary>
    /// Reads or sets whether the open keypad's CanvasGroup takes input.
    /// </summary>
    public bool IsInteractable
    {
        get
        {
            return OnScreenKeyboard.Singleton.canvas.interactable;
        }
        set
        {
            OnScreenKeyboard.Singleton.canvas.interactable = value;
        }
    }
}
