/*
 * Plays a UI effect that shrinks into place, then fades and destroys it on request; the object
 * scaled and destroyed is target, which defaults to this object's parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class FxScript : MonoBehaviour {

    public Image image;
    public Transform target;

    public float scaleTime = 0.25f, fadeTime = 1;

	void Start () {
        if (target == null)
            target = transform.parent;

        target.localScale = Vector3.one * 5;
        // The tween runs from 5x down to 1x over scaleTime seconds with easeInQuad.
        iTween.ScaleTo(target.gameObject, iTween.Hash("scale", Vector3.one, "time", scaleTime, "easetype", iTween.EaseType.easeInQuad));
	}
    public void FadeOut()
    {
        StartCoroutine(fadeout());
    }
    IEnumerator fadeout()
    {
        image.CrossFadeAlpha(0,fadeTime, true);
        // The extra 0.1 s lets the fade finish before the target is destroyed.
        yield return new WaitForSeconds(fadeTime + 0.1f);
        Destroy(target.gameObject);        
    }

}
