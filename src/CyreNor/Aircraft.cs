/*
 * Keeps one aircraft's whole simulated condition and turns it into AircraftGameplayStates
 * snapshots: flight physics, damage per component, pilot stamina and consciousness, the ejection
 * timers, control commands and the events logged each frame. The simulation loop drives it from
 * outside. Controls are set during planning and clamped against the previous turn's values, then
 * each frame the pilot, ejection, stress and damage steps run, and LogState records a snapshot and
 * clears the per-frame event lists. Every method that changes state rebuilds _simStates, so
 * readers of that property always see current values. Display runs separately: AlignToStates
 * copies a snapshot into _visibleStates, moves the transform, writes that snapshot's damage back
 * onto the components and refreshes engine audio. RenderArt and review scrubbing then work only
 * from the visible snapshot and the stored turn history, while AI steering helpers and FMOD engine
 * parameters read the same states.
 */
using Crest;
using FMODUnity;
using FMOD;
using CyreNor.AISystem;
using CyreNor.Events;
using CyreNor.Options;
using CyreNor.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Holds two parallel views of the aircraft: _simStates, rebuilt from private fields by
    /// UpdateSimGameplayStates after nearly every change, and _visibleStates, written only by
    /// AlignToStates and used by transform, art and audio. Rendering can therefore show an older
    /// frame during review, but because AlignToStates also pushes that frame's damage states into
    /// the components, a scrub changes what GetSimState returns on every component until the
    /// simulation sets them again.
    /// </summary>
    public class Aircraft : MonoBehaviour , UI_Iface
    {
        [Header("Debug Overrides")]
        [SerializeField] private bool _override_DisableGuns = false;
        /// <summary>
        /// Bombers take their spawn speed from GameplayParameters.Aircraft_BomberAirspeedRatio in
        /// TransformToPhysicsStates, and AssessBuffConstraints counts them separately when they are
        /// within range.
        /// </summary>
        [SerializeField] private bool _isBomber = false;
        [SerializeField] private Transform _historyLineFrontTransform = null;
        [SerializeField] private Transform _historyLineBackTransform = null;
        public AircraftData info;
        /// <summary>
        /// Result of the most recent AssessBuffConstraints call; UpdateSimGameplayStates copies it
        /// into every snapshot, so snapshots built between assessments carry the older result.
        /// </summary>
        private BuffConstraintsState _buffConstraintStates = new BuffConstraintsState();
        /// <summary>
        /// Spawn airspeed expressed as a ratio for FlightModel.RatioToAirspeed;
        /// TransformToPhysicsStates ignores it when the aircraft is a bomber.
        /// </summary>
        public float _InitialForwardSpeedRatio = 1.0f;
        public PilotData _pilot;
        [SerializeField] AutoPilotTuning _autopilotTuning = null;
        /// <summary>
        /// When true, MyPerformanceMods returns _performancModOverrides and the trait-derived mods
        /// are computed but not used for physics.
        /// </summary>
        public bool _usePerformanceModOverrides = false;
        public AircraftPerformanceMods _performancModOverrides = new AircraftPerformanceMods();
        /// <summary>
        /// Overwritten by EvaluatePerformanceModsViaPilotTraits, which runs on every read of
        /// GetControlLimits, so it reflects whichever traits held at the last limit check.
        /// </summary>
        private AircraftPerformanceMods _pilotTraitPerformanceMods = new AircraftPerformanceMods();
        /// <summary>
        /// Largest absolute value allowed for pitch, roll, yaw, turn and climb commands; set to 1
        /// minus the trait authority reduction, which is clamped to 0..0.9, so it always lies
        /// between 0.1 and 1.
        /// </summary>
        private float _controlAuthorityMaxValue = 1f;
        public object ControlsLock = new object();
        public AircraftDefinitionObject _aircraftDefinitionObject;
        protected AircraftPhysicsStates _physicsStates;
        public List<FailureDebrisDefinition> _FailureDebrisDefinitions;
        public List<Gun> Weapons = new List<Gun>();
        public List<DamageComponentArt> ArtToDamage = new List<DamageComponentArt>();
        public bool IsBomber { get => _isBomber; set { _isBomber = value; } }
        public Transform HistoryLineFrontTransform { get => _historyLineFrontTransform; }
        public Transform HistoryLineBackTransform { get => _historyLineBackTransform; }
        public bool _hiding { get; protected set; }
        /// <summary>
        /// Falls back to the library default personality on the first read with nothing assigned
        /// and stores it, so later reads return that same object until the setter replaces it.
        /// </summary>
        public AutoPilotTuning AutoPilotPersonality
        {
            get
            {
                if (_autopilotTuning != null)
                {
                    return _autopilotTuning;
                }
                _autopilotTuning = PrefabLibrary.DefaultAutoPilotPersonality();
                return _autopilotTuning;
            }

            set { _autopilotTuning = value; }
        }
        /// <summary>
        /// Reads through info.section, so a section must be assigned before this is used.
        /// </summary>
        public PlayerManager MyPlayer { get { return info.section._ControllingPlayer; } }
        /// <summary>
        /// Turn (x) and climb (y) pair last accepted by TrySetTurnClimbCommands, already clamped to
        /// the per-turn limits or zeroed while the pilot is passed out.
        /// </summary>
        private Vector2 _turnClimbCommands;
        /// <summary>
        /// Subtracted from the base per-turn control change of 2 in GetMaxControlDeltaAllowed; set
        /// from pilot traits and clamped to 0..1.8.
        /// </summary>
        private float _controlDeltaReductionPerTurn = 0f;
        /// <summary>
        /// True when any control limit applied this evaluation came from a trait that is not
        /// AlwaysActive; passed out through ControlSurfaceLimits.SituationalLimitActive.
        /// </summary>
        private bool _situationalControlReductionActive = false;

        private ControlInputs _controlInputCommands;

        public Vector2 TurnClimbCommands { get => _turnClimbCommands; }
        public ControlInputs ControlInputCommands { get => _controlInputCommands; }
        /// <summary>
        /// Copy of the commands taken in Awake and in PrepareForPlanningPhase; GetControlLimits
        /// centres the allowed pitch, roll and yaw ranges on these values.
        /// </summary>
        public ControlInputs PrevControlInputs { get; private set; }
        /// <summary>
        /// Turn/climb counterpart of PrevControlInputs, captured in PrepareForPlanningPhase;
        /// centres the allowed turn and climb ranges.
        /// </summary>
        public Vector2 PrevTurnClimbCommands { get; private set; }

        /// <summary>
        /// Raised by SetControlInputCommands and SetFiringGuns after each change, with this
        /// aircraft and the new commands.
        /// </summary>
        public Action<Aircraft , ControlInputs> ControlInputCommandsUpdated;

        /// <summary>
        /// Turn frame index written by MarkDestroyed on its first call only; later calls keep the
        /// first value.
        /// </summary>
        public int frameDestroyed;
        public AircraftSilhouette SilouettePrefab;
        public DamageBody _damageBody;
        /// <summary>
        /// FiringGuns needs this above zero; this class reads it but never changes it.
        /// </summary>
        public int _shotsRemaining;
        private Aircraft _enemyPlaneOfInterest = null;
        public GameObject DebrisArtHeirarchy;
        public GameObject HealthyArtHeirarchy;
        [SerializeField] private GameObject _cockpitArtHierarchy;
        [SerializeField] private GameObject _pilotArtHierarchy;
        public Ghost GhostPrefab;
        [SerializeField] MeshRenderer[] rends;
        [SerializeField] OutlineToggler outline;
        [SerializeField] private PhysicsStateIndicator physicsStateIndicator;
        public MeshFilter fuselageRenderer;

        public IDPanelGenerator iDPanelGenerator;

        /// <summary>
        /// Set by KillAircraft and cleared by SpawnDebris, marking that wreckage is pending for
        /// this aircraft.
        /// </summary>
        public bool _markForDebrisSpawn { get; protected set; } = false;

        public Aircraft MyTarget
        {
            get
            {
                return _enemyPlaneOfInterest;
            }
        }

        public bool ForceTargetLock = false;
        public bool Debug_LockedOnTarget = false;

        /// <summary>
        /// Looked up through FlightPathManager on every read rather than cached; it can be null,
        /// which SetSimPhysicsState checks before resetting the path.
        /// </summary>
        public Ghost GhostObject
        {
            get
            {
                return ScrambleEngineManager.FlightPathManager.GetGhostObject(this);
            }
        }

        public OutlineToggler OutlineToggler { get => outline; }
        /// <summary>
        /// Per-frame flags cleared by PrepForSimulationFrame; _fullyDestroyed and _isEscaped are
        /// never cleared in this class once set.
        /// </summary>
        public bool _damagedThisFrame { get; protected set; }
        public bool _diedThisFrame { get; protected set; }
        public bool _fullyDestroyed { get; protected set; }
        public bool _isEscaped { get; protected set; }

        /// <summary>
        /// Uses a fixed 15 degree half-angle between the aerodynamic forward vector and the line to
        /// the target, independent of the autopilot personality, and writes the result into
        /// Debug_LockedOnTarget on every read, so reading it has a side effect.
        /// </summary>
        public bool TargetInFireCone
        {
            get
            {
                bool targetInCone = false;
                if (_enemyPlaneOfInterest != null)
                {
                    var enemyPos = _enemyPlaneOfInterest._simStates.PhysicsStates.Position;
                    var ourPos = _simStates.PhysicsStates.Position;
                    var currToEnemy = enemyPos - ourPos;

                    var ourForward = _simStates.PhysicsStates.Forward_Aero();
                    targetInCone = Mathf.Abs(Vector3.Angle(ourForward , currToEnemy)) < 15;
                }

                Debug_LockedOnTarget = targetInCone;
                return targetInCone;
            }
        }


        /// <summary>
        /// True when the target sits inside the personality's targeting cone and either both
        /// velocity vectors point roughly the same way or the target is almost stopped. The dot
        /// product uses raw velocities, so the threshold scales with both speeds; a squared speed
        /// under 30 means under about 5.5 units per second.
        /// </summary>
        public bool OnTargetTail
        {
            get
            {
                bool fullyOnTail = false;
                if (_enemyPlaneOfInterest != null)
                {
                    var enemyPhysics = _enemyPlaneOfInterest._simStates.PhysicsStates;
                    var ourPhysics = _simStates.PhysicsStates;

                    var currToEnemy = enemyPhysics.Position - ourPhysics.Position;
                    bool withinTargetingCone = Mathf.Abs(Vector3.Angle(ourPhysics.Forward_Aero() , currToEnemy)) < AutoPilotPersonality.AP_TargetingConeHalfAngle;
                    bool followingMeClosely = Vector3.Dot(ourPhysics.Velocity , enemyPhysics.Velocity) >
                                                             AutoPilotPersonality.AP_ChasingVelocityDotThreshold;
                    bool theyAreSlow = enemyPhysics.Velocity.sqrMagnitude < 30;

                    fullyOnTail = withinTargetingCone && (followingMeClosely || theyAreSlow);
                }
                return fullyOnTail;
            }
        }

        /// <summary>
        /// Reads only the first weapon's bullet definition; with an empty Weapons list or a null
        /// first slot it returns 1.
        /// </summary>
        public float BulletSpeed
        {
            get
            {
                float bulletSpeed = 1.0f;
                if (Weapons.Count > 0 && Weapons[0] != null)
                {
                    bulletSpeed = FlightModel.RatioToAirspeed(Weapons[0].BulletDefinition.InitialAirspeedRatio);
                }
                return bulletSpeed;
            }
        }

        /// <summary>
        /// Squadron and section IDs joined by a single space; HandleGameObjectName builds the
        /// GameObject name from it.
        /// </summary>
        public string NameForDisplay()
        {
            return info.squadronID + " " + info.sectionID;
        }

        public AircraftDefinition AircraftDefinition()
        {
            return _aircraftDefinitionObject.data;
        }

        public List<DamageComponent> _damageableComponents { get; protected set; }
        /// <summary>
        /// Returns the index of the first component with the given part type, or -1 when none
        /// matches; these indices match DamageStates.ComponentStates because both come from the
        /// same definition order.
        /// </summary>
        public int GetPartIdx(DamagePartType partType)
        {
            int retVal = -1;
            for (int i = 0; i < _damageableComponents.Count ; i++)
            {
                if (_damageableComponents[i]._definition.PartType == partType)
                {
                    retVal = i;
                    break;
                }
            }
            return retVal;
        }

        #region Sim States

        /// <summary>
        /// Snapshot currently shown on screen; only AlignToStates writes it.
        /// </summary>
        public AircraftGameplayStates _visibleStates { get; protected set; }

        /// <summary>
        /// Live simulation snapshot, replaced wholesale by each UpdateSimGameplayStates call.
        /// </summary>
        public AircraftGameplayStates _simStates { get; protected set; }

        /// <summary>
        /// Turn history used in review; starts empty in Awake and is filled when Review mode asks
        /// Airspace for it.
        /// </summary>
        public AircraftGameplayStates[] _gameplayStateHistory { get; protected set; }

        #endregion

        public PaletteData MyPalette
        {
            get
            {
                return _myPalette;
            }
        }

        /// <summary>
        /// Called from Start and from the palette manager's refresh callback, so the colours follow
        /// the section's palette whenever palettes are refreshed.
        /// </summary>
        public void RefreshColorPalette()
        {
            _myPalette = PaletteManagerSO.GetPaletteViaAirSection(info.section);
        }

        private void OnDrawGizmos()
        {
            //draw only from the editor camera
            if (Camera.current != Camera.main) { return; }

            // Draws a 1 x 1 x 2 wire box at the canopy spawn pose, built from the same local
            // offset and Euler angles IntegrateEjection uses when it spawns the canopy debris.
            if (_spawnCanopyOnPilotEject)
            {
                Gizmos.matrix = Matrix4x4.TRS(transform.TransformPoint(_canopySpawnPosition_Local), transform.rotation * Quaternion.Euler(_canopySpawnEulerAngles_Local), Vector3.one);
                Gizmos.color = Color.black;
                Gizmos.DrawWireCube(Vector3.zero, new Vector3(1.0f, 1.0f, 2.0f));
            }
        }

        private void Awake()
        {
            _gameplayStateHistory = new AircraftGameplayStates[0];

            // Components have to exist before CacheMeshData and InitializeStates, because
            // InitializeStates calls TransformToPhysicsStates, which walks _damageableComponents
            // through CumulativeDamageModification. One component is made per definition in
            // definition order, and that order is what every component index in this class refers
            // to.
            _damageableComponents = new List<DamageComponent>();
            foreach (var def in _aircraftDefinitionObject.data.DamageableComponentDefs)
            {
                var comp = new DamageComponent(def);
                comp.AttachToAircraft(this);
                _damageableComponents.Add(comp);
            }

            // Replaces any serialized renderer and outline references with what is found under
            // this object.
            rends = GetComponentsInChildren<MeshRenderer>();
            outline = GetComponentInChildren<OutlineToggler>();

            CacheMeshData();
            // At each planning phase start the current target is remembered, so
            // CheckTargetIsSameAsLastTurn can compare against it on the next turn.
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, MarkLastTurnTarget);

            // Neutral surfaces at full throttle, copied into PrevControlInputs so the first
            // planning limits are centred on zero.
            _controlInputCommands.Pitch = 0.0f;
            _controlInputCommands.Yaw = 0.0f;
            _controlInputCommands.Roll = 0.0f;
            _controlInputCommands.Throttle = 1.0f;
            PrevControlInputs = _controlInputCommands;

            // InitializeStates builds the first snapshot from the transform, HandleID fills the
            // serial, pilot name and ID texture, and the plane is then aligned for whatever mode
            // the airspace is in.
            InitializeStates();
            HandleID();
            SetAirspaceMode(Airspace.GetMode());
        }

        private void Start()
        {
            PaletteManagerSO.SubscribeToRefresh(RefreshColorPalette);
            RefreshColorPalette();

            // Going through TrySetTurnClimbCommands means the first turn/climb commands are
            // already clamped and converted to pitch, roll and yaw.
            ResetTurnClimb();

            float fmodNoiseThreshold = FmodMasterController.RandomNoiseThreshold;

            if (CenterEngineFmodEmitter != null)
            {
                // Each engine gets a fixed load multiplier between 1 minus the threshold and 1;
                // with a threshold of 0.2 it lands between 0.8 and 1.0. The emitter's position is
                // stored in the aircraft's local frame so SetFMODParams can place it later.
                _centerEngineRandomNoise = 1.0f - UnityEngine.Random.Range(0.0f, fmodNoiseThreshold);
                _centerEngine_localPosOffset = transform.InverseTransformPoint(CenterEngineFmodEmitter.transform.position);
            }
            if (RightEngineFmodEmitter != null)
            {
                _rightEngineRandomNoise = 1.0f - UnityEngine.Random.Range(0.0f, fmodNoiseThreshold);
                _rightEngine_localPosOffset = transform.InverseTransformPoint(RightEngineFmodEmitter.transform.position);
            }
            if (LeftEngineFmodEmitter != null)
            {
                _leftEngineRandomNoise = 1.0f - UnityEngine.Random.Range(0.0f, fmodNoiseThreshold);
                _leftEngine_localPosOffset = transform.InverseTransformPoint(LeftEngineFmodEmitter.transform.position);
            }

            // Airspace registration comes before picking a target, since CycleEnemyTarget chooses
            // from planes Airspace holds; the damage body is tagged with this aircraft's airspace
            // ID so hits can be traced back.
            Airspace.RegisterPlane(this);
            _damageBody.SetParentID(info.AirspaceID);
            // Removing the handler before adding it means HandleDamageType stays subscribed only
            // once even if this runs again on the same damage body.
            _damageBody.BitDamagedEvent -= HandleDamageType;
            _damageBody.BitDamagedEvent += HandleDamageType;
            // Mode alignment runs again here, after registration, in addition to the call in
            // Awake.
            SetAirspaceMode(Airspace.GetMode());
            SetMyTarget(Airspace.CycleEnemyTarget(this , false));
        }

        public void HandleGameObjectName()
        {
            var airForceString = info.airForce.ToString();
            var aircraftNameForDisplay = NameForDisplay();
            // Produces names in the form airforce_squadronID sectionID from the air force enum
            // text and NameForDisplay.
            var name = airForceString + "_" + aircraftNameForDisplay;

            gameObject.name = name;
        }


        /// <summary>
        /// Keeps the commands' EnemyPlaneID in step with the chosen target, using -1 for none, so
        /// recorded control inputs carry which enemy was targeted.
        /// </summary>
        public void SetMyTarget(Aircraft enemyAircraft)
        {
            _enemyPlaneOfInterest = enemyAircraft;
            if (_enemyPlaneOfInterest != null)
            {
                _controlInputCommands.EnemyPlaneID = _enemyPlaneOfInterest.info.AirspaceID;
            }
            else
            {
                _controlInputCommands.EnemyPlaneID = -1;
            }
        }

        private void Update()
        {
            // When the FMOD controller asks for it, engine audio is refreshed every rendered
            // frame; otherwise it only updates inside AlignToStates.
            if (FmodMasterController.UpdateEnginesEveryFrame)
            {
                SetFMODParams();
            }
        }

        private void LateUpdate()
        {
            // Art is switched from _visibleStates after all Update work for the frame has run.
            RenderArt();
        }

        public bool IsUnresolved_SimStates
        {
            get { return _simStates.IsUnresolved; }
        }

        public bool IsAlive_SimStates
        {
            get { return (_simStates.IsControlled); }
        }

        public bool IsAlive_VisibleStates
        {
            get { return (_visibleStates.IsControlled); }
        }

        /// <summary>
        /// During review, entry 0 of the loaded history is the first recorded state of the replayed
        /// turn; with no history loaded it falls back to the live sim state.
        /// </summary>
        public bool IsAlive_InReview
        {
            get
            {
                bool isAlive = _simStates.IsControlled;
                if (_gameplayStateHistory.Length > 0)
                {
                    isAlive = _gameplayStateHistory[0].IsControlled;
                }
                return isAlive;
            }
        }

        /// <summary>
        /// The snapshot is built before the per-frame lists are cleared; BuildSimEventStructure
        /// copies those lists into new ones, so the Clear calls do not empty the returned snapshot.
        /// </summary>
        public AircraftGameplayStates LogState()
        {
            AircraftGameplayStates _states = UpdateSimGameplayStates();
            PrepForSimulationFrame();
            return _states;
        }

        /// <summary>
        /// Stays set until the next AssessBuffConstraints reads and clears it.
        /// </summary>
        public void MarkUnderFire()
        {
            _isUnderFire = true;
        }

        private bool CheckTargetIsSameAsLastTurn()
        {
            // True only when the current turn index is one past the last full turn and the target
            // object matches the one stored at the last planning phase start; for example last
            // full turn 4, current turn 5 and the same target gives true, while turn 6 gives
            // false.
            var cameFromPlanningPhase = SimulationMaster.CurrentTurnIndex == SimulationMaster.LastFullTurnInfo().TurnIndex + 1;
            var sameTarget = _lastTurnTarget == _enemyPlaneOfInterest;
            return cameFromPlanningPhase && sameTarget;
        }

        private void MarkLastTurnTarget()
        {
            _lastTurnTarget = _enemyPlaneOfInterest;
        }

        private bool _isUnderFire = false;
        private Aircraft _lastTurnTarget = null;

        protected AirspaceMode _currentAirspaceMode = AirspaceMode.Inactive;
        protected int _lastFrameIndex = 0;

        /// <summary>
        /// Builds a fresh constraint set from sim states on each call and stores it for the next
        /// snapshot. Speed bands use the airspeed ratio: above 0.8 is HighSpeed, below 0.5 is
        /// LowSpeed, and anything between sets neither.
        /// </summary>
        public void AssessBuffConstraints()
        {
            BuffConstraintsState _stateCheck = new BuffConstraintsState();

            _stateCheck.HighSpeed = _simStates.PhysicsStates.AirspeedRatio > 0.80f;
            _stateCheck.LowSpeed = _simStates.PhysicsStates.AirspeedRatio < 0.50f;

            bool isShortRange = false;
            bool isClosingRange = false;

            if (_enemyPlaneOfInterest != null)
            {
                // Holds the straight-line distance to the target. Over 400 sets
                // LongRangeTargeting, under 200 sets CloseRangeTargeting; 300 sets neither, and
                // with no target both stay false.
                float sqrDist = (_enemyPlaneOfInterest._simStates.PhysicsStates.Position - _simStates.PhysicsStates.Position).magnitude;

                isShortRange = sqrDist > 400;
                isClosingRange = sqrDist < 200;

            }

            _stateCheck.CloseRangeTargeting = isClosingRange;
            _stateCheck.LongRangeTargeting = isShortRange;

            var mySection = info.section._Planes;

            // One 100 unit radius, measured from this aircraft, is used for the wingman, friendly
            // and enemy counts below.
            float maxRange = 100.0f;

            bool section_anyAlive = false;
            bool section_anyDead = false;
            bool section_anyNearEnemyTarget = false;
            int section_alive_neartarget = 0;
            bool section_sameTargetAsMe = false;

            // Skips itself. A live wingman shares the target only when both targets are non-null
            // and equal. AllSectionDead needs at least one dead wingman and no live one, so an
            // aircraft alone in its section gets false.
            for (int i = 0; i < mySection.Count; i++)
            {
                Aircraft other = mySection[i];
                if (this == other) continue;

                if (other.IsAlive_SimStates)
                {
                    section_anyAlive = true;
                    if (other._enemyPlaneOfInterest != null && other._enemyPlaneOfInterest == _enemyPlaneOfInterest)
                    {
                        section_sameTargetAsMe = true;
                    }
                    if (DistanceToAircraft_SimStates(other) < maxRange)
                    {
                        section_anyNearEnemyTarget = true;
                        section_alive_neartarget++;
                    }
                }
                else
                {
                    section_anyDead = true;
                }
            }

            _stateCheck.WingmanSharingTarget = section_sameTargetAsMe;
            _stateCheck.NearWingmanCount = section_alive_neartarget;
            _stateCheck.NearWingman = section_anyNearEnemyTarget;
            _stateCheck.DeadWingman = section_anyDead;
            _stateCheck.AllSectionDead = ((section_anyDead == true) && (section_anyAlive == false));


            var airForce = info.airForce;
            var listOfFriendlies = Airspace.GetPlanesByAirforce(airForce);
            bool friendlyCheckAnyAlive = false;
            bool friendlyCheckAnyDead = false;
            int friendly_alive_neartarget = 0;
            bool friendlyBombers = false;

            // Friendly pass over the whole air force: live planes within range are counted, and
            // bombers only flag when they are within range.
            for (int i = 0; i < listOfFriendlies.Count; i++)
            {
                Aircraft other = listOfFriendlies[i];
                if (this == other) continue;

                if (other.IsAlive_SimStates)
                {
                    friendlyCheckAnyAlive = true;
                    if (DistanceToAircraft_SimStates(other) < maxRange)
                    {
                        friendly_alive_neartarget++;
                        if (other.IsBomber == true)
                        {
                            friendlyBombers = true;
                        }
                    }
                }
                else
                {
                    friendlyCheckAnyDead = true;
                }
            }
            _stateCheck.NearFriendlyCount = friendly_alive_neartarget;
            _stateCheck.AllFriendliesDead = ((friendlyCheckAnyDead == true) && (friendlyCheckAnyAlive == false));
            _stateCheck.NearFriendlyBombers = friendlyBombers == true;


            var enemies = Airspace.GetEnemyPlanesByAirforce(airForce);
            int enemiesNearTarget = 0;
            bool enemyBombers = false;
            // Dead enemies are skipped outright, so they never count as near, unlike friendlies,
            // where a dead plane sets the dead flags.
            for (int i = 0; i < enemies.Count; i++)
            {
                Aircraft other = enemies[i];
                if (other.IsAlive_SimStates)
                {
                    if (DistanceToAircraft_SimStates(other) < maxRange)
                    {
                        enemiesNearTarget++;
                        if (other.IsBomber == true)
                        {
                            enemyBombers = true;
                        }
                    }
                }
            }
            _stateCheck.NearEnemyCount = enemiesNearTarget;
            _stateCheck.NearEnemyBombers = (enemyBombers == true);

            // single-frame states
            _stateCheck.UnderFire = _isUnderFire;
            // Cleared right after reading, so a MarkUnderFire call affects exactly the next
            // assessment.
            _isUnderFire = false;
            _stateCheck.SameTargetAsLastTurn = CheckTargetIsSameAsLastTurn();

            // Any kill credited to this aircraft during the match counts, not only kills this
            // turn.
            _stateCheck.KilledEnemy = ScrambleEngineManager.StatTracker.GetTotalKillsDoneByAircraft(info.AirspaceID) > 0;

            // Without a target, HasDealtDamageToTarget keeps the default of a new constraint set.
            if (_enemyPlaneOfInterest != null)
            {
                _stateCheck.HasDealtDamageToTarget = ScrambleEngineManager.StatTracker.GetDamageDoneToTargetByAircraft(info.AirspaceID , _enemyPlaneOfInterest.info.AirspaceID) > 0;
            }

            bool hasCritical = false;
            // Any destroyed component sets the flag, control surfaces and engines included, not
            // only airframe parts.
            for(int i = 0 ; i < _simStates.DamageStates.ComponentStates.Length ; i++)
            {
                var state = _simStates.DamageStates.ComponentStates[i];
                if(state.Status == DamageStatus.Destroyed)
                {
                    hasCritical = true;
                }
            }

            _stateCheck.CriticalComponentDestroyed = hasCritical;

            float damageDealt = 0f;
            // Sums damage dealt since the last PrepForSimulationFrame, so the assessment must run
            // before LogState clears the per-frame lists or it reads zero.
            for (int i = 0 ; i < _damagesDealtThisFrame.Count ; i++)
            {
                damageDealt += _damagesDealtThisFrame[i].DamagePoints;
            }
            _stateCheck.DamageDealt = damageDealt;

            _buffConstraintStates = _stateCheck;
        }

        protected AircraftGameplayStates UpdateSimGameplayStates()
        {
            // Rebuilds the whole snapshot from private fields; callers run it after every change
            // so _simStates stays current. IsPullingTrigger reads the previous _simStates for
            // position and orientation, so the trigger flag trails physics by one rebuild.
            AircraftGameplayStates _states = new AircraftGameplayStates();
            _states.PhysicsStates = _physicsStates;

            _states.StressLoads = new AircraftStressLoads(_states.PhysicsStates);
            _states.DamageStates = CurrentDamageState();
            _states.PullingTrigger = IsPullingTrigger();
            _states.WeaponsStates = new AircraftWeaponsState();
            _states.BuffConstraints = _buffConstraintStates;
            _states.SimEvents = BuildSimEventStructure();
            _states.EjectionStates = _ejectionState;
            _states.PilotStates = _pilotState;

            // Every weapon slot receives the same Firing flag from FiringGuns.
            WeaponState[] _gunStates = new WeaponState[Weapons.Count];
            for (int i = 0 ; i < Weapons.Count ; i++)
            {
                _gunStates[i].Firing = FiringGuns;
            }
            _states.WeaponsStates.Weapons = _gunStates;

            // The prop list is refreshed from child objects on every rebuild; ScrubToFrame steps
            // whatever is in it.
            PropsToRotate.Clear();
            PropsToRotate.AddRange(GetComponentsInChildren<PropRotator>());

            _simStates = _states;
            return _simStates;
        }

        /// <summary>
        /// Clears the per-frame flags and lists; the match lists and _damageTaken are left alone,
        /// since kill crediting depends on the match history.
        /// </summary>
        public void PrepForSimulationFrame()
        {
            _damagedThisFrame = false;
            _diedThisFrame = false;
            _damagesDealtThisFrame.Clear();
            _damageReceivedThisFrame.Clear();
            _criticalEventsThisFrame.Clear();
            _failuresThisFrame.Clear();
            _killEventsThisFrame.Clear();
            _miscEventsThisFrame.Clear();
        }

        public void RegisterDamageDealtEvent(DamageInfo damageInfo)
        {
            _damagesDealtThisFrame.Add(damageInfo);
        }

        public void RegisterDamageReceivedEvent(DamageInfo damageinfo)
        {
            // Also appended to the match-long list, from which KillAircraft credits the most
            // recent attacker.
            _damageReceivedThisFrame.Add(damageinfo);
            _damageEventsThisMatch.Add(damageinfo);
        }

        public void RegisterMiscEvent(AircraftMiscEvent eventToLog)
        {
            _miscEventsThisFrame.Add(eventToLog);
        }

        public AircraftSimEvent BuildSimEventStructure()
        {
            // Each list is copied so that the snapshot keeps its own lists after
            // PrepForSimulationFrame clears the live ones.
            List<DamageInfo> dealtList = new List<DamageInfo>();
            dealtList.AddRange(_damagesDealtThisFrame);

            List<DamageInfo> receivedList = new List<DamageInfo>();
            receivedList.AddRange(_damageReceivedThisFrame);

            List<DamageInfo> critList = new List<DamageInfo>();
            critList.AddRange(_criticalEventsThisFrame);

            List<DamageInfo> failList = new List<DamageInfo>();
            failList.AddRange(_failuresThisFrame);

            List<AircraftKillEvent> killList = new List<AircraftKillEvent>();
            killList.AddRange(_killEventsThisFrame);

            List<AircraftMiscEvent> miscList = new List<AircraftMiscEvent>();
            miscList.AddRange(_miscEventsThisFrame);

            return new AircraftSimEvent()
            {
                damageDealtEvents = dealtList,
                damageReceivedEvents = receivedList,
                componentFailureEvents = failList,
                aircraftKillEvents = killList,
                criticalDamageEvents = critList,
                aircraftMiscEvents = miscList
            };
        }

        public void MarkEscaped()
        {
            // The flag is never reset here; RenderArt hides cockpit, pilot and body art for an
            // escaped plane in Live mode, and CurrentDamageState reports IsEscaped from it.
            _isEscaped = true;

            FxMaster.SpawnFxLive(
                PrefabLibrary.EscapeGraphic() ,
                _simStates.PhysicsStates.Position ,
                _simStates.PhysicsStates.Velocity ,
                _simStates.PhysicsStates.AerodynamicQuaternion
                );

            // The escape is logged twice, once as a sim event for the turn feed and once as a misc
            // event stored in this frame's snapshot.
            var currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
            var pilotName = _pilot.ShortName_Colored(info.airForce);
            string eventString = pilotName + " escaped the battle";

            SimulationMaster.ReportSimEvent(new SimEvent
            {
                Description = eventString ,
                ReportingPlaneID = info.AirspaceID ,
                ReportingPlaneAirforce = info.airForce ,
                FrameID = currentFrame ,
                Type = SimEventType.Escaped
            });

            AircraftMiscEvent miscEvent = new AircraftMiscEvent();
            miscEvent.Frame = currentFrame;
            miscEvent.Position = _simStates.PhysicsStates.Position;
            miscEvent.MiscType = MiscEventType.LeaveCombat;

            RegisterMiscEvent(miscEvent);
        }

        public void SetDamageStates(AircraftDamageState statesToSet)
        {
            // Applies state i to component i, so the array must come from CurrentDamageState of
            // this same aircraft to keep order and count aligned; a null array leaves every
            // component unchanged.
            if (statesToSet.ComponentStates != null)
            {
                for (int i = 0 ; i < statesToSet.ComponentStates.Length ; i++)
                {
                    DamageComponentState state = statesToSet.ComponentStates[i];
                    _damageableComponents[i].SetSimState(state);
                }
            }
        }

        /// <summary>
        /// Gathers every component's state and flags MajorDebrisFailure when a left or right wing,
        /// the tail or the fuselage is destroyed; RenderArt switches to the debris hierarchy on
        /// that flag.
        /// </summary>
        public AircraftDamageState CurrentDamageState()
        {
            AircraftDamageState damageStates = new AircraftDamageState();

            DamageComponentState[] componentStates = new DamageComponentState[_damageableComponents.Count];
            bool majorStructureFailure = false;
            for (int i = 0 ; i < _damageableComponents.Count ; i++)
            {
                DamageComponent component = _damageableComponents[i];
                var componentState = component.GetSimState();
                componentStates[i] = componentState;

                if (componentState.Status == DamageStatus.Destroyed)
                {
                    // check if it's an airframe component
                    var partType = component._definition.PartType;
                    if (
                        partType == DamagePartType.Wing_Left ||
                        partType == DamagePartType.Wing_Right ||
                        partType == DamagePartType.Tail ||
                        partType == DamagePartType.Fuselage
                        )
                    {
                        majorStructureFailure = true;
                    }
                }

            }
            damageStates.ComponentStates = componentStates;
            damageStates.TookDamageThisFrame = _damagedThisFrame;
            damageStates.DiedThisFrame = _diedThisFrame;
            damageStates.FullyDestroyed = _fullyDestroyed;
            damageStates.IsEscaped = _isEscaped;
            damageStates.MajorDebrisFailure = majorStructureFailure;
            return damageStates;
        }

        private void KillAircraft(DamageInfo info = new DamageInfo())
        {
            // Flags debris, informs the damage body and marks the aircraft destroyed before any
            // kill crediting.
            _markForDebrisSpawn = true;
            _damageBody.AircraftHasDied();
            MarkDestroyed();

            if (!info.Equals(new DamageBody()))
            {
                var attacker = Airspace.GetPlaneByID(info.AttackingPlaneID);

            }

            // Credits the most recent hit received this match, whatever DamageInfo was passed in;
            // with no hits recorded this match nobody is credited. Crediting runs LogKillEvent on
            // the attacker.
            if (_damageEventsThisMatch.Count > 0)
            {
                var lastHit = _damageEventsThisMatch[_damageEventsThisMatch.Count - 1];
                var attacker = Airspace.GetPlaneByID(lastHit.AttackingPlaneID);
                attacker.LogKillEvent(new AircraftKillEvent
                {
                    DamageEventBeingCredited = lastHit ,
                    SimFrameOfKill = SimulationMaster.CurrentSimFrame_Absolute ,
                    DeadPlaneAiforce = this.info.airForce
                });
            }
        }

        public void TryKillPilot()
        {
            // Acts only while the pilot is alive and PilotBailed is false. It then sets Alive to
            // false, reports the death, destroys the aircraft through KillAircraft and rebuilds
            // the snapshot. NotifyBailedPilotHasDied only clears Alive and has none of these side
            // effects.
            var pilotState = _pilotState;
            var bailed = _ejectionState.PilotBailed == false;


            if (pilotState.Alive && bailed)
            {
                pilotState.Alive = false;
                _pilotState = pilotState;

                var pilotName = _pilot.ShortName_Colored(info.airForce);
                var currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
                var eventString = pilotName + " died";

                SimulationMaster.ReportSimEvent(new SimEvent
                {
                    Description = eventString ,
                    ReportingPlaneID = info.AirspaceID ,
                    ReportingPlaneAirforce = info.airForce ,
                    FrameID = currentFrame ,
                    Type = SimEventType.PilotDeath
                });

                KillAircraft();
                UpdateSimGameplayStates();
            }
        }

        public AircraftPilotStates RunPilotSimulation(AircraftPhysicsStates planeIntegratedStates , AircraftPerformanceMods pilotMods)
        {
            // Works from the last snapshot's pilot and ejection states. The new state starts with
            // only Alive and the kill count carried over, so when the pilot is dead or has bailed,
            // stamina, blood and rates come back at their default values.
            var pilotStates = _simStates.PilotStates;
            var ejectionState = _simStates.EjectionStates;

            var newPilotStates = new AircraftPilotStates()
            {
                Alive = pilotStates.Alive ,
                KillsThisMatch = pilotStates.KillsThisMatch
            };

            if (pilotStates.Alive == true && ejectionState.PilotBailed == false)
            {
                float stamina = pilotStates.Stamina;
                float timestep = FlightModel.GetPhysicsTimestep();
                // Both stamina and blood use the magnitude of the felt G vector and integrate at
                // FlightModel's physics timestep.
                float gLoad = planeIntegratedStates.StateDerivatives.feltGs.magnitude;

                // <!--- STAMINA
                float gFloor = GameplayParameters.Pilot_StaminaFloor_Gs + pilotMods.StaminaGFloor_Delta;
                // Positive below the floor, where stamina recovers, and negative above it, where
                // it drains. Example: floor 5 G, load 7 G, accelerant 0.2 gives -0.4 per second,
                // and a 0.02 s step costs 0.008 stamina. Recovery rates are also multiplied by the
                // regain scalar.
                float gOverFloor = gFloor - gLoad;
                float decayAccelerant = GameplayParameters.Pilot_StaminaAccelerant;
                float recoveryScalar = GameplayParameters.Pilot_StaminaRegainScalar;
                float staminaRate = gOverFloor * decayAccelerant;

                if (staminaRate > 0f)
                {
                    staminaRate *= recoveryScalar;
                }

                float staminaDelta = staminaRate * timestep;
                float newStamina = Mathf.Clamp(stamina + staminaDelta , 0.0f , 1.0f);

                newPilotStates.Stamina = newStamina;
                newPilotStates.StaminaRate = staminaRate;
                newPilotStates.StaminaGFloor = gFloor;
                // --->
                // <!--- BLOOD IN HEAD
                float currentBlood = pilotStates.BloodInHead;

                float blackoutGFloor = GameplayParameters.Pilot_ConsciousnessFloor_Gs;
                // limits hit sooner as we lose stamina
                float staminaGFloorAbsMax = GameplayParameters.Pilot_ConsciousnessMaxScalar;
                // Tired pilots black out sooner: the reduction is the max scalar times missing
                // stamina. For example, floor 6 G, scalar 2 and stamina 0.5 give 5 G before the
                // trait delta is added; at full stamina there is no reduction.
                float staminaGFloorReduction = staminaGFloorAbsMax * (1.0f - newStamina);
                float adjustedBlackoutGFloor = blackoutGFloor - staminaGFloorReduction;
                adjustedBlackoutGFloor += pilotMods.BlackoutGFloor_Delta;

                newPilotStates.BlackoutGFloor = adjustedBlackoutGFloor;

                float bloodOverFloor = adjustedBlackoutGFloor - gLoad;
                float bloodAccelerant = GameplayParameters.Pilot_ConsciousnessAccelerant;
                float bloodRate = bloodOverFloor * bloodAccelerant;
                float bloodDelta = bloodRate * timestep;
                // Blood in head ranges from -1 to 1 and drops whenever the load exceeds the
                // adjusted floor, at a rate proportional to the excess.
                float newBlood = Mathf.Clamp(currentBlood + bloodDelta , -1.0f , 1.0f);

                bool isPassingOut = (newBlood < 0.5f);
                var recoveringAfterBlackout = pilotStates.Recovering;

                // Hysteresis: blackout begins when blood reaches 0 or below, and once Recovering
                // is set it stays set until blood climbs back to 0.5. Blood of 0.3 keeps a
                // recovering pilot out, but does not knock out one who was not recovering.
                var shouldPassOut = newBlood <= 0f || (recoveringAfterBlackout && isPassingOut);

                newPilotStates.BloodInHead = newBlood;
                newPilotStates.Recovering = shouldPassOut;
                newPilotStates.BloodRate = bloodRate;

                // Blackout and wakeup messages fire only when IsPassedOut changes between the
                // previous and new pilot state.
                bool passedOutNow = newPilotStates.IsPassedOut;
                bool passedOutPrev = pilotStates.IsPassedOut;
                if (passedOutNow && !passedOutPrev)
                {
                    var pilotName = _pilot.ShortName_Colored(info.airForce);
                    var currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
                    var eventString = pilotName + " blacked out";

                    SimulationMaster.ReportSimEvent(new SimEvent
                    {
                        Description = eventString ,
                        ReportingPlaneID = info.AirspaceID ,
                        ReportingPlaneAirforce = info.airForce ,
                        FrameID = currentFrame ,
                        Type = SimEventType.Blackout
                    });
                }
                else if (!passedOutNow && passedOutPrev)
                {
                    var pilotName = _pilot.ShortName_Colored(info.airForce);
                    var currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
                    var eventString = pilotName + " regained consciousness";

                    SimulationMaster.ReportSimEvent(new SimEvent
                    {
                        Description = eventString ,
                        ReportingPlaneID = info.AirspaceID ,
                        ReportingPlaneAirforce = info.airForce ,
                        FrameID = currentFrame ,
                        Type = SimEventType.Wakeup
                    });
                }
                // --->
            }

            // Stored and folded into a rebuilt snapshot so later steps in the same frame see the
            // new pilot state.
            _pilotState = newPilotStates;
            UpdateSimGameplayStates();
            return newPilotStates;
        }

        void LogPilotKill()
        {
            var updatedpilotstate = _pilotState;
            // Read-modify-write of the pilot state followed by a rebuild, so the kill count shows
            // in _simStates straight away.
            updatedpilotstate.KillsThisMatch++;
            _pilotState = updatedpilotstate;
            UpdateSimGameplayStates();
        }

        public void NotifyBailedPilotHasDied()
        {
            var updatedpilotstate = _pilotState;
            updatedpilotstate.Alive = false;
            _pilotState = updatedpilotstate;
            UpdateSimGameplayStates();
        }

        public void InitiateEjection()
        {

            // Starts the sequence only once and only for a living pilot; the countdown lengths
            // come from the serialized canopy and bail times.
            if (_pilotState.Alive == true && _ejectionState.EjectionInitialized == false)
            {
                _ejectionState = new AircraftEjectionStates()
                {
                    EjectionInitialized = true,
                    CanopyOpened = false,
                    TimeToCanopyOpen = _canopyRemovalTime,
                    PilotBailed = false,
                    TimeToPilotBail = _pilotBailTime
                };

                int currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
                var pilotName = _pilot.ShortName_Colored(info.airForce);
                var eventString = pilotName + " attempting Bail";

                SimulationMaster.ReportSimEvent(new SimEvent
                {
                    Description = eventString ,
                    ReportingPlaneID = info.AirspaceID ,
                    ReportingPlaneAirforce = info.airForce ,
                    FrameID = currentFrame ,
                    Type = SimEventType.AttemptingBail
                });

                AircraftMiscEvent miscEvent = new AircraftMiscEvent();
                miscEvent.Frame = currentFrame;
                miscEvent.Position = _physicsStates.Position;
                miscEvent.MiscType = MiscEventType.AttemptingBail;

                RegisterMiscEvent(miscEvent);
            }
        }

        public AircraftEjectionStates IntegrateEjection(float timestep)
        {
            // Two-stage countdown: the canopy timer runs first, and the bail timer only starts on
            // calls after the canopy has opened, since the two branches never run in the same
            // call. Both timers pause while the pilot is dead or unconscious. With 1 s and 2 s at
            // 0.02 s steps, the canopy opens around the 50th call and the bail follows about 100
            // calls later.
            AircraftEjectionStates ejectionStates = _ejectionState;
            AircraftEjectionStates ejectionStatesPost = _ejectionState;

            bool pilotAlive = _pilotState.Alive;
            bool pilotConcious = _pilotState.IsConscious;

            if (pilotAlive && pilotConcious && ejectionStates.EjectionInitialized)
            {
                if (ejectionStates.CanopyOpened)
                {
                    if (ejectionStates.PilotBailed == false)
                    {
                        bool pilotBailed = false;
                        float pilotBailTime = ejectionStates.TimeToPilotBail - timestep;
                        if (pilotBailTime <= 0.0f)
                        {
                            pilotBailed = true;
                            pilotBailTime = 0.0f;

                            // On bail, a separate bailed-pilot object is spawned, the event is
                            // logged both ways, and KillAircraft destroys the aircraft and credits
                            // the last attacker.
                            BailedPilotMaster.SpawnBailedPilot(this);

                            int currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
                            var pilotName = _pilot.ShortName_Colored(info.airForce);
                            var eventString = pilotName + " bailed from plane";

                            SimulationMaster.ReportSimEvent(new SimEvent
                            {
                                Description = eventString ,
                                ReportingPlaneID = info.AirspaceID ,
                                ReportingPlaneAirforce = info.airForce ,
                                FrameID = currentFrame ,
                                Type = SimEventType.Bailed
                            });

                            AircraftMiscEvent miscEvent = new AircraftMiscEvent();
                            miscEvent.Frame = currentFrame;
                            miscEvent.MiscType = MiscEventType.PilotBail;
                            miscEvent.Position = _physicsStates.Position;

                            RegisterMiscEvent(miscEvent);

                            KillAircraft();
                        }

                        ejectionStatesPost.PilotBailed = pilotBailed;
                        ejectionStatesPost.TimeToPilotBail = pilotBailTime;
                    }
                }
                else
                {
                    bool shouldOpenCanopy = false;
                    float canopyTime = ejectionStates.TimeToCanopyOpen - timestep;
                    if (canopyTime <= 0.0f)
                    {
                        canopyTime = 0.0f;
                        shouldOpenCanopy = true;

                        if (_spawnCanopyOnPilotEject)
                        {
                            // The canopy's world pose combines the sim position, the aerodynamic
                            // quaternion and the serialized local offset and angles, matching the
                            // gizmo drawn in the editor.
                            Vector3 position = _simStates.PhysicsStates.Position + (_simStates.PhysicsStates.AerodynamicQuaternion * _canopySpawnPosition_Local);
                            Quaternion rotation = (_simStates.PhysicsStates.AerodynamicQuaternion * Quaternion.Euler(_canopySpawnEulerAngles_Local));
                            DebrisMaster.RequestDebris(null , _canopyDebrisSchema , this , position , rotation);
                        }

                        var pilotName = _pilot.ShortName_Colored(info.airForce);
                        int currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
                        var eventString = pilotName + " opened canopy";

                        SimulationMaster.ReportSimEvent(new SimEvent
                        {
                            Description = eventString ,
                            ReportingPlaneID = info.AirspaceID ,
                            ReportingPlaneAirforce = info.airForce ,
                            FrameID = currentFrame ,
                            Type = SimEventType.CanopyOpened
                        });

                        AircraftMiscEvent miscEvent = new AircraftMiscEvent();
                        miscEvent.Frame = currentFrame;
                        miscEvent.Position = _physicsStates.Position;
                        miscEvent.MiscType = MiscEventType.CanopyOpen;

                        RegisterMiscEvent(miscEvent);

                    }

                    ejectionStatesPost.CanopyOpened = shouldOpenCanopy;
                    ejectionStatesPost.TimeToCanopyOpen = canopyTime;
                }
            }

            _ejectionState = ejectionStatesPost;
            return _ejectionState;

        }

        public void LogKillEvent(AircraftKillEvent killEvent)
        {
            // Kept both per frame, for the snapshot, and per match.
            _killEventsThisFrame.Add(killEvent);
            _killEventsThisMatch.Add(killEvent);

            var pilotName = _pilot.ShortName_Colored(info.airForce);
            var deadPlaneAiforceColor = PaletteManagerSO.GetAirforceTextColor(killEvent.DeadPlaneAiforce);
            var deadPlaneAirforceName = (killEvent.DeadPlaneAiforce).ToString().WrapInColorHTMLTag(deadPlaneAiforceColor);
            var eventString = pilotName + " shot down a " + deadPlaneAirforceName + " plane";

            // Kills of the two named air forces get their own event types; any other air force
            // keeps the generic ScoredKill. The frame ID comes from the kill's absolute sim frame,
            // unlike the other events here, which use the turn frame index.
            var eventType = SimEventType.ScoredKill;
            switch (killEvent.DeadPlaneAiforce)
            {
                case AirForceType.RoyalAirForce:
                    {
                        eventType = SimEventType.KilledRAFPlane;
                        break;
                    }
                case AirForceType.Luftwaffe:
                    {
                        eventType = SimEventType.KilledLWPlane;
                        break;
                    }
            }

            SimulationMaster.ReportSimEvent(new SimEvent
            {
                Description = eventString ,
                ReportingPlaneID = info.AirspaceID ,
                ReportingPlaneAirforce = info.airForce ,
                FrameID = killEvent.SimFrameOfKill ,
                Type = eventType
            });

            // Also increments the pilot's kill count and rebuilds the snapshot.
            LogPilotKill();
        }

        public void MarkDestroyed()
        {
            // Only the first call records the frame and sets the died flag; repeated calls change
            // nothing.
            if (!info.isDestroyed)
            {
                info.isDestroyed = true;
                frameDestroyed = SimulationMaster.CurrentTurn_FrameIndex;
                _diedThisFrame = true;
            }
        }

        // This stuff is called in the simulation loop
        public void TryMajorComponentFailure(bool failSoakedComponents = false)
        {
            // see if it's a control surface we need to cut
            bool cutCutComponents = false;

            // Tracks the non-destroyed component that has absorbed the most HP; the comparison is
            // strictly greater, so ties keep the earlier component and a component that has
            // absorbed nothing is never chosen.
            float highestAbsorb = 0f;

            DamageComponent critComp = null;
            foreach (DamageComponent comp in _damageableComponents)
            {
                if (cutCutComponents)
                {
                    break;
                }
                var compSim = comp.GetSimState();
                if (compSim.Status == DamageStatus.Destroyed)
                {
                    // Destroyed control surfaces map to the structure they hang on: each aileron
                    // to its wing, and the left elevator and left rudder to the tail. Any other
                    // destroyed part leaves the default of Engine_Center.
                    DamagePartType twinPart = DamagePartType.Engine_Center;
                    switch (comp._definition.PartType)
                    {
                        case DamagePartType.Aileron_Left:
                            twinPart = DamagePartType.Wing_Left;
                            break;
                        case DamagePartType.Aileron_Right:
                            twinPart = DamagePartType.Wing_Right;
                            break;
                        case DamagePartType.Elevator_Left:
                            twinPart = DamagePartType.Tail;
                            break;
                        case DamagePartType.Rudder_Left:
                            twinPart = DamagePartType.Tail;
                            break;
                    }

                    foreach (DamageComponent compToCut in _damageableComponents)
                    {
                        if (compToCut._definition.PartType == twinPart)
                        {
                            if (compSim.Status != DamageStatus.Destroyed)
                            {
                                compToCut.DestroyMe();
                                cutCutComponents = true;
                            }
                        }
                    }
                    continue;
                }

                if (compSim.HPAbsorbed > highestAbsorb)
                {
                    critComp = comp;
                    highestAbsorb = critComp.GetSimState().HPAbsorbed;
                }
            }

            // With failSoakedComponents set, the component that has soaked the most damage is
            // destroyed outright; if no living component has absorbed anything, nothing happens.
            if (failSoakedComponents && !cutCutComponents && critComp != null)
            {
                critComp.DestroyMe();
            }
        }

        public void ComponentCriticalHandler(DamageComponent criticalComponent)
        {
            // Public entry point that damage components call when they reach a critical state.
            OnCriticalHurtComponent(criticalComponent);
        }

        protected void OnCriticalHurtComponent(DamageComponent criticalComponent)
        {
            // Logs a critical event at the component's most recent hit position for this frame's
            // snapshot, then builds the message passed to BroadcastDamageEvent.
            var def = criticalComponent._definition;
            DamageInfo info = new DamageInfo()
            {
                PartType = def.PartType,
                Position = criticalComponent.GetRecentDamagePosition()
            };

            _criticalEventsThisFrame.Add(info);

            // Throw message
            var pilotName = _pilot.ShortName_Colored(this.info.airForce);
            var componentName = criticalComponent._definition.PartName;

            string eventString = pilotName + " critical damage: " + componentName;
            int currentTurnFrameIndex = SimulationMaster.CurrentTurn_FrameIndex;

            SimEvent ev = new SimEvent
            {
                Description = eventString ,
                FrameID = currentTurnFrameIndex ,
                ReportingPlaneID = this.info.AirspaceID ,
                ReportingPlaneAirforce = this.info.airForce ,
                Type = SimEventType.HurtComponent
            };

            BroadcastDamageEvent(ev);
        }

        public void ComponentFailureHandler(DamageComponent failureComponent)
        {
            // Public entry point that damage components call when they fail.
            OnComponentFailure(failureComponent);
        }

        protected void OnComponentFailure(DamageComponent failedComponent)
        {
            var failedComponentStates = failedComponent.GetSimState();
            // A fuel source that fails empty takes the first branch; every other failure either
            // detonates an explosive part or runs the hurt cascade, debris, art, ejection check
            // and message below.
            if (failedComponentStates.IsEmpty && failedComponent._definition.IsFuelSource)
            {
                var typeOfFuelSourceFailed = failedComponent._definition.PartType;

                foreach (DamageComponent comp in _damageableComponents)
                {
                    if (comp._definition.FuelDependencies.Contains(typeOfFuelSourceFailed))
                    {
                        // iterate through others
                        foreach (DamageComponent comp_BackupFuelSource in _damageableComponents)
                        {
                            if (comp_BackupFuelSource._definition.IsFuelSource)
                            {
                                var backupSourceType = comp_BackupFuelSource._definition.PartType; // other fuel source
                                var canBackupSourceServe = !comp_BackupFuelSource.GetSimState().IsEmpty;
                                var backupSourceNeedsComponent =
                                    comp._definition.FuelDependencies.Contains(backupSourceType); // is it needed?
                            }
                        }
                    }
                }
            }
            else
            {
                if (failedComponent._definition.Explosive)
                {
                    // Explosive failures skip the rest of this branch; the fireball detonation
                    // handles destruction and the pilot.
                    DetonateAircraft(DetonationType.Fireball);
                }
                else
                {
                    var currentFrame = SimulationMaster.CurrentTurn_FrameIndex;

                    var failedPart = failedComponent._definition.PartType;

                    // Any component that lists the failed part among its HurtDependencies is asked
                    // to get hurt; an engine that lists Wing_Left, for example, gets TryHurtMe
                    // when the left wing fails.
                    foreach (DamageComponent comp in _damageableComponents)
                    {
                        foreach (DamagePartType hurtDepType in comp._definition.HurtDependencies)
                        {
                            if (hurtDepType == failedPart)
                            {
                                comp.TryHurtMe();
                            }
                        }
                    }


                    // this stuff is only cosmetic

                    Transform debrisTransform = null;
                    // Debris is placed from the sim pose. Every debris definition for the failed
                    // part spawns a copy, and debrisTransform ends up as the last matching
                    // template's transform.
                    var myTranslation = _simStates.PhysicsStates.Position;
                    var myRotation = _simStates.PhysicsStates.AerodynamicQuaternion;

                    // Have failed parts spawn as debris
                    foreach (var debris in _FailureDebrisDefinitions)
                    {
                        if (debris.PartType == failedPart)
                        {
                            var debrisObj = debris.ObjectToDuplicate;
                            debrisTransform = debrisObj.transform;

                            Vector3 debrisPosition = myTranslation + myRotation * debris.LocalPosOffset;
                            Quaternion debrisLocalEulerOffset = Quaternion.Euler(debris.LocalEulerOffset);
                            Quaternion debrisControlWiggleQuaternion = Quaternion.identity;

                            float angle = 0.0f;
                            // Control-surface debris keeps the current deflection, at 30 degrees
                            // per unit of input: roll 0.5 tilts the left aileron by -15 degrees
                            // and the right by +15. Pitch turns the elevator about x and yaw turns
                            // the rudder about y.
                            float rotationScalar = 30.0f;

                            switch (debris.PartType)
                            {
                                case DamagePartType.Aileron_Left:
                                    {
                                        angle = -_simStates.PhysicsStates.ControlInputStates.Roll * rotationScalar;
                                        debrisControlWiggleQuaternion = Quaternion.Euler(angle , 0 , 0);
                                        break;
                                    }
                                case DamagePartType.Aileron_Right:
                                    {
                                        angle = _simStates.PhysicsStates.ControlInputStates.Roll * rotationScalar;
                                        debrisControlWiggleQuaternion = Quaternion.Euler(angle , 0 , 0);
                                        break;
                                    }
                                case DamagePartType.Elevator_Left:
                                    {
                                        angle = _simStates.PhysicsStates.ControlInputStates.Pitch * rotationScalar;
                                        debrisControlWiggleQuaternion = Quaternion.Euler(angle , 0 , 0);
                                        break;
                                    }
                                case DamagePartType.Rudder_Left:
                                    {
                                        angle = _simStates.PhysicsStates.ControlInputStates.Yaw * rotationScalar;
                                        debrisControlWiggleQuaternion = Quaternion.Euler(0 , angle , 0);
                                        break;
                                    }
                            }

                            Quaternion debrisRotation = myRotation * debrisLocalEulerOffset * debrisControlWiggleQuaternion;

                            var spawnedDebris = DebrisMaster.RequestDebris(debrisObj , debris.Schema , this , debrisPosition , debrisRotation);

                            // Copies each template child's active flag onto the spawned copy by
                            // index, which requires both hierarchies to list their children in the
                            // same order.
                            Transform[] debrisTransforms = debrisObj.GetComponentsInChildren<Transform>();
                            Transform[] livedebrisTransforms = spawnedDebris.gameObject.GetComponentsInChildren<Transform>();

                            if (debrisTransforms.Length != 0)
                            {
                                for (int i = 0 ; i < debrisTransforms.Length ; i++)
                                {
                                    livedebrisTransforms[i].gameObject.SetActive(debrisTransforms[i].gameObject.activeSelf);
                                }
                            }

                            MeshRenderer[] debrisMeshRenderers = debrisObj.GetComponentsInChildren<MeshRenderer>();
                            MeshRenderer[] liveMeshRenderers = spawnedDebris.gameObject.GetComponentsInChildren<MeshRenderer>();
                            if (debrisMeshRenderers.Length != 0)
                            {
                                for (int i = 0 ; i < debrisMeshRenderers.Length ; i++)
                                {
                                    var val = debrisMeshRenderers[i].material.GetFloat("_IsWreckage");
                                }
                            }

                            // Falls back to the metal cloud effect when none is set; the effect
                            // spawns at the template's world position with the aircraft's velocity
                            // and orientation.
                            var fx = debris.FXtoSpawn;
                            if (fx == null)
                            {
                                fx = PrefabLibrary.MetalCloud();
                            }
                            FxMaster.SpawnFxLive(fx , debrisTransform.position , _physicsStates.Velocity , _physicsStates.AerodynamicQuaternion);
                        }
                    }


                    // Hides the failed part's object on the wreck art so the spawned debris stands
                    // in for it.
                    foreach (DamageComponentArt art in ArtToDamage)
                    {
                        if (art.PartType == failedPart)
                        {
                            art.DeadHeirarchyObject.SetActive(false);
                        }
                    }

                    // Tells the damage body that this part is gone.
                    _damageBody.PartHasDied(failedPart);


                    // Show debris if failed part respective
                    if (debrisTransform != null)
                    {
                        // A failure entry is only logged for the snapshot when a debris definition
                        // matched, and it uses that template's position.
                        var failInfo = new DamageInfo
                        {
                            PartType = failedComponent._definition.PartType ,
                            Position = debrisTransform.position ,
                        };

                        _failuresThisFrame.Add(failInfo);
                    }
                    // Losing the center engine, a wing, the tail or the fuselage starts an
                    // ejection; losing the Pilot part kills the pilot and, through that, the
                    // aircraft. Other parts only produce the message below.
                    switch (failedPart)
                    {
                        case DamagePartType.Engine_Center:
                        case DamagePartType.Wing_Left:
                        case DamagePartType.Wing_Right:
                        case DamagePartType.Tail:
                        case DamagePartType.Fuselage:
                            {
                                InitiateEjection();
                                break;
                            }
                        case DamagePartType.Pilot:
                            {
                                Debug.Log("Pilot Sniped!!");
                                TryKillPilot();
                                break;
                            }
                    }


                    // Throw message
                    var pilotName = _pilot.ShortName_Colored(this.info.airForce);
                    var componentName = failedComponent._definition.PartName;

                    string eventString = pilotName + " lost " + componentName;
                    int currentTurnFrameIndex = SimulationMaster.CurrentTurn_FrameIndex;

                    SimEvent ev = new SimEvent
                    {
                        Description = eventString ,
                        FrameID = currentTurnFrameIndex ,
                        ReportingPlaneID = info.AirspaceID ,
                        ReportingPlaneAirforce = info.airForce ,
                        Type = SimEventType.FailedComponent
                    };
                    BroadcastDamageEvent(ev);
                }
            }
        }

        private void BroadcastDamageEvent(SimEvent eventToBroadcast)
        {
            // The message is reported only when the sim snapshot says the aircraft is controlled;
            // otherwise it is dropped.
            bool mimicking = _simStates.IsControlled;
            if (mimicking)
            {
                SimulationMaster.ReportSimEvent(eventToBroadcast);
            }
        }

        public void ExplosionsAndStressComponents(AircraftPhysicsStates states , float timestep)
        {
            // Below the water impact height, an aircraft not yet fully destroyed detonates with
            // the water effect and skips the stress step; otherwise every component is stressed
            // with loads derived from the given states. The snapshot is rebuilt in both cases.
            if (states.Altitude < GameplayParameters.Damage_WaterImpactHeight && !_fullyDestroyed)
            {
                DetonateAircraft(DetonationType.Water);
            }
            else
            {
                AircraftStressLoads stressLoads = new AircraftStressLoads(states);
                foreach (DamageComponent comp in _damageableComponents)
                {
                    comp.StressMe(stressLoads , timestep);
                }
            }

            UpdateSimGameplayStates();
        }

        private void KillEngines()
        {
            // Destroys the center, left and right engine components, whichever are present.
            foreach (DamageComponent comp in _damageableComponents)
            {
                switch (comp._definition.PartType)
                {
                    case DamagePartType.Engine_Center:
                    case DamagePartType.Engine_Left:
                    case DamagePartType.Engine_Right:
                        comp.DestroyMe();
                        break;
                }
            }
        }

        public enum DetonationType
        {
            Fireball,
            Water
        }

        public void DetonateAircraft(DetonationType detType)
        {
            // Sets the death flags directly rather than through MarkDestroyed. info.isDestroyed
            // and kill credit only follow when TryKillPilot finds a living pilot still aboard and
            // calls KillAircraft.
            _diedThisFrame = true;
            _fullyDestroyed = true;

            // trigger death effects
            ScrambleFxSchema WreckEffect = PrefabLibrary.WaterImpact();
            if (detType == DetonationType.Fireball)
            {
                WreckEffect = PrefabLibrary.FireballExplosion();
            }

            // The water impact effect is the default, and only the fireball type replaces it; the
            // effect spawns without velocity or rotation.
            FxMaster.SpawnFxLive(WreckEffect , _physicsStates.Position , Vector3.zero , Quaternion.identity);

            KillEngines();
            TryKillPilot();
        }

        public void SetDead()
        {
            // Only the first call sets the flags and rebuilds; later calls change nothing.
            if (!_fullyDestroyed)
            {
                _diedThisFrame = true;
                _fullyDestroyed = true;
                UpdateSimGameplayStates();
            }
        }

        public AircraftStressLoads GetStressLimits()
        {
            // Looks only at Hurt components, not Destroyed ones, and keeps the lowest positive
            // failure magnitude on each axis; 0 means no limit. Two hurt pitch parts with
            // magnitudes 3 and 5 give a pitch limit of 3.
            AircraftStressLoads stresses = new AircraftStressLoads();
            foreach (DamageComponent comp in _damageableComponents)
            {
                if (comp.GetSimState().Status == DamageStatus.Hurt)
                {
                    var val = comp._definition.FailureModeMagnitude;
                    switch (comp._definition.ModeOfFailure)
                    {
                        case FailureMode.Pitch:
                            {
                                if (stresses.PitchLoad <= 0f || val < stresses.PitchLoad)
                                {
                                    stresses.PitchLoad = val;
                                }

                                break;
                            }
                        case FailureMode.Roll:
                            {
                                if (stresses.RollLoad <= 0f || val < stresses.RollLoad)
                                {
                                    stresses.RollLoad = val;
                                }
                                break;
                            }

                        case FailureMode.Yaw:
                            {
                                if (stresses.YawLoad <= 0f || val < stresses.YawLoad)
                                {
                                    stresses.YawLoad = val;
                                }
                                break;
                            }
                        case FailureMode.Throttle:
                            {
                                if (stresses.EngineLoad <= 0f || val < stresses.EngineLoad)
                                {
                                    stresses.EngineLoad = val;
                                }
                                break;
                            }
                    }
                }

            }

            return stresses;
        }

        public DamageModification CumulativeDamageModification()
        {
            // Starts from a healthy modification and adds each component's own modification. An
            // engine whose fuel dependencies all lack fluid contributes its destroyed modification
            // instead. If one of two listed tanks still holds fluid the engine counts as fuelled,
            // and an engine with no listed dependencies counts as unfuelled.
            DamageModification runningModification = DamageModification.HealthyModification();
            foreach (DamageComponent comp in _damageableComponents)
            {

                DamageModification thisComponentMod = comp.GetDamageModification();
                switch (comp._definition.PartType)
                {
                    case DamagePartType.Engine_Center:
                    case DamagePartType.Engine_Left:
                    case DamagePartType.Engine_Right:
                        {
                            bool hasFuel = false;
                            foreach (DamagePartType fuelSource in comp._definition.FuelDependencies)
                            {
                                // Find Fuel Source
                                foreach (DamageComponent compCheck in _damageableComponents)
                                {
                                    if (compCheck._definition.PartType == fuelSource)
                                    {
                                        bool hasFluid = compCheck.GetSimState().HasFluid;
                                        if (hasFluid)
                                        {
                                            hasFuel = true;
                                            break;
                                        }
                                    }
                                }

                                if (hasFuel)
                                {
                                    break;
                                }
                            }

                            if (!hasFuel)
                            {
                                thisComponentMod = comp._definition.DestroyedModification;
                            }

                            break;
                        }
                }

                runningModification += thisComponentMod;
            }
            return runningModification;
        }

        public List<TraitEffect> GetActiveDefensiveEffects()
        {
            // Collects the defensive effects of every pilot trait whose condition currently holds
            // against the sim states; traits without defensive effects are not evaluated.
            var traits = _pilot.Traits;
            List<TraitEffect> defensiveEffects = new List<TraitEffect>();

            for (int i = 0; i < traits.Count; i++)
            {
                var trait = traits[i];
                var traitEffects = trait.DefensiveEffectsList;
                if (traitEffects.Count > 0)
                {
                    bool effectActive = trait.EvaluateAgainstAircraft_SimStates(this);
                    if (effectActive == true)
                    {
                        defensiveEffects.AddRange(traitEffects);
                    }
                }
            }

            return defensiveEffects;
        }

        public void HandleDamageType(DamageInfo projectileDamageInfo)
        {
            // Handles one hit from the damage body. For the component whose type matches the hit
            // part, it reduces the multipliers by trait defences, scales the damage, picks a
            // surface point, applies the damage and spawns effects. It then records the hit once.
            // If no component matches, the recorded damage is a default, zero-point DamageInfo.
            bool spawnFx = true;
            float damageTotal = projectileDamageInfo.DamagePoints;
            Vector3 damageWorldPos = Vector3.zero;
            DamageInfo finalDamageInfo = new DamageInfo();
            for (int compIndex = 0 ; compIndex < _damageableComponents.Count ; compIndex++)
            {
                DamageComponent comp = _damageableComponents[compIndex];
                Transform bitTransform = null;
                float distToDamage = 10.0f;

                // The first damage bit with the hit's part type supplies the centre and radius for
                // picking the impact point; with no match the radius stays 10 and the centre stays
                // null. The lookup repeats for every component in the loop.
                TalvebexDamageBit[] bits = _damageBody.GetComponentsInChildren<TalvebexDamageBit>();
                for (int i = 0 ; i < bits.Length ; i++)
                {
                    var bit = bits[i];

                    if (bit.PartType == projectileDamageInfo.PartType)
                    {
                        bitTransform = bit.transform;
                        distToDamage = bit._distanceToDamage;
                        break;
                    }
                }

                if (comp.Type() == projectileDamageInfo.PartType)
                {
                    var activeEffects = GetActiveDefensiveEffects();
                    float defensePercent = 0.0f;
                    float critDefensePercent = 0.0f;

                    foreach (var effect in activeEffects)
                    {
                        switch (effect.Type)
                        {
                            case TraitEffectType.DamageDefensePercent:
                                {
                                    defensePercent += effect.Value;
                                    break;
                                }
                            case TraitEffectType.CriticalDefensePercent:
                                {
                                    critDefensePercent += effect.Value;
                                    break;
                                }
                        }
                    }

                    // Trait defence percentages subtract from the incoming multipliers; with a
                    // base of 0.2 and defence of 0.1 the multiplier becomes 0.1, so 10 points
                    // become 11.
                    var baseDamageMult = projectileDamageInfo.BaseDamageMultiplier - defensePercent;
                    var critDamageMult = projectileDamageInfo.CriticalDamageMultiplier - critDefensePercent;

                    // Engines and control surfaces scale by the critical multiplier, and every
                    // other part by the base one; for those parts the critical multiplier is
                    // zeroed so the recorded hit shows it did not apply.
                    switch (comp.Type())
                    {
                        case DamagePartType.Engine_Center:
                        case DamagePartType.Engine_Left:
                        case DamagePartType.Engine_Right:
                        case DamagePartType.Elevator_Left:
                        case DamagePartType.Rudder_Left:
                        case DamagePartType.Aileron_Left:
                        case DamagePartType.Aileron_Right:
                            {
                                damageTotal = (projectileDamageInfo.DamagePoints) * (1 + critDamageMult);
                                break;
                            }
                        default:
                            {
                                damageTotal = (projectileDamageInfo.DamagePoints) * (1 + baseDamageMult);
                                critDamageMult = 0.0f;
                                break;
                            }
                    }

                    // random damage position
                    var damagePos = GetRandomVertPointWithinRadius(bitTransform , distToDamage);

                    damageWorldPos = new Vector3(damagePos.x , damagePos.y , damagePos.z);

                    // DamageInfo is a value type, since it serves as a default parameter value
                    // elsewhere in this class, so this only changes the local copy. That copy is
                    // what the attacker is sent later: it has the new position but the unscaled
                    // damage points.
                    projectileDamageInfo.Position = damageWorldPos;
                    finalDamageInfo = new DamageInfo
                    {
                        AttackingPlaneID = projectileDamageInfo.AttackingPlaneID ,
                        SimTime = projectileDamageInfo.SimTime ,
                        EventType = projectileDamageInfo.EventType ,
                        HurtPlaneID = projectileDamageInfo.HurtPlaneID ,
                        PartType = projectileDamageInfo.PartType ,
                        ProjectileID = projectileDamageInfo.ProjectileID ,
                        Position = damageWorldPos ,
                        DamagePoints = damageTotal ,
                        BaseDamageMultiplier = baseDamageMult ,
                        CriticalDamageMultiplier = critDamageMult
                    };

                    comp.DamageMe(damageTotal , finalDamageInfo);

                    var attacker = Airspace.GetPlaneByID(projectileDamageInfo.AttackingPlaneID);

                    // The effect's up axis points along the line from the attacker's physics
                    // position to the impact, so the hit spray faces the direction the shot came
                    // from.
                    Vector3 fxOrientation = damageWorldPos - attacker._physicsStates.Position;
                    var qNormal = Quaternion.FromToRotation(Vector3.up , fxOrientation);
                    if (spawnFx)
                    {
                        var fx = PrefabLibrary.BulletHit();
                        FmodMasterController.GenerateSound(PrefabLibrary.Instance().SmallImpactSound() , (Vector3)damagePos);
                        FmodMasterController.GenerateSound(PrefabLibrary.Instance().ExplosionSound() , (Vector3)damagePos , .15f , 0.1f);
                        FxMaster.SpawnFxLive(fx , (Vector3)damagePos , _physicsStates.Velocity , qNormal);
                        ProjectileMaster.EnableFakeBulletViaID(projectileDamageInfo.ProjectileID , (Vector3)damagePos);
                        if (useScorches)
                        {
                            // requires two mesh colliders and mesh renderers
                            // if there's a decal prefab, we'll use that
                            if (dmgDecal)
                            {
                                // Decal prefabs take priority; they are parented to the fuselage
                                // renderer so they follow the model.
                                Instantiate(dmgDecal , (Vector3)damagePos , Quaternion.LookRotation((Vector3)(-damagePos)) , fuselageRenderer.transform);

                            }
                            else
                            {
                                // The w component holds the sampled vertex index. When no sample
                                // landed inside the radius, the fallback point has w of 0, so
                                // vertex 0's UV is used.
                                int vIdx = (int)damagePos.w;
                                Vector2 uv = fuselageRenderer.mesh.uv[vIdx];
                                //render to RT
                                if (!_dmgrt)
                                {
                                    _dmgrt = new RenderTexture(512 , 512 , 16 , RenderTextureFormat.ARGB32);
                                    _dmgrt.Create();
                                }
                                RenderTexture.active = _dmgrt;
                                GL.PushMatrix();
                                GL.LoadPixelMatrix(0 , 512 , 512 , 0);
                                // Converts UV to pixels on the 512 x 512 target with y flipped,
                                // because the pixel matrix puts its origin at the top-left; UV
                                // (0.25, 0.75) maps to (128, 128), and a 50 x 50 splat is centred
                                // there.
                                Vector2 p = new Vector2(uv.x * 512 , 512 - uv.y * 512);
                                Graphics.DrawTexture(new Rect(p.x - 25 , p.y - 25 , 50 , 50) , dmgSplat);
                                GL.PopMatrix();
                                RenderTexture.active = null;

                                fuselageRenderer.GetComponent<Renderer>().material.SetInt("_showScorches" , 1);
                                fuselageRenderer.GetComponent<Renderer>().material.SetTexture("_scorchRenderTexture" , _dmgrt);

                            }
                        }
                        _nextFxSpawnTime = _simStates.PhysicsStates.Time + GameplayParameters.ImpactFxCooldown_s;
                        _lastFxTypeSpawned = fx;
                    }

                    var createdState = comp.GetSimState();
                    // The hurt effect and any fluid or smoke trail start only on the hit that
                    // flips the component to Hurt. The trail's offset is stored in the aircraft's
                    // local space so it stays attached as the plane turns.
                    if (createdState.Status == DamageStatus.Hurt && createdState.StatusJustFlipped && spawnFx)
                    {
                        var hurtFx = PrefabLibrary.ComponentHurt();
                        FxMaster.SpawnFxLive(hurtFx , damagePos , _physicsStates.Velocity , qNormal);
                        if (comp._definition.CanLeakFluid || comp._definition.CanSmoke)
                        {
                            Vector3 vecToHit = damageWorldPos - _physicsStates.Position;
                            Vector3 vecToHitLocalized = Quaternion.Inverse(_physicsStates.AerodynamicQuaternion) * vecToHit;
                            FluidFxMaster.RequestFluid(comp._definition.FluidSchema , this , compIndex , vecToHitLocalized);
                        }
                    }
                }
            }

            // After the loop the hit is recorded once: the frame flag, the final scaled damage in
            // _damageTaken, the received lists, and the attacker's dealt list when that aircraft
            // can be found.
            _damagedThisFrame = true;
            _damageTaken.Add(finalDamageInfo.DamagePoints);
            RegisterDamageReceivedEvent(finalDamageInfo);

            var attackingAircraft = Airspace.GetPlaneByID(projectileDamageInfo.AttackingPlaneID);
            if (attackingAircraft != null)
            {
                attackingAircraft.RegisterDamageDealtEvent(projectileDamageInfo);
            }

            // The snapshot is rebuilt before the stat is emitted so KilledPlane and later readers
            // see the state after this hit.
            UpdateSimGameplayStates();

            ProjectileBuff buff = new ProjectileBuff();

            // The buff type is chosen from the incoming multipliers, before defences: a positive
            // base multiplier reports DamagePercent with that value, and anything else reports the
            // critical multiplier.
            if (projectileDamageInfo.BaseDamageMultiplier > 0f)
            {
                buff.Type = ProjectileBuffType.DamagePercent;
                buff.Value = projectileDamageInfo.BaseDamageMultiplier;
            }
            else
            {
                buff.Type = ProjectileBuffType.CriticalDamagePercent;
                buff.Value = projectileDamageInfo.CriticalDamageMultiplier;
            }

            // KilledPlane reflects _diedThisFrame, which this hit or an earlier one in the same
            // frame may have set.
            var damageStat = new DamageStatItem()
            {
                AttackingPlaneID = finalDamageInfo.AttackingPlaneID ,
                DamagedPlaneID = info.AirspaceID ,
                DamageAmount = finalDamageInfo.DamagePoints ,
                PartDamaged = finalDamageInfo.PartType ,
                KilledPlane = _diedThisFrame ,
                ProjectileBuff = buff ,
            };
            EventAggregator.Emit(EventDef.DamageDealt , damageStat);
        }

        public List<Vector3> GetDamageBitLocations_World()
        {
            // Maps each damage bit's local position to world space with the sim aerodynamic
            // quaternion and position; the result keeps the damage body's order.
            List<Vector3> retVal = new List<Vector3>();

            Quaternion q_rotated = _simStates.PhysicsStates.AerodynamicQuaternion;
            Vector3 translation = _simStates.PhysicsStates.Position;

            List<Vector3> localLocations = _damageBody._BitLocations_local;
            for (int i = 0 ; i < localLocations.Count ; i++)
            {
                Vector3 localLocation = localLocations[i];
                Vector3 val = q_rotated * localLocation;
                Vector3 dmgPosition = translation + val;

                retVal.Add(dmgPosition);
            }
            return retVal;
        }


        public void DamageAirframeComponents(Vector3 localDamagePosition , float damageAmount)
        {
            // Sorts a local hit position into fixed zones: x beyond plus or minus 2 is a side, z
            // below -3 is front, z above 0 is back, and y above 1 is on top. A hit at (3, 0, 1)
            // damages the right engine and right aileron.
            bool rightSide = localDamagePosition.x > 2.0f;
            bool leftSide = localDamagePosition.x < -2.0f;

            bool middlish = !rightSide && !leftSide;

            bool front = localDamagePosition.z < -3.0f;
            bool back = localDamagePosition.z > 0.0f;
            bool onTop = localDamagePosition.y > 1.0f;

            string debug = "";

            foreach (DamageComponent comp in _damageableComponents)
            {
                bool shouldDamageComp = false;
                switch (comp.Type())
                {
                    case DamagePartType.Engine_Center:
                        {
                            shouldDamageComp = middlish && back;
                            break;
                        }
                    case DamagePartType.Engine_Left:
                        {
                            shouldDamageComp = leftSide;
                            break;
                        }
                    case DamagePartType.Engine_Right:
                        {
                            shouldDamageComp = rightSide;
                            break;
                        }
                    case DamagePartType.Aileron_Right:
                        {
                            shouldDamageComp = rightSide;
                            break;
                        }
                    case DamagePartType.Aileron_Left:
                        {
                            shouldDamageComp = leftSide;
                            break;
                        }
                    case DamagePartType.Elevator_Left:
                        {
                            shouldDamageComp = middlish && front && !onTop;
                            break;
                        }
                    case DamagePartType.Rudder_Left:
                        {
                            shouldDamageComp = middlish && front && onTop;
                            break;
                        }
                }

                if (shouldDamageComp)
                {
                    // Damage applied here carries an empty DamageInfo, so no attacker is attached
                    // to it; a line is logged for every component, hit or not.
                    comp.DamageMe(damageAmount , new DamageInfo());
                    debug = this.name + ": " + comp.Type() + " is " + comp.GetSimState().Status.ToString() + " at " + localDamagePosition.ToString();
                }
                else
                {
                    debug = this.name + ": No Part Damaged at " + localDamagePosition.ToString();
                }
                Debug.Log(debug);
            }


        }

        public void SpawnDebris()
        {
            // Only clears the pending-debris flag set by KillAircraft.
            _markForDebrisSpawn = false;
        }

        public bool ShouldBail()
        {
            // Recommends bailing when any airframe part is destroyed, any engine is destroyed, or
            // a whole pitch or roll axis is lost.
            bool engineFailed = OneEngineHasDied();
            bool surfaceFailed = ControlAxisFailed();

            return (!AirframeIsIntact()) || engineFailed || surfaceFailed;
        }

        public bool OneEngineHasDied()
        {
            // Stops at the first destroyed engine found.
            bool engineHasDied = false;
            for (int i = 0 ; i < _damageableComponents.Count ; i++)
            {
                DamageComponent comp = _damageableComponents[i];
                if (comp.Type().IsEngine() && comp.IsDestroyed)
                {
                    engineHasDied = true;
                    break;
                }
            }
            return engineHasDied;
        }

        public bool HealthyEnoughToContinue()
        {
            // Needs combined engine health, an intact airframe, every control surface, a living
            // pilot and no ejection under way; any single failure returns false.
            bool enginesAreHealthy = EnginesAreHealthy();
            bool airframeIsHealthy = AirframeIsIntact();
            bool controlsAreHealthy = ControlsAreHealthy();

            bool pilotIsAlive = _pilotState.Alive;
            bool notEjected = (_ejectionState.EjectionInitialized == false);
            return enginesAreHealthy && airframeIsHealthy && controlsAreHealthy && pilotIsAlive && notEjected;
        }

        public bool EnginesAreHealthy()
        {
            // Compares combined engine HP against combined maximum HP and needs more than 55
            // percent; two 100 HP engines with 60 and 40 left give 0.5, which fails. With no
            // engine components the ratio is 0/0, which is NaN, so the test fails.
            float totalHPMax = 0f;
            float totalHPRemaining = 0f;
            for (int i = 0 ; i < _damageableComponents.Count ; i++)
            {
                DamageComponent comp = _damageableComponents[i];
                if (comp.Type().IsEngine())
                {
                    totalHPRemaining += comp.GetSimState().HPRemaining;
                    totalHPMax += comp._definition.TotalHP;
                }
            }

            return ((totalHPRemaining / totalHPMax) > 0.55f);
        }

        public bool ControlAxisFailed()
        {
            // Rudders are ignored. The result is true when every elevator or every aileron is
            // destroyed, and an aircraft with no elevators at all counts as having lost pitch.
            bool allPitchDestroyed = true;
            bool allRollDestroyed = true;
            for (int i = 0 ; i < _damageableComponents.Count ; i++)
            {
                DamageComponent comp = _damageableComponents[i];
                switch (comp.Type())
                {
                    case DamagePartType.Elevator_Left:
                    case DamagePartType.Elevator_Right:
                        {
                            if (!comp.IsDestroyed)
                            {
                                allPitchDestroyed = false;
                            }
                            break;
                        }
                    case DamagePartType.Rudder_Left:
                    case DamagePartType.Rudder_Right:
                    case DamagePartType.Rudder_Center:
                        {
                            break;
                        }
                    case DamagePartType.Aileron_Left:
                    case DamagePartType.Aileron_Right:
                        {
                            if (!comp.IsDestroyed)
                            {
                                allRollDestroyed = false;
                            }
                            break;
                        }
                }
            }

            return allPitchDestroyed || allRollDestroyed;
        }

        public bool ControlsAreHealthy()
        {
            // Returns false as soon as any elevator, rudder or aileron is destroyed.
            bool controlIsDestroyed = false;
            for (int i = 0 ; i < _damageableComponents.Count ; i++)
            {
                DamageComponent comp = _damageableComponents[i];
                var type = comp.Type();
                switch (type)
                {
                    case DamagePartType.Elevator_Left:
                    case DamagePartType.Elevator_Right:
                    case DamagePartType.Rudder_Left:
                    case DamagePartType.Rudder_Right:
                    case DamagePartType.Rudder_Center:
                    case DamagePartType.Aileron_Left:
                    case DamagePartType.Aileron_Right:
                        {
                            if (comp.IsDestroyed)
                            {
                                controlIsDestroyed = true;
                            }
                            break;
                        }
                }

                if (controlIsDestroyed)
                {
                    break;
                }
            }
            return !controlIsDestroyed;
        }

        public bool AirframeIsIntact()
        {
            // Returns false as soon as the fuselage, either wing or the tail is destroyed.
            bool airframeDestroyed = false;
            for (int i = 0 ; i < _damageableComponents.Count ; i++)
            {
                DamageComponent comp = _damageableComponents[i];
                var type = comp.Type();
                switch (type)
                {
                    case DamagePartType.Fuselage:
                    case DamagePartType.Wing_Left:
                    case DamagePartType.Wing_Right:
                    case DamagePartType.Tail:
                        {
                            if (comp.IsDestroyed)
                            {
                                airframeDestroyed = true;
                            }
                            break;
                        }
                }

                if (airframeDestroyed)
                {
                    break;
                }
            }
            return !airframeDestroyed;
        }

        private AircraftPhysicsStates _firstFrameStates;

        public Vector3 CalcAimpointToTarget(Aircraft targetAircraft)
        {
            // basic calc crappy
            Vector3 myPos = _simStates.PhysicsStates.Position;
            Vector3 myVel = _simStates.PhysicsStates.Velocity;
            Vector3 enemyPos = targetAircraft._simStates.PhysicsStates.Position;
            Vector3 enemyVel = targetAircraft._simStates.PhysicsStates.Velocity;

            // Lead point: closing speed is the relative velocity projected on the line to the
            // target plus bullet speed, and time of flight is distance over that. At 300 units
            // apart with no relative closing and a bullet speed of 600, t is 0.5 s, and the aim
            // point is the enemy position plus half its velocity.
            Vector3 myRelativeVel = myVel - enemyVel;
            Vector3 distanceVec = enemyPos - myPos;
            float closingSpeed = Vector3.Dot(distanceVec.normalized , myRelativeVel) + BulletSpeed;
            float t = distanceVec.magnitude / closingSpeed;
            Vector3 computedIntercept = enemyPos + (enemyVel * t);
            return computedIntercept;
        }

        public bool IsPullingTrigger()
        {
            // Firing needs all three: the fire command, a pilot who is alive, conscious and not
            // ejecting, and any live enemy whose lead point lies within the trigger cone around
            // the aerodynamic forward.
            bool triggerFired = _controlInputCommands.FireGuns;
            bool foundEnemyinMyCone = false;
            bool pilotCanFire = _pilotState.Alive && _pilotState.IsConscious && !_ejectionState.EjectionInitialized;

            var myPosition = _simStates.PhysicsStates.Position;

            var myForward = _simStates.PhysicsStates.AerodynamicQuaternion.Forward();

            var enemies = Airspace.GatherLiveEnemies(this);
            for (int i = 0 ; i < enemies.Count ; i++)
            {
                Aircraft enemy = enemies[i];
                Vector3 pointInSpace = CalcAimpointToTarget(enemy);

                var enemyPosition = pointInSpace;

                var currToEnemy = enemyPosition - myPosition;
                if (Vector3.Angle(myForward , currToEnemy) < GameplayParameters.Aircraft_PullTriggerConeAngleTolerance)
                {
                    foundEnemyinMyCone = true;
                    break;
                }
            }
            bool shouldFire = triggerFired && foundEnemyinMyCone && pilotCanFire;
            return shouldFire;
        }

        public int AmmoRemaining()
        {
            // Reads only the first weapon and returns 0 when the aircraft has none.
            int retVal = 0;
            if (Weapons.Count > 0)
            {
                retVal = Weapons[0].AmmoRemaining;
            }
            return retVal;
        }

        public float AmmoPercentage()
        {
            // Reads only the first weapon and returns 0 when the aircraft has none.
            float retVal = 0f;
            if (Weapons.Count > 0)
            {
                retVal = Weapons[0].AmmoPercentage;
            }

            return retVal;
        }

        public void AlignToTransform(Transform alignmentTarget)
        {
            // Replaces only the visible physics; the sim physics fields stay as they were. The
            // ghost's path is reset unconditionally, so a ghost must exist here.
            AircraftPhysicsStates physStates = TransformToPhysicsStates(alignmentTarget);
            AlignToStates(physStates);

            GhostObject.ResetPath();
        }

        public AircraftPhysicsStates TransformToPhysicsStates(Transform referenceTransform)
        {
            // Orientation and aerodynamic quaternion are both set from the transform's rotation,
            // and velocity points straight along its forward axis at the spawn speed. Throttle
            // starts at 0.7, and derivatives are computed with the current damage and performance
            // mods so the first frame is consistent.
            AircraftPhysicsStates states = new AircraftPhysicsStates();
            var aeroTransform = referenceTransform;
            states.Position = aeroTransform.position;
            states.Orientation = aeroTransform.rotation;
            states.AerodynamicQuaternion = aeroTransform.rotation;
            states.Time = SimulationMaster.CurrentSimTime;

            float speed = FlightModel.RatioToAirspeed(_InitialForwardSpeedRatio);
            if (_isBomber)
            {
                speed = FlightModel.RatioToAirspeed(GameplayParameters.Aircraft_BomberAirspeedRatio);
            }
            states.Velocity = (aeroTransform.forward) * speed;

            var controlInputs = new ControlInputs();
            controlInputs.Throttle = 0.7f;

            states.ControlInputStates = controlInputs;
            states.VelocityAngles = VehicleAngles.AnglesFromQuaternion(states.Orientation);
            states.NoseAngles = VehicleAngles.AnglesFromQuaternion(states.AerodynamicQuaternion);

            states.StateDerivatives = FlightModel.CalculateDerivatives(_aircraftDefinitionObject.data.AeroDefinition ,
                states ,
                controlInputs ,
                FlightModel.GetPhysicsTimestep() ,
                CumulativeDamageModification(),
                MyPerformanceMods());

            return states;
        }

        private void OnDestroy()
        {
            // Removes this plane from its section when it still has one.
            if (info.section != null)
            {
                info.section.RemovePlane(this);
            }
        }

        public void PrepareForPlanningPhase()
        {
            // The commands at planning start become the previous-turn values that GetControlLimits
            // centres on, so they have to be stored before anything below changes the commands.
            PrevControlInputs = ControlInputCommands;
            PrevTurnClimbCommands = TurnClimbCommands;

            // Autopilot and firing are cleared each planning phase and must be chosen again.
            _controlInputCommands.AllowAutopilotControl = false;
            _controlInputCommands.FireGuns = false;

            var currentStates = _simStates;

            // A passed-out pilot gets zero turn and climb. With wings-level active the override is
            // reapplied so AutoLevel recomputes the surfaces. Otherwise, the options may zero the
            // controls.
            if (currentStates.PilotStates.IsPassedOut)
            {
                TrySetTurnClimbCommands(Vector2.zero);
                return;
            }
            else
            {
                // if the guy has wings level override, we should probably pass it in 
                // and prevent the controls from getting zeroed out
                if (PrevControlInputs.WingsLevelOverride)
                {
                    TrySetControlInputCommands(PrevControlInputs);
                    return;
                }

                // Maybe zero it out for them
                if (OptionsModel.ZeroControlsOnturnStart)
                {
                    TrySetTurnClimbCommands(Vector2.zero);
                }
            }
        }

        public bool ControlInputsMatchPreviousTurn
        {
            // True when the current commands equal the ones stored at planning start, as judged by
            // ControlInputs.AreEqual.
            get { return ControlInputs.AreEqual(PrevControlInputs , ControlInputCommands); }
        }

        public ControlInputs TrySetTurnClimbCommands(Vector2 turnClimbCommands_In)
        {
            // A passed-out pilot is forced to zero turn and climb. Otherwise each value is clamped
            // to a range centred on the previous turn's turn and climb, for example previous 0.5
            // with 0.5 allowed change gives 0..1.
            Vector2 result = turnClimbCommands_In;
            var currentStates = _simStates;
            if (currentStates.PilotStates.IsPassedOut)
            {
                result = Vector2.zero;
            }
            else
            {
                var controlLimit = GetControlLimits;
                float clampedTurn = Mathf.Clamp(turnClimbCommands_In.x , controlLimit.TurnMinimum , controlLimit.TurnMaximum);
                float clampedClimb = Mathf.Clamp(turnClimbCommands_In.y , controlLimit.ClimbMinimum , controlLimit.ClimbMaximum);
                result = new Vector2(clampedTurn , clampedClimb);
            }
            _turnClimbCommands = result;

            ControlInputs controlInputs = ControlInputCommands;
            if (controlInputs.WingsLevelOverride)
            {
                // don't set previous turn climb commands while overriding the control inputs with wings-level
                TrySetControlInputCommands(controlInputs);
            }
            else
            {
                // Only pitch, roll and yaw are replaced, keeping throttle, firing and the target
                // ID. They go straight through SetControlInputCommands, so they are not clamped
                // again against the per-axis limits.
                ControlInputs newControlInputs = ConvertTurnClimbToThreeAxis(TurnClimbCommands);
                controlInputs.Pitch = newControlInputs.Pitch;
                controlInputs.Roll = newControlInputs.Roll;
                controlInputs.Yaw = newControlInputs.Yaw;
                SetControlInputCommands(controlInputs);
            }

            return _controlInputCommands;
        }

        public ControlInputs ConvertTurnClimbToThreeAxis(Vector2 turnClimbCommands_In)
        {
            // Curves from the autopilot personality map climb to pitch and turn to both roll and
            // yaw; the throttle of 1 here is not copied by TrySetTurnClimbCommands.
            float pitch = AutoPilotPersonality.ClimbToPitch.Evaluate(turnClimbCommands_In.y);
            float roll = AutoPilotPersonality.TurnToRoll.Evaluate(turnClimbCommands_In.x);
            float yaw = AutoPilotPersonality.TurnToYaw.Evaluate(turnClimbCommands_In.x);

            ControlInputs retVal = new ControlInputs()
            {
                Throttle = 1.0f ,
                Pitch = pitch ,
                Roll = roll ,
                Yaw = yaw
            };

            retVal = retVal.ClampedValues();
            return retVal;
        }

        public struct ControlLimitCheck
        {
            public bool PitchIsLimited;
            public bool RollIsLimited;
            public bool YawIsLimited;
        }

        public ControlLimitCheck AreControlsLimited(ControlInputs inputCommands)
        {
            // Checks each axis against the current limits without changing the commands.
            var limits = GetControlLimits;
            bool pitchIsLimited = inputCommands.Pitch > limits.PitchMaximum || inputCommands.Pitch < limits.PitchMinimum;
            bool rollIsLimited = inputCommands.Roll > limits.RollMaximum || inputCommands.Roll < limits.RollMinimum;
            bool yawIsLimited = inputCommands.Yaw > limits.YawMaximum || inputCommands.Yaw < limits.YawMinimum;

            return new ControlLimitCheck
            {
                PitchIsLimited = pitchIsLimited ,
                RollIsLimited = rollIsLimited ,
                YawIsLimited = yawIsLimited
            };
        }

        public ControlLimitCheck AreControlsLimited(Vector2 turnClimbCommands_in)
        {
            // Converts turn/climb through the same curves as TrySetTurnClimbCommands, then checks
            // the resulting pitch, roll and yaw.
            var controlInputs = ConvertTurnClimbToThreeAxis(turnClimbCommands_in);
            return AreControlsLimited(controlInputs);
        }

        public void ResetTurnClimb()
        {
            // Zero turn and climb, still clamped and converted like any other request.
            TrySetTurnClimbCommands(Vector2.zero);
        }

        public float GetMaxControlDeltaAllowed()
        {
            // 2 spans the whole -1..1 range, so with no reduction any setting can be reached in
            // one turn; a reduction of 1.5 leaves 0.5 of change per turn.
            return 2 - _controlDeltaReductionPerTurn;
        }

        public ControlSurfaceLimits GetControlLimits
        {
            get
            {

                // Refreshes the trait-derived mods on every read, which also updates the delta
                // reduction, authority and situational flag used just below.
                EvaluatePerformanceModsViaPilotTraits();
                float controlDeltaAllowed = GetMaxControlDeltaAllowed();

                Vector2 pitch = MinMaxControlValues(PrevControlInputs.Pitch , controlDeltaAllowed , _controlAuthorityMaxValue);
                Vector2 roll = MinMaxControlValues(PrevControlInputs.Roll , controlDeltaAllowed , _controlAuthorityMaxValue);
                Vector2 yaw = MinMaxControlValues(PrevControlInputs.Yaw , controlDeltaAllowed , _controlAuthorityMaxValue);

                Vector2 turn = MinMaxControlValues(PrevTurnClimbCommands.x , controlDeltaAllowed , _controlAuthorityMaxValue);
                Vector2 climb = MinMaxControlValues(PrevTurnClimbCommands.y , controlDeltaAllowed , _controlAuthorityMaxValue);

                return new ControlSurfaceLimits
                {
                    PitchMinimum = pitch.x ,
                    PitchMaximum = pitch.y ,
                    RollMinimum = roll.x ,
                    RollMaximum = roll.y ,
                    YawMinimum = yaw.x ,
                    YawMaximum = yaw.y ,
                    ClimbMinimum = climb.x ,
                    ClimbMaximum = climb.y ,
                    TurnMinimum = turn.x ,
                    TurnMaximum = turn.y ,
                    SituationalLimitActive = _situationalControlReductionActive
                };
            }
        }

        private Vector2 MinMaxControlValues(float lastTurnValue , float controlDeltaAllowed , float controlAuthorityAllowed)
        {
            // Allows the previous value plus or minus the per-turn change, capped by the
            // authority. For previous 0.5, change 0.5 and authority 0.7: max is min(0.7, 1.0) =
            // 0.7 and min is max(-0.7, 0) = 0, giving (0, 0.7). The result is returned as
            // (minimum, maximum).
            float maxControlToSet = lastTurnValue + controlDeltaAllowed;
            float minControlToSet = lastTurnValue - controlDeltaAllowed;

            float safeControlMax = Mathf.Min(controlAuthorityAllowed , maxControlToSet);
            float safeControlMin = Mathf.Max(-controlAuthorityAllowed , minControlToSet);

            float clampedMaximum = Mathf.Clamp(safeControlMax , -1f , 1f);
            float clampedMinimum = Mathf.Clamp(safeControlMin , -1f , 1f);
            return new Vector2(clampedMinimum , clampedMaximum);
        }

        public void TrySetControlInputCommands(ControlInputs controlInputsToSet)
        {
            // If we're overriding the control inputs,
            // grab the values and pass them in with our locked values
            if (controlInputsToSet.WingsLevelOverride)
            {
                var levelInputs = Autopilot.AutoLevel(this);
                controlInputsToSet.Pitch = levelInputs.Pitch;
                controlInputsToSet.Roll = levelInputs.Roll;
                controlInputsToSet.Yaw = levelInputs.Yaw;
            }
            var currentStates = _simStates;
            // A passed-out pilot's inputs go through PilotPassedOut and skip the clamping
            // entirely.
            if (currentStates.PilotStates.IsPassedOut)
            {
                controlInputsToSet = controlInputsToSet.PilotPassedOut();
                SetControlInputCommands(controlInputsToSet);
                return;
            }

            var controlLimit = GetControlLimits;
            float clampedPitch = Mathf.Clamp(controlInputsToSet.Pitch , controlLimit.PitchMinimum , controlLimit.PitchMaximum);
            float clampedRoll = Mathf.Clamp(controlInputsToSet.Roll , controlLimit.RollMinimum , controlLimit.RollMaximum);
            float clampedYaw = Mathf.Clamp(controlInputsToSet.Yaw , controlLimit.YawMinimum , controlLimit.YawMaximum);

            ControlInputs inputs = controlInputsToSet;
            inputs.Pitch = clampedPitch;
            inputs.Roll = clampedRoll;
            inputs.Yaw = clampedYaw;

            SetControlInputCommands(inputs);
        }

        public bool FiringGuns
        {
            // Needs both remaining shots and the fire command.
            get { return (_shotsRemaining > 0 && _controlInputCommands.FireGuns); }
        }

        private void SetControlInputCommands(ControlInputs controlInputsToSet)
        {
            // The single place where commands are stored apart from SetFiringGuns and the direct
            // FireGuns and autopilot writes; the gun override is applied before listeners are
            // told.
            _controlInputCommands = controlInputsToSet;
            if (_override_DisableGuns)
            {
                _controlInputCommands.FireGuns = false;
            }

            ControlInputCommandsUpdated?.Invoke(this , _controlInputCommands);

        }

        public void SetFiringGuns(bool firing)
        {
            // A passed-out pilot cannot fire. FireGuns is written straight onto the commands
            // without passing through SetControlInputCommands.
            var currentStates = _simStates;
            if (currentStates.PilotStates.IsPassedOut)
            {
                firing = false;
            }
            _controlInputCommands.FireGuns = firing;
            ControlInputCommandsUpdated?.Invoke(this , _controlInputCommands);
        }

        public void SetWingsLevelOverride(bool wingsLevelOverride)
        {
            // Goes through TrySetControlInputCommands so that turning the override on immediately
            // replaces the axes with AutoLevel output.
            ControlInputs controlInputs = _controlInputCommands;
            controlInputs.WingsLevelOverride = wingsLevelOverride;
            TrySetControlInputCommands(controlInputs);
        }

        public void SetAirspaceMode(AirspaceMode modeToEnable)
        {
            switch (modeToEnable)
            {

                case AirspaceMode.Observe:
                case AirspaceMode.Inactive:
                case AirspaceMode.Edit:
                    {
                        // Reset ghost/plane trails
                        // Reset cam master around plane

                        var states = _simStates;
                        // With more than one history entry loaded, these modes show the last
                        // recorded state; otherwise they show the live sim snapshot.
                        if (_gameplayStateHistory.Length > 1)
                        {
                            // if it's greater than, we're calling for reset, either when this plane is destroyed, or we change modes
                            var idx = _gameplayStateHistory.Length - 1;
                            states = _gameplayStateHistory[idx];
                        }
                        AlignToStates(states);
                        break;
                    }
                case AirspaceMode.Preview:
                    {
                        // Reset cam master around plane
                        AlignToStates(_simStates);

                        // A target that has died in the simulation is dropped when preview starts.
                        if (_enemyPlaneOfInterest != null)
                        {
                            if (!_enemyPlaneOfInterest.IsAlive_SimStates)
                            {
                                SetMyTarget(null);
                            }
                        }

                        break;
                    }
                case AirspaceMode.Review:
                    {
                        // Loads this plane's recent turn history from Airspace and shows its last
                        // entry; every later scrub indexes into this array.
                        _gameplayStateHistory = Airspace.RetrieveRecentTurnHistory(this);
                        var size = _gameplayStateHistory.Length;
                        var val = _gameplayStateHistory[size - 1];
                        ControlInputs lastControls = val.PhysicsStates.ControlInputCommands;
                        if (lastControls.AllowAutopilotControl == true)
                        {
                            var ghost = GhostObject;
                            var len = ghost.GameplayStatesPredicted.Length;
                            var predictedPositions = new Vector3[len];
                            var predictedStates = ghost.GameplayStatesPredicted;

                            for (int i = 0 ; i < len ; i++)
                            {
                                predictedPositions[i] = predictedStates[i].PhysicsStates.Position;
                            }
                        }
                        ScrubToFrame(_gameplayStateHistory.Length - 1);
                        break;
                    }
            }

            _currentAirspaceMode = modeToEnable;
        }

        public void SetHideMe(bool hideMe)
        {
            _hiding = hideMe;
        }

        public void RenderArt()
        {
            #region Cockpit
            if (_cockpitArtHierarchy != null)
            {
                var airspaceMode = Airspace.GetMode();
                // Hidden when the shown snapshot is escaped or fully destroyed, or when the plane
                // has escaped and the airspace is Live, which catches the case where the visible
                // snapshot predates the escape.
                if (_visibleStates.DamageStates.IsEscaped || (_isEscaped && airspaceMode == AirspaceMode.Live) || _visibleStates.DamageStates.FullyDestroyed)
                {
                    _cockpitArtHierarchy.gameObject.SetActive(false);
                }
                else
                {
                    _cockpitArtHierarchy.gameObject.SetActive(true);
                }
            }
            #endregion Cockpit

            #region Pilot
            bool ejectedCockpitExists = _ref_canopy_DeadArt != null;
            bool canopyExists = _ref_canopy_HealthyArt != null;
            if (ejectedCockpitExists || canopyExists)
            {
                // Both canopy objects stay visible until the shown snapshot has the canopy open.
                bool canopyVisible = _visibleStates.EjectionStates.CanopyOpened == false;
                if (ejectedCockpitExists)
                    _ref_canopy_DeadArt.gameObject.SetActive(canopyVisible);
                if (canopyExists)
                    _ref_canopy_HealthyArt.gameObject.SetActive(canopyVisible);
            }


            if (_pilotArtHierarchy != null)
            {
                var airspaceMode = Airspace.GetMode();
                if (_visibleStates.DamageStates.IsEscaped || (_isEscaped && airspaceMode == AirspaceMode.Live) || _visibleStates.DamageStates.FullyDestroyed)
                {
                    _pilotArtHierarchy.gameObject.SetActive(false);
                }
                else
                {
                    _pilotArtHierarchy.gameObject.SetActive(true);
                }
            }
            #endregion Pilot

            #region Body Art
            var stats = _visibleStates;
            // Intact art is shown unless the shown snapshot has a major structural loss or full
            // destruction, or the plane has escaped while the airspace is Live.
            if (!(stats.DamageStates.MajorDebrisFailure || stats.DamageStates.FullyDestroyed) && (!_isEscaped || Airspace.GetMode() != AirspaceMode.Live))
            {
                DebrisArtHeirarchy.SetActive(false);
                HealthyArtHeirarchy.SetActive(true);

                foreach (DamageComponentArt art in ArtToDamage)
                {
                    foreach (DamageComponent comp in _damageableComponents)
                    {
                        if (comp.Type() == art.PartType)
                        {
                            // Per part: Healthy shows the healthy art; Hurt shows the hurt art if
                            // there is one; Destroyed either hides everything or shows hurt art
                            // (healthy art when no hurt art exists), depending on
                            // DisableOnDestroyed.
                            var status = comp.GetSimState().Status;
                            switch (status)
                            {
                                case DamageStatus.Healthy:
                                    {
                                        art.HealthyArt.SetActive(true);
                                        if (art.HurtArt != null)
                                        {
                                            art.HurtArt.SetActive(false);
                                        }

                                        break;
                                    }

                                case DamageStatus.Hurt:
                                    {
                                        if (art.HurtArt != null)
                                        {
                                            art.HurtArt.SetActive(true);
                                            art.HealthyArt.SetActive(false);
                                        }
                                        else
                                        {
                                            art.HealthyArt.SetActive(true);
                                        }
                                        break;
                                    }

                                case DamageStatus.Destroyed:
                                    {
                                        if (art.DisableOnDestroyed == true)
                                        {
                                            art.HealthyArt.SetActive(false);
                                            if (art.HurtArt != null)
                                            {
                                                art.HurtArt.SetActive(false);
                                            }
                                        }
                                        else
                                        {
                                            if (art.HurtArt != null)
                                            {
                                                art.HurtArt.SetActive(true);
                                            }
                                            else
                                            {
                                                art.HealthyArt.SetActive(true);
                                            }
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            else
            {
                HealthyArtHeirarchy.SetActive(false);
                // The wreck is hidden entirely once fully destroyed or escaped; otherwise the
                // debris hierarchy shows, with each part's _IsWreckage shader value 0 while the
                // part lives and 1 once destroyed.
                if (_visibleStates.DamageStates.FullyDestroyed || _visibleStates.DamageStates.IsEscaped || (_isEscaped && Airspace.GetMode() == AirspaceMode.Live))
                {
                    DebrisArtHeirarchy.SetActive(false);
                }
                else
                {
                    DebrisArtHeirarchy.SetActive(true);
                    foreach (DamageComponentArt art in ArtToDamage)
                    {
                        foreach (DamageComponent comp in _damageableComponents)
                        {
                            if (comp.Type() == art.PartType)
                            {
                                var status = comp.GetSimState().Status;
                                switch (status)
                                {
                                    case DamageStatus.Healthy:
                                    case DamageStatus.Hurt:
                                        {
                                            art.DeadHeirarchyObject.SetActive(true);
                                            foreach (var rendr in art.RenderersToMarkDamaged_DeadArt)
                                            {
                                                rendr.material.SetFloat("_IsWreckage" , 0);
                                            }
                                            break;
                                        }

                                    case DamageStatus.Destroyed:
                                        {
                                            if (art.DisableOnDestroyed == true)
                                            {
                                                art.DeadHeirarchyObject.SetActive(false);
                                            }
                                            foreach (var rendr in art.RenderersToMarkDamaged_DeadArt)
                                            {
                                                rendr.material.SetFloat("_IsWreckage" , 1);
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }

            #endregion Body Art
        }

        /// <summary>
        /// Rebuilt from child objects on every snapshot rebuild and stepped by ScrubToFrame.
        /// </summary>
        protected List<PropRotator> PropsToRotate = new List<PropRotator>();

        public void ScrubToFrame(int frameIndex)
        {
            // Out-of-range indices are clamped to the history. Aligning also writes that frame's
            // damage back onto the components. Props step once per call in the direction of
            // travel, whatever the size of the jump.
            if (frameIndex < 0)
            {
                frameIndex = 0;
            }
            else if (frameIndex >= _gameplayStateHistory.Length)
            {
                frameIndex = _gameplayStateHistory.Length - 1;
            }

            AircraftGameplayStates targetState = _gameplayStateHistory[frameIndex];

            AlignToStates(targetState);
            if (frameIndex > _lastFrameIndex)
            {
                foreach (PropRotator prop in PropsToRotate)
                {
                    prop.RotateStepForward();
                }
            }
            else if (frameIndex < _lastFrameIndex)
            {
                foreach (PropRotator prop in PropsToRotate)
                {
                    prop.RotateStepBackward();
                }
            }
            _lastFrameIndex = frameIndex;
        }



        public void InitializeStates()
        {
            // Builds first-frame physics from the transform and a fresh, fully rested, conscious
            // pilot, then rebuilds the snapshot and shows it.
            AircraftPhysicsStates newStates = TransformToPhysicsStates(this.transform);
            _firstFrameStates = newStates;
            _physicsStates = newStates;
            _pilotState = new AircraftPilotStates()
            {
                Alive = true ,
                BloodInHead = 1.0f ,
                Stamina = 1.0f ,
                BlackoutGFloor = GameplayParameters.Pilot_ConsciousnessFloor_Gs ,
                StaminaGFloor = GameplayParameters.Pilot_StaminaFloor_Gs
            };

            UpdateSimGameplayStates();
            AlignToStates(_simStates);
        }

        public void SetPilotStamina(float staminaRatio)
        {
            // Clamps the ratio to 0..1 and rebuilds the snapshot so the new stamina shows up
            // immediately.
            float clampedStamina = Mathf.Clamp(staminaRatio , 0f , 1.0f);
            var pilotState = _pilotState;
            pilotState.Stamina = clampedStamina;
            _pilotState = pilotState;
            UpdateSimGameplayStates();
        }

        public void SetAirspeedRatio(float airspeedRatio)
        {
            // Keeps position and orientation and points the whole velocity along the body's
            // forward axis at the requested airspeed.
            AircraftPhysicsStates currStates = _physicsStates;

            AircraftPhysicsStates newStates = currStates;
            float airspeed = FlightModel.RatioToAirspeed(airspeedRatio);
            newStates.Velocity = (currStates.Orientation.Forward()) * airspeed;
            SetSimPhysicsState(newStates);
        }

        public float GetAirspeedRatio()
        {
            return FlightModel.AirspeedRatio(_physicsStates.Velocity.magnitude);
        }

        public void SetSimPhysicsState(AircraftPhysicsStates physicsStates)
        {
            // Replaces the sim physics, rebuilds and shows the new snapshot, and resets the ghost
            // path when there is a ghost.
            _physicsStates = physicsStates;
            UpdateSimGameplayStates();
            AlignToStates(_simStates);
            if (GhostObject != null)
            {
                GhostObject.ResetPath();
            }
        }

        public void AlignToStates(AircraftGameplayStates statesToSet)
        {
            // The only writer of _visibleStates. It moves the transform and pushes the snapshot's
            // damage states onto the components, so a later GetSimState reflects this snapshot,
            // and then refreshes engine audio.
            _visibleStates = statesToSet;
            var physicsState = _visibleStates.PhysicsStates;

            transform.position = physicsState.Position;
            transform.rotation = physicsState.AerodynamicQuaternion;
            SetDamageStates(statesToSet.DamageStates);
            SetFMODParams();
        }

        public void AlignToStates(AircraftPhysicsStates physicsStatesToSet)
        {
            // Swaps only the physics on the current visible snapshot, keeping its damage, ejection
            // and pilot states.
            var statesCopy = _visibleStates;
            statesCopy.PhysicsStates = physicsStatesToSet;
            AlignToStates(statesCopy);
        }

        public AircraftPerformanceMods MyPerformanceMods()
        {
            AircraftPerformanceMods retVal = new AircraftPerformanceMods();

            // Returns whatever the trait mods held after the last
            // EvaluatePerformanceModsViaPilotTraits run, which happens on every GetControlLimits
            // read.
            if (_usePerformanceModOverrides)
            {
                retVal = _performancModOverrides;
            }
            else
            {
                retVal = _pilotTraitPerformanceMods;
            }

            return retVal;
        }

        public void EvaluatePerformanceModsViaPilotTraits()
        {
            // Adds up effects from every trait whose condition holds now. Deltas of 0.5 and 1.5
            // sum to 2.0, clamp to 1.8 and leave 0.2 of change per turn; an authority reduction of
            // 0.3 leaves a maximum of 0.7. Thrust and dive flags are set when any active trait has
            // them, and the G floor deltas are summed.
            AircraftPerformanceMods result = new AircraftPerformanceMods();

            float maxControlAllowance = 0f;
            float authorityTaken = 0f;
            bool lowspeedBoost = false;
            bool highspeedBoost = false;
            bool fastDive = false;
            float staminaFloorReduction = 0f;
            float blackoutFloorReduction = 0f;

            bool anyConditionalApplicable = false;

            var traits = _pilot.Traits;

            for (int t = 0; t < traits.Count; t++)
            {
                var trait = traits[t];
                var effects = trait.Effects;

                if (trait.EvaluateAgainstAircraft_SimStates(this) == true)
                {
                    for (int i = 0; i < effects.Count; i++)
                    {
                        var effect = effects[i];
                        switch (effect.Type)
                        {
                            case TraitEffectType.LimitControlDelta:
                                {
                                    maxControlAllowance += effect.Value;

                                    // Only traits that are not AlwaysActive mark the limit as
                                    // situational.
                                    if (!trait.AlwaysActive)
                                    {
                                        anyConditionalApplicable = true;
                                    }

                                    break;
                                }
                            case TraitEffectType.LowspeedThrustBoost:
                                {
                                    lowspeedBoost = true;
                                    break;
                                }
                            case TraitEffectType.HighspeedThrustBoost:
                                {
                                    highspeedBoost = true;
                                    break;
                                }
                            case TraitEffectType.FastDive:
                                {
                                    fastDive = true;
                                    break;
                                }
                            case TraitEffectType.ControlAuthorityReduction:
                                {
                                    authorityTaken += effect.Value;

                                    if (!trait.AlwaysActive)
                                    {
                                        anyConditionalApplicable = true;
                                    }
                                    break;
                                }

                            case TraitEffectType.StaminaGFloor_Delta:
                                {
                                    staminaFloorReduction += effect.Value;
                                    break;
                                }
                            case TraitEffectType.BlackoutGFloor_Delta:
                                {
                                    blackoutFloorReduction += effect.Value;
                                    break;
                                }
                        }
                    }
                }
            }

            var clampedControlAllowance = Mathf.Clamp(maxControlAllowance , 0f , 1.8f);
            _controlDeltaReductionPerTurn = clampedControlAllowance;

            var clampedAuthorityAllowance = Mathf.Clamp(authorityTaken , 0f , 0.9f);
            _controlAuthorityMaxValue = 1.0f - clampedAuthorityAllowance;

            _situationalControlReductionActive = anyConditionalApplicable;
            result.DiveDragFactor = fastDive;
            result.HighSpeedThrustBoost = highspeedBoost;
            result.LowSpeedThrustBoost = lowspeedBoost;
            result.StaminaGFloor_Delta = staminaFloorReduction;
            result.BlackoutGFloor_Delta = blackoutFloorReduction;
            _pilotTraitPerformanceMods = result;
        }


        public AircraftPhysicsStates[] PredictFlightpath(AircraftPhysicsStates initialState , int frameCount , ControlInputs predictedInputs)
        {
            // frameCount must be at least 1, since entry 0 is always written. Each following frame
            // integrates from the one before with the same inputs, and the damage modification and
            // pilot mods are fixed at the moment of the call.
            AircraftPhysicsStates[] flightPath = new AircraftPhysicsStates[frameCount];
            flightPath[0] = initialState;

            AircraftPhysicsStates previousFrame = new AircraftPhysicsStates();
            previousFrame = flightPath[0];

            AircraftPhysicsStates newFrame = new AircraftPhysicsStates();

            var damageModification = CumulativeDamageModification();

            float timestep = FlightModel.Instance().PhysicsTimestep;
            var pilotMods = MyPerformanceMods();
            if (_usePerformanceModOverrides)
            {
                pilotMods = _performancModOverrides;
            }

            for (int i = 1 ; i < frameCount ; i++)
            {
                AircraftStateDerivatives derivs = FlightModel.CalculateDerivatives(_aircraftDefinitionObject.data.AeroDefinition , previousFrame , predictedInputs , timestep , damageModification , pilotMods);
                newFrame = FlightModel.IntegrateAircraftStates(previousFrame , derivs , timestep);
                flightPath[i] = newFrame;
                previousFrame = newFrame;
            }

            return flightPath;
        }

        public AircraftPhysicsStates[] PredictFlightpath(int frameCount , ControlInputs predictedInputs)
        {
            return PredictFlightpath(_physicsStates , frameCount , predictedInputs);
        }

        public AircraftGameplayStates[] PredictGameplayStates(AircraftGameplayStates initialState , int frameCount , ControlInputs predictedInputs)
        {
            // Only physics is predicted; every predicted frame copies the damage states and
            // trigger flag of entry 0 and leaves pilot, ejection and event fields at their
            // defaults.
            AircraftPhysicsStates[] _postprocessedFrames = PredictFlightpath(initialState.PhysicsStates , frameCount , predictedInputs);

            AircraftGameplayStates[] predictedStates = new AircraftGameplayStates[frameCount];
            predictedStates[0] = initialState;

            for (int i = 1 ; i < frameCount ; i++)
            {
                AircraftGameplayStates newStates = new AircraftGameplayStates();
                newStates.PhysicsStates = _postprocessedFrames[i];
                newStates.StressLoads = new AircraftStressLoads(newStates.PhysicsStates);
                newStates.DamageStates = predictedStates[0].DamageStates;
                newStates.PullingTrigger = predictedStates[0].PullingTrigger;
                predictedStates[i] = newStates;
            }

            return predictedStates;
        }

        public AircraftGameplayStates[] PredictGameplayStates(int frameCount , ControlInputs predictedInputs)
        {
            return PredictGameplayStates(_simStates , frameCount , predictedInputs);
        }

        /// <summary>
        /// Fuselage mesh data cached once in Awake for random impact sampling; the vertex indices
        /// stored in impact points refer to these arrays.
        /// </summary>
        private Vector3[] _myMeshVertices;
        private Vector3[] _myMeshNormals;
        private int _myVertexCount;

        private PaletteData _myPalette;


        public void HandleID()
        {
            // The serial and pilot name are filled in before the ID texture is built, so the panel
            // can show them.
            GenerateID();
            GeneratePilotName();

            iDPanelGenerator.BuildIDTexture();
        }

        public float debugLength = 10.0f;
        private void GenerateID()
        {
            var vals = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var sqID = vals.ToCharArray();
            
            // Pads the serial up to five characters with random letters and digits; a serial that
            // already has five or more characters is left as it is.
            while (info.aircraftSerialNo.Length < 5)
            {
                info.aircraftSerialNo += sqID[UnityEngine.Random.Range(0 , sqID.Length)].ToString();
            }
        }

        public void GenerateSquadronID(AirForceType airforce)
        {
            // The Royal Air Force gets a random letter and every other air force a random digit
            // from 0 to 9, since the integer Range excludes its upper bound; the result is written
            // to info.sectionID.
            if (airforce == AirForceType.RoyalAirForce)
            {
                var vals = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                var v = vals.ToCharArray();
                info.sectionID = v[UnityEngine.Random.Range(0 , v.Length)].ToString();
            }
            else
            {
                var v = UnityEngine.Random.Range(0 , 10);
                info.sectionID = v.ToString();
            }
            
        }

        public DroneFlightType _botOverride_DroneFlightType = DroneFlightType.LevelWings;
        public bool _botOverride_FlyAsDrone = false;
        
        private void GeneratePilotName()
        {
            if (_pilot.Name == "")
            {
                _pilot.Name = new PilotNameGenerator().GenerateName(_pilot.Nationality);
            }
        }

        private void CacheMeshData()
        {
            // Read once in Awake; later changes to the mesh are not picked up by the impact
            // sampling.
            _myMeshNormals = fuselageRenderer.mesh.normals;
            _myMeshVertices = fuselageRenderer.mesh.vertices;
            _myVertexCount = fuselageRenderer.mesh.vertexCount;
        }

        public Vector4 GetRandomImpactPoint()
        {
            // Picks a random cached vertex, moves it 0.1 inward along its normal, converts it to
            // world space, and puts the vertex index in w for the UV lookup in HandleDamageType.
            int vertexIndex = UnityEngine.Random.Range(0, _myVertexCount);
            float kindOfRadius = 0.1f;

            Vector3 vertexPos = _myMeshVertices[vertexIndex];
            Vector3 vertexNormal = _myMeshNormals[vertexIndex];
            Vector3 impactPoint = vertexPos - vertexNormal * kindOfRadius;
            Vector4 outvec = fuselageRenderer.transform.TransformPoint(impactPoint);
            outvec.w = vertexIndex;

            return outvec;
        }

        public Vector4 GetRandomVertPointWithinRadius(Transform centerPoint , float radius)
        {
            // Tries random impact points until one lies within the radius of the centre, testing
            // at most 100 and never more than the mesh's vertex count. If none fits it returns the
            // centre's position with w of 0.
            Vector4 retVal = centerPoint.position;
            int iterator = 0;
            for (int i = 0 ; i < fuselageRenderer.mesh.vertexCount ; i++)
            {
                Vector4 v = GetRandomImpactPoint();
                iterator++;
                if (iterator > 100)
                {
                    break;
                }

                if (Vector3.Distance(v , centerPoint.position) < radius)
                {
                    retVal = v;
                    break;
                }
            }

            return retVal;
        }

        #region AI
        public float DistanceToAircraft_SimStates(Aircraft otherPlane)
        {
            // Straight-line distance between the two aircraft's sim positions.
            return (otherPlane._simStates.PhysicsStates.Position - _simStates.PhysicsStates.Position).magnitude;
        }
        public Vector3 LocalOffsetToWorldspace_SimStates(Vector3 localPositionOffset)
        {
            // Rotates the offset by the sim Orientation, not the aerodynamic quaternion, before
            // adding the position.
            Vector3 transformToOrigin = _simStates.PhysicsStates.Position;
            Vector3 searchPosition = _simStates.PhysicsStates.Orientation * localPositionOffset;
            return transformToOrigin + searchPosition;
        }

        #region AI Arguments Flow

        public EngagementDefinition MeToTargetStates(Vector3 targetPosition , Vector3 targetVelocity)
        {
            // Builds an engagement description from this aircraft's sim position, velocity and
            // orientation to the given target, using this aircraft's bullet speed.
            var myStates = _simStates.PhysicsStates;
            return EngagementDefinition.CalculateTargetStates(myStates.Position , myStates.Velocity , myStates.Orientation , targetPosition , targetVelocity , BulletSpeed);
        }

        public ControlInputs PointAtTarget()
        {
            ControlInputs _retVal = new ControlInputs();

            // Steers toward the last state of the target's predicted ghost path; with no target it
            // returns default inputs. The target must have a ghost with at least one predicted
            // state.
            if (_enemyPlaneOfInterest != null)
            {
                var targetFuturePath = _enemyPlaneOfInterest.GhostObject;

                var targetStates_Current = targetFuturePath.GameplayStatesPredicted[0].PhysicsStates;
                var targetStates_Forward = targetFuturePath.GameplayStatesPredicted[targetFuturePath.GameplayStatesPredicted.Length - 1].PhysicsStates;

                var currentEngagementDefinition = MeToTargetStates(targetStates_Current.Position , targetStates_Current.Velocity);
                var realtimeEngagementDefinition = MeToTargetStates(targetStates_Forward.Position , targetStates_Forward.Velocity);
                _retVal = Autopilot.DirectTurnInputs(this , targetStates_Forward);
            }

            return _retVal;
        }

        public ControlInputs ChaseTarget()
        {
            // Without a target it chases a point 500 units straight ahead, which keeps the
            // aircraft flying level along its current heading.
            Vector3 pointInSpace = _simStates.PhysicsStates.Position + (_simStates.PhysicsStates.Orientation.Forward() * 500f);

            if (_enemyPlaneOfInterest != null)
            {
                pointInSpace = _enemyPlaneOfInterest._simStates.PhysicsStates.Position;
            }

            return ChasePointInSpace(pointInSpace);
        }

        public ControlInputs ChasePointInSpace(Vector3 pointInSpace)
        {
            // Autopilot chase inputs at full throttle. Roll comes from the signed angle between
            // the right vector and the side the target lies on, divided by the error that gives
            // full gain and clamped; an error of 60 with a 30 degree angle gives 0.5.
            ControlInputs _retVal = new ControlInputs()
            {
                AllowAutopilotControl = true ,
                Throttle = 1.0f
            };

            var targetWorldPoint = pointInSpace;
            var mySimStates = _simStates.PhysicsStates;
            var toTarget = targetWorldPoint - mySimStates.Position;
            float angleToTarget = Vector3.Angle(mySimStates.Forward_Aero() , toTarget);

            var myRight = mySimStates.Right();

            var myDown = mySimStates.Back();

            // Calculate Roll Angle to Target
            var rightDir = Vector3.Cross(toTarget , mySimStates.Forward());

            float errorForMax = AutoPilotPersonality.AP_Chasing_RollErrorForMaxGain;
            float target_Roll = Mathf.Clamp(Vector3.SignedAngle(myRight , rightDir , myDown) / errorForMax , -1.0f , 1.0f);
            // Inside 20 degrees of the nose roll is zeroed, so small corrections come from pitch
            // and yaw alone.
            if (angleToTarget < 20.0f)
            {
                target_Roll = 0;
            }

            float pitchErrorForMax = AutoPilotPersonality.AP_Chasing_PitchErrorForMaxGain;
            float rawPitchError = Vector3.SignedAngle(mySimStates.Velocity , toTarget , myRight) / pitchErrorForMax;

            var curve = AutoPilotPersonality.AP_Chasing_SmallAngleScalar;

            float pitchAngleScalar = curve.Evaluate(rawPitchError);
            // Pitch and yaw divide the signed angle from the velocity vector by their full-gain
            // error, multiply by the personality curve evaluated at that ratio, and clamp to
            // -1..1; yaw reuses the same curve as pitch.
            float target_Pitch = Mathf.Clamp(rawPitchError * pitchAngleScalar , -1.0f , 1.0f);

            var yawErrorForMax = AutoPilotPersonality.AP_Chasing_YawErrorForMaxGain;
            var rawYawError = Vector3.SignedAngle(mySimStates.Velocity , toTarget , mySimStates.Up()) / yawErrorForMax;

            pitchAngleScalar = curve.Evaluate(rawYawError);
            float target_Yaw = Mathf.Clamp(rawYawError * pitchAngleScalar , -1.0f , 1.0f);

            _retVal.Roll = target_Roll;
            _retVal.Pitch = target_Pitch;
            _retVal.Yaw = target_Yaw;

            return _retVal;
        }
        #endregion

        private CyreNor.AISystem.AIPlayerPersonality _aiPersonality;
        public CyreNor.AISystem.AIPlayerPersonality AIPersonality
        {
            get
            {
                // Falls back to the AI manager's default personality whenever none has been set,
                // without storing it.
                return _aiPersonality != null ? _aiPersonality : ScrambleEngineManager.AIManager.DefaultAIPersonality;
            }

            set
            {
                _aiPersonality = value;
            }
        }

        private CyreNor.AISystem.AIShowTruth _defaultShowTruthStatus;
        public CyreNor.AISystem.AIShowTruth DefaultShowTruthStatus
        {
            get => _defaultShowTruthStatus;
            set => _defaultShowTruthStatus = value;
        }

        private CyreNor.AISystem.AIDifficulty _defaultAIDifficulty = CyreNor.AISystem.AIDifficulty.Medium;
        public CyreNor.AISystem.AIDifficulty DefaultAIDifficulty
        {
            get => _defaultAIDifficulty;
            set => _defaultAIDifficulty = value;
        }

        #endregion

        #region FMOD

        /// <summary>
        /// Engine components found lazily by SetFMODParams and reused for the emitter parameters.
        /// </summary>
        private DamageComponent _centerEngineComponent;
        private DamageComponent _leftEngineComponent;
        private DamageComponent _rightEngineComponent;

        protected void SetFMODParams()
        {
            // Runs only when at least one engine emitter exists. Every value comes from the
            // visible snapshot, so audio follows scrubbing and previews rather than the live
            // simulation.
            if (CenterEngineFmodEmitter != null || RightEngineFmodEmitter != null || LeftEngineFmodEmitter != null)
            {
                var throttle = _visibleStates.PhysicsStates.ControlInputStates.Throttle;
                AircraftGameplayStates simStates = _visibleStates;
                float airspeedRatio = simStates.PhysicsStates.AirspeedRatio;
                float load = FmodMasterController.EngineLoadVsThrottleAirspeedRatio(throttle , airspeedRatio);

                // The search repeats until a center engine and at least one side engine are
                // cached, so an aircraft that lacks either scans its components on every call.
                if (_centerEngineComponent == null || (_leftEngineComponent == null && _rightEngineComponent == null)) // don't check against right engine
                {
                    foreach (DamageComponent comp in _damageableComponents)
                    {
                        var type = comp._definition.PartType;
                        if (type == DamagePartType.Engine_Center)
                        {
                            _centerEngineComponent = comp;
                        }
                        else if (type == DamagePartType.Engine_Left)
                        {
                            _leftEngineComponent = comp;
                        }
                        else if (type == DamagePartType.Engine_Right)
                        {
                            _rightEngineComponent = comp;
                        }
                    }

                }

                var position = _visibleStates.PhysicsStates.Position;

                var fmodPos = _visibleStates.PhysicsStates.Position.UnityVectorToFmodVector();
                var fmodVel = _visibleStates.PhysicsStates.Velocity.UnityVectorToFmodVector();
                var fmodForward = _visibleStates.PhysicsStates.Forward_Aero().UnityVectorToFmodVector();
                var fmodUp = _visibleStates.PhysicsStates.UpAero().UnityVectorToFmodVector();
                ATTRIBUTES_3D attr3d = new ATTRIBUTES_3D
                {
                    position = fmodPos ,
                    velocity = fmodVel ,
                    forward = fmodForward ,
                    up = fmodUp
                };

                // Each emitter sits at the visible position plus the local offset stored in Start,
                // added without rotation. The shared attributes are reused, with only the position
                // overwritten for each engine.
                if (CenterEngineFmodEmitter != null && _centerEngineComponent != null)
                {
                    var localPosOffset = _centerEngine_localPosOffset;
                    var newPosition = position + localPosOffset;
                    var fmodPositionLocal = newPosition.UnityVectorToFmodVector();
                    attr3d.position = fmodPositionLocal;
                    SetEngineEmitterParameters(CenterEngineFmodEmitter , load * _centerEngineRandomNoise , _centerEngineComponent.GetSimState() , attr3d);
                }
                if (LeftEngineFmodEmitter != null && _leftEngineComponent != null)
                {
                    var localPosOffset = _leftEngine_localPosOffset;
                    var newPosition = position + localPosOffset;
                    var fmodPositionLocal = newPosition.UnityVectorToFmodVector();
                    attr3d.position = fmodPositionLocal;
                    SetEngineEmitterParameters(LeftEngineFmodEmitter , load * _leftEngineRandomNoise , _leftEngineComponent.GetSimState() , attr3d);
                }
                if (RightEngineFmodEmitter != null && _rightEngineComponent != null)
                {
                    var localPosOffset = _rightEngine_localPosOffset;
                    var newPosition = position + localPosOffset;
                    var fmodPositionLocal = newPosition.UnityVectorToFmodVector();
                    attr3d.position = fmodPositionLocal;
                    SetEngineEmitterParameters(RightEngineFmodEmitter , load * _rightEngineRandomNoise , _rightEngineComponent.GetSimState() , attr3d);
                }
            }
        }

        protected void SetEngineEmitterParameters(StudioEventEmitter emitter , float load , DamageComponentState damageState , ATTRIBUTES_3D fmodAttributes)
        {
            // DamageRatio is 1 when hurt and 0 otherwise, and Running drops to 0 only once the
            // engine is destroyed.
            bool hurt = damageState.Status == DamageStatus.Hurt;
            bool shouldRun = !(damageState.Status == DamageStatus.Destroyed);
            emitter.SetParameter("LOAD" , load , false);
            emitter.SetParameter("DamageRatio" , Convert.ToSingle(hurt));
            emitter.SetParameter("Running" , Convert.ToSingle(shouldRun));
            emitter.EventInstance.set3DAttributes(fmodAttributes);
        } 

        /// <summary>
        /// Emitters are optional; a null emitter is skipped, and its random noise and offset are
        /// never set.
        /// </summary>
        public StudioEventEmitter CenterEngineFmodEmitter;
        protected float _centerEngineRandomNoise;
        protected Vector3 _centerEngine_localPosOffset;

        public StudioEventEmitter LeftEngineFmodEmitter;
        protected float _leftEngineRandomNoise;
        protected Vector3 _leftEngine_localPosOffset;

        public StudioEventEmitter RightEngineFmodEmitter;
        protected float _rightEngineRandomNoise;
        protected Vector3 _rightEngine_localPosOffset;

        #endregion

        #region DAMAGE
        /// <summary>
        /// With scorches on, each hit either places the decal prefab or, when there is none, paints
        /// the splat texture into a render texture created on first use and bound to the fuselage
        /// material.
        /// </summary>
        public bool useScorches = false;
        public GameObject dmgDecal;
        public Texture2D dmgSplat;
        RenderTexture _dmgrt;

        /// <summary>
        /// Next time an impact effect may spawn and the effect last spawned, both written by
        /// HandleDamageType.
        /// </summary>
        protected float _nextFxSpawnTime;
        private ScrambleFxSchema _lastFxTypeSpawned;

        /// <summary>
        /// Cleared by PrepForSimulationFrame and copied into each snapshot by
        /// BuildSimEventStructure.
        /// </summary>
        private List<DamageInfo> _damagesDealtThisFrame = new List<DamageInfo>();
        private List<DamageInfo> _damageReceivedThisFrame = new List<DamageInfo>();
        private List<DamageInfo> _failuresThisFrame = new List<DamageInfo>();
        private List<DamageInfo> _criticalEventsThisFrame = new List<DamageInfo>();
        private List<AircraftKillEvent> _killEventsThisFrame = new List<AircraftKillEvent>();
        private List<AircraftMiscEvent> _miscEventsThisFrame = new List<AircraftMiscEvent>();
        /// <summary>
        /// Kept for the whole match: the received list drives kill crediting, and the kill list
        /// keeps every kill this aircraft scored.
        /// </summary>
        private List<DamageInfo> _damageEventsThisMatch = new List<DamageInfo>();
        private List<AircraftKillEvent> _killEventsThisMatch = new List<AircraftKillEvent>();
        /// <summary>
        /// One entry per handled hit, holding the final scaled damage, or 0 when no component
        /// matched.
        /// </summary>
        public List<float> _damageTaken = new List<float>();

        [SerializeField] private float damageScaleFactor = 1.5f;
        #endregion

        #region Ejection

        /// <summary>
        /// Canopy debris spawned when the canopy opens, plus the canopy art that RenderArt hides
        /// once the visible snapshot shows it open.
        /// </summary>
        [Space]
        [SerializeField] private bool _spawnCanopyOnPilotEject = false;
        [SerializeField] private Vector3 _canopySpawnPosition_Local;
        [SerializeField] private Vector3 _canopySpawnEulerAngles_Local;
        [SerializeField] private DebrisSchema _canopyDebrisSchema;
        [Space]
        [SerializeField] private GameObject _ref_canopy_HealthyArt;
        [SerializeField] private GameObject _ref_canopy_DeadArt;

        /// <summary>
        /// Countdown lengths in seconds copied into the ejection state by InitiateEjection;
        /// IntegrateEjection subtracts each timestep from them.
        /// </summary>
        [Space]
        [SerializeField] private float _canopyRemovalTime = 1f;
        [SerializeField] private float _pilotBailTime = 2f;

        /// <summary>
        /// Private ejection and pilot states, copied into each snapshot; all changes use
        /// read-modify-write followed by a snapshot rebuild.
        /// </summary>
        private AircraftEjectionStates _ejectionState;
        private AircraftPilotStates _pilotState;

        #endregion
    }
}
