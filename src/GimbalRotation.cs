/*
 * Drives a gimbal panel for a target aircraft by rotating an on-screen arrow toward it and showing
 * the angle and a rounded altitude. A selection-change event records the selected aircraft's
 * airspace ID. Each frame the arrow reads 0 when that ID matches the target's; otherwise it shows
 * the screen-space bearing from the arrow to the target. Nothing updates until SetTargetPlane has
 * been given an aircraft.
 */
using UnityEngine;
using CyreNor;
using TMPro;

public class GimbalRotation : MonoBehaviour
{

    // UI
    [SerializeField]
    private GameObject gimbalArrow;
    [SerializeField]
    private TMP_Text gimbalAngle;
    [SerializeField]
    private TMP_Text gimbalAltitude;



    private float _targetAngle;
    private Vector3 _targetPosLocal;
    private int _currentPlane;
    private int _altitude;

    public Aircraft targetPlane { get; private set; }

    public void SetTargetPlane(Aircraft aircraft) { targetPlane = aircraft; }

    void Awake() {
        // Subscribed in Awake and removed in OnDestroy, so a destroyed panel stops receiving
        // selection changes.
        SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
    }

    private void OnDestroy() {
        SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
    }

    private void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject) {
        // Non-aircraft selections leave the recorded ID unchanged.
        if (newlySelectedObject is Aircraft) {
            SetCurrentPlane(newlySelectedObject as Aircraft);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (targetPlane != null)
        {
            if (gimbalArrow != null) {
                PointAtTarget();
            } else {
                Debug.Log("GimbalRotation: gimbalArrow not set on the GimbalPanel object");
            }
            if (gimbalAltitude) {
                UpdateAltitude();
            } else {
                Debug.Log("GimbalRotation: gimbalAltitude not set on the GimbalPanel object");
            }
        }
    }

    void SetCurrentPlane(Aircraft target)
    {
        _currentPlane = target.info.AirspaceID;
    }

    void PointAtTarget()
    {
        if (_currentPlane == targetPlane.info.AirspaceID)
        {
            _targetAngle = 0;
        }
        else
        {
            Vector3 targetScreenPos = Camera.main.WorldToScreenPoint(targetPlane.transform.position);
            // With a null camera, the arrow's world position is used directly as its screen
            // position.
            Vector2 arrowScreenPos = RectTransformUtility.WorldToScreenPoint(null, transform.position);
            // Subtracting 90 makes a target straight above the arrow give 0 and one directly to
            // its right give -90.
            float angle = Mathf.Atan2(targetScreenPos.y - arrowScreenPos.y, targetScreenPos.x - arrowScreenPos.x) * Mathf.Rad2Deg - 90f;
            _targetAngle = angle;
        }

        gimbalArrow.transform.eulerAngles = new Vector3(0f, 0f, _targetAngle);
        gimbalAngle.text = _targetAngle.ToString("0.#");
    }

    void UpdateAltitude()
    {
        // Rounds up to the next multiple of 10 after the offset. For y = 1001, 10131 / 10 =
        // 1013.1, the ceiling is 1014, and 10140 ft is shown.
        _altitude = (int)(System.Math.Ceiling((targetPlane.transform.position.y + 9130f) / 10d) * 10d);
        gimbalAltitude.text = _altitude.ToString() + " ft";
    }
}
