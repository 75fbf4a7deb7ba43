/*
 * Shows a seat's face image and name and plays their entrance: the face slides down into place
 * while its group fades in over 1.5 seconds. Both moves use iTween value tweens that feed the
 * update callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabFacePos : MonoBehaviour {

    public RectTransform rtfFace;

    public Image imgFace;

    public Text textName;

    public CanvasGroup cgFace;

    private iTween.EaseType etMoveTo = iTween.EaseType.easeOutCubic;

    private iTween.EaseType etAlphaTo = iTween.EaseType.easeOutCubic;

    private float fTime = 1.5f;

    public void SetProperty (Sprite sp, string name) {
        imgFace.overrideSprite = sp;
        textName.text = name;
    }

    public void AnimShowFace() {
        iTween.Stop(this.gameObject);

        // Subtracting (0, -30) starts the face 30 units above its current spot. Because the start
        // is read from the current position, a second call mid-slide begins from wherever the
        // stopped slide left the face.
        iTween.ValueTo(gameObject, iTween.Hash("from", rtfFace.anchoredPosition - new Vector2(0.0f, -30.0f), "to", rtfFace.anchoredPosition, "time", fTime, "onupdatetarget", gameObject, "onupdate", "updateMoveTo", "easetype", etMoveTo));
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", fTime, "onupdatetarget", gameObject, "onupdate", "updateAlphaTo", "easetype", etAlphaTo));
    }

    public void updateMoveTo (Vector2 position) {
        rtfFace.anchoredPosition = position;
    }

    public void updateAlphaTo (float alpha) {
        cgFace.alpha = alpha;
    }
}
