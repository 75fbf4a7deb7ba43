/*
 * Shows a text popup, fires the Animator's PLAY trigger and hides the object once the current
 * animation state ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoneyItem : MonoBehaviour {

    public Text text;
    public Transform scale;
    Animator anim;
    AnimatorStateInfo state;
    

    public void SetText(string t)
    {
        text.text = t;
        scale.localScale = Vector3.zero;
        gameObject.SetActive(true);
        StartCoroutine(animate());
    }

    IEnumerator animate()
    {
        if (anim == null)
            anim = GetComponent<Animator>();

        anim.SetTrigger("PLAY");
        
        state = anim.GetCurrentAnimatorStateInfo(0);
        // Polls every frame until normalizedTime reaches 0.99, then deactivates; the Animator is
        // looked up once and cached.
        while(state.normalizedTime < 0.99f)
        {
            yield return null;
            state = anim.GetCurrentAnimatorStateInfo(0);
        }

        gameObject.SetActive(false);

    }

	
	
}
