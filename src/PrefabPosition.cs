/*
 * Groups a seat's anchor with its card, face and money parts and its player; SetProperty shows the
 * face, name and starting money with their entrance animations.
 */
using UnityEngine;

public class PrefabPosition : MonoBehaviour {
    public RectTransform rtfPos;
    public PrefabCardPos pcp;
    public PrefabFacePos pfp;
    public PrefabMoneyPos pmp;

    public PrefabPlayer psPlayer;

    public void SetProperty (Sprite sp, string name, int money) {
        pfp.SetProperty(sp, name);
        pfp.AnimShowFace();
        pmp.SetMoneyMain(money);
        pmp.AnimShowMoney();
    }
}
