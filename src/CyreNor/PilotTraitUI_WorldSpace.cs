/*
 * Passes this UI object's hiding state to a world-space shapes drawer, enabling it and restarting
 * its fade when shown. Nothing happens when no drawer is assigned.
 */
using UnityEngine;
using Shapes;

namespace CyreNor
{
    public class PilotTraitUI_WorldSpace : UIBaseObject
    {
        [Header("References")]
        [SerializeField] PilotTraitUI_WorldSpace_Shapes _ref_shapesDrawer;
        public override void UpdateRenderers()
        {
            bool renderingActive = !_state_Hiding;
            if(_ref_shapesDrawer != null)
            {
                _ref_shapesDrawer.SetEnabled(renderingActive);
                if(renderingActive)
                    _ref_shapesDrawer.ResetFadeTween();
            }
        }
    }
}
