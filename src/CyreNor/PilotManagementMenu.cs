/*
 * Builds and runs a pilot roster screen: each squadron pilot gets a draggable entry in an on-duty,
 * on-leave or casualties list chosen from its campaign state, and saved pilot IDs are restored
 * into the blue and green section slots. Droppable-zone events keep the three count labels
 * current, and SetEntryAnchors rewrites a pilot's state to match whichever list its entry is
 * parented under. The progress button first marks the day started. On later presses it either
 * advances the time step or, with a chance set by the mission parameter, rings a bell, plays a
 * take-off animation and passes the section picked by the toggles to
 * SquadronLeaderManager.FightScenario. _toggleUsedIndex is the state shared along that path: it
 * indexes the toggles, the sections list and the take-off animations, so all three must line up.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System.Collections;
using FMODUnity;
using FMOD.Studio;

namespace CyreNor
{
    /// <summary>
    /// Children of the section containers are read as PilotManagementMenuSectionSlot and children
    /// of the three list containers as PilotManagementMenuEntry. Each list container also needs a
    /// UIDroppableZone, and on-leave children need a DraggableUIElement.
    /// </summary>
    public class PilotManagementMenu : MonoBehaviour
    {
        /// <summary>
        /// Cloned for every list entry and for every section slot entry restored from saved data.
        /// </summary>
        [SerializeField] private PilotManagementMenuEntry _pilotEntryPrefab;

        [SerializeField] private Transform _deadPilotsContainer;
        [SerializeField] private TextMeshProUGUI _casualtyPilotsText;
        /// <summary>
        /// Anchor points handed to each casualty entry so it lays itself out along the slanted
        /// list; the on-leave and on-duty lists have their own sets below.
        /// </summary>
        [SerializeField] private List<RectTransform> _deadListAnchors = new List<RectTransform>();

        [SerializeField] private Transform _onLeavePilotsContainer;
        [SerializeField] private TextMeshProUGUI _onLeavePilotsText;
        [SerializeField] private List<RectTransform> _onLeaveListAnchors = new List<RectTransform>();

        [SerializeField] private Transform _availablePilotsContainer;
        [SerializeField] private TextMeshProUGUI _availablePilotsText;
        [SerializeField] private List<RectTransform> _availableListAnchors = new List<RectTransform>();

        [SerializeField] private Transform _blueSectionPilotsContainer;
        [SerializeField] private Transform _greenSectionPilotsContainer;
        [SerializeField] private Transform _redSectionPilotsContainer;
        [SerializeField] private Transform _yellowSectionPilotsContainer;
        private PilotManagementMenuSectionSlot _selectedSlot;

        [SerializeField] private TextMeshProUGUI _dayText;
        [SerializeField] private TextMeshProUGUI _arrangeSectionsText;
        [SerializeField] private TextMeshProUGUI _playerLossesText;
        [SerializeField] private TextMeshProUGUI _enemyLossesText;

        [SerializeField] private TextMeshProUGUI _clockText;
        [SerializeField] private TextMeshProUGUI _nextFightText;
        [Space]
        [SerializeField] private Color _unavailableTimeTabColor;
        [SerializeField] private Color _availableTimeTabColor;
        [SerializeField] private Color _highlightedTimeTextColor;
        /// <summary>
        /// One tab per time slot of the day. UpdateClock colours the image and its TextMeshPro
        /// child, and shows or hides the tab's first child as the current-slot marker.
        /// </summary>
        [SerializeField] private List<Image> _timeTabsList;

        [Space]
        [SerializeField] private PilotDescription _pilotDescription;
        /// <summary>
        /// Indexed by _toggleUsedIndex in ScrambleAnimation, so it needs one animation per section
        /// toggle.
        /// </summary>
        [SerializeField] private List<PilotManagementTakeOffAnimation> _pilotAnimations;

        /// <summary>
        /// Made non-interactable when a fight is launched.
        /// </summary>
        [SerializeField] private CanvasGroup _masterCanvasGroup;

        [Header("Game Over References")]

        [SerializeField] private GameObject _gameOverContainer;

        [Space]

        [SerializeField] private GameObject _timeSlotsContainer;

        [SerializeField] private GameObject _arrowImage;

        [SerializeField] private GameObject _sectionAssignmentTitleContainer;

        [SerializeField] private GameObject _progressTimeButtonGameObject;

        [SerializeField] private GameObject _scrambleBell;

        [SerializeField] private BattleReportWindow _battleReportWindow;

        /// <summary>
        /// Pools of entries that AssignPilotToContainer reuses before instantiating new ones;
        /// destroyed entries are filtered out when a pool is read.
        /// </summary>
        private List<PilotManagementMenuEntry> _inactiveDeadEntries = new List<PilotManagementMenuEntry>();
        private List<PilotManagementMenuEntry> _inactiveOnLeaveEntries = new List<PilotManagementMenuEntry>();
        private List<PilotManagementMenuEntry> _inactiveAvailableEntries = new List<PilotManagementMenuEntry>();

        /// <summary>
        /// Act as a single choice of which section flies; CheckSectionUsed keeps one switched on
        /// and tracks it in _toggleUsedIndex.
        /// </summary>
        [SerializeField] List<Toggle> _sectionUseToggles = new List<Toggle>();
        /// <summary>
        /// Index of the chosen toggle, reused to index the list from GetSectionsComposition (blue
        /// is 0, green is 1) and _pilotAnimations.
        /// </summary>
        private int _toggleUsedIndex;
        /// <summary>
        /// Seconds of scaled time the scramble bell stays visible before the take-off animation
        /// starts.
        /// </summary>
        private const float DISPLAY_BELL_TIME = 2f;

        private void Awake()
        {
            // Subscribed in Awake, which runs before Start builds the entries, so the count labels
            // follow every add or remove from the start.
            SetPilotCountTextUpdateEvents();
        }

        private void Start()
        {
            Initialise();
        }

        /// <summary>
        /// Rebuilds the screen from the squadron data, and the order matters. Old entries are
        /// cleared before new ones are made. Sections load after the lists are filled so that
        /// duplicate on-duty entries can be removed. Toggle 0 is forced on before the listeners
        /// exist, so no CheckSectionUsed call fires for it.
        /// </summary>
        public void Initialise()
        {
            ClearExistingMenuEntries();

            List <CampaignPilotToken> availablePilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();
            PopulatePilots(availablePilots);

            CheckCanArrangeSections();
            LoadSectionComposition();
           
            _sectionUseToggles[0].isOn = true;
            _toggleUsedIndex = 0;
            for (int i = 0; i < _sectionUseToggles.Count; i++)
            {
                _sectionUseToggles[i].onValueChanged.AddListener(CheckSectionUsed);
            }

            // After a finished match the clock moves one step, and any casualty whose state has
            // become Available moves back to the on-duty list before the displays are refreshed.
            if(SquadronLeaderManager.Instance.SQLData.HasFinishedSQLMatch)
            {
                SquadronLeaderManager.Instance.SetShownAfterActionReport();
                SquadronLeaderManager.Instance.AdvanceTimeStep();
                CheckReturnPilotsToAvailable();
            }

            UpdateTexts(false);
            UpdateNextFightText();
            CheckEnableProgressButton();
            UpdateClock();

            SetAnchorsOnSwappedItems();

            ToggleGameOverScreen(false);

            // Checked last so the game-over panel appears over a fully built screen; only
            // Available pilots count towards the threshold.
            if (IsCampaignOver())
            {
                ToggleGameOverScreen(true);
            }
        }

        /// <summary>
        /// Walks the casualties list and, for each entry whose pilot is now Available, destroys the
        /// entry and places the pilot in the on-duty list. Indexing by child while destroying works
        /// because Unity's Destroy takes effect at the end of the frame, so childCount doesn't
        /// shrink during the loop.
        /// </summary>
        private void CheckReturnPilotsToAvailable()
        {
            for(int i = 0; i < _deadPilotsContainer.childCount; i++)
            {
                CampaignPilotToken token = _deadPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuEntry>().PilotToken;

                // Entries that hold no pilot are skipped.
                if(token == null)
                {
                    continue;
                }

                if(token.state == PilotCampaignState.Available)
                {
                    SetEntryInactive(_deadPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuEntry>());
                    AssignPilotToContainer(token);
                }
            }
        }

        /// <summary>
        /// Counts only pilots in the Available state; Resting pilots, though shown in the on-duty
        /// list, are not counted.
        /// </summary>
        private int AvailablePilotCount()
        {
            List<CampaignPilotToken> availablePilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();
            int i = 0;
            foreach(CampaignPilotToken pilotToken in availablePilots)
            {
                if(pilotToken.state == PilotCampaignState.Available)
                {
                    i++;
                }
            }

            return i;
        }

        /// <summary>
        /// Entries placed in section slots have SlantedListEntry switched off. When one is added to
        /// the on-duty or on-leave list, these handlers switch it back on and give it that list's
        /// anchors. The casualties list gets no such handler.
        /// </summary>
        private void SetAnchorsOnSwappedItems()
        {
            _availablePilotsContainer.GetComponent<UIDroppableZone>().OnElementAdded += delegate (DraggableUIElement draggableUIElement, object obj)
            {
                draggableUIElement.GetComponent<SlantedListEntry>().enabled = true;
                SetEntrySlantedAnchors(draggableUIElement.GetComponent<PilotManagementMenuEntry>(), _availableListAnchors);
            };

            _onLeavePilotsContainer.GetComponent<UIDroppableZone>().OnElementAdded += delegate (DraggableUIElement draggableUIElement, object obj)
            {
                draggableUIElement.GetComponent<SlantedListEntry>().enabled = true;
                SetEntrySlantedAnchors(draggableUIElement.GetComponent<PilotManagementMenuEntry>(), _onLeaveListAnchors);
            };
        }

        /// <summary>
        /// Example: one Available pilot plus three Resting pilots gives a count of 1, so the
        /// campaign is over.
        /// </summary>
        private bool IsCampaignOver()
        {
            //You can fight a minimum of 2 pilots, so if you have less than 2, he end
            return AvailablePilotCount() < 2;
        }

        private void ToggleGameOverScreen(bool toggle)
        {
            _gameOverContainer.SetActive(toggle);
        }


        /// <summary>
        /// Makes the toggles behave as a single choice. Switching the chosen toggle off turns it
        /// straight back on; switching another one on turns the old one off without notification
        /// and records the new index. Example: with toggle 0 chosen, turning on toggle 1 finds 1 on
        /// with 1 != 0, so toggle 0 goes off silently and _toggleUsedIndex becomes 1.
        /// </summary>
        private void CheckSectionUsed(bool isChecked)
        {
            if(!isChecked)
            {
                // Setting isOn here re-enters this method with true; the loop then finds no other
                // toggle on and changes nothing.
                _sectionUseToggles[_toggleUsedIndex].isOn = true;
                return;
            }

            for (int i = 0; i < _sectionUseToggles.Count; i++)
            {
                if(_sectionUseToggles[i].isOn && i != _toggleUsedIndex)
                {
                    _sectionUseToggles[_toggleUsedIndex].SetIsOnWithoutNotify(false);
                    _toggleUsedIndex = i;
                }
            }
        }

        /// <summary>
        /// Available and Resting pilots go to the on-duty list and OnLeave pilots to the on-leave
        /// list. Pilots in any other state, such as Training, get no list entry here.
        /// </summary>
        private void PopulatePilots(List<CampaignPilotToken> pilots)
        {
            List<CampaignPilotToken> casualtiesPilots = pilots.Where(pilot => pilot.state == PilotCampaignState.Dead || pilot.state == PilotCampaignState.Hospitalized).ToList();

            for (int i = 0; i < pilots.Count; i++)
            {
                switch (pilots[i].state)
                {
                    case PilotCampaignState.Available:
                    case PilotCampaignState.Resting:
                        PopulateAvailablePilot(pilots[i]);
                        break;
                    case PilotCampaignState.OnLeave:
                        PopulateOnLeavePilot(pilots[i]);
                        break;
                }
            }

            // Sorting by state and then reversing puts casualties in descending order of the state
            // enum's underlying values, grouping dead and hospitalized pilots. Within each group,
            // pilots end up in the reverse of their roster order.
            casualtiesPilots = casualtiesPilots.OrderBy(pilot => pilot.state).ToList();
            casualtiesPilots.Reverse();
            for (int i = 0; i < casualtiesPilots.Count; i++)
            {
                switch (casualtiesPilots[i].state)
                {
                    case PilotCampaignState.Dead:
                    case PilotCampaignState.Hospitalized:
                        PopulateCasualtyPilot(casualtiesPilots[i]);
                        break;
                }
            }
        }

        /// <summary>
        /// Hooks all three list zones so any add or remove refreshes the count labels, then
        /// refreshes once for the current contents.
        /// </summary>
        private void SetPilotCountTextUpdateEvents()
        {
            _deadPilotsContainer.GetComponent<UIDroppableZone>().OnElementAdded += delegate (DraggableUIElement element, object obj)
            {
                UpdatePilotCountTexts();
            };
            _deadPilotsContainer.GetComponent<UIDroppableZone>().OnElementRemoved += delegate (DraggableUIElement element, object obj)
            {
                UpdatePilotCountTexts();
            };

            _onLeavePilotsContainer.GetComponent<UIDroppableZone>().OnElementAdded += delegate (DraggableUIElement element, object obj)
            {
                UpdatePilotCountTexts();
            };
            _onLeavePilotsContainer.GetComponent<UIDroppableZone>().OnElementRemoved += delegate (DraggableUIElement element, object obj)
            {
                UpdatePilotCountTexts();
            };

            _availablePilotsContainer.GetComponent<UIDroppableZone>().OnElementAdded += delegate (DraggableUIElement element, object obj)
            {
                UpdatePilotCountTexts();
            };
            _availablePilotsContainer.GetComponent<UIDroppableZone>().OnElementRemoved += delegate (DraggableUIElement element, object obj)
            {
                UpdatePilotCountTexts();
            };
            UpdatePilotCountTexts();
        }

        /// <summary>
        /// Null entries are pruned from each zone's element list before it is counted for its
        /// label.
        /// </summary>
        private void UpdatePilotCountTexts()
        {
            _deadPilotsContainer.GetComponent<UIDroppableZone>().ClearNullEntries();
            _casualtyPilotsText.text = "CASUALTIES - " + _deadPilotsContainer.GetComponent<UIDroppableZone>().Elements.Count.ToString();

            _onLeavePilotsContainer.GetComponent<UIDroppableZone>().ClearNullEntries();
            _onLeavePilotsText.text = "ON LEAVE - " + _onLeavePilotsContainer.GetComponent<UIDroppableZone>().Elements.Count.ToString();

            _availablePilotsContainer.GetComponent<UIDroppableZone>().ClearNullEntries();
            _availablePilotsText.text = "ON DUTY - " + _availablePilotsContainer.GetComponent<UIDroppableZone>().Elements.Count.ToString();
        }

        /// <summary>
        /// Creates an on-duty entry under its container, binds it to this menu and the pilot, and
        /// gives it the on-duty anchors before activating it.
        /// </summary>
        private void PopulateAvailablePilot(CampaignPilotToken pilot)
        {
            PilotManagementMenuEntry newEntry = Instantiate<PilotManagementMenuEntry>(_pilotEntryPrefab, _availablePilotsContainer);
            newEntry.Initialise(this);
            newEntry.SetPilot(pilot);

            SetEntrySlantedAnchors(newEntry, _availableListAnchors);
            newEntry.gameObject.SetActive(true);
        }

        private void PopulateOnLeavePilot(CampaignPilotToken pilot)
        {
            PilotManagementMenuEntry newEntry = Instantiate<PilotManagementMenuEntry>(_pilotEntryPrefab, _onLeavePilotsContainer);
            newEntry.Initialise(this);
            newEntry.SetPilot(pilot);
            SetEntrySlantedAnchors(newEntry, _onLeaveListAnchors);
            newEntry.gameObject.SetActive(true);
        }

        /// <summary>
        /// Casualty entries have grabbing turned off, so they can't be dragged out of the list.
        /// </summary>
        private void PopulateCasualtyPilot(CampaignPilotToken pilot)
        {
            PilotManagementMenuEntry newEntry = Instantiate<PilotManagementMenuEntry>(_pilotEntryPrefab, _deadPilotsContainer);
            newEntry.Initialise(this);
            newEntry.SetPilot(pilot);
            newEntry.GetComponent<DraggableUIElement>().IsGrabbingEnabled = false;
            SetEntrySlantedAnchors(newEntry, _deadListAnchors);
            newEntry.gameObject.SetActive(true);
        }

        private void SetEntrySlantedAnchors(PilotManagementMenuEntry entry, List<RectTransform> newAnchors)
        {
            entry.SetSlantedEntryAnchors(newAnchors);
        }

        /// <summary>
        /// Derives the pilot's state from the list the entry is now parented under and applies that
        /// list's anchors. Placing an entry in casualties marks the pilot Hospitalized, not Dead.
        /// An entry under any other parent, such as a section slot, is left unchanged.
        /// </summary>
        public void SetEntryAnchors(PilotManagementMenuEntry entry)
        {
            if (entry.transform.parent == _availablePilotsContainer)
            {
                entry.PilotToken.state = PilotCampaignState.Available;
                SetEntrySlantedAnchors(entry, _availableListAnchors);
                return;
            }

            if (entry.transform.parent == _onLeavePilotsContainer)
            {
                entry.PilotToken.state = PilotCampaignState.OnLeave;
                SetEntrySlantedAnchors(entry, _onLeaveListAnchors);
                return;
            }

            if (entry.transform.parent == _deadPilotsContainer)
            {
                entry.PilotToken.state = PilotCampaignState.Hospitalized;
                SetEntrySlantedAnchors(entry, _deadListAnchors);
                return;
            }
        }

        /// <summary>
        /// Places a pilot in the list matching its state: Available or Resting go on duty, Training
        /// or OnLeave go on leave, and Dead or Hospitalized go to casualties. It reuses the first
        /// pooled entry for that list when the pool is non-empty, otherwise it instantiates a new
        /// one. Any other state gets no entry.
        /// </summary>
        public void AssignPilotToContainer(CampaignPilotToken pilotInfo)
        {
            switch (pilotInfo.state)
            {
                case PilotCampaignState.Available:
                case PilotCampaignState.Resting:

                    if (_inactiveAvailableEntries.Count > 0)
                    {
                        // Entries destroyed since pooling compare equal to null in Unity and are
                        // dropped before the first one is reused.
                        _inactiveAvailableEntries = _inactiveAvailableEntries.Where(entry => entry != null).ToList();
                        _inactiveAvailableEntries.FirstOrDefault().SetPilot(pilotInfo);
                        _inactiveAvailableEntries.FirstOrDefault().gameObject.SetActive(true);
                        _inactiveAvailableEntries.RemoveAt(0);
                    }
                    else
                    {
                        PopulateAvailablePilot(pilotInfo);
                    }
                    break;

                case PilotCampaignState.Training:
                case PilotCampaignState.OnLeave:
                    if (_inactiveOnLeaveEntries.Count > 0)
                    {
                        _inactiveOnLeaveEntries = _inactiveOnLeaveEntries.Where(entry => entry != null).ToList();
                        _inactiveOnLeaveEntries.FirstOrDefault().SetPilot(pilotInfo);
                        _inactiveOnLeaveEntries.FirstOrDefault().gameObject.SetActive(true);
                        _inactiveOnLeaveEntries.RemoveAt(0);
                    }
                    else
                    {
                        PopulateOnLeavePilot(pilotInfo);
                    }
                    break;

                case PilotCampaignState.Dead:
                case PilotCampaignState.Hospitalized:
                    if (_inactiveDeadEntries.Count > 0)
                    {
                        _inactiveDeadEntries = _inactiveDeadEntries.Where(entry => entry != null).ToList();
                        _inactiveDeadEntries.FirstOrDefault().SetPilot(pilotInfo);
                        _inactiveDeadEntries.FirstOrDefault().gameObject.SetActive(true);
                        _inactiveDeadEntries.RemoveAt(0);
                    }
                    else
                    {
                        PopulateCasualtyPilot(pilotInfo);
                    }
                    break;
            }
        }

        /// <summary>
        /// Destroys the entry rather than pooling it; the destruction is deferred to the end of the
        /// frame.
        /// </summary>
        private void SetEntryInactive(PilotManagementMenuEntry entryClicked)
        {
            Destroy(entryClicked.gameObject);
        }

        /// <summary>
        /// Returns a slotted pilot to the list matching its state, then empties the slot; an empty
        /// slot is ignored.
        /// </summary>
        internal void UnassignPilot(PilotManagementMenuSectionSlot pilotManagementMenuSectionSlot)
        {
            if(pilotManagementMenuSectionSlot.PilotToken != null)
            {
                AssignPilotToContainer(pilotManagementMenuSectionSlot.PilotToken);
                pilotManagementMenuSectionSlot.SlotPilot(null);
            }
        }

        /// <summary>
        /// Reads the blue and green slot containers in that order, so index 0 is blue and 1 is
        /// green. Every slot adds its pilot, null for an empty slot, so Pilots keeps slot
        /// positions. The pilot in the second slot sets SectionLeaderID. Example: slots [A, L,
        /// empty] give Pilots [A, L, null] with L's ID as leader.
        /// </summary>
        public List<SquadronSection> GetSectionsComposition()
        {
            List < SquadronSection > sections = new List<SquadronSection>();
            SquadronSection blueSection = new SquadronSection("");
            for (int i = 0; i < _blueSectionPilotsContainer.childCount; i++)
            {
               CampaignPilotToken pilot = _blueSectionPilotsContainer.GetChild(i).
                    GetComponent<PilotManagementMenuSectionSlot>().PilotToken;

                if(i == 1 && pilot != null)
                {
                    blueSection.SectionLeaderID = pilot._associatedPilot.ID;
                }

                blueSection.Pilots.Add(pilot);
            }
            sections.Add(blueSection);

            SquadronSection greenSection = new SquadronSection("");
            for (int i = 0; i < _greenSectionPilotsContainer.childCount; i++)
            {
                CampaignPilotToken pilot = _greenSectionPilotsContainer.GetChild(i).
                    GetComponent<PilotManagementMenuSectionSlot>().PilotToken;

                if (i == 1 && pilot != null)
                {
                    greenSection.SectionLeaderID = pilot._associatedPilot.ID;
                }

                greenSection.Pilots.Add(pilot);
            }
            sections.Add(greenSection);
            return sections;
        }

        /// <summary>
        /// Does nothing unless both sections have a leader and the chosen section holds at least
        /// one pilot. The first valid press of a day only saves the sections and starts the day.
        /// Later presses save the sections, then either advance time or launch a fight.
        /// </summary>
        public void OnProgressTimeSelected()
        {
            List<SquadronSection> sections = GetSectionsComposition();
            if(!DoAllSectionsHaveLeader(sections))
            {
                return;
            }

            // Collects the chosen section's non-null pilots; here the list is used only to reject
            // an empty section.
            List<CampaignPilotToken> enemySection = new List<CampaignPilotToken>();

            // The section the player's toggles picked flies. Index 1 needs
            // GetSectionsComposition to keep returning exactly two sections.
            foreach (CampaignPilotToken pilot in sections[_toggleUsedIndex].Pilots)
            {
                if (pilot != null)
                {
                    enemySection.Add(pilot);
                }
            }

            if (enemySection.Count == 0)
            {
                Debug.LogError("selected section has no pilots");
                return;
            }

            if (!SquadronLeaderManager.Instance.SQLData.HasDayStarted)
            {
                SetDayStarted(sections);
                return;
            }

            SaveSectionComposition(sections);

            // Random.value lies between 0 and 1, so a fight is launched with roughly MissionChance
            // probability. Example: MissionChance 0.3 and a roll of 0.7 gives 0.7 > 0.3, so the
            // time step advances with no fight.
            if (UnityEngine.Random.value > SquadronLeaderManager.Instance.SQLData.Parameters.MissionChance)
            {
                // The day is read before advancing so that a change of day can trigger the sliding
                // day animation.
                int day = SquadronLeaderManager.Instance.SQLData.DayCounter;
                SquadronLeaderManager.Instance.AdvanceTimeStep();
                CheckReturnPilotsToAvailable();

                UpdateAllDisplays(day != SquadronLeaderManager.Instance.SQLData.DayCounter);
                return;
            }

            // Input is frozen before the bell plays, since OnAnimationFinishedCallback re-reads
            // the slots after the animation and they must not change in between.
            _masterCanvasGroup.interactable = false;
            SetSlotsInteraction(false);
            StartCoroutine(ScrambleAnimation());
        }

        /// <summary>
        /// Saves the sections, marks the day started, then refreshes the on-leave lock, the button
        /// caption and the clock to the started state.
        /// </summary>
        private void SetDayStarted(List<SquadronSection> sections)
        {
            SaveSectionComposition(sections);
            SquadronLeaderManager.Instance.SetDayStarted();
            CheckCanArrangeSections();
            UpdateNextFightText();
            UpdateClock();
        }

        /// <summary>
        /// Only occupied blue and green slots are touched; red, yellow and empty slots keep their
        /// setting.
        /// </summary>
        public void SetSlotsInteraction(bool interactable)
        {
            for (int i = 0; i < _blueSectionPilotsContainer.childCount; i++)
            {
                PilotManagementMenuSectionSlot slot = _blueSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>();
                if (slot.PilotToken != null)
                {
                    slot.DraggableComponent.IsGrabbingEnabled = interactable;
                }
            }

            for (int i = 0; i < _greenSectionPilotsContainer.childCount; i++)
            {
                PilotManagementMenuSectionSlot slot = _greenSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>();
                if (slot.PilotToken != null)
                {
                    slot.DraggableComponent.IsGrabbingEnabled = interactable;
                }
            }
        }

        /// <summary>
        /// Returns true only if every section has a non-empty leader ID, and true for an empty
        /// list. With GetSectionsComposition, this means the second slot of both blue and green
        /// must be filled.
        /// </summary>
        private bool DoAllSectionsHaveLeader(List<SquadronSection> sections)
        {
            bool sectionsHaveLeader = true;
            for (int i = 0; i < sections.Count; i++)
            {
                if (string.IsNullOrEmpty(sections[i].SectionLeaderID))
                {
                    sectionsHaveLeader = false;
                }
            }

            return sectionsHaveLeader;
        }

        /// <summary>
        /// Shows the bell for DISPLAY_BELL_TIME seconds of scaled time, counted frame by frame. It
        /// then plays the take-off animation for the chosen section, which is given
        /// OnAnimationFinishedCallback to call when done.
        /// </summary>
        private IEnumerator ScrambleAnimation()
        {
            _scrambleBell.gameObject.SetActive(true);

            float time = 0;
            while (time < DISPLAY_BELL_TIME)
            {
                time += Time.deltaTime;

                yield return null;
            }


            _scrambleBell.gameObject.SetActive(false);

            _pilotAnimations[_toggleUsedIndex].Animate(OnAnimationFinishedCallback);
        }

        /// <summary>
        /// Re-reads the slots and moves the leader from index 1 to the front, so FightScenario
        /// receives the leader first. Example: [A, L, B] becomes [L, A, B]. Empty slots stay in the
        /// list as null.
        /// </summary>
        public void OnAnimationFinishedCallback()
        {
            List<SquadronSection> sections = GetSectionsComposition();
            CampaignPilotToken leader = sections[_toggleUsedIndex].Pilots[1];
            sections[_toggleUsedIndex].Pilots.RemoveAt(1);
            sections[_toggleUsedIndex].Pilots.Insert(0, leader);
            List<CampaignPilotToken> enemySection = sections[_toggleUsedIndex].Pilots;

            SquadronLeaderManager.Instance.FightScenario(enemySection);
        }


        /// <summary>
        /// Static, so it is called without a menu instance; it forwards the dogfight result and
        /// replay to SquadronLeaderManager.
        /// </summary>
        public static void SetResult(DogfightResult result, ReplayDefinition replay)
        {
            SquadronLeaderManager.Instance.UpdateStatesFromResult(result, replay);
        }

        /// <summary>
        /// Before the day starts it shows the arrow, hides the time tabs, draws the section title
        /// fully opaque and captions the button "Confirm sections". Once started, the title drops
        /// to half alpha, the tabs appear and the caption becomes "Progress time".
        /// </summary>
        private void UpdateNextFightText()
        {
            if (!SquadronLeaderManager.Instance.SQLData.HasDayStarted)
            {
                _arrowImage.SetActive(true);
                _timeSlotsContainer.SetActive(false);
                Color color = _sectionAssignmentTitleContainer.GetComponent<TextMeshProUGUI>().color;
                color.a = 1;
                _sectionAssignmentTitleContainer.GetComponent<TextMeshProUGUI>().color = color;
                _nextFightText.text = "Confirm sections";
            }
            else
            {
                _arrowImage.SetActive(false);
                Color color = _sectionAssignmentTitleContainer.GetComponent<TextMeshProUGUI>().color;
                color.a = 0.5f;
                _sectionAssignmentTitleContainer.GetComponent<TextMeshProUGUI>().color = color;
                _timeSlotsContainer.SetActive(true);
                _nextFightText.text = "Progress time";
            }
        }

        /// <summary>
        /// Shows the progress button only when both sections have a leader, and hides it otherwise.
        /// </summary>
        public void CheckEnableProgressButton()
        {
            List<SquadronSection> sections = GetSectionsComposition();
            if(DoAllSectionsHaveLeader(sections))
            {
                _progressTimeButtonGameObject.SetActive(true);
                return;
            }
            _progressTimeButtonGameObject.SetActive(false);
        }

        /// <summary>
        /// Colours each tab by its index relative to TimeSlot. Example with TimeSlot 2 and the day
        /// started: tabs 0 and 1 get the unavailable colour, grey text and no marker; tab 2 gets
        /// the available colour, highlighted text and its marker; tab 3 onward gets the available
        /// colour and white text. Before the day starts every tab takes that last style.
        /// </summary>
        private void UpdateClock()
        {
            int timeSlot = SquadronLeaderManager.Instance.SQLData.TimeSlot;
            bool hasDayStarted = SquadronLeaderManager.Instance.SQLData.HasDayStarted;

            for (int i = 0; i < _timeTabsList.Count; i++)
            {
                if(i < timeSlot && hasDayStarted)
                {
                    _timeTabsList[i].color = _unavailableTimeTabColor;
                    _timeTabsList[i].GetComponentInChildren<TextMeshProUGUI>().color = Color.grey;
                    _timeTabsList[i].transform.GetChild(0).gameObject.SetActive(false);
                    continue;
                }

                if(i == timeSlot && hasDayStarted)
                {
                    _timeTabsList[i].color = _availableTimeTabColor;
                    _timeTabsList[i].GetComponentInChildren<TextMeshProUGUI>().color = _highlightedTimeTextColor;
                    _timeTabsList[i].transform.GetChild(0).gameObject.SetActive(true);
                    continue;
                }

                if(i > timeSlot || !hasDayStarted)
                {
                    _timeTabsList[i].color = _availableTimeTabColor;
                    _timeTabsList[i].transform.GetChild(0).gameObject.SetActive(false);
                    _timeTabsList[i].GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
                    continue;
                }
            }
        }

        private void SaveSectionComposition(List<SquadronSection> sections)
        {
            SquadronLeaderManager.Instance.SaveSectionComposition(sections);
        }

        /// <summary>
        /// Reads saved assignments for keys 0 to 11 into a list, with null for missing keys. Keys 0
        /// to 2 fill blue slots and 3 to 5 fill green slots, with i % 3 picking the slot, so key 4
        /// lands in green slot 1. A pilot is restored only if it is still found and is Available or
        /// Resting. Restored entries are created inside the slot's droppable zone with
        /// SlantedListEntry off.
        /// </summary>
        private void LoadSectionComposition()
        {
            List<string> savedSections = new List<string>();

            for (int i = 0; i < 12; i++)
            {
                if (SquadronLeaderManager.Instance.SQLData.SectionSlotsAssignments.ContainsKey(i))
                {
                    savedSections.Add(SquadronLeaderManager.Instance.SQLData.SectionSlotsAssignments[i]);
                }
                else
                {
                    savedSections.Add(null);
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (savedSections[i] != null)
                {
                    CampaignPilotToken pilot = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(savedSections[i]);
                    if(pilot != null)
                    {
                        if (pilot.state == PilotCampaignState.Available || pilot.state == PilotCampaignState.Resting)
                        {
                            PilotManagementMenuEntry newEntry = Instantiate<PilotManagementMenuEntry>(_pilotEntryPrefab, 
                                _blueSectionPilotsContainer.GetChild((i) % 3).GetComponentInChildren<UIDroppableZone>().transform);
                            newEntry.Initialise(this);
                            newEntry.SetPilot(pilot);
                            newEntry.GetComponent<SlantedListEntry>().enabled = false;
                            newEntry.gameObject.SetActive(true);
                            _blueSectionPilotsContainer.GetChild((i) % 3).GetComponent<PilotManagementMenuSectionSlot>().SetEntry(newEntry);
                        }
                    }
                }
            }

            for (int i = 3; i < 6; i++)
            {
                if (savedSections[i] != null)
                {
                    CampaignPilotToken pilot = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(savedSections[i]);
                    if (pilot != null)
                    {
                        if (pilot.state == PilotCampaignState.Available || pilot.state == PilotCampaignState.Resting)
                        {
                            PilotManagementMenuEntry newEntry = Instantiate<PilotManagementMenuEntry>(_pilotEntryPrefab, 
                                _greenSectionPilotsContainer.GetChild((i) % 3).GetComponentInChildren<UIDroppableZone>().transform);
                            newEntry.Initialise(this);
                            newEntry.SetPilot(pilot);
                            newEntry.GetComponent<SlantedListEntry>().enabled = false;
                            newEntry.gameObject.SetActive(true);
                            _greenSectionPilotsContainer.GetChild((i) % 3).GetComponent<PilotManagementMenuSectionSlot>().SetEntry(newEntry);
                        }
                    }
                }
            }

            // Any on-duty entry whose pilot ID appears among the twelve saved values is destroyed,
            // so restored pilots are not also left in the on-duty list.
            for (int i = 0; i < _availablePilotsContainer.childCount; i++)
            {
                PilotManagementMenuEntry entry = _availablePilotsContainer.GetChild(i).GetComponent<PilotManagementMenuEntry>();
                if (entry.PilotToken != null && savedSections.Contains(entry.PilotToken._associatedPilot.ID))
                {
                    SetEntryInactive(entry);
                }
            }
        }

        /// <summary>
        /// Before the day starts the on-leave list is unlocked with a green prompt; after that it
        /// is locked and shows a red notice.
        /// </summary>
        private void CheckCanArrangeSections()
        {
            bool isUnlocked = false;
            if (!SquadronLeaderManager.Instance.SQLData.HasDayStarted)
            {
                _arrangeSectionsText.color = Color.green;
                _arrangeSectionsText.text = "Assign pilots to sections for the day";
                isUnlocked = true;
            }
            else
            {
                _arrangeSectionsText.color = Color.red;
                _arrangeSectionsText.text = "On leave pilots can't be assigned";
            }
            SetOnLeaveLocked(isUnlocked);
        }

        /// <summary>
        /// True enables the on-leave zone and grabbing on every on-leave entry; false disables
        /// both.
        /// </summary>
        private void SetOnLeaveLocked(bool isUnlocked)
        {
            _onLeavePilotsContainer.GetComponent<UIDroppableZone>().Interactable = isUnlocked;
            for(int i = 0; i < _onLeavePilotsContainer.childCount; i++)
            {
                _onLeavePilotsContainer.GetChild(i).GetComponent<DraggableUIElement>().IsGrabbingEnabled = isUnlocked;
            }
        }

        /// <summary>
        /// Refreshes everything that depends on campaign data; animatesDay plays the sliding day
        /// text instead of setting it directly.
        /// </summary>
        public void UpdateAllDisplays(bool animatesDay)
        {
            CheckCanArrangeSections();
            UpdateTexts(animatesDay);
            UpdateNextFightText();
            UpdateClock();
            UpdateAllTokensStaminaValues();
            UpdateAllInjuredPilots();
        }

        /// <summary>
        /// Finds the list for the pilot's state and destroys the entry holding that exact token
        /// object. Resting, Training and OnLeave all map to the on-leave list here.
        /// </summary>
        private void SetEntryInactiveFromPilot(CampaignPilotToken campaignPilotToken)
        {
            Transform parentTransform = null;
            switch (campaignPilotToken.state)
            {
                case PilotCampaignState.Available:
                    parentTransform = _availablePilotsContainer;
                    break;
                case PilotCampaignState.Resting:
                case PilotCampaignState.Training:
                case PilotCampaignState.OnLeave:
                    parentTransform = _onLeavePilotsContainer;
                    break;
                case PilotCampaignState.Dead:
                case PilotCampaignState.Hospitalized:
                    parentTransform = _deadPilotsContainer;
                    break;
                default:
                    break;
            }

            // States outside the switch leave no container to search, so the method logs an error
            // and stops.
            if (parentTransform == null)
            {
                Debug.LogError("Unknown pilot state when setting pilot entry inactive");
                return;
            }

            for(int i = 0; i < parentTransform.childCount; i++)
            {
                PilotManagementMenuEntry entry = parentTransform.GetChild(i).GetComponent<PilotManagementMenuEntry>();
                if(entry.PilotToken == campaignPilotToken)
                {
                    SetEntryInactive(entry);
                }
            }
        }

        /// <summary>
        /// Refreshes the displayed info of every casualty entry.
        /// </summary>
        private void UpdateAllInjuredPilots()
        {
            for (int i = 0; i < _deadPilotsContainer.childCount; i++)
            {
                _deadPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuEntry>().UpdatePilotInfo();
            }
        }

        /// <summary>
        /// Requires each of the four section containers to have at least three slot children. The
        /// on-duty and on-leave entries are refreshed as well.
        /// </summary>
        private void UpdateAllTokensStaminaValues()
        {
            for (int i = 0; i < 3; i++)
            {
                _blueSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>().UpdatePilotInfo();
                _greenSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>().UpdatePilotInfo();
                _redSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>().UpdatePilotInfo();
                _yellowSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>().UpdatePilotInfo();
            }

            for (int i = 0; i < _availablePilotsContainer.childCount; i++)
            {
                _availablePilotsContainer.GetChild(i).GetComponent<PilotManagementMenuEntry>().UpdatePilotInfo();
            }

            for (int i = 0; i < _onLeavePilotsContainer.childCount; i++)
            {
                _onLeavePilotsContainer.GetChild(i).GetComponent<PilotManagementMenuEntry>().UpdatePilotInfo();
            }
        }

        /// <summary>
        /// Without animation the day shows as DayCounter plus one over MaxCampaignDays, e.g.
        /// DayCounter 0 and MaxCampaignDays 10 give "Day 1/10". The animated path writes "Day N"
        /// without the maximum. Losses and count labels are updated either way.
        /// </summary>
        private void UpdateTexts(bool animates)
        {
            if(animates)
            {
                StartCoroutine(AnimateDayText());
            }
            else
            {
                int day = SquadronLeaderManager.Instance.SQLData.DayCounter;
                _dayText.text = "Day " + (day + 1).ToString() + "/" + SquadronLeaderManager.Instance.SQLData.Parameters.MaxCampaignDays.ToString();
            }

            _playerLossesText.text = SquadronLeaderManager.Instance.SQLData.TotalPlayerLosses.ToString();
            _enemyLossesText.text = SquadronLeaderManager.Instance.SQLData.TotalEnemyLosses.ToString();
            UpdatePilotCountTexts();
        }

        /// <summary>
        /// Runs for one second. The first half slides the text left and fades it out. At the
        /// midpoint it jumps 500 units right of its start and takes the new day number. The second
        /// half slides it back and fades it in.
        /// </summary>
        public IEnumerator AnimateDayText()
        {
            RectTransform dayTextRectTransform = _dayText.GetComponent<RectTransform>();
            Vector2 initialPosition = dayTextRectTransform.anchoredPosition;


            float animationTime = 1f;
            bool slidingOut = true;
            float time = 0;
            float slideExtent = 500;
            while (time < animationTime)
            {
                time += Time.deltaTime;

                if (slidingOut && time > animationTime * 0.5f)
                {
                    slidingOut = false;
                    dayTextRectTransform.anchoredPosition = initialPosition + Vector2.right * slideExtent;
                    int day = SquadronLeaderManager.Instance.SQLData.DayCounter;
                    _dayText.text = "Day " + (day + 1).ToString();
                }

                if (slidingOut)
                {
                    // Each frame targets a point 500 units left of the current position with t =
                    // time / 0.5, and alpha falls with the same t, e.g. 0.5 at time 0.25.
                    dayTextRectTransform.anchoredPosition = Vector2.Lerp(dayTextRectTransform.anchoredPosition, dayTextRectTransform.anchoredPosition - Vector2.right * slideExtent, time / (animationTime * 0.5f));
                    Color color = _dayText.color;
                    color.a = 1 - (time / (animationTime * 0.5f));
                    _dayText.color = color;
                }
                else
                {
                    // The literal 0.5 is half of the one-second animationTime, so at time 0.75
                    // both t and alpha are 0.5; Lerp starts from the current position each frame.
                    dayTextRectTransform.anchoredPosition = Vector2.Lerp(dayTextRectTransform.anchoredPosition, initialPosition, (time - 0.5f) / (animationTime * 0.5f));
                    Color color = _dayText.color;
                    color.a = ((time - 0.5f) / (animationTime * 0.5f));
                    _dayText.color = color;
                }

                yield return null;
            }

            // Puts the text back exactly at its starting position once the loop ends.
            dayTextRectTransform.anchoredPosition = initialPosition;
        }

        public void ShowPilotDescription(CampaignPilotToken token)
        {
            _pilotDescription.ShowPilotDescription(token);
        }

        public void HidePilotDescription()
        {
            _pilotDescription.Hide();
        }

        /// <summary>
        /// Replaces the roster with newly created pilots and rebuilds the three lists. The clear
        /// empties the blue and green slots, and they are not reloaded here.
        /// </summary>
        public void RecreateSquadron()
        {
            PersistentSingleton<SquadronManager>.Instance.ClearCurrentPilotRoster();
            PersistentSingleton<SquadronManager>.Instance.CreatePilotsForCurrentSquadron();
            ClearExistingMenuEntries();
            PopulatePilots(PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList());
        }

        public static void ClearCampaignData()
        {
            SquadronLeaderManager.ClearData();
        }

        /// <summary>
        /// Empties every blue and green slot, destroys every list entry, then prunes null entries
        /// from each list zone. The destroys are deferred to the end of the frame, which keeps
        /// childCount steady while the loops index by child.
        /// </summary>
        public void ClearExistingMenuEntries()
        {
            for (int i = 0; i < _blueSectionPilotsContainer.childCount; i++)
            {
                _blueSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>().SlotPilot(null);
            }

            for (int i = 0; i < _greenSectionPilotsContainer.childCount; i++)
            {
                _greenSectionPilotsContainer.GetChild(i).GetComponent<PilotManagementMenuSectionSlot>().SlotPilot(null);
            }


            for (int i = 0; i < _availablePilotsContainer.childCount; i++)
            {
                Destroy(_availablePilotsContainer.GetChild(i).gameObject);
            }

            for (int i = 0; i < _onLeavePilotsContainer.childCount; i++)
            {
                Destroy(_onLeavePilotsContainer.GetChild(i).gameObject);
            }

            for (int i = 0; i < _deadPilotsContainer.childCount; i++)
            {
                Destroy(_deadPilotsContainer.GetChild(i).gameObject);
            }

            _availablePilotsContainer.GetComponent<UIDroppableZone>().ClearNullEntries();
            _onLeavePilotsContainer.GetComponent<UIDroppableZone>().ClearNullEntries();
            _deadPilotsContainer.GetComponent<UIDroppableZone>().ClearNullEntries();
        }
    }
}
