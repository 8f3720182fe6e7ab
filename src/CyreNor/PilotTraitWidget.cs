/*
 * When the widget gains control, opens the pilot trait selection window, preselects the pilot of
 * the selected aircraft slot's spawned aircraft, and locks scene selection until control is
 * revoked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotTraitWidget : ScenarioEditorWidget
    {
        [SerializeField] private PilotTraitSelectionWindow _pilotTraitSelectionWindow;
        
        public override void GrantControl(MonoBehaviour selectedObject)
        {
            base.GrantControl(selectedObject);

            _pilotTraitSelectionWindow.OpenWindow();

            if (selectedObject is ScenarioEditorAircraftSlot)
            {
                // Sections and other selections open the window with no pilot preselected.
                _pilotTraitSelectionWindow.TrySelectPilotFromCurrentAircraft((selectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft);
            }
            
            SelectionTargettingController.SetSelectionLock(lockSelection: true);
        }

        public override void RevokeControl()
        {
            base.RevokeControl();
            
            SelectionTargettingController.SetSelectionLock(lockSelection: false);
        }
    }
}
