/*
 * Deals one card by computing the dealer's position relative to the player's card area, then
 * animating the card from there to its slot anchor.
 */
using UnityEngine;

public class PDPosCard : MonoBehaviour {

	// Item Postion
	public RectTransform rtfPos;
	public RectTransform rtfPos1, rtfPos2, rtfPos3;
	
	// Card Prefab
	public PDCard pdCard1;
	public PDCard pdCard2;
	public PDCard pdCard3;


	private Vector2 v2To, v2From, v2CardPos, v2Dealer, v2Player;
	private PDCard pdCard;

	/// <summary>
	/// Each anchor is divided by its seat scale, and the player's seat and card-area offsets are
	/// added. The difference is the start point: dealer (0,300) at scale 1 and a player total of
	/// (200,-100) start the card at (-200,400).
	/// </summary>
	public void AnimDealCard( PDPlayer ppDealer, PDPlayer ppPlayer, int iCard, float fDelay )
	{
		// iCard must be 1, 2 or 3; it sets the player's card count and picks the matching card and
		// slot.
		switch(iCard)
		{
		case 1:
			ppPlayer.iCardCount = 1;
			pdCard = ppPlayer.ps.pc.pdCard1;
			v2CardPos = ppPlayer.ps.pc.rtfPos1.anchoredPosition;
			break;
		case 2:
			ppPlayer.iCardCount = 2;
			pdCard = ppPlayer.ps.pc.pdCard2;
			v2CardPos = ppPlayer.ps.pc.rtfPos2.anchoredPosition;
			break;
		case 3:
			ppPlayer.iCardCount = 3;
			pdCard = ppPlayer.ps.pc.pdCard3;
			v2CardPos = ppPlayer.ps.pc.rtfPos3.anchoredPosition;
			break;
		}

		//### Caculate Pos From ##################################################
		// Set Dealer Position
		v2Dealer = ppDealer.ps.rtfPos.anchoredPosition / ppDealer.ps.rtfPos.localScale.x;

		// Set Player Position
		v2Player = (	ppPlayer.ps.rtfPos.anchoredPosition / ppPlayer.ps.rtfPos.localScale.x ) +
					(	ppPlayer.ps.rtfSit.anchoredPosition + ppPlayer.ps.pc.rtfPos.anchoredPosition );

		// Caculate From pos
		v2From = v2Dealer - v2Player;

		//### Caculate Pos To ##################################################
		v2To = v2CardPos;
		
		// Anim Pos
		pdCard.AnimSent(v2From, v2To, fDelay);

	}
}
