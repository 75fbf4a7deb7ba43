/*
 * Lets the pointer drag a UI target around the screen while keeping it clamped inside the screen,
 * and fires OnClick on release if the drag path was short. OnPointerDown must come first: it
 * caches the RectTransforms that Clamp needs and resets the distance.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class DragableUI : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    private RectTransform _rect;
    private RectTransform _root;

    [Tooltip("movable target")]
    public Transform target;
    public Vector3 offset;

    public UnityEvent OnClick;

    float distance;
    public float distThresholdForClick = 0.01f;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_root == null)
            _root = target.transform.root.GetComponent<RectTransform>();

        if (_rect == null)
            _rect = target.GetComponent<RectTransform>();

        // The grab offset keeps the target from jumping so its position snaps under the pointer.
        offset = new Vector3(eventData.position.x, eventData.position.y) - _rect.position;
        distance = 0f;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Example: at 1920 px width and 0.01 the threshold is 19.2 px of total dragged path,
        // measured after clamping.
        float threshold = Screen.width * distThresholdForClick;
        if (distance < threshold)
            OnClick.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector3 oldPos = target.transform.position;
        target.transform.position = new Vector3(eventData.position.x, eventData.position.y) - offset;
        target.transform.position = Clamp(target.transform.position);

        distance += Vector3.Distance(oldPos, target.transform.position);
    }

    Vector3 Clamp(Vector3 position)
    {
        // Example: a 480-wide rect in a 1920-wide root on a 1920 px screen limits x to 0–1440, and
        // y runs from the rect's scaled height up to the screen height.
        return new Vector3(Mathf.Clamp(position.x, 0, (Screen.width - _rect.sizeDelta.x / _root.sizeDelta.x * Screen.width)),//x
            Mathf.Clamp(position.y, (_rect.sizeDelta.y / _root.sizeDelta.y * Screen.height), Screen.height),//y
            position.z);
    }
}
