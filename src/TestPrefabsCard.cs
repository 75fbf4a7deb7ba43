/*
 * Links a test card to two dropdowns for suit and rank, and converts in both directions between
 * the card's number and those choices.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestPrefabsCard : MonoBehaviour {

    public PrefabCard pc;
    public Dropdown ddCardMain;
    public Dropdown ddCardSub;

    public void Initial (Dropdown.OptionDataList odlMain, Dropdown.OptionDataList odlSub) {
        ddCardMain.options = odlMain.options;
        ddCardSub.options = odlSub.options;


        RandomValue();
    }

    public void RandomValue () {
        // The integer Range excludes 52, giving 0 to 51; for example, 40 sets suit 3 and rank 1.
        pc.iNum = Random.Range(0, 52);
        pc.iNumMain = pc.iNum / 13;
        pc.iNumSub = pc.iNum % 13;
        int iNumSub = pc.iNumSub;

        ddCardMain.value = pc.iNumMain;
        ddCardSub.value = iNumSub;
    }

    public void SetValue () {
        pc.iNumMain = ddCardMain.value;
        pc.iNumSub = ddCardSub.value;

        // Reverses the split: suit 1 and rank 11 give 24.
        pc.iNum = pc.iNumMain * 13 + pc.iNumSub;
    }
}
