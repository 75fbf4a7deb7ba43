/*
 * Fills one score badge with a localized hand label and a multiplier. Setting stores the sum, the
 * multiplier and the card type, then writes CalSum's text into the sum label and CalMulti's text
 * into the multiplier label. Both helpers are public and can be called on their own. Every label
 * comes from a LocalizationManager lookup by a fixed key.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDScore : MonoBehaviour 
{
	public LocalizationManager LM;

	public Image imgBGScore;
	public Text textSum;
	public Text textMulti;

	public int iSum;
	public int iMulti;
	public enumCardType enCard;

	public void Setting(int isum, int imulti, enumCardType encard)
	{
		iSum = isum;
		iMulti = imulti;
		enCard = encard;

		textSum.text = CalSum(isum, encard);
		textMulti.text = CalMulti(imulti);
	}

	public string CalMulti(int imulti)
	{
		string sMul = string.Empty;
		// A multiplier of 1 or less shows nothing; for example, 3 gives "x3".
		if (imulti <= 1)
		{
			sMul = string.Empty;
		}
		else
		{
			sMul = "x" + imulti;
		}

		return sMul;
	}

	public string CalSum(int isum, enumCardType encard)
	{
		string sSum = string.Empty;
		switch (encard)
		{
			// Pok has text only for sums 8 and 9, so any other sum gives an empty string.
			case enumCardType.Pok:
				switch (isum)
				{
					case 8:
						sSum = LM.GetWordDict("GP_Card_Pok") + LM.GetWordDict("GP_Card_8");
						break;
					case 9:
						sSum = LM.GetWordDict("GP_Card_Pok") + LM.GetWordDict("GP_Card_9");
						break;
				}
				break;

			case enumCardType.Tong:
				sSum = LM.GetWordDict("GP_Card_Tong");
				break;

			case enumCardType.Straight:
				sSum = LM.GetWordDict("GP_Card_Straight");
				break;

			case enumCardType.Sean:
				sSum = LM.GetWordDict("GP_Card_Sean");
				break;

			case enumCardType.Reang:
				sSum = LM.GetWordDict("GP_Card_Reang");
				break;

			case enumCardType.None:
				// For a plain hand the number word comes first, then the None word; sums outside 1
				// to 9, including 0, give an empty label.
				switch (isum)
				{
					case 1:
						sSum = LM.GetWordDict("GP_Card_1") + LM.GetWordDict("GP_Card_None");
						break;
					case 2:
						sSum = LM.GetWordDict("GP_Card_2") + LM.GetWordDict("GP_Card_None");
						break;
					case 3:
						sSum = LM.GetWordDict("GP_Card_3") + LM.GetWordDict("GP_Card_None");
						break;
					case 4:
						sSum = LM.GetWordDict("GP_Card_4") + LM.GetWordDict("GP_Card_None");
						break;
					case 5:
						sSum = LM.GetWordDict("GP_Card_5") + LM.GetWordDict("GP_Card_None");
						break;
					case 6:
						sSum = LM.GetWordDict("GP_Card_6") + LM.GetWordDict("GP_Card_None");
						break;
					case 7:
						sSum = LM.GetWordDict("GP_Card_7") + LM.GetWordDict("GP_Card_None");
						break;
					case 8:
						sSum = LM.GetWordDict("GP_Card_8") + LM.GetWordDict("GP_Card_None");
						break;
					case 9:
						sSum = LM.GetWordDict("GP_Card_9") + LM.GetWordDict("GP_Card_None");
						break;
				}
				break;

			case enumCardType.Bod:
				sSum = LM.GetWordDict("GP_Card_Bod");
				break;
		}

		// Any card type not handled above also returns the empty string.
		return sSum;
	}
}
