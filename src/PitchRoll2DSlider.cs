/*
 * A UI pad where the player drags a knob to set pitch (vertical) and roll (horizontal), with
 * marker lines, indicator bars, a movable limit box and a separate autopilot marker. Each frame,
 * Update first turns mouse input into a target knob position, then RenderKnobPosition clamps that
 * target and places the knob and its helpers. Values are scaled against half the pad size, so
 * GetPitch and GetRoll give -1 to 1 at the pad edges, and the setters and the autopilot marker use
 * the same scale.
 */
using UnityEngine;
using CyreNor;
using UnityEngine.UI;

public class PitchRoll2DSlider : MonoBehaviour
{
    /// <summary>
    /// Action id passed to the input player's button queries for the press that starts a drag and
    /// the release that ends it.
    /// </summary>
    private const int LeftClickActionId = 21;

    public Camera cam;
    [SerializeField]
    private Transform knob;
    private RectTransform knobRect;
    private RectTransform controlAreaRect;
    [SerializeField]
    private ControlSurfacesPanel controlSurfacesPanel;
    [SerializeField]
    private float controllerSensitivity = 2f;
    private bool dragging;

    [SerializeField]
    private Transform AutopilotMarker;
    [SerializeField]
    private Transform pitchMarker;
    [SerializeField]
    private Transform rollMarker;
    [SerializeField]
    private RectTransform pitchIndicator;
    [SerializeField]
    private RectTransform rollIndicator;
    public bool snapToMouseClick;

    /// <summary>
    /// Target knob position in the pad's local space. Dragging and the setters write it, and
    /// RenderKnobPosition clamps and applies it.
    /// </summary>
    private Vector3 knobPosCommand;
    private Vector2 localMousePosition;
    private Vector2 localPoint;
    [SerializeField]
    private RectTransform limitRect;
    /// <summary>
    /// Half of the pad's sizeDelta, taken once in Awake. Dividing by it gives the -1 to 1 scale,
    /// and later resizes of the pad are not picked up.
    /// </summary>
    private Vector2 bounds;
    public float AP_PitchCommand { get; protected set; }
    public float AP_RollCommand { get; protected set; }
    /// <summary>
    /// Set the limit box's height and width as limit × 4 × bounds, which is twice the pad size
    /// times the limit. For example, rollLimit 0.25 allows roll within ±0.5 of the box center.
    /// </summary>
    public float pitchLimit { get; set; }
    public float rollLimit { get; set; }
    /// <summary>
    /// Center of the limit box on the -1 to 1 scale; it is multiplied by bounds every frame.
    /// </summary>
    private Vector2 limitCenter;

    private void Awake()
    {
        knobRect = knob.GetComponent<RectTransform>();
        controlAreaRect = GetComponent<RectTransform>();
        bounds = controlAreaRect.sizeDelta / 2f;
    }

    private void Start()
    {
        controlSurfacesPanel = GetComponentInParent<ControlSurfacesPanel>();
        // With no camera assigned, it looks up the UI camera by object name.
        if (cam == null) cam = GameObject.Find("UIFX Camera").GetComponent<Camera>();
    }

    private void Update()
    {
        MoveKnobWithMouse();
        RenderKnobPosition();
    }

