/*
 * Simulates and draws an aircraft-mounted gun turret that aims itself at enemy aircraft.
 * InitializeStates records the mount offset relative to the parent aircraft, and Start then
 * registers the turret with TurretMaster, which calls SimulateFrame every step. SimulateFrame
 * keeps or picks a target and traverses azimuth and elevation toward it at limited rates within
 * the definition's limits. It also sets the trigger when the aim error is small. UpdateVisuals
 * reads the visible (possibly replayed) state to rotate the art, show an icon and fade the
 * danger-zone arcs, reading the parent's live and damage state and the camera distance.
 */
using UnityEngine;
using Shapes;

namespace CyreNor
{
    public class Turret : SimulationObject<TurretState, TurretDefinition>
    {

        // Object References
        [Header ("Object References")]
        public Transform AzArtParent;
        /// <summary>
        /// AzArtParent takes azimuth as yaw and ElArtParent takes elevation as pitch in
        /// UpdateVisuals.
        /// </summary>
        public Transform ElArtParent;
        /// <summary>
        /// Filled from the hierarchy in InitializeStates when left unassigned.
        /// </summary>
        public Aircraft _parentAircraft;
        /// <summary>
        /// While this gun reports IsReloading, the turret holds still.
        /// </summary>
        public Gun _gun;
        
        // Options
        [Header ("Options")]
        [SerializeField] private bool _opt_drawDangerZone;

        // Params
        [SerializeField] private DamagePartType _param_damagePartType = DamagePartType.Gunner_1;

        // Icon Graphics
        [Header ("Icon Graphics")]
        [SerializeField] private GameObject _ref_iconParent;
        /// <summary>
        /// The icon is hidden when the camera is closer than _param_iconHideDistance. Farther out
        /// it can grow by _param_iconAdditiveScalePer100m for every 100 m beyond that distance.
        /// </summary>
        [SerializeField] private bool _opt_drawIcon = true;
        [SerializeField] private bool _opt_scaleIconWithDistance;
        [SerializeField] private float _param_iconHideDistance = 100f;
        [SerializeField] private float _param_iconAdditiveScalePer100m = 0.1f;

        // Danger Zone Graphics
        [Header ("Danger Zone Graphics")]
        // dz = 'danger zone'
        public Disc _azDangerDisc;
        [SerializeField] private Color _azDiscOuterColor;
        [SerializeField] private Color azDiscInnerColor;
        public Disc _elDangerDisc;
        [SerializeField] private Color _elDiscOuterColor;
        [SerializeField] private Color elDiscInnerColor;
        public Line _turretLine;
        [SerializeField] private Color _turretLineColor;
        /// <summary>
        /// Arc and line thickness is _dz_Radius times _dz_ThicknessRatio, clamped between the min
        /// and max thickness.
        /// </summary>
        [SerializeField] private float _dz_Radius = 5f;
        [SerializeField] private float _dz_ThicknessRatio = 0.1f;
        [SerializeField] private float _dz_MinThickness = 0.3f;
        [SerializeField] private float _dz_MaxThickness = 1f;
        /// <summary>
        /// _dzFadeTime is the seconds for a full 0-to-1 fade. _dzFadeDistance is the camera range
        /// beyond which the zone fades out in Preview and Review.
        /// </summary>
        [SerializeField] private float _dzFadeTime = 0.5f;
        [SerializeField] private float _dzFadeDistance = 600f;

        // Runtime References
        int _myDamagePartIdx = -1;
        /// <summary>
        /// Stays -1 when there is no parent aircraft. TurretIsLive then skips the damage check for
        /// that case.
        /// </summary>
        AirForceType _myAirforce = AirForceType.Unknown;
        Vector3 _staticPosition_World;
        Quaternion _staticOrientation_World;
        Aircraft _targetAircraft;  // Used to store hard lock
        /// <summary>
        /// Opacity of the danger-zone graphics, kept between 0 and 1 and stepped each frame in
        /// UpdateVisuals.
        /// </summary>
        float _dangerZoneOpacityRatio;

