/*
 * Options entry that runs the base button handling and then opens the control rebinding screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor.Options
{
    public class ControlsRebindingEntry : OptionMenuEntry
    {

        #region PUBLIC METHODS

        public override void HandleButtonPress()
        {
            base.HandleButtonPress();

            ControlRebindingScreenHelper.ShowControlRebinding();
        }

        #endregion PUBLIC METHODS
    }
}
