/*
 * Refreshes currency, read-only data and the exp statistic in PF_User.info by firing three PlayFab
 * requests at once. A coroutine waits until all three have answered, then redraws the lobby stats.
 * Leaving a Photon room triggers a refresh.
 */
using UnityEngine;
using System.Collections;
using PlayFab;
using PlayFab.ClientModels;

public class RefreshData : Photon.PunBehaviour {
	bool is_downloading;
	public void Download() {
		// While a refresh is running, further calls do nothing.
		if (is_downloading) {
			return;
		}
		StartCoroutine (downloading ());
	}

	IEnumerator downloading() {
		is_downloading = true;

		// Each counted success or error adds one, so 3 means every request has answered.
		int progress_count = 0;
		PlayFabClientAPI.GetUserInventory (new GetUserInventoryRequest (), (GetUserInventoryResult r) => {
			if (PF_User.info == null) {
				return;
			}
			PF_User.info.UserVirtualCurrency ["11"] = r.VirtualCurrency ["11"];
			++progress_count;
		}, (PlayFabError e) => {
			++progress_count;
		});

		var keys = GetComponent<MainPlayfab> ().readonlyKeys;
		var request_user_data = new GetUserDataRequest () {
			Keys = keys
		};
		PlayFabClientAPI.GetUserReadOnlyData (request_user_data, (GetUserDataResult r) => {
			if (PF_User.info == null) {
				return;
			}
			PF_User.info.UserReadOnlyData = r.Data;
			++progress_count;
		}, (PlayFabError e) => {
			++progress_count;
		});

		PlayFabClientAPI.GetPlayerStatistics (new GetPlayerStatisticsRequest () {
			StatisticNames = new System.Collections.Generic.List<string> () { "exp" }
		}, (GetPlayerStatisticsResult r) => {
			if (PF_User.info == null) {
				return;
			}
			PF_User.info.PlayerStatistics = r.Statistics;
			++progress_count;
		}, (PlayFabError e) => {
			++progress_count;
		});

		// An answer that finds no user info (logged out) is not counted, so the wait also ends
		// when the info is gone.
		while (progress_count < 3 && PF_User.info != null) {
			yield return null;
		}

		LobbyUI lobby = GetComponent<LobbyUI> ();
		if (PF_User.info != null)
			lobby.ShowPlayerStat ();

		is_downloading = false;
	}

	public override void OnLeftRoom () {
		// Downloads only in play mode.
		if (Application.isPlaying) {
			Download ();
		}
	}
}
