/*
 * References for a seat's bet and sub-bet anchors, money prefab and labels; no methods.
 */
using UnityEngine;

public class PDOPosMoney : MonoBehaviour {

	public PDOPosition pdo;

	public RectTransform rtfPosMoneyBet;
	public RectTransform rtfPosMoneySubBet;

	public GameObject goPDOMoney;

	public PDOMoney pdoMoneyBet;
	public PDOMoney pdoMoneySubBet;
}
