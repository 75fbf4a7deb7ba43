/*
 * Every time the object is enabled with isDebug set, fires a shortcut event.
 */
using UnityEngine;
using UnityEngine.Events;

public class TestShortCut : MonoBehaviour
{
    public bool isDebug;
    public UnityEvent toShortcut;

    void OnEnable()
    {
        // debug用
        if (this.isDebug)
        {
            this.toShortcut.Invoke();
        }
    }
}
