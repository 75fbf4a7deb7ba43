/*
 * Downloads an image from a URL and passes either the resulting Texture2D or the error text to the
 * caller's callbacks. Load runs each download as a coroutine on one shared component, which the
 * singleton getter creates on first use on a new GameObject, so static callers need no
 * MonoBehaviour of their own.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DownloadImage : MonoBehaviour
{
    private static DownloadImage _singelton;

    public static DownloadImage singleton {
        get {
            if (_singelton == null)
            {
                var go = new GameObject("Image Downloader");
                _singelton = go.AddComponent<DownloadImage>();
            }
            return _singelton;
        }
    }

	public static void Load (string url, System.Action<Texture2D> ok, System.Action<string> error) {
        singleton.StartCoroutine(
            singleton.downloading(url, ok, error)
        );
	}

    IEnumerator downloading(string url, System.Action<Texture2D> ok, System.Action<string> error) {
        var www = new WWW(url);
        while (!www.isDone) { yield return null; }
        // Any non-empty error string goes to the error callback, and the texture reaches ok only
        // when the error is null or empty.
        if (!string.IsNullOrEmpty(www.error))
        {
            error.Invoke(www.error);
        }
        else
        {
            ok.Invoke(www.texture);
        }
    }
}
