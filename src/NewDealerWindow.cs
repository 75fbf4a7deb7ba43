/*
 * Implements a singleton prompt for becoming the dealer. Fill exposes its image's fill amount
 * statically. Yes locks both buttons and asks the table's StartGame to queue this player as
 * dealer. No only locks the buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using Pokdeng;

public class NewDealerWindow : MonoBehaviour
{
    public static NewDealerWindow singleton;
    public Image fill;
    public Button yes, no;
    public bool IsOpen;

    /// <summary>
    /// Static access depends on singleton, which stays null until Start runs.
    /// </summary>
    public static float Fill
    {
        get
        {
            return singleton.fill.fillAmount;
        }
        set
        {
            singleton.fill.fillAmount = value;
        }
    }

    private void Start()
    {
        singleton = this;
    }

    public void Open()
    {
        // A repeated Open while already shown does nothing.
        if (IsOpen)
            return;
        IsOpen = true;
        GetComponent<CanvasGroupFunction>().Show(true);
    }

    public void Close()
    {
        IsOpen = false;
        GetComponent<CanvasGroupFunction>().Show(false);
    }

    public void ClickYes()
    {
        // Both buttons stay disabled after either choice, and neither click handler re-enables
        // them or closes the window.
        yes.interactable = false;
        no.interactable = false;
        TableRefer.Singleton.GetComponent<StartGame>().ClickQueueDealer();
    }

    public void ClickNo()
    {
        yes.interactable = false;
        no.interactable = false;
    }
}
