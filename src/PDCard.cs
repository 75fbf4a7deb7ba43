/*
 * One card image animated with iTween. InitialCard shows the back sprite hidden, SetCard stores a
 * number and front sprite, ShowCard reveals the front, and ClearCard returns to the hidden back.
 * AnimSent stops running tweens, then fades, slides and unrotates the card together.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDCard : MonoBehaviour
{
	public Image img;
	public RectTransform rect;

	public CanvasGroup cg;

	public int iNum;
	public int iNumMain;
	public int iNumSub;

	public bool isSet;
	public bool isFront;

	public Sprite spBack;
	public Sprite spFront;

	private Color cGrey = new Color(0.5f,0.5f,0.5f,1.0f);

	iTween.EaseType es = iTween.EaseType.easeOutCubic;

	public void SetCard(int i, Sprite spi)
	{
		isSet = true;
		iNum = i;
		// For example, i = 13 gives iNumMain 1 and iNumSub 4, and i = 3 gives 3 and 1.
		iNumMain = (i % 4);
		iNumSub = 1 + (i /4);

		spFront = spi;
	}

	public void InitialCard(Sprite spi)
	{
		isSet = false;
		isFront = false;

		cg.alpha = 0;

		spBack = spi;
		// overrideSprite takes precedence over the Image's own sprite, so swapping it is how the
		// shown face changes.
		img.overrideSprite = spBack;

		img.color = Color.white;
	}

	public void ShowCard()
	{
		img.overrideSprite = spFront;
		cg.alpha = 1;
	}

	public void SetGray()
	{
		img.color = cGrey;
	}

	public void ClearCard()
	{
		isSet = false;
		isFront = false;

		iNum = 0;
		iNumMain = 0;
		iNumSub = 0;

		// Clear Card
		cg.alpha = 0;

		// Back
		img.overrideSprite = spBack;
		img.color = Color.white;

		// Front
		spFront = null;
	}

	public void AnimSent(Vector2 v2From, Vector2 v2To, float fDelay)
	{
		iTween.Stop(gameObject);

		// The fade has zero time, while the move and the rotation take one second, all after the
		// same delay.
		AlphaTo(0.0f, 1.0f, 0.0f, fDelay, es);
		MoveTo(v2From, v2To, 1.0f, fDelay, es);
		RotateTo(-20, 1.0f, fDelay, es);
	}

	public void MoveTo( Vector2 v2From,  Vector2 v2To,  float fTime, float fDelay, iTween.EaseType easetype )
	{
		// iTween calls updateMoveTo by its name string each frame, so renaming that method stops
		// the motion.
		iTween.ValueTo( gameObject,
		               iTween.Hash(
			"from", v2From,
			"to",v2To,
			"time", fTime,
			"delay", fDelay,
			"onupdatetarget", gameObject,
			"onupdate", "updateMoveTo",
			"easetype", easetype
		));
	}

	public void updateMoveTo( Vector2 position )
	{
		rect.anchoredPosition = position;
	}


	public void AlphaTo( float fStart, float fEnd,  float fTime, float fDelay, iTween.EaseType easetype )
	{
		iTween.ValueTo( gameObject,
		               iTween.Hash(
			"from", fStart,
			"to",fEnd,
			"time", fTime,
			"delay", fDelay,
			"onupdatetarget", gameObject,
			"onupdate", "updateAlphaTo",
			"easetype", easetype
		));
	}

	public void updateAlphaTo( float alpha )
	{
		cg.alpha = alpha;
	}

	public void RotateTo( float fRotate, float fTime, float fDelay, iTween.EaseType easetype)
	{
		// Snaps the card to a tilt of fRotate on Y and Z, then tweens it back to zero rotation.
		gameObject.transform.eulerAngles = new Vector3(0,fRotate,fRotate);
		iTween.RotateTo( gameObject,
		                iTween.Hash(
			"delay", fDelay,
			"rotation" , Vector3.zero,
			"time", fTime,
			"easetype",easetype
			));
	}
}
