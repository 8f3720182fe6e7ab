/*
 * Builds one selection entry per mission in the assigned pack, plus an optional random-match
 * entry, and starts a match when an entry is clicked. LoadMission records the chosen mission.
 * CheckMissionFinished can then mark it completed and unlock the next mission's entry, pairing
 * missions with entries by their shared position in the list and in the container. The pause hooks
 * and ToggleActiveWindowState show or hide the window by switching its first child object, and
 * _tryingToShowMe tracks the last requested state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyreNor
{
    public class MissionManager : PauseMenu
    {
        public MissionPack _myMissionPack;

        [SerializeField] private GameObject scenarioSelectionPrefab;
        [SerializeField] private Transform scenarioButtonContainer;

        /// <summary>
        /// Set by LoadMission and null until a mission has been started from this menu; while it is
        /// null, CheckMissionFinished does nothing.
        /// </summary>
        private Mission _currentMission;

        public bool CreateRandomMatchButton;

        /// <summary>
        /// Starts true, so the first ToggleActiveWindowState call hides the window.
        /// </summary>
        private bool _tryingToShowMe = true;

        private void Start()
        {
            CreateScenarioSelectionButtons();
        }

        private void CheckMissionFinished()
        {
            var missions = _myMissionPack._missions;

            // A mission counts as finished only when its scenario name equals the current
            // scenario's name, since missions are matched to the running scenario by name.
            if (_currentMission != null && _currentMission.missionScenario.ScenarioName == ScrambleEngineManager.CurrentScenario.ScenarioName)
            {
                _currentMission.hasBeenCompleted = true;

                // A result of -1 means the stored mission is no longer in the pack, and the else
                // branch below handles that case.
                int currentMissionIndex = missions.FindIndex(x => x == _currentMission);

                if (currentMissionIndex > -1)
                {
                    UIMaster.SetVisibilityMode(UIVisibilityMode.None);
                    // There is no next mission when the current mission is the last one in
                    // the pack.
                    if (currentMissionIndex + 1 < missions.Count)
                    {
                        // Example: finishing the mission at index 2 of 5 unlocks index 3 and
                        // updates child 3 of the container, because entries are created in mission
                        // order. In each entry, child 0 holds the Button and child 4 the
                        // availability text.
                        var nextMission = missions[currentMissionIndex + 1];
                        nextMission.isAvailable = true;
                        scenarioButtonContainer.GetChild(currentMissionIndex + 1).GetChild(0).GetComponent<Button>().enabled = true;
                        scenarioButtonContainer.GetChild(currentMissionIndex + 1).transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = "Available: " + (nextMission.isAvailable ? "Yes" : "No");
                    }
                }
                else
                {
                    UIMaster.SetVisibilityMode(UIVisibilityMode.None);
                    // Index Count - 1 is the last mission entry because the random-match entry,
                    // when present, is created after all mission entries.
                    scenarioButtonContainer.GetChild(missions.Count - 1).GetChild(0).GetComponent<Button>().enabled = true;
                    scenarioButtonContainer.GetChild(missions.Count - 1).transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = "Available: " + "Yes";

                    //Hide menu and exit
                    ToggleActiveWindowState();
                }
            }
        }

        private void HideMe()
        {
            _tryingToShowMe = false;
            transform.GetChild(0).gameObject.SetActive(false);
        }

        private void ShowMe()
        {
            _tryingToShowMe = true;
            transform.GetChild(0).gameObject.SetActive(true);
        }

        private void ToggleActiveWindowState()
        {
            if (_tryingToShowMe)
            {
                HideMe();
                return;
            }

            ShowMe();
        }

        public override void OnPause()
        {
            ShowMe();
        }

        public override void OnUnpause()
        {
            HideMe();
        }

        /// <summary>
        /// Raycasts all UI under the mouse through the current EventSystem, logs each hit object's
        /// name, and returns true if anything was hit; it requires EventSystem.current to be set.
        /// </summary>
        public static bool IsPointerOverUIObject()
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);

            //Set the Pointer Event Position to that of the mouse position
            eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

            //Create a list of Raycast Results
            var results = new List<RaycastResult>();

            //Raycast using the Graphics Raycaster and mouse click position
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            for (int i = 0; i < results.Count; i++)
            {
                Debug.LogError(results[i].gameObject.name);
            }

            return results.Count > 0;
        }

        private void CreateScenarioSelectionButtons()
        {
            List<Mission> missions = _myMissionPack._missions;

            for (int i = 0; i < missions.Count; i++)
            {
                GameObject instantiatedObject = Instantiate(scenarioSelectionPrefab, scenarioButtonContainer);
                MissionManagerEntry missionEntry = instantiatedObject.GetComponent<MissionManagerEntry>();

                Button missionButton = missionEntry._missionButton;
                Mission mission = missions[i];
                // Entries that fail CanLoadMission keep their click listener, but their Button
                // component is disabled, so they cannot be clicked until CheckMissionFinished
                // enables them.
                bool CanLoadScenario = false;

                if (CanLoadMission(mission))
                {
                    CanLoadScenario = true;
                }

                // mission is declared inside the loop, so each listener captures its own mission.
                missionButton.onClick.AddListener(() => LoadMission(mission));
                if (!CanLoadScenario)
                {
                    missionButton.enabled = false;
                }

                missionEntry._hasBeenCompletedToggle.isOn = mission.hasBeenCompleted;
                missionEntry._missionNameText.text = mission.missionScenario.ScenarioName;
                missionEntry._isAvailableText.text = "Available: " + (mission.isAvailable ? "Yes" : "No");
            }

            if (CreateRandomMatchButton)
            {
                CreateRandomMatchEntry();
            }
        }

        private void CreateRandomMatchEntry()
        {
            GameObject instantiatedObject = Instantiate(scenarioSelectionPrefab, scenarioButtonContainer);
            MissionManagerEntry missionEntry = instantiatedObject.GetComponent<MissionManagerEntry>();

            // When clicked, the random entry ticks its own completion toggle, resets game state,
            // toggles the window and then loads a random match.
            missionEntry._missionButton.onClick.AddListener(() =>
            {
                missionEntry._hasBeenCompletedToggle.isOn = true;
                ScrambleEngineManager.ResetGameStates();
                ToggleActiveWindowState();
                ScrambleEngineManager.LoadRandomMatch();
            });
            missionEntry._missionNameText.text = "Random Mission";
            missionEntry._isAvailableText.text = "Available: " + "Yes";
        }

        public bool CanLoadMission(Mission mission)
        {
            // A mission is loadable only when it belongs to this pack and is flagged available.
            return _myMissionPack._missions.Contains(mission) && mission.isAvailable;
        }

        /// <summary>
        /// Does not call CanLoadMission itself; disabled buttons are what keep unavailable missions
        /// from loading. Game state is reset before the scenario loads.
        /// </summary>
        public void LoadMission(Mission mission)
        {
            _currentMission = mission;
            ScrambleEngineManager.ResetGameStates();
            ScrambleEngineManager.LoadMatch(_currentMission.missionScenario);
        }

        public void SetMissionCompleted(Mission completedMission)
        {
            // Matches by reference and leaves the entry's toggle unchanged.
            foreach (var mission in _myMissionPack._missions)
            {
                if (mission == completedMission)
                {
                    mission.hasBeenCompleted = true;
                }
            }
        }
    }
}
