/*
 * Static store of the current player's identity, Facebook data and PlayFab payload, filled by the
 * login code and reset by Clear on logout.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public static class PF_User
{
	public static string UserName;
	public static string PlayfabID;
	public static string SessionTicket;
	public static string FacebookID;
	public static string FacebookToken;
	public static string FacebookName;
	public static string Email;
	public static GetPlayerCombinedInfoResultPayload info;
	public static GetUserInventoryResult Inventory;

	public static int Money {
		get {
			// Throws if Inventory is null or lacks key 11, and Clear sets Inventory to null.
			return Inventory.VirtualCurrency ["11"];
		}
	}

	public static void Clear() {
		PF_User.UserName = string.Empty;
		PF_User.PlayfabID = string.Empty;
		PF_User.SessionTicket = string.Empty;
		PF_User.FacebookID = string.Empty;
		PF_User.FacebookToken = string.Empty;
		PF_User.FacebookName = string.Empty;
		PF_User.Email = string.Empty;
		info = null;
		Inventory = null;
	}
}
