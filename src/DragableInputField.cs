using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragableInputField : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    public CustomisationUI customUI;

    /// <summary>
    /// The multiplier applied to the horizontal drag delta when accumulating the field value.
    /// Higher values make the input field change faster with each drag movement.
    /// </summary>
    public float dragMultiplier = 1f;

    /// <summary>
    /// The interval in seconds (0.1 = 100ms) between updates of the accumulated value during a drag.
    /// </summary>
    public float refreshRate = 0.1f;

    private float startMousePos;
    private float fieldValue;
    private float timeCount;
    private InputField inputField;

    // Start is called before the first frame update
    public void Start()
    {
        inputField = GetComponent<InputField>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Throws if the field text is not a valid float, so the field must already hold a number
        // when a drag starts.
        fieldValue = float.Parse(inputField.text);
    }

    public void OnDrag(PointerEventData data)
    {
        if (data.dragging)
        {
            timeCount += Time.deltaTime;
            // The value only steps once per refreshRate seconds, so the drag delta of the
            // in-between frames is dropped rather than summed.
            if (timeCount > refreshRate)
            {
                fieldValue += data.delta.x * dragMultiplier;
                // Rounds to two decimals, e.g. 1.23456 becomes 1.23.
                fieldValue = Mathf.Round(fieldValue * 100f) / 100f;

                timeCount = 0;
            }
        }
        // Runs on every drag event, even between steps, so the UI is handed the last stepped value
        // again.
        customUI.IncrementInputField(inputField, fieldValue);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