        void OnDrawGizmos ()
        {
            // Drawing in gizmos lets arcs update in the scene view. Outside play mode
            // UpdateDangerZoneGraphics forces full opacity.
            if (Application.isEditor == true)
            {
                UpdateDangerZoneGraphics ();
            }
        }

        void Start ()
        {
            // Offsets are captured before registration, so they are in place before TurretMaster
            // simulates this turret.
            InitializeStates ();
            TurretMaster.RegisterTurret (this);
        }

        public void InitializeStates ()
        {
            // This pose is used by GetPosition_World when no parent aircraft exists.
            _staticPosition_World = transform.position; 
            _staticOrientation_World = transform.rotation;

            // If Aircraft not assigned, find parent aircraft (designers should assign)
            if (_parentAircraft == null)
            {
                _parentAircraft = GetComponentInParent<Aircraft>();
            }
            
            if (_parentAircraft != null)
            {               
                _myAirforce = _parentAircraft.info.airForce;
                _myDamagePartIdx = _parentAircraft.GetPartIdx (_param_damagePartType);

                // The aircraft-local offset is rotated back into world space by the aircraft's sim
                // orientation in GetPosition_World.
                Vector3 parent2Local = _parentAircraft.transform.InverseTransformPoint (transform.position);
                // This is the inverse of the parent rotation times the turret rotation, which
                // BaseOrientation_World then multiplies back onto the aircraft's aerodynamic
                // orientation.
                Quaternion local2World = Quaternion.Inverse (_parentAircraft.transform.rotation) * transform.rotation;
                
                _definition.LocalPositionOffset = parent2Local;
                _definition.LocalRotationOffset = local2World;
            }
        }

        /// <summary>
        /// Clamps each axis on its own. For example, a desired (200, -30) with azimuth limits
        /// -90..90 and elevation limits -10..60 gives (90, -10).
        /// </summary>
        public Vector2 ClampAzElToDefinition (Vector2 azElDesired)
        {
            float minAz = _definition.MinAzAngle;
            float maxAz = _definition.MaxAzAngle;

            float minEl = _definition.MinElAngle;
            float maxEl = _definition.MaxElAngle;
            
            float clampedAz = Mathf.Clamp (azElDesired.x, minAz, maxAz);
            float clampedEl = Mathf.Clamp (azElDesired.y, minEl, maxEl);

            return new Vector2 (clampedAz, clampedEl);
        }
 
