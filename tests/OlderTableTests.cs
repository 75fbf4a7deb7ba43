using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The older table ("UI_GamePlay", through the Host's "OlderTable" way in) and the offline demos ("ProtoScene01",
/// "CardValueDemo"), run by the Host's scenes in this process, with Host processes for the other players.
/// </summary>
public class OlderTableTests : IClassFixture<Server>
{
	static OlderTableTests() { Host.Stage.RegisterAll(); }

	// Accounts as the lobby makes them for PIN 1234 (username = Facebook id, password = the PIN twice).
	internal static void Accounts(params string[] ids)
	{
		int done = 0;
		foreach (string id in ids)
			PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { Username = id, Password = "12341234", RequireBothUsernameAndEmail = false },
				r => done++, e => done++);
		Assert.True(Engine.RunUntil(() => done == ids.Length, 10));
	}

	static T Find<T>(string name) where T : Component
	{
		return Object.FindObjectsOfType<T>().First(c => c.name == name);
	}

	// This process's player makes the room and takes the dealer's seat; the others join it from Host processes.
	static PhoStateSync Sit(string id, string room)
	{
		SceneManager.LoadScene("OlderTable");
		Engine.RunFor(0.2f);
		Find<InputField>("id").text = id;
		Find<InputField>("pass").text = "12341234";
		Find<InputField>("room").text = room;
		Find<Button>("Join").onClick.Invoke();
		Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<PhoStateSync>()?.enState == EnumState.WaitForPlay, 15));
		return Object.FindObjectOfType<PhoStateSync>();
	}

	static Player Join(List<Player> others, string id, string room)
	{
		var p = new Player("OlderTable", id, "P" + id);
		others.Add(p);
		foreach (string t in new[] { "type id " + id, "type pass 12341234", "type room " + room, "click Join" }) p.Touch(t);
		return p;
	}

	static void Leave(List<Player> others)
	{
		foreach (var p in others) p.Dispose();
		PhotonNetwork.Disconnect();
		Engine.RunFor(0.2f);
		PhotonNetwork.autoJoinLobby = true;
		SceneManager.UnloadScene("UI_GamePlay");
	}

	[Fact]
	public void O1_Three_players_play_a_round_of_the_older_table_settled_by_its_CloudScripts()
	{
		Accounts("2001", "2002", "2003");
		var state = Sit("2001", "o1");
		var seats = state.pySync.pdPositionList;

		var others = new List<Player>();
		try
		{
			foreach (string id in new[] { "2002", "2003" }) Join(others, id, "o1");

			// The master client runs the round; each player's result is kept with both hands' values when it is settled.
			var seen = new List<EnumState>();
			var results = new Dictionary<string, (enumWinType win, int dealer, int player)>();
			Assert.True(Engine.RunUntil(() =>
			{
				if (seen.LastOrDefault() != state.enBuffState) seen.Add(state.enBuffState);
				foreach (var seat in seats.Take(9).Where(s => s.psPlayer.pv != null && s.psPlayer.enWin != enumWinType.None && !results.ContainsKey(s.psPlayer.sName)))
					results[seat.psPlayer.sName] = (seat.psPlayer.enWin, seats[9].psPlayer.iNumCal, seat.psPlayer.iNumCal);
				return seen.Contains(EnumState.WaitForNewTurn);
			}, 150), string.Join(",", seen));

			Assert.Equal("2001", seats[9].psPlayer.sName);
			foreach (var s in new[] { EnumState.OpenGroup, EnumState.WaitBet, EnumState.DealCardFirst, EnumState.DealerInComeOutCome, EnumState.ToEndGame, EnumState.SetMoneyEnd })
				Assert.Contains(s, seen);
			// CloudScript "Result" settled each player as the hands' values say, and the balances moved that way.
			Assert.Equal(new[] { "2002", "2003" }, results.Keys.OrderBy(k => k));
			foreach (var seat in seats.Where(s => results.ContainsKey(s.psPlayer.sName)))
			{
				var r = results[seat.psPlayer.sName];
				Assert.Equal(r.player > r.dealer ? enumWinType.Win : r.player < r.dealer ? enumWinType.Lose : enumWinType.Draw, r.win);
				Assert.Equal(r.win == enumWinType.Win ? 1 : r.win == enumWinType.Lose ? -1 : 0, System.Math.Sign(seat.ps.iMoney - 1000000));
			}
		}
		finally
		{
			Leave(others);
		}
	}

	[Fact]
	public void O1_Seats_follow_players_who_leave_come_back_mid_round_or_find_the_table_full()
	{
		Accounts("2011", "2012", "2013");
		Facebook.Unity.FB.Init();
		Facebook.Unity.FB.LogInWithReadPermissions();   // the seats ask Facebook for their players' pictures
		var state = Sit("2011", "o1seats");
		PDPosition seat1 = state.pySync.pdPositionList[0];
		var others = new List<Player>();
		try
		{
			// Seat 1 changes hands before the round: the new player's picture is fetched too.
			Texture blank = seat1.pf.rawImgFace.texture;
			Player first = Join(others, "2012", "o1seats");
			Assert.True(Engine.RunUntil(() => seat1.pf.rawImgFace.texture != blank, 60));
			Texture face = seat1.pf.rawImgFace.texture;
			first.Dispose();
			Assert.True(Engine.RunUntil(() => !state.pySync.allPlayerDict.ContainsKey("2012"), 60));
			Player second = Join(others, "2013", "o1seats");
			Assert.True(Engine.RunUntil(() => seat1.pf.rawImgFace.texture != face, 60));

			// Eight more players register (the call each one's table sends): the round opens with the table full.
			for (int i = 2; i <= 9; i++) state.pySync.RPCRegisterPlayer("seat" + i, "", "", 1000000);
			Assert.True(Engine.RunUntil(() => state.enBuffState == EnumState.OpenGroup, 15));
			// A player who drops out mid-round and comes back is connected again.
			second.Dispose();
			Assert.True(Engine.RunUntil(() => seat1.pf.goDisconnect.activeSelf, 60));
			Player back = Join(others, "2013", "o1seats");
			Assert.True(Engine.RunUntil(() => !seat1.pf.goDisconnect.activeSelf, 60));
			// A player who finds every seat taken watches as a guest: the state and the seats' changes show.
			Player guest = Join(others, "2012", "o1seats");
			Assert.True(Engine.RunUntil(() => state.pySync.allPlayerDict.ContainsKey("2012"), 60));
			back.Dispose();
			Assert.True(Engine.RunUntil(() => seat1.pf.goDisconnect.activeSelf, 60));
			Engine.RunFor(2);
			guest.Until("texts State", "State: OpenGroup", null, 60);
			guest.Until("texts Disconnect", "Seat1/Face/Disconnect", null, 60);
		}
		finally
		{
			Leave(others);
		}
	}

	[Fact]
	public void O2_The_offline_demo_plays_a_round_to_the_finish_and_settles_each_shown_hand_against_the_dealer()
	{
		SceneManager.LoadScene("ProtoScene01");
		Engine.Step(0.05f);
		var demo = Object.FindObjectOfType<DemoDeck>();
		int[] start = null;
		for (int i = 0; i < 2000 && !demo.goFinishPanel.activeSelf; i++)
		{
			Engine.Step(0.05f);
			if (start == null && demo.playerList != null && demo.playerList.Count == 10) start = demo.playerList.Select(p => p.iMoney).ToArray();
			// The dealer's choices: no early check of the three-card hands (all are settled at the end), draw a third card.
			if (demo.goCheckThirdPanel.activeSelf) demo.goCheckThirdPanel.transform.Find("No").GetComponent<Button>().onClick.Invoke();
			if (demo.goGetThirdPanel.activeSelf) demo.goGetThirdPanel.transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
		}
		Assert.True(demo.goFinishPanel.activeSelf);

		var dealer = demo.ppDealer;
		for (int i = 0; i < 9; i++)
		{
			PrefabPlayer p = demo.playerList[i];
			Assert.True(p.isShow && p.isEnd);
			Assert.Equal(p.iNumCal > dealer.iNumCal ? enumWinType.Win : p.iNumCal < dealer.iNumCal ? enumWinType.Lose : enumWinType.Draw, p.enWin);
			Assert.StartsWith(p.enWin + " " + p.iNumSum, p.ps.pcp.textPlayer.text);
			if (p.enWin == enumWinType.Win) Assert.True(p.iMoney > start[i]);
			if (p.enWin == enumWinType.Lose) Assert.True(p.iMoney < start[i]);
		}
		// Money only moves between the players and the dealer: the table's total stays.
		Assert.Equal(start.Sum(), demo.playerList.Sum(p => p.iMoney));

		// "Finish" plays it again: a new table.
		demo.goFinishPanel.GetComponentInChildren<Button>().onClick.Invoke();
		Engine.Step(0.05f);
		Engine.Step(0.05f);
		Assert.NotSame(demo, Object.FindObjectOfType<DemoDeck>());
	}

	[Fact]
	public void O3_The_card_value_demo_values_the_picked_cards_and_tests_every_player_against_the_dealer()
	{
		SceneManager.LoadScene("CardValueDemo");
		Engine.Step(0.05f);
		var demo = Object.FindObjectOfType<TestCardValueDemo>();
		TestPrefabsPlayer dealer = demo.tppDealer, player = demo.tppPlayerList[0];
		void Pick(TestPrefabsCard card, int suit, int rank) { card.ddCardMain.value = suit; card.ddCardSub.value = rank; }

		Pick(dealer.tpcCard1, 0, 12);          // K spade
		Pick(dealer.tpcCard2, 0, 11);          // Q spade
		Pick(player.tpcCard1, 2, 3);           // 4 diamond
		Pick(player.tpcCard2, 0, 4);           // 5 spade
		Assert.Equal("0 Bod x2", dealer.textValue.text);
		Assert.Equal("Win 9 Pok", player.textValue.text);
		Assert.Equal(2 * 13 + 3, player.tpcCard1.pc.iNum);

		Pick(player.tpcCard3, 1, 0);           // A heart, counted with the toggle: 10 points, a bod below the dealer's
		player.tgThirdCard.isOn = true;
		Assert.Equal("Lose 0 Bod", player.textValue.text);
		player.tgThirdCard.isOn = false;
		Pick(dealer.tpcCard1, 3, 3);           // the dealer's new hand, 4 and 5 of clubs, tests every player again
		Pick(dealer.tpcCard2, 3, 4);
		Assert.Equal("9 Pok x2", dealer.textValue.text);
		Assert.Equal("Draw 9 Pok", player.textValue.text);

		demo.evClickAllRandom();
		foreach (var card in demo.tppPlayerList.Append(dealer).SelectMany(t => new[] { t.tpcCard1, t.tpcCard2, t.tpcCard3 }))
		{
			Assert.Equal(card.ddCardMain.value * 13 + card.ddCardSub.value, card.pc.iNum);
			Assert.Equal(card.ddCardSub.options[card.ddCardSub.value].text, card.ddCardSub.captionText.text);
		}
	}
}
