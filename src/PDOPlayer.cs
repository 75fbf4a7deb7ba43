/*
 * Links a player's value component to three seat positions; it has no behaviour.
 */
using UnityEngine;

public class PDOPlayer : MonoBehaviour {

	public PDOValue pv;

	public PDOPosition pos1, pos2, pos3;

}
