/*
 * UI panel that picks one aircraft to show, fills its info panel, pilot panel and badge colour,
 * and shows or hides these along with extra graphics. UpdateRenderers picks the aircraft from the
 * inherited selected and target aircraft based on team and options, then calls SetMyAircraft and
 * sets visibility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor.UI
{
    public class SelectedAircraftPanel : UIBaseObject
    {
        [Header("Object References")]
        [SerializeField] AircraftInfoPanel _aircraftPanel;
        [SerializeField] PilotPanel _pilotPanel;
        [SerializeField] ColorUpdater _badgeColorUpdater;
        [SerializeField] List<GameObject> _ref_miscGraphics;

        [Header("Options")]
        [SerializeField] bool _opt_renderEnemyAircraft = false;
        [SerializeField] bool _opt_hidePilotPanel = false;

        Aircraft _state_aircraftDisplayed;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The info and pilot panels are handed the aircraft even when it is null; the badge is
        /// hidden in that case.
        /// </summary>
        public void SetMyAircraft(Aircraft aircraftToSet)
        {
            _state_aircraftDisplayed = aircraftToSet;
            _aircraftPanel.SetDisplayAircraft(_state_aircraftDisplayed);
            _pilotPanel.SetAircraft(_state_aircraftDisplayed);

            if (_state_aircraftDisplayed != null)
            {
                // The aircraft is assigned before the colour refresh so the badge picks up the new
                // aircraft's colours.
                _badgeColorUpdater._parentAircraft = _state_aircraftDisplayed;
                _badgeColorUpdater.RefreshColors();
                _badgeColorUpdater.gameObject.SetActive(true);
            }
            else
            {
                _badgeColorUpdater.gameObject.SetActive(false);
            }
        }

        public override void UpdateRenderers()
        {
            Aircraft toRender = null;
            AirForceType playerTeam = ScrambleEngineManager.Get_MainPlayerAirforce();
            // Stays Unknown when nothing is selected, which then sends the choice to the target
            // aircraft or the empty selection depending on the option.
            AirForceType attackerTeam = AirForceType.Unknown;

            if(_selectedAircraft != null)
            {
                attackerTeam = _selectedAircraft.info.airForce;
            }

            // With enemy rendering on, a selected aircraft not on the player's team is shown, and
            // otherwise the target; with it off, a player-team selection is shown, and otherwise
            // the target.
            if (_opt_renderEnemyAircraft)
            {
                if(attackerTeam != playerTeam)
                {
                    toRender = _selectedAircraft;
                }
                else
                {
                    toRender = _targetAircraft;
                }
            }
            else
            {
                if(attackerTeam == playerTeam)
                {
                    toRender = _selectedAircraft;
                }
                else
                {
                    toRender = _targetAircraft;
                }
            }

            SetMyAircraft(toRender);

            // Elements stay visible only while the panel isn't hiding and an aircraft is selected,
            // even if the chosen aircraft to show is null.
            bool elementsEnabled = !_state_Hiding && _selectedAircraft != null;

            if (elementsEnabled)
            {
                _aircraftPanel.gameObject.SetActive(true);
                if (_opt_hidePilotPanel)
                {
                    _pilotPanel.gameObject.SetActive(false);
                }
                else
                {
                    _pilotPanel.gameObject.SetActive(true);
                }
            }
            else
            {
                _aircraftPanel.gameObject.SetActive(false);
                _pilotPanel.gameObject.SetActive(false);
            }

            foreach(var obj in _ref_miscGraphics)
            {
                obj.SetActive(elementsEnabled);
            }
        }
    }
}
