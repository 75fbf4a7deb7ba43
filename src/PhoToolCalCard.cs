/*
 * Scores a two- or three-card hand. CalCard works out a point total, the card values summed modulo
 * 10, and then tries the hand types in a fixed order, where each check is skipped once isCal is
 * set. The matching check writes iNumCal as a comparable rank, along with enType, a text label and
 * the payout multiplier iMulti. CalWin then compares a player's iNumCal with the dealer's. Rank
 * bands: Pok 10000+, Tong 9000+, Straight 8000+, Sean 7000+, Reang 6000+, and otherwise the points
 * times 10.
 */
using UnityEngine;

public class PhoToolCalCard : MonoBehaviour {
	/// <summary>
	/// Nothing is set when both arguments are the same player. A higher iNumCal wins and an equal
	/// one draws.
	/// </summary>
	public static void CalWin(PDPlayer ppDealer,PDPlayer pp) {
		if (ppDealer != pp) {
			if (ppDealer.iNumCal < pp.iNumCal) {
				pp.enWin = enumWinType.Win;
			} else if (ppDealer.iNumCal == pp.iNumCal) {
				pp.enWin = enumWinType.Draw;
			} else {
				pp.enWin = enumWinType.Lose;
			}
		}
	}

	/// <summary>
	/// isCal is reset so the three-card checks start fresh. Any count other than 2 or 3 leaves the
	/// scores unchanged.
	/// </summary>
	public static void CalCard(PDPlayer pp) {
		pp.isCal = false;
		switch (pp.iCardCount) {
		case 2:
			// Example: iNumSub 4 and 6 give card values 5 and 7, and (5+7) % 10 = 2.
			pp.iNumSum = ValueSum (ValueCard(pp.pdCard1.iNumSub), ValueCard(pp.pdCard2.iNumSub));
			FnCalPok (pp,pp.iNumSum);
			break;
		case 3:
			pp.iNumSum = ValueSum (ValueCard(pp.pdCard1.iNumSub), ValueCard(pp.pdCard2.iNumSub),ValueCard(pp.pdCard3.iNumSub));
			FnCalTong (pp,pp.iNumSum);
			FnCalState(pp,pp.iNumSum);
			FnCalSean (pp, pp.iNumSum);
			FnCalReang (pp, pp.iNumSum);
			FnCalNone (pp, pp.iNumSum);
			break;
		}
	}

	/// <summary>
	/// A total of 8 or 9 is Pok, so 9 gives 10090. A total of 0 is Bod, and anything else ranks as
	/// the total times 10. The multiplier is 2 when either the iNumMain or the iNumSub values of
	/// the two cards match.
	/// </summary>
	public static void FnCalPok(PDPlayer pp,int iBuffSum) {
		if (iBuffSum >= 8) {
			pp.iNumCal = 10000 + iBuffSum * 10;
			pp.enType = enumCardType.Pok;
			pp.sType = TextCardType (enumCardType.Pok);
			pp.isCal = true;
		} else {
			if (pp.iNumSum == 0) {
				pp.iNumCal = 0;
				pp.enType = enumCardType.Bod;
				pp.sType = TextCardType (enumCardType.Bod);
				pp.isCal = true;
			} else {
				pp.iNumCal = iBuffSum * 10;
				pp.enType = enumCardType.None;
				pp.sType = TextCardType (enumCardType.None);
				pp.isCal = true;
			}
		}

		if (IsSame (pp.pdCard1.iNumMain, pp.pdCard2.iNumMain) || IsSame (pp.pdCard1.iNumSub, pp.pdCard2.iNumSub))
			pp.iMulti = 2;
		else
			pp.iMulti = 1;
	}

	/// <summary>
	/// All three iNumSub equal gives 9000 + total×10, with multiplier 5.
	/// </summary>
	public static void FnCalTong(PDPlayer pp,int iBuffSum) {
		if (!pp.isCal) {
			if (IsSame (pp.pdCard1.iNumSub, pp.pdCard2.iNumSub, pp.pdCard3.iNumSub)) {
				pp.iNumCal = 9000 + iBuffSum * 10;
				pp.enType = enumCardType.Tong;
				pp.sType = TextCardType (enumCardType.Tong);
				pp.iNumSum = iBuffSum;
				pp.iMulti = 5;
				pp.isCal = true;
			}
		}
	}