        protected override void UpdateVisuals ()
        {
            float epochFade = Time.deltaTime;
            bool fadeOut = false;
            // The fade step is a fraction of the full range per frame. With _dzFadeTime 0.5 and a
            // 0.02 s frame it is 0.04, so a full fade takes 25 frames.
            float fadeSign = epochFade / _dzFadeTime;

            // The parent's visible states are used so the graphics match what is displayed,
            // including replayed frames.
            bool aircraftIsLive = TurretIsLive (_parentAircraft._visibleStates);

            // FADE THE DANGER ZONE BASED ON STATES
            Vector3 turrP2Cam = ScrambleEngineManager.ScrambleCam_Game.transform.position - transform.position;
            float distToCam = turrP2Cam.magnitude;

            // The zone fades in only when the turret is live, drawing is enabled, the mode is
            // Preview or Review, and the camera is within _dzFadeDistance. Every other case,
            // including Live mode, fades it out.
            if (aircraftIsLive == true && _opt_drawDangerZone == true)
            {
                AirspaceMode currentMode = Airspace.GetMode ();

                if (currentMode == AirspaceMode.Preview || currentMode == AirspaceMode.Review)
                {
                    if (distToCam > _dzFadeDistance)
                    {
                        fadeOut = true;
                    }
                }
                else
                {
                    fadeOut = true;
                }
            }
            else
            {
                fadeOut = true;
            }

            // If enemies or not our turn, fade the danger zone path
            if (fadeOut == true)
            {
                fadeSign *= -1f;
            }

            // The step is added to the stored ratio and the result is clamped, so repeated frames
            // saturate at 0 or 1.
            _dangerZoneOpacityRatio = Mathf.Clamp (_dangerZoneOpacityRatio += fadeSign, 0f, 1f);

            // ICON CONTROL - Net and Local Manage
            if (_ref_iconParent != null)
            {
                if (aircraftIsLive == true && _opt_drawIcon == true)
                {
                    if (distToCam < _param_iconHideDistance)
                    {
                        _ref_iconParent.SetActive (false);
                    }
                    else
                    {
                        _ref_iconParent.SetActive (true);

                        float scaleRatio = 1f;
                        if (_opt_scaleIconWithDistance == true)
                        {
                            // Example: hide distance 100, 0.1 per 100 m, camera at 600 m gives an
                            // excess of 500, a steeper of 0.5 and a scale of 1.5.
                            float excess = distToCam - _param_iconHideDistance;
                            float steeper = _param_iconAdditiveScalePer100m * excess / 100f;
                            scaleRatio = 1f + steeper;
                        }
                        _ref_iconParent.transform.localScale = Vector3.one * scaleRatio;
                    }
                }
                else
                {
                    _ref_iconParent.SetActive (false);
                }
            }

            Vector2 qDegreesReadout = _visibleState.AzEl_Local;

            float azDegrees = qDegreesReadout.x;
            float elDegrees = qDegreesReadout.y;
            
            Quaternion azLocalRotation = Quaternion.Euler (0, azDegrees, 0);
            AzArtParent.localRotation = azLocalRotation;

            // Elevation is negated because a positive X rotation in Unity pitches the forward axis
            // down. Positive elevation therefore raises the barrel.
            Quaternion elLocalRotation = Quaternion.Euler (-elDegrees, 0, 0);
            ElArtParent.localRotation = elLocalRotation;
            
            UpdateDangerZoneGraphics ();
        }

        bool TurretIsLive (AircraftGameplayStates aircraftStates)
        {
            bool isLive = aircraftStates.IsControlled;

            // A turret is live while its aircraft is controlled and, if a damage part was found,
            // that part is not Destroyed.
            if (isLive == true && _myDamagePartIdx > -1 && aircraftStates.DamageStates.ComponentStates[_myDamagePartIdx].Status == DamageStatus.Destroyed)
            {
                isLive = false;
            }
            return isLive;
        }

