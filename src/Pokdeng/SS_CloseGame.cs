/*
 * Ends a round. The owning side reports play time and closes the room on the server, then shares
 * the returned report with every client through an RPC. Meanwhile each client checks bans, plays a
 * win or loss sound, and shows its own takings once got_history is set. Two timers run side by
 * side: view moves to NextGame after viewResultTime, and timeout is a longer fallback for the
 * owner. AddHistory stores each report by game id under a size cap, and UpdateMyStat sends
 * per-account stats from the same report.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using PlayFab;
using PlayFab.ClientModels;
using ExitGames.Client.Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

namespace Pokdeng
{
	[Serializable]
	public class SS_CloseGame
	{
		/// <summary>
		/// Parameter for the CloseRoom cloud script: the shared group id and this round's session.
		/// </summary>
		[Serializable]
		public class CloseRoomInput
		{
			public string SharedGroupId;
			public string session;
		}
		[Serializable]
		public class Report
		{
			public string game_id;
			public string server_time;
			public Player[] player;
		}

		[Serializable]
		public class Player
		{
			public string playfab_id;
			public int hand;
			public int card_1;
			public int card_2;
			public int card_3;
			public int score;
			public int deng;
			public string type;
			public int bet;
			public int money;
			public int balance;
		}

		private MyTimeout timeout;

		private MyTimeout view;

		public float viewResultTime = 6f;

		public Color GotMoneyColor;
		public Color LoseMoneyColor;

		public void OnEnter()
		{

			if(PokdengMain.IsMine)
			{
				updatePlayTime();
			}
			
			if(timeout == null)
			{
				timeout = new MyTimeout();
			}
			// Owner-only fallback 12 seconds past the view timer (18 seconds with the default), in
			// case view never fires.
			timeout.Reset(viewResultTime + 12f,onTimeout,5);


			PokdengMain.Singleton.StartCoroutine(waitForAnimateResult_ToCloseGame());

			//local
			if(PokdengPlayerScript.LocalPlayer != null && PokdengPlayerScript.LocalPlayer.varSync.IsInitial)
			{
				// The stored amount defaults to the current money, so with nothing stored the two
				// are equal and the loss sound plays.
				int temp_money = PlayerPrefs.GetInt("temp_money",(int)PokdengPlayerScript.LocalPlayer.money);

				if((int)PokdengPlayerScript.LocalPlayer.money > temp_money)
				{
					AudioManager.Play("win",Vector3.zero);
				}
				else
				{
					AudioManager.Play("lost",Vector3.zero);
				}
			}

			TestB ();

			MainTextUI.SetText = "กำลังคำนวณเงินได้เสีย";
			if(view == null)
			{
				view = new MyTimeout();
			}
			// Unlike timeout, this callback sets NextGame on every client, not only the owner.
			view.Reset(viewResultTime,()=>{ 
				PokdengMain.Singleton.gameState = PokdengMain.State.NextGame;
				view.Stop = true;
			},5);		
		}

		public void OnUpdate()
		{
			if(timeout != null)
			{
				timeout.Update();
			}

			if(view != null)
			{
				view.Update();
				MainTextUI.Fill = view.GetFillTime;
			}
		}

		/// <summary>
		/// Resets all hand.
		/// </summary>
		public void ResetAllHand()
		{
			foreach (PokdengHand item in PokdengMain.Hands) {
				if (item.photonView.isMine) {
					item.isResult = false;
					item.cardCount = 0;
				}
				item.localData.ResetHand ();
			}
		}


		private void onTimeout()
		{
			if(PokdengMain.IsMine)
			{
				PokdengMain.Singleton.gameState = PokdengMain.State.NextGame;
			}
		}

		private void updatePlayTime()
		{
			// Round length in UTC from m_startGame.start_time to now. It is sent for every player
			// script in the scene, and the reply and any error are ignored.
			TimeSpan total = DateTime.UtcNow - PokdengMain.Singleton.m_startGame.start_time;

			PokdengPlayerScript[] players = GameObject.FindObjectsOfType<PokdengPlayerScript>();
			string[] player_ids = new string[players.Length];
			for(int a=0;a<players.Length;a++)
			{
				player_ids[a] = players[a].playfabId;
			}

			var request = new ExecuteCloudScriptRequest {
				FunctionName = "UpdatePlayTime",
				FunctionParameter = new S_Result.PlayTimeStuck()
				{
					player_ids = player_ids,
					play_time = TimeSpanExtra.ToMyFormatString(total)
				},
				GeneratePlayStreamEvent = true
			};
			PlayFabClientAPI.ExecuteCloudScript (request, (ExecuteCloudScriptResult result) => {
			}, (PlayFabError error) => {
			});
		}

		IEnumerator waitForAnimateResult_ToCloseGame()
		{
			if(PokdengMain.IsMine)
			{
				var request = new ExecuteCloudScriptRequest()
				{
					FunctionName = "CloseRoom",
					FunctionParameter = new CloseRoomInput(){
						SharedGroupId = PokdengMain.Singleton.groupID,
						session = PokdengMain.Singleton.gameSession
					},
					GeneratePlayStreamEvent = true,
				};


				// Only the owner closes the room. The returned report both updates stats here and
				// reaches all clients through RpcAddHistory.
				PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) => {


					if(result.FunctionResult != null)
						UpdateMyStat(result.FunctionResult.ToString());

					if(result.FunctionResult != null)
						PokdengMain.Singleton.photonView.RPC("RpcAddHistory",PhotonTargets.All,result.FunctionResult.ToString());
                    }, (PlayFabError error)=>{Debug.LogError("CloseRoom: " + error);},null);
			}
            // Every client, the owner included, waits frame by frame until got_history is set.
            while (!PokdengMain.Singleton.got_history)
            {
                yield return null;
            }
            float money = PokdengMain.Singleton.GetCurrentResultTotalMoney(PF_User.info.AccountInfo.PlayFabId);
            // A zero result leaves the text set in OnEnter in place.
            if (money != 0)
            {
                if (money > 0)
                {
                    MainTextUI.SetText = "ตานี้คุณได้เงิน " + ColorHelper.ToHexTag(GotMoneyColor) + money.ToString("N2") + "</color> บาท";
                }
                else
                {
                    MainTextUI.SetText = "ตานี้คุณเสียเงิน " + ColorHelper.ToHexTag(LoseMoneyColor) + money.ToString("N2") + "</color> บาท";
                }
            }
            // Cleared so the next round's coroutine waits again for its own history.
            PokdengMain.Singleton.got_history = false;
		}

		/// <summary>
		/// Adds the history.
		/// </summary>
		/// <param name="json">Json.</param>
		public void AddHistory(string json)
		{
			Debug.Log(json);
			Report report = JsonUtility.FromJson<Report>(json);
			PokdengMain.AGameResult aGame = new PokdengMain.AGameResult();
			aGame.AddGameResult(report);

			if(PokdengMain.Singleton.result == null)
			{
				PokdengMain.Singleton.result = new Dictionary<string, PokdengMain.AGameResult>();
			}

			// A report for a known game id is merged into the stored result; a new id gets a fresh
			// entry.
			if(PokdengMain.Singleton.result.ContainsKey(report.game_id))
				PokdengMain.Singleton.result[report.game_id].AddGameResult(report);
			else
				PokdengMain.Singleton.result.Add(report.game_id,aGame);

			// Drops the first key found while enumerating until the count fits MaxHistory; the
			// enumeration stops after each single remove, and the copy keeps the rest in the order
			// they were added, so the next game goes last instead of into the freed slot.
			while(PokdengMain.Singleton.result.Count > PokdengMain.Singleton.MaxHistory)
			{
				foreach(KeyValuePair<string, PokdengMain.AGameResult> item in PokdengMain.Singleton.result)
				{
					PokdengMain.Singleton.result.Remove(item.Key);
					break;
				}
				PokdengMain.Singleton.result = new Dictionary<string, PokdengMain.AGameResult>(PokdengMain.Singleton.result);
			}
		}

		void UpdateMyStat(string json)
		{
			Debug.Log("Close Room: " + PokdengMain.Singleton.groupID);
			Report report = JsonUtility.FromJson<Report>(json);

			List<Player> list = new List<Player>();
			list.AddRange(report.player);

			// Sends one UpdateMyStat call per account by grouping every entry that shares
			// list[0]'s id. Entries A, B, A give one call with both A entries, then one with B.
			// Each pass removes at least list[0], so the loop ends.
			while(list.Count > 0)
			{
				List<Player> who = list.FindAll(p=>{return p.playfab_id == list[0].playfab_id;});

				// Only player is filled; game_id and server_time stay unset in the request.
				Report r = new Report();
				r.player = who.ToArray();

				Debug.Log("update stat: " + who[0].playfab_id + " : " + who.Count);
				var request = new ExecuteCloudScriptRequest {
					FunctionName = "UpdateMyStat",
					FunctionParameter = r,
					GeneratePlayStreamEvent = true
				};

				PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) => {
				}, (PlayFabError error) => {
				});

				foreach(Player p in who)
				{
					list.Remove(p);
				}
			}
		}

		/// <summary>
		/// Checks the ban flag of every player script this client owns. A banned signed-in account
		/// reloads scene 0; for other owned players, autoplay.is_b is set.
		/// </summary>
		private void TestB()
		{
			PokdengPlayerScript[] players = GameObject.FindObjectsOfType<PokdengPlayerScript>();
			foreach(PokdengPlayerScript p in players)
			{
				if(p.photonView.isMine)
				{
					if(p.playfabId == PF_User.info.AccountInfo.PlayFabId)
					{
						var request = new GetAccountInfoRequest();
						request.PlayFabId = p.playfabId;
						PlayFabClientAPI.GetAccountInfo(request, (GetAccountInfoResult result) => {
							if(result.AccountInfo.TitleInfo.isBanned == true)
							{
								UnityEngine.SceneManagement.SceneManager.LoadScene(0);
							}
						}, (PlayFabError error) => {

						}, null);
					}
					else
					{
						var request = new GetAccountInfoRequest();
						request.PlayFabId = p.playfabId;
						PlayFabClientAPI.GetAccountInfo(request, (GetAccountInfoResult result) => {
							if(result.AccountInfo.TitleInfo.isBanned == true)
							{
								p.autoplay.is_b = true;
							}
						}, (PlayFabError error) => {

						}, null);
					}
				}
			}
		}
	}
}