	/// <summary>
	/// All three iNumMain equal and a run in either ace counting gives 8000 + top×10 + ValueMain of
	/// card 1, with multiplier 4.
	/// </summary>
	public static void FnCalState(PDPlayer pp,int iBuffSum) {
		if (!pp.isCal) {
			if (IsSame (pp.pdCard1.iNumMain, pp.pdCard2.iNumMain, pp.pdCard3.iNumMain)) {
				bool isReangHighA = IsReang (ValueMaxA (pp.pdCard1.iNumSub), ValueMaxA (pp.pdCard2.iNumSub), ValueMaxA (pp.pdCard3.iNumSub), FindMaxHighA (pp));
				bool isReangLowA = IsReang (ValueMinK (pp.pdCard1.iNumSub), ValueMinK (pp.pdCard2.iNumSub), ValueMinK (pp.pdCard3.iNumSub), FindMaxLowA (pp));
				int iFindMax = 0;
				if (isReangHighA)
					iFindMax = FindMaxHighA (pp);
				if (isReangLowA)
					iFindMax = FindMaxLowA (pp);
				if (isReangHighA || isReangLowA) {
					pp.iNumCal = 8000 + iFindMax * 10 + ValueMain (pp.pdCard1.iNumMain);
					pp.enType = enumCardType.Straight;
					pp.sType = TextCardType (enumCardType.Straight);
					pp.iNumSum = iBuffSum;
					pp.iMulti = 4;
					pp.isCal = true;
				}
			}
		}
	}

	/// <summary>
	/// Every iNumSub from 10 to 12 gives 7000 + highest×10, plus ValueMain of the card holding that
	/// highest value.
	/// </summary>
	public static void FnCalSean(PDPlayer pp,int iBuffSum) {
		if (!pp.isCal) {
			int iMaxHighA = FindMaxHighA (pp);
			if (IsSean (pp.pdCard1.iNumSub) && IsSean (pp.pdCard2.iNumSub) && IsSean (pp.pdCard3.iNumSub)) {
				int iMaxMain = FindMaxMain (pp, iMaxHighA);
				pp.iNumCal = 7000 + iMaxHighA * 10 + iMaxMain;
				pp.enType = enumCardType.Sean;
				pp.sType = TextCardType (enumCardType.Sean);
				pp.iNumSum = iBuffSum;
				pp.iMulti = 3;
				pp.isCal = true;
			}
		}
	}

	/// <summary>
	/// A run whose top value is 12 is not scored here and falls through to FnCalNone.
	/// </summary>
	public static void FnCalReang(PDPlayer pp,int iBuffSum) {
		if (!pp.isCal) {
			bool isReangHighA = IsReang (ValueMaxA (pp.pdCard1.iNumSub), ValueMaxA (pp.pdCard2.iNumSub), ValueMaxA (pp.pdCard3.iNumSub), FindMaxHighA (pp));
			bool isReangLowA = IsReang (ValueMinK (pp.pdCard1.iNumSub), ValueMinK (pp.pdCard2.iNumSub), ValueMinK (pp.pdCard3.iNumSub), FindMaxLowA (pp));
			int iFindMax = 0;
			if (isReangHighA)
				iFindMax = FindMaxHighA (pp);
			if (isReangLowA)
				iFindMax = FindMaxLowA (pp);
			if (isReangHighA || isReangLowA) {
				if (iFindMax != 12) {
					int iMaxMain = FindMaxMain (pp, iFindMax);
					pp.iNumCal = 6000 + iFindMax * 10 + iMaxMain;
					pp.enType = enumCardType.Reang;
					pp.sType = TextCardType (enumCardType.Reang);
					pp.iNumSum = iBuffSum;
					pp.iMulti = 3;
					pp.isCal = true;
				}
			}
		}
	}

	/// <summary>
	/// Always sets isCal. A total of 0 scores -1, below every other rank. The multiplier is 3 when
	/// all iNumMain values match.
	/// </summary>
	public static void FnCalNone(PDPlayer pp,int iBuffSum) {
		if (!pp.isCal) {
			if (pp.iNumSum == 0) {
				pp.iNumCal = -1 + iBuffSum * 10;
				pp.enType = enumCardType.Bod;
				pp.sType = TextCardType (enumCardType.Bod);
			} else {
				pp.iNumCal = iBuffSum * 10;
				pp.enType = enumCardType.None;
				pp.sType = TextCardType (enumCardType.None);
			}
			if (IsSame (pp.pdCard1.iNumMain, pp.pdCard2.iNumMain, pp.pdCard3.iNumMain))
				pp.iMulti = 3;
			else
				pp.iMulti = 1;
			pp.isCal = true;
		}
	}

