/// <summary>
/// Kind of a hand and result against the dealer, for the older table and the demos. Sent over
/// the network as a byte.
/// </summary>
public enum enumCardType : byte {
	None,
	Pok,
	Tong,
	Straight,
	Sean,
	Reang,
	Bod
}

public enum enumWinType : byte {
	None,
	Win,
	Lose,
	Draw
}
