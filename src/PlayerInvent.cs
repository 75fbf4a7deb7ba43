/*
 * Serializable holder for a player's money and current bet amounts.
 */
using UnityEngine;

[System.Serializable]
public class PlayerInvent {
	public int iMoney;
	public int iBet;

	public PlayerInvent(int imoney) {
		iMoney = imoney;
	}

	public PlayerInvent(int imoney,int ibet) {
		iMoney = imoney;
		iBet = ibet;
	}
}
