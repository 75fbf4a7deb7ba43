/*
 * Data for a seat's name and money display, rank image, two score panels, win text and
 * localization manager; no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDOPosStatus : MonoBehaviour {
	public LocalizationManager LM;

	public RectTransform rtfStatus;
	public RectTransform rtfMoney;

	// Status
	public Text textName;
	public Text textMoney;

	public string sName;
	public int iMoney;

	public Image imgRank;
	public PDOScore pdosSecond;
	public PDOScore pdosThird;

	public Text TextWin;
}
