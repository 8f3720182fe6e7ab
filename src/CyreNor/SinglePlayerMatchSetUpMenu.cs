/*
 * Runs the single-player setup screen. Awake builds one entry per mission pack, plus optional
 * built-in and user entries, and choosing one calls PopulateScenarioList to rebuild the scenario
 * list. Choosing a scenario goes through HandleScenarioSelectionChanged, which draws it on the
 * ScenarioMap and enables the start button a frame later. StartGame then loads the selected
 * scenario. Controller navigation is rewired by hand at each step, and Update walks the Cancel
 * button back through the same chain.
 */
using System.Collections;
using System.Collections.Generic;
using CyreNor.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;


namespace CyreNor
{
    public class SinglePlayerMatchSetUpMenu : MonoBehaviour
    {
        [SerializeField] private GameObject _missionPackEntryPrefab;
        private List<MissionPackEntry> _missionEntries = new List<MissionPackEntry>();

        /// <summary>
        /// At 13 or more entries the list is pivoted at its top; below that it stays vertically
        /// centred.
        /// </summary>
        private const int MISSION_COUNT_TO_SWITCH_TO_TOP_ANCHORING = 13;
        [SerializeField] private RectTransform _missionContentPivotTransform;
        [SerializeField] private ButtonNavigationAssigner _missionNavigationAssigner;

        [SerializeField] private GameObject _scenarioEntryPrefab;
        private List<ScenarioEntry> _scenarioEntries = new List<ScenarioEntry>();

        private const int SCENARIO_COUNT_TO_SWITCH_TO_TOP_ANCHORING = 13;
        [SerializeField] private RectTransform _scenarioContentPivotTransform;
        [SerializeField] private ButtonNavigationAssigner _scenarioNavigationAssigner;

        [SerializeField] private ScenarioMap _map;

        [SerializeField] private CanvasGroup _omniCanvasGroup;

        //Return button and start example match button
        [SerializeField] private Button _readyStartButton;
        [SerializeField] private Button _exitMenuButton;

        /// <summary>
        /// Set only when a scenario is chosen; clearing the selection disables the start button but
        /// leaves this field as it was.
        /// </summary>
        ScenarioDefinition _selectedScenario;

        private void Awake()
        {
            foreach (var missionPack in ScenarioLibrary.SinglePlayerPacks)
            {
                GameObject galleryEntryObject = Instantiate(_missionPackEntryPrefab, _missionPackEntryPrefab.transform.parent, false);
                galleryEntryObject.SetActive(true);

                MissionPackEntry missionEntry = galleryEntryObject.GetComponent<MissionPackEntry>();
                _missionEntries.Add(missionEntry);
                // The lambda captures this iteration's pack, so each entry fills the list with its
                // own pack.
                missionEntry.Initialize(missionPack.name, (MissionPackEntry entry) =>
                {
                    PopulateWithMissionPack(entry, missionPack);
                });
            }

            // The built-in and user entries follow the packs, in that order, and only when the
            // library enables them.
            if (ScenarioLibrary.DisplayBuiltInInSinglePlayer)
            {
                GameObject galleryEntryObject = Instantiate(_missionPackEntryPrefab, _missionPackEntryPrefab.transform.parent, false);
                galleryEntryObject.SetActive(true);

                MissionPackEntry missionEntry = galleryEntryObject.GetComponent<MissionPackEntry>();
                _missionEntries.Add(missionEntry);
                missionEntry.Initialize("Built In", (MissionPackEntry entry) =>
                {
                    PopulateWithBuiltIn(entry);
                });
            }

            if (ScenarioLibrary.DisplayUserInSinglePlayer)
            {
                GameObject galleryEntryObject = Instantiate(_missionPackEntryPrefab, _missionPackEntryPrefab.transform.parent, false);
                galleryEntryObject.SetActive(true);

                MissionPackEntry missionEntry = galleryEntryObject.GetComponent<MissionPackEntry>();
                _missionEntries.Add(missionEntry);
                missionEntry.Initialize("User", (MissionPackEntry entry) =>
                {
                    PopulateWithUser(entry);
                });
            }

            if (_missionEntries.Count >= MISSION_COUNT_TO_SWITCH_TO_TOP_ANCHORING)
            {
                _missionContentPivotTransform.pivot = new Vector2(0, 1);
            }
            else
            {
                _missionContentPivotTransform.pivot = new Vector2(0, 0.5f);
            }

            // ButtonNavigationAssigner links the pack entries to each other; the first entry then
            // gets a manual link up to the exit button.
            List<Selectable> navigableObjectList = new List<Selectable>();
            foreach (MissionPackEntry entry in _missionEntries)
            {
                navigableObjectList.Add(entry.SinglePlayerScreenListEntry);
            }
            _missionNavigationAssigner.NavigableObjectList = navigableObjectList;
            _missionNavigationAssigner.ConfigureNavigation();

            // Navigation is a struct, so it is copied, changed and assigned back. This also reads
            // entry 0, so at least one pack entry must exist.
            UnityEngine.UI.Navigation nav = navigableObjectList[0].navigation;
            nav.selectOnUp = _exitMenuButton;
            navigableObjectList[0].navigation = nav;

            nav = _exitMenuButton.navigation;
            nav.selectOnDown = navigableObjectList[0];
            _exitMenuButton.navigation = nav;

            // Keyboard and controller users get the first pack focused; mouse users get no forced
            // focus.
            if (UIFocusManager.IsNotUsingMouse() && _missionEntries != null && _missionEntries.Count > 0)
            {
                UIFocusManager.SetSelectedUIObject(_missionEntries[0].SinglePlayerScreenListEntry.gameObject);
            }
        }

