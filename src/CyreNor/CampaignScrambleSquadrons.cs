/*
 * Runs the campaign screen where the player drags squadron sections into a scenario's slots,
 * either to fight or to send out on a channel patrol. Each enable clears the icons from the last
 * visit. It rebuilds aircraft icons and the flight and section hierarchy from the daily schedule,
 * then shows the patrol button or the fight and simulate buttons, and sizes the slot placeholders.
 * Drops on sections, pilots and aircraft recompute the displayed win chance, and moving a pilot
 * who is resting, training, hospitalized or on leave asks the player to confirm. A confirmed
 * patrol stores its pilots in PatrollingPilots, and a later enable shows that section locked into
 * the slot.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyreNor
{
    /// <summary>
    /// The slots container's Elements list is the single source for the slot count, the win chance
    /// and the patrol roster. Each of these is read from it and none is cached.
    /// </summary>
    public class CampaignScrambleSquadrons : MonoBehaviour
    {
        [SerializeField] UIDroppableZone _scenarioSlotsContainer;
        [SerializeField] TextMeshProUGUI _scenarioSlotsRemainingText;
        [SerializeField] TextMeshProUGUI _scenarioWinningChancesText;
        [SerializeField] DraggableUIElement _aircraftIconPrefab;
        [SerializeField] DraggableUIElement _pilotIconPrefab;
        [SerializeField] DraggableUIElement _draggableSectionPrefab;
        [SerializeField] GameObject _flightPrefab;
        [SerializeField] UIDroppableZone _availableAircraftContainer;
        [SerializeField] GameObject _availablePilotsContainer;
        [SerializeField] TextMeshProUGUI _dragHereTextPrefab;
        [SerializeField] List<TextMeshProUGUI> _dragHereTexts = new List<TextMeshProUGUI>();
        [SerializeField] CampaignActivityInterruptionWindow _activityInterruptionWindow;
        /// <summary>
        /// Number of scenario slots, set in CreateDragHereTexts. Keeps its previous value (zero
        /// initially) when there is no available scenario and the first task is not a channel
        /// patrol.
        /// </summary>
        private int _maxSlots;
        [SerializeField] Button _fightManuallyButton;
        [SerializeField] Button _simulateButton;
        [SerializeField] Button _sendToPatrolButton;
        [SerializeField] CampaignMenuManager _menuManager;

        /// <summary>
        /// These lists hold every object instantiated on a visit, so that the next OnEnable can
        /// destroy and clear them before rebuilding.
        /// </summary>
        private List<DraggableUIElement> _createdAircraftIcons = new List<DraggableUIElement>();
        private List<DraggableUIElement> _createdPilotIcons = new List<DraggableUIElement>();
        private List<GameObject> _createdFlights = new List<GameObject>();
        private List<GameObject> _createdSections = new List<GameObject>();
        /// <summary>
        /// Null until a patrol is sent. While non-empty, CreateFlightsAndSections shows only the
        /// patrolling section and OnEnable keeps the patrol button hidden.
        /// </summary>
        public List<CampaignPilotToken> PatrollingPilots;

        /// <summary>
        /// Order matters here. CreateDragHereTexts runs last because it subtracts the elements
        /// already in the slots, such as an attached patrol section, from the slot count to decide
        /// how many placeholders to create.
        /// </summary>
        public void OnEnable()
        {
            DeleteCreatedIcons();
            CreateAircraftIcons();
            CreateFlightsAndSections();
            // Subscribed on every enable and removed in OnDisable, so each placeholder handler is
            // registered once per visit.
            _scenarioSlotsContainer.OnElementAdded += HideDragHereText;
            _scenarioSlotsContainer.OnElementRemoved += ShowDragHereText;

            // Only the first scheduled task is checked, and ScheduledTasks must contain at least
            // one entry.
            if (PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0].taskType == ScheduleTaskType.ChannelPatrol && PatrollingPilots == null)
            {
                _sendToPatrolButton.gameObject.SetActive(true);
                _fightManuallyButton.gameObject.SetActive(false);
                _simulateButton.gameObject.SetActive(false);
            }
            else
            {
                _sendToPatrolButton.gameObject.SetActive(false);
                _fightManuallyButton.gameObject.SetActive(true);
                _simulateButton.gameObject.SetActive(true);
            }

            CreateDragHereTexts();
        }

        /// <summary>
        /// Registered in Start rather than OnEnable so that repeated enables do not add the same
        /// click listener again.
        /// </summary>
        public void Start()
        {
            _sendToPatrolButton.onClick.AddListener(SetScrambledSquadronToPatrolling);
        }

        public void OnDisable()
        {
            _scenarioSlotsContainer.OnElementAdded -= HideDragHereText;
            _scenarioSlotsContainer.OnElementRemoved -= ShowDragHereText;
        }

        /// <summary>
        /// Shows a percentage only when every slot is filled and no scrambled pilot entry is null;
        /// otherwise it shows a dash.
        /// </summary>
        private void TryCalculateWinningChances()
        {
            List<CampaignPilotToken> scrambledSquadron = GetScrambledSquadron();

            if (scrambledSquadron != null && _scenarioSlotsContainer.Elements.Count == _maxSlots)
            {
                foreach (var pilot in scrambledSquadron)
                {
                    if (pilot == null)
                    {
                        _scenarioWinningChancesText.text = "Chance to win: - ";
                        return;
                    }
                }

                // The second argument is three per slot, so two slots pass 6. The fractional
                // chance is scaled and truncated by the int cast, so 0.678 becomes "67%".
                _scenarioWinningChancesText.text = "Chance to win: " + ((int)(PersistentSingleton<CampaignManager>.Instance.GetPlayerWinChances(scrambledSquadron, _maxSlots * 3, scrambledSquadron.Count) * 100)).ToString() + "%";
            }       
            else
            {
                _scenarioWinningChancesText.text = "Chance to win: - ";
            }
        }

        /// <summary>
        /// Icons and objects are destroyed first, then the tracking lists are cleared. Finally both
        /// droppable zones drop their references to the destroyed elements, so stale entries do not
        /// count toward slot totals.
        /// </summary>
        private void DeleteCreatedIcons()
        {
            for (int i = 0; i < _createdAircraftIcons.Count; i++)
            {
                Destroy(_createdAircraftIcons[i].gameObject);
            }

            for (int i = 0; i < _dragHereTexts.Count; i++)
            {
                Destroy(_dragHereTexts[i].gameObject);
            }

            for (int i = 0; i < _createdFlights.Count; i++)
            {
                Destroy(_createdFlights[i].gameObject);
            }

            for (int i = 0; i < _createdSections.Count; i++)
            {
                Destroy(_createdSections[i].gameObject);
            }

            _dragHereTexts.Clear();
            _createdAircraftIcons.Clear();
            _createdPilotIcons.Clear();
            _createdSections.Clear();
            _createdFlights.Clear();

            _availableAircraftContainer.ClearContainedElements();
            _scenarioSlotsContainer.ClearContainedElements();
        }

        /// <summary>
        /// Sets _maxSlots, the container capacity and the "placed/max" counter. Placeholder texts
        /// are created only when an available scenario exists.
        /// </summary>
        private void CreateDragHereTexts()
        {
            ScenarioDefinition scenario = PersistentSingleton<CampaignManager>.Instance.CampaignData._availableScenario;

            if (scenario == null)
            {
                if (PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0].taskType == ScheduleTaskType.ChannelPatrol)
                {
                    // Patrolling uses the scenario's count of RAF sections.
                    if (PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0].scheduledScenario != null)
                    {
                        // A scheduled patrol scenario without an available scenario takes its slot
                        // count from the scheduled scenario. With no scheduled scenario at all,
                        // the count falls back to a single slot.
                        _maxSlots = PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0].scheduledScenario.RAFSectionCount();
                    }
                    else
                    {
                        _maxSlots = 1;
                    }
                }
            }
            else
            {
                _maxSlots = scenario.RAFSectionCount();

                // Creates one placeholder per empty slot. For example, 3 sections with 1 already
                // attached produce 2 placeholder texts.
                for (int i = 0; i < _maxSlots - _scenarioSlotsContainer.Elements.Count; i++)
                {
                    TextMeshProUGUI createdText = Instantiate(_dragHereTextPrefab, _scenarioSlotsContainer.transform);
                    _dragHereTexts.Add(createdText);
                }
            }

            _scenarioSlotsContainer.Capacity = _maxSlots;
            _scenarioSlotsRemainingText.text = _scenarioSlotsContainer.Elements.Count.ToString() + "/" + _maxSlots.ToString();
        }

        /// <summary>
        /// Keeps only pilots who are alive and not in the Dead state, and creates at most the first
        /// 9 of them. Each release recomputes the win chance and checks for an interrupted
        /// activity.
        /// </summary>
        private void CreatePilotIcons()
        {
            List<CampaignPilotToken> squadronPilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList().Where(pilot => pilot._associatedPilot.IsAlive && pilot.state != PilotCampaignState.Dead).ToList();

            int pilotCount = Mathf.Min(squadronPilots.Count, 9);

            for (int i = 0; i < pilotCount; i++)
            {
                DraggableUIElement pilotIcon = Instantiate(_pilotIconPrefab, _availableAircraftContainer.transform);
                pilotIcon.name = "pilotData" + i.ToString();
                _createdPilotIcons.Add(pilotIcon);
                SetPilotIconData(pilotIcon, squadronPilots[i]);
                pilotIcon.elementInformation = squadronPilots[i];
                pilotIcon.OnReleased += (draggable, obj) => TryCalculateWinningChances();
                pilotIcon.OnReleased += CheckForPilotActivityInterruption;
            }
        }

        /// <summary>
        /// Has two modes. With patrolling pilots it builds just their section in the slots.
        /// Otherwise it builds every flight of the daily schedule, each with its draggable sections
        /// and their pilot icons.
        /// </summary>
        private void CreateFlightsAndSections()
        {
            if (PatrollingPilots != null && PatrollingPilots.Count > 0)
            {
                // The section is looked up from the first patrolling pilot's section ID, so all
                // patrolling pilots are assumed to share it.
                SquadronSection patrollingSection = PersistentSingleton<CampaignManager>.Instance.DailySchedule.GetSectionByID(PatrollingPilots[0].BelongingSectionID);

                DraggableUIElement createdSection = Instantiate(_draggableSectionPrefab, _scenarioSlotsContainer.transform);
                createdSection.elementInformation = patrollingSection;
                createdSection.AttachToDroppableZone(_scenarioSlotsContainer, createdSection.elementInformation);
                // Runs right after the section is attached so the win chance text reflects the
                // locked-in patrol.
                TryCalculateWinningChances();

                Transform pilotIconsParent = createdSection.transform.GetChild(1);
                _createdSections.Add(createdSection.gameObject);

                for (int i = 0; i < PatrollingPilots.Count; i++)
                {
                    DraggableUIElement pilotIcon = Instantiate(_pilotIconPrefab, pilotIconsParent);
                    pilotIcon.name = "pilotData" + i.ToString();
                    _createdPilotIcons.Add(pilotIcon);
                    SetPilotIconData(pilotIcon, PatrollingPilots[i]);
                    pilotIcon.elementInformation = PatrollingPilots[i];
                    // Pilot icons, and the section itself below, have their DraggableUIElement
                    // components disabled. The patrol composition is shown but cannot be
                    // rearranged.
                    pilotIcon.enabled = false;
                }

                createdSection.enabled = false;
                return;
            }

            List<SquadronFlight> _squadronFlights = PersistentSingleton<CampaignManager>.Instance.DailySchedule.SquadronFlights;

            for (int i = 0; i < _squadronFlights.Count; i++)
            {
                GameObject createdFlight = Instantiate(_flightPrefab, _availablePilotsContainer.transform);
                createdFlight.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Flight " + _squadronFlights[i].FlightID;
                UIDroppableZone flightSectionsZone = createdFlight.transform.GetChild(1).GetComponent<UIDroppableZone>();
                // The flight's zone and each of its sections share the flight index i, in
                // IdsToReceive and in id respectively.
                flightSectionsZone.IdsToReceive = new List<int>() { i };
                _createdFlights.Add(createdFlight.gameObject);

                for (int j = 0; j < _squadronFlights[i].Sections.Count; j++)
                {
                    DraggableUIElement createdSection = Instantiate(_draggableSectionPrefab, flightSectionsZone.transform);
                    _createdSections.Add(createdSection.gameObject);
                    createdSection.elementInformation = _squadronFlights[i].Sections[j];
                    createdSection.AttachToDroppableZone(flightSectionsZone, createdSection.elementInformation);
                    createdSection.id = i;
                    createdSection.OnReleased += (draggable, obj) => TryCalculateWinningChances();
                    createdSection.OnReleased += CheckForPilotActivityInterruption;

                    createdSection.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Section " + _squadronFlights[i].Sections[j].SectionID;

                    Transform pilotIconsParent = createdSection.transform.GetChild(1);
                    _createdSections.Add(createdSection.gameObject);

                    // Pilot icons are placed under the section's second child and their drag
                    // component is disabled, so pilots travel with their section.
                    for (int k = 0; k < _squadronFlights[i].Sections[j].Pilots.Count; k++)
                    {
                        DraggableUIElement pilotIcon = Instantiate(_pilotIconPrefab, pilotIconsParent);
                        pilotIcon.name = "pilotData" + i.ToString();
                        _createdPilotIcons.Add(pilotIcon);
                        SetPilotIconData(pilotIcon, _squadronFlights[i].Sections[j].Pilots[k]);
                        pilotIcon.elementInformation = _squadronFlights[i].Sections[j].Pilots[k];
                        pilotIcon.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Released sections and pilots both route here. The check applies only when the released
        /// data is a CampaignPilotToken.
        /// </summary>
        private void CheckForPilotActivityInterruption(DraggableUIElement draggableComponent, object pilotData)
        {
            // pilotTokenData becomes null when pilotData is not a CampaignPilotToken, which skips
            // the window entirely.
            _ = pilotData as CampaignPilotToken is var pilotTokenData;

            if (pilotTokenData != null && pilotTokenData.state is PilotCampaignState.Resting or PilotCampaignState.Training or PilotCampaignState.Hospitalized or PilotCampaignState.OnLeave)
            {
                _activityInterruptionWindow.gameObject.SetActive(true);

                // The first callback confirms and marks the pilot as interrupted. The second
                // cancels and tells the element's original zone it was removed, sending the drag
                // back out of the new position.
                _activityInterruptionWindow.SetupWindow(() => {
                    _activityInterruptionWindow.gameObject.SetActive(false);
                    PersistentSingleton<CampaignManager>.Instance.SetPilotInterrupted(pilotTokenData);
                }, () => {
                    _activityInterruptionWindow.gameObject.SetActive(false);
                    draggableComponent.InitialParentZone.NotifyElementRemoved(draggableComponent, pilotTokenData);
                });
            }
        }

        /// <summary>
        /// Includes aircraft that are available and not destroyed, capped at 9. Each icon holds its
        /// own droppable zone for a pilot.
        /// </summary>
        private void CreateAircraftIcons()
        {
            List<SquadronAircraftData> squadronAircrafts = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList().Where(aircraft => aircraft.Status != SquadronAircraftData.AircraftSquadronStatus.Destroyed && aircraft.Available).ToList();

            int aircraftCount = Mathf.Min(squadronAircrafts.Count, 9);

            for (int i = 0; i < aircraftCount; i++)
            {
                DraggableUIElement aircraftIcon = Instantiate(_aircraftIconPrefab, _availableAircraftContainer.transform);
                _createdAircraftIcons.Add(aircraftIcon);
                SetAircraftIconData(aircraftIcon, squadronAircrafts[i]);
                aircraftIcon.name = "aircraft" + i.ToString();
                aircraftIcon.elementInformation = squadronAircrafts[i];
                // Dropping a pilot onto an aircraft writes that pilot token into the aircraft's
                // data, so the assignment lives on SquadronAircraftData rather than only in the
                // UI.
                aircraftIcon.GetComponentInChildren<UIDroppableZone>().OnElementAdded += (addedElement, elementInformation) =>
                {
                    (aircraftIcon.elementInformation as SquadronAircraftData).pilotToken = elementInformation as CampaignPilotToken;
                    TryCalculateWinningChances();
                };
                aircraftIcon.AttachToDroppableZone(_availableAircraftContainer, squadronAircrafts[i]);
            }
        }

        /// <summary>
        /// The prefab must have the airframe label as child 0 and the wear label as child 1. Wear
        /// is rounded, so 42.6 shows as "Wear: 43".
        /// </summary>
        private void SetAircraftIconData(DraggableUIElement aircraftIcon, SquadronAircraftData squadronAircraftData)
        {
            aircraftIcon.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = squadronAircraftData.airframeType.ToString();
            aircraftIcon.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Wear: " + Mathf.RoundToInt(squadronAircraftData.WearValue).ToString();
        }

        /// <summary>
        /// The pilot prefab needs four text children in this order: name, stamina, rank, state.
        /// </summary>
        private void SetPilotIconData(DraggableUIElement pilotIcon, CampaignPilotToken pilotData)
        {
            pilotIcon.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilotData._associatedPilot.Name;
            pilotIcon.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Stamina: " + pilotData._stamina.ToString();
            pilotIcon.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = pilotData._associatedPilot.Progression._decorations.GetRankName();
            pilotIcon.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = pilotData.state.ToString();
        }

        /// <summary>
        /// Reactivates only the first hidden placeholder, matching one removal with one restored
        /// placeholder, then refreshes the "placed/max" counter.
        /// </summary>
        private void ShowDragHereText(DraggableUIElement arg1, object arg2)
        {
            for (int i = 0; i < _dragHereTexts.Count; i++)
            {
                if (!_dragHereTexts[i].gameObject.activeSelf)
                {
                    _dragHereTexts[i].gameObject.SetActive(true);
                    break;
                }
            }

            _scenarioSlotsRemainingText.text = _scenarioSlotsContainer.Elements.Count.ToString() + "/" + _maxSlots.ToString();
        }

        /// <summary>
        /// Hides only the first visible placeholder per added element, so placeholders and filled
        /// slots together stay at the slot count.
        /// </summary>
        private void HideDragHereText(DraggableUIElement arg1, object arg2)
        {
            for (int i = 0; i < _dragHereTexts.Count; i++)
            {
                if (_dragHereTexts[i].gameObject.activeSelf)
                {
                    _dragHereTexts[i].gameObject.SetActive(false);
                    break;
                }
            }

            _scenarioSlotsRemainingText.text = _scenarioSlotsContainer.Elements.Count.ToString() + "/" + _maxSlots.ToString();
        }

        /// <summary>
        /// Flattens the pilots of every slotted section in slot order. Every slot element must
        /// carry a SquadronSection. With no slots filled it returns an empty list, not null.
        /// </summary>
        public List<CampaignPilotToken> GetScrambledSquadron()
        {
            List<CampaignPilotToken> scrambledSquadron = new List<CampaignPilotToken>();

            for (int i = 0; i < _scenarioSlotsContainer.Elements.Count; i++)
            {
                SquadronSection sectionData = _scenarioSlotsContainer.Elements[i].elementInformation as SquadronSection;
                scrambledSquadron.AddRange(sectionData.Pilots);

            }

            return scrambledSquadron;
        }

        /// <summary>
        /// Returns false when fewer elements than _maxSlots are present, when a non-section element
        /// is found, or when the sections hold zero pilots in total. For example, two filled slots
        /// whose sections both have empty pilot lists still fail.
        /// </summary>
        public bool IsSquadronScrambled()
        {
            bool squadronFullyScrambled = true;

            if (_scenarioSlotsContainer.Elements.Count < _maxSlots)
            {
                squadronFullyScrambled = false;
                Debug.LogError("Slots not filled");
            }

            int pilotCount = 0;
            for (int i = 0; i < _scenarioSlotsContainer.Elements.Count; i++)
            {
                // Stops counting at the first non-section element, which has already failed the
                // check.
                if (!(_scenarioSlotsContainer.Elements[i].elementInformation is SquadronSection))
                {
                    squadronFullyScrambled = false;
                    Debug.LogError("Missing section " + i.ToString());
                    break;
                }

                pilotCount += (_scenarioSlotsContainer.Elements[i].elementInformation as SquadronSection).Pilots.Count;
            }
            
            if (pilotCount <= 0)
            {
                squadronFullyScrambled = false;
            }
                                
            return squadronFullyScrambled;
        }

        public void SetScrambledSquadronToPatrolling()
        {
            if (IsSquadronScrambled())
            {
                // The roster must be captured before deactivation. Deactivating triggers
                // OnDisable, and the next enable reads PatrollingPilots to show the locked patrol.
                PatrollingPilots = GetScrambledSquadron();
                _menuManager.AdvanceMinute();
                gameObject.SetActive(false);
            }
            else
            {
                _sendToPatrolButton.OnInputFailed();
            }
        }
    }
}