        public override void SimulateFrame (float timestep)
        {
            // The previous sim state supplies the last aim, orientation and target ID.
            // currentState is built fresh, so every field not set below stays at its default.
            TurretState historyState = this._simulationState;
            TurretState currentState = new TurretState ();

            // Only move if Aircraft is Controlled and Turret status is not destroyed;

            if (TurretIsLive (_parentAircraft._simStates) == true)
            {
                Vector3 parRefPosition_World = GetPosition_World ();
                Quaternion parRefOrientation_World = BaseOrientation_World ();
        
				// Look for an enemy if no lock on target exists 
                bool relockOnTargetNeeded = false;
                // With no cached target, the previous frame's target ID is reused if one exists,
                // otherwise the nearest enemy is sought. A cached target that is no longer alive
                // forces a relock. If GetPlaneByID gives null, this frame aims nowhere and stores
                // ID -1, so the next frame relocks.
                if (_targetAircraft == null)
                {
					if (historyState.TargetAircraftID > -1)
					{
                    	_targetAircraft = Airspace.GetPlaneByID (historyState.TargetAircraftID);
					}
					else
					{
						relockOnTargetNeeded = true;	
					}
                }
                else
				{
					// If target aircraft not alive
					if (_targetAircraft.IsAlive_SimStates == false)
					{
						relockOnTargetNeeded = true;
					}
				}

				// Relock
				if (relockOnTargetNeeded == true)
				{
					_targetAircraft = Airspace.FindNearestEnemy (_simulationState.Position_World, _myAirforce);
				}
                
                // These defaults hold the last aim and orientation with the trigger released when
                // no target is found.
                int targetAircraftID = -1;
                Vector2 azElDesired_Local = historyState.AzEl_Local;
                Quaternion orientation_World = historyState.Orientation_World;
                bool fireTrigger = false;

                if (_targetAircraft != null)
                {
                    targetAircraftID = _targetAircraft.info.AirspaceID;

                    // The vector from the turret to the target is rotated by the inverse base
                    // orientation. This expresses it in the turret frame, from which az/el are
                    // measured.
                    Vector3 tgt2Plane = _targetAircraft._simStates.PhysicsStates.Position - parRefPosition_World;

                    // Converted Worldspace -> Planespace -> Turretspace
                    Quaternion turret2plane = Quaternion.Inverse (parRefOrientation_World);
                    Vector3 desiredTgt_Turret = turret2plane * tgt2Plane;
                    
                    Vector3 desiredAzElRange = ExtensionMethods.AzElRangeToTgt (Vector3.zero, desiredTgt_Turret);
                    
                    float desiredAzimuth_Deg = desiredAzElRange.x;
                    float desiredElevation_Deg = desiredAzElRange.y;

                    // Angular difference between current and desired turret orientation which determines how long it will take to traverse to desired orientation.
                    
                    float azDiff = desiredAzimuth_Deg - _simulationState.AzEl_Local.x;
                    float elDiff = desiredElevation_Deg - _simulationState.AzEl_Local.y;
                    
                    // Direction the turret needs to move to match the target orientation.
                    Vector2 targetDirection = new Vector2 (azDiff, elDiff);

                    // If the error threshold caused by discrete timesteps changes from SimulationMaster.SimDeltaTime(), this will also need to be updated.
                    // Check angle to target.
                    fireTrigger = targetDirection.magnitude < _definition.ErrorThresholdToFire;

                    // Magnitude
                    float azMoveRate_dps = _definition.AzMoveRate_dps;
                    float elMoveRate_dps = _definition.ElMoveRate_dps;
                    
                    
                    if (_gun.IsReloading == true)
                    {
                        // Fix turret when gun is reloading
                        azMoveRate_dps = 0f;
                        elMoveRate_dps = 0f;

                    }
                    else if (fireTrigger == true)
                    {
                        // Plus gimbal adjustments if target is nearby & we're not reloading.
                        azMoveRate_dps *= _definition.AzMoveRatioWhileFiring;
                        elMoveRate_dps *= _definition.ElMoveRatioWhileFiring;
                    }

                    // Each axis moves a fixed rate times timestep toward the target. For example,
                    // 90 dps at 0.02 s moves 1.8°. The step does not shrink near the target, and
                    // Mathf.Sign of 0 is +1.
                    float azMoveAmount = azMoveRate_dps * timestep * Mathf.Sign (azDiff);
                    float elMoveAmount = elMoveRate_dps * timestep * Mathf.Sign (elDiff);

                    float azDesired = _simulationState.AzEl_Local.x + azMoveAmount;
                    float elDesired = _simulationState.AzEl_Local.y + elMoveAmount;

                    // The limits apply after the step, so a target outside the arc leaves the
                    // turret parked at the nearest limit.
                    azElDesired_Local = ClampAzElToDefinition (new Vector2 (azDesired, elDesired));

                    // This uses the same Euler convention as the art: pitch by negative elevation,
                    // then yaw by azimuth, applied on top of the base orientation.
                    Quaternion axisAdjust_Turret = Quaternion.Euler (-azElDesired_Local.y, azElDesired_Local.x, 0);
                    orientation_World = parRefOrientation_World * axisAdjust_Turret;
                }

                currentState.AzEl_Local = azElDesired_Local;
                currentState.Position_World = parRefPosition_World;
                currentState.Orientation_World = orientation_World;
                currentState.TargetAircraftID = targetAircraftID;
                currentState.TriggerPulled = fireTrigger;              
            }
            else
            {
                // A dead or uncontrolled turret keeps its last pose and target ID, with the
                // trigger forced off.
                currentState = historyState;
                currentState.TriggerPulled = false;
            }
            SetSimulationState (currentState);
        }