        /// <summary>
        /// Reset/initialize the panel when it is toggled
        /// </summary>
        void OnEnable()
        {
            // Clears any previous choice and the map, and keeps start disabled until a scenario is
            // picked. Interactable is restored here because StartGame turns it off.
            _omniCanvasGroup.interactable = true;
            HandleScenarioSelectionChanged(null, null);
            _readyStartButton.interactable = false;
        }

        /// <summary>
        /// Back to main menu, select start button on controller
        /// </summary>
        private void Update()
        {
            // Cancel steps back one level. The exit button returns to the main menu, the start
            // button returns to the chosen scenario, a scenario entry returns to the chosen pack,
            // and a pack entry returns to the exit button.
            if (BrInput.Player.GetButtonDown(InputConsts.Actions.Cancel))
            {
                GameObject selectedUIObject = UIFocusManager.SelectedObject;

                if (selectedUIObject != null)
                {
                    if (selectedUIObject == _exitMenuButton.gameObject)
                    {
                        ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
                    }
                    else if (selectedUIObject == _readyStartButton.gameObject)
                    {
                        foreach (ScenarioEntry scenarioEntry in _scenarioEntries)
                        {
                            if (scenarioEntry.IsSelected)
                            {
                                UIFocusManager.SetSelectedUIObject(scenarioEntry.SinglePlayerScreenListEntry.gameObject);
                            }
                        }

                    }
                    else if (selectedUIObject.GetComponent<SinglePlayerScreenListEntry>() != null)
                    {
                        // A list entry under a ScenarioEntry belongs to the scenario list; any
                        // other list entry is taken as a pack entry.
                        if (selectedUIObject.GetComponentInParent<ScenarioEntry>() != null)
                        {
                            foreach (MissionPackEntry entry in _missionEntries)
                            {
                                if (entry.IsChosen)
                                {
                                    UIFocusManager.SetSelectedUIObject(entry.SinglePlayerScreenListEntry.gameObject);
                                }
                            }
                        }
                        else
                        {
                            UIFocusManager.SetSelectedUIObject(_exitMenuButton.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fill the list with a given missionpack
        /// </summary>
        /// <param name="invoker"></param>
        private void PopulateWithMissionPack(MissionPackEntry invoker, MissionPack missionPack)
        {
            // Scenarios keep the pack's mission order.
            List<ScenarioDefinition> sortedList = new List<ScenarioDefinition>();

            foreach (Mission mission in missionPack._missions)
            {
                sortedList.Add(mission.missionScenario);
            }

            PopulateScenarioList(invoker, sortedList);
        }

        /// <summary>
        /// Fill the list with the built in missions
        /// </summary>
        /// <param name="invoker"></param>
        private void PopulateWithBuiltIn(MissionPackEntry invoker)
        {
            PopulateScenarioList(invoker, ScenarioDefinition.GetAllBuiltInScenarios());
        }

        private void PopulateWithUser(MissionPackEntry invoker)
        {
            PopulateScenarioList(invoker, ScenarioDefinition.GetAllUserScenarios());
        }

        /// <summary>
        /// Fill the list with a given set of ScenarioDefinitions
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="scenarioList"></param>
        private void PopulateScenarioList(MissionPackEntry invoker, List<ScenarioDefinition> scenarioList)
        {
            // Drops the current scenario choice and clears the map before the list is rebuilt.
            HandleScenarioSelectionChanged(null, null);

            foreach (ScenarioEntry entry in _scenarioEntries)
            {
                Destroy(entry.gameObject);
            }

            _scenarioEntries.Clear();

            // Only the invoking pack stays marked chosen.
            foreach (MissionPackEntry entry in _missionEntries)
            {
                entry.ToggleIsChosen(false);
            }

            invoker.ToggleIsChosen(true);

            foreach (ScenarioDefinition scenario in scenarioList)
            {
                GameObject listEntryObj = Instantiate(_scenarioEntryPrefab, _scenarioEntryPrefab.transform.parent, false);
                listEntryObj.SetActive(true);

                ScenarioEntry listEntry = listEntryObj.GetComponent<ScenarioEntry>();
                _scenarioEntries.Add(listEntry);
                // Each entry reports its own scenario through the captured loop variable.
                listEntry.Initialize(scenario, (ScenarioEntry entry) =>
                {
                    HandleScenarioSelectionChanged(entry, scenario);
                });
            }

            if (_scenarioEntries.Count >= SCENARIO_COUNT_TO_SWITCH_TO_TOP_ANCHORING)
            {
                _scenarioContentPivotTransform.pivot = new Vector2(0, 1);
            }
            else
            {
                _scenarioContentPivotTransform.pivot = new Vector2(0, 0.5f);
            }

            List<Selectable> navigableObjectList = new List<Selectable>();
            foreach (ScenarioEntry entry in _scenarioEntries)
            {
                navigableObjectList.Add(entry.SinglePlayerScreenListEntry);
            }
            _scenarioNavigationAssigner.NavigableObjectList = navigableObjectList;
            _scenarioNavigationAssigner.ConfigureNavigation();


            if (UIFocusManager.IsNotUsingMouse() && _scenarioEntries.Count > 0)
            {
                UIFocusManager.SetSelectedUIObject(_scenarioEntries[0].SinglePlayerScreenListEntry.gameObject);
            }


            // Pack entries point right to the first scenario, and each scenario points left back
            // to the pack that filled the list.
            if (_scenarioEntries.Count > 0)
            {
                AssignNavTargetToMissionEntries(_scenarioEntries[0].SinglePlayerScreenListEntry);
                foreach (ScenarioEntry entry in _scenarioEntries)
                {
                    UnityEngine.UI.Navigation nav = entry.SinglePlayerScreenListEntry.navigation;
                    nav.selectOnLeft = invoker.SinglePlayerScreenListEntry;
                    entry.SinglePlayerScreenListEntry.navigation = nav;
                }
            }
        }

        /// <summary>
        /// Change the scenario selection and load the map
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="scenarioDefinition"></param>
        private void HandleScenarioSelectionChanged(ScenarioEntry invoker, ScenarioDefinition scenarioDefinition)
        {
            foreach (ScenarioEntry entry in _scenarioEntries)
            {
                entry.ToggleIsChosen(false);
            }

            // Callers pass both arguments null or both set. When a scenario is given, invoker is
            // dereferenced below to rewire navigation.
            if (invoker != null)
            {
                invoker.ToggleIsChosen(true);
            }

            if (scenarioDefinition == null)
            {
                _map.Clear();
                _readyStartButton.interactable = false;
                return;
            }

            _selectedScenario = scenarioDefinition;
            _map.SpawnScenarioInMap(_selectedScenario);

            // The button becomes interactable one frame later; see the coroutine.
            StartCoroutine(WaitAndEnableStartButton());

            // The start button leads left and up to the chosen scenario entry, which in turn leads
            // right to the start button.
            UnityEngine.UI.Navigation nav = _readyStartButton.navigation;
            nav.selectOnLeft = invoker.SinglePlayerScreenListEntry;
            nav.selectOnUp = invoker.SinglePlayerScreenListEntry;
            _readyStartButton.navigation = nav;

            nav = invoker.SinglePlayerScreenListEntry.navigation;
            nav.selectOnRight = _readyStartButton;
            invoker.SinglePlayerScreenListEntry.navigation = nav;

            // Focus jumps straight to the start button after a pick.
            UIFocusManager.SetSelectedUIObject(_readyStartButton.gameObject);
        }

        /// <summary>
        /// We need to wait one frame in order for the map container to update
        /// </summary>
        /// <returns></returns>
        private IEnumerator WaitAndEnableStartButton()
        {
            yield return null;
            _readyStartButton.interactable = true;
        }

        /// <summary>
        /// Start the game!
        /// </summary>
        public void StartGame()
        {
            if (_selectedScenario != null)
            {
                // Blocks further input on this screen while the match loads.
                _omniCanvasGroup.interactable = false;
                ReplayManager.Instance.SetOriginType(ReplayOriginType.SinglePlayerMission);
                ScrambleEngineManager.LoadMatch(_selectedScenario);
            }
        }

        /// <summary>
        /// Returns the object to focus when coming back to this screen, checked in order: the
        /// selected scenario, the chosen pack, the first scenario, the first pack, and finally
        /// null.
        /// </summary>
        public GameObject GetCurrentSelectedGameObject()
        {
            foreach (ScenarioEntry entry in _scenarioEntries)
            {
                if (entry.IsSelected)
                {
                    return entry.SinglePlayerScreenListEntry.gameObject;
                }
            }

            foreach (MissionPackEntry entry in _missionEntries)
            {
                if (entry.IsChosen)
                {
                    return entry.SinglePlayerScreenListEntry.gameObject;
                }
            }

            if (_scenarioEntries != null && _scenarioEntries.Count > 0)
            {
                return _scenarioEntries[0].SinglePlayerScreenListEntry.gameObject;
            }

            if (_missionEntries != null && _missionEntries.Count > 0)
            {
                return _missionEntries[0].SinglePlayerScreenListEntry.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Points each pack entry's right neighbour at the given selectable.
        /// </summary>
        private void AssignNavTargetToMissionEntries(Selectable selectable)
        {
            foreach (MissionPackEntry entry in _missionEntries)
            {
                UnityEngine.UI.Navigation nav = entry.SinglePlayerScreenListEntry.navigation;
                nav.selectOnRight = selectable;
                entry.SinglePlayerScreenListEntry.navigation = nav;
            }
        }
    }
}
