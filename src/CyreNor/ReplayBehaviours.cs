/*
 * Records each plane's control inputs per turn during a match, saves the recording as
 * pretty-printed JSON to a ".txt" file under the persistent data folder, reads those files back,
 * and replays them by pushing the stored inputs into every aircraft turn by turn. ReplayEntry is a
 * list row that mirrors a replay's name and chosen state onto its graphics. ReplayManager is a
 * singleton whose Initialise runs on every GameReadyToStart, resets the recording and wires
 * playback listeners only when isLoadingReplay is already true. SetUpReplay therefore has to run
 * before ScrambleEngineManager.LoadMatch. Playback ends when the turn index passes the recorded
 * turns or the match ends.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using System.IO;
using CyreNor.Events;
using System.Collections.Generic;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Linq;

namespace CyreNor
{

    /// <summary>
    /// Each Initialize call adds another set of five handlers to the list entry's events, so an
    /// entry should be initialised once.
    /// </summary>
    public class ReplayEntry : MonoBehaviour
    {
        /// <summary>
        /// ToggleIsChosen swaps between these two colours on the name text; the disabled graphic
        /// always uses the deselected one.
        /// </summary>
        [SerializeField] private Color _selectedTextColor;
        [SerializeField] private Color _deselectedTextColor;

        [SerializeField] private TextMeshProUGUI _nameText;

        [SerializeField] private Image _highlightImage;
        [SerializeField] private Image _selectedRondel;

        /// <summary>
        /// Raises the button-state events that the Apply* handlers below react to once Initialize
        /// has subscribed them.
        /// </summary>
        [SerializeField] private SinglePlayerScreenListEntry _selectedScreenListEntry;

        public SinglePlayerScreenListEntry SinglePlayerScreenListEntry => _selectedScreenListEntry;

        private Action<ReplayEntry> _callback;
        /// <summary>
        /// Kept apart from the button state so that the normal, highlighted and selected visuals
        /// can still show a chosen entry at full highlight.
        /// </summary>
        private bool _isChosen;

        public bool IsSelected => _isChosen;

        /// <summary>
        /// Takes the label from the replay's metadata and keeps the callback for HandleButton.
        /// </summary>
        public void Initialize(ReplayDefinition replay, Action<ReplayEntry> selectionCallback)
        {
            _nameText.text = replay.Metadata.ReplayName;
            _callback = selectionCallback;

            SinglePlayerScreenListEntry.ApplyDisabledGraphic += ApplyDisabledGraphic;
            SinglePlayerScreenListEntry.ApplyHighlightedGraphic += ApplyHighlightedGraphic;
            SinglePlayerScreenListEntry.ApplyNormalGraphic += ApplyNormalGraphic;
            SinglePlayerScreenListEntry.ApplyPressedGraphic += ApplyPressedGraphic;
            SinglePlayerScreenListEntry.ApplySelectedGraphic += ApplySelectedGraphic;
        }

        /// <summary>
        /// Passes this entry to the callback given to Initialize; before Initialize the callback is
        /// null and nothing happens.
        /// </summary>
        public void HandleButton()
        {
            if (_callback != null)
            {
                _callback(this);
            }
        }

        /// <summary>
        /// For true this gives the selected text colour, an opaque white highlight and a visible
        /// rondel; for false the deselected colour, a fully transparent highlight (Vector4.zero
        /// converts to a clear colour) and a hidden rondel.
        /// </summary>
        public void ToggleIsChosen(bool isChosen)
        {
            _isChosen = isChosen;
            _nameText.color = isChosen ? _selectedTextColor : _deselectedTextColor;
            _highlightImage.color = isChosen ? Color.white : Vector4.zero;
            _selectedRondel.gameObject.SetActive(isChosen);
        }

        /// <summary>
        /// Every handler scales the first child rather than this transform, so the entry needs at
        /// least one child object.
        /// </summary>
        protected void ApplyNormalGraphic(bool instant)
        {
            // Alpha 1 for a chosen entry and 0 otherwise, so leaving hover restores the chosen
            // look.
            _highlightImage.color = new Color(1.0f, 1.0f, 1.0f, _isChosen ? 1.0f : 0.0f);
            transform.GetChild(0).localScale = Vector3.one;
        }

        /// <summary>
        /// Hover grows the child by 10%; an unchosen entry gets a half-alpha highlight while a
        /// chosen one keeps full white.
        /// </summary>
        protected void ApplyHighlightedGraphic(bool instant)
        {
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
            _highlightImage.color = _isChosen ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);
        }

        /// <summary>
        /// Pressed shrinks the child to 90% and shows an opaque highlight whether or not the entry
        /// is chosen.
        /// </summary>
        protected void ApplyPressedGraphic(bool instant)
        {
            _highlightImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            transform.GetChild(0).localScale = 0.9f * Vector3.one;
        }

        /// <summary>
        /// Gives the same scale and highlight as the highlighted state.
        /// </summary>
        protected void ApplySelectedGraphic(bool instant)
        {
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
            _highlightImage.color = _isChosen ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);
        }

        /// <summary>
        /// Clears every chosen visual but leaves _isChosen untouched, so a later normal state shows
        /// the highlight again for a chosen entry.
        /// </summary>
        protected void ApplyDisabledGraphic(bool instant)
        {
            _nameText.color = _deselectedTextColor;
            _highlightImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            _selectedRondel.gameObject.SetActive(false);
            transform.GetChild(0).localScale = Vector3.one;
        }
    }

    // An instance of this class takes care of loading replay files from disk
    // and also saving new replay files to disk.
    public class ReplayManager : MonoBehaviour
    {
        /// <summary>
        /// Found lazily through an "as" cast, so it stays null while the active gameplay manager is
        /// not a MatchManager, and Update then never marks playback ready.
        /// </summary>
        private MatchManager _matchManager;

        /// <summary>
        /// The replay being played back; LoadReplay replaces it.
        /// </summary>
        private ReplayDefinition _replayFile = new ();
        /// <summary>
        /// The current match's recording, replaced with a fresh instance by every Initialise.
        /// </summary>
        private ReplayDefinition _replayRecording = new ();

        public ReplayDefinition ReplayFile => _replayFile;

        public ReplayDefinition ReplayRecording => _replayRecording;

        /// <summary>
        /// FullMatch makes playback submit each turn by itself; in other modes the recorded inputs
        /// are only applied.
        /// </summary>
        [SerializeField] private ReplayMode _replayMode;
        /// <summary>
        /// Set by SetUpReplay and cleared by StopLoadingReplay; Initialise reads it to decide
        /// whether to wire the playback listeners.
        /// </summary>
        [SerializeField] private bool isLoadingReplay;

        /// <summary>
        /// Separate from isLoadingReplay: it gates Update's readiness check and
        /// UnbrokenReplayActive, and it is cleared when the file runs out of turns or the gameplay
        /// manager unloads.
        /// </summary>
        private bool _isInReplay;
        /// <summary>
        /// These static accessors dereference _instance, so they throw until Awake has set it.
        /// </summary>
        public static bool IsInReplay => _instance._isInReplay;

        public static ReplayManager Instance => _instance;
        public static ReplayMode ReplayMode => _instance._replayMode;
        public static bool UnbrokenReplayActive => _instance._replayMode == ReplayMode.FullMatch && _instance._isInReplay;

        /// <summary>
        /// Seconds to wait before a FullMatch replay enters the simulation phase by itself.
        /// </summary>
        private float _waitUntilTurnSubmissionOnUnbrokenReplay = 1f;
        
        public ReplayOriginType CurrentOriginType => _currentOriginType;
        
        private const string FILETYPE = ".txt";
        [SerializeField] private GameObject _masterContainer;
        [SerializeField] private GameObject _saveMenuContainer;
        [SerializeField] private GameObject _loadMenuContainer;

        public static Action OnReplayLoad;

        public static string ReplayDirectoryPath
        {
            // Ends with a slash so that file names can be appended directly.
            get { return Application.persistentDataPath + "/Replays/User/"; }
        }

        public static float WaitUntilTurnSubmissionOnUnbrokenReplay => _instance._waitUntilTurnSubmissionOnUnbrokenReplay;

        public bool IsLoadingReplay => isLoadingReplay;

        private static ReplayManager _instance;
        private ReplayOriginType _currentOriginType;

        void Awake()
        {
            // Only the first instance is kept; any later one destroys its own GameObject before it
            // can overwrite _instance.
            if(_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            gameObject.name = "ReplayManager";
        }

        public void Start()
        {
            // These two listeners stay for the object's lifetime, so Initialise runs again for
            // every match.
            EventAggregator.Listen(this, EventDef.GameReadyToStart, Initialise);
            EventAggregator.Listen(this, EventDef.MatchEnded, StopLoadingReplay);
        }

        /// <summary>
        /// Subscribed only while loading a replay; a switch to Preview applies the next turn's
        /// inputs and may auto-submit it.
        /// </summary>
        private void HandleAirspaceModeChange(AirspaceMode modeNowActive)
        {
            
            if (modeNowActive == AirspaceMode.Preview)
            {
                CheckForReplayContinuation();
            }

            // The handler only clears _isInReplay, which ends playback readiness once the gameplay
            // manager unloads.
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded += ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }

        private void ScrambleEngineManager_OnActiveGameplayManagerUnloaded()
        {
            _isInReplay = false;
        }

        private void Initialise()
        {
            // Clears the previous match's listeners first, so a second match does not fire them
            // twice.
            ClearListeners();

            // Re-arms Update so that playback readiness is detected once more for the new match.
            _ready = false;

            _replayRecording = new ();

            // The initial scenario is captured when the first planning phase ends, not here.
            EventAggregator.Listen(this, EventDef.PlanningPhaseEnded, CheckSaveInitialScenario);

            if (_matchManager == null)
            {
                _matchManager = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
            }

            // Listen to Events
            if (isLoadingReplay)
            {
                ScrambleEngineManager.ReportReplayModeActive(true);
                // Recorded inputs are applied at both of these events for the current turn index.
                EventAggregator.Listen(this, EventDef.EndPhaseButtonTrigger, SetControlInputsFromReplayFile);
                EventAggregator.Listen(this, EventDef.PlanningPhaseEnded, SetControlInputsFromReplayFile);
                Airspace.OnAirspaceModeChanged += HandleAirspaceModeChange;
            }
            else
            {
                ScrambleEngineManager.ReportReplayModeActive(false);
            }

            // Listen to Events
            EventAggregator.Listen(this, EventDef.PlanningPhaseEnded, HandlePlanningPhaseEndEvent);
        }

        private void CheckSaveInitialScenario()
        {
            // Only the first planning phase end of a recording takes the snapshot, because
            // Initialise starts each match with a new, empty recording.
            if (_replayRecording._initialScenarioDefinition == null)
            {
                _replayRecording.SetInitialScenario(ScrambleEngineManager.CurrentScenario);
            }
        }

        /// <summary>
        /// Also reached from each switch to Preview airspace mode, so in FullMatch mode every turn
        /// submits itself once _ready has been set by Update.
        /// </summary>
        private void CheckForReplayContinuation()
        {
            // Inputs are applied in every mode; only FullMatch with _ready set goes on to submit
            // the turn.
            SetControlInputsFromReplayFile();
            if (_replayMode == ReplayMode.FullMatch)
            {
                if (_ready)
                {
                    StartCoroutine(SetControlsAndSubmitWithDelay());
                }
            }
            
        }

        // we need to wait until the game is started for this
        private IEnumerator SetControlsAndSubmitWithDelay()
        {
            // WaitForSeconds counts scaled time, so a zero time scale holds the submission back.
            yield return new WaitForSeconds(WaitUntilTurnSubmissionOnUnbrokenReplay);
            _matchManager.EnterSimulationPhase();
        }

        public static void RecordAllControlInputs()
        {
            _instance.RecordControlInputs();
        }

        private void RecordControlInputs()
        {
            // Planes are looked up by the loop index, which assumes airspace IDs run from 0 to
            // Count-1; with four planes that is IDs 0, 1, 2 and 3.
            for (int i = 0; i < Airspace.AllPlanes().Count; i++)
            {
                // Each plane's current commands are stored under the current turn index.
                _replayRecording.RecordControls(i, SimulationMaster.CurrentTurnIndex, Airspace.GetPlaneByID(i).ControlInputCommands);
            }
            Debug.Log("Replay Manager recorded inputs for all controls");
        }

        private void HandlePlanningPhaseEndEvent()
        {
            Debug.Log("Received Planning Phase Ended Event");
        }

        /// <summary>
        /// Used when the file runs out of turns; it also clears _isInReplay, which the MatchEnded
        /// path through StopLoadingReplay leaves alone.
        /// </summary>
        public static void StopLoadingReplayFromFile()
        {
            _instance._isInReplay = false;
            _instance.StopLoadingReplay();

        }

        private void StopLoadingReplay()
        {
            isLoadingReplay = false;
            ClearListeners();
            ScrambleEngineManager.ReportReplayModeActive(false);
            // Restores the planning-end log listener that ClearListeners dropped.
            EventAggregator.Listen(this, EventDef.PlanningPhaseEnded, HandlePlanningPhaseEndEvent);
        }

        public void SetOriginType(ReplayOriginType type)
        {
            _currentOriginType = type;
        }

        /// <summary>
        /// Removes the end-phase and planning-end subscriptions and the airspace mode handler that
        /// Initialise and SetUpReplay add.
        /// </summary>
        private void ClearListeners()
        {
            EventAggregator.StopListening(this, EventDef.EndPhaseButtonTrigger);
            EventAggregator.StopListening(this, EventDef.PlanningPhaseEnded);
            Airspace.OnAirspaceModeChanged -= HandleAirspaceModeChange;
        }

        private void SetControlInputsFromReplayFile()
        {
            // Does nothing outside playback, because this handler may still be subscribed after
            // playback stops.
            if (!isLoadingReplay) return;

            if(_matchManager == null)
            {
                _matchManager = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
            }

            // With five recorded turns, turn indices 0 to 4 receive stored inputs, and at index 5
            // playback stops and control goes back to the players.
            if (SimulationMaster.CurrentTurnIndex < _replayFile.TotalRecordedTurns)
            {
                foreach (Aircraft plane in Airspace.AllPlanes())
                {
                    // Aircraft are matched by AirspaceID, so the order of AllPlanes does not
                    // matter.
                    plane.TrySetControlInputCommands(_replayFile.GetControlsForAircraftInTurn(plane.info.AirspaceID, SimulationMaster.CurrentTurnIndex));
                }
            }
            else
            {
                StopLoadingReplayFromFile();
            }
        }

        public void SetReplayMode(ReplayMode mode)
        {
            _replayMode = mode;
        }

        /// <summary>
        /// Must run before ScrambleEngineManager.LoadMatch so that Initialise finds isLoadingReplay
        /// true; Initialise later clears and re-adds the end-phase listener added here.
        /// </summary>
        public void SetUpReplay()
        {
            isLoadingReplay = true;
            _isInReplay = true;

            EventAggregator.Listen(this, EventDef.EndPhaseButtonTrigger, SetControlInputsFromReplayFile);
            OnReplayLoad?.Invoke();
        }

        /// <summary>
        /// The replay name becomes the file name unchanged, and a file with the same name is
        /// overwritten; the folder is created on demand.
        /// </summary>
        public void SaveReplay(ReplayDefinition replay)
        {
            string fileName = replay.Metadata.ReplayName;
            string json = JsonUtility.ToJson(replay, true);

            if (!Directory.Exists(ReplayDirectoryPath))
            {
                Directory.CreateDirectory(ReplayDirectoryPath);
            }

            StreamWriter streamWriter = new StreamWriter(ReplayDirectoryPath + fileName + FILETYPE, false /* do not append */);
            streamWriter.Write(json);
            streamWriter.Close();
        }

        public ReplayDefinition GetReplayFileByName(string replayFileName)
        {
            // Takes a name without extension and, unlike ReadReplayDefinitionFromFile, has no
            // exception handling; it returns null when the file does not exist.
            string replayFilePath = Application.persistentDataPath + "/Replays/User/" + replayFileName + FILETYPE;
            if (File.Exists(replayFilePath))
            {
                StreamReader streamReader = new StreamReader(replayFilePath);
                string json = streamReader.ReadToEnd();
                streamReader.Close();
                return JsonUtility.FromJson<ReplayDefinition>(json);
            }
            else
            {
                return null;
            }
        }

        public void OnSaveReplaySelected(string fileName, int turns)
        {
            SaveReplay(fileName, turns);
        }

        /// <summary>
        /// Stamps the live recording's metadata, writes it and closes the save menu. _matchManager
        /// must already be set for IsGameOver, and the recording itself is returned, not a copy.
        /// </summary>
        public ReplayDefinition SaveReplay(string fileName, int turns)
        {
            _replayRecording.Metadata.ReplayName = fileName;
            _replayRecording.Metadata.TurnsPlayed = turns;
            _replayRecording.Metadata.MatchFinished = _matchManager.IsGameOver();
            _replayRecording.Metadata.OriginType = _currentOriginType;
            
            string replayDateTime = GetDateTime();
            _replayRecording.Metadata.ReplayDate = replayDateTime;
            _replayRecording.Metadata.AppVersion = Application.version;
            
            SaveReplay(_replayRecording);

            HideSaveMenu();

            return _replayRecording;
        }

        private string GetDateTime()
        {
            // Local time as year-month-day and 24-hour hour:minute:second; its colons are why
            // GetNameForReplay rewrites them.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Rebuilds every RAF and Luftwaffe plane slot with the same field values, except that the
        /// slot's pilot gets the ID "-1". It then calls SetUpReplay before LoadMatch so that
        /// playback is armed when the match starts.
        /// </summary>
        public void LoadSelectedReplay()
        {
            
            ScenarioDefinition replayScenario = _replayFile._initialScenarioDefinition;

            for (int i = 0; i < replayScenario.RAFSections.Count; i++)
            {
                for (int j = 0; j < replayScenario.RAFSections[i].PlaneSlots.Count; j++)
                {
                    PilotDefinition pilot = replayScenario.RAFSections[i].PlaneSlots[j].PilotDef;
                    pilot.ID = "-1";
                    replayScenario.RAFSections[i].PlaneSlots[j] = new ScenarioAirplaneSlotDefinition
                    {
                        AIDifficulty = replayScenario.RAFSections[i].PlaneSlots[j].AIDifficulty,
                        AIPlayerPersonalityName = replayScenario.RAFSections[i].PlaneSlots[j].AIPlayerPersonalityName,
                        AirspeedRatio = replayScenario.RAFSections[i].PlaneSlots[j].AirspeedRatio,
                        AIShowTruth = replayScenario.RAFSections[i].PlaneSlots[j].AIShowTruth,
                        AvailablePlaneTypes = replayScenario.RAFSections[i].PlaneSlots[j].AvailablePlaneTypes,
                        FlyAsDrone = replayScenario.RAFSections[i].PlaneSlots[j].FlyAsDrone,
                        InitialAircraftGameplayStates = replayScenario.RAFSections[i].PlaneSlots[j].InitialAircraftGameplayStates,
                        DefaultPlane = replayScenario.RAFSections[i].PlaneSlots[j].DefaultPlane,
                        PilotDef = pilot,
                        SectionID = replayScenario.RAFSections[i].PlaneSlots[j].SectionID,
                        DroneFlightType = replayScenario.RAFSections[i].PlaneSlots[j].DroneFlightType,
                        Livery = replayScenario.RAFSections[i].PlaneSlots[j].Livery,
                        Orientation = replayScenario.RAFSections[i].PlaneSlots[j].Orientation,
                        Position = replayScenario.RAFSections[i].PlaneSlots[j].Position,
                        SerialNumber = replayScenario.RAFSections[i].PlaneSlots[j].SerialNumber
                    };
                }
            }
            for (int i = 0; i < replayScenario.LuftwaffeSections.Count; i++)
            {
                for (int j = 0; j < replayScenario.LuftwaffeSections[i].PlaneSlots.Count; j++)
                {
                    PilotDefinition pilot = replayScenario.LuftwaffeSections[i].PlaneSlots[j].PilotDef;
                    pilot.ID = "-1";
                    replayScenario.LuftwaffeSections[i].PlaneSlots[j] = new ScenarioAirplaneSlotDefinition
                    {
                        AIDifficulty = replayScenario.LuftwaffeSections[i].PlaneSlots[j].AIDifficulty,
                        AIPlayerPersonalityName = replayScenario.LuftwaffeSections[i].PlaneSlots[j].AIPlayerPersonalityName,
                        AirspeedRatio = replayScenario.LuftwaffeSections[i].PlaneSlots[j].AirspeedRatio,
                        AIShowTruth = replayScenario.LuftwaffeSections[i].PlaneSlots[j].AIShowTruth,
                        AvailablePlaneTypes = replayScenario.LuftwaffeSections[i].PlaneSlots[j].AvailablePlaneTypes,
                        FlyAsDrone = replayScenario.LuftwaffeSections[i].PlaneSlots[j].FlyAsDrone,
                        InitialAircraftGameplayStates = replayScenario.LuftwaffeSections[i].PlaneSlots[j].InitialAircraftGameplayStates,
                        DefaultPlane = replayScenario.LuftwaffeSections[i].PlaneSlots[j].DefaultPlane,
                        PilotDef = pilot,
                        SectionID = replayScenario.LuftwaffeSections[i].PlaneSlots[j].SectionID,
                        DroneFlightType = replayScenario.LuftwaffeSections[i].PlaneSlots[j].DroneFlightType,
                        Livery = replayScenario.LuftwaffeSections[i].PlaneSlots[j].Livery,
                        Orientation = replayScenario.LuftwaffeSections[i].PlaneSlots[j].Orientation,
                        Position = replayScenario.LuftwaffeSections[i].PlaneSlots[j].Position,
                        SerialNumber = replayScenario.LuftwaffeSections[i].PlaneSlots[j].SerialNumber
                    };
                }
            }


            if (replayScenario != null)
            {
                // SetUpReplay has to come before LoadMatch; swapping them would leave Initialise
                // without the playback listeners.
                SetUpReplay();
                ScrambleEngineManager.LoadMatch(replayScenario);
                HideLoadMenu();
            }
            else
            {
                Debug.LogError("Failed to load scenario from replay. Scenario not found");
            }
        }

        public void ShowLoadMenu()
        {
            _loadMenuContainer.SetActive(true);
        }

        public void HideLoadMenu()
        {
            _loadMenuContainer.SetActive(false);
        }

        public void ShowSaveMenu()
        {
            _saveMenuContainer.SetActive(true);
        }

        public void HideSaveMenu()
        {
            _saveMenuContainer.SetActive(false);
        } 

        internal void OnLoadReplaySelected(ReplayDefinition replay)
        {
            LoadReplay(replay);                    
        }

        /// <summary>
        /// Replaces the replay being played and loads its match at once.
        /// </summary>
        public void LoadReplay(ReplayDefinition replay)
        {
            _replayFile = replay;
            LoadSelectedReplay();
        }

        /// <summary>
        /// Tries every file in the folder whatever its extension, and skips any that is missing or
        /// unreadable, so the result can be shorter than the file list.
        /// </summary>
        public static List<ReplayDefinition> GetAllReplays()
        {
            List<string> replayFileNames = GetReplayFileNames();
            List<ReplayDefinition> replays = new List<ReplayDefinition>();

            foreach (string fileName in replayFileNames)
            {
                ReplayDefinition replayDefinition = ReadReplayDefinitionFromFile(fileName);

                if (replayDefinition != null)
                {
                    replays.Add(replayDefinition);
                }
            }

            return replays;
        }

        public static List<ReplayDefinition> GetAllReplaysByOrigin(ReplayOriginType originType)
        {
            // Reads and parses every replay file again on each call before filtering.
            return GetAllReplays().Where(replay => replay.Metadata.OriginType == originType).ToList();
        }

        /// <summary>
        /// Returns names with their extensions, taken only from the top of the folder; an absent
        /// folder gives an empty list.
        /// </summary>
        public static List<string> GetReplayFileNames()
        {
            List<string> replayFileNames = new List<string>();

            string replayFolderPath = Application.persistentDataPath + "/Replays/User/";
            if (Directory.Exists(replayFolderPath))
            {
                DirectoryInfo replayDirectory = new DirectoryInfo(replayFolderPath);
                FileInfo[] replayFiles = replayDirectory.GetFiles();

                foreach(FileInfo replayFile in replayFiles)
                {
                    replayFileNames.Add(replayFile.Name);
                }
            }

            return replayFileNames;
        }

        /// <summary>
        /// Expects the full file name with extension, as GetReplayFileNames returns it. Any
        /// exception, including one from malformed JSON, is logged as a warning and gives null.
        /// </summary>
        public static ReplayDefinition ReadReplayDefinitionFromFile(string fileName)
        {
            
            string replayFilePath = Application.persistentDataPath + "/Replays/User/" + fileName;
            if (File.Exists(replayFilePath))
            {
                try
                {
                    StreamReader streamReader = new StreamReader(replayFilePath);
                    string json = streamReader.ReadToEnd();
                    streamReader.Close();
                    return JsonUtility.FromJson<ReplayDefinition>(json);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Failed to read replay file " + fileName + ": " + e);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        internal static void ShowLoadReplayMenu()
        {
            _instance.ShowLoadMenu();
        }

        internal static void ShowSaveReplayMenu()
        {
            _instance.ShowSaveMenu();
        }

        /// <summary>
        /// Replay playback starts only once the match is in Planning and the camera has left
        /// pre-match control. _ready makes this fire once per Initialise, which also sets
        /// _matchManager.
        /// </summary>
        public void Update()
        {
            // PreMatchControlMode keeps playback from starting while the camera is still in its
            // pre-match control.
            if (_isInReplay && !_ready && _matchManager != null && _matchManager.MatchState == MatchState.Planning
                && !ScrambleEngineManager.ScrambleCam_Game.PreMatchControlMode)
            {
                _ready = true;
                CheckForReplayContinuation();
            }
        }

        /// <summary>
        /// Set once by Update after each Initialise; CheckForReplayContinuation needs it before a
        /// FullMatch replay submits turns.
        /// </summary>
        private bool _ready = false;

        public string GetNameForReplay()
        {
            string scenarioName = ScrambleEngineManager.CurrentScenario.ScenarioName;
            if (string.IsNullOrEmpty(scenarioName))
            {
                // Falls back to a generated name when the scenario has none.
                scenarioName = ScenarioDefinition.GetDefaultScenarioName(ScrambleEngineManager.CurrentScenario);
            }
            string replayName = scenarioName + "_" + GetDateTime();
            // A scenario named "Dover" gives "Dover_" plus the date and time with every colon
            // turned into an underscore, so the name can serve as a file name.
            return replayName.Replace(':', '_');
        }
    }
}