	/// <summary>
	/// Three distinct values whose mean is imax−1 must be imax, imax−1 and imax−2. For example, 4,
	/// 5, 6 with max 6 have mean 5.
	/// </summary>
	public static bool IsReang(int a,int b,int c,int imax) {
		bool isReang = false;
		if (imax - 1 == (a + b + c) / 3f && a != b && b != c && a != c) {
			isReang = true;
		}
		return isReang;
	}

	public static bool IsSean(int i) {
		bool isSean = false;
		if ((i >= 10) && (i <= 12)) {
			isSean = true;
		}
		return isSean;
	}

	public static bool IsSame(int a,int b) {
		bool isSame = false;
		if (a == b) {
			isSame = true;
		}
		return isSame;
	}

	public static bool IsSame(int a,int b,int c) {
		bool isSame = false;
		if (a == b && b == c) {
			isSame = true;
		}
		return isSame;
	}

	public static int ValueSum(int a,int b) {
		return (a+b) % 10;
	}

	public static int ValueSum(int a,int b,int c) {
		return (a+b+c) % 10;
	}

	/// <summary>
	/// Card value is iNumSub+1, and any result of 10 or more counts as 0. So 0 gives 1, 8 gives 9,
	/// and 9 to 12 give 0.
	/// </summary>
	public static int ValueCard(int i) {
		i++;
		if (i >= 10) {
			i = 0;
		}
		return i;
	}

	public static int FindMaxHighA(PDPlayer pp) {
		return Mathf.Max (new int[]{ ValueMaxA (pp.pdCard1.iNumSub), ValueMaxA (pp.pdCard2.iNumSub), ValueMaxA (pp.pdCard3.iNumSub) });
	}

	public static int FindMaxLowA(PDPlayer pp) {
		return Mathf.Max (new int[]{ ValueMinK (pp.pdCard1.iNumSub), ValueMinK (pp.pdCard2.iNumSub), ValueMinK (pp.pdCard3.iNumSub) });
	}

	/// <summary>
	/// Treats iNumSub 0 as 13 so it can top a run. ValueMinK keeps it at 0.
	/// </summary>
	public static int ValueMaxA(int i) {
		if (i == 0)
			i = 13;
		return i;
	}

	public static int ValueMinK(int i) {
		return i;
	}

	public static int FindMaxMain(PDPlayer pp,int i) {
		return Mathf.Max (new int[]{ ReturnBigMain (pp.pdCard1, i), ReturnBigMain (pp.pdCard2, i), ReturnBigMain (pp.pdCard3, i) });
	}

	/// <summary>
	/// Gives ValueMain for the card whose high-counted value equals i, and 0 for any other card.
	/// </summary>
	public static int ReturnBigMain(PDCard pdCard,int i) {
		int iMain =0;
		if (ValueMaxA (pdCard.iNumSub) == i) {
			iMain = ValueMain (pdCard.iNumMain);
		}
		return iMain;
	}

	/// <summary>
	/// Maps iNumMain 0–3 to 4–1, so a lower iNumMain breaks ties higher. Other values give 0.
	/// </summary>
	public static int ValueMain(int i) {
		int iMain =0;
		switch (i) {
		case 0:
			iMain = 4;
			break;
		case 1:
			iMain = 3;
			break;
		case 2:
			iMain = 2;
			break;
		case 3:
			iMain = 1;
			break;
		}
		return iMain;
	}

	public static string TextCardType(enumCardType enCT) {
		string s = string.Empty;
		switch (enCT) {
		case enumCardType.Pok:
			s = "1:Pok";
			break;
		case enumCardType.Tong:
			s = "2:Tong";
			break;
		case enumCardType.Straight:
			s = "3:Straight";
			break;
		case enumCardType.Sean:
			s = "4:Sean";
			break;
		case enumCardType.Reang:
			s = "5:Reang";
			break;
		case enumCardType.Bod:
			s = "6:Bod";
			break;
		case enumCardType.None:
			s = "7:None";
			break;
		}
		return s;
	}
}
