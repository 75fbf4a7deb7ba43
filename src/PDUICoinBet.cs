/*
 * Holds a bet amount that plus and minus buttons change in fixed steps, clamped between a minimum
 * and a maximum. Awake sets defaults of 50, a range of 10 to 100 and a step of 10, then starts the
 * control disabled. SetActive(true) must be called before clicks change the bet.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDUICoinBet : MonoBehaviour 
{
	public Text textHead;
	public Text textBet;

	public CanvasGroup cgBtnBet;

	private bool isCanBet;

	private int iBet;
	private int iBetFirst;
	private int iBetMin;
	private int iBetMax;
	private int iBetRange;

	void Awake()
	{
		iBetFirst = 50;
		iBetMin = 10;
		iBetMax = 100;
		iBetRange = 10;

		iBet = iBetFirst;

		InitialUI();
	}

	public int BetFirst()
	{
		return iBetFirst;
	}

	public int Bet()
	{
		return iBet;
	}

	public void SetActive(bool isActive)
	{
		isCanBet = isActive;

		if (isCanBet)
		{
			cgBtnBet.alpha = 1f;
		}
		else
		{
			cgBtnBet.alpha = 0.5f;
		}
	}

	public void InitialUI()
	{
		isCanBet = false;
		SetActive(isCanBet);

		textBet.text = iBet.ToString();
		textHead.text = "฿ " + iBetMin + " - " + iBetMax;
	}

	/// <summary>
	/// Only stores the values: the current bet and the header keep their old text until InitialUI
	/// is called.
	/// </summary>
	public void InitialBet(int ibetfrist, int ibetmin, int ibetmax, int ibetrange)
	{
		iBetFirst = ibetfrist;
		iBetMin = ibetmin;
		iBetMax = ibetmax;
		iBetRange = ibetrange;
	}

	public void enClickBetPlus()
	{
		if (isCanBet)
		{
			// Example: with a step of 10 and a maximum of 100, a bet of 95 becomes 105 and is
			// clamped to 100.
			iBet = iBet + iBetRange;

			if (iBet > iBetMax)
			{
				iBet = iBetMax;
			}

			textBet.text = iBet.ToString();
		}
	}

	public void enClickBetMinus()
	{
		if (isCanBet)
		{
			iBet = iBet - iBetRange;

			if (iBet < iBetMin)
			{
				iBet = iBetMin;
			}

			textBet.text = iBet.ToString();
		}
	}
}
