/*
 * Shows a details panel for the pilot of the selected aircraft; a player input button toggles it,
 * and a master enable option gates it. Update handles the toggle and fills the panel as it opens.
 * UpdateRenderers closes the panel and resets the toggle while hiding, and refreshes it while
 * open. UpdateDisplayedInformation takes identity from the pilot data and career figures from the
 * current squadron when the pilot is found there. It takes match figures from the simulated states
 * and stat tracker, and rebuilds trait rows by cloning a template.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Rewired;
using CyreNor;

namespace CyreNor
{
    public class PilotDetailsWindow : UIBaseObject
    {
        [SerializeField] GameObject _contentContainer;
        [SerializeField] TextMeshProUGUI _pilotName;
        [SerializeField] TextMeshProUGUI _pilotNationality;
        [SerializeField] Image _portrait;

        [SerializeField] TextMeshProUGUI _rank;
        [SerializeField] TextMeshProUGUI _careerKills;
        [SerializeField] TextMeshProUGUI _careerAssists;
        [SerializeField] TextMeshProUGUI _careerSortieCount;
        [SerializeField] TextMeshProUGUI _careerDaysInSquadron;
        [SerializeField] TextMeshProUGUI _careerAccuracy;
        [SerializeField] TextMeshProUGUI _careerAircraftLost;


        [SerializeField] TextMeshProUGUI _matchKills;
        [SerializeField] TextMeshProUGUI _matchAssists;
        [SerializeField] TextMeshProUGUI _matchDamageInflicted;
        [SerializeField] TextMeshProUGUI _matchDamageReceived;
        [SerializeField] TextMeshProUGUI _matchAccuracy;

        [SerializeField] GameObject _pilotTraitPrefab;

        /// <summary>
        /// Holds the trait rows cloned in the last refresh so the next refresh can destroy them
        /// first; without this, rows would pile up on every refresh.
        /// </summary>
        private List<GameObject> _spawnedPilotTraitEntries = new List<GameObject>();

        /// <summary>
        /// True while the player has the panel open; cleared on hiding so the panel comes back
        /// closed.
        /// </summary>
        private bool _userHasToggledVisibility = false;

        [SerializeField] bool _opt_masterEnableFeature = false;
        public override void UpdateRenderers()
        {
            // Hiding or a disabled feature force-closes the panel and clears the toggle, so the
            // player has to press the button again to reopen it.
            if (_state_Hiding || !_opt_masterEnableFeature)
            {
                _contentContainer.SetActive(false);
                _userHasToggledVisibility = false;
                return;
            }
            // Refreshes only while open, so a closed panel does no lookups.
            if (_userHasToggledVisibility)
                UpdateDisplayedInformation();
        }

        private void Update()
        {
            if (!_opt_masterEnableFeature)
            {
                _contentContainer.SetActive(false);
                return;
            }
            // The toggle is ignored while hiding, which keeps the container and the flag
            // consistent with the forced close in UpdateRenderers.
            if (BrInput.Player.GetButtonDown(142) && !_state_Hiding)
            {
                _userHasToggledVisibility = !_userHasToggledVisibility;
                _contentContainer.SetActive(_userHasToggledVisibility);
                if (_userHasToggledVisibility)
                    UpdateDisplayedInformation();
            }
        }

        private void UpdateDisplayedInformation()
        {
            // Information from aircraft alone
            Aircraft selectedAircraft = SelectionTargettingController.GetSelectedAircraft;
            // With no selected aircraft nothing is written, and the panel keeps whatever it last
            // showed.
            if (selectedAircraft != null)
            {
                // set immediate visible information
                PilotData pilot = selectedAircraft._pilot;
                _pilotName.text = pilot.Name;
                _pilotNationality.text = "Nationality: " + pilot.Nationality.ToString();
                _portrait.sprite = PrefabLibrary.GetPilotPortrait(pilot.Nationality, pilot.ImageID);
                _rank.text = "Rank: " + pilot.Rank.ToString();

                // set career information
                CampaignPilotToken pilotToken = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(pilot.ID);
                // Career lines appear only when the pilot's ID is found in the current squadron;
                // when no token is found they are hidden instead of showing old values.
                _careerKills.gameObject.SetActive(pilotToken != null);
                _careerAssists.gameObject.SetActive(pilotToken != null);
                _careerSortieCount.gameObject.SetActive(pilotToken != null);
                _careerDaysInSquadron.gameObject.SetActive(pilotToken != null);
                _careerAccuracy.gameObject.SetActive(pilotToken != null); 
                _careerAircraftLost.gameObject.SetActive(pilotToken != null);

                if(pilotToken != null)
                {
                    PilotCareerStats pilotCareerStats = pilotToken._associatedPilot.Stats;

                    _careerKills.text = "Career Kills: " + pilotCareerStats.Kills.ToString();
                    _careerAssists.text = "Career Assists: ";
                    _careerSortieCount.text = "Career Sortie Count: ";
                    _careerDaysInSquadron.text = "Career Days In Squadron: ";
                    _careerAccuracy.text = "Career Accuracy: ";
                    _careerAircraftLost.text = "Career Aircraft Lost: ";
                }

                // set match information
                AircraftGameplayStates states = selectedAircraft._simStates;
                // Match figures come from the simulated states, while the other HUD panels use the
                // visible states. Damage totals are looked up in the stat tracker by the
                // aircraft's airspace ID.
                _matchKills.text = "Match Kills: " + states.PilotStates.KillsThisMatch.ToString();
                _matchAssists.text = "Match Assists: ";
                _matchDamageInflicted.text = "Match Damage Inflicted: " + (ScrambleEngineManager.StatTracker.GetTotalDamageDoneByAircraft(selectedAircraft.info.AirspaceID)).ToString();
                _matchDamageReceived.text = "Match Damage Received: " + ScrambleEngineManager.StatTracker.GetTotalDamageReceivedByAircraft(selectedAircraft.info.AirspaceID).ToString();
                _matchAccuracy.text = "Match Accuracy: ";

                //update pilot traits
                foreach (var item in _spawnedPilotTraitEntries)
                {
                    // Old rows are destroyed and the list is cleared before any new clone is
                    // added, so the list only holds rows from this refresh.
                    Destroy(item);
                }
                _spawnedPilotTraitEntries.Clear();
                List<PilotTrait> traits = pilot.Traits;
                foreach (var item in traits)
                {
                    // Each row is cloned into the template's own parent with local transform
                    // values kept (worldPositionStays false). The row is then activated
                    // explicitly, so a clone of an inactive template still shows.
                    GameObject newTraitEntry = GameObject.Instantiate(_pilotTraitPrefab, _pilotTraitPrefab.transform.parent, false);
                    newTraitEntry.SetActive(true);
                    _spawnedPilotTraitEntries.Add(newTraitEntry);
                    // The template must carry a PilotDetailsTraitEntry component, or GetComponent
                    // yields null and the call throws.
                    newTraitEntry.GetComponent<PilotDetailsTraitEntry>().Initialize(item);
                }
            }
        }
    }
}