    private void RenderKnobPosition()
    {
        // Clamps first to the pad, then to the limit box. For example, with bounds.x 100 and a box
        // centered at 0 and 80 wide, a drag to x 150 becomes 100, then 40.
        knobPosCommand.x = Mathf.Clamp(knobPosCommand.x, -bounds.x, bounds.x);
        knobPosCommand.y = Mathf.Clamp(knobPosCommand.y, -bounds.y, bounds.y);

        knobPosCommand.x = Mathf.Clamp(knobPosCommand.x, limitRect.anchoredPosition.x - limitRect.sizeDelta.x / 2, limitRect.anchoredPosition.x + limitRect.sizeDelta.x / 2);
        knobPosCommand.y = Mathf.Clamp(knobPosCommand.y, limitRect.anchoredPosition.y - limitRect.sizeDelta.y / 2, limitRect.anchoredPosition.y + limitRect.sizeDelta.y / 2);

        if (knobPosCommand != knob.localPosition)
            knob.localPosition = knobPosCommand;

        if (pitchMarker != null && rollMarker != null)
        {
            pitchMarker.localPosition = new Vector3(pitchMarker.localPosition.x, knobPosCommand.y, 0);
            rollMarker.localPosition = new Vector3(knobPosCommand.x, rollMarker.localPosition.y, 0);
        }
        else
        {
            Debug.Log("PitchRoll2DSlider - Pitch and roll markers not set on ControlSurface");
        }

        if (pitchIndicator != null && rollIndicator != null)
        {
            // Indicator lengths run from the knob to the pad's right and top edges; for example,
            // bounds.x 100 with the knob at x 40 gives a width of 60.
            pitchIndicator.sizeDelta = new Vector2(-knobPosCommand.x + bounds.x, pitchIndicator.sizeDelta.y);
            rollIndicator.sizeDelta = new Vector2(rollIndicator.sizeDelta.x, -knobPosCommand.y + bounds.y);
        }
        else
        {
            Debug.Log("PitchRoll2DSlider - Pitch and roll indicator lines not set on ControlSurface");
        }

        // The limit box is moved after the clamping above, so a change to the limits or the center
        // affects the knob from the next frame on.
        limitRect.anchoredPosition = limitCenter * bounds;
        limitRect.sizeDelta = new Vector2(rollLimit, pitchLimit) * 4 * bounds;
    }


    private void MoveKnobWithMouse()
    {
        // No input is read while the panel disallows control, but the knob keeps its last target
        // and is still rendered.
        if (controlSurfacesPanel.CheckControlAllowed())
        {
            // Only mouse or keyboard input moves the knob here; other controller types leave the
            // target unchanged.
            if (BrInput._currentControllerType == Rewired.ControllerType.Mouse || BrInput._currentControllerType == Rewired.ControllerType.Keyboard)
            {
                Vector3 mousePos = Input.mousePosition;
                // For ScreenToWorldPoint, z is the distance in front of the camera, so the cursor
                // point lies 5 units in front of cam.
                mousePos.z = 5f;
                Vector3 worldpoint = cam.ScreenToWorldPoint(mousePos);

                if (BrInput.Player.GetButtonDown(LeftClickActionId))
                {
                    // With snapping, a press anywhere on the pad starts a drag and the knob jumps
                    // to the cursor. Without it, the press has to land on the knob itself.
                    RectTransform rt = snapToMouseClick ? controlAreaRect : knobRect;
                    localMousePosition = rt.InverseTransformPoint(worldpoint);

                    if (rt.rect.Contains(localMousePosition))
                    {
                        dragging = true;
                    }
                }
                else if (BrInput.Player.GetButtonUp(LeftClickActionId))
                { //Let go
                    dragging = false;
                }
                if (dragging)
                {
                    // While dragging, the cursor's position in this object's local space becomes
                    // the target, so the knob tracks where the cursor is, not how far it moved.
                    localMousePosition = transform.InverseTransformPoint(worldpoint);
                    knobPosCommand = localMousePosition;
                }
            }
        }
    }

    public float GetPitch()
    {
        return knob.localPosition.y / bounds.y;
    }

    public float GetRoll()
    {
        return knob.localPosition.x / bounds.x;
    }

    public void SetPitch(float val)
    {
        // Not clamped here; the next RenderKnobPosition clamps the value to the pad and to the
        // limit box.
        knobPosCommand.y = val * bounds.y;
        knob.localPosition = knobPosCommand;
    }

    public void SetRoll(float val)
    {
        knobPosCommand.x = val * bounds.x;
        knob.localPosition = knobPosCommand;
    }

    /// <summary>
    /// Places the autopilot marker on the same -1 to 1 scale. The marker is not clamped and the
    /// knob does not move.
    /// </summary>
    public void SetAutopilotPitchRoll(float pitchCommand, float rollCommand)
    {
        Vector3 newPos = new Vector3();
        AP_PitchCommand = pitchCommand;
        AP_RollCommand = rollCommand;
        newPos.y = AP_PitchCommand * bounds.y;
        newPos.x = AP_RollCommand * bounds.x;

        AutopilotMarker.localPosition = newPos;
    }

    public void SetLimitCenter(Vector2 center)
    {
        limitCenter = center;
    }
}
