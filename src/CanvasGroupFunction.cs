/*
 * Shows and hides a UI panel through the CanvasGroup on the same object, optionally also driving
 * an Image fill amount and a Transform scale in step with the alpha. Show sets everything at once
 * and toggles the GameObject's active state; ShowTemp and ShowDontBlockRay each leave some state
 * untouched; ShowTranslate animates over about a quarter second by starting a fade coroutine
 * stored in fading. Each fade stops the previous one, so only the latest direction keeps running.
 * The P_ setters and context-menu entries are thin wrappers around these calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupFunction : MonoBehaviour
{
    private CanvasGroup _canvas;
    /// <summary>
    /// Fetched lazily and cached; RequireComponent guarantees the CanvasGroup exists.
    /// </summary>
    public CanvasGroup canvas
    {
        get
        {
            if (_canvas == null)
                _canvas = GetComponent<CanvasGroup>();
            return _canvas;
        }
    }

    public Image fillImage;
    public Transform scaleObject;
    Coroutine fading;

    [ContextMenu("Set Enable")]
    void SetShow()
    {
        Show(true);
    }

    [ContextMenu("Set Disable")]
    void SetHide()
    {
        Show(false);
    }

    [ContextMenu("Set Show")]
    void SetShowTemp()
    {
        ShowTemp(true);
    }

    [ContextMenu("Set Hide")]
    void SetHideTemp()
    {
        ShowTemp(false);
    }

    public float Alpha
    {
        get
        {
            return canvas.alpha;
        }
        set
        {
            canvas.alpha = value;
        }
    }

    public bool Interactable
    {
        get
        {
            return canvas.interactable;
        }
        set
        {
            canvas.interactable = value;
        }
    }

    public bool BlocksRaycasts
    {
        get
        {
            return canvas.blocksRaycasts;
        }
        set
        {
            canvas.blocksRaycasts = value;
        }
    }

    public void Show(bool show)
    {
        canvas.interactable = show;
        canvas.blocksRaycasts = show;
        canvas.alpha = show ? 1f : 0f;
        if (fillImage != null)
            fillImage.fillAmount = show ? 1f : 0f;
        if (scaleObject != null)
            scaleObject.localScale = show ? Vector3.one : Vector3.zero;
        gameObject.SetActive(show);
    }

    /// <summary>
    /// Same as Show but leaves blocksRaycasts unchanged.
    /// </summary>
    public void ShowDontBlockRay(bool show)
    {
        canvas.interactable = show;
        canvas.alpha = show ? 1f : 0f;
        if (fillImage != null)
            fillImage.fillAmount = show ? 1f : 0f;
        if (scaleObject != null)
            scaleObject.localScale = show ? Vector3.one : Vector3.zero;
        gameObject.SetActive(show);
    }

    /// <summary>
    /// Changes only the group state and fill, never the scale or the active flag, so a hidden panel
    /// stays active.
    /// </summary>
    public void ShowTemp(bool show)
    {
        canvas.interactable = show;
        canvas.blocksRaycasts = show;
        canvas.alpha = show ? 1f : 0f;
        if (fillImage != null)
            fillImage.fillAmount = show ? 1f : 0f;
    }

    /// <summary>
    /// Show with fading.
    /// </summary>
    public void ShowTranslate(bool show)
    {
        if (show)
        {
            gameObject.SetActive(true);
            fading = StartCoroutine(fade_in());
        }
        else
        {
            // Coroutines cannot start on an inactive GameObject, so the object is activated first;
            // fade_out deactivates it again when done.
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            fading = StartCoroutine(fade_out());
        }
    }

    public bool P_ShowTranslate {
        set
        {
            ShowTranslate(value);
        }
    }

    public bool P_Show
    {
        set
        {
            Show(value);
        }
    }

    public bool P_ShowTemp
    {
        set
        {
            ShowTemp(value);
        }
    }

    IEnumerator fade_in()
    {
        // StartCoroutine runs this up to its first yield before fading takes the new handle, so
        // fading still holds the earlier fade, which stops here.
        if (fading != null)
            StopCoroutine(fading);
        // Raycasts are blocked from the first frame, but the group only becomes interactable once
        // fully shown.
        canvas.blocksRaycasts = true;

        float value = 0f;
        while (value < 1f)
        {
            // Advances by four units per unscaled second, so the fade takes about 0.25 s even
            // while Time.timeScale is 0; Lerp clamps the overshoot above 1.
            value += Time.unscaledDeltaTime * 4f;
            canvas.alpha = Mathf.Lerp(0f, 1f, value);

            if (fillImage != null)
                fillImage.fillAmount = Mathf.Lerp(0f, 1f, value);

            if (scaleObject != null)
                scaleObject.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, value);

            yield return null;
        }

        // Alpha is forced to the exact end value because the loop's final step can overshoot.
        canvas.alpha = 1f;
        canvas.interactable = true;
    }

    IEnumerator fade_out()
    {
        if (fading != null)
            StopCoroutine(fading);
        // Input is turned off immediately, while raycasts stay blocked until the fade completes.
        canvas.interactable = false;

        float value = 0f;
        while (value < 1f)
        {
            value += Time.unscaledDeltaTime * 4f;
            canvas.alpha = Mathf.Lerp(1f, 0f, value);

            if (fillImage != null)
                fillImage.fillAmount = Mathf.Lerp(1f, 0f, value);

            if (scaleObject != null)
                scaleObject.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, value);

            yield return null;
        }

        canvas.alpha = 0f;
        canvas.blocksRaycasts = false;
        gameObject.SetActive(false);
    }

    public void WaitForHideIn(float wait_time)
    {
        StartCoroutine(wait_for_show(wait_time, false));
    }

    IEnumerator wait_for_show(float wait_time, bool is_show)
    {
        // Unlike the fades, WaitForSeconds uses scaled time, so a timeScale of 0 delays the hide
        // indefinitely.
        yield return new WaitForSeconds(wait_time);
        Show(is_show);
    }
}
