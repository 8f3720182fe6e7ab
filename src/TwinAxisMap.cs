/*
 * Positions one or two markers for a pair of axis values in [-1, 1], scaling them each frame to
 * local positions by the width and height parameters. In one-marker mode a single marker sits at
 * (x, y). In two-marker mode one marker moves along x and another along y, with an optional
 * secondary pair and four limit markers. The setters only store state and Update applies it, so
 * changes show on the next frame.
 */
using UnityEngine;
using CyreNor;
using System.Collections.Generic;
using UnityEngine.UI;
public class TwinAxisMap : MonoBehaviour
{
	[Header("References")]
	[SerializeField] private RectTransform	_ref_BoxGraphic;
	[SerializeField] private RectTransform	_ref_MarkerGraphic;
	[SerializeField] private RectTransform	_ref_MarkerGraphic_2;
	[SerializeField] private RectTransform	_ref_xMinLimit;
	[SerializeField] private RectTransform	_ref_xMaxLimit;
	[SerializeField] private RectTransform	_ref_yMinLimit;
	[SerializeField] private RectTransform	_ref_yMaxLimit;
	[SerializeField] private List<Image>	_ref_limitImageList;
	[SerializeField] private RectTransform	_ref_Marker_X_Secondary;
	[SerializeField] private RectTransform	_ref_Marker_Y_Secondary;

    [Header("Options")]
	[SerializeField] private bool			_opt_TwoMarkers			            = false;
	[SerializeField] private bool			_opt_showSecondaryMarkers           = false;
    [SerializeField] private bool           _opt_DisplayLimits                  = true;
	[Header("Parameters")]
	[SerializeField] private float			_param_xWidth			            = 1f;
	[SerializeField] private float			_param_yHeight			            = 1f;
    [SerializeField] private Color          _param_limitBaseColor               = Color.black;
    [SerializeField] private Color          _param_limitWarningColor            = Color.red;

	private Vector2			                _state_AxisValues		            = Vector2.zero;
    private Vector2                         _state_AxisValues_Secondary         = Vector2.zero;
    private bool                            _state_limitsInitialized            = false;
    /// <summary>
    /// Each limit holds the minimum in x and the maximum in y, as axis fractions; they are not
    /// clamped.
    /// </summary>
    private Vector2                         _state_xLimits                      = Vector2.zero;
    private Vector2                         _state_yLimits                      = Vector2.zero;
    private bool                            _state_limitWarningActive           = false;

