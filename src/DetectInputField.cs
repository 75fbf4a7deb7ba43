/*
 * Forwards an InputField's end of editing to OnDone with the field's text, skipping edits that
 * were cancelled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DetectInputField : MonoBehaviour
{
    public MyEvent OnDone;

    private InputField input;

    private void Start()
    {
        input = GetComponent<InputField>();
        // Removing before adding keeps OnEndEdit registered only once from this component.
        input.onEndEdit.RemoveListener(OnEndEdit);
        input.onEndEdit.AddListener(OnEndEdit);
    }

    private void OnEndEdit(string value)
    {
        if (!input.wasCanceled)
            OnDone.Invoke(input.text);
    }

    [System.Serializable]
    public class MyEvent : UnityEvent<string>
    {

    }
}
