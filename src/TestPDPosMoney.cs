/*
 * Test tool that places the bet-money object part of the way toward a target while fPerDistance is
 * tuned at run time. Awake works out the target once from the enPosType chosen there.
 */
using UnityEngine;

public class TestPDPosMoney : MonoBehaviour
{
    public enum enumPosType
    {
        PosFace,
        PosMoney,
    }
    public enumPosType enPosType;
    public PDPosition pd;

    public RectTransform rtfPosMoneyBet;
    public RectTransform rtfPosMoneySubBet;

    public GameObject goPFMoney;
    public PDMoney pdMoneyBet;
    public PDMoney pdMoneySubBet;

    RectTransform rtfMoneyBet;
    RectTransform rtfMoneySubBet;

    Vector2 v2Target;
    float fTime;

    float fBuffPerDistance;

    float fTimeMax = 5;
    public float fPerDistance = 0.8f;

    void Awake()
    {
        switch (this.enPosType)
        {
            case enumPosType.PosFace:
                this.v2Target = pd.rtfPos.anchoredPosition;
                break;
            case enumPosType.PosMoney:
                // The money target adds the anchored positions of the seat position, the sit rect
                // and the money rect.
                this.v2Target = pd.rtfPos.anchoredPosition +
                    pd.rtfSit.anchoredPosition +
                    pd.ps.rtfMoney.anchoredPosition;
                break;
        }

        rtfMoneyBet = pdMoneyBet.GetComponent<RectTransform>();
        rtfMoneySubBet = pdMoneySubBet.GetComponent<RectTransform>();
    }

    void Update()
    {
        // fBuffPerDistance starts at 0, so the first frame always moves the money unless
        // fPerDistance is 0. After that, the money moves only when the value changes. For example,
        // a target of (100,50) with 0.8 gives (80,40).
        if (this.fBuffPerDistance != this.fPerDistance)
        {
            this.fBuffPerDistance = this.fPerDistance;
            this.rtfMoneyBet.anchoredPosition = Vector2.Lerp(
                Vector2.zero, this.v2Target, fPerDistance);

            Debug.Log(":" + rtfMoneyBet.anchoredPosition + " : " + v2Target);
        }
    }
}
