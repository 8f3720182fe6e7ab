/*
 * Builds and refreshes a squadron management screen that lists the current squadron's aircraft and
 * pilots as clickable icons, shows details for whichever one is selected, and displays the
 * campaign's repair and rest point totals. Each time the component is enabled it destroys the old
 * icons, rebuilds both lists from the squadron data, fills the detail panel and refreshes the
 * point counters, in that order. Clicking an icon stores that aircraft or pilot in a shared
 * selection field and redraws the matching detail panel. Aircraft icons also carry a repair button
 * that hands the aircraft to the campaign manager while repair points remain.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class CampaignSquadronManagement : MonoBehaviour
    {
        /// <summary>
        /// Holds either a SquadronAircraftData or a CampaignPilotToken. The detail panel is chosen
        /// by checking its runtime type, so any other type shows nothing.
        /// </summary>
        [SerializeField]
        private object _selectedItem;

        [SerializeField]
        private GameObject _manageAircraftIconPrefab;
        [SerializeField]
        private GameObject _managePilotIconPrefab;

        [SerializeField]
        private Transform _aircraftIconsContainer;
        [SerializeField]
        private Transform _pilotIconsContainer;
        [SerializeField]
        private Transform _pilotInfoContainer;
        [SerializeField]
        private Transform _aircraftInfoContainer;
        [SerializeField]
        private Transform _purchaseAircraftContainer;
        [SerializeField]
        private Transform _hirePilotsContainer;

        [SerializeField]
        private TextMeshProUGUI _aircraftStatusText;
        [SerializeField]
        private TextMeshProUGUI _aircraftTypeText;
        [SerializeField]
        private TextMeshProUGUI _aircraftWearText;
        [SerializeField]
        private TextMeshProUGUI _pilotNameText;
        [SerializeField]
        private TextMeshProUGUI _pilotTraitsText;
        [SerializeField]
        private TextMeshProUGUI _pilotFatigueText;
        [SerializeField]
        private TextMeshProUGUI _pilotTotalDistanceText;
        [SerializeField]
        private TextMeshProUGUI _pilotTotalDamageDealt;
        [SerializeField]
        private TextMeshProUGUI _pilotTotalDamageReceived;
        [SerializeField]
        private TextMeshProUGUI _pilotMaxSpeed;
        [SerializeField]
        private TextMeshProUGUI _pilotMaxGsPulled;
        [SerializeField]
        private TextMeshProUGUI _pilotTotalKills;

        [SerializeField]
        private Button _purchaseAircraftButton;
        [SerializeField]
        private Button _hirePilotsButton;

        [SerializeField]
        private TextMeshProUGUI _repairPointsDisplayText;
        [SerializeField] 
        private TextMeshProUGUI _restPointsDisplayText;

        [SerializeField]
        private CampaignActivitySendMenu _activityMenu;

        /// <summary>
        /// Maps each listed pilot to its icon so UpdateEntryFromPilot can find the icon's status
        /// text. It is cleared whenever the pilot icons are destroyed, because CreatePilotIcons
        /// uses Add, which throws on a key that is already present.
        /// </summary>
        private Dictionary<CampaignPilotToken, GameObject> pilotEntries = new Dictionary<CampaignPilotToken, GameObject>();

        // Start is called before the first frame update
        private void Start()
        {
            // Registered once, here rather than in OnEnable, so re-enabling the screen does not
            // stack duplicate listeners on these persistent buttons.
            _purchaseAircraftButton.onClick.AddListener(OpenPurchaseAircraft);
            _hirePilotsButton.onClick.AddListener(OpenHirePilots);
        }

        /// <summary>
        /// Deletion must come before creation so the pilot dictionary is empty before it is
        /// refilled. Aircraft icons are built before the info update because CreateAircraftIcons
        /// picks the first listed aircraft when nothing is selected yet.
        /// </summary>
        public void OnEnable()
        {
            DeleteCreatedIcons();
            CreateAircraftIcons();
            CreatePilotIcons();
            UpdateInfoFromSelectedItem();
            UpdateResourcesText();
        }

        /// <summary>
        /// Reads the repair and rest point pools straight from the campaign data, so it is called
        /// again after any action that spends points.
        /// </summary>
        public void UpdateResourcesText()
        {
            _repairPointsDisplayText.text = $"Repair points: " +
                PersistentSingleton<CampaignManager>.Instance.CampaignData._aircraftWearManager._resourcePoints;
            _restPointsDisplayText.text = $"Rest points: " +
                PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotStaminaManager._resourcePoints;

        }

        /// <summary>
        /// Logs an error and leaves both panels unchanged if nothing is selected, which happens
        /// when there is no prior selection and no non-destroyed aircraft.
        /// </summary>
        private void UpdateInfoFromSelectedItem()
        {
            if (_selectedItem == null)
            {
                Debug.LogError("selected items null");
                return;
            }
            if (_selectedItem is SquadronAircraftData)
            {
                UpdateInfoAsAircraft();
            }
            else if (_selectedItem is CampaignPilotToken)
            {
                UpdateInfoAsPilot();
            }
        }

        private void UpdateInfoAsPilot()
        {
            _aircraftInfoContainer.gameObject.SetActive(false);
            _pilotInfoContainer.gameObject.SetActive(true);

            CampaignPilotToken pilot = (_selectedItem as CampaignPilotToken);

            _pilotNameText.text = "Pilot name: " + pilot._associatedPilot.Name;
            _pilotFatigueText.text = "Pilot stamina: " + pilot._stamina;
            string pilotTraits = "";
            // Joins trait names with a space after each one, so "Ace" and "Calm" give "Ace Calm ".
            // A pilot with no traits gets an empty string.
            for (int i = 0; i < pilot._associatedPilot.Traits.Count; i++)
            {
                pilotTraits += pilot._associatedPilot.Traits[i].Name + " ";
            }
            _pilotTraitsText.text = pilotTraits;
            _pilotTotalDistanceText.text = "Total distance flown: " + pilot._associatedPilot.Stats.TotalDistance;
            _pilotTotalDamageDealt.text = "Total damage dealt: " + pilot._associatedPilot.Stats.TotalDamageDealt;
            _pilotTotalDamageReceived.text = "Total damage received: " + pilot._associatedPilot.Stats.TotalDamageReceived;
            _pilotMaxSpeed.text = "Max speed achieved: " + pilot._associatedPilot.Stats.MaxSpeed;
            _pilotMaxGsPulled.text = "Max Gs pulled: " + pilot._associatedPilot.Stats.MaxGsSupported;
            _pilotTotalKills.text = "Total kills: " + pilot._associatedPilot.Stats.Kills;

        }

        private void UpdateInfoAsAircraft()
        {
            _aircraftInfoContainer.gameObject.SetActive(true);
            _pilotInfoContainer.gameObject.SetActive(false);

            SquadronAircraftData aircraft = _selectedItem as SquadronAircraftData;
            _aircraftStatusText.text = "Aircraft status: " + aircraft.Status;
            _aircraftWearText.text = "Aircraft wear: " + aircraft.WearValue;
            _aircraftTypeText.text = "Aircraft type: " + aircraft.airframeType;
        }

        /// <summary>
        /// Dead pilots get no icon and so never get a dictionary entry either.
        /// </summary>
        private void CreatePilotIcons()
        {
            foreach (CampaignPilotToken pilot in PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList())
            {
                if (pilot.state != PilotCampaignState.Dead)
                {
                    GameObject pilotEntry = Instantiate(_managePilotIconPrefab, _pilotIconsContainer);
                    pilotEntries.Add(pilot, pilotEntry);
                    InitialisePilotEntry(pilotEntry, pilot);
                }
            }
        }

        private void CreateAircraftIcons()
        {
            var aliveAircraft = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList();
            // Destroyed aircraft are left out of the list. This filtered list also decides which
            // aircraft becomes the default selection.
            var destroyedInvisibleAircraftRemoved = aliveAircraft.Where(craft => (craft.Status != SquadronAircraftData.AircraftSquadronStatus.Destroyed)).ToList();

            foreach (SquadronAircraftData aircraft in destroyedInvisibleAircraftRemoved)
            {
                // Only fills an empty selection, so a pilot or aircraft chosen before the screen
                // was re-enabled stays selected.
                if (_selectedItem == null)
                {
                    _selectedItem = aircraft;
                }
                GameObject aircraftEntry = Instantiate(_manageAircraftIconPrefab, _aircraftIconsContainer);

                InitialiseAircraftEntry(aircraftEntry, aircraft);
            }
        }

        /// <summary>
        /// Expects the icon prefab's children in a fixed order: child 0 shows the airframe type,
        /// child 1 the status line, and child 2 holds the repair button.
        /// </summary>
        private void InitialiseAircraftEntry(GameObject aircraftEntry, SquadronAircraftData aircraft)
        {
            aircraftEntry.GetComponent<Button>().onClick.AddListener(() =>
            {
                _selectedItem = aircraft;
                UpdateInfoAsAircraft();
            });
            aircraftEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = aircraft.airframeType.ToString();
            // The icon rounds wear with Mathf.RoundToInt, which sends halves to the even integer:
            // 12.5 shows as 12 and 13.5 as 14. The detail panel shows the unrounded value.
            aircraftEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = aircraft.Status + ". Wear: " + Mathf.RoundToInt(aircraft.WearValue);

            // handle repair button
            if (aircraft.Status != SquadronAircraftData.AircraftSquadronStatus.Repairing)
            {
                aircraftEntry.transform.GetChild(2).gameObject.SetActive(true);
                // The closure captures this aircraft and its icon, so each button only acts on its
                // own entry.
                aircraftEntry.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
                {
                    // With zero repair points the click does nothing and the button stays visible.
                    if (CanSpendRepairPoint())
                    {
                        SetToRepairAircraft(aircraft);
                        // Hides the button and rewrites the status line in place instead of
                        // rebuilding the list.
                        aircraftEntry.transform.GetChild(2).gameObject.SetActive(false);
                        aircraftEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Repairing. Time until available: " + aircraft.TimeUntilAvailable;
                    }
                });
            }
            else
            {
                aircraftEntry.transform.GetChild(2).gameObject.SetActive(false);
                aircraftEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Repairing. Time until available: " + aircraft.TimeUntilAvailable;
            }
        }

        /// <summary>
        /// True only while the repair pool is above zero, so one point is enough.
        /// </summary>
        private bool CanSpendRepairPoint()
        {
            return PersistentSingleton<CampaignManager>.Instance.CampaignData._aircraftWearManager._resourcePoints > 0;
        }
        
        /// <summary>
        /// Refreshes the counters after handing the aircraft over so the display follows any change
        /// the campaign manager makes to the repair pool.
        /// </summary>
        private void SetToRepairAircraft(SquadronAircraftData aircraft)
        {
            PersistentSingleton<CampaignManager>.Instance.SetAircraftToRepair(aircraft);
            UpdateResourcesText(); 
        }

        /// <summary>
        /// Uses the same child layout as aircraft icons for the name and status line, but has no
        /// repair button.
        /// </summary>
        private void InitialisePilotEntry(GameObject pilotEntry, CampaignPilotToken pilot)
        {
            pilotEntry.GetComponent<Button>().onClick.AddListener(() =>
            {
                _selectedItem = pilot;
                UpdateInfoAsPilot();
            });
            pilotEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilot._associatedPilot.Name;
            // Must run after the pilot is added to pilotEntries, because UpdateEntryFromPilot
            // looks the icon up there.
            UpdateEntryFromPilot(pilot);
        }

        /// <summary>
        /// Public so other code can refresh one pilot's line. The pilot must have an icon; a dead
        /// or unlisted pilot has no dictionary entry and the lookup throws.
        /// </summary>
        public void UpdateEntryFromPilot(CampaignPilotToken pilot)
        {
            if (pilot.state == PilotCampaignState.Available)
            {
                pilotEntries[pilot].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = pilot.state + ". Stamina: " + pilot._stamina;
            }
            else
            {
                // Every state other than Available, such as resting or away on an activity, shows
                // the remaining time instead of stamina.
                pilotEntries[pilot].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = pilot.state + ". Time until available: " + pilot._timeUntilAvailable;
            }
        }

        private void OpenHirePilots()
        {
            _hirePilotsContainer.gameObject.SetActive(true);
        }

        private void OpenPurchaseAircraft()
        {
            _purchaseAircraftContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Clears the dictionary along with the pilot icons, so CreatePilotIcons can Add the same
        /// pilots again.
        /// </summary>
        private void DeleteCreatedIcons()
        {
            DeleteAircraftIcons();
            DeletePilotIcons();
        }

        private void DeletePilotIcons()
        {
            // Destroy only takes effect at the end of the frame, so childCount stays the same
            // during the loop and indexing forward reaches every child. Old and new icons share
            // the container until then.
            for (int i = 0; i < _pilotIconsContainer.childCount; i++)
            {
                Destroy(_pilotIconsContainer.GetChild(i).gameObject);
            }
            pilotEntries.Clear();
        }

        private void DeleteAircraftIcons()
        {
            for (int i = 0; i < _aircraftIconsContainer.childCount; i++)
            {
                Destroy(_aircraftIconsContainer.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Rebuilds only the aircraft list. The selection and detail panel are left as they are.
        /// </summary>
        public void RecreateAircraftIcons()
        {
            DeleteAircraftIcons();
            CreateAircraftIcons();
        }
        /// <summary>
        /// Rebuilds only the pilot list, clearing and refilling pilotEntries.
        /// </summary>
        public void RecreatePilotIcons()
        {
            DeletePilotIcons();
            CreatePilotIcons();
        }
    }
}
