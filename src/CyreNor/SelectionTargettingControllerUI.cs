/*
 * Drives the on-screen marker for the object under selection or targeting. SetMarker places one of
 * two marker rectangles at a position given as screen fractions, toggles the select and target
 * glyphs, sets the caption and loads the line's points. HideMarker turns all of this off, and
 * Start calls it first and finds an IndicatorPanel in the scene when none was assigned.
 */
using System.Collections.Generic;
using CyreNor;
using CyreNor.Events;
using Shapes;
using TMPro;
using UnityEngine;

namespace CyreNor
{
public class SelectionTargettingControllerUI : MonoBehaviour
{
  #region References
  [SerializeField] private RectTransform _potentialSelectionMarker;
  [SerializeField] private RectTransform _potentialTargetMarker;
  [SerializeField] private IndicatorPanel _edgeIndicatorManager;
  public IndicatorPanel EdgeIndicatorPanel { get { return _edgeIndicatorManager; } }
  public GameObject SelectObjectGlyph;
  public GameObject TargetObjectGlyph;
  public TextMeshProUGUI HighlightedObjText;
  public LineRenderer TacLine;
  #endregion
  
  public struct SelectionMarkerInfo
  {
    public bool DisplayAsTargettingMarker;
    public Vector2 Coordinate;
    public bool CanSelectObject;
    public bool CanTargetObject;
    public string TextInfo;
    public List<Vector3> LinePoints;
  }
  
  #region Main API
  
  private void Start()
  {
    HideMarker();
    if(_edgeIndicatorManager == null)
    {
      _edgeIndicatorManager = FindObjectOfType<IndicatorPanel>();
    }
  }
  #endregion

  public void SetMarker(SelectionMarkerInfo markerInfo)
  {
    // Coordinate is a fraction of the screen: (0.5, 0.25) on a 1920x1080 screen gives (960, 270)
    // pixels.
    var coordinateInUI = new Vector2(markerInfo.Coordinate.x * Screen.width, markerInfo.Coordinate.y * Screen.height);

    // The marker not chosen is not touched here; HideMarker is what deactivates both.
    RectTransform marker = _potentialSelectionMarker;
    if(markerInfo.DisplayAsTargettingMarker)
    {
      marker = _potentialTargetMarker;
    }
    SelectObjectGlyph.SetActive(markerInfo.CanSelectObject);
    TargetObjectGlyph.SetActive(markerInfo.CanTargetObject);
    marker.gameObject.SetActive(true);
    marker.position = coordinateInUI;

      HighlightedObjText.text = markerInfo.TextInfo;

    // A null point list keeps the previous line as it was.
    if(markerInfo.LinePoints != null)
    {
      TacLine.positionCount = markerInfo.LinePoints.Count;
      TacLine.SetPositions(markerInfo.LinePoints.ToArray());
    }
  }

  public void HideMarker()
  {
    
    this._potentialSelectionMarker.gameObject.SetActive(false);
    this._potentialTargetMarker.gameObject.SetActive(false);
    
    SelectObjectGlyph.SetActive(false);
    TargetObjectGlyph.SetActive(false);

    this.HighlightedObjText.text = "";

    // Clears the line to zero points.
    TacLine.positionCount = 0;
    TacLine.SetPositions(new Vector3[0]);
  }
}
}
