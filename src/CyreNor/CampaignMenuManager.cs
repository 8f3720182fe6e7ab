/*
 * Drives the campaign menu screen by wiring its buttons to handlers, running an in-game clock in
 * Update, and refreshing labels for currencies, resource points, aircraft, pilots and the next
 * scheduled task from the CampaignManager and SquadronManager singletons. Start subscribes three
 * handlers to the static CampaignManager.OnAdvanceTime event, and OnDestroy removes the same
 * three. While the clock runs, each frame formats the time as a string and compares it with the
 * campaign's end-of-day time, the first scheduled task and the date-loop division names, then
 * stops the clock or advances the campaign time step on a match. UpdateCampaignState is the shared
 * refresh path, and UpdateAvailableMissionState decides whether the fight button or the manage and
 * advance buttons are shown.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CyreNor
{
    public class CampaignMenuManager : MonoBehaviour
    {
        /// <summary>
        /// Clock minutes added per real second while the clock runs; at 10, one in-game hour takes
        /// about 6 seconds (60 / 10).
        /// </summary>
        [SerializeField]
        private float timeSpeed = 10;
        [SerializeField]
        private Button _fightScenarioButton;
        [SerializeField]
        private Button _simulateScenarioButton;
        [SerializeField]
        private Button _manualResolutionButton;
        [SerializeField]
        private Button _closeScrambleAircraftButton;
        [SerializeField]
        private Button _advanceTimeButton;
        [SerializeField]
        private Button _manageSquadronButton;
        [SerializeField]
        private GameObject _scenarioAvailableAlert;
        [SerializeField]
        private TextMeshProUGUI _currentDateText;
        [SerializeField]
        private TextMeshProUGUI _currencyDisplayTextPrefab;
        [SerializeField]
        private Transform _currencyDisplayTextsContainer;
        [SerializeField]
        private TextMeshProUGUI _aircraftAvailableText;
        [SerializeField]
        private TextMeshProUGUI _aircraftRepairingText;
        [SerializeField]
        private TextMeshProUGUI _pilotsAvailableText;
        [SerializeField]
        private TextMeshProUGUI _availableScenarioSummaryText;
        [SerializeField]
        private TextMeshProUGUI _restPointsDisplayText;
        [SerializeField]
        private TextMeshProUGUI _repairPointsDisplayText;
        [SerializeField]
        private CampaignScrambleSquadrons _scramblePilotsManager;
        [SerializeField]
        private CampaignSquadronManagement _manageSquadronContainer;
        [SerializeField]
        private CampaignEventSummaryManager _eventSummaryManager;
        [SerializeField]
        private CampaignTokenAcquisitionManager _draftSquadronMenu;
        [SerializeField]
        private GameObject _sectionAssignmentMenu;

        /// <summary>
        /// Holds one label per entry in CampaignData.CurrencyEconomies, matched by index, which
        /// UpdateEconomyTexts relies on.
        /// </summary>
        private List<TextMeshProUGUI> _createdCurrencyDisplayTexts = new List<TextMeshProUGUI>();

        /// <summary>
        /// Clock state: whole hours plus fractional minutes, which are rounded whenever they are
        /// formatted or compared with a schedule time.
        /// </summary>
        private int timeHours;
        private float timeMinutes;
        /// <summary>
        /// Toggled by the advance button and cleared whenever a task becomes available or the
        /// mission state finds nothing to do.
        /// </summary>
        private bool progressingTime;

        private void Start()
        {
            _fightScenarioButton.onClick.AddListener(OnFightScenarioClicked);
            _simulateScenarioButton.onClick.AddListener(OnSimulateDogfightClicked);
            _advanceTimeButton.onClick.AddListener(OnAdvanceTimeClicked);
            _manualResolutionButton.onClick.AddListener(OnManualResolutionClicked);
            _closeScrambleAircraftButton.onClick.AddListener(OnCloseScrambleAircraftClicked);
            _manageSquadronButton.onClick.AddListener(OnManageSquadronClicked);

            // Labels are created before the first refresh so UpdateEconomyTexts has something to
            // write into.
            CreateEconomyTexts();
            // The clock starts each session at 8:00.
            timeHours = 8;

            // Multicast handlers run in subscription order, so on each time step the briefing
            // check runs first, then the mission state, then the patrol list is cleared.
            CampaignManager.OnAdvanceTime += CheckShowBriefing;
            CampaignManager.OnAdvanceTime += UpdateAvailableMissionState;
            CampaignManager.OnAdvanceTime += ReturnPatrollingPilots;

            // Before the squadron has been drafted only the draft menu opens; the campaign labels
            // are not refreshed yet.
            if (!PersistentSingleton<CampaignManager>.Instance.CampaignData._hasDrafted)
            {
                ShowDraftPilotsMenu();
            }
            else
            {
                UpdateCampaignState();
            }

        }

        private void OnDestroy()
        {
            CampaignManager.OnAdvanceTime -= CheckShowBriefing;
            CampaignManager.OnAdvanceTime -= UpdateAvailableMissionState;
            CampaignManager.OnAdvanceTime -= ReturnPatrollingPilots;
        }

        private void ReturnPatrollingPilots()
        {
            // A null list counts as "nobody patrolling" in UpdateAvailableMissionState, which can
            // then offer a ChannelPatrol task again.
            _scramblePilotsManager.PatrollingPilots = null;
        }

        private void CheckShowBriefing()
        {
            // In a briefing step the clock resets to 8:00 and the section assignment menu opens
            // instead of the normal refresh.
            if (PersistentSingleton<CampaignManager>.Instance.Briefing)
            {
                timeHours = 8;
                timeMinutes = 0;
                ShowBriefing();
                return;
            }
            UpdateCampaignState();

        }

        private void OnManageSquadronClicked()
        {
            _manageSquadronContainer.gameObject.SetActive(true);
            return;
        }

        private void OnManualResolutionClicked()
        {
            // Manual resolution hands the scenario to CampaignManager.FightScenario and then
            // closes the scramble panel.
            PersistentSingleton<CampaignManager>.Instance.FightScenario();
            _scramblePilotsManager.gameObject.SetActive(false);
        }

        private void OnCloseScrambleAircraftClicked()
        {
            _scramblePilotsManager.gameObject.SetActive(false);
        }

        private void CreateEconomyTexts()
        {

            // Only creates the labels; their text is written later by UpdateEconomyTexts.
            for (int i = 0; i < PersistentSingleton<CampaignManager>.Instance.CampaignData.CurrencyEconomies.Count; i++)
            {
                var newCurrencyText = Instantiate(_currencyDisplayTextPrefab, _currencyDisplayTextsContainer);
                _createdCurrencyDisplayTexts.Add(newCurrencyText);
            }
        }

        private void OnFightScenarioClicked()
        {
            _scramblePilotsManager.gameObject.SetActive(true);
            return;
        }

        private void OnAdvanceTimeClicked()
        {
            // During a briefing the button steps the campaign directly; otherwise it starts or
            // pauses the clock.
            if (PersistentSingleton<CampaignManager>.Instance.Briefing)
            {
                PersistentSingleton<CampaignManager>.Instance.AdvanceTimeStep();
            }
            else
            {
                progressingTime = !progressingTime;
            }
        }

        public void Update()
        {
            if (progressingTime)
            {
                // A minute count of exactly zero, after a reset or an hour rollover, jumps to one
                // whole minute; later frames add Time.deltaTime scaled by timeSpeed.
                if (timeMinutes == 0)
                {
                    timeMinutes += 1;
                }
                else
                {

                    timeMinutes += Time.deltaTime * timeSpeed;
                }

                // Rollover drops any excess rather than carrying it: 59.8 plus 0.5 gives 60.3,
                // which becomes the next hour at 0 minutes.
                if (timeMinutes >= 60)
                {
                    timeHours++;
                    timeMinutes = 0;
                }

                UpdateTimeDisplay();

                var currentCampaignData = PersistentSingleton<CampaignManager>.Instance.CampaignData;
                // The end-of-day time is compared as a string in TimeToString's format, so 18:00
                // must be written as "1800".
                if (currentCampaignData._campaignDefinition.EndDayTime == TimeToString())
                {
                    PersistentSingleton<CampaignManager>.Instance.AdvanceTimeStep();
                }

                // Only the first scheduled task is checked, so the schedule must hold at least one
                // task or indexing throws.
                CampaignScheduleTask nextTimeCampaignScheduleTask = PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0];
                // A matching time with no scenario attached does nothing this frame and also skips
                // the division check below.
                if (nextTimeCampaignScheduleTask.scenarioTimeOccurrence.CompareTime(timeHours, Mathf.RoundToInt(timeMinutes)))
                {
                    if (PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0].scheduledScenario != null)
                    {
                        progressingTime = false;
                        UpdateCampaignState();
                        UpdateAvailableMissionState();
                    }
                }
                else if (PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.DateLoopDivisionsName.Contains(TimeToString()))
                {
                    // Reaching a time listed in DateLoopDivisionsName pauses the clock, advances
                    // the campaign step and refreshes the screen.
                    progressingTime = false;
                    PersistentSingleton<CampaignManager>.Instance.AdvanceTimeStep();
                    UpdateCampaignState();
                    UpdateAvailableMissionState();
                }
            }
        }

        private void OnSimulateDogfightClicked()
        {
            // Simulation needs a scrambled squadron; without one the button's failed-input
            // feedback runs and nothing is simulated.
            bool canStart = _scramblePilotsManager.IsSquadronScrambled();

            if (!canStart)
            {
                _simulateScenarioButton.OnInputFailed();
                return;
            }
            // The clock moves one minute forward before the simulated battle is resolved.
            timeMinutes += 1;
            var names = _scramblePilotsManager.GetScrambledSquadron();
            DogfightResult scenarioResults = PersistentSingleton<CampaignManager>.Instance.SimulateScenario(names);

            // The labels are refreshed before the report opens, so they show the counts after the
            // battle.
            UpdateCampaignState();
            UpdateLastMissionResult(scenarioResults);
            _scramblePilotsManager.gameObject.SetActive(false);
        }

        private void UpdateLastMissionResult(DogfightResult result)
        {
            _eventSummaryManager.DisplayBattleReport(result);
        }

        public void UpdateCampaignState()
        {
            // With no campaign data loaded the whole refresh is skipped.
            if (PersistentSingleton<CampaignManager>.Instance.CampaignData != null)
            {
                UpdateCurrencyEconomies();
                UpdateAircraftState();
                UpdatePilotsState();
                UpdateAvailableMissionState();
                UpdateTimeDisplay();
            }
        }

        private void ShowBriefing()
        {
            _sectionAssignmentMenu.SetActive(true);
        }

        public string TimeToString()
        {
            // Hours are unpadded and minutes are zero-padded to two digits: 8:05 gives "805",
            // 14:30 gives "1430", and 9:59.6 rounds to 60 and gives "960".
            var result = timeHours.ToString();
            var roundMins = Mathf.RoundToInt(timeMinutes);
            if (roundMins < 10)
            {
                result += "0";
            }
            result += roundMins.ToString();

            return result;
        }

        private void UpdateTimeDisplay()
        {
            var currentCampaignData = PersistentSingleton<CampaignManager>.Instance.CampaignData;
            string stepTimes = currentCampaignData._campaignDefinition.DateLoopCycleName;
            // Integer division turns the step count into a cycle number, shown one-based: with 3
            // divisions per cycle, step 7 gives 2 and displays as 3.
            int division = currentCampaignData._currentCampaignTimeStep / currentCampaignData._campaignDefinition.DateLoopDivisionsName.Count;
            if (PersistentSingleton<CampaignManager>.Instance.Briefing)
            {
                _currentDateText.text = stepTimes + " " + (division + 1) + " briefing";
            }
            else
            {
                string timeString = "Time: " + TimeToString();
                _currentDateText.text = stepTimes + " " + (division + 1) + "\n" + timeString;
            }
        }

        private void UpdateAvailableMissionState()
        {
            // A task other than StandDown whose time matches offers the fight button and hides the
            // manage and advance buttons.
            CampaignScheduleTask nextTimeCampaignScheduleTask = PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0];
            if ((nextTimeCampaignScheduleTask.taskType != ScheduleTaskType.StandDown) && nextTimeCampaignScheduleTask.scenarioTimeOccurrence.CompareTime(timeHours, Mathf.RoundToInt(timeMinutes)))
            {
                _manageSquadronButton.gameObject.SetActive(false);
                _advanceTimeButton.gameObject.SetActive(false);
                _fightScenarioButton.gameObject.SetActive(true);
                _scenarioAvailableAlert.SetActive(true);
                _availableScenarioSummaryText.text = nextTimeCampaignScheduleTask.taskType.ToString() + " task.";
            }
            else if (nextTimeCampaignScheduleTask.taskType == ScheduleTaskType.ChannelPatrol
                && (_scramblePilotsManager.PatrollingPilots == null || _scramblePilotsManager.PatrollingPilots.Count == 0)
                && !PersistentSingleton<CampaignManager>.Instance.Briefing)
            {
                _manageSquadronButton.gameObject.SetActive(false);
                _advanceTimeButton.gameObject.SetActive(false);
                _fightScenarioButton.gameObject.SetActive(true);
                _scenarioAvailableAlert.SetActive(true);
                _availableScenarioSummaryText.text = nextTimeCampaignScheduleTask.taskType.ToString() + " task.";
            }
            else
            {
                // Any call that lands here also pauses the clock, so the player has to restart it
                // with the advance button.
                progressingTime = false;
                _manageSquadronButton.gameObject.SetActive(true);
                _advanceTimeButton.gameObject.SetActive(true);
                _fightScenarioButton.gameObject.SetActive(false);
                _scenarioAvailableAlert.SetActive(false);
                _availableScenarioSummaryText.text = "No raids right now";
            }
        }

        private void UpdatePilotsState()
        {
            // Only pilots that are alive and in the Available state are counted.
            var availablePilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList()
                .Where((pilot) => pilot._associatedPilot.IsAlive && pilot.state == PilotCampaignState.Available)
                .ToList();

            _pilotsAvailableText.text = "Available pilots: " + availablePilots.Count;
        }

        private void UpdateAircraftState()
        {
            // Aircraft are counted as Available or Damaged; any other status appears in neither
            // label.
            var availableAircraft = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList()
                 .Where((data) => data.Status == SquadronAircraftData.AircraftSquadronStatus.Available)
                 .ToList();

            var repairingAircraft = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList()
                .Where((data) => data.Status == SquadronAircraftData.AircraftSquadronStatus.Damaged)
                .ToList();

            _aircraftAvailableText.text = "Available aircraft: " + availableAircraft.Count;
            _aircraftRepairingText.text = "Damaged aircraft: " + repairingAircraft.Count;
        }

        private void UpdateCurrencyEconomies()
        {
            CampaignData currentCampaignData = PersistentSingleton<CampaignManager>.Instance.CampaignData;

            // Labels are rebuilt only when the campaign has at least one currency and the count
            // differs from the number of labels already created.
            if (currentCampaignData.CurrencyEconomies.Count > 0 && currentCampaignData.CurrencyEconomies.Count != _createdCurrencyDisplayTexts.Count)
            {
                for (int i = 0; i < _createdCurrencyDisplayTexts.Count; i++)
                {
                    Destroy(_createdCurrencyDisplayTexts[i].gameObject);
                }

                _createdCurrencyDisplayTexts.Clear();
                CreateEconomyTexts();
            }
            UpdateEconomyTexts();
        }

        private void UpdateEconomyTexts()
        {
            CampaignData currentCampaignData = PersistentSingleton<CampaignManager>.Instance.CampaignData;

            for (int i = 0; i < _createdCurrencyDisplayTexts.Count; i++)
            {
                // Each label shows the currency name followed by its total, for example "Gold
                // 250".
                _createdCurrencyDisplayTexts[i].text = currentCampaignData.CurrencyEconomies[i].CurrencyName + " " + currentCampaignData.CurrencyEconomies[i].TotalCurrency;
            }
            // Repair points come from the aircraft wear manager and rest points from the pilot
            // stamina manager.
            _repairPointsDisplayText.text = "Repair points: " + PersistentSingleton<CampaignManager>.Instance.CampaignData._aircraftWearManager._resourcePoints;
            _restPointsDisplayText.text = "Rest points: " + PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotStaminaManager._resourcePoints;
        }

        public void ShowDraftPilotsMenu()
        {
            _draftSquadronMenu.gameObject.SetActive(true);
        }

        internal void AdvanceMinute()
        {
            // Adds one minute and re-evaluates task availability without redrawing the time label.
            timeMinutes += 1;
            UpdateAvailableMissionState();
        }
    }
}
