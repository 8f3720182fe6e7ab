/*
 * Fills a squadron button from an air section: the airframe's silhouette and outline points, a
 * badge colour taken from the section's palette, and the squadron ID text.
 */
using UnityEngine;
using Shapes;
using TMPro;

namespace CyreNor{
public class AirSectionButton : MonoBehaviour
{
  public Polygon Silhouette_Filled;
  public Polyline Silhouette_Outline;
  public TextMeshProUGUI IDTextObject;
  public Line IDBackground;

  //props
  public AirSection _mySection { get; protected set; }

  public void InitializeMe(AirSection section)
  {
    // A null section returns early and leaves the button as it was, including any section set
    // before.
    if(section == null)
    {
      return;
    }

    _mySection = section;

    // Update Images, colors, text
    var airframe = _mySection._AirframeType;
    // Both point sets are looked up by airframe type: the polygon fills the silhouette and the
    // polyline draws its outline.
    var airframeSilhouette = PrefabLibrary.Instance().GetAircraftPolygon(airframe).points;
    var airframePolyline = PrefabLibrary.Instance().GetAircraftPolyline(airframe).points;
    Silhouette_Filled.SetPoints(airframeSilhouette);
    Silhouette_Outline.SetPoints(airframePolyline);

    var palette = PaletteManagerSO.GetPaletteViaAirSection(section);
    var badgeColors = palette._groupBadgeColors;
    IDBackground.Color = badgeColors.ImageColor;
    IDTextObject.text = section._SquadronID;
  }
}
}
