/*
 * Test login shortcut that fills the ID and password fields from stored values and then fires
 * OnClick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TestQuickLogin : MonoBehaviour
{
    public string sID;
    public string sPassword;

    public InputField ifID;
    public InputField ifPassword;
    public UnityEvent OnClick;

    public void EventOnclick()
    {
        ifID.text = sID;
        ifPassword.text = sPassword;

        // The fields are filled before the event fires, so its listeners see the stored values.
        OnClick.Invoke();
    }
}