        public Vector3 GetPosition_World ()
        {
            // Without a parent, the offset is added to the static world position unrotated. For
            // example, a position of (10,0,0) with offset (0,1,-2) gives (10,1,-2).
            Vector3 parPosition_World = _staticPosition_World;
            Quaternion parOrientation_World = Quaternion.identity;
            
            if (_parentAircraft != null)
            {   
                parPosition_World = _parentAircraft._simStates.PhysicsStates.Position;
                parOrientation_World = _parentAircraft._simStates.PhysicsStates.Orientation;
            }
            
            Vector3 secndRefOffset_World = parOrientation_World * _definition.LocalPositionOffset;
            
            Vector3 result = parPosition_World + secndRefOffset_World;
            return result;
        }
        
                
        public Quaternion BaseOrientation_World ()
        {           
            Quaternion baseOrientation_World = Quaternion.identity;
            if (_parentAircraft != null)
            {  
                // The aircraft's aerodynamic quaternion is used as the base instead of its physics
                // orientation, with the mount rotation applied after it.
                baseOrientation_World = _parentAircraft._simStates.PhysicsStates.AerodynamicQuaternion;
            }
            Quaternion result = baseOrientation_World * _definition.LocalRotationOffset;

            return result;
        }

        public void UpdateDangerZoneGraphics ()
        {
            if (Application.isPlaying == false)
            {
                _dangerZoneOpacityRatio = 1f;
            }
            
            // Example: radius 5 and ratio 0.1 give 0.5, which stays inside the default 0.3..1
            // clamp.
            float thickness = _dz_Radius * _dz_ThicknessRatio;
            thickness = Mathf.Clamp (thickness, _dz_MinThickness, _dz_MaxThickness);
         
            if (_azDangerDisc != null)
            {
                // The arcs span the definition's angle limits, converted from degrees to the
                // radians Disc expects.
                _azDangerDisc.AngRadiansStart = Mathf.Deg2Rad * _definition.MinAzAngle;
                _azDangerDisc.AngRadiansEnd = Mathf.Deg2Rad * _definition.MaxAzAngle;
                _azDangerDisc.Radius = _dz_Radius;
                _azDangerDisc.Thickness = thickness;
                _azDangerDisc.ColorInner = azDiscInnerColor.LerpOpacity (_dangerZoneOpacityRatio);
                _azDangerDisc.ColorOuter = _azDiscOuterColor.LerpOpacity (_dangerZoneOpacityRatio);
            }

            if (_elDangerDisc != null)
            {
                _elDangerDisc.AngRadiansStart =	Mathf.Deg2Rad * _definition.MinElAngle;
                _elDangerDisc.AngRadiansEnd = Mathf.Deg2Rad * _definition.MaxElAngle;
                _elDangerDisc.Radius = _dz_Radius;
                _elDangerDisc.Thickness = thickness;
                _elDangerDisc.ColorInner = elDiscInnerColor.LerpOpacity (_dangerZoneOpacityRatio);
                _elDangerDisc.ColorOuter = _elDiscOuterColor.LerpOpacity (_dangerZoneOpacityRatio);
            }
            
            if (_turretLine != null)
            {
                _turretLine.End = Vector3.forward * _dz_Radius;
                _turretLine.Thickness = thickness;
                
                // The line follows the visible az/el with the same rotation as ElArtParent and
                // AzArtParent combined.
                _turretLine.transform.localRotation = Quaternion.Euler (-_visibleState.AzEl_Local.y, _visibleState.AzEl_Local.x, 0f);
                _turretLine.Color = _turretLineColor.LerpOpacity (_dangerZoneOpacityRatio);
            }
        }  
    }
}
