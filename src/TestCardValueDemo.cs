/*
 * Sets up a test scene for card values. It builds the suit and rank choices once and passes them,
 * together with the dealer and the player list, to every TestPrefabsPlayer, labeling them "Dealer"
 * and "Player 1" onward. The two button handlers re-randomize either everyone or only the players,
 * leaving the dealer's cards unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestCardValueDemo : MonoBehaviour {

    public TestPrefabsPlayer tppDealer;
    public List<TestPrefabsPlayer> tppPlayerList;

    private Dropdown.OptionDataList OptionNumMain;
    private Dropdown.OptionDataList OptionNumSub;

    // Use this for initialization
    void Start () {
        initDropDownOption();

        // The dealer is passed itself as the dealer.
        tppDealer.Initial(tppDealer, tppPlayerList, "Dealer", OptionNumMain, OptionNumSub);
        for (int i = 0; i < tppPlayerList.Count; i++) {
            tppPlayerList[i].Initial(tppDealer, tppPlayerList, "Player " + (i + 1), OptionNumMain, OptionNumSub);
        }

	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// List order matches card numbers: suits ♠, ♥, ♦, ♣ sit at 0 to 3 for number / 13, and ranks A
    /// to K sit at 0 to 12 for number % 13. Rich text color tags show hearts and diamonds in red.
    /// </summary>
    void initDropDownOption () {
        OptionNumMain = new Dropdown.OptionDataList();

        OptionNumMain.options.Add(new Dropdown.OptionData("<color='black'>♠</color>"));
        OptionNumMain.options.Add(new Dropdown.OptionData("<color='red'>♥</color>"));
        OptionNumMain.options.Add(new Dropdown.OptionData("<color='red'>♦</color>"));
        OptionNumMain.options.Add(new Dropdown.OptionData("<color='black'>♣</color>"));

        OptionNumSub = new Dropdown.OptionDataList();

        OptionNumSub.options.Add(new Dropdown.OptionData("A"));
        OptionNumSub.options.Add(new Dropdown.OptionData("2"));
        OptionNumSub.options.Add(new Dropdown.OptionData("3"));
        OptionNumSub.options.Add(new Dropdown.OptionData("4"));
        OptionNumSub.options.Add(new Dropdown.OptionData("5"));
        OptionNumSub.options.Add(new Dropdown.OptionData("6"));
        OptionNumSub.options.Add(new Dropdown.OptionData("7"));
        OptionNumSub.options.Add(new Dropdown.OptionData("8"));
        OptionNumSub.options.Add(new Dropdown.OptionData("9"));
        OptionNumSub.options.Add(new Dropdown.OptionData("10"));
        OptionNumSub.options.Add(new Dropdown.OptionData("J"));
        OptionNumSub.options.Add(new Dropdown.OptionData("Q"));
        OptionNumSub.options.Add(new Dropdown.OptionData("K"));
    }

    public void evClickAllRandom () {
        tppDealer.RandomValue();
        foreach (TestPrefabsPlayer tpp in tppPlayerList) {
            tpp.RandomValue();
        }
    }

    public void evClickPlayerRandom () {
        foreach (TestPrefabsPlayer tpp in tppPlayerList) {
            tpp.RandomValue();
        }
    }
}
