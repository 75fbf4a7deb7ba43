/*
 * Holds a score panel's images, texts, sum, multiplier and card type; no methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDOScore : MonoBehaviour {
	public LocalizationManager LM;

	public Image imgBGScore;
	public Text textSum;
	public Text textMulti;

	public int iSum;
	public int iMulti;
	public enumCardType enCard;

}
