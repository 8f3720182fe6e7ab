/*
 * Runs a trait editing window. On Start it creates one toggle button per trait definition in the
 * library, keyed by name. It also subscribes to selection changes, so selecting an aircraft loads
 * that pilot's traits into the buttons and labels. Button callbacks add or remove a trait, and the
 * randomizer reassigns traits. Each of these acts on the aircraft the dropdown picks: the current
 * selection, the player's air force, the enemy or every plane. OnDestroy removes the subscription
 * made in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace CyreNor
{
    public class PilotTraitSelectionWindow : MonoBehaviour
    {

        [SerializeField] GameObject _window;
        [SerializeField] Transform _traitsContainer;
        [SerializeField] PilotTraitSelectionButton _traitPrefab;

        private PilotData _selectedPilot;

        //SELECTED PILOT DETAILS
        [SerializeField] TextMeshProUGUI _pilotNameText;
        [SerializeField] TextMeshProUGUI _pilotRankText;
        [SerializeField] TextMeshProUGUI _pilotAircraftIDText;

        [SerializeField] GameObject _traitRandomizerObject;
        [SerializeField] TMP_Dropdown _dropdown;

        [SerializeField] bool _hideOnStart = true;

        private bool _enabled;
        /// <summary>
        /// Keyed by trait name; Dictionary.Add throws on a duplicate name, which would stop Start
        /// before the selection handler is subscribed.
        /// </summary>
        private Dictionary<string, PilotTraitSelectionButton> _traitButtonsDictionary = new Dictionary<string, PilotTraitSelectionButton>();

        // Start is called before the first frame update
        void Start()
        {
            List<PilotTraitDefinition> traitsDefinitions = PilotTraitLibrary.TraitsDefinitions;

            foreach (var item in traitsDefinitions)
            {
                PilotTraitSelectionButton traitButton = GameObject.Instantiate(_traitPrefab, _traitsContainer);
                traitButton.Initialise(item, this);
                _traitButtonsDictionary.Add(item.Name, traitButton);
            }

            SelectionTargettingController.OnSelectedObjectChanged += TrySelectPilotFromCurrentAircraft;

            // Closing runs after the buttons are built, so they exist even while the window starts
            // hidden.
            if (_hideOnStart)
                CloseWindow();
        }

        private void OnDestroy()
        {
            SelectionTargettingController.OnSelectedObjectChanged -= TrySelectPilotFromCurrentAircraft;
        }

        public void TrySelectPilotFromCurrentAircraft(MonoBehaviour selectedObject)
        {
            // Null and non-aircraft selections leave the previously selected pilot in place.
            if (selectedObject != null && selectedObject is Aircraft)
            {
                Aircraft aircraft = (Aircraft)selectedObject;
                HandlePilotSelected(aircraft._pilot);
            }
        }

        public void OpenWindow()
        {
            _window.SetActive(true);
            _traitRandomizerObject.SetActive(true);
            _enabled = true;
        }

        public void CloseWindow()
        {
            _window.SetActive(false);
            _traitRandomizerObject.SetActive(false);
            _enabled = false;
        }

        /// <summary>
        /// Applies to every aircraft in the dropdown's scope, not just the pilot shown, and does
        /// not refresh the button icons.
        /// </summary>
        public void UpgradeSelectedPilotTrait(PilotTraitDefinition traitDefinition)
        {
            List<Aircraft> aircraftList = GetAirplaneListFromDropdown();

            foreach (var plane in aircraftList)
            {
                plane._pilot.AddTrait(traitDefinition);
            }
        }

        public void DowngradeSelectedPilotTrait(PilotTraitDefinition traitDefinition)
        {
            List<Aircraft> aircraftList = GetAirplaneListFromDropdown();

            foreach (var plane in aircraftList)
            {
                plane._pilot.RemoveTrait(traitDefinition);
            }
        }

        public void HandlePilotSelected(PilotData pilot)
        {
            _selectedPilot = pilot;
            UpdateIcons();
        }

        /// <summary>
        /// Each plane's traits are cleared and then refilled with distinct random picks, because
        /// each pick is removed from that plane's candidate list. Integer Random.Range excludes its
        /// upper bound, which keeps the index in range. Asking for more traits than exist empties
        /// the list, and indexing an empty list then throws.
        /// </summary>
        public void AssignRandomTraits(int traitNumberPerAircraft)
        {
            List<Aircraft> aircraftList = GetAirplaneListFromDropdown();

            foreach (var plane in aircraftList)
            {
                List<PilotTrait> traitsAllowed = PilotTraitLibrary.GetAllPilotTraits();
                plane._pilot.ClearMyTraits();
                for (int i = 0; i < traitNumberPerAircraft; i++)
                {
                    PilotTrait newTrait = traitsAllowed[Random.Range(0, traitsAllowed.Count)];
                    plane._pilot.AddTrait(newTrait.LoadedDefinition);
                    traitsAllowed.Remove(newTrait);
                }
            }
        }

        private List<Aircraft> GetAirplaneListFromDropdown()
        {
            List<Aircraft> aircraftList = new List<Aircraft>();
            // These cases must match the dropdown's option order: 0 is the current selection, 1
            // the player air force, 2 the enemy and 3 all planes. Any other value returns an empty
            // list.
            switch (_dropdown.value)
            {
                //currently selected
                case 0:
                    object selectedObject = SelectionTargettingController.GetSelectedObject();
                    if (selectedObject is ScenarioEditorAircraftSlot)
                    {
                        // A scenario editor slot contributes the aircraft it spawned; any other
                        // selection type leaves the list empty.
                        aircraftList.Add((selectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft);
                    }
                    else if (selectedObject is Aircraft)
                    {
                        aircraftList.Add(selectedObject as Aircraft);
                    }
                    break;

                //player airforce
                case 1:
                    // The player's air force is read from the main player's first plane, so this
                    // index needs the player to own at least one plane.
                    aircraftList = Airspace.GetPlanesByAirforce(ScrambleEngineManager.PlayerModel.MainPlayer().MyPlanes()[0].info.airForce);
                    break;
                //enemy airforce
                case 2:
                    aircraftList = Airspace.GetEnemyPlanesByAirforce(ScrambleEngineManager.PlayerModel.MainPlayer().MyPlanes()[0].info.airForce);
                    break;
                //all planes
                case 3:
                    aircraftList = Airspace.AllPlanes();
                    break;
            }

            return aircraftList;
        }

        private void UpdateIcons()
        {
            // UpdateIcons is only reached through HandlePilotSelected, after _selectedPilot has
            // been assigned.
            List<PilotTrait> traitsAlreadyEnabled = _selectedPilot.Traits;

            foreach (var trait in _traitButtonsDictionary)
            {
                string buttonTraitID = trait.Value.MyTraitDefinition.TraitID;

                //pilot has the trait if one with the button's trait ID is found
                bool pilotHasTrait = traitsAlreadyEnabled.Find((x) => { return x.LoadedDefinition.TraitID == buttonTraitID; }) != null;
                trait.Value.OverrideActiveStatus(pilotHasTrait);
            }
            _pilotAircraftIDText.text = _selectedPilot.assignedAircraftID;
            _pilotNameText.text = _selectedPilot.Name;
            _pilotRankText.text = _selectedPilot.Progression._decorations._rank.ToString();
        }
    }
}
