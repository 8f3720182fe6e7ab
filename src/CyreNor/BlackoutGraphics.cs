/*
 * Darkens a full-screen overlay as the selected pilot loses blood in the head, recomputed every
 * frame from Update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
  public class BlackoutGraphics : UIBaseObject
  {
    [SerializeField] Image _ref_backgroundOverlay;
    [SerializeField] float _param_consciousRatioFloor = 0.5f;
    [SerializeField] float _param_maxGraphicAlpha = 0.50f;

    public override void UpdateRenderers()
    {
      float newAlpha = 0;
      if(_state_Hiding == false)
      {
        // Overlay graphic
        var state = _selectedAircraft._visibleStates;
        if(state.PilotStates.IsPassedOut){ newAlpha = _param_maxGraphicAlpha; }
        else
        {

          float normalizedVblood = Mathf.Clamp(_selectedAircraft._visibleStates.PilotStates.BloodInHead, 0, 1);
          // Blood at 0.5 or above gives no tint and 0 gives full tint. A value of 0.25 gives half,
          // so with max alpha 0.5 the overlay alpha is 0.25. Passing out forces the maximum.
          float alphaScalar = Mathf.InverseLerp(0.5f, 0, normalizedVblood);
          newAlpha = _param_maxGraphicAlpha*alphaScalar;
        }
      }
      var filterColor = _ref_backgroundOverlay.color;
      filterColor.a = newAlpha;
      _ref_backgroundOverlay.color = filterColor;
    }

    void Update(){UpdateRenderers();}
  }
}
