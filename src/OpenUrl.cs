/*
 * Lets UI events open a URL through Application.OpenURL.
 */
using UnityEngine;

public class OpenUrl : MonoBehaviour {

    public void Open(string url) {
        UnityEngine.Application.OpenURL(url);
    }

}
