/*
 * Runs one turn-based air-combat match through its planning, simulation and post-match states.
 * SetupMatch stores the rules, assigns sections to local or bot players, and prepares objectives
 * and stamina. RunMatch then starts a coroutine that waits for AI processing before the first
 * planning phase. During planning, Update polls local, bot and remote readiness; once every needed
 * control set is in, it records inputs and switches to simulation. FixedUpdate then steps physics
 * frames until the turn's frame budget is spent, after which a game-over test either ends the
 * match or loops back through AI processing into planning. Ending a match scores plane states and
 * the damage catalog, starts a looping full-match replay and saves results to the squadron store.
 */
using DG.Tweening;
using CyreNor.Events;
using CyreNor.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Extends GameplayManager's GrantControl and RevokeControl to bind the UI and to tear the
    /// scene down. All match progress lives in instance fields, so one instance runs one match at a
    /// time. The static CurrentMatchState gives its phase to code that holds no reference to it.
    /// </summary>
    public class MatchManager : GameplayManager
    {
        /// <summary>
        /// These three shortcuts re-read the player model's lists on every access instead of
        /// caching them.
        /// </summary>
        private List<LocalPlayerManager> _localPlayers => ScrambleEngineManager.PlayerModel.LocalPlayers;
        private List<BotPlayerManager> _botPlayers => ScrambleEngineManager.PlayerModel.BotPlayers;
        private List<RemotePlayerManager> _remotePlayers => ScrambleEngineManager.PlayerModel.RemotePlayers;

        /// <summary>
        /// Holds every DamageStatItem received through the DamageDealt event, in arrival order.
        /// GetIDOfLastDamagingPlane scans it from the end, and SummarizeStats totals it. Nothing in
        /// this class removes entries.
        /// </summary>
        private List<DamageStatItem> _damageStatCatalog = new List<DamageStatItem>();

        /// <summary>
        /// Value type built by SummarizeStats and passed to the game-over screen. Its counters are
        /// split into player and enemy blocks according to whether a plane's air force matches the
        /// player's air force. The constants weight those counters into maxPoints and
        /// achievedPoints.
        /// </summary>
        public struct MatchScoreSummary
        {
            /// <summary>
            /// Score weights read by SummarizeStats; the penalties are negative, so they lower
            /// achievedPoints. The dead-enemy-bomber weight appears only in maxPoints.
            /// achievedPoints uses the fighter weight for every enemy aircraft death and the
            /// diverted weight for disrupted enemy bombers.
            /// </summary>
            public const int POINTS_PER_DEAD_ENEMY_BOMBER = 30;
            public const int POINTS_PER_DEAD_ENEMY_FIGHTER = 20;
            public const int POINTS_PER_DIVERTED_ENEMY_BOMBER = 10;
            public const int POINTS_PER_LIVE_PILOT = 20;
            public const int POINTS_PER_LIVE_AIRCRAFT = 10;
            public const int POINTS_PER_DEAD_PILOT = -40;
            public const int POINTS_PER_DEAD_AIRCRAFT = -20;
            public const int POINTS_PER_DAMAGED_ENEMY_FIGHTER = 1;
            public const int POINTS_PER_DAMAGED_FIGHTER = -1;

            /// <summary>
            /// Enemy here means any plane whose air force differs from the player's air force.
            /// </summary>
            public int enemyKills;
            public int enemyPilotDeaths;
            public int enemyAircraftDeaths;
            /// <summary>
            /// Summed DamageAmount values from the catalog. enemyDamageReceived collects hits that
            /// land on player planes, and playerDamageReceived collects hits that land on enemy
            /// planes.
            /// </summary>
            public float enemyDamageDealt;
            public float enemyDamageReceived;
            public int enemyPilotsSurvived;
            public int enemyAircraftSurvived;
            public int enemyBombersDisrupted;
            public int enemyBombersKilled;

            /// <summary>
            /// Mirrors the enemy block for planes of the player's air force.
            /// </summary>
            public int playerKills;
            public int playerPilotDeaths;
            public int playerAircraftDeaths;
            public float playerDamageDealt;
            public float playerDamageReceived;
            public int playerPilotsSurvived;
            public int playerAircraftSurvived;
            public int playerBombersDisrupted;
            public int playerBombersKilled;

            /// <summary>
            /// maxPoints is a ceiling built from plane counts, and achievedPoints is the weighted
            /// result. Because the penalties are negative, achievedPoints can fall below zero when
            /// many player pilots and aircraft die.
            /// </summary>
            public float maxPoints;
            public float achievedPoints;

            /// <summary>
            /// A plane counts as damaged when any component status is not Healthy, and as surviving
            /// when it escaped or is still alive in sim states.
            /// </summary>
            public int enemyEscapedCount;
            public int enemyDamagedButSurvivedCount;
            public int enemyPilotsBailed;

            public int playerEscapedCount;
            public int playerDamagedButSurvivedCount;
            public int playerPilotsBailed;

            /// <summary>
            /// Plane counts per side split by IsBomber; every plane that is not a bomber counts as
            /// a fighter.
            /// </summary>
            public int playerBomberNumber;
            public int enemyBomberNumber;
            public int playerFighterNumber;
            public int enemyFighterNumber;
        }

        #region Private Variables
        /// <summary>
        /// Assigned in SetupMatch and read by most other methods, so SetupMatch must run before
        /// them.
        /// </summary>
        private MatchRules _rules;
        /// <summary>
        /// Changed only in EnterPlanningPhase, EnterSimulationPhase, EnterFullMatchReplay and
        /// ReviewFinalTurn. Update acts only in Planning, and FixedUpdate acts only in Simulation.
        /// </summary>
        private MatchState _matchState;
        /// <summary>
        /// Planning countdown in seconds. It is reloaded from PlanningSeconds on every planning
        /// entry and reduced by RunCountdown.
        /// </summary>
        private float _secondsRemainingInPhase;
        /// <summary>
        /// Index into _localPlayers of the player currently planning; reset to 0 on every planning
        /// entry.
        /// </summary>
        private int _activeLocalPlayerIndex;
        /// <summary>
        /// Set by ForceEndMatch and cleared by ResetMatchStates. IsGameOver treats it as an
        /// unconditional end.
        /// </summary>
        private bool _forceEndMatchThisTurn;

        /// <summary>
        /// While true, Update treats local players as ready as soon as bots are calculated, so
        /// turns run without local input. LevelWingsAndFinishMatch sets it; ResetMatchStates and
        /// entering review clear it.
        /// </summary>
        private bool _state_advanceThroughTurnsAutomatically;

        /// <summary>
        /// Length of one turn in physics frames, derived from TurnSimTime in SetupMatch.
        /// </summary>
        private int _framesPerTurn;
        /// <summary>
        /// Frames simulated so far in this turn. EnterSimulationPhase zeroes it, and SimulateTime
        /// compares it with _framesPerTurn.
        /// </summary>
        private int _currentTurnFrame;

        /// <summary>
        /// Receives each turn's control inputs as JSON lines, written to the file named by
        /// _matchLogFilename.
        /// </summary>
        OutputLogger _myLogger;
        const string _matchLogFilename = "MatchLog.txt";

        // For multiplayer
        bool _myControlsSentViaNet;
        #endregion

        #region Public Properties
        public MatchRules MyRules => _rules;
        public MatchState MatchState => _matchState;
        /// <summary>
        /// Returns the active manager's phase when that manager is a MatchManager. Otherwise it
        /// returns Postmatch, so callers with no running match see the post-match phase.
        /// </summary>
        public static MatchState CurrentMatchState
        {
            get
            {
                // The second test relies on Unity's implicit bool on the cast result. It is false
                // when the active manager is not a MatchManager or has been destroyed.
                if (ScrambleEngineManager.ActiveGameplayManager != null && ScrambleEngineManager.ActiveGameplayManager as MatchManager)
                {
                    return (ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState;
                }

                return MatchState.Postmatch;
            }
        }

        public bool Get_AutomaticAdvanceActive => _state_advanceThroughTurnsAutomatically;
        #endregion

        private float _timeSinceLastSimFrame;

        /// <summary>
        /// Subscribes to DamageDealt before any match is set up, so every hit that is reported
        /// later lands in the catalog. It also opens the match input log.
        /// </summary>
        private void Awake()
        {
            EventAggregator.Listen<DamageStatItem>(this, EventDef.DamageDealt, LogDamageStats);

            _myLogger = new OutputLogger(_matchLogFilename);
        }

        /// <summary>
        /// Entry point for a match. The rules and the turn frame budget come first. Sections are
        /// then assigned so that every section has a controller before RunMatch selects the first
        /// local player's plane. RunMatch runs last and starts the coroutine that leads into
        /// planning.
        /// </summary>
        public void SetupMatch(MatchRules rules)
        {
            _rules = rules;
            // For example, if TurnSimTime converts to 300 physics frames, SimulateTime closes the
            // turn right after its 300th RunSimulation call.
            _framesPerTurn = FlightModel.PhysicsFramesForTime(_rules.TurnSimTime);

            // Emitted before the remaining setup, so listeners can already read MyRules.
            EventAggregator.Emit(EventDef.MatchRulesSet);

            ResetMatchStates();
            GatherPlayers();
            SetupObjectives();
            UpdatePilotStamina();
            RunMatch();
        }

        /// <summary>
        /// Clears only the forced-end and auto-advance flags. Phase, frame counter and countdown
        /// are reset by the phase entry methods.
        /// </summary>
        public void ResetMatchStates()
        {
            _forceEndMatchThisTurn = false;

            _state_advanceThroughTurnsAutomatically = false;
        }

        /// <summary>
        /// Pushes each pilot's Stamina value onto its aircraft through SetPilotStamina.
        /// </summary>
        private void UpdatePilotStamina()
        {
            foreach (var plane in Airspace.AllPlanes())
            {
                plane.SetPilotStamina(plane._pilot.Stamina);
            }
        }

        /// <summary>
        /// Passes the full plane list to every faction's objectives at match start.
        /// UpdateObjectives later measures progress against the same list.
        /// </summary>
        private void SetupObjectives()
        {
            var planes = Airspace.AllPlanes();
            foreach (AirforceObjectives factionObjective in ScrambleEngineManager.CurrentScenario.FactionsObjectives)
            {
                factionObjective.SetupObjectives(planes);
            }
        }

        /// <summary>
        /// Flattens every faction's objectives into (airforce, objective) pairs and recalculates
        /// the progress of each one against the current planes. EndMatch calls it before stats are
        /// summarized.
        /// </summary>
        public void UpdateObjectives()
        {
            var planes = Airspace.AllPlanes();
            // The anonymous step only carries the faction's Airforce along, so that SelectMany can
            // pair it with each of that faction's objectives.
            var data = ScrambleEngineManager.CurrentScenario.FactionsObjectives
                .Cast<AirforceObjectives>()
                .Select(factionObjective => new { factionObjective, airforce = factionObjective.Airforce })
                .SelectMany(a => a.factionObjective.Objectives.Cast<Objective>(),
                (a, objective) => (a.airforce, objective));
            foreach (var (airforce, objective) in data)
            {
                AirforceObjectives.UpdateObjectiveProgress(airforce, objective, planes);
            }
        }

        /// <summary>
        /// Makes sure the local player controls a section, initializes every existing player, and
        /// then gives each section that still has no controlling player a newly created bot. In bot
        /// matches the local-player search is skipped, so every unassigned section gets a bot.
        /// </summary>
        public void GatherPlayers()
        {
            // The search runs in priority order and stops at the first hit: a section already
            // assigned to the local player, then a single-player section, then a
            // multiplayer-playable one, then any section whose controlling ID is 0.
            if (ScrambleEngineManager.RunMatchesAsBotMatches == false)
            {
                bool isBeingControlled = false;
                foreach (AirSection section in Airspace.AllSections())
                {
                    if (section._ControllingPlayerID == PlayerModel.LocalPlayerID)
                    {
                        isBeingControlled = true;
                        Debug.Log("Match manager :: Found local player (" + PlayerModel.LocalPlayerID + ") is set to control section: " + section._SquadronID);
                        break;
                    }
                }

                if (isBeingControlled == false)
                {
                    // Look for a single player section first
                    foreach (AirSection section in Airspace.AllSections())
                    {
                        if (section._IsSinglePlayerSection)
                        {
                            section.AssignPlayer(PlayerModel.LocalPlayerID);
                            isBeingControlled = true;
                            Debug.Log("Match manager :: Assigning local player (" + PlayerModel.LocalPlayerID + ") to control section: " + section._SquadronID);
                            break;
                        }
                    }
                }

                if (isBeingControlled == false)
                {
                    // Look for a multiplayer-playable section
                    foreach (AirSection section in Airspace.AllSections())
                    {
                        if (section._IsPlayableInMultiplayer)
                        {
                            section.AssignPlayer(PlayerModel.LocalPlayerID);
                            isBeingControlled = true;

                            Debug.Log("Match manager :: Assigning local player (" + PlayerModel.LocalPlayerID + ") to control section: " + section._SquadronID);
                            break;
                        }
                    }
                }

                if (isBeingControlled == false)
                {
                    // Give someone control of any section that's uncontrolled, lol

                    foreach (AirSection section in Airspace.AllSections())
                    {
                        if (section._ControllingPlayerID == 0)
                        {
                            section.AssignPlayer(PlayerModel.LocalPlayerID);

                            Debug.Log("Match manager :: Assigning local player (" + PlayerModel.LocalPlayerID + ") to control section: " + section._SquadronID);

                            isBeingControlled = true;
                            break;
                        }
                    }
                }
            }

            // Runs before bots exist, which is why each bot is initialized on its own as it is
            // created.
            foreach (PlayerManager player in ScrambleEngineManager.PlayerModel.AllPlayers)
            {
                player.InitializeForMatch();
            }

            var sections = Airspace.AllSections();
            for (int i = 0; i < sections.Count; ++i)
            {
                AirSection section = sections[i];

                // This checks the controlling player object rather than the ID used in the search
                // above.
                if (section._ControllingPlayer == null)
                {
                    // Bot IDs are -(i + 100) and names are Bot_i. Section 0 gets -100 and "Bot_0",
                    // and section 3 gets -103 and "Bot_3", so every bot is negative and unique per
                    // section index. Each bot is created under the server's local player.
                    BotPlayerManager botPlayer = ScrambleEngineManager.PlayerModel.CreateBotPlayer(ScrambleServerManager.Instance.LocalPlayer(),
                                                                                $"Bot_{i}",
                                                                                -(i + 100));

                    botPlayer.InitializeForMatch();

                    section.AssignPlayer(botPlayer);
                    // Registers the bot in the player model's BotPlayers list. Update and
                    // EnterPlanningPhase walk that list to finalize and initialize bot turn
                    // controls.
                    _botPlayers.Add(botPlayer);
                }
            }
        }

        public override void GrantControl()
        {
            base.GrantControl();
            // Binds the UI to this manager once it has control.
            UIMaster.SetMatchManagerState(this);
        }

        /// <summary>
        /// Tears the match scene down. It hides the game-over screen, empties the airspace, resets
        /// the simulation, projectile, effects, debris and bailed-pilot systems, stops any replay
        /// load, and finally unbinds the UI.
        /// </summary>
        public override void RevokeControl()
        {
            base.RevokeControl();
            ScrambleEngineManager.GameOverUI.DisableScreen();
            Airspace.Instance().ClearAirspace();

            SimulationMaster.Instance().ResetStates();
            ProjectileMaster.Instance.ResetStates();
            FxMaster.Instance.ResetStates();
            DebrisMaster.Instance.ResetStates();
            BailedPilotMaster.Instance.ResetStates();
            FluidFxMaster.Instance.ResetStates();

            ReplayManager.StopLoadingReplayFromFile();

            UIMaster.SetMatchManagerState(null);
        }

        #region Commands
        /// <summary>
        /// Per-frame planning loop. It returns at once during a phase transition or in any state
        /// other than Planning. Otherwise it runs the countdown and handles review and preview
        /// switching. When local, bot and remote controls are all in, it sends this client's
        /// controls in multiplayer, finalizes and records inputs, and starts simulation.
        /// </summary>
        private void Update()
        {
            if (ScrambleEngineManager.PhaseTransitionActive) { return; }

            switch (_matchState)
            {
                case MatchState.Planning:
                    break;
                default:
                    return;
            }

            var inputBlockers = ScrambleEngineManager.GetInputBlockers();
            // Any open menu, text box, radial menu, control-surface edit, phase transition or
            // unbroken replay blocks the review and preview keys. It does not block the countdown
            // or the readiness check.
            bool open_InputBlockers_Generic = inputBlockers.PauseMenuOpen
                || inputBlockers.ExternalRadialMenuActive
                || inputBlockers.ControlSurfacesModifying
                || inputBlockers.GameplayPhaseTransitioning
                || ReplayManager.UnbrokenReplayActive
                || inputBlockers.TextBoxOpen;

            // A PlanningSeconds of 0 or less turns the timer off, so planning waits for
            // submissions or for auto-advance.
            if (_rules.PlanningSeconds > 0f) {
                RunCountdown(Time.deltaTime);
            }

            bool allLocalPlayersReady;
            bool allRemoteControlsReceived;

            bool allRemotePlayersSubmitted = false;

            // The buttons are read once per frame, and each branch below acts on at most one of
            // them.
            var upPressed = BrInput.Player.GetButtonDown(136);
            var selectPressed = BrInput.Player.GetButtonDown(108);
            var downPressed = BrInput.Player.GetButtonDown(111);
            var afterMatchEnded = _matchState == MatchState.Postmatch;

            // In review, downPressed returns to preview and upPressed toggles between last-turn
            // and whole-match review. In preview, selectPressed opens review. Each of these needs
            // at least one played turn, meaning TurnIndex above 0.
            if (Airspace.GetMode() == AirspaceMode.Review && !open_InputBlockers_Generic)
            {
                if (downPressed && SimulationMaster.CurrentTurnInfo.TurnIndex > 0 && !afterMatchEnded)
                {
                    // Returning here skips the readiness check for this frame, so a mode switch
                    // cannot also start simulation in the same frame.
                    SwitchAirspaceToPreview();
                    return;
                }
                else if (upPressed && SimulationMaster.CurrentTurnInfo.TurnIndex > 0 && !afterMatchEnded)
                {
                    ToggleReviewLength();
                }
            }
            else if (Airspace.GetMode() == AirspaceMode.Preview && !open_InputBlockers_Generic)
            {
                if (selectPressed && SimulationMaster.CurrentTurnInfo.TurnIndex > 0)
                {
                    SwitchAirspaceToReview();
                    return;
                }
            }

            // Local readiness needs every local player to have submitted; the scan stops at the
            // first player who has not.
            allLocalPlayersReady = true;
            foreach (LocalPlayerManager localPlayer in _localPlayers)
            {
                if (localPlayer.SubmittedControls == false)
                {
                    allLocalPlayersReady = false;
                    break;
                } else
                {
                    Debug.Log("SimMgr Current Turn Idx = " + SimulationMaster.CurrentTurnIndex);
                }
            }

            // allRemotePlayersSubmitted only gates sending this client's controls.
            // allRemoteControlsReceived also needs each remote player's controls for the current
            // turn to exist before simulation may start. With no remote players, both stay true.
            allRemoteControlsReceived = true;
            allRemotePlayersSubmitted = true;
            foreach (RemotePlayerManager remotePlayer in _remotePlayers)
            {
                if (remotePlayer.SubmittedControls == false)
                {
                    allRemoteControlsReceived = false;
                    allRemotePlayersSubmitted = false;
                }

                // We need to assign them at least once
                if (remotePlayer.GetTurnData(SimulationMaster.CurrentTurnIndex)._controls == null) {
                    allRemoteControlsReceived = false;
                }
            }

            // Bots must finish their AI calculation before local players count as ready.
            // CheatersCalculated is checked only once the locals are otherwise ready.
            if (!ScrambleEngineManager.AIManager.AllBotsCalculated)
            {
                allLocalPlayersReady = false;
            }
            else if (allLocalPlayersReady && !ScrambleEngineManager.AIManager.CheatersCalculated)
            {
                allLocalPlayersReady = false;
            }

            // Auto-advance skips local submissions but still waits for the bots, and it does not
            // skip the remote checks below.
            var autoAdvance = _state_advanceThroughTurnsAutomatically && ScrambleEngineManager.AIManager.AllBotsCalculated;
            if (allLocalPlayersReady || autoAdvance)
            {
                // The flag makes this send happen once per planning phase; EnterPlanningPhase
                // clears it.
                if (allRemotePlayersSubmitted && !_myControlsSentViaNet && IsMultiplayer()) {
                    ScrambleServerManager.Instance.SendControls();
                    _myControlsSentViaNet = true;
                }

                if (allRemoteControlsReceived)
                {
                    // Bot controls are finalized before recording, so the recorded inputs include
                    // the bots' final choices.
                    for (int i = 0; i < _botPlayers.Count; i++)
                    {
                        _botPlayers[i].FinalizeTurnControls();
                    }

                    // Record the control inputs before we advance the turn index using EnterSimulationPhase
                    ReplayManager.RecordAllControlInputs();

                    // Most systems that need to see the control states will be initializing themselves
                    // when hearing this event
                    EventAggregator.Emit(EventDef.PlanningPhaseEnded);

                    EnterSimulationPhase();
                }
            }
        }

        /// <summary>
        /// Steps the simulation on Unity's fixed timestep, but only while the state is Simulation.
        /// </summary>
        private void FixedUpdate()
        {
            // Only run if the match state is in running simulation state
            if (_matchState == MatchState.Simulation)
            {
                // Passes one physics timestep; SimulateTime turns it into the frame count that
                // bounds its loop.
                SimulateTime(FlightModel.GetPhysicsTimestep());
            }
        }

        /// <summary>
        /// Runs up to framesToSimulate frames and stops exactly at the turn's frame budget. At the
        /// budget it marks the turn end, stops gun firing, emits TurnPlaybackFinished, and then
        /// either ends the match or starts AI processing for the next planning phase. Once
        /// _currentTurnFrame reaches _framesPerTurn, later calls do nothing until
        /// EnterSimulationPhase zeroes it.
        /// </summary>
        private void SimulateTime(float totalTime)
        {
            var framesToSimulate = FlightModel.PhysicsFramesForTime(totalTime);

            if (_currentTurnFrame < _framesPerTurn)
            {
                bool terminateSim = false;
                for (int i = 0; i < framesToSimulate; i++)
                {
                    SimulationMaster.RunSimulation();
                    _currentTurnFrame++;

                    if (_currentTurnFrame >= _framesPerTurn)
                    {
                        terminateSim = true;
                        Debug.Log("MatchManager :: has simulated enough frames, should continue to Planning phase.");
                        break;
                    }
                }
                
                if (terminateSim)
                {
                    // Marks the turn boundary in the simulation history before firing flags change
                    // and before the game-over test.
                    SimulationMaster.MarkTurnEnd();

                    // At the end of each Simulation cycle, turn off the firing guns flag so that the planes don't continue to fire
                    foreach (var plane in Airspace.AllPlanes())
                    {
                        // A plane that fired this turn spends one of _shotsRemaining, which stops
                        // at zero, and its guns are switched off.
                        if (plane.ControlInputCommands.FireGuns)
                        {
                            if (plane._shotsRemaining > 0)
                            {
                                plane._shotsRemaining -= 1;
                            }

                            plane.SetFiringGuns(false);
                        }
                    }

                    // Listeners hear TurnPlaybackFinished before the game-over decision is made.
                    EventAggregator.Emit(EventDef.TurnPlaybackFinished);

                    // Game over is tested here at turn end and when review switches to preview, so
                    // a match ends on a turn boundary.
                    bool gameOverCondition = IsGameOver();

                    Debug.Log("MatchManager :: End simulation, check is game over: " + gameOverCondition);

                    if (gameOverCondition)
                    {
                        EndMatch();

                        return;
                    }
                    else
                    {
                        Debug.Log("MatchManager :: End simualtion, start to process AI...");

                        // State stays Simulation while this coroutine waits. The frame counter,
                        // held at its budget, keeps FixedUpdate idle until planning begins.
                        StartCoroutine(WaitForAIThenEnterPlanning());
                    }
                }
            }
        }
        #endregion

        #region Class Logic
        /// <summary>
        /// Counts the planning timer down and emits whole seconds rounded up. For example, 2.3 s
        /// left after subtracting emits 3, and 0.4 s emits 1. When the time drops to 0 or below, it
        /// emits CountdownZero and ends the active local player's phase. The outer check then stops
        /// any further emissions.
        /// </summary>
        public void RunCountdown(float deltaTime)
        {
            if (_secondsRemainingInPhase > 0f)
            {
                _secondsRemainingInPhase -= deltaTime;
                int secondsRoundedUp = Mathf.CeilToInt(_secondsRemainingInPhase);
                if (secondsRoundedUp > 0)
                {
                    EventAggregator.Emit(EventDef.CountdownProgression, secondsRoundedUp);
                }
                else
                {
                    EventAggregator.Emit(EventDef.CountdownZero);
                    EndLocalPlayerPhase();
                }
            }
        }

        /// <summary>
        /// Marks the active local player ready if the state is Planning, then moves selection to
        /// the next local player unless this was the last one. Update later checks whether all
        /// local players are ready.
        /// </summary>
        public void EndLocalPlayerPhase()
        {
            LocalPlayerManager localPlayer = _localPlayers[_activeLocalPlayerIndex];

            if (_matchState == MatchState.Planning)
            {
                localPlayer.MarkReadyToLeavePlanning();
            }
            else
            {
                Debug.Log("Attempting to end local Player phase in " + _matchState + " phase");
            }

            // Move to the next player if we're not the last one
            if (_activeLocalPlayerIndex < _localPlayers.Count - 1)
            {
                SelectNextLocalPlayer();
            }
        }

        /// <summary>
        /// Advances the active index, wraps to 0 past the end, and announces the new player through
        /// PlayerSelected. With 2 local players, index 1 becomes 2 and wraps to 0.
        /// </summary>
        public void SelectNextLocalPlayer()
        {
            ++_activeLocalPlayerIndex;
            if (_activeLocalPlayerIndex >= _localPlayers.Count)
            {
                Debug.Log("Attempted to select local player out of bounds");
                _activeLocalPlayerIndex = 0;
            }

            EventAggregator.Emit(EventDef.PlayerSelected, _localPlayers[_activeLocalPlayerIndex]);
        }

        /// <summary>
        /// Takes effect at the next game-over check rather than immediately.
        /// </summary>
        public void ForceEndMatch()
        {
            _forceEndMatchThisTurn = true;
        }

        /// <summary>
        /// Holds the wings level on the active local player's live planes and turns on
        /// auto-advance. Update then keeps starting turns as soon as bots are calculated, until the
        /// match ends or review clears the flag.
        /// </summary>
        public void LevelWingsAndFinishMatch()
        {
            var livePlanes = _localPlayers[_activeLocalPlayerIndex].MyLivePlanes();
            for (int i = 0; i < livePlanes.Count; i++)
            {
                livePlanes[i].SetWingsLevelOverride(true);
            }

            _state_advanceThroughTurnsAutomatically = true;
        }

        /// <summary>
        /// Puts the state back to Planning after the match so Update accepts review input again,
        /// then opens review.
        /// </summary>
        public void ReviewFinalTurn()
        {
            _matchState = MatchState.Planning;
            UIMaster.SetMatchManagerState(this);
            SwitchAirspaceToReview();
        }

        /// <summary>
        /// End sequence: refresh objective progress, summarize stats, switch to a looping
        /// full-match replay, save results to the squadron store, and show the game-over screen
        /// unless the rules suppress it.
        /// </summary>
        public void EndMatch()
        {
            UpdateObjectives();
            var results = SummarizeStats();
            EnterFullMatchReplay();

            SaveStatsToSquadronManager();

            if (!_rules.IgnoreGameOverScreen)
            {
                ScrambleEngineManager.GameOverUI.EnableScreen(results);
            }
        }

        /// <summary>
        /// Coroutine form of the end sequence with a rewind effect. It shows the completion text,
        /// then scrubs the history from the last frame back toward the first with the vignette
        /// forced on. After that it loops the replay, saves stats and shows the game-over screen.
        /// </summary>
        private IEnumerator EndMatchRunner()
        {
            var results = SummarizeStats();
            EnterFullMatchReplay();

            HistoryScrubber.ForceLooping(false);
            HistoryScrubber.ScrubToEnd();

            // Uses the vignette on the game camera first, then any vignette in the scene. The
            // effect is optional when neither exists.
            var scrubVignette = ScrambleEngineManager.ScrambleCam_Game.GetComponent<ScrubVignette>();
            if (scrubVignette == null)
            {
                scrubVignette = FindObjectOfType<ScrubVignette>();
            }
            if (scrubVignette != null)
            {
                scrubVignette.TriggerEffectOverride = true;
            }

            const float time = 1.6f;

            ScrambleEngineManager.GameOverUI.RunMatchCompleteText(time);

            const float maxRewindTime = 10f;
            yield return new WaitForSeconds(time);
            var timer = 0f;
            float maxFrame = HistoryScrubber.FinalFrameIdx();
            // Rewind length is the replay length at 600 frames per rewind second, capped at 10 s.
            // For example, 3000 frames take 5 s and 9000 frames take 10 s.
            var rewindTime = maxFrame / 600f;
            rewindTime = Mathf.Min(rewindTime, maxRewindTime);
            while (timer < rewindTime)
            {
                float percent = timer / rewindTime;
                // The time step is scaled from 0.7x to 1.3x as the rewind progresses, so the
                // rewind starts slower and finishes faster. The scrub target moves from maxFrame
                // toward 0 as percent rises.
                timer += Time.deltaTime * Mathf.Lerp(.7f, 1.3f, percent);
                yield return null;
                int time2 = (int)Mathf.Lerp(0, maxFrame, 1 - percent);
                // A failed scrub is logged, and the rewind carries on with the next frame.
                try
                {
                    HistoryScrubber.Instance.ScrubToFrameIdx(time2);
                } catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            if (scrubVignette != null)
            {
                scrubVignette.TriggerEffectOverride = false;
            }
            yield return new WaitForSeconds(0.33f);
            HistoryScrubber.ForceLooping(true);

            SaveStatsToSquadronManager();

            if (!_rules.IgnoreGameOverScreen)
            {
                ScrambleEngineManager.GameOverUI.EnableScreen(results);
            }
        }
        /// <summary>
        /// Selects the first local player's first plane, sets the pre-match camera, emits
        /// GameReadyToStart and starts waiting for AI before the first planning phase. If the
        /// selection fails, for example because there is no local player or plane, the error is
        /// logged and the match still starts.
        /// </summary>
        public void RunMatch()
        {
            // Set the selected
            try
            {
                SelectionTargettingController.Instance.SetSelectedObject(ScrambleEngineManager.PlayerModel.LocalPlayers[0].MyPlanes()[0]);
            }
            catch (Exception e)
            {
                Debug.LogError("MatchManager :: Failed to set selected object in RunMatch: " + e);
            }

            ScrambleEngineManager.ScrambleCam_Game.SetControlMode(ControlMode.PreMatch);
            EventAggregator.Emit(EventDef.GameReadyToStart);

            StartCoroutine(WaitForAIThenEnterPlanning());
        }

        /// <summary>
        /// In multiplayer it first waits frame by frame until every player has loaded the airspace.
        /// It then starts AI processing and polls ReadyToEnterPlanning each frame before entering
        /// planning. It runs at match start and after every simulated turn that did not end the
        /// match.
        /// </summary>
        IEnumerator WaitForAIThenEnterPlanning()
        {
            if (IsMultiplayer())
            {
                while (!ScrambleServerManager.Instance.HaveAllPlayersLoadedAirspace())
                {
                    yield return null;
                }
            }

            ScrambleEngineManager.AIManager.StartAIProcessing();

            while (!ScrambleEngineManager.AIManager.ReadyToEnterPlanning)
            {
                Debug.Log("MatchManager :: Waiting for Truth AI to process...");
                yield return null;
            }

            EnterPlanningPhase();
        }        public void EnterPlanningPhase()
        {
            // Turns whole-match retrieval off, prepares every plane, takes the scrubber away, sets
            // the Planning state and resets bot controls. It then switches to preview and selects
            // local player 0 with a fresh countdown. In multiplayer it also clears the sent flag
            // and sends start and deadline ticks. A turn banner appears from the second turn on.
            Debug.Log("MatchManager :: Enter Planning Phase");

            SimulationMaster.SetWholeMatchRetrievel(false);

            // Iterate through airspace aircraft, call Prepare For Planning, 
            foreach (Aircraft plane in Airspace.AllPlanes())
            {
                plane.PrepareForPlanningPhase();
            }

            // The scrubber stays with the user only in review, and EnterReviewMode hands it back.
            HistoryScrubber.RevokeControl();

            _matchState = MatchState.Planning;
            UIMaster.SetMatchManagerState(this);

            for (int i = 0; i < _botPlayers.Count; i++)
            {
                _botPlayers[i].InitializeTurnControls();
            }

            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Preview);

            EventAggregator.Emit(EventDef.PlanningPhaseStarted);
            _activeLocalPlayerIndex = 0;
            // Selection restarts at local player 0 in every planning phase.
            EventAggregator.Emit(EventDef.PlayerSelected, _localPlayers[_activeLocalPlayerIndex]);
            EventAggregator.Emit(EventDef.LocalPlayerEnteredPlanning);

            _secondsRemainingInPhase = _rules.PlanningSeconds;

            if (IsMultiplayer())
            {
                _myControlsSentViaNet = false;
                // The deadline is in DateTime ticks. A PlanningSeconds of 30 adds 30 × 1000 ×
                // 10,000 = 300,000,000 ticks to now. 0 is sent when the countdown is disabled.
                ScrambleServerManager.Instance.SendStartPlanningPhase(
                    DateTime.UtcNow.Ticks,
                    _rules.PlanningSeconds > 0 ? DateTime.UtcNow.Ticks + TimeSpan.TicksPerMillisecond * 1000 * _rules.PlanningSeconds : 0
                );
            }

            // No banner appears on the first turn (index 0); later turns show
            // CurrentTurnIndex_OneBased.
            if (SimulationMaster.CurrentTurnIndex != 0)
            {
                ScrambleEngineManager.ShowBannerMessage(new BannerMessageDefinition()
                {
                    Message = "TURN " + SimulationMaster.CurrentTurnIndex_OneBased + "\nPlanning Phase",
                    MessageShowTime = GameplayParameters.UI_PhaseTransitionMessageTime,
                    WaitForButtonInteraction = false,
                    AllowInput = true,
                });
            }
        }

        /// <summary>
        /// Switches to Simulation with a zeroed frame counter so that FixedUpdate starts stepping.
        /// It also sets the airspace live, logs every live plane's control inputs, and in
        /// multiplayer tells the server that simulation has begun.
        /// </summary>
        public void EnterSimulationPhase()
        {
            Debug.Log("MatchManager :: Enter simulation phase");
            _matchState = MatchState.Simulation;
            UIMaster.SetMatchManagerState(this);
            _currentTurnFrame = 0;

            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Live);
            EventAggregator.Emit(EventDef.TurnPlaybackStarted);

            // The log gets a header such as "-- Turn Inputs: 4 --" followed by one JsonUtility
            // line per live plane's ControlInputCommands.
            List<string> logLines = new List<string>();
            logLines.Add($"-- Turn Inputs: {SimulationMaster.CurrentTurnIndex} --");
            foreach (var plane in Airspace.LivePlanes_CurrentSimFrame())
            {
                string logLine = JsonUtility.ToJson(plane.ControlInputCommands);
                logLines.Add(logLine);
            }
            _myLogger.LogLines(logLines);

            // Notify server to start simulation
            if (this.IsMultiplayer())
            {
                ScrambleServerManager.Instance.SendStartSimulationPhase();
            }
        }

        /// <summary>
        /// Public entry to the same preview switch, including its game-over check, that Update
        /// uses.
        /// </summary>
        public void RequestSwitchAirspaceToPreview()
        {
            SwitchAirspaceToPreview();
        }

        /// <summary>
        /// Leaving review first tests for game over; if the match is over, it goes to EndMatch
        /// instead of preview.
        /// </summary>
        private void SwitchAirspaceToPreview()
        {
            bool gameOverCondition = IsGameOver();
            SimulationMaster.SetWholeMatchRetrievel(false);

            Debug.Log("MatchManager :: Enter Preview, check is game over: " + gameOverCondition);

            if (gameOverCondition)
            {
                Debug.Log("MatchManager :: End Match, Enter full match replay.");
                EndMatch();

                return;
            }

            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Preview);
            HistoryScrubber.RevokeControl();
        }

        /// <summary>
        /// Entering review turns auto-advance off and starts with whole-match retrieval off.
        /// </summary>
        private void SwitchAirspaceToReview()
        {
            _state_advanceThroughTurnsAutomatically = false;
            SimulationMaster.SetWholeMatchRetrievel(false);
            EnterReviewMode();
        }

        /// <summary>
        /// Every review entry ends here: it sets review mode, gives the scrubber to the user at the
        /// end of the history, and emits ReviewStarted. Callers set the whole-match retrieval flag
        /// before calling.
        /// </summary>
        private void EnterReviewMode()
        {
            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Review);
            HistoryScrubber.GiveControl();
            HistoryScrubber.ScrubToEnd();
            
            EventAggregator.Emit(EventDef.ReviewStarted);
        }

        public void RequestEnterReview()
        {
            SwitchAirspaceToReview();
        }

        public void RequestReviewLengthToggle()
        {
            ToggleReviewLength();
        }

        /// <summary>
        /// Flips whole-match retrieval and re-enters review, so the scrubber jumps back to the end
        /// with the new flag applied.
        /// </summary>
        private void ToggleReviewLength()
        {
            SimulationMaster.ToggleWholeMatchRetrieval();
            EnterReviewMode();
        }

        /// <summary>
        /// Sets the Postmatch state, so Update ignores input. It then enables whole-match retrieval
        /// and enters review with forced looping. In multiplayer it notifies clients, and it emits
        /// MatchEnded.
        /// </summary>
        public void EnterFullMatchReplay()
        {
            _matchState = MatchState.Postmatch;
            UIMaster.SetMatchManagerState(this);
            SimulationMaster.SetWholeMatchRetrievel(true);
            EnterReviewMode();

            HistoryScrubber.ForceLooping(true);

            // Notify our clients, we've entered post match phase
            if (IsMultiplayer())
            {
                ScrambleServerManager.Instance.SendStartPostMatch();
            }
            
            EventAggregator.Emit(EventDef.MatchEnded);
        }

        #endregion

        /// <summary>
        /// Handler for DamageDealt, registered in Awake; it appends every item without filtering.
        /// </summary>
        public void LogDamageStats(DamageStatItem statItem)
        {
            _damageStatCatalog.Add(statItem);
        }

        /// <summary>
        /// Scans the catalog newest-first and returns the attacker of the most recent hit on
        /// damagedPlaneID, or -1 if that plane was never hit. With entries A hits 5, then B hits 5,
        /// it returns B.
        /// </summary>
        public int GetIDOfLastDamagingPlane(int damagedPlaneID)
        {
            for (int i = _damageStatCatalog.Count - 1; i >= 0; i--)
            {
                if (_damageStatCatalog[i].DamagedPlaneID == damagedPlaneID)
                {
                    return _damageStatCatalog[i].AttackingPlaneID;
                }
            }

            return -1;
        }

        /// <summary>
        /// The match is over when forced, or when no pilots are in play and either air force has no
        /// unresolved planes. In single-player, outside bot matches, it also ends when the main
        /// player has no unresolved planes and no pilots are in play.
        /// </summary>
        public bool IsGameOver()
        {
            var allPlayers = ScrambleEngineManager.PlayerModel.AllPlayers;
            var mainPlayer = ScrambleEngineManager.PlayerModel.MainPlayer();

            // Example: single-player, the main player has 0 unresolved planes, and no pilots are
            // in play. That is game over even though both air forces still have planes.
            bool modeConditionIsMet = !IsMultiplayer() && mainPlayer.MyUnresolvedPlanes().Count < 1;

            if (ScrambleEngineManager.IsBotMatch())
            {
                modeConditionIsMet = false;
            }

            bool gameOverUnconditional = false;

            bool luftwaffeDefeat = Airspace.Instance()._Luftwaffe.UnresolvedPlanes().Count < 1;
            bool rafDefeat = Airspace.Instance()._RoyalAirForce.UnresolvedPlanes().Count < 1;

            // pilotsAreInPlay is true when BailedPilotMaster reports no pilots in play, so every
            // plane-count condition waits until none remain.
            bool pilotsAreInPlay = BailedPilotMaster.ArePilotsInPlay == false;

            // && binds tighter than ||, so each side-defeat test is paired with the pilot check.
            var modeConditionMet = (modeConditionIsMet && pilotsAreInPlay)
                                    || luftwaffeDefeat && pilotsAreInPlay
                                    || rafDefeat && pilotsAreInPlay;

            var finalCheck = gameOverUnconditional || _forceEndMatchThisTurn;

            return modeConditionMet || finalCheck;
        }

        /// <summary>
        /// Builds the score summary from the final state of every plane and from the whole damage
        /// catalog. A bomber that is no longer HealthyEnoughToContinue counts as disrupted while
        /// alive and as killed otherwise.
        /// </summary>
        public MatchScoreSummary SummarizeStats()
        {
            MatchScoreSummary myStats = new MatchScoreSummary();

            var allPlanes = Airspace.AllPlanes();
            var playerAirforce = PlayerModel.GetPlayerAirforce();

            foreach (var plane in allPlanes)
            {
                // If the plane has lived (haven't take damages and/or bailed)
                if (plane._simStates.EjectionStates.PilotBailed || plane._isEscaped || plane._simStates.PilotStates.Alive)
                {
                    // Player owned plane.
                    if (plane.info.airForce == playerAirforce)
                    {
                        // A pilot counts as surviving if it bailed, escaped or is alive. A bailed
                        // pilot is also counted in the bailed total.
                        myStats.playerPilotsSurvived += 1;

                        if (plane._simStates.EjectionStates.PilotBailed)
                        {
                            myStats.playerPilotsBailed += 1;
                        }
                    }
                    // Enemy Plane
                    else
                    {
                        myStats.enemyPilotsSurvived += 1;

                        if (plane._simStates.EjectionStates.PilotBailed)
                        {
                            myStats.enemyPilotsBailed += 1;
                        }
                    }

                }
                // If the plane is died.
                else if (plane._simStates.PilotStates.Alive == false)
                {
                    // Player owned plane.
                    if (plane.info.airForce == playerAirforce)
                    {
                        // Reached only when no survival condition held, so a pilot death never
                        // overlaps a bail or an escape.
                        myStats.playerPilotDeaths += 1;
                    }
                    // Enemy Plane
                    else
                    {
                        myStats.enemyPilotDeaths += 1;
                    }
                }

                // Get Bomber stats
                if (plane.IsBomber && !plane.HealthyEnoughToContinue())
                {
                    // Player owned plane.
                    if (plane.info.airForce == playerAirforce)
                    {
                        // Diverted
                        if (plane.IsAlive_SimStates) { ++myStats.playerBombersDisrupted; }
                        // Killed
                        else { ++myStats.playerBombersKilled; }
                    }
                    // Enemy Plane
                    else
                    {
                        // Diverted
                        if (plane.IsAlive_SimStates) { ++myStats.enemyBombersDisrupted; }
                        // Killed
                        else { ++myStats.enemyBombersKilled; }
                    }
                }
            }

            // Calculating how much damage has been done by both sides using the damage stat catlog.
            for (int i = 0; i < _damageStatCatalog.Count; i++)
            {
                // Each entry is charged to the attacker's side as damage dealt and to the damaged
                // plane's side as a received total. Both plane IDs are looked up in Airspace and
                // their info is read directly.
                DamageStatItem data = _damageStatCatalog[i];

                Aircraft attackingPlane = Airspace.GetPlaneByID(data.AttackingPlaneID);
                Aircraft damagedPlane = Airspace.GetPlaneByID(data.DamagedPlaneID);

                // Check if the attacking plane is a player plane.
                if (attackingPlane.info.airForce == playerAirforce)
                {
                    myStats.playerDamageDealt += data.DamageAmount;
                }
                else
                {
                    myStats.enemyDamageDealt += data.DamageAmount;
                }

                // Check if the hit plane is a player plane.
                if (damagedPlane.info.airForce == playerAirforce)
                {
                    myStats.enemyDamageReceived += data.DamageAmount;
                }
                else
                {
                    myStats.playerDamageReceived += data.DamageAmount;
                }
            }

            var player = ScrambleEngineManager.PlayerModel.MainPlayer();
            // Aircraft deaths leave out escaped planes: a plane that escaped is not counted even
            // if it is not alive in sim states.
            myStats.playerAircraftDeaths = allPlanes.Where(plane => plane.info.airForce == playerAirforce && (!plane.IsAlive_SimStates && !plane._isEscaped)).Count();
            myStats.enemyAircraftDeaths = allPlanes.Where(plane => plane.info.airForce != playerAirforce && (!plane.IsAlive_SimStates && !plane._isEscaped)).Count();
            var playerBomberNumber = allPlanes.Where(plane => plane.IsBomber && plane.info.airForce == playerAirforce).Count();
            myStats.playerBomberNumber = playerBomberNumber;
            var enemyBomberNumber = allPlanes.Where(plane => plane.IsBomber && plane.info.airForce != playerAirforce).Count();
            myStats.enemyBomberNumber = enemyBomberNumber;
            var playerFighterNumber = allPlanes.Where(plane => !plane.IsBomber && plane.info.airForce == playerAirforce).Count();
            myStats.playerFighterNumber = playerFighterNumber;
            var enemyFighterNumber = allPlanes.Where(plane => !plane.IsBomber && plane.info.airForce != playerAirforce).Count();
            myStats.enemyFighterNumber = enemyFighterNumber;
            // These derived counts use fighters only. With 4 player fighters, 1 pilot death and 2
            // aircraft deaths, playerBequeathableToCampaign is 3 and the local
            // playerPilotsSurvived is 2, which is stored as playerAircraftSurvived.
            var playerBequeathableToCampaign = playerFighterNumber - myStats.playerPilotDeaths;
            var playerPilotsSurvived = playerFighterNumber - myStats.playerAircraftDeaths;
            var enemyPilotsSurvived = enemyFighterNumber - myStats.enemyAircraftDeaths;
            myStats.playerAircraftSurvived = playerPilotsSurvived;
            myStats.enemyAircraftSurvived = enemyPilotsSurvived;

            myStats.enemyEscapedCount = allPlanes.Where(plane => plane.info.airForce != playerAirforce && plane._isEscaped).Count();
            // Damaged survivors are escaped or alive planes with at least one component whose
            // status is not Healthy.
            myStats.enemyDamagedButSurvivedCount = allPlanes.Where(plane => plane.info.airForce != playerAirforce && (plane._isEscaped || plane.IsAlive_SimStates) && plane._simStates.DamageStates.ComponentStates.Where(component => component.Status != DamageStatus.Healthy).Count() > 0).Count();

            myStats.playerEscapedCount = allPlanes.Where(plane => plane.info.airForce == playerAirforce && plane._isEscaped).Count();
            myStats.playerDamagedButSurvivedCount = allPlanes.Where(plane => plane.info.airForce == playerAirforce && (plane._isEscaped || plane.IsAlive_SimStates) && plane._simStates.DamageStates.ComponentStates.Where(component => component.Status != DamageStatus.Healthy).Count() > 0).Count();

            // Example ceiling: 2 enemy bombers, 3 enemy fighters and 4 player fighters give 2×30 +
            // 3×20 + (20+10)×4 = 240.
            myStats.maxPoints = enemyBomberNumber * MatchScoreSummary.POINTS_PER_DEAD_ENEMY_BOMBER
                + enemyFighterNumber * MatchScoreSummary.POINTS_PER_DEAD_ENEMY_FIGHTER
                + (MatchScoreSummary.POINTS_PER_LIVE_PILOT + MatchScoreSummary.POINTS_PER_LIVE_AIRCRAFT) * playerFighterNumber;

            // Continuing the example: 1 enemy bomber disrupted, 3 enemy aircraft deaths, 1 player
            // pilot death, 2 player aircraft deaths and no damaged survivors give 10 + 60 − 40 −
            // 40 + 2×10 + 3×20 = 70.
            myStats.achievedPoints = myStats.enemyBombersDisrupted * MatchScoreSummary.POINTS_PER_DIVERTED_ENEMY_BOMBER
                + myStats.enemyAircraftDeaths * MatchScoreSummary.POINTS_PER_DEAD_ENEMY_FIGHTER
                + myStats.playerPilotDeaths * MatchScoreSummary.POINTS_PER_DEAD_PILOT
                + myStats.playerAircraftDeaths * MatchScoreSummary.POINTS_PER_DEAD_AIRCRAFT
                + playerPilotsSurvived * MatchScoreSummary.POINTS_PER_LIVE_AIRCRAFT
                + playerBequeathableToCampaign * MatchScoreSummary.POINTS_PER_LIVE_PILOT
                + myStats.enemyDamagedButSurvivedCount * MatchScoreSummary.POINTS_PER_DAMAGED_ENEMY_FIGHTER
                + myStats.playerDamagedButSurvivedCount * MatchScoreSummary.POINTS_PER_DAMAGED_FIGHTER;

            return myStats;
        }

        /// <summary>
        /// Writes match results into persistent squadron data and saves it to disk. First come
        /// per-section pilot stamina, kills, deaths and sorties, then damage status for dead
        /// aircraft. Squadron-leader matches add a saved replay, stamina deductions and a
        /// DogfightResult for the pilot management menu.
        /// </summary>
        public void SaveStatsToSquadronManager()
        {
            // The squadron manager should already exist by the time this match ends
            var sections = Airspace.AllSections();
            var pilotBattleResults = new List<PilotBattleResult>();

            for (int i = 0; i < sections.Count; ++i)
            {
                // Sections whose squadron is not found in the SquadronManager are skipped
                // entirely.
                SquadronData squadron = PersistentSingleton<SquadronManager>.Instance.GetSquadronByID(sections[i]._SquadronID);

                if (squadron != null)
                {
                    var planes = sections[i]._Planes;
                    // Write some pilot data
                    for (int j = 0; j < planes.Count; ++j)
                    {
                        CampaignPilotToken token = squadron.GetPilotByID(planes[j]._pilot.ID);

                        if (token != null)
                        {
                            // Deduct finished match player stamina, tiredness counts against player (0.0-1.0), convert to 0-100.
                            token._stamina = planes[j]._simStates.PilotStates.Stamina * 100;

                            // The stamina written just above is on a 0–100 scale, so a sim stamina
                            // of 0.65 becomes 65. This match's kills are added to the pilot's
                            // running total.
                            token._associatedPilot.Stats.Kills += planes[j]._simStates.PilotStates.KillsThisMatch;

                            if (planes[j]._simStates.PilotStates.Alive == false)
                            {
                                token.SetPilotDead();
                            }
                        }

                        // The sortie is credited through the pilot token of the aircraft found by
                        // serial number, not through the token looked up above.
                        if (squadron.GetAircraftByID(planes[j].info.aircraftSerialNo) != null)
                        {
                            squadron.GetAircraftByID(planes[j].info.aircraftSerialNo).pilotToken._associatedPilot.Stats.Sorties += 1;
                        }
                        else
                        {
                            Debug.LogError("Squadron with ID " + squadron.SquadronID + " found in Squadron Manager but couldn't find aircraft with ID " + planes[j].info.aircraftSerialNo + " inside that squadron");
                        }
                    }
                }
            }

            // Now do aircraft data
            var allPlanes = Airspace.AllPlanes();
            for (int i = 0; i < allPlanes.Count; ++i)
            {
                // Each aircraft that is dead in sim states gets ChangeStatusBasedOnDamage with
                // float.MaxValue, the largest float, in its owning squadron.
                if (allPlanes[i].IsAlive_SimStates == false)
                {
                    SquadronData squad = PersistentSingleton<SquadronManager>.Instance.GetSquadronByID(allPlanes[i].info.squadronID);

                    if (squad != null)
                    {
                        SquadronAircraftData aircraft = squad.GetAircraftByID(allPlanes[i].info.aircraftSerialNo);

                        if (aircraft != null && aircraft != null)
                        {
                            aircraft.ChangeStatusBasedOnDamage(float.MaxValue);
                        }
                    }
                }
            }

            // Everything from here to the disk save below applies to squadron-leader matches only.
            if (SquadronLeaderManager.Instance.IsSQLMatch)
            {
                SquadronLeaderManager.Instance.SetFinishedSQLMatch();

                // Saving replay
                int dayNumber = SquadronLeaderManager.Instance.SQLData.DayCounter;
                int timeSlot = SquadronLeaderManager.Instance.SQLData.TimeSlot;
                // The replay is named from day and time slot: day 3, slot 2 gives "Day_3 time_2".
                string replayName = $"Day_{dayNumber} time_{timeSlot}";
                ReplayDefinition replayDef = ReplayManager.Instance.SaveReplay(replayName, SimulationMaster.CurrentTurnIndex);
               
                for (int j = 0; j < Airspace.PlayerAircraft().Count; j++)
                {
                    // Lowers the 0–100 stamina written earlier by the per-mission deduction. Each
                    // player pilot must exist in the current squadron, since the lookup result is
                    // used directly.
                    PersistentSingleton<SquadronManager>.Instance.CurrentSquadron
                       .GetPilotByID(Airspace.PlayerAircraft()[j]._pilot.ID)._stamina -= SquadronLeaderManager.Instance.SQLData.Parameters.PerMissionStaminaDeduction;

                    // The aircraft counts as damaged when any component is Hurt or Destroyed.
                    bool damagedAircraft = false;

                    for (int k = 0; k < Airspace.PlayerAircraft()[j].CurrentDamageState().ComponentStates.Length; k++)
                    {
                        if (Airspace.PlayerAircraft()[j].CurrentDamageState().ComponentStates[k].Status == DamageStatus.Hurt
                            || Airspace.PlayerAircraft()[j].CurrentDamageState().ComponentStates[k].Status == DamageStatus.Destroyed)
                        {
                            damagedAircraft = true;
                        }
                    }

                    // A bailed pilot or a damaged aircraft costs a flat 50 health; otherwise the
                    // loss is 0.
                    float playerHealthLoss = 0;
                    if ((Airspace.PlayerAircraft()[j]._simStates.GetPilotInPlay == InPlayMode.Bailed) || damagedAircraft)
                    {
                        playerHealthLoss = 50;
                    }

                    // DamagedAircraftCount is the number of keys in the stat tracker's
                    // damage-dealt dictionary for this aircraft. MaxBullets reads the first
                    // weapon's clip size, so each player aircraft needs at least one weapon.
                    var battleResult = new PilotBattleResult()
                    {
                        Kills = Airspace.PlayerAircraft()[j]._simStates.PilotStates.KillsThisMatch,
                        InPlayMode = Airspace.PlayerAircraft()[j]._simStates.GetPilotInPlay,
                        pilotID = Airspace.PlayerAircraft()[j]._pilot.ID,

                        DamageDealt = ScrambleEngineManager.StatTracker.GetTotalDamageDoneByAircraft(Airspace.PlayerAircraft()[j].info.AirspaceID),
                        DamageReceived = ScrambleEngineManager.StatTracker.GetTotalDamageReceivedByAircraft(Airspace.PlayerAircraft()[j].info.AirspaceID),
                        PilotLostHealth = playerHealthLoss,
                        DamagedAircraftCount = ScrambleEngineManager.StatTracker.GetDamageDealtDictionary(Airspace.PlayerAircraft()[j].info.AirspaceID).Keys.Count,
                        RemainingBullets = Airspace.PlayerAircraft()[j].AmmoRemaining(),
                        MaxBullets = Airspace.PlayerAircraft()[j].Weapons[0].Definition.ClipSize,
                    };

                    pilotBattleResults.Add(battleResult);
                }

                PilotBattleResults resultsContainer = new PilotBattleResults();
                resultsContainer.BattleResultsList = pilotBattleResults;

                var enemyPlanes = Airspace.EnemyAircraft();
                int enemyDeadAircraft = 0;
                int enemyEscapedAircraft = 0;

                // Casualties per side count both bailed and destroyed pilots; other in-play modes
                // add nothing. Bailed pilots are tallied as escaped.
                for (int j = 0; j < enemyPlanes.Count; j++)
                {
                    switch (enemyPlanes[j]._simStates.GetPilotInPlay)
                    {
                        case InPlayMode.Bailed:
                            enemyEscapedAircraft += 1;
                            break;
                        case InPlayMode.Destroyed:
                            enemyDeadAircraft += 1;
                            break;
                        default:
                            break;
                    }
                }

                var playerPlanes = Airspace.PlayerAircraft();
                int playerDeadAircraft = 0;
                int playerEscapedAircraft = 0;

                for (int j = 0; j < playerPlanes.Count; j++)
                {
                    switch (playerPlanes[j]._simStates.GetPilotInPlay)
                    {
                        case InPlayMode.Bailed:
                            playerEscapedAircraft += 1;
                            break;
                        case InPlayMode.Destroyed:
                            playerDeadAircraft += 1;
                            break;
                        default:
                            break;
                    }
                }

                PilotManagementMenu.SetResult(new DogfightResult()
                {
                    EnemySideCasualties = enemyEscapedAircraft + enemyDeadAircraft,
                    PlayerSideCasualties = playerEscapedAircraft + playerDeadAircraft,

                    MatchTurnsDuration = SimulationMaster.CurrentTurnIndex,
                    PilotBattleResults = resultsContainer,

                }, replayDef);
            }

            // Runs for every match, whether or not it is a squadron-leader match.
            DataManager.SaveSquadronsToDisk(PersistentSingleton<SquadronManager>.Instance.Squadrons);
        }

        /// <summary>
        /// Counts, per section, the planes that are not alive in sim states. RoyalAirForce sections
        /// go to player casualties, Luftwaffe sections to enemy casualties, and other air forces
        /// are ignored. The player wins only with strictly fewer casualties, so a 2 against 2
        /// result is a loss.
        /// </summary>
        private static void SaveResultToFile()
        {
            var sections = Airspace.AllSections();

            DogfightResultFileData data = new DogfightResultFileData();
            data.PlayerSideCasualties = new List<int>();
            data.EnemySideCasualties = new List<int>();

            int playerSideCasualties = 0;
            int luftwaffeSideCasualties = 0;
            for (int i = 0; i < sections.Count; ++i)
            {
                int casualties = 0;
                // Write some aircraft data
                for (int j = 0; j < sections[i]._Planes.Count; ++j)
                {
                    if (sections[i]._Planes[j].IsAlive_SimStates == false)
                    {
                        ++casualties;
                    }
                }

                if (sections[i]._AirForce == AirForceType.RoyalAirForce)
                {
                    data.PlayerSideCasualties.Add(casualties);
                    playerSideCasualties += casualties;
                }
                else
                {
                    if (sections[i]._AirForce == AirForceType.Luftwaffe)
                    {
                        luftwaffeSideCasualties += casualties;
                        data.EnemySideCasualties.Add(casualties);
                    }
                }
            }

            data.playerWins = playerSideCasualties < luftwaffeSideCasualties;
            DataManager.SaveMatchResultToFile(data);
        }

        /// <summary>
        /// True only when a server manager exists and reports a multiplayer match. Every network
        /// send in this class depends on it.
        /// </summary>
        public bool IsMultiplayer()
        {
            return ScrambleServerManager.Instance != null && ScrambleServerManager.Instance.IsInMultiplayerMatch();
        }
    }
}
