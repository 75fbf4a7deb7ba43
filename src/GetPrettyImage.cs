/*
 * Picks a random sprite from the Resources folder PrettyImages, caching the loaded set in a static
 * array, and puts it on this object's Image at Start.
 */
using UnityEngine;

public class GetPrettyImage : MonoBehaviour {

    public static Sprite[] images;

    public static Sprite GetRandom() {
        if (images == null) {
            images = Resources.LoadAll<Sprite>("PrettyImages");
        }

        return images[Random.Range(0, images.Length)];
    }

	// Use this for initialization
	void Start () {
        GetComponent<UnityEngine.UI.Image>().sprite = GetRandom();
	}
}
