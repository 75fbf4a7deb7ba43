using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One seat of the card value demo: three cards picked from dropdowns (the third counts when
/// tgThirdCard is on), scored by ToolCalCard and tested against the dealer's seat.
/// </summary>
public class TestPrefabsPlayer : MonoBehaviour {

    public PrefabPlayer pp;
    public TestPrefabsCard tpcCard1;
    public TestPrefabsCard tpcCard2;
    public TestPrefabsCard tpcCard3;
    public Toggle tgThirdCard;
    public Text textTitle;
    public Text textValue;

    private TestPrefabsPlayer tppDealer;
    private List<TestPrefabsPlayer> tppPlayerList;

    public void Initial (TestPrefabsPlayer dealer, List<TestPrefabsPlayer> playerList, string title, Dropdown.OptionDataList odlMain, Dropdown.OptionDataList odlSub) {
        tppDealer = dealer;
        tppPlayerList = playerList;
        textTitle.text = title;

        pp.pfCard1 = tpcCard1.pc;
        pp.pfCard2 = tpcCard2.pc;
        pp.pfCard3 = tpcCard3.pc;

        tpcCard1.Initial(odlMain, odlSub);
        tpcCard2.Initial(odlMain, odlSub);
        tpcCard3.Initial(odlMain, odlSub);
        ShowValue();
    }

    public void RandomValue () {
        tpcCard1.RandomValue();
        tpcCard2.RandomValue();
        tpcCard3.RandomValue();
        ShowValue();
    }

    /// <summary>
    /// Also for the third card toggle and, after TestPrefabsCard.SetValue, the dropdowns. A new
    /// dealer hand tests every player again.
    /// </summary>
    public void ShowValue () {
        if (tppDealer == null) {
            return;
        }
        pp.iCardCount = tgThirdCard.isOn ? 3 : 2;
        ToolCalCard.CalCard(pp);
        ShowWin();
        if (this == tppDealer) {
            foreach (TestPrefabsPlayer tpp in tppPlayerList) {
                if (tpp.tppDealer != null) {
                    tpp.ShowWin();
                }
            }
        }
    }

    void ShowWin () {
        pp.enWin = enumWinType.None;
        ToolCalCard.CalWin(tppDealer.pp, pp);
        string sWin = pp.enWin != enumWinType.None ? pp.enWin + " " : string.Empty;
        string sType = pp.enType != enumCardType.None ? " " + pp.enType : string.Empty;
        textValue.text = sWin + pp.iNumSum + sType + (pp.iMulti > 1 ? " x" + pp.iMulti : string.Empty);
    }
}
