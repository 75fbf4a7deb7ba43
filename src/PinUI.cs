/*
 * Builds one toggle per allowed character of the sibling InputField and keeps the first n toggles
 * on while the text has n characters. When the text reaches the character limit it raises
 * OnPinLimit and leaves the field. While the field has focus, Update pulses the carat's alpha.
 * Start creates the pins array and registers the listener, so it must run before any text change
 * reaches OnTextChange.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Code-based animated PIN Field
/// </summary>
public class PinUI : MonoBehaviour
{

    InputField input_field;
    public Transform Root;
    public Toggle prefab;
    private int count;
    Toggle[] pins;

    public Image carat;
    public Color caratColor = Color.white;

    public float binkSpeed = 5f;

    public UnityEvent OnPinLimit;

    // Use this for initialization
    void Start()
    {
        input_field = GetComponent<InputField>();
        // One pin per allowed character, so a limit of 0 creates no pins.
        count = input_field.characterLimit;
        pins = new Toggle[count];

        for (int i = 0; i < count; i++)
        {
            var pin = GameObject.Instantiate(prefab);
            // Passing false keeps the prefab's local layout under Root instead of its world
            // position.
            pin.transform.SetParent(Root, false);
            pin.isOn = false;
            pin.gameObject.SetActive(true);
            pins[i] = pin;
        }
        carat.color = new Color(caratColor.r, caratColor.g, caratColor.b, 0);

        input_field.onValueChanged.AddListener(OnTextChange);
    }

    public void OnTextChange(string text)
    {

        for (int i = 0; i < pins.Length; i++)
        {
            // A toggle is on when its index is below the text length: "12" with four pins turns
            // pins 0 and 1 on and pins 2 and 3 off.
            pins[i].isOn = i < text.Length;
        }

        if (text.Length == input_field.characterLimit)
        {
            OnPinLimit.Invoke();
            input_field.DeactivateInputField();
        }
    }

    bool prev_focus;

    void Update()
    {
        if (input_field.isFocused)
        {
            // Maps the sine from -1..1 to 0..1, so alpha pulses fully in and out; at binkSpeed 5
            // one pulse lasts about 1.26 s.
            var fade = (Mathf.Sin(Time.time * binkSpeed) + 1) / 2;
            carat.color = new Color(caratColor.r, caratColor.g, caratColor.b, fade);
        }
        // Only on the frame focus drops is the carat hidden.
        if (prev_focus && !input_field.isFocused)
        {
            carat.color = new Color(1, 1, 1, 0);
        }
        prev_focus = input_field.isFocused;
    }
}
