/*
 * Fades a full-screen stress overlay by how far the selected aircraft's felt vertical G exceeds
 * the pilot's blackout floor, and recomputes it every frame from Update. While the object is
 * hiding, the overlay alpha is forced to zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor {
    public class StressOverlayGraphics : UIBaseObject {
        [SerializeField] bool _opt_renderGhostStressInPlanning = true;
        [SerializeField] float _param_gDifferenceForFullGraphics = 2f;
        [SerializeField] float _param_maxOverlayAlpha = 1f;

        [SerializeField] Image _ref_stressOverlay;
        public override void UpdateRenderers() {

            float overlayAlpha = 0f;
            if (!_state_Hiding) {
                float blackoutGs = _selectedAircraft._visibleStates.PilotStates.BlackoutGFloor;
                AircraftPhysicsStates states = _selectedAircraft._visibleStates.PhysicsStates;
                // During planning, the ghost aircraft's predicted physics replaces the live state,
                // so the overlay previews the stress of the planned manoeuvre.
                if (_opt_renderGhostStressInPlanning && Airspace.InPlanning()) {
                    states = _selectedAircraft.GhostObject.VisiblePhysicsStates;
                }
                float gDifference = states.StateDerivatives.feltGs.y - blackoutGs;
                // InverseLerp clamps to 0..1. With the default 2 G span, 5 felt G over a 4 G floor
                // gives 0.5 and an alpha of 0.5 at the default maximum. Anything at or below the
                // floor gives 0.
                float gAmount = Mathf.InverseLerp(0f, _param_gDifferenceForFullGraphics, gDifference);
                overlayAlpha = Mathf.Lerp(0f, _param_maxOverlayAlpha, gAmount);
            }
            Color col = _ref_stressOverlay.color;
            col.a = overlayAlpha;
            _ref_stressOverlay.color = col;
        }

        void Update() {
            UpdateRenderers();
        }
    }
}
