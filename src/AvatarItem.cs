/*
 * Holds references to an avatar entry's button, image and its Using and Selected marker objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarItem : MonoBehaviour
{
    public Button button;
    public RawImage image;

    public GameObject Using;
    public GameObject Selected;
}
