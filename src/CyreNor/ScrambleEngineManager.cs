/*
 * Runs the game's top-level flow from one scene object: it keeps a single static instance, exposes
 * its inspector-wired managers, cameras and UI through static accessors, and moves the game
 * between the set-up screens and one gameplay manager at a time (match, scenario editor, airspace
 * deployment or model viewer) created from a prefab. Loading a match follows a fixed order: clear
 * and respawn the airspace from a ScenarioDefinition, swap in a fresh gameplay manager, then hand
 * it the match rules. Leaving gameplay unloads the manager, resets each simulation subsystem and
 * returns to a menu with every airspace system set Inactive. The class also tracks pause and
 * replay state, gathers input-blocker flags reported by other systems, and handles function-key
 * debug shortcuts in the editor or when enabled for builds.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using CyreNor.Events;
using Torletro.RoutingServer;

namespace CyreNor
{
    /// <summary>
    /// Almost every static member reads through _instance, which Awake sets on the first object to
    /// wake; later copies destroy their own GameObject. Only the ActiveGameplayManager and
    /// DefaultMatchRules accessors check for a missing instance, so everything else needs the
    /// singleton to exist before it is called.
    /// </summary>
    public class ScrambleEngineManager : MonoBehaviour
    {
        /// <summary>
        /// Game-wide singleton instance.
        /// </summary>
        private static ScrambleEngineManager _instance;

        /// <summary>
        /// Any of these four left unassigned in the inspector is looked up in Awake on this object
        /// or its children.
        /// </summary>
        [Header("Supporting Models and Managers")]
        [Space(10)]
        [SerializeField] private SetUpScreensManager _setUpScreensManager;
        [SerializeField] private PlayerModel _playerModel;
        [SerializeField] private AIManager _aiManager;
        [SerializeField] private FlightPathManager _flightPathManager;

        [Header("Gameplay Managers")]
        [Space(10)]
        [SerializeField] private GameObject _scenarioEditorManagerPrefab;
        [SerializeField] private GameObject _matchManagerPrefab;
        [SerializeField] private GameObject _airspaceDeploymentManagerPrefab;
        [SerializeField] private GameObject _modelViewerManagerPrefab;
        /// <summary>
        /// The single live gameplay manager; replaced by SwitchToGameplayManager and set back to
        /// null by UnloadGameplayManager.
        /// </summary>
        private GameplayManager _activeGameplayManager;

        /// <summary>
        /// These rules are used by the F7 shortcut, by the DefaultMatchRules accessor and by
        /// GetBoundsRadius as its fallback radius when no match or editor manager is active.
        /// </summary>
        [Header("Default Match Rules")]
        [Space(10)]
        [SerializeField] private MatchRules _defaultMatchRules;

        [Header("Special Build Rules")]
        [Space(10)]
        public bool debugMode;
        public bool _unlimitedTimeOverride;
        [Tooltip("If no players are set for a match, this will populate sections with bots, and automatically run a bot only match.")]
        public bool _runMatchesAsBotMatches;
        /// <summary>
        /// Lets the function-key shortcuts in Update work in player builds, not only in the editor.
        /// </summary>
        [SerializeField] private bool _opt_AllowFkeysInBuilds = false;


        /// <summary>
        /// Stays false until the first Update calls SetupFirstFrame, which applies the Inactive
        /// airspace mode a second time after Start.
        /// </summary>
        private bool _firstFrameComplete;
        private bool _isPaused;
        private bool _isInReplay;
        /// <summary>
        /// Set to SetUpScreens when returning to menus and to Gameplay by every gameplay-manager
        /// switch; Update allows pausing only in Gameplay or while it still holds its default
        /// value.
        /// </summary>
        private ScrambleEngineState _masterEngineState;
        /// <summary>
        /// The Report methods below each set one flag here; GetInputBlockers refreshes three more
        /// from engine state whenever it is polled and stores the result back.
        /// </summary>
        private InputBlockers _inputBlockerStates;

        /// <summary>
        /// Created fresh in Start; readers that run before Start see null.
        /// </summary>
        public static GameSettings GameSettings;

        /// <summary>
        /// The scenario being played or edited; written by each load path and by
        /// SpawnAirspaceFromScenarioDefinition, and cleared when returning to the set-up screens.
        /// </summary>
        public static ScenarioDefinition CurrentScenario;

        /// <summary>
        /// Flipped by F9 and read through DrawDebugging.
        /// </summary>
        private bool _drawDebugging;
        [SerializeField] private float _param_debug_aeroGraphicsScalar;

        [Header("Other Object References")]
        [Space(10)]

        public Camera _mainCamera;
        public ScrambleCam _masterScrambleCam;
        public Camera _outlineCamera;
        public Camera _uifxCamera;
        public Camera _menuAicraftModelCamera;
        public BannerMessageManager _bannerMessageObject;

        [SerializeField] private GameOverScreen _gameOverScreen;
        [SerializeField] private StatTracker _statTracker;
        [SerializeField] private ControlSurfacesPanel _controlsInputPanel;
        [SerializeField] private DetailedDescriptionMasterWindow _detailedDescriptionMasterWindow;

        [Header("Sloppy Debugging Zone")]
        [SerializeField] private GameObject _atmosphericsControlCanvas;


        /// <summary>
        /// False until the end of the first Update, which uses it to send the game to the main menu
        /// exactly once.
        /// </summary>
        private bool _initialLoad;


        // Static-able Events/////////////////////////////////////////////////////////////////////////////////////
        public static event System.Action OnGamePaused;
        /// <summary>
        /// OnGamePaused and OnGameUnpaused are raised after _isPaused has been updated, so handlers
        /// read the new state; they are raised on every call, even when the game was already in
        /// that state. OnActiveGameplayManagerUnloaded is raised after the old manager has had
        /// control revoked and been destroyed, both on a switch and on a plain unload.
        /// </summary>
        public static event System.Action OnGameUnpaused;
        public static event System.Action OnActiveGameplayManagerUnloaded;

        /// <summary>
        /// Keeps the first instance as the singleton and destroys the GameObject of any later one,
        /// then fills each unassigned supporting reference with a component found by
        /// GetComponentInChildren, which also searches this object itself.
        /// </summary>
        private void Awake()
        {
            if (_instance != null)
            {
                Destroy(this.gameObject);
            }
            else
            {
                _instance = this;
                gameObject.name = "Scramble Engine Manager";
            }

            //if Supporting models and services are not pre-assigned via the inspector, assign dynamically
            if(_setUpScreensManager == null)
            {
                _setUpScreensManager = GetComponentInChildren<SetUpScreensManager>();
            }

            if(_playerModel == null)
            {
                _playerModel = GetComponentInChildren<PlayerModel>();
            }

            if (_aiManager == null)
            {
                _aiManager = GetComponentInChildren<AIManager>();
            }

            if (_flightPathManager == null)
            {
                _flightPathManager = GetComponentInChildren<FlightPathManager>();
            }
        }


        #region CONVENIENCE INSTANCE ACCESSORS/////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Accessors other than ActiveGameplayManager and DefaultMatchRules dereference _instance
        /// directly and need the singleton to exist.
        /// </summary>
        public static SetUpScreensManager SetUpScreensManager { get { return _instance._setUpScreensManager; } }
        public static PlayerModel PlayerModel { get { return _instance._playerModel; } }
        public static AIManager AIManager { get { return _instance._aiManager; } }
        public static FlightPathManager FlightPathManager { get { return _instance._flightPathManager; } }
        public static GameplayManager ActiveGameplayManager { get { return _instance == null ? null : _instance._activeGameplayManager; } }
        public static MatchState CurrentMatchState 
        { 
            get 
            { 
                // Postmatch is reported whenever the active manager is not a MatchManager,
                // including when none is loaded, so callers outside a match see the same state as
                // after one has ended.
                MatchState foundState = MatchState.Postmatch;
                if(_instance._activeGameplayManager is MatchManager)
                {
                    foundState = (_instance._activeGameplayManager as MatchManager).MatchState;
                }
                return foundState;
            } 
        }
        /// <summary>
        /// Without an instance, a new fallback rule set is built on each read: 30 turns, 30 seconds
        /// each of planning and review, no observe time and 2.3 of simulated time per turn.
        /// </summary>
        public static MatchRules DefaultMatchRules { get { return _instance == null ? new MatchRules { TurnCount = 30, PlanningSeconds = 30, ReviewSeconds = 30, ObserveSeconds = 0, TurnSimTime = 2.3f } : _instance._defaultMatchRules; } }
        public static bool DebugMode { get { return _instance.debugMode; } }
        /// <summary>
        /// Unlike its neighbours it has a setter, so other code can turn bot-only matches on at
        /// runtime; LoadRandomMatch and LoadInstantActionMatch read it when building a scenario.
        /// </summary>
        public static bool RunMatchesAsBotMatches { get { return _instance._runMatchesAsBotMatches; } set { _instance._runMatchesAsBotMatches = value; } }
        public static bool IsPaused { get { return _instance._isPaused; } }
        public static bool IsInReplay { get { return _instance._isInReplay; } }
        public static bool DrawDebugging { get { return _instance._drawDebugging; } }
        public static float AeroGraphicsScalar { get { return _instance._param_debug_aeroGraphicsScalar; } }
        public static Camera MainCamera { get { return _instance._mainCamera; } }
        public static ScrambleCam ScrambleCam_Game { get { return _instance._masterScrambleCam; } }
        public static Camera OutlineCamera { get { return _instance._outlineCamera; } }
        public static Camera UIFXCamera { get { return _instance._uifxCamera; } }
        public static Camera AicraftModelCamera { get { return _instance._menuAicraftModelCamera; } }
        public static BannerMessageManager PhaseTransitionManager { get { return _instance._bannerMessageObject; } }
        public static GameOverScreen GameOverUI { get { return _instance._gameOverScreen; } }
        public static StatTracker StatTracker { get { return _instance._statTracker; } }
        public static ControlSurfacesPanel ControlsPanel { get { return _instance._controlsInputPanel; } }
        public static DetailedDescriptionMasterWindow DetailedDescriptionMasterWindow { get { return _instance._detailedDescriptionMasterWindow; } }
        #endregion

        #region UPDATE///////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Puts every airspace subsystem in Inactive, announces the main player as selected through
        /// the event aggregator, and then creates GameSettings.
        /// </summary>
        private void Start()
        {
            SetAirspaceMode(AirspaceMode.Inactive);

            EventAggregator.Emit(EventDef.PlayerSelected, PlayerModel.MainPlayer());


            GameSettings = new GameSettings();


        }

        /// <summary>
        /// Runs once from the first Update, applying Start's Inactive airspace mode again one frame
        /// later before marking the first frame done.
        /// </summary>
        private void SetupFirstFrame()
        {
            SetAirspaceMode(AirspaceMode.Inactive);

            _firstFrameComplete = true;
        }

        /// <summary>
        /// Each frame runs, in order: first-frame setup, the pause button, the debug keys, and on
        /// the very first frame the jump to the main menu.
        /// </summary>
        private void Update()
        {
            if (!_firstFrameComplete)
            {
                SetupFirstFrame();
            }

            // The Start action toggles pause only in gameplay or before any engine state has been
            // set, so it does nothing on the set-up screens.
            if (BrInput.Player.GetButtonDown(InputConsts.Actions.Start))
            {
                if(_masterEngineState == default(ScrambleEngineState) || _masterEngineState == ScrambleEngineState.Gameplay)
                {
                    TogglePause();
                }
            }

            // The else-if chain checks F12 down to F1, so at most one shortcut runs per frame, the
            // highest key pressed.
            if(Application.isEditor || _opt_AllowFkeysInBuilds)
            {
                if (Input.GetKeyDown(KeyCode.F12))
                {
                }
                else if (Input.GetKeyDown(KeyCode.F11))
                {
                    // F11 saves the airspace as currently shown to user storage as a scenario
                    // file.
                    ScenarioDefinition.WriteScenarioDefinitionToUserStorage(ScenarioDefinition.ScenarioDefFromVisibleStates());
                }
                else if (Input.GetKeyDown(KeyCode.F10))
                {
                    // F10 toggles the AI manager's debug UI.
                    _aiManager.ToggleDebugUI();
                }
                else if (Input.GetKeyDown(KeyCode.F9))
                {
                    _drawDebugging = !_drawDebugging;
                }
                else if (Input.GetKeyDown(KeyCode.F8))
                {
                    // F8 opens the scenario editor on a snapshot of the current airspace.
                    LoadScenarioEditorFromCurrentAirspace();
                }
                else if (Input.GetKeyDown(KeyCode.F7))
                {
                    // F7 plays a scenario with the default rules: the scenario being edited if the
                    // editor is active; otherwise the first scenario file listed; or a random
                    // match when no files exist.
                    if (_activeGameplayManager != null && _activeGameplayManager is ScenarioEditorManager)
                    {
                        // The editor's scenario is read and respawned before the switch, since
                        // switching revokes and destroys the editor.
                        CurrentScenario = (_activeGameplayManager as ScenarioEditorManager).GetScenarioDefinition();

                        SpawnAirspaceFromScenarioDefinition(CurrentScenario);
                        // The new manager is returned by the switch, but the next line reaches it
                        // again through _activeGameplayManager.
                        SwitchToGameplayManager(_matchManagerPrefab);
                        (_activeGameplayManager as MatchManager).SetupMatch(_instance._defaultMatchRules);
                    }
                    else
                    {
                        // The same flag is passed to both the file listing and the read, so the
                        // name read back comes from the same set of files.
                        bool singlePlayerOnly = false;
                        List<string> scenarios = ScenarioDefinition.GetScenarioFileNames(singlePlayerOnly);

                        if(scenarios.Count > 0)
                        {
                            CurrentScenario = ScenarioDefinition.ReadScenarioDefinitionFromFile(singlePlayerOnly, scenarios[0]);
                            CurrentScenario.MatchRules = _defaultMatchRules;
                            LoadMatch(CurrentScenario);
                        }
                        else
                        {
                            LoadRandomMatch();
                        }
                    }
                }
                else if (Input.GetKeyDown(KeyCode.F6))
                {
                    // F6 spawns debris 15 units ahead of the selected aircraft along its forward
                    // vector, e.g. an aircraft at (0,100,0) facing +Z gives (0,100,15); with no
                    // aircraft selected the debris goes to the world origin.
                    Vector3 moveInDir = Vector3.zero;

                    if (SelectionTargettingController.GetSelectedObject() is Aircraft)
                    {
                        Aircraft aircraftMove = SelectionTargettingController.GetSelectedObject() as Aircraft;

                        Vector3 pos = aircraftMove._simStates.PhysicsStates.Position;
                        Vector3 offset = aircraftMove._simStates.PhysicsStates.Orientation.Forward() * 15;

                        moveInDir = pos + offset;
                    }


                    // The debris schema and owner come from the plane with ID 0 and its first
                    // failure debris definition, not from the selected aircraft.
                    var aircraft = Airspace.GetPlaneByID(0);
                    var def = aircraft._FailureDebrisDefinitions[0];

                    DebrisMaster.RequestDebris(null, def.Schema, aircraft, moveInDir, Quaternion.identity);
                }

                else if (Input.GetKeyDown(KeyCode.F5))
                {
                }
                else if (Input.GetKeyDown(KeyCode.F4))
                {
                    ExitAirspaceAndLoadSetUpScreens();
                }
                else if (Input.GetKeyDown(KeyCode.F3))
                {
                    LoadRandomMatch();
                }
                else if (Input.GetKeyDown(KeyCode.F2))
                {
                    // F2 shows or hides the atmospherics control canvas by inverting its current
                    // activeInHierarchy.
                    _atmosphericsControlCanvas.SetActive(!_atmosphericsControlCanvas.activeInHierarchy);
                }
                else if (Input.GetKeyDown(KeyCode.F1))
                {
                    // F1 reloads palette and flight-path configuration without restarting.
                    ReloadConfig();
                }
            }

            // On the first frame this sends the game to the main menu through the full exit path;
            // the flag is set afterwards so it happens only once.
            if (!_initialLoad)
            {
                ExitAirspaceAndLoadSetUpScreens();
            }

            _initialLoad = true;
        }

        /// <summary>
        /// Refreshes the palette asset's config and then the flight path manager's.
        /// </summary>
        private void ReloadConfig()
        {
            PaletteManagerSO.Instance.RefreshConfig();
            _flightPathManager.RefreshConfig();
        }
        #endregion

        #region PAUSE/LOAD//////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Static entry points that set a definite pause state rather than toggling; both act and
        /// raise their event even when already in that state.
        /// </summary>
        public static void ExternalPauseGame()
        {
            _instance.PauseGame();
        }
        public static void ExternalUnpauseGame()
        {
            _instance.UnpauseGame();
        }

        /// <summary>
        /// Chooses the opposite of the current pause flag; used only by the Start button in Update.
        /// </summary>
        private void TogglePause()
        {
            if (_instance._isPaused)
            {
                UnpauseGame();
            }
            else
            {
                PauseGame();
            }
        }

        /// <summary>
        /// Hides all UI before setting the pause flag and notifying listeners.
        /// </summary>
        private void PauseGame()
        {
            UIMaster.SetVisibilityMode(UIVisibilityMode.None);
            _isPaused = true;

            OnGamePaused?.Invoke();
        }
        /// <summary>
        /// UI is shown again only in gameplay, so unpausing from the menus, as the match loaders do
        /// before switching, leaves UI visibility untouched.
        /// </summary>
        private void UnpauseGame()
        {
            if (_masterEngineState == ScrambleEngineState.Gameplay)
            {
                UIMaster.SetVisibilityMode(UIVisibilityMode.All);
            }
            _isPaused = false;

            OnGameUnpaused?.Invoke();
        }

        //**********************************       
        //LOAD METHODS
        //**********************************
        public static void LoadScenarioEditorFromCurrentAirspace()
        {
            // Does nothing when the editor is already active, so a repeated F8 keeps the scenario
            // being edited.
            if (!(_instance._activeGameplayManager is ScenarioEditorManager))
            {
                // Snapshot taken before the switch: a match manager clears the airspace when it gives up control.
                ScenarioDefinition airspace = ScenarioDefinition.ScenarioDefFromVisibleStates();
                // The snapshot taken above is passed to the new editor, so it opens on the
                // airspace that was visible before the switch.
                _instance.SwitchToGameplayManager(_instance._scenarioEditorManagerPrefab);
                (_instance._activeGameplayManager as ScenarioEditorManager).LoadScenario(airspace);
            }
        }

        /// <summary>
        /// No-op when the model viewer is already active; otherwise it replaces whatever manager is
        /// loaded.
        /// </summary>
        public static void LoadModelViewer()
        {
            if (!(_instance._activeGameplayManager is ModelViewerManager))
            {
                _instance.SwitchToGameplayManager(_instance._modelViewerManagerPrefab);
            }
        }

        /// <summary>
        /// Shows the pointer and disconnects from the server first, clears CurrentScenario, resets
        /// game states only when a gameplay manager exists, opens a menu, sets the airspace
        /// Inactive, gives the camera menu control and finally marks the engine as on the set-up
        /// screens. On the first frame no manager exists, so the reset is skipped there.
        /// </summary>
        public static void ExitAirspaceAndLoadSetUpScreens(bool allowReturnToPreviousSetUpScreen = false)
        {
            BrInput.ShowMousePointer(true);
            ScrambleServerManager.Instance.DoDisconnect();


            CurrentScenario = null;

            if (_instance._activeGameplayManager != null)
            {
                ResetGameStates();
            }

            if (allowReturnToPreviousSetUpScreen)
            {
                // True returns to the menu recorded as SetUpScreensManager.LastMenu; the default
                // false always goes to the main menu.
                SetUpScreensManager.LoadSetUpScreenByType(SetUpScreensManager.LastMenu);
            }
            else
            {
                SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
            }

            SetAirspaceMode(AirspaceMode.Inactive);
            ScrambleCam_Game.SetControlMode(ControlMode.Menu);

            _instance._masterEngineState = ScrambleEngineState.SetUpScreens;
        }

        /// <summary>
        /// The manager is unloaded first, so it gives up control before the airspace and the
        /// simulation, projectile, effects and debris states it works with are cleared. UI is then
        /// hidden, any replay file load stopped, and history, players and flight paths cleared.
        /// </summary>
        public static void ResetGameStates()
        {
            _instance.UnloadGameplayManager();
            GameOverUI.DisableScreen();

            Airspace.Instance().ClearAirspace();
            SimulationMaster.Instance().ResetStates();
            ProjectileMaster.Instance.ResetStates();
            FxMaster.Instance.ResetStates();
            DebrisMaster.Instance.ResetStates();

            UIMaster.SetVisibilityMode(UIVisibilityMode.None);

            ReplayManager.StopLoadingReplayFromFile();

            HistoryScrubber.ResetStates();
            PlayerModel.ResetPlayerModel();

            FlightPathManager.ClearFlightPathManager();
        }
        #endregion
        #region MATCH LOADING///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Builds a random scenario from the instant-action parameters, unpausing first and tagging
        /// the replay origin as instant action.
        /// </summary>
        public static void LoadInstantActionMatch()
        {
            _instance.UnpauseGame();
            ReplayManager.Instance.SetOriginType(ReplayOriginType.InstantAction);

            ScenarioDefinition definition = ScenarioDefinition.GenerateRandomScenario(ScenarioLibrary.InstantActionParameters);
            // Bot-only matches are cut to 15 turns; the rules are read into a local, changed and
            // assigned back to the definition.
            if(RunMatchesAsBotMatches)
            {
                MatchRules rules = definition.MatchRules;
                rules.TurnCount = 15;
                definition.MatchRules = rules;
            }
            definition.ScenarioName = "Instant Action";
            LoadMatch(definition);
        }

        /// <summary>
        /// Builds a random scenario with player counts chosen by bot mode and loads it under the
        /// name "Instant Action".
        /// </summary>
        public static void LoadRandomMatch()
        {
            _instance.UnpauseGame();
            ReplayManager.Instance.SetOriginType(ReplayOriginType.InstantAction);

            // Bot matches pass 2 to both counts, otherwise 1; e.g. with RunMatchesAsBotMatches on,
            // GenerateRandomScenario(2, 2) is called and the match is limited to 15 turns.
            int botPlayerCount = RunMatchesAsBotMatches ? 2 : 1;
            ScenarioDefinition definition = ScenarioDefinition.GenerateRandomScenario(botPlayerCount, botPlayerCount);
            if (RunMatchesAsBotMatches)
            {
                MatchRules rules = definition.MatchRules;
                rules.TurnCount = 15;
                definition.MatchRules = rules;
            }
            definition.ScenarioName = "Instant Action";
            LoadMatch(definition);
        }

        //**************************************************
        //    combined load match / scenario edit setups
        //**************************************************

        public static void TransitionToGameplayFromMenu(ScenarioDefinition scenarioDefinition, bool isMatch)
        {
            // For a match, the airspace is spawned here within this call, which is why the camera
            // transition ends in LoadMatchWithoutSpawningAirspace rather than LoadMatch.
            if (isMatch)
            {
                CurrentScenario = scenarioDefinition;

                // Coming from the set-up screens, persistent UI fades out and the camera
                // transition starts only from the active menu's Deactivate callback; from anywhere
                // else it starts at once.
                if (GetMasterEngineState() == ScrambleEngineState.SetUpScreens)
                {
                    PersistentUIElementsFader.Instance.FadeOut();

                    SetUpScreensManager.ActiveMenu.Deactivate(() =>
                    {
                        CameraTransitionIntoCurrentScenarioMatch();
                    });
                }
                else
                {
                    CameraTransitionIntoCurrentScenarioMatch();
                }

                SpawnAirspaceFromScenarioDefinition(CurrentScenario);
            }
            else
            {
                // The editor branch neither sets CurrentScenario nor spawns anything; the editor
                // snapshots whatever airspace is visible when the camera transition ends.
                SetUpScreensManager.ActiveMenu.Deactivate(() =>
                {
                    CameraTransitionIntoScenarioEditor();
                });
            }
        }

        /// <summary>
        /// When the main camera's transition tween completes, creates the match manager with
        /// CurrentScenario's rules and then tells the server manager to start the game.
        /// </summary>
        public static void CameraTransitionIntoCurrentScenarioMatch()
        {
            MainCamera.GetComponent<CameraTransitionTweener>().StartToEndTransitionIntoCurrentScenario(()=> {
                LoadMatchWithoutSpawningAirspace();
                ScrambleServerManager.Instance.StartGame();
            });
        }
        /// <summary>
        /// After the tween, opens the editor from the visible airspace and reads its scenario back
        /// into CurrentScenario, so both describe the same airspace.
        /// </summary>
        public static void CameraTransitionIntoScenarioEditor()
        {
            MainCamera.GetComponent<CameraTransitionTweener>().StartToEndTransitionIntoCurrentScenario(() => {
                LoadScenarioEditorFromCurrentAirspace();
                CurrentScenario = (_instance._activeGameplayManager as ScenarioEditorManager).GetScenarioDefinition();
            });
        }

        /// <summary>
        /// Requires CurrentScenario to be set and its airspace already spawned. Unlike
        /// SwitchToMatchManager it does not check for an existing match manager, so calling it
        /// again replaces the current one.
        /// </summary>
        public static void LoadMatchWithoutSpawningAirspace()
        {
            MatchManager matchManager = _instance.SwitchToGameplayManager(_instance._matchManagerPrefab) as MatchManager;
            _instance._masterEngineState = ScrambleEngineState.Gameplay;
            matchManager.SetupMatch(CurrentScenario.MatchRules);
        }
        #endregion

        #region MATCH ACTIONS///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Unloading first means SwitchToMatchManager never finds a MatchManager already active, so
        /// its early return cannot stop the load; the airspace is then spawned, the match set up,
        /// the game unpaused and a match-start analytics event sent.
        /// </summary>
        public static void LoadMatch(ScenarioDefinition scenarioDefintion)
        {
            _instance.UnloadGameplayManager();

            CurrentScenario = scenarioDefintion;
            SpawnAirspaceFromScenarioDefinition(scenarioDefintion);
            SwitchToMatchManager(scenarioDefintion.MatchRules);
            _instance.UnpauseGame();

            AnalyticsManager.Event_MatchStart(false, scenarioDefintion.ScenarioName);
        }

        /// <summary>
        /// This and the next few methods forward a request to the MatchManager only when one is
        /// active and do nothing otherwise.
        /// </summary>
        public static void EndMatchImmediately()
        {
            if (_instance._activeGameplayManager is MatchManager)
            {
                (_instance._activeGameplayManager as MatchManager).EndMatch();
            }
        }

        public static void LevelWingsAndAdvanceTurns()
        {
            if (_instance._activeGameplayManager is MatchManager)
            {
                (_instance._activeGameplayManager as MatchManager).LevelWingsAndFinishMatch();
            }
        }

        public static void ToggleReviewDuration()
        {
            if (_instance._activeGameplayManager is MatchManager)
            {
                (_instance._activeGameplayManager as MatchManager).RequestReviewLengthToggle();
            }
        }

        public static void SwitchAirspaceToPreview()
        {
            if (_instance._activeGameplayManager is MatchManager)
            {
                (_instance._activeGameplayManager as MatchManager).RequestSwitchAirspaceToPreview();
            }
        }
        public static void EnterReviewPhase()
        {
            if (_instance._activeGameplayManager is MatchManager)
            {
                (_instance._activeGameplayManager as MatchManager).RequestEnterReview();
            }
        }

        /// <summary>
        /// Only in a match does this send the game-over screen back to its stats view; the request
        /// is ignored anywhere else.
        /// </summary>
        public static void HandleReviewExitRequest_Postmatch()
        {
            if(_instance._activeGameplayManager is MatchManager)
            {
                GameOverUI.HandleReturnToStatsButton();
            }
        }

        #endregion

        #region INITIALIZATION/////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Sends one mode to the airspace and to each turret, gun, projectile, debris,
        /// bailed-pilot, effects, fluid-effects, audio and UI system so they all change together.
        /// </summary>
        public static void SetAirspaceMode(AirspaceMode modeToSet)
        {
            Airspace.SetMode(modeToSet);

            TurretMaster.Instance.SetAirspaceMode(modeToSet);
            GunMaster.Instance.SetAirspaceMode(modeToSet);
            ProjectileMaster.Instance.SetAirspaceMode(modeToSet);
            DebrisMaster.Instance.SetAirspaceMode(modeToSet);
            BailedPilotMaster.Instance.SetAirspaceMode(modeToSet);
            FxMaster.Instance.SetAirspaceMode(modeToSet);
            FluidFxMaster.Instance.SetAirspaceMode(modeToSet);
            FmodMasterController.SetAirspaceMode(modeToSet);
            UIMaster.SetAirspaceMode(modeToSet);
        }

        /// <summary>
        /// Clears the airspace and flight paths, sets CurrentScenario, loads the atmosphere,
        /// creates a convoy from the scenario's ShipManagerSeed, then spawns each section in list
        /// order.
        /// </summary>
        public static void SpawnAirspaceFromScenarioDefinition(ScenarioDefinition scenarioDef)
        {
            Airspace.Instance().ClearAirspace();
            FlightPathManager.ClearFlightPathManager();

            CurrentScenario = scenarioDef;

            PersistentSingleton<AtmosphericsManager>.Instance.LoadAtmosphereFromScenarioDefinition(scenarioDef);

            ShipManager.Instance.CreateRandomConvoy(scenarioDef.ShipManagerSeed);

            // When this is false, sections are spawned with no player assigned here.
            bool spawnSectionsBelongToUniquePlayer = scenarioDef.AreSectionsControlledByUniquePlayers();
            Debug.Log("ScrambleEngineManager :: " + (spawnSectionsBelongToUniquePlayer ? "Scenario will spawn with player information already set." : "Scenario does not have player information set."));

            for (int i = 0; i < scenarioDef.Sections.Count; i++)
            {
                AirSection sectionSpawned = SpawnSection(scenarioDef.Sections[i]);

                // Player IDs resolve in order: 0 becomes the local ID; an existing manager with
                // that ID is reused; the local ID falls back to the main player; a negative ID
                // creates a bot; any other ID creates a remote player from the server. For example
                // ID -2 on a Luftwaffe section gives a bot named "LUFTWAFFE BOT PLAYER [2]".
                if (spawnSectionsBelongToUniquePlayer)
                {
                    int assignedPlayerID = scenarioDef.Sections[i].ControllingPlayerID;
                    if (assignedPlayerID == 0)
                    {
                        assignedPlayerID = PlayerModel.LocalPlayerID;
                    }
                    PlayerManager existingPlayer = PlayerModel.GetPlayerManagerByPlayerID(assignedPlayerID);
                    if (existingPlayer != null)
                    {
                        sectionSpawned.AssignPlayer(existingPlayer);
                    }
                    else if (assignedPlayerID == PlayerModel.LocalPlayerID)
                    {
                        sectionSpawned.AssignPlayer(PlayerModel.MainPlayer());
                    }
                    else if (assignedPlayerID < 0)
                    {
                        // The bot's owning network player is the local one when OwningPlayerID is
                        // 0, otherwise the server player with that ID.
                        NetPlayer owningPlayer = scenarioDef.Sections[i].OwningPlayerID == 0
                            ? ScrambleServerManager.Instance.LocalPlayer()
                            : ScrambleServerManager.Instance.GetPlayerByID(scenarioDef.Sections[i].OwningPlayerID);

                        BotPlayerManager bpm = PlayerModel.CreateBotPlayer(owningPlayer,
                            scenarioDef.Sections[i].Airforce.ToString().ToUpper() + " BOT PLAYER [" + (-assignedPlayerID).ToString() + "]", assignedPlayerID);
                        sectionSpawned.AssignPlayer(bpm);
                    }
                    else
                    {
                        RemotePlayerManager mpm = PlayerModel.CreateRemotePlayer(ScrambleServerManager.Instance.GetPlayerByID(assignedPlayerID));
                        sectionSpawned.AssignPlayer(mpm);
                    }
                }
            }
        }


        /// <summary>
        /// The section is added to the airspace before its planes are spawned into it.
        /// </summary>
        static public AirSection SpawnSection(ScenarioSectionDefinition sectionDef)
        {
            AirSection airSection = new AirSection(sectionDef.Airforce, sectionDef.SquadronID, sectionDef.IsSinglePlayerSection, sectionDef.IsPlayableInMultiplayer);
            Airspace.AddSection(airSection);
            // A null PlaneSlots list yields a section with no aircraft.
            if (sectionDef.PlaneSlots != null)
            {
                for (int i = 0; i < sectionDef.PlaneSlots.Count; i++)
                {
                    SpawnSingleAircraft(sectionDef.PlaneSlots[i], sectionDef, airSection);
                }
            }

            return airSection;
        }


        /// <summary>
        /// With no section given, a new one is created and added, its airforce taken from the plane
        /// type: Spitfire, Hurricane, Defiant and Gladiator give RoyalAirForce; Me109, Me110 and
        /// Stuka give Luftwaffe; any other type gives Unknown. Everything below is then applied to
        /// the spawned plane in that section.
        /// </summary>
        static public void SpawnSingleAircraft(ScenarioAirplaneSlotDefinition planeDefinition, ScenarioSectionDefinition sectionDefinition, AirSection sectionToAssign)
        {
            if (sectionToAssign == null)
            {
                AirForceType airForceType = AirForceType.Unknown;
                switch (planeDefinition.DefaultPlane)
                {
                    case AirframeType.Spitfire:
                    case AirframeType.Hurricane:
                    case AirframeType.Defiant:
                    case AirframeType.Gladiator:
                        airForceType = AirForceType.RoyalAirForce;
                        break;
                    case AirframeType.Me109:
                    case AirframeType.Me110:
                    case AirframeType.Stuka:
                        airForceType = AirForceType.Luftwaffe;
                        break;
                }

                sectionToAssign = new AirSection(airForceType, "");
                Airspace.AddSection(sectionToAssign);
            }

            GameObject planePrefab = PrefabLibrary.Instance().GetAircraftPrefab(planeDefinition.DefaultPlane);

            AircraftLivery livery = null;
            if (planeDefinition.Livery != null)
            {
                livery = planeDefinition.Livery;
            }

            Aircraft planeSpawned = sectionToAssign.SpawnPlane(planePrefab, planeDefinition.Position, planeDefinition.Orientation, livery);

            // A ratio of zero or less leaves the prefab's own starting airspeed.
            if (planeDefinition.AirspeedRatio > 0.0f)
            {
                planeSpawned.SetAirspeedRatio(planeDefinition.AirspeedRatio);
            }

            planeSpawned.info.airForce = sectionToAssign._AirForce;

            // A SectionID from the definition wins; an empty or null one makes the plane generate
            // an ID from its section's airforce.
            if (!string.IsNullOrEmpty(planeDefinition.SectionID))
            {
                planeSpawned.info.sectionID = planeDefinition.SectionID;
            }
            else
            {
                planeSpawned.GenerateSquadronID(sectionToAssign._AirForce);
            }


            // The section's squadron ID is copied onto the plane only when a serial number is
            // given.
            if (planeDefinition.SerialNumber != null)
            {
                planeSpawned.info.aircraftSerialNo = planeDefinition.SerialNumber;
                planeSpawned.info.squadronID = sectionToAssign._SquadronID;
            }

            // An all-default pilot definition counts as none, so a pilot is built with image -1,
            // full stamina and a nationality from the airforce: British for RoyalAirForce and
            // German for any other value, including Unknown.
            if (!planeDefinition.PilotDef.Equals(default(PilotDefinition)))
            {
                planeSpawned._pilot = new PilotData(planeDefinition.PilotDef);
            }
            else
            {
                PilotDefinition randomPilotDef = default(PilotDefinition);
                randomPilotDef.ImageID = -1;
                randomPilotDef.Nationality = sectionToAssign._AirForce == AirForceType.RoyalAirForce ? NationType.British : NationType.German;
                randomPilotDef.Stamina = 1.0f;
                planeSpawned._pilot = new PilotData(randomPilotDef);
            }

            // The plane is aligned to its initial physics states before its ID and GameObject name
            // are assigned.
            AircraftGameplayStates initialStates = planeDefinition.InitialAircraftGameplayStates;

            planeSpawned.AlignToStates(initialStates.PhysicsStates);

            planeSpawned._botOverride_FlyAsDrone = planeDefinition.FlyAsDrone;
            planeSpawned._botOverride_DroneFlightType = planeDefinition.DroneFlightType;

            planeSpawned.HandleID();
            planeSpawned.HandleGameObjectName();

            planeSpawned.AIPersonality = AIManager.RetrievePersonalityFromName(planeDefinition.AIPlayerPersonalityName);
            planeSpawned.DefaultAIDifficulty = planeDefinition.AIDifficulty;
            planeSpawned.DefaultShowTruthStatus = planeDefinition.AIShowTruth;
        }
        #endregion

        #region SCENARIO_SPAWN_HELPERS/////////////////////////////////////////////////////////////////////////////////


        /// <summary>
        /// Returns Vector3 positions in a formation to the right of a base position
        /// </summary>
        /// <param name="formationCount">How many positions to generate</param>
        /// <param name="spacing_m">How far apart should we put the planes</param>
        public static List<Vector3> FormationPositions_Right(int formationCount, float spacing_m, float heading, Vector3 basePosition)
        {
            // Slot i sits i steps from basePosition, so slot 0 is the base itself and a count of 0
            // gives an empty list.
            List<Vector3> spawnPositions = new List<Vector3>(formationCount);

            // The step is spacing_m along +X turned by heading degrees about world up; e.g. 3
            // planes, 20 m, heading 0, base (0,500,0) give (0,500,0), (20,500,0), (40,500,0),
            // while heading 90 steps along -Z instead.
            Vector3 right = (Quaternion.AngleAxis(heading, Vector3.up) * (Vector3.right * (spacing_m)));
            for (int i = 0; i < formationCount; ++i)
            {
                var v = basePosition + (right * i);
                spawnPositions.Add(v);
            }

            return spawnPositions;
        }
        #endregion

        #region GAMEPLAY_MANAGER_SWITCHING/////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Refuses with an error log when a match manager is already active; otherwise switches to
        /// a new one and applies the given rules.
        /// </summary>
        public static void SwitchToMatchManager(MatchRules matchRules)
        {
            if(_instance._activeGameplayManager is MatchManager)
            {
                Debug.LogError("ScrambleEngineManager :: ActiveGameplayManager is already a MatchManager, returning...");
                return;
            }

            MatchManager matchManager = _instance.SwitchToGameplayManager(_instance._matchManagerPrefab) as MatchManager;
            _instance._masterEngineState = ScrambleEngineState.Gameplay;
            matchManager.SetupMatch(matchRules);
        }

        public static void SwitchToAirspaceDeploymentManager()
        {
            _instance.SwitchToGameplayManager(_instance._airspaceDeploymentManagerPrefab);
        }

        /// <summary>
        /// Unloads the set-up screens, then revokes control from any current manager, destroys it
        /// and raises the unloaded event before creating the new one.
        /// </summary>
        private GameplayManager SwitchToGameplayManager(GameObject incomingManagerPrefab)
        {
            SetUpScreensManager.UnloadSetUpScreens();

            if (_activeGameplayManager != null)
            {
                _activeGameplayManager.RevokeControl();
                Destroy(_activeGameplayManager.gameObject);

                OnActiveGameplayManagerUnloaded?.Invoke();
            }

            // The new manager gets control before it is stored as active. The engine is then
            // marked as in gameplay for every manager type, the editor, deployment and model
            // viewer included.
            GameplayManager newManager = Instantiate(incomingManagerPrefab).GetComponent<GameplayManager>();
            newManager.GrantControl();
            _activeGameplayManager = newManager;

            _masterEngineState = ScrambleEngineState.Gameplay;

            return newManager;
        }

        public static void UnloadActiveGameplayManager()
        {
            _instance.UnloadGameplayManager();
        }

        /// <summary>
        /// Like the teardown half of a switch, but leaves the engine state and set-up screens as
        /// they are and sets the active manager to null.
        /// </summary>
        private void UnloadGameplayManager()
        {
            if (_activeGameplayManager != null)
            {
                _activeGameplayManager.RevokeControl();
                Destroy(_activeGameplayManager.gameObject);
                _activeGameplayManager = null;

                OnActiveGameplayManagerUnloaded?.Invoke();
            }
        }
        #endregion

        #region SHARED_HELPERS/////////////////////////////////////////////////////////////////////////////////////////
        public static ScrambleEngineState GetMasterEngineState()
        {
            return _instance._masterEngineState;
        }

        /// <summary>
        /// True only while a match is active and every section in the airspace is controlled by a
        /// BotPlayerManager; a match with no sections at all also counts.
        /// </summary>
        public static bool IsBotMatch()
        {
            if (_instance._activeGameplayManager is MatchManager)
            {
                bool performed = true;
                foreach (AirSection section in Airspace.AllSections())
                {
                    if (!(section._ControllingPlayer is BotPlayerManager))
                    {
                        performed = false;
                        break;
                    }
                }

                return performed;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when no match is active.
        /// </summary>
        public static int Get_TurnLimit()
        {
            int acquiredLimit = 0;
            if(_instance._activeGameplayManager != null && _instance._activeGameplayManager is MatchManager)
            {
                acquiredLimit = (_instance._activeGameplayManager as MatchManager).MyRules.TurnCount;
            }

            return acquiredLimit;
        }

        /// <summary>
        /// Converts the active rules' TurnSimTime into physics frames through FlightModel, using
        /// the editor's rules when the editor is active; any other manager, or none, gives 0.
        /// </summary>
        public static int Get_SimFramesPerTurn()
        {
            int acquiredFrames = 0;
            if (_instance._activeGameplayManager != null)
            {
                if (_instance._activeGameplayManager is MatchManager)
                {
                    acquiredFrames = FlightModel.PhysicsFramesForTime((_instance._activeGameplayManager as MatchManager).MyRules.TurnSimTime);
                }
                else if (_instance._activeGameplayManager is ScenarioEditorManager)
                {
                    acquiredFrames = FlightModel.PhysicsFramesForTime((_instance._activeGameplayManager as ScenarioEditorManager).MatchRules.TurnSimTime);
                }
            }

            return acquiredFrames;
        }

        /// <summary>
        /// Uses the airforce of the main player's first section, or Unknown when the player has no
        /// sections.
        /// </summary>
        public static AirForceType Get_MainPlayerAirforce()
        {
            AirForceType foundAirforce = AirForceType.Unknown;

            if(_instance._playerModel.MainPlayer().MySections.Count > 0)
            {
                foundAirforce = _instance._playerModel.MainPlayer().MySections[0]._AirForce;
            }

            return foundAirforce;
        }

        public static MatchManager Get_ActiveMatchManager()
        {
            MatchManager foundManager = null;
            if (_instance._activeGameplayManager != null && _instance._activeGameplayManager is MatchManager)
            {
                foundManager = _instance._activeGameplayManager as MatchManager;
            }

            return foundManager;
        }

        /// <summary>
        /// False when no match is active.
        /// </summary>
        public static bool Get_IsMatchAutoAdvancing()
        {
            bool isAdvancingAutomatically = false;
            MatchManager foundManager = Get_ActiveMatchManager();
            if(foundManager != null)
            {
                isAdvancingAutomatically = foundManager.Get_AutomaticAdvanceActive;
            }

            return isAdvancingAutomatically;
        }

        /// <summary>
        /// Falls back to the default rules' radius when no manager, or a deployment or model viewer
        /// manager, is active.
        /// </summary>
        public static float GetBoundsRadius()
        {
            float foundRadius = _instance._defaultMatchRules.BoundsRadius;
            GameplayManager activeManager = ActiveGameplayManager;
            if (activeManager != null)
            {
                if (activeManager is MatchManager)
                {
                    foundRadius = (activeManager as MatchManager).MyRules.BoundsRadius;
                }
                else if (activeManager is ScenarioEditorManager)
                {
                    foundRadius = (activeManager as ScenarioEditorManager).MatchRules.BoundsRadius;
                }
            }

            return foundRadius;
        }
        #endregion

        #region INPUT_BLOCKERS/////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Polls for any input blockers and returns the current state.
        /// </summary>
        public static InputBlockers GetInputBlockers()
        {
            // Flags from the Report methods persist until their reporters clear them, while
            // NotInGameplay, GameplayPhaseTransitioning and PauseMenuOpen are recomputed on every
            // poll and stored back, so the stored copy is only as fresh as the last poll.
            InputBlockers inputBlockers = _instance._inputBlockerStates;
            inputBlockers.NotInGameplay = (_instance._masterEngineState != ScrambleEngineState.Gameplay);
            inputBlockers.GameplayPhaseTransitioning = _instance._bannerMessageObject.IsInTransition;
            inputBlockers.PauseMenuOpen = _instance._isPaused;
            _instance._inputBlockerStates = inputBlockers;
            
            return inputBlockers;
        }

        /// <summary>
        /// Each Report method sets one blocker flag, which stays until the same caller reports
        /// false.
        /// </summary>
        public static void ReportTextBoxOpen(bool isOpen)
        {
            _instance._inputBlockerStates.TextBoxOpen = isOpen;
        }

        public static void ReportControlSurfaceModifying(bool modifingNow)
        {
            _instance._inputBlockerStates.ControlSurfacesModifying = modifingNow;
        }

        public static void ReportHistoryScrubbing(bool scrubbingNow)
        {
            _instance._inputBlockerStates.HistoryScrubbing = scrubbingNow;
        }

        public static void ReportSelectionReticleActive(bool reticleActive)
        {
            _instance._inputBlockerStates.ReticleSelectionHappening = reticleActive;
        }

        public static void ReportTargetSelectionActive(bool targetingActive)
        {
            _instance._inputBlockerStates.TargetSelectionHappening = targetingActive;
        }

        /// <summary>
        /// Besides the blocker flag, this mirrors the value into IsInReplay and tells the UI a
        /// scripted replay began or ended; reporting the same value twice notifies the UI twice.
        /// </summary>
        public static void ReportReplayModeActive(bool replayActive)
        {
            _instance._inputBlockerStates.ReplayModeActive = replayActive;

            _instance._isInReplay = replayActive;

            if (replayActive == true)
            {
                UIMaster.NotifyScriptedReplayHasBegun();
            }
            else
            {
                UIMaster.NotifyScriptedReplayHasConcluded();
            }
        }

        public static void ReportRadialMenuActive(bool menuActive)
        {
            _instance._inputBlockerStates.ExternalRadialMenuActive = menuActive;
        }
        #endregion

        #region PHASE_TRANSITION_UI////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Reads the same banner state that GetInputBlockers stores as GameplayPhaseTransitioning.
        /// </summary>
        public static bool PhaseTransitionActive { get { return _instance._bannerMessageObject.IsInTransition; } }
        
        /// <summary>
        /// Forwards the message definition to the banner manager, whose transition then shows up in
        /// PhaseTransitionActive and the input blockers.
        /// </summary>
        public static void ShowBannerMessage(BannerMessageDefinition messageDef)
        {
            _instance._bannerMessageObject.ShowTransition(messageDef);
        }
        #endregion

    }
}
