/// <summary>
/// States of the older table's round (PhoStateSync), in the order a round runs through them:
/// ToolPhoState.InStateRange compares them by value, and None..WaitForPlay are the pre-game ones.
/// Sent over the network as a byte.
/// </summary>
public enum EnumState : byte {
	None,
	WaitForPlay,
	OpenGroup,
	SetMoneyStart,
	WaitBet,
	SendBet,
	AnimBet,
	DealCardFirst,
	AnimCardFirst,
	WaitOpenCardFirst,
	OpenPokCard,
	CheckCardFirst,
	CheckStartPlayerFirst,
	CheckEndPlayerFirst,
	WaitDealCard3rd,
	DealCard3rd,
	AnimCard3rd,
	WaitOpenCard3rd,
	CheckDealerCheck3rd,
	WaitDealerCheck3rd,
	DealerCheck3rd,
	CheckCardSecond,
	CheckStartPlayerSecond,
	CheckEndPlayerSecond,
	WaitDealerDealCard3rd,
	DealerDealCard3rd,
	AnimDealerCard3rd,
	WaitDealerOpenCard3rd,
	CheckCardThird,
	CheckStartPlayerThird,
	CheckEndPlayerThird,
	// Entered after each CheckStartPlayer state; the round goes on to enNextState from here.
	DealerInComeOutCome,
	ToEndGame,
	SetMoneyEnd,
	WaitForNewTurn,
	// Not a state of the round: the prompt shown to seats that sit out a running round.
	WaitEnd,
	// Never a state: enBuffState starts here so the first real state is always entered.
	Buff = 255
}
