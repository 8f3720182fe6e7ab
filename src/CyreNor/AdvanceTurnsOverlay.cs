/*
 * Shows one graphics parent only while the scramble engine reports auto-advancing and this overlay
 * isn't hiding.
 */
using UnityEngine;
namespace CyreNor
{
    public class AdvanceTurnsOverlay : UIBaseObject
    {
        [SerializeField] private GameObject _ref_masterGraphicsParent;
        // -----------------------------------
        // Update Renderers
        // -----------------------------------------------
        public override void UpdateRenderers()
        {
            bool displayMe;

            displayMe = (ScrambleEngineManager.Get_IsMatchAutoAdvancing() && (!_state_Hiding));
            // Both conditions are re-read on every call, so the parent follows them.
            _ref_masterGraphicsParent.SetActive(displayMe);
        }
    }
}
