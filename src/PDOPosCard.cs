/*
 * Holds a card area's anchor transforms and its three card objects; no methods.
 */
using UnityEngine;

public class PDOPosCard : MonoBehaviour {

	// Item Postion
	public RectTransform rtfPos;
	public RectTransform rtfPos1, rtfPos2, rtfPos3;
	
	// Card Prefab
	public PDOCard pdoCard1;
	public PDOCard pdoCard2;
	public PDOCard pdoCard3;

}
