/*
 * Formats money with one decimal and a thousands suffix, e.g. 1500 → "1.5k", 999 → "999.0",
 * -2500000 → "-2.5M".
 */
using UnityEngine;

public class ToolMoney {

	public static string CalTextMoney( int money )
	{
		float fMoney = money;
		int iUnit = 0;

		if(fMoney >= 0)
		{
			while(fMoney >= 1000)
			{
				fMoney /= 1000;
				iUnit++;
			}
		}
		else
		{
			// Negative amounts divide while at or below -1000, so the sign is kept.
			while(fMoney <= -1000)
			{
				fMoney /= 1000;
				iUnit++;
			}
		}

		string sUnit;
		switch(iUnit)
		{
		case 0:
			sUnit = string.Empty;
			break;
		case 1:
			sUnit = "k";
			break;
		case 2:
			sUnit = "M";
			break;
		case 3:
			sUnit = "G";
			break;
		case 4:
			sUnit = "T";
			break;
		case 5:
			sUnit = "P";
			break;
		default:
			sUnit = "?";
			break;
		}

		return fMoney.ToString("0.0") + sUnit;
	}
}
