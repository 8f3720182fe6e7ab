/*
 * A list entry for one aircraft. SetTargetAircraft stores the aircraft and passes it to the
 * optional info panel and gimbal, and SelectAircraft sends it to the owning
 * AircraftSelectionPanel. Each selection change recolors the background: HighlightColor when the
 * selected aircraft is this one, or the color captured in Awake otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using CyreNor.Events;

namespace CyreNor.UI
{
    public class SelectAircraftButton : MonoBehaviour
    {
        public Image BackgroundImage;
        public Color HighlightColor = Color.green;
        Color _originalColor;

        public AircraftSelectionPanel selPanel;
        public int planeID;

        public Aircraft _aircraft { get; protected set; }

        [SerializeField] AircraftInfoPanel infoPanel;
        [SerializeField] GimbalRotation gimbalRotation;

        void Awake()
        {
            if (BackgroundImage)
            {
                // Captured once, before any highlight, so it is the color SetBackgroundColor
                // restores.
                _originalColor = BackgroundImage.color;
            }
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
        }

        private void OnDestroy() {
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
        }

        void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
        {
            // Selections of other types leave the color unchanged.
            if (newlySelectedObject is Aircraft)
            {
                SetBackgroundColor(newlySelectedObject as Aircraft);
            }
            else if (newlySelectedObject is ScenarioEditorAircraftSlot)
            {
                SetBackgroundColor((newlySelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft);
            }
        }

        public void SetTargetAircraft(Aircraft target)
        {
            if (target == null)
            {
                // A null target is ignored, keeping any earlier aircraft and panel contents.
                return;
            }

            _aircraft = target;
            infoPanel?.SetDisplayAircraft(target);
            gimbalRotation?.SetTargetPlane(target);
        }

        public void SelectAircraft()
        {
            if (selPanel)
            {
                Debug.Log("SelectAircraftButton :: Button selects " + _aircraft.name);
                selPanel.HandleSelectAircraftButton(_aircraft);
            }
        }

        void SetBackgroundColor(Aircraft target)
        {
            if (BackgroundImage)
            {
                BackgroundImage.color = (target == _aircraft) ? HighlightColor : _originalColor;
            }
        }

    }
}
