/*
 * Data-only money label: amount, text, fade group and transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDOMoney : MonoBehaviour {

	public int iMoney;
	public Text textMoney;

	public CanvasGroup cg;
	public RectTransform rtfMoney;

}
