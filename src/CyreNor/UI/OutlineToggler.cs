/*
 * Toggles highlight and mouse-over components for an object tied to an aircraft, either directly
 * or through a Ghost's AircraftReference. UpdateRenderers compares that aircraft with the current
 * selection, which can be an aircraft, a scenario editor slot or a whole scenario editor section.
 * On a match, and when not hiding, it enables the highlight components and sets the shared outline
 * color from the section's palette. Mouse enter and exit events, raised by Unity or forwarded by
 * MouseOverOutlineCollider, enable the mouse-over components and keep a static list of
 * mouse-outlined aircraft shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using cakeslice;
using CyreNor.Events;
using DG.Tweening;

namespace CyreNor.UI
{
    /// <summary>
    /// OutlineToggler turns on/off outline effects and highlights. Attach
    /// to an object with renderer references in order to enable the logic
    /// for having the object be outlined, highlighted, show an icon, or a
    /// blip, etc. based on the real world situation and player interaction
    /// (e.g. mouse over).
    /// </summary>
    public class OutlineToggler : UIBaseObject
    {
        public GameObject ParentOfOutlineableMeshes { get { return _parentOfOutlineableMeshes; } }

        [Header("Outline")]
        [SerializeField] MonoBehaviour _parentOutlineableObject;
        [SerializeField] GameObject _parentOfOutlineableMeshes;
        [SerializeField] public List<MonoBehaviour> _enableComponentsOnHighlight;

        [Header("Mouse Over")]
        [SerializeField] bool _enableMouseOver = true;
        [SerializeField] public List<MonoBehaviour> _enableComponentsOnMouseOver;

        /// <summary>
        /// Being static, it holds entries from every OutlineToggler. An aircraft is added at most
        /// once and removed on mouse exit.
        /// </summary>
        protected static List<Aircraft> _mouseOutlinedAircraft = new List<Aircraft>();

        protected override void Start()
        {
            base.Start();

            // Applies the current airspace mode at start, so a toggler created after a mode change
            // starts in that mode.
            SetAirspaceMode(Airspace.GetMode());
        }

        public override void UpdateRenderers()
        {
            bool highlightCheck = false;
            var aircraft = ParentAircraft;
            if (aircraft != null)
            {
                if (_selectedObject is Aircraft)
                {
                    highlightCheck = (_selectedObject as Aircraft) == aircraft;
                }
                else if (_selectedObject is ScenarioEditorAircraftSlot)
                {
                    highlightCheck = (_selectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft == aircraft;
                }
                else if (_selectedObject is ScenarioEditorSection)
                {
                    // A selected section highlights every aircraft in its _Planes list at once.
                    highlightCheck = (_selectedObject as ScenarioEditorSection).Section._Planes.Contains(aircraft);
                }
            }

            if ((_state_Hiding == false) && highlightCheck && aircraft != null)
            {   // show outline
                UnityEngine.Debug.Log("OutlineToggler :: Show outline for aircraft: " + aircraft.name);
                // lineColor1 on the OutlineEffect instance is one shared value, so the palette of
                // the aircraft handled last sets it. It is skipped when no instance exists or the
                // aircraft has no section.
                if (cakeslice.OutlineEffect.Instance != null && aircraft.info.section != null)
                {
                    cakeslice.OutlineEffect.Instance.lineColor1 = PaletteManagerSO.GetPaletteViaAirSection(aircraft.info.section)._outlineColors.OutlineColor1;
                }
            }

            foreach (var examinedComponent in _enableComponentsOnHighlight)
            {
                if (examinedComponent != null)
                {
                    examinedComponent.enabled = (_state_Hiding == false) && highlightCheck;
                }
            }

            // In the Simulation match state, every UpdateRenderers call turns the mouse-over
            // graphics off, while MouseOutlinedAircraft is left unchanged.
            if ((ScrambleEngineManager.ActiveGameplayManager is MatchManager)
                && (ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState == MatchState.Simulation)
            {
                ToggleMouseOverGraphics(false);
            }
        }

        private Aircraft ParentAircraft 
        {
            get
            {
                if (_parentOutlineableObject is Aircraft)
                {
                    return _parentOutlineableObject as Aircraft;
                }
                else if (_parentOutlineableObject is Ghost)
                {
                    return (_parentOutlineableObject as Ghost).AircraftReference;
                }
                return null;
            }
        }

        private bool CanShowMouseOver
        {
            get
            {
                // Mouse-over is off when player 0's last active Rewired controller is a joystick,
                // so hovering does nothing while a gamepad is in use.
                return _enableMouseOver
                   && !_state_Hiding
                   && Rewired.ReInput.players.GetPlayer(0).controllers.GetLastActiveController().type != Rewired.ControllerType.Joystick;
            }
        }

        public static List<Aircraft> MouseOutlinedAircraft { get { return _mouseOutlinedAircraft; } }

        void OnMouseEnter()
        {
            HandleMouseEnter();
        }

        public void HandleMouseEnter()
        {
            if (CanShowMouseOver)
            {
                var aircraft = ParentAircraft;
                if (aircraft != null)
                {
                    // Toggles for an aircraft react only to controlled aircraft. Objects with no
                    // aircraft show mouse-over without this check.
                    if (aircraft._visibleStates.IsControlled)
                    {
                        ToggleMouseOverGraphics(true);
                        if (_mouseOutlinedAircraft.Contains(aircraft) == false)
                        {
                            _mouseOutlinedAircraft.Add(aircraft);
                        }
                    }
                }
                else
                {
                    ToggleMouseOverGraphics(true);
                }
            }
        }

        void OnMouseExit()
        {
            HandleMouseExit();
        }

        public void HandleMouseExit()
        {
            // Exit always clears the graphics, even if enter showed nothing because
            // CanShowMouseOver was false.
            ToggleMouseOverGraphics(false);
            var aircraft = ParentAircraft;
            if (aircraft != null && _mouseOutlinedAircraft.Contains(aircraft))
            {
                _mouseOutlinedAircraft.Remove(aircraft);
            }
        }

        private void ToggleMouseOverGraphics(bool toggle)
        {
            foreach (var examinedComponent in _enableComponentsOnMouseOver)
            {
                if (examinedComponent != null)
                {
                    examinedComponent.enabled = toggle;
                }
            }
        }

    }
}
