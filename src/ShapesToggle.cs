/*
 * Animates a button-driven on/off switch whose handle slides between the two end points of a
 * Shapes line. The line changes color at once, while the handle moves over several frames in
 * Update. Toggling during a slide reverses it from the handle's current position.
 */
using UnityEngine;
using UnityEngine.UI;
using Shapes;

public class ShapesToggle : MonoBehaviour
{
    [Header("Object references")]
    [SerializeField] private RectTransform handle;
    [SerializeField] private Line background;

    [Header("Colors")] [SerializeField] private Color activeColor;
    [SerializeField] private Color inactiveColor;

    [SerializeField] private float transitionDuration;
    private Vector2 inactiveHandlePosition;
    private Vector2 activeHandlePosition;
    private bool isOn;

    public bool IsOn {  get { return isOn; } }

    private bool transitioning;
    private float transitionTimer;

    void Awake()
    {
        // Needs a Button on the same GameObject; without one, this line throws.
        GetComponent<Button>().onClick.AddListener(ToggleState);
    }

    void Start()
    {
        inactiveHandlePosition = background.Start;
        activeHandlePosition = background.End;
        handle.anchoredPosition = inactiveHandlePosition;

        background.Color = inactiveColor;
    }

    public void ToggleState()
    {
        if (IsOn)
        {
            SetInactive();
        }
        else
        {
            SetActive();
        }
    }

    public void SetInactive()
    {
        // Returning early when already off keeps a repeat call from restarting the slide.
        if (!isOn)
        {
            return;
        }

        isOn = false;
        transitioning = true;
        background.Color = inactiveColor;
        transitionTimer = 0;
    }

    public void SetActive()
    {
        if (isOn)
        {
            return;
        }

        transitioning = true;
        isOn = true;
        background.Color = activeColor;
        transitionTimer = 0;
    }

    void Update()
    {
        if (!transitioning)
        {
            return;
        }

        transitionTimer += Time.deltaTime;
        float tParameter = transitionTimer / transitionDuration;

        if (isOn)//move the handle from left to right
        {
            // Lerp starts from the current position while t grows, so the handle moves fast at
            // first and slows near the end.
            handle.anchoredPosition = Vector2.Lerp(handle.anchoredPosition, activeHandlePosition, tParameter);

            // Snaps once t reaches 0.95, e.g. after 0.19 s with a 0.2 s duration; a zero duration
            // gives an infinite t and snaps on the first frame.
            if (tParameter >= 0.95f)
            {
                handle.anchoredPosition = activeHandlePosition;
                transitioning = false;
                transitionTimer = 0;
            }
        }
        else//move the handle from right to left
        {
            handle.anchoredPosition = Vector2.Lerp(handle.anchoredPosition, inactiveHandlePosition, tParameter);

            if (tParameter >= .95f)
            {
                handle.anchoredPosition = inactiveHandlePosition;
                transitioning = false;
                transitionTimer = 0;
            }
        }
    }
}
