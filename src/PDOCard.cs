/*
 * Data-only card slot: image, transform, fade group, card numbers, face flags and sprites, with no
 * methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDOCard : MonoBehaviour {

	public Image img;
	public RectTransform rect;

	public CanvasGroup cg;

	public int iNum;
	public int iNumMain;
	public int iNumSub;

	public bool isSet;
	public bool isFront;

	public Sprite spBack;
	public Sprite spFront;
}
