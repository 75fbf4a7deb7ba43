/*
 * Test bet control that moves a bet shown in a Text up or down by 10, starting at 50.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestButton : MonoBehaviour
{
    public CanvasGroup cgBtnBet;
    public Text textBet;
    private bool isCanBet;
    int iBet = 50;

    void Awake()
    {
        this.cgBtnBet.alpha = 1;
        this.isCanBet = true;
    }

    public void enClickBetPlus()
    {
        if (this.isCanBet)
        {
            this.iBet = this.iBet + 10;
            // The value is clamped to 100, so from 100 a click leaves it at 100.
            if (this.iBet > 100) this.iBet = 100;
            this.textBet.text = this.iBet.ToString();
        }
        // This log is written even when betting is blocked.
        Debug.Log("+");
    }

    public void enClickBetMinus()
    {
        if (this.isCanBet)
        {
            this.iBet = this.iBet - 10;
            if (this.iBet < 0) this.iBet = 0;
            this.textBet.text = this.iBet.ToString();
        }
        Debug.Log("-");
    }
}
