using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// The table ("_PokdengGame", loaded over the lobby when a room is created or joined), played on Host processes (one
/// per player) against the server stand-in: entering and seats, a settled round, peeling, bets, chat, autoplay, a
/// disconnected player's bot and return, the dealer queue, leaving, and the kicks for money and for a stalled game.
/// </summary>
public class TableTests : IClassFixture<Server>
{
	static int count;
	static readonly Dictionary<Player, string> ids = new Dictionary<Player, string>(), names = new Dictionary<Player, string>();
	readonly ITestOutputHelper output;

	public TableTests(Server server, ITestOutputHelper output) { this.output = output; }

	// ---- players and tables

	// A new player: Facebook sign-in, the register panel with PIN 1234, then the lobby. Display names are the title's
	// own (one account each), so each gets a number.
	static Player SignUp(string name)
	{
		int n = Interlocked.Increment(ref count);
		string id = "tb" + Environment.ProcessId + "x" + n;
		name += n;
		var p = new Player("_MainMenu", id, name);
		Until(p, "buttons", "FacebookLogin", l => !l.Contains("not interactable"));
		p.Touch("click FacebookLogin");
		Until(p, "buttons", "Register/Email");
		p.Touch("type Email " + id + "@example.com");
		p.Touch("type Password 1234");
		p.Touch("type ConfirmPassword 1234");
		p.Touch("type Telephone 0812345678");
		p.Touch("click SignUp");
		p.WaitText("Player/Money");
		lock (ids) { ids[p] = id; names[p] = name; }
		return p;
	}

	static Player[] SignUp(params string[] names)
	{
		var players = new Player[names.Length];
		Parallel.For(0, names.Length, i => players[i] = SignUp(names[i]));
		return players;
	}

	// The dealer creates a room (timer toggle 0: 5 s, 2: cards open at once; an optional VIP bet range), the others
	// find it by its number and join; returns the room number.
	static string Table(Player dealer, IEnumerable<Player> players, int timer, int vipMin = 0, int vipMax = 0)
	{
		dealer.Touch("click OpenCreateRoom");
		Until(dealer, "buttons", "CreateRoomButton");
		if (vipMin > 0)
		{
			dealer.Touch("click BetTier");
			dealer.Touch("type VipMin " + vipMin);
			dealer.Touch("type VipMax " + vipMax);
			dealer.Touch("click TierVIP");
		}
		dealer.Touch("click TimeToggle(Clone)#" + timer);
		dealer.Touch("type RoomName table" + Interlocked.Increment(ref count));
		dealer.Touch("click CreateRoomButton");
		string number = new string(dealer.WaitText("RoomNumber").Split(':')[1].Where(char.IsDigit).Take(4).ToArray());
		int seated = 1;
		Ready(dealer);
		WaitHands(dealer, seated);
		// One after the other, as people come in: each sits before the next one arrives.
		foreach (Player p in players)
		{
			Join(p, number);
			WaitHands(dealer, ++seated);
		}
		return number;
	}

	static void Join(Player p, string number)
	{
		p.Touch("type RoomFilter " + number);
		Until(p, "buttons", "RoomItem");
		p.Touch("click RoomItem(Clone)");
		Ready(p);
	}

	// The table takes touches once the player's seat is made (StartGame.table).
	static void Ready(Player p)
	{
		Until(p, "buttons", "HistoryButton", l => !l.Contains("not interactable"));
	}

	// Repeats a touch until one of its lines holds the word (and passes the test); returns that line.
	static string Until(Player p, string touch, string word, Func<string, bool> test = null, double seconds = 30)
	{
		return p.Until(touch, word, test, seconds);
	}

	static List<string> Log(Player p)
	{
		lock (p.Log) return p.Log.Where(l => l != null).ToList();
	}

