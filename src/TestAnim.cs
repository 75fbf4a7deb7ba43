/*
 * On start, plays a single pooled-bet animation from the dealer to one player.
 */
using UnityEngine;

public class TestAnim : MonoBehaviour
{
    public PhoPlayerSync pySync;
	public PDPlayer pdDealer;
    public PDPlayer pd;

    void Start()
    {
        this.pd.ps.pm.AnimPoolBet(pdDealer, pd, 3, 0, 3000, false);
    }

    void Update()
    {

    }
}
