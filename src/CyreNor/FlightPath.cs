/*
 * Draws one aircraft's or debris piece's flight path in Unity. It shows ribbon meshes for the
 * predicted path ahead and the recorded path behind, pairs of side line renderers marking
 * predicted firing, blackout, low-speed and stall windows, and icons for recorded events. Init
 * links the component to an aircraft, or to debris, which destroys most side lines. Callers then
 * feed data through SetAircraftProjection, SetAircraftHistory or the debris methods: these predict
 * or fetch per-frame states, scan them for index ranges, and hand positions and rotations to the
 * renderers. The predicted states are kept so another aircraft's projection can read them as
 * target data, and each LateUpdate writes every plane's history-line front position into both
 * ribbons' shader property blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// One instance draws one path; the shared state between calls is the reference aircraft, the
    /// last projection's cache key and predictions, the cached history, the pooled blackout line
    /// pairs and the spawned icons.
    /// </summary>
    public class FlightPath : MonoBehaviour
    {
        #region Line Prefab Fields

        /// <summary>
        /// Receives the property block built in SetAircraftProjection, which carries _SpeedDelta
        /// and the stress start and end vectors; the two ribbon renderers get their own blocks in
        /// LateUpdate.
        /// </summary>
        [SerializeField] private Renderer _renderer;

        /// <summary>
        /// Main ribbon: holds the projection while the aircraft is controlled, and the recorded
        /// history trimmed to end shortly after death.
        /// </summary>
        [SerializeField] private RibbonRenderer _ribbonRenderer             = null;
        /// <summary>
        /// Death ribbon: holds the projection while the aircraft is unresolved, the recorded
        /// history from shortly before death, and all debris paths.
        /// </summary>
        [SerializeField] private RibbonRenderer _deathRibbonRenderer        = null;
        /// <summary>
        /// Spawned in simple mode for each damage frame and in precise mode for damage with a zero
        /// multiplier.
        /// </summary>
        [SerializeField] private GameObject     _damageIndicatorPrefab      = null;
        /// <summary>
        /// Chosen in precise mode when a damage event's multiplier is negative.
        /// </summary>
        [SerializeField] private GameObject     _damageIndicatorPrefab_ReducedDamage      = null;
        /// <summary>
        /// Chosen in precise mode when a damage event's multiplier is positive.
        /// </summary>
        [SerializeField] private GameObject     _damageIndicatorPrefab_IncreasedDamage      = null;
        /// <summary>
        /// Marks critical damage events; shown only on frames without component failure events.
        /// </summary>
        [SerializeField] private GameObject     _ref_criticalComponentPrefab = null;
        [SerializeField] private GameObject     _ref_miscIconPrefab = null;
        /// <summary>
        /// Fallback icon for kills whose dead plane belongs to neither air force handled in the
        /// switch.
        /// </summary>
        [SerializeField] private GameObject     _ref_killCreditPrefab = null;
        [SerializeField] private GameObject     _ref_killPrefab_RAF = null;
        [SerializeField] private GameObject     _ref_killPrefab_LW = null;
        [SerializeField] private GameObject     _ref_ejectionInitializedPrefab = null;
        [SerializeField] private GameObject     _ref_bailoutPrefab = null;
        [SerializeField] private GameObject     _ref_chuteOpenPrefab = null;
        [SerializeField] private GameObject     _ref_leaveCombatPrefab = null;
        [SerializeField] private GameObject     _ref_pilotDeadPrefab = null;
        [SerializeField] private GameObject     _ref_gunnerDeadPrefab = null;
        [SerializeField] private GameObject     _ref_componentFailurePrefab = null;
        /// <summary>
        /// Spawned twice per frame with damage dealt events, once at each wing offset.
        /// </summary>
        [SerializeField] private GameObject     _damageDealtIndicatorPrefab = null;
        

        /// <summary>
        /// Local offsets rotated by each recorded frame's aerodynamic quaternion to place damage
        /// dealt icons beside the wings.
        /// </summary>
        [SerializeField] private Vector3        _param_LeftWingOffset       = Vector3.zero;
        [SerializeField] private Vector3        _param_RigthWingOffset      = Vector3.zero;

        [Header("Firing Aid")]
        [SerializeField] private LineRenderer   _ref_firingAidLine_Left     = null;
        [SerializeField] private LineRenderer   _ref_firingAidLine_Right    = null;
        /// <summary>
        /// Sideways distance from the path centre to each firing-aid line, applied in the predicted
        /// frame's orientation.
        /// </summary>
        [SerializeField] private float  _param_firingLineOffsetDistance      = 4f;
        /// <summary>
        /// Swapped for the guns-on material whenever the reference aircraft's current command has
        /// FireGuns set.
        /// </summary>
        [SerializeField] private Material       _ref_firingLineMaterial_GunsOFF     = null;
        [SerializeField] private Material       _ref_firingLineMaterial_GunsON     = null;
        
        [Header("Blackout Lines")] 
        [SerializeField] private LineRenderer _ref_blackoutLine_Left = null;
        [SerializeField] private LineRenderer _ref_blackoutLine_Right = null;
        /// <summary>
        /// Side offset used for the pass-out projection lines and for the history blackout pairs.
        /// </summary>
        [SerializeField] private float _param_blackoutLineOffsetDistance = 3f;
        
        /// <summary>
        /// This pair also draws the predicted blackout range when the pilot's blood level is at or
        /// below the warning ratio.
        /// </summary>
        [SerializeField] private LineRenderer   _ref_stressLine_Left     = null;
        [SerializeField] private LineRenderer   _ref_stressLine_Right    = null;
        [SerializeField] private float  _param_stressLineOffsetDistance      = 3f;

        /// <summary>
        /// Drawn over the low-speed frames outside the stall range that come before it, or every
        /// low-speed frame when there is no stall.
        /// </summary>
        [SerializeField] private LineRenderer   _ref_lowSpeed_Left     = null;
        [SerializeField] private LineRenderer   _ref_lowSpeed_Right    = null;
        
        /// <summary>
        /// Second low-speed pair, drawn over the low-speed frames that come after the stall range.
        /// </summary>
        [SerializeField] private LineRenderer   _ref_lowSpeed_Left_Line2     = null;
        [SerializeField] private LineRenderer   _ref_lowSpeed_Right_Line2    = null;
        [SerializeField] private LineRenderer   _ref_stallLine_Left     = null;
        [SerializeField] private LineRenderer   _ref_stallLine_Right    = null;
        /// <summary>
        /// Shared side offset for all three low-speed and stall pairs.
        /// </summary>
        [SerializeField] private float  _param_stallLineOffsetDistance      = 4f;

        /// <summary>
        /// When false, the speed delta is forced to zero, so the shader value sits at 0.5 and the
        /// ribbon end width at 6.
        /// </summary>
        [SerializeField] private bool   _opt_enableSpeedDeltaColoring       = false;
        #endregion

        /// <summary>
        /// Set by Init(Aircraft). Its states, not those of the aircraft passed to
        /// SetAircraftProjection, give the blackout floor, fire command, blood level and pass-out
        /// state.
        /// </summary>
        private Aircraft                            _referenceAircraft      = null;
        /// <summary>
        /// Every icon from CreateEventIcon lands here so ClearEventIcons and UpdateEventIconSizes
        /// can reach it.
        /// </summary>
        private List<GameObject>                    _eventIcons             = new List<GameObject>();
        /// <summary>
        /// Pool of cloned blackout line pairs, index 0 left and 1 right. It grows to the largest
        /// number of blackout runs seen and is never shrunk.
        /// </summary>
        private List<LineRenderer[]>                _historyLinePairs       = new List<LineRenderer[]>();
        
        /// <summary>
        /// Starts empty and is replaced on each projection that passes the cache check; exposed so
        /// the path of an aircraft targeting this one can test firing solutions.
        /// </summary>
        private AircraftGameplayStates[]            _gameplayStatesPredicted = new AircraftGameplayStates[0];
        public AircraftGameplayStates[] StoredGameplayStates  => _gameplayStatesPredicted;

        /// <summary>
        /// Together with the next two fields, this is the cache key; a projection call with equal
        /// inputs, turn count and turn index returns without work.
        /// </summary>
        private ControlInputs                       _lastInputs;
        /// <summary>
        /// Starts at -1 so the first call differs for any real turn count.
        /// </summary>
        private int                                 _lastTurnCount          = -1;
        private int                                 _lastTurnIndex          = -1;

        /// <summary>
        /// Rebuilt from scratch every LateUpdate, one entry per plane.
        /// </summary>
        private List<Transform>                  lineMaskCentres;
        
        /// <summary>
        /// A trick to make it seem like the flightpath's don't move with the aircraft, they are actually being masked
		/// through a shader, and the centre of the mask is moved manually. Therefore, we do not need to worry about the path
		/// actually sweeping (which causes problems) and are better able to manage the length of the path via MaxMaskRadius
        /// </summary>
        private void LateUpdate()
        {
            // Find all aircraft, set to list of global game object vectors within shader
            MaterialPropertyBlock ribbonPropertyBlock = new MaterialPropertyBlock();
            // Reads the existing block first so other properties already in it survive when the
            // block is written back below.
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.GetComponent<Renderer>().GetPropertyBlock(ribbonPropertyBlock);
            }
            
            MaterialPropertyBlock deathPropertyBlock = new MaterialPropertyBlock();
            if (_deathRibbonRenderer != null)
            {
                _deathRibbonRenderer.GetComponent<Renderer>().GetPropertyBlock(deathPropertyBlock);
            }

            lineMaskCentres = new List<Transform>();

            // Gathers each plane's history-line front transform; its position becomes a mask
            // centre, so the path fades relative to the moving aircraft without the mesh itself
            // changing.
            var allPlanes = Airspace.AllPlanes();
            for (int p = 0; p < allPlanes.Count; p++)
            {
                lineMaskCentres.Add(allPlanes[p].HistoryLineFrontTransform);
            }

            List<Vector4> lineMaskCentrePositions = new List<Vector4>();
            for (int m = 0; m < lineMaskCentres.Count; m++)
            {
                lineMaskCentrePositions.Add(lineMaskCentres[m].position);
            }

            // With no planes nothing is written, and the renderers keep their previous mask
            // centres.
            if (lineMaskCentrePositions.Count > 0)
            {
                for (int m = 0; m < lineMaskCentrePositions.Count; m++)
                {
                    // Indices map to property names in order; with three planes the positions go
                    // to _Pos0, _Pos1 and _Pos2.
                    string positionID = "_Pos" + m.ToString();
                    ribbonPropertyBlock.SetVector(positionID, lineMaskCentrePositions[m]);
                    deathPropertyBlock.SetVector(positionID, lineMaskCentrePositions[m]);
                }

                if (_ribbonRenderer != null)
                {
                    _ribbonRenderer.GetComponent<Renderer>().SetPropertyBlock(ribbonPropertyBlock);
                }

                if (_deathRibbonRenderer != null)
                {
                    _deathRibbonRenderer.GetComponent<Renderer>().SetPropertyBlock(deathPropertyBlock);
                }
            }
        }

        /// <summary>
        /// Starts with every blackout, stress and speed line disabled; Init hides them again once
        /// an aircraft is linked.
        /// </summary>
        private void Awake()
        {
            HideExtraGraphics();
        }

        /// <summary>
        /// Used when the path belongs to debris. It destroys the blackout, firing-aid, low-speed
        /// and stall line objects, while the stress pair is only ever hidden.
        /// </summary>
        public void DestroyExtraGraphics()
        {
            if (_ref_blackoutLine_Left != null)
                Destroy(_ref_blackoutLine_Left.gameObject);
            if (_ref_blackoutLine_Right != null)
                Destroy(_ref_blackoutLine_Right.gameObject);
            if (_ref_firingAidLine_Left != null)
                Destroy(_ref_firingAidLine_Left.gameObject);
            if (_ref_firingAidLine_Right != null)
                Destroy(_ref_firingAidLine_Right.gameObject);
            if (_ref_lowSpeed_Left != null)
                Destroy(_ref_lowSpeed_Left.gameObject);
            if (_ref_lowSpeed_Right != null)
                Destroy(_ref_lowSpeed_Right.gameObject);
            if (_ref_stallLine_Left != null)
                Destroy(_ref_stallLine_Left.gameObject);
            if (_ref_stallLine_Right != null)
                Destroy(_ref_stallLine_Right.gameObject);
            if (_ref_lowSpeed_Left_Line2 != null)
                Destroy(_ref_lowSpeed_Left_Line2.gameObject);
            if (_ref_lowSpeed_Right_Line2 != null)
                Destroy(_ref_lowSpeed_Right_Line2.gameObject);
        }

        /// <summary>
        /// Disables blackout, stress and speed pairs; firing-aid lines are untouched.
        /// </summary>
        private void HideExtraGraphics()
        {
            HideBlackoutGraphics();
            HideStressGraphics();
            HideSpeedGraphics();
        }

        /// <summary>
        /// Links the component to an aircraft: stores it, points an attached HistoryLineMask at the
        /// aircraft's history front and back transforms, and gives an attached ColorUpdater its
        /// parent. Either component may be absent.
        /// </summary>
        public void Init(Aircraft aircraft)
        {
            _referenceAircraft = aircraft;
            HistoryLineMask mask = GetComponent<HistoryLineMask>();
            if (mask != null)
            {
                mask.frontTransform = aircraft.HistoryLineFrontTransform;
                mask.backTransform  = aircraft.HistoryLineBackTransform;
            }
            
            ColorUpdater colorUpdater = GetComponent<ColorUpdater>();
            if (colorUpdater != null)
            {
                colorUpdater._parentAircraft = aircraft;
            }

            HideExtraGraphics();
        }

        private void HideStressGraphics()
        {
            HideLeftRightLineGraphics(_ref_stressLine_Left, _ref_stressLine_Right);
        }

        private void HideBlackoutGraphics()
        {
            HideLeftRightLineGraphics(_ref_blackoutLine_Left, _ref_blackoutLine_Right);
        }

        /// <summary>
        /// Copies start width, end width and thickness; SetAircraftProjection later overwrites the
        /// main ribbon's end width from the speed delta.
        /// </summary>
        public void ApplyWidthSettingsToRibbon(FlightPathManager.RibbonWidthConfig settings)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer._startWidth = settings._startWidth;
                _ribbonRenderer._endWidth = settings._endWidth;
                _ribbonRenderer._thickness = settings._thickness;
            }
        }

        public void ApplyWidthSettingsToDeathRibbon(FlightPathManager.RibbonWidthConfig settings)
        {
            if (_deathRibbonRenderer != null)
            {
                _deathRibbonRenderer._startWidth = settings._startWidth;
                _deathRibbonRenderer._endWidth = settings._endWidth;
                _deathRibbonRenderer._thickness = settings._thickness;
            }
        }

        /// <summary>
        /// This setter and the ones below skip silently when the ribbon they target is not
        /// assigned.
        /// </summary>
        public void SetLosingSpeedTint(Color color)
        {
            if (_ribbonRenderer != null)
            {
                // Both tints are set here and on the gaining setter; the per-path _SpeedDelta
                // value in the property block is what shifts the ribbon between them.
                _ribbonRenderer.material.SetColor("_LosingSpeedTint", color);
            }
        }

        public void SetGainingSpeedTint(Color color)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetColor("_GainingSpeedTint", color);
            }
        }

        public void SetDeathOverlayTexture(Texture texture)
        {
            if (_deathRibbonRenderer != null)
            {
                _deathRibbonRenderer.material.SetTexture("_LineOverlay", texture);
            }
        }

        public void SetOverlayTexture(Texture texture)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetTexture("_LineOverlay", texture);
            }
        }

        public void SetStressOverlayTexture(Texture texture)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetTexture("_LineOverlayStress", texture);
            }
        }

        public void SetDeathTintTexture(Texture texture)
        {
            if (_deathRibbonRenderer != null)
            {
                _deathRibbonRenderer.material.SetTexture("_LineTint", texture);
            }
        }

        public void SetTintTexture(Texture texture)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetTexture("_LineTint", texture);
            }
        }

        public void SetStressTintTexture(Texture texture)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetTexture("_StressLineTint", texture);
            }
        }

        public void SetOverlayColor(Color color)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetColor("_OverlayColor", color);
            }
        }
        
        public void SetDeathOverlayColor(Color color)
        {
            if (_deathRibbonRenderer != null)
            {
                _deathRibbonRenderer.material.SetColor("_OverlayColor", color);
            }
        }

        public void SetStressColor(Color color)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetColor("_StressColor", color);
            }
        }

        public void SetScreenEffectStrength(float value)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetFloat("_ScreenEffectStrength", value);
            }
        }

        public void SetSpeedDeltaExaggeration(float value)
        {
            if (_ribbonRenderer != null)
            {
                _ribbonRenderer.material.SetFloat("_SpeedDeltaExaggeration", value);
            }
        }

        /// <summary>
        /// Unlike the setters above, this reads the ribbon directly and needs it assigned.
        /// </summary>
        public Gradient GetAlphaGradient()
        {
            return _ribbonRenderer.AlphaGradient;
        }

        public void SetAlphaGradient(Gradient alphaGradient)
        {
            _ribbonRenderer.AlphaGradient = alphaGradient;
        }

        public Gradient GetDeathRibbonAlphaGradient()
        {
            return _deathRibbonRenderer.AlphaGradient;
        }

        public void SetDeathRibbonAlphaGradient(Gradient alphaGradient)
        {
            _deathRibbonRenderer.AlphaGradient = alphaGradient;
        }

        /// <summary>
        /// Predicts the aircraft's next turns and updates the ribbon, the firing-aid lines, and one
        /// group of warning lines. It returns early when the aircraft has escaped, is at or below
        /// water-impact altitude, or has the same inputs, turn count and turn index as the last
        /// call. showTruth selects the current control commands instead of the previous ones.
        /// </summary>
        public void SetAircraftProjection(Aircraft aircraft, bool showTruth, int turns = 1)
        {
            if (aircraft._simStates.DamageStates.IsEscaped) return;
            AircraftGameplayStates state = aircraft._simStates;
            // do not show projection line if player is dead.
            if (state.PhysicsStates.Altitude <= GameplayParameters.Damage_WaterImpactHeight) return;
            
            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

            // setup -------------------------------------------------------------------------------
            ControlInputs inputsToUse           = showTruth ? aircraft.ControlInputCommands : aircraft.PrevControlInputs;
            int turnIndex = SimulationMaster.CurrentTurnIndex;
            // Cache hit: nothing is recomputed, so the ribbon and lines keep what the last
            // accepted call drew.
            if (ControlInputs.AreEqual(inputsToUse, _lastInputs) && turns == _lastTurnCount && _lastTurnIndex == turnIndex) return; //Never update the ribbon.
            _lastInputs                         = inputsToUse;
            _lastTurnCount                      = turns;
            _lastTurnIndex = turnIndex;
            // One state per simulation frame plus the starting frame; one turn at 60 frames per
            // turn gives 61 positions.
            int positionsSize                   = (turns * ScrambleEngineManager.Get_SimFramesPerTurn()) + 1;
            Vector3[] positions                 = new Vector3[positionsSize];
            Quaternion[] rotations              = new Quaternion[positionsSize];
            bool[] positionExceedsLimit         = new bool[positionsSize];
            // get projected positions
            _gameplayStatesPredicted            = aircraft.PredictGameplayStates(positionsSize, inputsToUse);

            AircraftGameplayStates[] targetGameplayPredictions = new AircraftGameplayStates[positionsSize];
            float bulletSpeed = aircraft.BulletSpeed;
            // Borrows whatever predictions the target's path stored on its own last projection, so
            // the result depends on whether the target updated first.
            if (aircraft.MyTarget != null)
            {
                FlightPath targetPath = ScrambleEngineManager.FlightPathManager.GetProjectionPath(aircraft.MyTarget);
                if (targetPath != null)
                {
                    targetGameplayPredictions = targetPath.StoredGameplayStates;
                }
            }
            
            // The loop below collects first and last indices for each warning; -1 means no frame
            // matched, which the line helpers treat as hide.
            AircraftStressLoads stressLimitStates = aircraft.GetStressLimits();
            int firstStressLimitProjection    = -1;
            int lastStressLimitProjection     = -1;
            
            int firstBlackoutLimitProjection = -1;
            int lastBlackoutLimitProjection = -1;
            
            int firstFiringLinePosition = -1;
            int lastFiringLinePosition = -1;
            
            // minGs, maxGs and maxStallCoefficient are seeded from frame 0 and tracked across the
            // loop.
            float minGs = _gameplayStatesPredicted[0].PhysicsStates.StateDerivatives.feltGs.y;
            float maxGs = _gameplayStatesPredicted[0].PhysicsStates.StateDerivatives.feltGs.y;
            float maxStallCoefficient = _gameplayStatesPredicted[0].PhysicsStates.StateDerivatives.StallEffectCoefficient;
            int firstLowSpeedIdx = -1;
            int lastLowSpeedIdx = -1;
            int firstStallIdx = -1;
            int lastStallIdx = -1;
            // Blackout floor comes from the reference aircraft's visible states, not the simulated
            // ones used elsewhere.
            float bloodFloor = _referenceAircraft._visibleStates.PilotStates.BlackoutGFloor;

            for (int i = 0; i < positionsSize; i++)
            {
                AircraftGameplayStates frameState = _gameplayStatesPredicted[i];
                
                // Stress ranges are recorded for every frame over the limits, but only drawn into
                // the property block when a component is hurt.
                bool gOverLimit = frameState.StressLoads.LoadsExceedLimits(stressLimitStates);
                positionExceedsLimit[i] = gOverLimit;
                // Stall frames are only searched inside low-speed frames, so the stall range
                // always lies within the first and last low-speed indices.
                if (frameState.PhysicsStates.AirspeedRatio < 0.5f)
                {
                    if (firstLowSpeedIdx < 0) firstLowSpeedIdx = i;
                    lastLowSpeedIdx = i;

                    if (frameState.PhysicsStates.StallWarning(0.4f, -0.8f))
                    {
                        if (firstStallIdx < 0) firstStallIdx = i;
                        lastStallIdx = i;
                    }
                }

                float frameGs = frameState.PhysicsStates.StateDerivatives.feltGs.y;
                
                // Any frame whose vertical felt G exceeds the floor widens the blackout range;
                // frames in between need not exceed it.
                if (frameGs > bloodFloor)
                {
                    if (firstBlackoutLimitProjection < 0) firstBlackoutLimitProjection = i;
                    lastBlackoutLimitProjection = i;
                }
                
                if (gOverLimit)
                {
                    if (firstStressLimitProjection < 0) firstStressLimitProjection = i;
                    lastStressLimitProjection = i;
                }
                
                positions[i] = frameState.PhysicsStates.Position;
                rotations[i] = frameState.PhysicsStates.Orientation;

                if (frameGs < minGs) minGs = frameGs;
                if (frameGs > maxGs) maxGs = frameGs;

                float frameStallCoefficient = frameState.PhysicsStates.StateDerivatives.StallEffectCoefficient;
                if (frameStallCoefficient > maxStallCoefficient) maxStallCoefficient = frameStallCoefficient;

                // The firing check runs only for frames the target's prediction covers; a shorter
                // target array leaves later frames out.
                if (i < targetGameplayPredictions.Length)
                {
                    bool positionInPrediction = false;
                    if (targetGameplayPredictions != null)
                    {
                        AircraftGameplayStates targetFrameState = targetGameplayPredictions[i];
                        Vector3 targetPosition = targetFrameState.PhysicsStates.Position;
                        Vector3 targetVelocity = targetFrameState.PhysicsStates.Velocity;
                        
                        Vector3 playerPosition = frameState.PhysicsStates.Position;
                        Vector3 playerForward = frameState.PhysicsStates.Forward_Aero();
                        // Leads the target by bullet speed, then asks whether the predicted nose
                        // direction points at that intercept point, passing the value 10.
                        Vector3 interceptPoint = EngagementDefinition.CalcInterceptPosition(targetPosition, targetVelocity, playerPosition, bulletSpeed);
                        
                        positionInPrediction =
                            EngagementDefinition.GoodFiringSolution(playerPosition, playerForward, interceptPoint, 10f);
                    }
                    
                    if (positionInPrediction)
                    {
                        if (firstFiringLinePosition < 0)
                        {
                            firstFiringLinePosition = i;
                        }

                        lastFiringLinePosition = i;
                    }
                }


            }

            // True if any damageable component's simulated status is Hurt; it gates the stress
            // range below.
            bool hasBeenHurt = false;
            foreach (var comp in aircraft._damageableComponents)
            {
                if (comp.GetSimState().Status == DamageStatus.Hurt)
                {
                    hasBeenHurt = true;
                }
            }

            // speed colouring
            state = aircraft._simStates;
            float startSpeed = state.PhysicsStates.Airspeed;
            // Compares current airspeed with the last predicted frame's airspeed.
            float endSpeed = _gameplayStatesPredicted[_gameplayStatesPredicted.Length-1].PhysicsStates.Airspeed;

            float maxSpeed = 60f;
            float deltaSpeed = endSpeed - startSpeed;
            if (!_opt_enableSpeedDeltaColoring)
            {
                deltaSpeed = 0f;
            }

            // Converted to mph so it can be measured against the 60 used as full scale.
            deltaSpeed *= Constants.MpsToMph;

            // Maps the change to 0..1 with 0.5 meaning no change; a gain of 30 mph gives 30/60 =
            // 0.5, then 0.5*0.5+0.5 = 0.75, and gains beyond 60 mph clamp to 1.
            float val = deltaSpeed / maxSpeed;
            val = Mathf.Clamp(val, -1, 1);
            val *= 0.5f;
            val += 0.5f;


            float maxWidth = 9;
            float minWidth = 3.0f;

            if (_ribbonRenderer != null)
            {
                // Higher values narrow the end: val 0.75 gives Lerp(9, 3, 0.75) = 4.5, and val 0.5
                // gives 6.
                _ribbonRenderer._endWidth = Mathf.Lerp(maxWidth, minWidth, val);
                propertyBlock.SetFloat("_SpeedDelta", val);
            }

            Vector3 prevStressLineCenter = new Vector3();

            int stressStartIdx = -1;
            int stressEndIdx = -1;
            int stressMidPoint = -1;
            // Without a hurt component both indices stay -1 and no stress vectors are written to
            // the block.
            if (hasBeenHurt)
            {
                stressStartIdx = firstStressLimitProjection;
                stressEndIdx = lastStressLimitProjection;
            }

            if (stressStartIdx > -1)
            {
                int framesWithStress = stressEndIdx - stressStartIdx + 1;
                // Frames 10 to 20 give 11 frames; 11/2 is integer division, so 5, and the midpoint
                // is frame 15.
                stressMidPoint = stressStartIdx + Mathf.FloorToInt(framesWithStress / 2);
                prevStressLineCenter = positions[stressMidPoint];

                Vector3 startPoint = positions[stressStartIdx];
                Vector3 midPoint = positions[stressMidPoint];
                Vector3 endPoint = positions[stressEndIdx];

                Debug.DrawLine(startPoint, Vector3.up * 10, Color.magenta);
                Debug.DrawLine(endPoint, Vector3.up * 10, Color.magenta);

                propertyBlock.SetVector("_StressPositionStartVector3", positions[stressStartIdx]);
                propertyBlock.SetVector("_StressPositionEndVector3", positions[stressEndIdx]);

                float maxDist = Mathf.Max((endPoint - midPoint).magnitude, (startPoint - midPoint).magnitude);
            }
            else
            {
                prevStressLineCenter = Vector3.zero;
            }
            // Applied even when nothing was set, which replaces the renderer's block with one
            // holding only what this call set.
            _renderer.SetPropertyBlock(propertyBlock);
            
            // set Position Data for renderers
            state = aircraft._simStates;
            // Controlled aircraft use the main ribbon, unresolved ones the death ribbon, and any
            // other state clears both.
            if (state.IsControlled)
            {
                SetRibbonPositions(_ribbonRenderer, positions, rotations);
                ClearRibbon(_deathRibbonRenderer);
            }
            else
            {
                state = aircraft._simStates;
                if (state.IsUnresolved)
                {
                    SetRibbonPositions(_deathRibbonRenderer, positions, rotations);
                    ClearRibbon(_ribbonRenderer);
                }
                else
                {
                    ClearRibbon(_deathRibbonRenderer);
                    ClearRibbon(_ribbonRenderer);
                }
            }

            // The material follows the reference aircraft's live FireGuns command, even when the
            // projection uses the previous inputs.
            Material firingLineMaterial = _ref_firingLineMaterial_GunsOFF;
            if (_referenceAircraft.ControlInputCommands.FireGuns)
            {
                firingLineMaterial = _ref_firingLineMaterial_GunsON;
            }

            _ref_firingAidLine_Right.material = firingLineMaterial;
            _ref_firingAidLine_Left.material = firingLineMaterial;
            SetLeftRightLineRenderersViaIndices(firstFiringLinePosition, lastFiringLinePosition, _ref_firingAidLine_Left, _ref_firingAidLine_Right, _param_firingLineOffsetDistance, StoredGameplayStates);

            // A lower BloodInHead means closer to passing out; at or below the warning ratio,
            // predicted blackout frames are shown.
            bool isBelowConsciousnessWarning = _referenceAircraft._simStates.PilotStates.BloodInHead <= GameplayParameters.UI_ConsciousnessWarningRatio;

            state = _referenceAircraft._simStates;
            // Priority: a passed-out pilot gets blackout lines over the whole projection and
            // returns early, skipping the final hide of blackout lines.
            if (state.PilotStates.IsPassedOut)
            {
                int start = 0;
                int end = StoredGameplayStates.Length - 1;
                SetLeftRightLineRenderersViaIndices(start, end, _ref_blackoutLine_Left, _ref_blackoutLine_Right, _param_blackoutLineOffsetDistance, StoredGameplayStates);
                HideStressGraphics();
                HideSpeedGraphics();
                return;
            }
            else if (firstBlackoutLimitProjection > -1 && isBelowConsciousnessWarning)
            {
                // Reuses the stress line pair to mark the predicted blackout range, and hides the
                // speed lines so only one warning group shows.
                SetLeftRightLineRenderersViaIndices(firstBlackoutLimitProjection,lastBlackoutLimitProjection, _ref_stressLine_Left, _ref_stressLine_Right, _param_stressLineOffsetDistance, StoredGameplayStates);
                HideSpeedGraphics();
            }
            else
            {
                // Default case: speed and stall lines are shown and the stress pair is hidden.
                SetAllSpeedLines(firstLowSpeedIdx, lastLowSpeedIdx, firstStallIdx, lastStallIdx, StoredGameplayStates);
                HideStressGraphics();
            }

            // Reached by both non-pass-out branches, so blackout lines only stay visible while the
            // pilot is passed out.
            HideBlackoutGraphics();
        }

        /// <summary>
        /// Passes empty arrays, which gives the ribbon zero points.
        /// </summary>
        void ClearRibbon(RibbonRenderer ribbonToClear)
        {
            SetRibbonPositions(ribbonToClear, new Vector3[0], new Quaternion [0]);
        }
        
        /// <summary>
        /// Logs an error and changes nothing when the ribbon is null or the arrays differ in
        /// length.
        /// </summary>
        void SetRibbonPositions(RibbonRenderer ribbonToSet, Vector3[] positions, Quaternion[] rotations)
        {
            if (ribbonToSet != null)
            {
                if (positions.Length == rotations.Length)
                {
                    ribbonToSet.SetPositions(positions, rotations);
                }
                else
                {
                    Debug.LogError("Ribbon Renderer: " + ribbonToSet.name + " cannot set pos/quaternion vectors of different lengths");
                }
            }
            else
            {
                Debug.LogError("Attempting to set positions/rotations on a null ribbon renderer");
            }
        }

        /// <summary>
        /// Last history accepted by IsGameplayStateHistoryNew, used to skip redraws.
        /// </summary>
        private AircraftGameplayStates[] _cachedGameplayStateHistory;
        /// <summary>
        /// Returns true and caches the array when the cache is empty, the new array is empty, or
        /// the lengths differ. Otherwise it compares only the first frame's time: equal times
        /// return false.
        /// </summary>
        private bool IsGameplayStateHistoryNew(AircraftGameplayStates[] gameplayStateHistory)
        {
            if (_cachedGameplayStateHistory == null || _cachedGameplayStateHistory.Length == 0)
            {
                _cachedGameplayStateHistory = gameplayStateHistory;
                return true;
            }

            if (gameplayStateHistory.Length == 0)
            {
                _cachedGameplayStateHistory = gameplayStateHistory;
                return true;
            }
            
            if (_cachedGameplayStateHistory.Length != gameplayStateHistory.Length)
            {
                _cachedGameplayStateHistory = gameplayStateHistory;
                return true;
            }

            // Same length and same start time count as unchanged, even if later frames differ.
            if (_cachedGameplayStateHistory[0].PhysicsStates.Time == gameplayStateHistory[0].PhysicsStates.Time)
            {
                return false;
            }

            
            _cachedGameplayStateHistory = gameplayStateHistory;
            return true;
        }

        /// <summary>
        /// Splits the low-speed range around the stall range into up to two low-speed line pairs,
        /// and draws the stall range with its own pair.
        /// </summary>
        protected void SetAllSpeedLines(int firstLowSpeedIdx, int lastLowSpeedIdx, int firstStallIdx, int lastStallIdx, AircraftGameplayStates[] gameplayStates)
        {
            int	line2_firstShowFrameIdx = -1;	// the range of stall frames close to losing control. Will be shown as a second line superimposed over lowSpeed line
            int line2_lastShowFrameIdx  = -1;	// if was not appropriate to have red, just show orange.
            
            int firstShowFrameIdx = firstLowSpeedIdx;
            int lastShowFrameIdx  = lastLowSpeedIdx;
            
            // Index of the last state, used to tell whether a stall that starts at frame 0 also
            // runs to the end.
            int lastDrawableSimFrameIdx = gameplayStates.Length - 1;
            
            // With no stall, only the first low-speed pair covers the whole low-speed range.
            if (firstStallIdx > -1)
            {
                // Stall starting after frame 0: the first pair covers low-speed frames before the
                // stall. With low speed 5..30 and stall 12..20, it gets 5..11 and the second pair
                // 21..30.
                if (firstStallIdx > 0)
                {
                    // A low-speed range that starts at the stall's first frame has nothing before
                    // the stall, so the first pair is hidden.
                    firstShowFrameIdx         = (firstLowSpeedIdx < firstStallIdx) ? firstLowSpeedIdx : -1;
                    lastShowFrameIdx          = firstStallIdx - 1;
			
                    if (lastLowSpeedIdx > lastStallIdx)
                    {
                        line2_firstShowFrameIdx   = lastStallIdx + 1;
                        line2_lastShowFrameIdx    = lastLowSpeedIdx;
                    }
                    else
                    {
                        line2_firstShowFrameIdx = -1;
                        line2_lastShowFrameIdx  = -1;
                    }

                }
                else if (lastStallIdx < lastDrawableSimFrameIdx)
                {
                    // Stall starting at frame 0 but ending early: the first pair takes the
                    // low-speed frames after it; stall 0..8 with low speed to 30 gives 9..30.
                    firstShowFrameIdx       = (lastLowSpeedIdx > lastStallIdx) ? lastStallIdx + 1 : -1;
                    lastShowFrameIdx        = lastLowSpeedIdx;
                }
                else
                {
                    // Stall covering frame 0 through the last frame leaves no low-speed frames
                    // outside it, so both low-speed pairs hide.
                    firstShowFrameIdx       = -1;
                    lastShowFrameIdx        = -1;
                    line2_firstShowFrameIdx = -1;
                    line2_lastShowFrameIdx  = -1;
                }
            }
            else
            {
                firstShowFrameIdx     = firstLowSpeedIdx;
                lastShowFrameIdx      = lastLowSpeedIdx;
                line2_firstShowFrameIdx    = -1;
                line2_lastShowFrameIdx     = -1;
            }
            
            // Each call hides its pair when its first index is -1.
            SetLeftRightLineRenderersViaIndices(firstShowFrameIdx, lastShowFrameIdx, _ref_lowSpeed_Left, _ref_lowSpeed_Right, _param_stallLineOffsetDistance, gameplayStates);
            SetLeftRightLineRenderersViaIndices(line2_firstShowFrameIdx, line2_lastShowFrameIdx, _ref_lowSpeed_Left_Line2, _ref_lowSpeed_Right_Line2, _param_stallLineOffsetDistance, gameplayStates);
            SetLeftRightLineRenderersViaIndices(firstStallIdx, lastStallIdx, _ref_stallLine_Left, _ref_stallLine_Right, _param_stallLineOffsetDistance, gameplayStates);
        }

        /// <summary>
        /// Builds matching left and right polylines offset sideways from each predicted state. It
        /// covers indices from firstDrawIndex up to but not including lastDrawIndex: first 5 and
        /// last 9 give 4 points, frames 5 to 8. Equal indices give zero points, and a missing
        /// renderer skips everything.
        /// </summary>
        protected void SetLeftRightLineRenderersViaIndices(int firstDrawIndex, int lastDrawIndex, LineRenderer leftLine, LineRenderer rightLine, float offsetDistance, AircraftGameplayStates[] gameplayStates)
        {
            if (leftLine != null && rightLine != null)
            {
                if (firstDrawIndex > -1)
                {
                    int totalPositions = lastDrawIndex - firstDrawIndex;
                    Vector3[] posLeftLine = new Vector3[totalPositions];
                    Vector3[] posRightLine = new Vector3[totalPositions];
                
                    Vector3 relativeOffsetRight = Vector3.right * offsetDistance;
                    Vector3 relativeOffsetLeft = Vector3.left * offsetDistance;
                
                    for (int i = 0; i < totalPositions; i++)
                    {
                        int gameplayStateIdx = firstDrawIndex + i;
                        AircraftGameplayStates gameplayPredction = gameplayStates[gameplayStateIdx];
                    
                        Quaternion rotation    = gameplayPredction.PhysicsStates.Orientation;

                        // The names are crossed here and again in the assignment below; the net
                        // result puts the left line at the state's local left side and the right
                        // line at its local right.
                        Vector3 leftOffset = rotation * relativeOffsetRight;
                        Vector3 rightOffset = rotation * relativeOffsetLeft;

                        Vector3 center = gameplayPredction.PhysicsStates.Position;
                        Vector3 position_Left = center + leftOffset;
                        Vector3 position_Right = center + rightOffset;
					
                        posLeftLine[i]  = position_Right;
                        posRightLine[i] = position_Left;
                    }
                
                    // The count is set before SetPositions so the array fills the line exactly.
                    leftLine.positionCount      = totalPositions;
                    leftLine.SetPositions(posLeftLine);
                    leftLine.enabled            = true;
                
                    rightLine.positionCount     = totalPositions;
                    rightLine.SetPositions(posRightLine);
                    rightLine.enabled           = true;
                }
                else
                {
                    // nomatches
                    HideLeftRightLineGraphics(leftLine, rightLine);
                }
            }
        }

        /// <summary>
        /// Needs both renderers; if either is null, neither is touched.
        /// </summary>
        private void HideLeftRightLineGraphics(LineRenderer leftLine, LineRenderer rightLine)
        {
            if (leftLine != null && rightLine != null)
            {
                leftLine.enabled = false;
                rightLine.enabled = false;
            }
        }

        private void HideSpeedGraphics()
        {
            HideLeftRightLineGraphics(_ref_stallLine_Left, _ref_stallLine_Right);
            HideLeftRightLineGraphics(_ref_lowSpeed_Left, _ref_lowSpeed_Right);
            HideLeftRightLineGraphics(_ref_lowSpeed_Left_Line2, _ref_lowSpeed_Right_Line2);
        }

        /// <summary>
        /// Draws one recorded blackout run from its start index up to but not including its end
        /// index, offset by the blackout distance. The pair is activated first, since pooled pairs
        /// are deactivated before each history update.
        /// </summary>
        protected void SetHistoryBlackoutLinePair(LineRenderer left, LineRenderer right, 
            AircraftGameplayStates[] gameplayStateHistory,
	        int[] indices)
        {
            left.gameObject.SetActive(true);
            right.gameObject.SetActive(true);
            
            // indices holds [first, last]; a run recorded as [4, 9] gives 5 points, frames 4 to 8.
            int firstDrawOnIndex = indices[0];
            int totalPositions = (indices[1] - firstDrawOnIndex);
            Vector3[] posLeftLine = new Vector3[totalPositions];
            Vector3[] posRightLine = new Vector3[totalPositions];
                
            for (int i = 0; i < totalPositions; i++)
            {
                int gameplayStateIdx = firstDrawOnIndex + i;
                AircraftGameplayStates gameplayPredction = gameplayStateHistory[gameplayStateIdx];
                    
                // Offset is recomputed per frame from that frame's orientation, and the left
                // offset is its mirror.
                Vector3 relativeOffsetRight = gameplayPredction.PhysicsStates.Orientation * Vector3.right * _param_blackoutLineOffsetDistance;
                Vector3 relativeOffsetLeft = -relativeOffsetRight;

                Vector3 center = gameplayPredction.PhysicsStates.Position;
                Vector3 position_Right = center + relativeOffsetRight;
                Vector3 position_Left = center + relativeOffsetLeft;
					
                posLeftLine[i]  = position_Right;
                posRightLine[i] = position_Left;
            }
                
            // The crossed arrays land on the opposite renderers, so the right line gets the
            // right-side points and the left line the left-side points.
            right.positionCount      = totalPositions;
            right.SetPositions(posLeftLine);
            right.enabled            = true;
                
            left.positionCount     = totalPositions;
            left.SetPositions(posRightLine);
            left.enabled           = true;

        }
        
        /// <summary>
        /// Redraws the recorded path for the last turns only when the fetched history differs from
        /// the cached one. It splits the path at the first dead frame between the two ribbons,
        /// draws each passed-out run with a pooled blackout line pair, and rebuilds all event
        /// icons.
        /// </summary>
        public void SetAircraftHistory(Aircraft aircraft, int deathRibbonOverlapFrames, int turns)
        {
            AircraftGameplayStates[] recentHistory = Airspace.RetrieveRecentTurnHistory(aircraft, turns);
            if (!IsGameplayStateHistoryNew(recentHistory)) return;
            
            int arraySize                           = recentHistory.Length; 
            Vector3[] positions                     = new Vector3[arraySize];
            Quaternion[] rotations                  = new Quaternion[arraySize];

            bool hasDied                 = false ;
            int firstDeathFrame          = 0;

            int firstBlackoutFrame  = -1;
            int lastBlackoutFrame = -1;
            List<int[]> blackoutFrames = new List<int[]>();
            
            for (int i = 0; i < arraySize; i++)
            {
                AircraftGameplayStates gameplayState   = recentHistory[i];

                // for now, just assign arrays for renderers
                positions[i] = gameplayState.PhysicsStates.Position;
                rotations[i] = gameplayState.PhysicsStates.Orientation;

                // A death split is only looked for when the aircraft is dead now; the first
                // recorded dead frame marks the split.
                if (aircraft._simStates.IsDead && !hasDied && gameplayState.IsDead)
                {
                    hasDied = true;
                    firstDeathFrame = i;
                }

                // A run opens on its first passed-out frame and closes on the frame whose
                // successor is not passed out, or on the array's last frame; each closed run is
                // stored as [first, last].
                if (gameplayState.PilotStates.IsPassedOut)
                {
                    if (firstBlackoutFrame < 0)
                    {
                        firstBlackoutFrame = i;
                    }
                    else if (i + 1 >= arraySize || !recentHistory[i + 1].PilotStates.IsPassedOut)
                    {
                        lastBlackoutFrame = i;
                        blackoutFrames.Add(new int[] {firstBlackoutFrame, lastBlackoutFrame});
                        firstBlackoutFrame = -1;
                        lastBlackoutFrame = -1;
                    }
                }
            }
            
            // Deactivates every pooled pair first, so pairs beyond this history's run count stay
            // hidden.
            foreach (var linePairs in _historyLinePairs)
            {
                linePairs[0].gameObject.SetActive(false);
                linePairs[1].gameObject.SetActive(false);
            }

            if (blackoutFrames.Count > 0)
            {
	            for (int i = 0; i < blackoutFrames.Count; i++)
	            {
		            // The pool only grows, by cloning the blackout line templates under the same
		            // parent.
		            if (_historyLinePairs.Count <= i)
		            {
			            LineRenderer left   = Instantiate(_ref_blackoutLine_Left, _ref_blackoutLine_Left.transform.parent);
			            LineRenderer right  = Instantiate(_ref_blackoutLine_Right,_ref_blackoutLine_Right.transform.parent);
			            _historyLinePairs.Add(new LineRenderer[] {left, right});
		            }
			
		            SetHistoryBlackoutLinePair(_historyLinePairs[i][0], _historyLinePairs[i][1], recentHistory, blackoutFrames[i]);
	            }

            }

            if (_deathRibbonRenderer != null)
            {
                if (hasDied)
                {
                    // Death ribbon starts the overlap count of frames before death, clamped at 0;
                    // death at 12 with overlap 3 starts it at frame 9 and runs to the end.
                    int startCopyFrame      = Mathf.Max(0, firstDeathFrame - deathRibbonOverlapFrames);
                    Vector3[] shortenedPositions      = new Vector3[positions.Length - startCopyFrame];
                    System.Array.Copy(positions, startCopyFrame, shortenedPositions, 0, positions.Length - startCopyFrame);
                    Quaternion[] shortenedRotations      = new Quaternion[rotations.Length - startCopyFrame];
                    System.Array.Copy(rotations, startCopyFrame, shortenedRotations, 0, rotations.Length - startCopyFrame);
                
                    _deathRibbonRenderer.SetPositions(shortenedPositions, shortenedRotations);
                }
            }

            if (_ribbonRenderer != null)
            {
                if (hasDied)
                {
                    // Main ribbon keeps the frames before min(last index, death frame + overlap);
                    // death at 12 with overlap 3 keeps frames 0 to 14. A death at frame 0 leaves
                    // it empty.
                    int trimEndFrame    = (firstDeathFrame > 0) ? 
                        Mathf.Min(positions.Length - 1, firstDeathFrame + deathRibbonOverlapFrames) : 
                        firstDeathFrame;
                
                    // Array.Copy with a length copies from index 0 of each array.
                    Vector3[] shortenedPositions    = new Vector3[trimEndFrame];
                    System.Array.Copy(positions, shortenedPositions, trimEndFrame);
                    positions                   = shortenedPositions;
                    
                    Quaternion[] shortenedRotations      = new Quaternion[trimEndFrame];
                    System.Array.Copy(rotations, shortenedRotations, trimEndFrame);
                    rotations                   = shortenedRotations;
                }

                _ribbonRenderer.SetPositions(positions, rotations);
            }

            // Icons are rebuilt from scratch, so each accepted history replaces the earlier set.
            ClearEventIcons();
            DrawEventIndicators(recentHistory);
        }

        /// <summary>
        /// Spawns icons along the given history. A manager flag chooses precise mode, which places
        /// icons at event positions by kind, or simple mode, which marks damage frames at the path
        /// with spacing. Damage dealt icons are handled the same in both modes.
        /// </summary>
        public void DrawEventIndicators(AircraftGameplayStates[] gameplayStateHistory)
        {
            // Both counters drop by one each frame and only allow an icon while below zero;
            // starting at 0 lets the first frame qualify.
            int sinceDamageFrames           = 0;
            int sinceDamageDealtFrames      = 0;
            int lastFramePosition = SimulationMaster.LastFullTurnInfo().EndFrame;
            
            for (int i = 0; i < gameplayStateHistory.Length; i++)
            {
                int totalRecordedFrames     = gameplayStateHistory.Length;
                sinceDamageFrames--;
                sinceDamageDealtFrames--;
                
                AircraftGameplayStates gameplayState    = gameplayStateHistory[i];
                AircraftDamageState damageState         = gameplayState.DamageStates;
                AircraftSimEvent evnt                   = gameplayState.SimEvents;
                
                Vector3 position                        = gameplayState.PhysicsStates.Position;
                Vector3 initialPosition                 = position;
                // Wing positions use the aerodynamic quaternion rather than the orientation used
                // for path points.
                Quaternion rotation                     = gameplayState.PhysicsStates.AerodynamicQuaternion;
                Vector3 leftWingPosition                = initialPosition + rotation * _param_LeftWingOffset;
                Vector3 rightWingPosition               = initialPosition + rotation * _param_RigthWingOffset;

                if (ScrambleEngineManager.FlightPathManager.RenderPreciseDamageLocations)
                {
                    bool recordsPrecisely = false;

                    // Component failures take precedence; the flag is set only when the list has
                    // at least one event.
                    if (evnt.componentFailureEvents != null)
                    {
                        foreach (var component in evnt.componentFailureEvents)
                        {
                            recordsPrecisely = true;
                            position = component.Position;
                            CreateEventIcon(_ref_componentFailurePrefab, position);
                        }
                    }
                    
                    bool showedCriticalComponentFailure = false;
                    // Critical damage is shown only without component failures, and plain damage
                    // only when neither was shown.
                    if (evnt.criticalDamageEvents != null && !recordsPrecisely)
                    {
                        foreach (var comp in evnt.criticalDamageEvents)
                        {
                            showedCriticalComponentFailure = true;
                            position = comp.Position;
                            CreateEventIcon(_ref_criticalComponentPrefab, position);
                        }
                    }
                    
                    if (evnt.damageReceivedEvents != null && !recordsPrecisely && !showedCriticalComponentFailure)
                    {
                        foreach (var comp in evnt.damageReceivedEvents)
                        {
                            GameObject indicatorToSpawn = _damageIndicatorPrefab;
                            float multiplier = 0;
                            // The base multiplier wins when non-zero; otherwise the critical one
                            // decides. A positive value picks the increased icon, a negative value
                            // the reduced one, and zero keeps the default.
                            if (comp.BaseDamageMultiplier != 0)
                            {
                                multiplier = comp.BaseDamageMultiplier;
                            }
                            else if (comp.CriticalDamageMultiplier != 0)
                            {
                                multiplier = comp.CriticalDamageMultiplier;
                            }

                            if (multiplier > 0)
                            {
                                indicatorToSpawn = _damageIndicatorPrefab_IncreasedDamage;
                            }
                            else if(multiplier < 0)
                            {
                                indicatorToSpawn = _damageIndicatorPrefab_ReducedDamage;
                            }
                            position = comp.Position;
                            CreateEventIcon(indicatorToSpawn, position);
                        }
                    }
                    
                    // Misc and kill events are always drawn in precise mode, at the frame's path
                    // position rather than an event position.
                    if (evnt.aircraftMiscEvents != null)
                    {
                        foreach (var comp in evnt.aircraftMiscEvents)
                        {
                            // Unhandled misc types keep the generic misc icon.
                            position = initialPosition;
                            GameObject prefab = _ref_miscIconPrefab;
                            switch (comp.MiscType)
                            {
                                case MiscEventType.AttemptingBail:
                                    prefab = _ref_ejectionInitializedPrefab;
                                    break;
                                case MiscEventType.CanopyOpen:
                                    prefab = _ref_miscIconPrefab;
                                    break;
                                case MiscEventType.PilotBail:
                                    prefab = _ref_bailoutPrefab;
                                    break;
                                case MiscEventType.ChuteOpen:
                                    prefab = _ref_chuteOpenPrefab;
                                    break;
                                case MiscEventType.PilotDeath:
                                    prefab = _ref_pilotDeadPrefab;
                                    break;
                                case MiscEventType.LeaveCombat:
                                    prefab = _ref_leaveCombatPrefab;
                                    break;
                                default:
                                    break;
                            }
                            CreateEventIcon(prefab, position);
                        }
                    }
                    
                    if (evnt.aircraftKillEvents != null)
                    {
                        foreach (var kill in evnt.aircraftKillEvents)
                        {
                            position = initialPosition;
                            GameObject prefab = _ref_killCreditPrefab;
                            switch (kill.DeadPlaneAiforce)
                            {
                                case AirForceType.RoyalAirForce:
                                    prefab = _ref_killPrefab_RAF;
                                    break;
                                case AirForceType.Luftwaffe:
                                    prefab = _ref_killPrefab_LW;
                                    break;
                                default:
                                    break;
                            }
                            
                            CreateEventIcon(prefab, position);
                        }
                    }
                }
                else
                {
                    // Simple mode: only frames flagged TookDamageThisFrame are considered.
                    if (damageState.TookDamageThisFrame)
                    {
                        // A death frame always gets an icon and its first child is switched on;
                        // other damage waits for the spacing counter.
                        if (sinceDamageFrames < 0 || damageState.DiedThisFrame)
                        {
                            GameObject prefab = CreateEventIcon(_damageIndicatorPrefab, position);
                            if (damageState.DiedThisFrame)
                            {
                                prefab.transform.GetChild(0).gameObject.SetActive(true);
                            }
						
                            // After an icon, the next one needs spacing + 1 frames, since the
                            // counter must fall below zero again, unless a death frame comes
                            // first.
                            sinceDamageFrames = Constants.DamageIndicatorFrameSpacing;
                        }
                    }
                }

                if (sinceDamageDealtFrames < 0)
                {
                    if (evnt.damageDealtEvents != null && evnt.damageDealtEvents.Count > 0)
                    {
                        CreateEventIcon(_damageDealtIndicatorPrefab, leftWingPosition);
                        CreateEventIcon(_damageDealtIndicatorPrefab, rightWingPosition);
                        // Resetting to 0 lets the next frame's decrement go below zero again, so
                        // every frame with damage dealt events gets a pair of icons.
                        sinceDamageDealtFrames          = 0;
                    }
                }
            }
        }
        
        /// <summary>
        /// Reapplies the current marker scale to every spawned icon's local scale.
        /// </summary>
        public void UpdateEventIconSizes()
        {
            foreach (var comp in _eventIcons)
            {
                comp.transform.localScale = Vector3.one * GameplayParameters.FlightPathMarkerScale;
            }
        }
        
        /// <summary>
        /// Instantiates at the world position with identity rotation, parents it to this path,
        /// gives any DILookAtCamera the reference aircraft, and records it for clearing and
        /// resizing.
        /// </summary>
        private GameObject CreateEventIcon(GameObject prefab, Vector3 position)
        {
            var newIcon = Instantiate(prefab, position, Quaternion.identity);
            newIcon.transform.localScale = Vector3.one * GameplayParameters.FlightPathMarkerScale;
            newIcon.transform.parent = this.transform;
            DILookAtCamera looker = newIcon.GetComponent<DILookAtCamera>();
            if (looker != null)
            {
                looker.parentAircraft = _referenceAircraft;
            }
            _eventIcons.Add(newIcon);
            return newIcon;
        }

        /// <summary>
        /// Destroys every tracked icon and empties the list; icons not in the list are untouched.
        /// </summary>
        public void ClearEventIcons()
        {
            foreach (var res in _eventIcons)
            {
                Destroy(res.gameObject);
            }
            
            _eventIcons.Clear();
        }

        /// <summary>
        /// Debris paths show no side warning lines, so their objects are removed; the debris
        /// argument is not used.
        /// </summary>
        public void Init(LiveDebris debris)
        {
            DestroyExtraGraphics();
        }

        /// <summary>
        /// Draws the active part of a debris history on the death ribbon. The state array is copied
        /// and filtered to active states, and an empty history returns without changes.
        /// </summary>
        public void SetDebrisHistory(LiveDebris debris, int deathRibbonOverlapFrames, int turns)
        {
            DebrisState[] recentHistory = debris.StateHistory;
            int arraySize =	recentHistory.Length;

            if (arraySize <= 0) return;
            
            DebrisState[] frames = new DebrisState[arraySize];
            System.Array.Copy(recentHistory, 0, frames, 0, arraySize);
            // Inactive states are dropped, so gaps close up and the ribbon joins the remaining
            // positions directly.
            frames = frames.Where(state => state.IsActive).ToArray();
            arraySize = frames.Length;

            int existingPositions                   = frames.Length;
            int desiredPositions                    = arraySize;
            Vector3[] positions                     = new Vector3[desiredPositions];
            Quaternion[] rotations                  = new Quaternion[desiredPositions];

            bool hasExploded                        = true;
            int firstExplodeFrame                   = 0;

            for (int i = 0; i < existingPositions; i++)
            {
                // for now, just assign arrays for renderers
                positions[i] = frames[i].Position;
                rotations[i] = frames[i].Rotation;
            }

            if (_deathRibbonRenderer != null)
            {
                if (hasExploded)
                {
                    // With the explode frame at 0, the start index is always 0, so the death
                    // ribbon gets every active state.
                    int startCopyFrame      = Mathf.Max(0, firstExplodeFrame - deathRibbonOverlapFrames);
                    Vector3[] shortenedPositions      = new Vector3[positions.Length - startCopyFrame];
                    System.Array.Copy(positions, startCopyFrame, shortenedPositions, 0, positions.Length - startCopyFrame);
                    Quaternion[] shortenedRotations      = new Quaternion[rotations.Length - startCopyFrame];
                    System.Array.Copy(rotations, startCopyFrame, shortenedRotations, 0, rotations.Length - startCopyFrame);
                
                    _deathRibbonRenderer.SetPositions(shortenedPositions, shortenedRotations);
                }
            }
        }

        /// <summary>
        /// Projects debris for the given turns, turns times frames per turn plus one states, and
        /// draws them on the death ribbon; a null debris argument changes nothing.
        /// </summary>
        public void SetDebrisProjection(LiveDebris debris, int turns = 1)
        {
            if (debris != null)
            {
                // Same sizing as the aircraft projection: one turn at 60 frames gives 61 points.
                int simPointsToProject  = (turns * ScrambleEngineManager.Get_SimFramesPerTurn()) + 1;
                Vector3[] projPositions = new Vector3[simPointsToProject];
                Quaternion[] rotations  = new Quaternion[simPointsToProject];

                DebrisState[] debrisProjections = DebrisMaster.Instance.PredictDebrisStates(debris, simPointsToProject);
                
                for (int i = 0; i < simPointsToProject; i++)
                {
                    projPositions[i] = debrisProjections[i].Position;
                    rotations[i] = debrisProjections[i].Rotation;
                }

                if (_deathRibbonRenderer != null)
                {
                    _deathRibbonRenderer.SetPositions(projPositions, rotations);
                }
            }
        }
    }
}
