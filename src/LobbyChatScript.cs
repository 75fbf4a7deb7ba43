/*
 * Controls a chat panel. OpenChat shows it and swaps which button is usable, Send disables sending
 * and hides the panel, and Cancel makes the start button usable again.
 */
using UnityEngine;
using System.Collections;

public class LobbyChatScript : MonoBehaviour {

    public CanvasGroupFunction canvas;
    public UnityEngine.UI.InputField field;
    public UnityEngine.UI.Button startChat;
    public UnityEngine.UI.Button sendChat;

	public void OpenChat() {
        canvas.Show(true);
        sendChat.interactable = true;
        startChat.interactable = false;

        StartCoroutine(delay());
    }

    public void Send()
    {
        sendChat.interactable = false;
        StartCoroutine(delay_hide());
    }

    public void Cancel()
    {
        startChat.interactable = true;
    }

    /// <summary>
    /// The input field is focused a tenth of a second after the panel is shown, not in the same
    /// call.
    /// </summary>
    IEnumerator delay() {
        yield return new WaitForSeconds(.1f);
        field.Select();
    }

    IEnumerator delay_hide()
    {
        yield return new WaitForSeconds(.1f);
        canvas.Show(false);
        startChat.interactable = true;
    }
}
