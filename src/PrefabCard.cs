/*
 * Drives one playing card's image. InitialCard hides the card and shows its back, SetCard records
 * its number split into a main part and a 0–12 sub part together with the front sprite, and
 * ShowCard turns it face up. AnimSent slides the card in from an offset to its rest position while
 * fading it in and turning it flat, using iTween value tweens that call back into the update
 * methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabCard : MonoBehaviour {

    public Image img;

    public int iNum;
    public int iNumMain;
    public int iNumSub;

    public RectTransform rect;
    public CanvasGroup cg;

    public bool isSet;
    public bool isFront;

    public Sprite spBack;
    public Sprite spFront;

    private Color cGrey = new Color(0.5f, 0.5f, 0.5f, 1.0f);

    private iTween.EaseType es = iTween.EaseType.easeOutCubic;
	// Use this for initialization
	void Start () {
        // Replaces whatever rect was assigned, so the tween callbacks move this object's own
        // RectTransform.
        rect = gameObject.GetComponent<RectTransform>();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Also resets the color, so a card greyed by SetGray is white again.
    /// </summary>
    public void InitialCard (Sprite spi) {
        isSet = false;
        isFront = false;
        cg.alpha = 0.0f;

        spBack = spi;
        img.overrideSprite = spBack;

        img.color = Color.white;
    }

    public void SetCard (int i, Sprite spi) {
        isSet = true;
        iNum = i;
        // For example, i = 27 gives main 2 and sub 1.
        iNumMain = i / 13;
        iNumSub = i % 13;
        spFront = spi;
    }

    public void SetGray () {
        img.color = cGrey;
    }

    public void ShowCard () {
        img.overrideSprite = spFront;
    }

    /// <summary>
    /// The alpha tween has zero time, so the card stays hidden for fDelay and then appears at once,
    /// while the one-second move and rotation start after the same delay.
    /// </summary>
    public void AnimSent (Vector2 v2From, float fDelay) {
        iTween.Stop(this.gameObject);
        AlphaTo(0.0f, 1.0f, 0.0f, fDelay, es);
        MoveTo(v2From, Vector2.zero, 1.0f, fDelay, es);
        RotateTo(-20.0f, 1.0f, fDelay, es);
    }

    public void MoveTo (Vector2 v2From, Vector2 v2To, float fTime, float fDelay, iTween.EaseType easetype) {
        iTween.ValueTo(gameObject, iTween.Hash("from", v2From, "to", v2To, "time", fTime, "delay", fDelay, "onupdatetarget", gameObject, "onupdate", "updateMoveTo", "easetype", easetype));
    }

    public void updateMoveTo (Vector2 position) {
        rect.anchoredPosition = position;
    }

    public void AlphaTo (float fStart, float fEnd, float fTime, float fDelay, iTween.EaseType easetype) {
        iTween.ValueTo(gameObject, iTween.Hash("from", fStart, "to", fEnd, "time", fTime, "delay", fDelay, "onupdatetarget", gameObject, "onupdate", "updateAlphaTo", "easetype", easetype));
    }

    public void updateAlphaTo (float alpha) {
        cg.alpha = alpha;
    }

    public void RotateTo (float fRotate, float fTime, float fDelay, iTween.EaseType easetype) {
        // Snaps to the tilted start, such as (0, -20, -20) from AnimSent, so the tween always
        // turns back to flat from there.
        gameObject.transform.eulerAngles = new Vector3(0.0f, fRotate, fRotate);
        iTween.RotateTo(gameObject, iTween.Hash("delay", fDelay, "rotation", Vector3.zero, "time", fTime, "easetype", easetype));
    }
}
