/*
 * Shows a single axis value as a marker sliding across a box, with a text label at each end.
 * SetAxisValue only stores the clamped value; Update moves the marker to match on every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SingleAxisMap : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private RectTransform _ref_BoxGraphic;
    [SerializeField] private RectTransform _ref_MarkerGraphic;
    [SerializeField] private TextMeshProUGUI _ref_AxisLabel_Neg;
    [SerializeField] private TextMeshProUGUI _ref_AxisLabel_Pos;

    float _state_AxisValue = 0.0f;

    public void NameAxis(string negativeName, string positiveName)
    {
        _ref_AxisLabel_Neg.text = negativeName;
        _ref_AxisLabel_Pos.text = positiveName;
    }

    public void SetAxisValue( float axisValue)
    {
        // Values outside -1 to 1 are clamped, so the marker never leaves the box.
        _state_AxisValue = Mathf.Clamp(axisValue, -1f, 1.0f);
        }
    
    private void Update()
    {
        float halfWidth = _ref_BoxGraphic.rect.width / 2;
        // The value is scaled by half the box width from its center. A box 200 wide with value 0.5
        // puts the marker at x = 50.
        float x = halfWidth * _state_AxisValue;
        float y = 0f;

        Vector3 localPos = _ref_MarkerGraphic.localPosition;
        
        // The marker's z is kept and y is fixed at 0, so it moves only horizontally.
        Vector3 newLocalPos = new Vector3(x,y,localPos.z);

        _ref_MarkerGraphic.localPosition = newLocalPos;
    }
}