    public void SetAxisValues(Vector2 axisValues)
    {
        // Clamping keeps markers within one width of the origin, so an input of (1.5, -0.3) is
        // stored as (1, -0.3).
        _state_AxisValues.x = Mathf.Clamp(axisValues.x,-1,1);
        _state_AxisValues.y = Mathf.Clamp(axisValues.y,-1,1);
    }
    public void SetSecondaryAxisValues(Vector2 axisValues)
    {
        _state_AxisValues_Secondary.x = Mathf.Clamp(axisValues.x,-1,1);
        _state_AxisValues_Secondary.y = Mathf.Clamp(axisValues.y,-1,1);
    }
    public void SetLimitValues(Vector2 xLimits, Vector2 yLimits)
    {
        // The first call marks the limits as known; until then no limit marker is shown.
        _state_limitsInitialized = true;
        _state_xLimits = xLimits;
        _state_yLimits = yLimits;
    }
    public void SetLimitWarning(bool warningActive)
    {
        _state_limitWarningActive = warningActive;
    }
    private bool CheckLimitsExist()
    {
        // True when any limit is narrower than the full range: x (-1, 1) with y (-0.5, 1) gives
        // true, while all limits at ±1 give false and hide the markers.
        return _state_xLimits.x > -1f || 
               _state_xLimits.y < 1f || 
               _state_yLimits.x > -1f || 
               _state_yLimits.y < 1f;
    }
    void Update()
    {
        float xWidth    = _param_xWidth;
        float yWidth    = _param_yHeight;
        // With xWidth 100 and an axis value of 0.5, the marker sits 50 units right of the origin.
        float xPos      = xWidth * _state_AxisValues.x;
        float yPos      = yWidth * _state_AxisValues.y;

        if (_opt_TwoMarkers)
        {
            // Get the z-component of the positions - we don't want to change them, but we want to make sure the markers agree with eachother
            Vector3 vMarkerLoc = _ref_MarkerGraphic.localPosition;
            Vector3 hMarkerLoc = _ref_MarkerGraphic_2.localPosition;

            // Position the vertical and horizontal markers
            var vMarkerPos = new Vector3(xPos,0, vMarkerLoc.z);
            // The x-marker is held at y 0 and the y-marker at x 0, and each keeps its own z.
            var hMarkerPos = new Vector3(0,yPos, hMarkerLoc.z);
            _ref_MarkerGraphic.localPosition = vMarkerPos;
            _ref_MarkerGraphic_2.localPosition = hMarkerPos;

            // Update a second pair of axis markers if needed
            if (_opt_showSecondaryMarkers)
            {
                // Get the z-component of the positions - we don't want to change them, but we want to make sure the markers agree with eachother
                 vMarkerLoc = _ref_Marker_X_Secondary.localPosition;
                 hMarkerLoc = _ref_Marker_Y_Secondary.localPosition;

                // Set the positon values
                xPos = xWidth * _state_AxisValues_Secondary.x;
                yPos = yWidth * _state_AxisValues_Secondary.y;

                // Position the vertical and horizontal markers
                vMarkerPos = new Vector3(xPos,0, vMarkerLoc.z);
                hMarkerPos = new Vector3(0,yPos, hMarkerLoc.z);
                _ref_Marker_X_Secondary.localPosition = vMarkerPos;
                _ref_Marker_Y_Secondary.localPosition = hMarkerPos;
            }
            // Runs even when the option is off, so turning the option off hides the secondary
            // pair.
            _ref_Marker_X_Secondary.gameObject.SetActive(_opt_showSecondaryMarkers);
            _ref_Marker_Y_Secondary.gameObject.SetActive(_opt_showSecondaryMarkers);

            bool limitsExist = CheckLimitsExist();
            // Limits are skipped unless they are enabled, set through SetLimitValues, and narrower
            // than the full range.
            if (_opt_DisplayLimits && _state_limitsInitialized && limitsExist)
            {
                // Position the limit markers
                float xMinLoc = _state_xLimits.x * xWidth;
                Vector3 pos = _ref_xMinLimit.localPosition;

                var position = new Vector3(xMinLoc, 0, pos.z);
                _ref_xMinLimit.localPosition = position;

                float xMaxLoc = _state_xLimits.y * xWidth;
                pos = _ref_xMaxLimit.localPosition;

                position = new Vector3(xMaxLoc, 0, pos.z);
                _ref_xMaxLimit.localPosition = position;

                float yMinLoc = _state_yLimits.x * yWidth;
                pos = _ref_yMinLimit.localPosition;

                position = new Vector3(0, yMinLoc, pos.z);
                _ref_yMinLimit.localPosition = position;

                float yMaxLoc = _state_yLimits.y * yWidth;
                pos = _ref_yMaxLimit.localPosition;

                position = new Vector3(0,yMaxLoc, pos.z);
                _ref_yMaxLimit.localPosition = position;
                
                // This is called every frame the limits are shown, so a change to the warning flag
                // recolours the markers on the next Update.
                ShowLimitMarkers();
            }
            else
            {
                HideLimitMarkers();
            }
        }
        else
        {
            // Get the z-component of the positions - we don't want to change them, but we want to make sure the markers agree with eachother
            Vector3 markerLoc = _ref_MarkerGraphic.localPosition;

            var position = new Vector3(xPos,yPos, markerLoc.z);
            // One-marker mode leaves the second, secondary and limit markers untouched.
            _ref_MarkerGraphic.localPosition = position;
        }
    }
    /// <summary>
    /// Alerts the TwinAxisMap to hide its limit markers.
    /// </summary>
    public void HideLimitMarkers()
    {
        _ref_xMaxLimit.gameObject.SetActive(false);
        _ref_xMinLimit.gameObject.SetActive(false);
        _ref_yMaxLimit.gameObject.SetActive(false);
        _ref_yMinLimit.gameObject.SetActive(false);
    }
    /// <summary>
    /// Alerts the TwinAxisMap to show its limit markers.
    /// </summary>
    public void ShowLimitMarkers()
    {
        // Update the color of the images to match warning state
        var markerColor = _param_limitBaseColor;
        // Every image in the list gets the same colour.
        if(_state_limitWarningActive)
        {
            markerColor = _param_limitWarningColor;
        }
        for (int i = 0; i < _ref_limitImageList.Count; i++)
        {
            _ref_limitImageList[i].color = markerColor;
        }


        // Activate the game objects
        _ref_xMaxLimit.gameObject.SetActive(true);
        _ref_xMinLimit.gameObject.SetActive(true);
        _ref_yMaxLimit.gameObject.SetActive(true);
        _ref_yMinLimit.gameObject.SetActive(true);
    }

    /// <summary>
    /// Ligthen up the markers or switch back to normal
    /// </summary>
    /// <param name="isHighlighted"></param>
    public void ToggleHighlightedLook(bool isHighlighted)
    {
        Image graphicVerticalMarker = _ref_MarkerGraphic.GetComponent<Image>();
        Image graphicHorizontalMarker = _ref_MarkerGraphic_2.GetComponent<Image>();

        // Highlighted markers turn yellow and grow to 1.1 scale, and unhighlighted ones return to
        // white at scale 1, overriding any earlier colour; both markers need an Image.
        graphicVerticalMarker.color = isHighlighted ? Color.yellow : Color.white;
        graphicHorizontalMarker.color = isHighlighted ? Color.yellow : Color.white;

        graphicVerticalMarker.transform.localScale = (isHighlighted ? 1.1f : 1.0f) * Vector3.one;
        graphicHorizontalMarker.transform.localScale = (isHighlighted ? 1.1f : 1.0f) * Vector3.one;

    }

}
