/*
 * Groups one seat's face, status, money and card parts, its anchors, three fade groups and its
 * player; no methods.
 */
using UnityEngine;

public class PDOPosition : MonoBehaviour {

	public RectTransform rtfPos;
	public RectTransform rtfTop;
	
	public PDOPosFace pf;
	public PDOPosStatus ps;
	public PDOPosMoney pm;
	public PDOPosCard pc;

	public CanvasGroup cgSeat;
	public CanvasGroup cgTop;
	public CanvasGroup cgAll;

	public PDOPlayer player;

}
