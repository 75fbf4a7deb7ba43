/*
 * Manages a seat's three card slots: it greys all three together and animates one card being dealt
 * from the dealer's face position into its slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabCardPos : MonoBehaviour {

    
    public RectTransform rtfPos;
    public RectTransform rtfPos1;
    public RectTransform rtfPos2;
    public RectTransform rtfPos3;

    public PrefabCard pfCard1;
    public PrefabCard pfCard2;
    public PrefabCard pfCard3;

    public Text textPlayer;

    private Vector2 v2To;
    private Vector2 v2From;

    private PrefabCard pfCard;

    public void SetGreyCard () {
        pfCard1.SetGray();
        pfCard2.SetGray();
        pfCard3.SetGray();
    }

    public void AnimDealCard(PrefabPlayer ppDealer, PrefabPlayer ppPlayer, int iCard, float fDelay) {

        // Dealer face position in this card's slot space, found by adding the dealer's nested
        // anchors and subtracting this seat's and the card's own slot.
        Vector2 v2From = ppDealer.ps.rtfPos.anchoredPosition + ppDealer.ps.pcp.rtfPos.anchoredPosition + ppDealer.ps.pfp.rtfFace.anchoredPosition - ppPlayer.ps.rtfPos.anchoredPosition - rtfPos.anchoredPosition - (iCard == 2 ? rtfPos2 : iCard == 3 ? rtfPos3 : rtfPos1).anchoredPosition;

        // An iCard outside 1–3 keeps the card chosen on the previous call, and the offset above
        // then uses slot 1.
        switch (iCard) {
            case 1:
                pfCard = pfCard1;
                break;
            case 2:
                pfCard = pfCard2;
                break;
            case 3:
                pfCard = pfCard3;
                break;
        }


        pfCard.AnimSent(v2From, fDelay);
    }
}
