/*
 * Shows an aircraft's predicted flight as two models: a static ghost parked at the final predicted
 * frame, and a moving ghost that replays predicted frames in real time. Predicted states come from
 * the flight path manager's projection path when one exists; otherwise they come from a locally
 * built prediction cached by BuildSimulatedPath, which also scans frames for stress, pitch G
 * extremes and peak stall. SetVisibilityType chooses which models are active and starts or stops
 * the playback coroutine. RunSimulatedPath loops forever, deriving the frame index from elapsed
 * time and flagging paths that end outside the bounds radius. Awake must run before any path is
 * built or drawn, because both use its property blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class Ghost : MonoBehaviour
    {
        /// <summary>
        /// All shows both models, StaticOnly shows just the end model, and MovingOnly shows just
        /// the replaying model. None hides both and also disables this component.
        /// </summary>
        public enum GhostVisibilityType
        {
        
            All,
            StaticOnly,
            MovingOnly,
            None,
        }

        /// <summary>
        /// Local prediction cache. It is used only when the flight path manager has no projection
        /// path for this aircraft.
        /// </summary>
        private AircraftGameplayStates[] _gameplayStatesPredicted;
    
        [HideInInspector]
        public AircraftGameplayStates[] GameplayStatesPredicted
        {
            // Checks in priority order: the manager's stored states win, then the local cache. On
            // first access it builds the cache from the aircraft's current inputs. After that it
            // returns the cached array unchanged until BuildSimulatedPath runs again. The playback
            // loop reads this several times per frame, so each read queries the manager.
            get
            {
                var projectionPath = ScrambleEngineManager.FlightPathManager.GetProjectionPath(AircraftReference);
                if (projectionPath != null)
                {
                    return projectionPath.StoredGameplayStates;
                }
                if (_gameplayStatesPredicted == null)
                {
                    BuildSimulatedPath(AircraftReference.ControlInputCommands);
                }
                return _gameplayStatesPredicted;
            }
        }
        /// <summary>
        /// Filled only when BuildSimulatedPath predicts two turns. Its first element is the same
        /// state as the last frame of the first turn.
        /// </summary>
        public AircraftGameplayStates[] _secondTurnStates { get; protected set; }
        /// <summary>
        /// This value and the two below are extremes over the first-turn frames only, recomputed on
        /// every BuildSimulatedPath call.
        /// </summary>
        public float _maxPitchGsPredicted { get; protected set; }
        public float _minPitchGsPredicted { get; protected set; }
        public float _maxStallAchieved { get; protected set; }
        /// <summary>
        /// Set when at least one first-turn frame exceeds the aircraft's stress limits. The
        /// centroid and radius below are meaningful only while this is true; otherwise they are
        /// zero.
        /// </summary>
        public bool _predictedPathContainsStressFrames { get; protected set; }
    
        public Vector3 _stressCentroidLocation { get; protected set; }
        public float _stressMaxRadius { get; protected set; }
    
        private const bool CalcEveryFrame = false;
        
        public bool _showSecondTurn;
        
        public Aircraft AircraftReference;
        public Transform MovingGhost;
        [SerializeField] private ColorUpdater _movingGhostColorUpdater;
        public Transform StaticGhost;
        public bool destroyed;
        protected bool _initialized;
        public bool willBeOutOfBounds;
        
        [SerializeField] private PhysicsStateIndicator physicsStateIndicator;
        [SerializeField] private PhysicsStateIndicator physicsStateIndicatorEnd;
        
        public bool UseLiveControls;

        private Vector3[] _secondTurnPositions;

        private Vector3[] _positionArray;
        private bool[] _stressArray;
        
        /// <summary>
        /// Frame index most recently drawn by the moving ghost.
        /// </summary>
        public int MostRecentIndex;
        
        protected GhostVisibilityType _myVisibility;
        
        private MaterialPropertyBlock _materialProperty;
        
        [SerializeField] private Gradient _ghostAlphaGradient;
        private MaterialPropertyBlock _movingGhostMaterialPropertyBlock;

        public int DebugStep = -1;

        /// <summary>
        /// Guards StartGhosts so only one playback coroutine runs at a time.
        /// </summary>
        private bool coroutinesRunning;
        /// <summary>
        /// Current playback frame. VisiblePhysicsStates reads it, and each replay pass resets it to
        /// zero.
        /// </summary>
        private int _movingGhostIndex = 0;
        
        /// <summary>
        /// The property blocks are created here because BuildSimulatedPath and SetModelPosition
        /// write to them unconditionally.
        /// </summary>
        private void Awake()
        {
            _movingGhostMaterialPropertyBlock = new MaterialPropertyBlock();
            _materialProperty = new MaterialPropertyBlock();
        }
        
        /// <summary>
        /// Dead aircraft get no playback. StartCoroutine runs the coroutine up to its first yield
        /// before returning, so coroutinesRunning is already true when this call ends, and a second
        /// call does nothing.
        /// </summary>
        public void StartGhosts()
        {
            if (AircraftReference.IsAlive_VisibleStates && !coroutinesRunning)
            {
                StartCoroutine(RunSimulatedPath());
            }
        }

        /// <summary>
        /// StopAllCoroutines stops every coroutine on this component, not only playback. The flag
        /// reset lets the next StartGhosts start again.
        /// </summary>
        public void StopGhosts()
        {
            StopAllCoroutines();
            coroutinesRunning = false;
        }
        
        public Gradient GhostAlphaGradient
        {
            get => _ghostAlphaGradient;
            set =>_ghostAlphaGradient = value;
        }

        public void ResetPath()
        {
            // A stop then start restarts playback from frame zero. This only happens while planning.
            if (Airspace.GetMode() == AirspaceMode.Preview)
            {
                StopGhosts();
                StartGhosts();
            }
        }

        public bool debug = false;

        /// <summary>
        /// The requested type is stored even when the UI disallows showing it. In that case both
        /// models are hidden, while the component's enabled state and any running playback are left
        /// as they were. StaticOnly stops playback but keeps the component enabled; only None
        /// disables it.
        /// </summary>
        public void SetVisibilityType(GhostVisibilityType visibilityType)
        {
            _myVisibility = visibilityType;
            if (UIMaster.Instance().AllowMyAircraft(AircraftReference) && UIMaster.Instance().CheckAllowWorldUI())
            {
                switch (_myVisibility)
                {
                    case GhostVisibilityType.All:
                        MovingGhost.gameObject.SetActive(true);
                        StaticGhost.gameObject.SetActive(true);
                        this.enabled = true;
                        StartGhosts();
                        break;
                    case GhostVisibilityType.StaticOnly:
                        MovingGhost.gameObject.SetActive(false);
                        StaticGhost.gameObject.SetActive(true);
                        this.enabled = true;
                        StopGhosts();
                        break;
                    case GhostVisibilityType.MovingOnly:
                        MovingGhost.gameObject.SetActive(true);
                        StaticGhost.gameObject.SetActive(false);
                        this.enabled = true;
                        StartGhosts();
                        break;
                    case GhostVisibilityType.None:
                        MovingGhost.gameObject.SetActive(false);
                        StaticGhost.gameObject.SetActive(false);
                        StopGhosts();
                        this.enabled = false;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ForceHideMe();
            }
        }

        /// <summary>
        /// Hides both models without stopping playback or touching the stored visibility.
        /// </summary>
        protected void ForceHideMe()
        {
            if(MovingGhost != null)
                MovingGhost?.gameObject.SetActive(false);
            if(StaticGhost !=null)
                StaticGhost?.gameObject.SetActive(false);
        }

        /// <summary>
        /// Places the static model at any supplied state. While playback runs, SetEndModelPosition
        /// moves it back to the final predicted frame at every redraw.
        /// </summary>
        public void SetStaticGhostStates(AircraftGameplayStates statesToSet)
        {
            StaticGhost.transform.position = statesToSet.PhysicsStates.Position;
            StaticGhost.transform.rotation = statesToSet.PhysicsStates.AerodynamicQuaternion;
        }

        /// <summary>
        /// The outer loop restarts the replay, and the inner loop advances one rendered frame per
        /// iteration. When elapsed time carries the frame index past the last predicted state, the
        /// inner loop ends, and the next pass resets the index and start time so the replay
        /// repeats.
        /// </summary>
        private IEnumerator RunSimulatedPath()
        {
            coroutinesRunning = true;
            var predictedInputs = AircraftReference.ControlInputCommands;
            var hasSetPath = false;
            while (true)
            {
                // True when the aircraft belongs to the local player, which allows live control
                // updates below.
                var friendlyGhost = AircraftReference.MyPlayer != null &&
                                    AircraftReference.MyPlayer.PlayerID == PlayerModel.LocalPlayerID;
                _movingGhostIndex = 0;
                var localPlayerIsBot = false;
                // True for the first local player's aircraft, or for a bot aircraft whose true
                // plan the AI manager reveals. In those cases the current commands are replayed;
                // other aircraft replay their previous inputs.
                if (AircraftReference.MyPlayer != null && AircraftReference.MyPlayer.PlayerID == ScrambleEngineManager.PlayerModel.LocalPlayers[0].PlayerID)
                {
                    localPlayerIsBot = true;
                }
                else if (AircraftReference.MyPlayer != null && AircraftReference.MyPlayer is BotPlayerManager && ScrambleEngineManager.AIManager.ShowTruth(AircraftReference))
                {
                    localPlayerIsBot = true;
                }
                
                // Always true on the first pass because hasSetPath starts false. Later passes
                // compare the held inputs with the aircraft's current commands.
                var shouldUpdatePath = !hasSetPath || !Equals(predictedInputs, AircraftReference.ControlInputCommands);

                if (shouldUpdatePath)
                    hasSetPath = true;
                
                if (localPlayerIsBot)
                {
                    predictedInputs = AircraftReference.ControlInputCommands;
                }
                else
                {
                    predictedInputs = AircraftReference.PrevControlInputs;
                }
                
                // Start time resets each pass, so frame numbers count from zero in every replay.
                var startTime = Time.time;
                // Forces the first frame of each pass to be drawn.
                var update = true;
                
                while (_movingGhostIndex < GameplayStatesPredicted.Length)
                {
                    shouldUpdatePath = !hasSetPath || !Equals(predictedInputs, AircraftReference.ControlInputCommands);
                    // Only local-player ghosts with UseLiveControls take changed commands
                    // mid-replay. Adopting them makes the next comparison equal, so one change
                    // triggers one redraw.
                    if (UseLiveControls &&
                        shouldUpdatePath &&
                        friendlyGhost)
                    {
                        predictedInputs = AircraftReference.ControlInputCommands;
                        update = true;
                    }

                    // Redraws happen only when the frame index changed, so render frames shorter
                    // than a physics step leave the models where they are.
                    if (update)
                    {
                        SetEndModelPosition();
                        MostRecentIndex = _movingGhostIndex;
                        SetModelPosition(_movingGhostIndex);
                        update = false;
                    }

                    // Elapsed time is truncated to whole physics steps. With a 0.02 s timestep,
                    // 0.5 s gives frame 25. A 0.05 s hitch can jump the index by two or more,
                    // skipping states.
                    var frame = (int) ((Time.time - startTime) / FlightModel.Instance().PhysicsTimestep);
                    // A change in index is drawn on the next iteration, after the loop condition
                    // has confirmed the index is still within the array.
                    update = !(frame == _movingGhostIndex);
                    _movingGhostIndex = frame;
                    // The height is dropped, so the test measures horizontal distance from the
                    // world origin. An end position of (300, 900, 400) gives 500, which is then
                    // compared with the bounds radius.
                    var lastPosition = GameplayStatesPredicted[GameplayStatesPredicted.Length - 1].PhysicsStates.Position;
                    lastPosition.y = 0f;
                    if(debug)
                    {
                        Debug.LogError(lastPosition.magnitude);
                        Debug.LogError(ScrambleEngineManager.GetBoundsRadius());
                    }
                    
                    
                    if (lastPosition.magnitude > ScrambleEngineManager.GetBoundsRadius())
                    {
                        willBeOutOfBounds = true;
                    }
                    else
                    {
                        willBeOutOfBounds = false;
                    }
                
                    // Yields once per rendered frame.
                    yield return null;
                }
            }
        }
        

        /// <summary>
        /// Moves the replaying model to one predicted state and fades it along the gradient by
        /// replay progress. Index 25 of 51 states evaluates the gradient at about 0.49. The tint's
        /// RGB comes from the first renderer's material and only its alpha is replaced. One shared
        /// property block is then applied to every renderer.
        /// </summary>
        private void SetModelPosition(int index)
        {
            var animationState = GameplayStatesPredicted[index];
            var cameraStates = animationState.PhysicsStates;
            var position = cameraStates.Position;
            var rotation = cameraStates.AerodynamicQuaternion;
            MovingGhost.SetPositionAndRotation(position, rotation);

            var ghostColorUpdater = _movingGhostColorUpdater;
            if (ghostColorUpdater != null && ghostColorUpdater.GhostRenderers.Count > 0)
            {
                var normalizedStep = index / (float)GameplayStatesPredicted.Length;
                Color frameColor = _ghostAlphaGradient.Evaluate(normalizedStep);
                var col =  ghostColorUpdater.GhostRenderers[0].material.GetColor("_TintColor");
                col.a = frameColor.a;
                _movingGhostMaterialPropertyBlock.SetColor("_TintColor", col);
                foreach (var meshRenderer in ghostColorUpdater.GhostRenderers)
                {
                    meshRenderer.SetPropertyBlock(_movingGhostMaterialPropertyBlock);
                }
            }
        }
        
        

        /// <summary>
        /// Always uses the final predicted frame, so the static model marks where the turn ends.
        /// </summary>
        private void SetEndModelPosition()
        {
            var index = GameplayStatesPredicted.Length - 1;
            var animationState = GameplayStatesPredicted[index];
            var stateClone = animationState.PhysicsStates;
            var position = stateClone.Position;
            var rotation = stateClone.AerodynamicQuaternion;
            StaticGhost.SetPositionAndRotation(position, rotation);
        }

        public AircraftPhysicsStates FinalFrameStates
        {
            get => GameplayStatesPredicted[GameplayStatesPredicted.Length-1].PhysicsStates;
        }
        /// <summary>
        /// Returns a default-constructed state when the playback index has reached or passed the
        /// array length, which happens briefly as each replay pass ends.
        /// </summary>
        public AircraftPhysicsStates VisiblePhysicsStates
        {
            get
            {
                var physStates = new AircraftPhysicsStates();
                if (GameplayStatesPredicted.Length > _movingGhostIndex)
                {
                    physStates = GameplayStatesPredicted[_movingGhostIndex].PhysicsStates;
                }

                return physStates;
            }
        }
        
        /// <summary>
        /// Set true at the end of every BuildSimulatedPath call. No code here resets it.
        /// </summary>
        public bool _firstPathPredicted { get; protected set; }
        
        private int _pathLength;
        
        /// <summary>
        /// Predicts frames per turn + 1 states so both the turn's start and end are included; 50
        /// frames per turn gives 51 states. The cache and its position and stress arrays are
        /// reallocated only when that length changes. With predictTwoTurns the aircraft predicts
        /// twice that many, so 102 for a length of 51. The first 51 fill the main array and indices
        /// 50 to 100 fill the second turn, sharing the boundary frame.
        /// </summary>
        public void BuildSimulatedPath(ControlInputs predictedInputs, bool predictTwoTurns = false)
        {
            _pathLength = ScrambleEngineManager.Get_SimFramesPerTurn() + 1;
        
            var bufferLength = _pathLength;
            
            if (_gameplayStatesPredicted == null || _pathLength != _gameplayStatesPredicted.Length)
            {
                _gameplayStatesPredicted = new AircraftGameplayStates[_pathLength];
                _positionArray = new Vector3[_pathLength];
                _stressArray = new bool[_pathLength];
            }

            if (predictTwoTurns)
            {
                bufferLength = _pathLength * 2;
            }
            var intermediaryStates = AircraftReference.PredictGameplayStates(bufferLength, predictedInputs);
            System.Array.Copy(intermediaryStates, 0, _gameplayStatesPredicted, 0, _pathLength);

            if (predictTwoTurns)
            {
                // This allocation is redone whenever the turn length changes.
                if (_secondTurnStates == null || _secondTurnStates.Length != _pathLength)
                {
                    _secondTurnPositions = new Vector3[_pathLength];
                    _secondTurnStates = new AircraftGameplayStates[_pathLength];
                }
                System.Array.Copy(intermediaryStates, _pathLength-1, _secondTurnStates, 0, _pathLength);
            }
            
            // Each first-turn frame is checked against the aircraft's stress limits. The first and
            // last stressed indices bound the stressed stretch, and unstressed frames between them
            // still fall inside it.
            var limits = AircraftReference.GetStressLimits();
            int stressStartIndex = -1;
            int stressEndIndex = -1;

            // Seeding from frame 0 rather than from zero keeps the minimum correct when every
            // frame pulls positive G.
            _minPitchGsPredicted = _gameplayStatesPredicted[0].StressLoads.PitchGs;
            _maxPitchGsPredicted = _gameplayStatesPredicted[0].StressLoads.PitchGs;
            _maxStallAchieved = _gameplayStatesPredicted[0].PhysicsStates.StateDerivatives.StallEffectCoefficient;
            
            for (int index = 0; index < _pathLength; index++)
            {
                var statesToParse = _gameplayStatesPredicted[index];
                var stateSForces = statesToParse.StressLoads;
                var isStressedIndex = stateSForces.LoadsExceedLimits(limits);
                _stressArray[index] = isStressedIndex;
                if (isStressedIndex)
                {
                    if (stressStartIndex < 0)
                        stressStartIndex = index;

                    stressEndIndex = index;
                }
                _positionArray[index] = statesToParse.PhysicsStates.Position;
                
                if (predictTwoTurns)
                {
                    // Second-turn positions are collected in the same pass, but second-turn stress
                    // and G are not scanned.
                    _secondTurnPositions[index] = _secondTurnStates[index].PhysicsStates.Position;
                }

                var gPull = statesToParse.StressLoads.PitchGs;
                if (gPull < _minPitchGsPredicted)
                {
                    _minPitchGsPredicted = gPull;
                }
                if (gPull > _maxPitchGsPredicted)
                {
                    _maxPitchGsPredicted = gPull;
                }
                
                var stallEffect = statesToParse.PhysicsStates.StateDerivatives.StallEffectCoefficient;
                if (stallEffect > _maxStallAchieved)
                {
                    _maxStallAchieved = stallEffect;
                }
                
            }

            // The centroid is the middle frame by index, not by distance travelled. With stressed
            // frames from 10 to 19 the range is 10 and the midpoint is frame 15.
            var halflife = -1;
            if (stressStartIndex > -1)
            {
                _predictedPathContainsStressFrames = true;
                //Range of stressed frames
                var stressRange = stressEndIndex - stressStartIndex + 1;
                //midpoint of stressed frames
                halflife = stressStartIndex + Mathf.FloorToInt(stressRange / 2);
                _stressCentroidLocation = _positionArray[halflife];

                var stressVectorStart = _positionArray[stressStartIndex];
                var stressVectorEnd = _positionArray[stressEndIndex];
                Debug.DrawLine(stressVectorStart, Vector3.up * 10f, Color.magenta);
                Debug.DrawLine(stressVectorEnd, Vector3.up * 10f, Color.magenta);
                _materialProperty.SetVector("_StressPositionStartVector3", _positionArray[stressStartIndex]);
                _materialProperty.SetVector("_StressPositionEndVector3", _positionArray[stressEndIndex]);
                
                // The radius is the larger distance from the midpoint's position to either end of
                // the stressed stretch. Positions between the ends are not measured.
                _stressMaxRadius = Mathf.Max((stressVectorEnd  - _stressCentroidLocation).magnitude,  (stressVectorStart  - _stressCentroidLocation).magnitude);
            }
            else
            {
                _predictedPathContainsStressFrames = false;
                _stressCentroidLocation = Vector3.zero;
                _stressMaxRadius = 0;
            }

            // Any damageable component in the Hurt state turns on the stress display flag,
            // independent of whether the path itself is stressed.
            var containsDamage = false;
            foreach (var aircraftDamageableComponent in AircraftReference._damageableComponents)
            {
                if (aircraftDamageableComponent.GetSimState().Status == DamageStatus.Hurt)
                {
                    containsDamage = true;
                }
            }
            // Shader flags are passed as 1 or 0 integers.
            _materialProperty.SetInt("_showStress", containsDamage ? 1 : 0);
            _materialProperty.SetInt("_isStressPath", _predictedPathContainsStressFrames ? 1 : 0);
            _firstPathPredicted = true;
        }
    }
}
