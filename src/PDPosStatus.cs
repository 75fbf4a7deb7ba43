/*
 * Drives one seat's status panel: a name label, a money label formatted through ToolMoney, one of
 * two score badges and a localized result text. Callers set the name and money, then show or hide
 * the score and the result as a round goes on. Each badge and the result text stays visible until
 * the matching Hide call.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDPosStatus : MonoBehaviour
{
	public LocalizationManager LM;

	public RectTransform rtfStatus;
	public RectTransform rtfMoney;

	public Text textName;
	public Text textMoney;
	public string sName;
	public int iMoney;

	public Image imgRank;

	public PDScore pdsSecond;
	public PDScore pdsThird;
	public Text TextWin;

	public void SetName(string sname)
	{
		sName = sname;
		textName.text = sname;
	}

	public void SetMoneyMain(int imoney)
	{
		iMoney = imoney;
		textMoney.text = ToolMoney.CalTextMoney(imoney);
	}

	/// <summary>
	/// Only card counts 2 and 3 pick a badge, and showing one hides the other; any other count
	/// leaves both badges as they were.
	/// </summary>
	public void ShowScore(int iCount, int iSum, int iMulti, enumCardType enCard)
	{
		switch (iCount)
		{
			case 2:
				pdsSecond.Setting(iSum, iMulti, enCard);
				pdsSecond.gameObject.SetActive(true);
				pdsThird.gameObject.SetActive(false);
				break;
			case 3:
				pdsThird.Setting(iSum, iMulti, enCard);
				pdsSecond.gameObject.SetActive(false);
				pdsThird.gameObject.SetActive(true);
				break;
		}
	}

	public void HideScore()
	{
		pdsSecond.gameObject.SetActive(false);
		pdsThird.gameObject.SetActive(false);
	}

	public void ShowWin(enumWinType enumWin)
	{
		switch (enumWin)
		{
			case enumWinType.Win:
				TextWin.text = LM.GetWordDict("GP_Card_Win");
				break;
			case enumWinType.Draw:
				TextWin.text = LM.GetWordDict("GP_Card_Draw");
				break;
			case enumWinType.Lose:
				TextWin.text = LM.GetWordDict("GP_Card_Lose");
				break;
			case enumWinType.None:
				TextWin.text = string.Empty;
				break;
		}

		// The result text is switched on in every case, including None, where its text was just
		// set to empty.
		TextWin.gameObject.SetActive(true);
	}

	public void HideWin()
	{
		TextWin.gameObject.SetActive(false);
	}
}