	// Waits until the game logged a line holding the text, after the first `skip` such lines.
	static string WaitLog(Player p, string text, double seconds = 60, int skip = 0)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (true)
		{
			string line = Log(p).Where(l => l.Contains(text)).Skip(skip).FirstOrDefault();
			if (line != null) return line;
			if (DateTime.UtcNow > end) throw new TimeoutException("no log holds " + text + "\n" + string.Join("\n", Log(p).TakeLast(40)));
			p.Touch("wait 0.2");
		}
	}

	static int Logged(Player p, string text) { return Log(p).Count(l => l.Contains(text)); }

	static bool Shows(Player p, string touch, string word) { return p.Touch(touch).Any(l => l.Contains(word)); }

	// The round's report (CloseRoom), as the game logged it on receiving the history.
	static JObject Report(Player p, int round)
	{
		return JObject.Parse(WaitLog(p, "\"game_id\"", 90, round).Substring("[Log] ".Length));
	}

	static void Quit(params Player[] players)
	{
		foreach (Player p in players) p.Dispose();
	}

	// The hands at the table as this player sees them, in the order of their objects (and of their Avatar buttons):
	// the text lines of each, its owner's name first.
	static List<List<string>> Hands(Player p)
	{
		var hands = new List<List<string>>();
		foreach (string line in p.Touch("texts [Online]"))
		{
			if (line.Contains("/Name: ")) hands.Add(new List<string>());
			if (hands.Count > 0) hands[hands.Count - 1].Add(line);
		}
		return hands;
	}

	// The index of a player's hand (1: main, 2: sub-hand) among the hands, or -1.
	static int HandIndex(Player p, string name, int hand)
	{
		return Hands(p).FindIndex(h => h[0].EndsWith("Name: " + name) && h.Any(l => l.Contains("/SubHand: ") && l.EndsWith("\\n" + hand)));
	}

	static void WaitHands(Player p, int count, double seconds = 30)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (Hands(p).Count != count)
		{
			if (DateTime.UtcNow > end) throw new TimeoutException(count + " hands expected:\n" + string.Join("\n", p.Touch("texts [Online]")));
			p.Touch("wait 0.3");
		}
	}

	// ---- jobs

	// T1, T2: the first player is the dealer at seat 9 and can't add a hand; the others sit and add a sub-hand; when the
	// ten seats are taken a newcomer is refused; a sub-hand is removed again (at once, or marked until the round ends).
	[Fact]
	public void Players_enter_take_sub_hands_until_the_table_is_full_and_a_newcomer_is_refused()
	{
		Player[] all = SignUp("Dealer", "Player1", "Player2", "Player3", "Player4", "Player5", "Latecomer");
		Player dealer = all[0], late = all[6];
		Player[] seated = all.Skip(1).Take(5).ToArray();
		try
		{
			string number = Table(dealer, seated, 2);
			Assert.Contains("เจ้า", Until(dealer, "texts SubHand", "SubHand"));
			Assert.Contains("(not interactable)", Until(dealer, "buttons", "EmptySeat", null, 30));
			foreach (Player p in seated.Take(4))
			{
				Until(p, "buttons", "EmptySeat", l => !l.Contains("not interactable"), 60);
				p.Touch("click EmptySeat(Clone)");
				Until(p, "texts SubHand", "ขา</size>\\n2");
			}
			WaitHands(dealer, 10);

			late.Touch("type RoomFilter " + number);
			Until(late, "buttons", "RoomItem");
			late.Touch("click RoomItem(Clone)");
			Assert.Contains("Sorry, room is full", late.WaitText("ErrorMessage"));
			late.Touch("click ErrorButton");
			late.WaitText("Player/Money");

			Player p1 = seated[0];
			int index = HandIndex(p1, names[p1], 2);
			Assert.True(index >= 0);
			p1.Touch("click Avatar#" + index);
			WaitHands(dealer, 9, 90);
			Assert.Equal(-1, HandIndex(p1, names[p1], 2));
			Assert.True(HandIndex(p1, names[p1], 1) >= 0);
		}
		finally { Quit(all); }
	}

	// Clicks every yes/no button of the question windows that is live now; returns the names clicked.
	static List<string> Answer(Player p, Func<int, bool> yes)
	{
		var clicked = new List<string>();
		foreach (string line in p.Touch("buttons").Where(l => l.Contains("/Buttons/") && !l.Contains("not interactable")))
		{
			string name = line.Substring(line.LastIndexOf('/') + 1);
			int window = name[name.Length - 1] - '0';
			if (name.StartsWith("Yes") == yes(window) && !clicked.Any(c => c.EndsWith(window.ToString())))
			{
				p.Touch("click " + name);
				clicked.Add(name);
			}
		}
		return clicked;
	}

	// T3, T2, T6, T7, T13: a round with a dealer and a player with a sub-hand, to the end: each of the player's
	// questions answered (first hand draws, second stands), the dealer's test of the three-card hands and draw taken;
	// then every client shows the same settled money, the report's cards follow the answers, and both histories.
	[Fact]
	public void A_round_is_played_to_the_end_and_settled_on_every_client()
	{
		Player[] both = SignUp("Dealer", "Player");
		Player dealer = both[0], player = both[1];
		try
		{
			Table(dealer, new[] { player }, 2);
			Until(player, "buttons", "EmptySeat", l => !l.Contains("not interactable"), 60);
			player.Touch("click EmptySeat(Clone)");
			WaitHands(dealer, 3);
			// The bet of the next rounds, chosen in the queue (T4).
			player.Touch("click QueueAdd");
			player.Touch("click QueueAdd");
			player.Touch("click QueueAdd");
			player.Touch("click QueueMinus");
			Assert.EndsWith(": 30", Until(player, "texts QueueValue", "QueueValue"));
			WaitLog(dealer, "found hand: 3", 90);
			int round = Logged(dealer, "\"game_id\"");

			var answered = new List<string>();
			bool dealerDrew = false;
			var end = DateTime.UtcNow.AddSeconds(120);
			while (Logged(dealer, "\"game_id\"") == round)
			{
				Assert.True(DateTime.UtcNow < end, "the round did not end");
				if (Log(player).Any(l => l.Contains("to: CallCard"))) answered.AddRange(Answer(player, w => w == 0));
				if (Shows(dealer, "texts Window0", "ตรวจ 3 ใบ")) Answer(dealer, w => true);
				if (Shows(dealer, "texts Window0", "จะขอไพ่เพิ่ม")) dealerDrew |= Answer(dealer, w => true).Count > 0;
				dealer.Touch("wait 0.3");
			}

			JObject report = Report(dealer, round);
			Assert.Equal(report.ToString(), Report(player, round).ToString());
			var hands = report["player"].ToDictionary(h => (string)h["playfab_id"] + "_" + (int)h["hand"]);
			string playerId = hands.Keys.First(k => k.EndsWith("_2")).Split('_')[0];
			string dealerId = hands.Keys.First(k => !k.StartsWith(playerId)).Split('_')[0];
			if (answered.Contains("Yes0")) Assert.True((int)hands[playerId + "_1"]["card_3"] >= 0);
			if (answered.Contains("No1")) Assert.Equal(-2, (int)hands[playerId + "_2"]["card_3"]);
			if (dealerDrew) Assert.True((int)hands[dealerId + "_1"]["card_3"] >= 0);
			Assert.Equal(3000, (int)hands[playerId + "_1"]["bet"]);
			Assert.Equal(3000, (int)hands[playerId + "_2"]["bet"]);
			output.WriteLine("player answered: " + string.Join(",", answered) + "; dealer drew: " + dealerDrew + "; dealer tested three cards: "
				+ Log(dealer).Any(l => l.Contains("to: Test3Card")) + "\n" + report);

			// The settled balances on every client's hands, and each player's own line in the history.
			foreach (Player p in both)
			{
				WaitLog(p, "to: NextGame", 30, round);
				foreach (var (name, id) in new[] { (names[dealer], dealerId), (names[player], playerId) })
				{
					string money = "Money: " + ((int)hands[id + "_1"]["balance"] / 100f).ToString("N0");
					var until = DateTime.UtcNow.AddSeconds(10);
					while (!Hands(p).Any(h => h[0].EndsWith("Name: " + name) && h.Any(l => l.EndsWith(money))))
					{
						Assert.True(DateTime.UtcNow < until, name + " " + money + " not shown:\n" + string.Join("\n", p.Touch("texts [Online]")));
						p.Touch("wait 0.2");
					}
				}
				p.Touch("click HistoryButton");
				string id2 = p == dealer ? dealerId : playerId;
				string total = (hands.Values.Where(h => (string)h["playfab_id"] == id2).Sum(h => (int)h["money"]) / 100f).ToString("N2");
				Until(p, "texts Entries", "/Money: " + total);
				p.Touch("click HistoryClose");
			}
		}
		finally { Quit(both); }
	}

	// T3, T13 in this process: a deal call that can't reach the server ends its job (the deal then falls back to
	// WhoPok); a state manager on a state it doesn't hold skips the update; the history past MaxHistory drops the
	// oldest round, not the newest.
	[Fact]
	public void A_failed_deal_ends_an_unknown_state_is_skipped_and_the_history_keeps_the_newest_rounds()
	{
		var job = new Pokdeng.deal_job();
		Server.Unreachable(() =>
		{
			job.Start("DealCardOne", new Pokdeng.dealcardone_input());
			Assert.True(UnityEngine.Engine.RunUntil(() => job.IsDone, 10));
		});

		var go = new UnityEngine.GameObject("MainGame");
		go.SetActive(false);
		go.AddComponent<MyGameState>().Name = "Idle";
		go.AddComponent<GameStateManager>().Start();
		go.GetComponent<GameStateManager>().FixedUpdate();
		Pokdeng.PokdengMain.Singleton = go.AddComponent<Pokdeng.PokdengMain>();
		Pokdeng.PokdengMain.Singleton.MaxHistory = 2;
		foreach (string id in new[] { "g1", "g2", "g3", "g4" }) new Pokdeng.SS_CloseGame().AddHistory("{\"game_id\":\"" + id + "\",\"player\":[]}");
		Assert.Equal(new[] { "g3", "g4" }, Pokdeng.PokdengMain.Singleton.result.Keys);
		Pokdeng.PokdengMain.Singleton = null;
		UnityEngine.Object.DestroyImmediate(go);
	}

	// T13: a player's graph labels sum each round's hands, whichever of the hands played in it.
	[Fact]
	public void History_graph_labels_sum_each_round()
	{
		StartGame.Setting.DrawLineResult At(float x, float money) => new StartGame.Setting.DrawLineResult { point = new UnityEngine.Vector3(x, 0, 0), money = money };
		var merged = StartGame.Setting.DrawLineResult.Merge(new List<StartGame.Setting.DrawLineResult> { At(10, 20), At(30, -20) },
			new List<StartGame.Setting.DrawLineResult> { At(30, 5), At(50, 7) });
		Assert.Equal(new[] { 20f, -15f, 7f }, merged.OrderBy(r => r.point.x).Select(r => r.money));
	}

	// The player's PlayFab id, as the table logged it for the player's own hand (PokdengHand.GetCurrentHandValue).
	static string PlayFabId(Player p)
	{
		string line = WaitLog(p, "pfid: ");
		return line.Substring(line.IndexOf("pfid: ") + 6).Split('_')[0];
	}

	static string HandLine(Player p, string name, int hand, string part)
	{
		var h = Hands(p).FirstOrDefault(x => x[0].EndsWith("Name: " + name) && x.Any(l => l.Contains("/SubHand: ") && (hand == 0 ? l.EndsWith("เจ้า") : l.EndsWith("\\n" + hand))));
		return h == null ? null : h.FirstOrDefault(l => l.Contains(part));
	}

	// T5, T4, T12: in a room whose cards open after 5 s (plus the base 5 s), the player peels the second card by
	// dragging it up and sees it at once, while the dealer's opens only when the time is out; the queued bet becomes the
	// round's bet and is changed while betting, and is what the round settles; a chat line reaches everyone. T1: a
	// newcomer while the player is asked for a third card sees no score on the dealer's hand, whose cards are down.
	[Fact]
	public void The_player_peels_bets_and_chats()
	{
		Player[] all = SignUp("Dealer", "Player", "Newcomer");
		Player dealer = all[0], player = all[1], newcomer = all[2];
		try
		{
			string number = Table(dealer, new[] { player }, 0);
			player.Touch("type ChatInput hello table");
			player.Touch("click ChatSend");
			Assert.Contains("hello table", Until(dealer, "texts Chat/Lines", names[player]));
			dealer.Touch("type ChatInput hi");
			dealer.Touch("click ChatSend");
			Assert.Contains("hi", Until(player, "texts Chat/Lines", names[dealer]));

			// The first round: the bet raised while betting, then the peel (the player drags the second card up; the
			// dealer leaves it to the time-out), then the questions answered at once.
			WaitLog(player, "to: Bet");
			int round = Logged(dealer, "\"game_id\"");
			Assert.EndsWith(": 10", Until(player, "texts BetValue", "BetValue"));
			player.Touch("click BetAdd");
			player.Touch("click BetAdd");
			player.Touch("click BetMinus");
			Assert.EndsWith(": 20", Until(player, "texts BetValue", "BetValue"));
			Assert.EndsWith("/Chips/BetChips(Clone)/Text: 20", Until(dealer, "texts BetChips", "BetChips", null, 30));

			WaitLog(player, "to: ViewDealCard");
			player.Touch("wait 1.8");
			var dragged = DateTime.UtcNow;
			player.Touch("drag Peel 0 600");
			Until(player, "texts Score", "Score", l => HandLine(player, names[player], 1, "/Score/Text:") != null, 5);
			Assert.True(DateTime.UtcNow - dragged < TimeSpan.FromSeconds(5));
			Assert.Null(HandLine(dealer, names[dealer], 0, "/Score/Text:"));
			Until(dealer, "texts Score", "Score", l => HandLine(dealer, names[dealer], 0, "/Score/Text:") != null, 20);
			Assert.True(DateTime.UtcNow - dragged > TimeSpan.FromSeconds(6));

			// The newcomer comes in once the player is asked (a dealer's pok ends the round without asking).
			while (Logged(player, "to: CallCard") == 0 && Logged(dealer, "\"game_id\"") == round) player.Touch("wait 0.3");
			if (Logged(dealer, "\"game_id\"") == round)
			{
				Join(newcomer, number);
				newcomer.Touch("wait 3");
				Assert.Null(HandLine(newcomer, names[dealer], 0, "/Score/Text:"));
			}
			while (Logged(dealer, "\"game_id\"") == round)
			{
				Answer(player, w => false);
				Answer(dealer, w => false);
				dealer.Touch("wait 0.5");
			}
			JObject report = Report(dealer, round);
			output.WriteLine(report.ToString());
			Assert.Contains(report["player"], h => (string)h["playfab_id"] == PlayFabId(player) && (int)h["bet"] == 2000);
		}
		finally { Quit(all); }
	}

	// The Host process of a player's device (to drop or freeze it as a lost connection or a hung device would).
	static Process Device(Player p)
	{
		return (Process)typeof(Player).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);
	}

	static void Signal(Player p, string signal)
	{
		Process.Start("kill", "-" + signal + " " + Device(p).Id).WaitForExit();
	}

	// Until the round of the given report index ends, the dealer (and the others) answer every question with no.
	static JObject Finish(Player dealer, int round, params Player[] others)
	{
		var end = DateTime.UtcNow.AddSeconds(150);
		while (Logged(dealer, "\"game_id\"") == round)
		{
			Assert.True(DateTime.UtcNow < end, "the round did not end");
			foreach (Player p in others) Answer(p, w => false);
			Answer(dealer, w => false);
			dealer.Touch("wait 0.3");
		}
		return Report(dealer, round);
	}

	// T8, T10, T5: the player's autoplay (draw on 6 or less, play on when disconnected) decides the third card; then
	// the player's device drops during a round: the hand is marked, the bot plays it, it stays after the round, and the
	// player signs in again, rejoins the room and takes the hand back; a drop while peeling a third card holds no one up;
	// the app sent to the background leaves the room.
	[Fact]
	public void Autoplay_decides_plays_on_for_a_dropped_player_who_comes_back()
	{
		Player[] both = SignUp("Dealer", "Player");
		Player dealer = both[0], player = both[1], back = null;
		try
		{
			string number = Table(dealer, new[] { player }, 2);
			Until(player, "buttons", "AutoplayButton", l => !l.Contains("not interactable"));
			player.Touch("click AutoplayButton");
			Until(player, "texts setting1", "setting1");
			player.Touch("click setting1#3");
			player.Touch("click setting2#3");
			player.Touch("click DCPlay");
			player.Touch("click AutoplayStart");
			Until(player, "texts AutoplayOn", "ออโต้");

			// A whole round after the settings: the drawn card follows them.
			WaitLog(player, "to: Bet", 90, Logged(player, "to: Bet"));
			int round = Logged(dealer, "\"game_id\""), dealt = Logged(player, "pfid: "), seen = Log(player).Count;
			var two = JObject.Parse(WaitLog(player, "pfid: ", 60, dealt).Split(new[] { ' ' }, 4)[3]);
			JObject report = Finish(dealer, round);
			var hand = report["player"].First(h => (string)h["playfab_id"] == PlayFabId(player));
			// (A round without questions, a dealer's pok, draws nothing.)
			bool asked = Log(player).Skip(seen).Any(l => l.Contains("to: CallCard"));
			bool draw = asked && (string)two["type"] != "pok" && (int)two["score"] <= 6;
			output.WriteLine("two cards: " + two + " asked: " + asked + " drew: " + ((int)hand["card_3"] >= 0));
			Assert.Equal(draw, (int)hand["card_3"] >= 0);

			// The device drops while betting; the dealer's table marks the hand and the bot plays it.
			WaitLog(player, "to: Bet", 90, Logged(player, "to: Bet"));
			round = Logged(dealer, "\"game_id\"");
			Device(player).Kill();
			Until(dealer, "texts Disconnected", "หลุด");
			report = Finish(dealer, round);
			Assert.Contains(report["player"], h => (string)h["playfab_id"] == PlayFabId(player) && (int)h["card_2"] >= 0);
			WaitLog(dealer, "to: NextGame", 30, round);
			dealer.Touch("wait 2");
			Assert.NotNull(HandLine(dealer, names[player], 1, "Disconnected"));

			// Back: the same identity signs in with its PIN and rejoins; the hand is the player's again.
			back = new Player("_MainMenu", ids[player], names[player]);
			Until(back, "buttons", "FacebookLogin", l => !l.Contains("not interactable"));
			back.Touch("click FacebookLogin");
			Until(back, "buttons", "Login/PIN");
			back.Touch("type PIN 1234");
			back.WaitText("Player/Money");
			Join(back, number);
			Assert.True(HandIndex(back, names[player], 1) >= 0);
			var end = DateTime.UtcNow.AddSeconds(20);
			while (HandLine(dealer, names[player], 1, "Disconnected") != null)
			{
				Assert.True(DateTime.UtcNow < end, "the hand stayed marked");
				dealer.Touch("wait 0.3");
			}

			// Dropped again while peeling a drawn third card: the dealer's table takes the hand as viewed at once,
			// not at the view's time-out (17 s).
			seen = Log(back).Count;
			end = DateTime.UtcNow.AddSeconds(240);
			while (!Log(back).Skip(seen).Any(l => l.Contains(" get: ")) || !Log(back).Skip(seen).Any(l => l.Contains("to: ViewCallCard")))
			{
				Assert.True(DateTime.UtcNow < end, "no third card drawn");
				if (Log(back).Skip(seen).Any(l => l.Contains("to: NextGame"))) seen = Log(back).Count;
				Answer(back, w => true);
				Answer(dealer, w => false);
				back.Touch("wait 0.2");
			}
			int viewed = Logged(dealer, "from: ViewCallCard");
			var dropped = DateTime.UtcNow;
			Device(back).Kill();
			WaitLog(dealer, "from: ViewCallCard", 30, viewed);
			Assert.True(DateTime.UtcNow - dropped < TimeSpan.FromSeconds(8));

			dealer.Touch("pause true");
			Assert.Contains("ไม่เสถียร", dealer.WaitText("ErrorMessage", 30));
		}
		finally { Quit(both); if (back != null) Quit(back); }
	}

	// T11, T9: a player asks to be the dealer (NewDealerWindow), the dealer sees the request and quits dealing; at the
	// end of the round the seats are swapped (as the new dealer's table shows them: the game's reset RPC can overtake
	// the seat's update on the other tables). The old dealer, now a player, leaves when the round ends; then the new
	// dealer leaves, which closes the game for the one left.
	[Fact]
	public void The_dealer_hands_over_then_players_leave_and_the_dealer_leaving_closes_the_game()
	{
		Player[] all = SignUp("Dealer", "Player", "Other");
		Player dealer = all[0], player = all[1], other = all[2];
		try
		{
			Table(dealer, new[] { player, other }, 2);
			player.Touch("click BeDealer");
			player.Touch("click NewDealerYes");
			Assert.Contains(names[player], Until(dealer, "texts RequestDealer", "RequestDealer"));
			Until(dealer, "buttons", "QuitDealer");
			dealer.Touch("click QuitDealer");
			var end = DateTime.UtcNow.AddSeconds(150);
			while (HandLine(player, names[player], 0, "SubHand") == null || HandLine(player, names[dealer], 1, "SubHand") == null)
			{
				Assert.True(DateTime.UtcNow < end, "no hand-over:\n" + string.Join("\n", player.Touch("texts [Online]")));
				foreach (Player p in all) Answer(p, w => false);
				player.Touch("wait 0.3");
			}

			dealer.Touch("click Quit");
			dealer.WaitText("Player/Money", 120);
			WaitHands(other, 2);

			player.Touch("click Quit");
			Assert.Contains("ห้องปิดตัวลง", other.WaitText("NoticeMessage", 120));
			other.WaitText("Player/Money");
			player.WaitText("Player/Money");
		}
		finally { Quit(all); }
	}

	// T14, T2: in a VIP room of 2,000 to 200 a hand needs 10,000 (five times the lowest bet) and the dealer 9,000 (45
	// times the highest): the player can't add a hand (ten times the bet), and after the first round that is not a
	// draw the loser can't pay for the next and is sent out (a dealer sent out closes the game).
	[Fact]
	public void Between_rounds_a_player_who_cannot_pay_is_sent_out()
	{
		Player[] both = SignUp("Dealer", "Player");
		Player dealer = both[0], player = both[1];
		try
		{
			Table(dealer, new[] { player }, 2, 2000, 200);
			player.Touch("wait 8");
			Assert.All(player.Touch("buttons").Where(l => l.Contains("EmptySeat")), l => Assert.Contains("not interactable", l));
			for (int round = 0; ; round++)
			{
				JObject report = Finish(dealer, round);
				int balance(Player p) => (int)report["player"].First(h => (string)h["playfab_id"] == PlayFabId(p))["balance"];
				output.WriteLine(report.ToString());
				if (balance(player) < 1000000)
				{
					Assert.Contains("มีเงินไม่พอในการเล่น", player.WaitText("NoticeMessage", 60));
					player.WaitText("Player/Money", 60);
					WaitHands(dealer, 1, 30);
					break;
				}
				if (balance(dealer) < 900000)
				{
					Assert.Contains("มีเงินไม่พอในการเล่น", dealer.WaitText("NoticeMessage", 60));
					Assert.Contains("ห้องปิดตัวลง", player.WaitText("NoticeMessage", 60));
					break;
				}
				Assert.True(round < 3, "only draws");
			}
		}
		finally { Quit(both); }
	}

	// T15: the master's device hangs in the middle of a round (the process is stopped): 120 s after the game's last
	// step the other player is disconnected and sent back to the menu.
	[Fact]
	public void A_table_stalled_for_two_minutes_sends_its_players_out()
	{
		Player[] both = SignUp("Dealer", "Player");
		Player dealer = both[0], player = both[1];
		try
		{
			Table(dealer, new[] { player }, 2);
			WaitLog(player, "to: Bet", 60);
			Signal(dealer, "STOP");
			var stopped = DateTime.UtcNow;
			Assert.Contains("ไม่เสถียร", player.WaitText("ErrorMessage", 150));
			Assert.True(DateTime.UtcNow - stopped > TimeSpan.FromSeconds(100));
			player.Touch("click ErrorButton");
			player.WaitText("Lobby/Canvas/Version");
		}
		finally
		{
			Signal(dealer, "CONT");
			Quit(both);
		}
	}
}
