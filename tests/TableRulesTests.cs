using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The older table's rules: hand values and the win test (PhoToolCalCard, which ToolCalCard runs for
/// the demo), and the state ranges of its round (EnumState, ToolPhoState).
/// </summary>
public class TableRulesTests
{
	// The demo's card numbers: suit * 13 + rank, rank 0 = A ... 9 = 10, 10 = J, 11 = Q, 12 = K.
	static PrefabPlayer Demo(params int[] cards)
	{
		GameObject go = new GameObject("seat");
		PrefabPlayer pp = go.AddComponent<PrefabPlayer>();
		PrefabCard[] pc = { pp.pfCard1 = go.AddComponent<PrefabCard>(), pp.pfCard2 = go.AddComponent<PrefabCard>(), pp.pfCard3 = go.AddComponent<PrefabCard>() };
		for (int i = 0; i < cards.Length; i++) pc[i].SetCard(cards[i], null);
		pp.iCardCount = cards.Length;
		ToolCalCard.CalCard(pp);
		return pp;
	}

	static int C(int suit, int rank) { return suit * 13 + rank; }

	[Theory]
	[InlineData(enumCardType.Pok, 10090, 9, 1, 0, 0, 1, 7)]                 // A 8: Pok 9
	[InlineData(enumCardType.Pok, 10080, 8, 2, 0, 2, 0, 4)]                 // 3 5 one suit: Pok 8, two deng
	[InlineData(enumCardType.Bod, 0, 0, 1, 0, 9, 1, 12)]                    // 10 K: Bod
	[InlineData(enumCardType.None, 60, 6, 2, 0, 2, 1, 2)]                   // pair of 3: 6, two deng
	[InlineData(enumCardType.Tong, 9010, 1, 5, 0, 6, 1, 6, 2, 6)]           // 7 7 7: Tong, five deng
	[InlineData(enumCardType.Straight, 8054, 5, 4, 0, 3, 0, 4, 0, 5)]       // 4 5 6 one suit
	[InlineData(enumCardType.Sean, 7112, 0, 3, 0, 10, 1, 10, 2, 11)]        // J J Q
	[InlineData(enumCardType.Reang, 6042, 2, 3, 0, 2, 1, 3, 2, 4)]          // 3 4 5 mixed suits
	[InlineData(enumCardType.None, 20, 2, 1, 0, 1, 1, 4, 2, 4)]             // 2 5 5: a pair above a low card is no run
	[InlineData(enumCardType.None, 60, 6, 3, 0, 1, 0, 4, 0, 8)]             // 2 5 9 one suit: three deng
	[InlineData(enumCardType.Bod, -1, 0, 1, 0, 2, 1, 6, 2, 12)]             // 3 7 K: Bod
	public void Hand_value_type_and_multiplier(enumCardType type, int cal, int sum, int multi, params int[] suitRank)
	{
		int[] cards = new int[suitRank.Length / 2];
		for (int i = 0; i < cards.Length; i++) cards[i] = C(suitRank[2 * i], suitRank[2 * i + 1]);
		PrefabPlayer pp = Demo(cards);
		Assert.Equal(type, pp.enType);
		Assert.Equal(cal, pp.iNumCal);
		Assert.Equal(sum, pp.iNumSum);
		Assert.Equal(multi, pp.iMulti);
		Assert.True(pp.isCal);
	}

	[Fact]
	public void Win_test_compares_with_the_dealer_and_a_Pok_beats_any_three_cards()
	{
		PrefabPlayer dealer = Demo(C(0, 0), C(1, 3));                  // A 4: 5
		PrefabPlayer pok9 = Demo(C(1, 0), C(0, 7));
		PrefabPlayer five = Demo(C(2, 1), C(3, 2));                    // 2 3: 5
		PrefabPlayer run = Demo(C(0, 1), C(1, 2), C(2, 3));            // 2 3 4
		PrefabPlayer three = Demo(C(0, 0), C(1, 1), C(1, 12));         // A 2 K: 3
		foreach (PrefabPlayer pp in new[] { dealer, pok9, five, run, three }) ToolCalCard.CalWin(dealer, pp);
		Assert.Equal(enumWinType.None, dealer.enWin);
		Assert.Equal(enumWinType.Win, pok9.enWin);
		Assert.Equal(enumWinType.Draw, five.enWin);
		Assert.Equal(enumWinType.Win, run.enWin);
		Assert.Equal(enumWinType.Lose, three.enWin);
		ToolCalCard.CalWin(pok9, run);
		Assert.Equal(enumWinType.Lose, run.enWin);
	}

	// The older table's own seat and card numbers (PDCard.SetCard: suit i % 4, rank 1 + i / 4).
	[Fact]
	public void Older_table_seat_scores_its_own_card_numbers()
	{
		GameObject go = new GameObject("seat");
		go.SetActive(false);
		PDPlayer dealer = go.AddComponent<PDPlayer>(), pp = go.AddComponent<PDPlayer>();
		foreach (PDPlayer p in new[] { dealer, pp })
		{
			p.pdCard1 = go.AddComponent<PDCard>();
			p.pdCard2 = go.AddComponent<PDCard>();
			p.pdCard3 = go.AddComponent<PDCard>();
		}
		dealer.iCardCount = 2; dealer.pdCard1.SetCard(8, null); dealer.pdCard2.SetCard(12, null);
		pp.iCardCount = 3; pp.pdCard1.SetCard(20, null); pp.pdCard2.SetCard(21, null); pp.pdCard3.SetCard(22, null);
		PhoToolCalCard.CalCard(dealer);
		PhoToolCalCard.CalCard(pp);
		Assert.Equal(enumCardType.Pok, dealer.enType);
		Assert.Equal(2, dealer.iMulti);
		Assert.Equal(enumCardType.Tong, pp.enType);
		Assert.Equal(5, pp.iMulti);
		PhoToolCalCard.CalWin(dealer, pp);
		Assert.Equal(enumWinType.Lose, pp.enWin);
	}

	[Fact]
	public void Pre_game_range_is_None_to_WaitForPlay_and_the_state_travels_as_a_byte()
	{
		foreach (EnumState s in Enum.GetValues(typeof(EnumState)))
			Assert.Equal(s == EnumState.None || s == EnumState.WaitForPlay, ToolPhoState.InStateRange(s, EnumState.None, EnumState.WaitForPlay));
		Assert.True(ToolPhoState.InStateRange(EnumState.CheckCardSecond, EnumState.WaitBet, EnumState.ToEndGame));
		Assert.False(ToolPhoState.InStateRange(EnumState.Buff, EnumState.None, EnumState.WaitEnd));
		// PhoStateSync reads the state back from the stream as a boxed byte.
		object wire = (byte)EnumState.WaitDealerDealCard3rd;
		Assert.Equal(EnumState.WaitDealerDealCard3rd, (EnumState)wire);
		Assert.True(ToolPhoState.InSitPlay(EnumPlayType.ShowCard));
		Assert.False(ToolPhoState.InSitPlay(EnumPlayType.Wait));
		Assert.True(ToolPhoState.InSitSeat(EnumPlayType.Wait));
		Assert.False(ToolPhoState.InSitSeat((EnumPlayType)0));
	}
}
