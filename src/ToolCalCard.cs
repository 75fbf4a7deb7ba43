using UnityEngine;

/// <summary>
/// Hand value and win test of the offline demo. The rules are PhoToolCalCard's: a seat's cards
/// and result are copied to a scratch PDPlayer, worked out there and copied back.
/// </summary>
public class ToolCalCard : MonoBehaviour {

    static PDPlayer pdDealer;
    static PDPlayer pdPlayer;

    public static void CalCard (PrefabPlayer pp) {
        PDPlayer pd = Scratch(ref pdPlayer);
        pd.iCardCount = pp.iCardCount;
        SetCard(pd.pdCard1, pp.pfCard1);
        SetCard(pd.pdCard2, pp.pfCard2);
        SetCard(pd.pdCard3, pp.pfCard3);
        pd.isCal = pp.isCal;
        pd.enType = pp.enType;
        pd.sType = pp.sType;
        pd.iNumCal = pp.iNumCal;
        pd.iNumSum = pp.iNumSum;
        pd.iMulti = pp.iMulti;

        PhoToolCalCard.CalCard(pd);

        pp.isCal = pd.isCal;
        pp.enType = pd.enType;
        pp.sType = pd.sType;
        pp.iNumCal = pd.iNumCal;
        pp.iNumSum = pd.iNumSum;
        pp.iMulti = pd.iMulti;
    }

    /// <summary>
    /// The dealer against itself is left as it is, as in PhoToolCalCard.
    /// </summary>
    public static void CalWin (PrefabPlayer ppDealer, PrefabPlayer pp) {
        PDPlayer pd = Scratch(ref pdPlayer);
        PDPlayer pdD = ppDealer == pp ? pd : Scratch(ref pdDealer);
        pdD.iNumCal = ppDealer.iNumCal;
        pd.iNumCal = pp.iNumCal;
        pd.enWin = pp.enWin;

        PhoToolCalCard.CalWin(pdD, pd);

        pp.enWin = pd.enWin;
    }

    static void SetCard (PDCard pdCard, PrefabCard pfCard) {
        pdCard.iNum = pfCard.iNum;
        pdCard.iNumMain = pfCard.iNumMain;
        pdCard.iNumSub = pfCard.iNumSub;
    }

    // Kept on an inactive object, so PDPlayer.Awake (which needs a table seat) never runs.
    static PDPlayer Scratch (ref PDPlayer pd) {
        if (pd == null) {
            GameObject go = new GameObject("ToolCalCard");
            go.SetActive(false);
            pd = go.AddComponent<PDPlayer>();
            pd.pdCard1 = go.AddComponent<PDCard>();
            pd.pdCard2 = go.AddComponent<PDCard>();
            pd.pdCard3 = go.AddComponent<PDCard>();
        }
        return pd;
    }
}
