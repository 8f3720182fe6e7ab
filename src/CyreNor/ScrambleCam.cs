/*
 * Drives one Unity camera through fixed orbit, free flight, isometric tactical, hardpoint, dolly
 * and scripted pre-match views. Update reads the input blockers and the Rewired player, gathers
 * one CameraInputs value for the frame and handles buttons that change the control mode.
 * LateUpdate then calls the Run method of the current camera mode, which places the shared
 * _movementParent transform and returns a local position and rotation offset; these are combined
 * into the camera pose, fixed mode adds an aero lag offset, the height is clamped above the water
 * and the FOV is applied. SetControlMode picks a camera mode and SetCamMode runs that mode's
 * setup, which seeds its state and starts DOTween sequences that ease angle, position and FOV
 * errors to zero so each switch blends rather than jumps.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using CyreNor.Events;
using CyreNor.Options;

namespace CyreNor
{
    public partial class ScrambleCam : MonoBehaviour
    {
        private const bool DONT_GO_UNDERWATER = true;
        /// <summary>
        /// Lowest world height the camera may reach; LateUpdate raises any final position below 5.5
        /// to this value after the aero offset has been added.
        /// </summary>
        private const float WATER_HEIGHT_CONSTRAINT = 5.5f;
        /// <summary>
        /// One frame of camera axes and flags, built by GatherCameraInputs during Update and read
        /// by the Run methods during LateUpdate; a default instance, with every axis zero and every
        /// flag false, is used when input is blocked.
        /// </summary>
        public struct CameraInputs
        {
            public float RotateHorizontal;
            public float RotateVertical;
            public float RotateRoll;
            /// <summary>
            /// True when the raw rotate horizontal, vertical and roll axes are all zero; it is
            /// computed before the invert options change the signs.
            /// </summary>
            public bool ZeroRotateInputs;
            public float TranslateHorizontal;
            public float TranslateVertical;
            public float TranslateUpDown;
            /// <summary>
            /// True when all three raw translate axes are zero; the iso camera's magnet snap only
            /// acts while this holds.
            /// </summary>
            public bool ZeroTranslateInputs;
            public float Zoom;
            public bool FunctionToggle;
            /// <summary>
            /// True only when every axis, zoom included, is zero and the function toggle was not
            /// pressed this frame; iso auto-rotation keeps running only while this stays true.
            /// </summary>
            public bool InputsNull;
        }
        /// <summary>
        /// Transform that each camera mode moves and rotates; the camera itself ends up at this
        /// transform plus the local offsets returned by the mode's Run method.
        /// </summary>
        public Transform MovementParent
        {
            get
            {
                return _movementParent;
            }
        }

        [Header("Object References")]
        public Camera _myCamera;
        public FmodListenerController _myFmodListenerController;
        /// <summary>
        /// Created in Awake as its own GameObject, so it is not parented to the camera and moving
        /// it does not move the camera directly.
        /// </summary>
        private Transform _movementParent;
        /// <summary>
        /// Fixed-mode defaults: each zoom level is a distance behind the pivot, so level 0 puts the
        /// camera 150 units back and level 1 puts it 50 units back; rotation rates are degrees per
        /// second before sensitivity is applied.
        /// </summary>
        [SerializeField]
        [Header("Fixed Mode Options")]
        private CameraModeFixedOptions _fixedModeOptions = new CameraModeFixedOptions
        {
            _useDiscreteZoomLevels = true,
            _defaultDistance = 30f,
            _tailViewElevationOffset = -10f,
            _zoomLevels = new List<float> { 150f, 50f },
            _distanceMax = 150f,
            _distanceMin = 10f,
            _azRotationRate = 90f,
            _elRotationRate = 60f,
            _glanceAzRange = 60f,
            _glanceElRange = 30f,
            _rotationSensitivity = 2f,
            _twinAxisControls = false,
            _camFOV_Default = 60f,
            _cameraFOVMax = 120f,
            _cameraFOVMin = 25f,
            _tweenRotationTime = 0.5f,
            _zoomSpeed = 100f
        };
        /// <summary>
        /// Runtime state of fixed mode: the reference frame angles follow the object while roll fix
        /// is on, and the control frame angles are the user's orbit on top of that frame.
        /// </summary>
        private CameraModeFixedVariables _fixedModeVariables = new CameraModeFixedVariables
        {
            _trackingTarget = false,
            _zoomLevel = 0,
            _zoomLevelMemory = 0,
            _viewingGhost = false,
            _controlFrame_Az = 0f,
            _controlFrame_El = 0f,
            _controlFrame_Roll = 0f,
            _autoRotateSpeed = 0f
        };
        /// <summary>
        /// Option flags that switch tactical and cinematic behaviour on or off; most are read only
        /// in Update, SetupIsoCam, RunIsoCam and SelectedObjectPosition.
        /// </summary>
        [Header("Options")]
        [SerializeField]
        bool _opt_disableCinematicMode;
        [SerializeField]
        bool _opt_tactical_AltSlewMovement;
        [SerializeField]
        bool _opt_tacticalCentroidOnSelectedObject;
        [SerializeField]
        bool _opt_tacticalZoomRelAirspace;
        [SerializeField]
        bool _opt_tacticalCam_ZoomViaPosition;

        /// <summary>
        /// When set, entering tactical control starts iso auto-rotation straight away.
        /// </summary>
        [Header("Auto Rotate")]
        [SerializeField]
        bool _opt_autoRotateTacCam;
        /// <summary>
        /// Enables the pull toward the nearest live aircraft in RunIsoCam and the snap onto that
        /// aircraft once translate input stops.
        /// </summary>
        [Header("Tactical Magnet")]
        [SerializeField]
        bool _opt_tacticalMagnet_Enabled;
        /// <summary>
        /// Fraction of each glance input step that IntegrateGlanceAngles applies per frame; with
        /// 0.9 a joystick glance closes 90 percent of its gap to the stick value each frame.
        /// </summary>
        [SerializeField]
        float _glanceTimeCoeff = .9f;
        /// <summary>
        /// Free-flight defaults: speeds are units or degrees per second, the fast multiplier ramps
        /// in over the ramp time once translate input passes the threshold, and height is held
        /// between the water line plus an offset and the maximum.
        /// </summary>
        [Header("Freecam Options")]
        [SerializeField]
        private CameraModeFreeOptions _freeModeOptions = new CameraModeFreeOptions
        {
            _translateSpeed = 50f,
            _fastTranslateMultiplier = 5f,
            _fastTranslateRampTime = 0.5f,
            _fastTranslateInputThreshold = 0.8f,
            _rotateSpeed = 90f,
            _rotationSensitivity = 3f,
            _elevationClamp = 89f,
            _fovDefault = 50f,
            _fovMin = 20f,
            _fovMax = 100f,
            _fovChangeSpeed = 70f,
            _heightAboveOcean = 1f,
            _maximumHeight = 5000f,
        };
        /// <summary>
        /// Free-mode runtime state: the azimuth and elevation the parent is rotated to, and the
        /// target position the parent moves toward before the tween offset is added.
        /// </summary>
        private CameraModeFreeVariables _freeModeVariables = new CameraModeFreeVariables
        {
            _trackingTarget = false
        };

        /// <summary>
        /// Iso and tactical options and defaults; the zoom levels are multipliers on a base radius,
        /// and the final radius is clamped between _minRadius and _maxRadius.
        /// </summary>
        [Header("Iso Mode Options")]
        [SerializeField]
        bool _opt_isoCam_MaintainAzimuthOnModeSwitch = true;
        [SerializeField]
        bool _opt_tacticalMode_ForceToNavgridAltitude = true;
        [SerializeField]
        bool _opt_tacticalMode_FreeTacticalMovement = true;
        [SerializeField]
        bool _opt_tacticalAltDefaultToAirspaceAltitude = true;
        [SerializeField]
        bool _opt_tacticalClampElToHorizon = true;
        [SerializeField]
        bool _opt_tacticalTopDownModeAvailable = true;
        [SerializeField]
        private CameraModeIsoOptions _isoModeOptions = new CameraModeIsoOptions
        {
            _translateSpeed = 300f,
            _defaultRadius = 1000f,
            _minRadius = 1000f,
            _maxRadius = 10000f,
            _clampedElevationAngle = -5,
            _azimuthDefault = 0f,
            _elevationDefault = -30f,
            _azimuthRotationRate = 90,
            _elevationRotationRate = 60f,
            _fovDefault = 20f,
            _fovEnable = false,
            _fovMin = 1f,
            _fovMax = 100f,
            _fovSpeed = 70f,
            _peekAzimuthRange = 20f,
            _peekElevationRange = 15f,
            _minZoomLevel = 1,
            _maxZoomLevel = 15,
            _zoomLevels = new List<float> { 3f, 8f },
            _zoomSpeed = 10f
        };
        /// <summary>
        /// Iso runtime state; _zoomState indexes the discrete zoom levels and _zoomLevelRaw is the
        /// radius multiplier actually used.
        /// </summary>
        private CameraModeIsoVariables _isoModeVariables = new CameraModeIsoVariables
        {
            _zoomState = 0,
            _topDownViewActive = false,
        };
        /// <summary>
        /// Duration in seconds of the position tweens started by Tween_IsoPositionErrorToZero,
        /// Tween_FreecamTranslationOffsetToZero and Tween_TranslateToSelectedObject.
        /// </summary>
        [Header("Tweening Parameters")]
        [SerializeField]
        float _tweenTranslationTime = .5f;

        /// <summary>
        /// Degrees added to the azimuth and elevation toward a tracked target, so the target sits
        /// slightly off the centre of the view.
        /// </summary>
        [Header("Tracking Parameters")]
        [SerializeField]
        float _trackingAzOffset = 5f;
        [SerializeField]
        float _trackingElOffset = 5f;
        /// <summary>
        /// Control-frame elevation used for the tail view while roll fix is on, read by
        /// TweenReferenceFrameOrientation and Tween_RotateToTail.
        /// </summary>
        [SerializeField]
        float _tailViewElOffset = -10f;
        /// <summary>
        /// Value fed in as horizontal rotate input while iso auto-rotation runs; with the default
        /// 90 degree per second azimuth rate, 0.2 turns the view at 18 degrees per second.
        /// </summary>
        [SerializeField, Range(0, 1f)]
        float _param_autoRotateInputRatio = .2f;
        /// <summary>
        /// Only aircraft closer than this many units to the iso pivot pull on it.
        /// </summary>
        [SerializeField]
        float _param_tacticalMagnet_Radius = 100f;
        /// <summary>
        /// Length of the pull vector added to the iso translate inputs; the sum is clamped to the
        /// range -1 to 1 afterwards.
        /// </summary>
        [SerializeField, Range(0, .8f)]
        float _param_tacticalMagnet_Strength = .5f;

        /// <summary>
        /// Dolly defaults; _rotateWithObject and _trackTarget are also flipped at runtime by
        /// ToggleDollyOrientation, the track button and EnableTrackTarget, so this struct carries
        /// state as well as settings.
        /// </summary>
        [SerializeField]
        [Header("CameraModeDollyOptions")]
        private CameraModeDollyOptions _dollyModeOptions = new CameraModeDollyOptions
        {
            _translationSpeed = 3f,
            _defaultTranslationOffset = Vector3.back * 10f,
            _rotateWithObject = true,
            _rotationSpeed = 60f,
            _defaultFOV = 60f,
            _fovSpeed = 10f,
        };
        /// <summary>
        /// Dolly runtime state: the offset of the camera from the object, the reference and control
        /// angles, and the FOV the dolly integrates.
        /// </summary>
        private CameraModeDollyVariables _dollyVariables = new CameraModeDollyVariables
        {
        };
        public CameraModeDollyOptions DollyCamOpts
        {
            get
            {
                return _dollyModeOptions;
            }
        }

        /// <summary>
        /// The pre-match options struct has no fields; the variables hold the pose that the
        /// pre-match coroutines animate and RunPreMatchCam copies onto the parent each frame.
        /// </summary>
        [Header("Fixed Mode Options")]
        [SerializeField]
        CameraModePreMatchOptions _preMatchModeOptions;
        CameraModePreMatchVariables _preMatchModeVariables;

        /// <summary>
        /// Aero lag settings: the camera is pushed this many units per g against the aircraft's
        /// acceleration and approaches that offset with this time constant in seconds.
        /// </summary>
        [Header("Aero FX Parameters")]
        [SerializeField] bool _aeroCam_MasterEnable = true;
        [SerializeField] float _aeroCam_lagDistPerG = 2;
        [SerializeField] float _aeroCam_lagTimescale = .5f;
        
        /// <summary>
        /// Control mode is the high-level state that chooses the camera mode; the two are kept
        /// apart so several control modes can share one camera mode.
        /// </summary>
        private ControlMode _controlMode = ControlMode.Menu;
        private CameraMode _camMode;
        public string CurrentCamModeString
        {
            get
            {
                return _camMode.ToString();
            }
        }

        public CameraMode CurrentCamMode
        {
            get
            {
                return _camMode;
            }
        }

        private MonoBehaviour _selectedObject;
        /// <summary>
        /// Set each LateUpdate: true for mouse input, so glance angles accumulate input over time,
        /// false for joystick, so glance angles chase the stick position.
        /// </summary>
        private bool _integrateCameraInputs;

        /// <summary>
        /// Free-flight speed boost, kept between 1 and _fastTranslateMultiplier by RunFreeCam.
        /// </summary>
        private float _translateSpeedMultiplier;
        /// <summary>
        /// Target FOV; LateUpdate sets the camera to this value plus _camFovtweenError, which a
        /// tween eases to zero.
        /// </summary>
        private float _camFov = 50f;
        private float _camFovtweenError;

        /// <summary>
        /// Object that tracking aims at: either the selected aircraft's target or the selected
        /// object itself.
        /// </summary>
        private MonoBehaviour _targetObject;

        /// <summary>
        /// All four sequences are killed and rebuilt whenever a new tween of their kind starts, so
        /// only the latest tween of each kind drives its field.
        /// </summary>
        private Sequence _fovTweenSeq;
        private Sequence _moveToObjTweenSeq;
        private Sequence _tween_refRotationSequence;
        private Sequence _tween_controlRotationSequence;
        /// <summary>
        /// Distance of the fixed-mode parent from the selected object, eased to zero so the parent
        /// glides onto the object.
        /// </summary>
        private float _tweenTranslationOffset;
        /// <summary>
        /// Angle errors added to the reference and control angles in ApplyRotationToMovementParent
        /// and eased to zero, so a frame change starts from the old view.
        /// </summary>
        private Vector3 _tweenAzElRoll_RefOffset = Vector3.zero;
        private Vector3 _tweenAzElRoll_ControlOffset = Vector3.zero;
        /// <summary>
        /// Set when a position tween starts; only the tween started by
        /// Tween_TranslateToSelectedObject clears it when it completes.
        /// </summary>
        private bool _tweenTransitionActive;
        /// <summary>
        /// Free-mode offset added to the target position and eased to zero, so switching to free
        /// flight glides from the previous camera position.
        /// </summary>
        private Vector3 _tweenFreecamPosOffset;

        /// <summary>
        /// The lag offset is integrated in the aircraft's own frame and then rotated into world
        /// space for LateUpdate.
        /// </summary>
        private Vector3 _aerocamLagRealized_aircraftFrame = Vector3.zero;
        private Vector3 _aerocamLagRealized_worldFrame = Vector3.zero;

        /// <summary>
        /// When true, RunHardpointCam resets the FOV to the hardpoint's zoom value once and clears
        /// the flag.
        /// </summary>
        private bool _hardpointJustSet;
        private int _activeHardpointIdx;
        List<HardpointDefinition> _loadedHardpoints = new List<HardpointDefinition>();
        private HardpointDefinition _activeHardpointDefinition;

        /// <summary>
        /// When true, the iso camera uses its rotate axes for glance angles; otherwise the iso
        /// glance angles are reset to zero every frame.
        /// </summary>
        private bool _allowGlanceAngles;
        /// <summary>
        /// Smoothed glance inputs in the range -1 to 1, and the glance angles in degrees derived
        /// from them in IntegrateGlanceAngles.
        /// </summary>
        private float _glanceInput_Horizontal;
        private float _glanceInput_Vertical;
        private float _glanceAz;
        private float _glanceEl;

        /// <summary>
        /// Auto-rotate flag for the iso camera and Time.time stamps of the last rotation and
        /// movement, read through the public time properties.
        /// </summary>
        private bool _state_autorotateActive;
        private float _state_lastRotateTime;
        private float _state_lastMovementTime;

        /// <summary>
        /// Written in Update and read in LateUpdate of the same frame.
        /// </summary>
        private CameraInputs _camInputs_ThisFrame;
        private bool _selectedAircraftTracked;
        private bool _targetAircraftTracked;

        /// <summary>
        /// Resolves which transform the camera orbits, in order: the camera's own transform when
        /// nothing is selected, else the selected object, or the bailed pilot of a selected
        /// aircraft; free mode then replaces all of these with the camera's own transform, and
        /// ghost viewing replaces them with the aircraft's static ghost.
        /// </summary>
        private Transform SelectedObjectTransform()
        {
            Transform transform = base.transform;
            if (_selectedObject != null)
            {
                transform = _selectedObject.transform;
                if (_selectedObject is Aircraft)
                {
                    Aircraft aircraft = _selectedObject as Aircraft;
                    if (aircraft._visibleStates.EjectionStates.PilotBailed)
                    {
                        transform = BailedPilotMaster.GetPilotForAircraftID(aircraft.info.AirspaceID).transform;
                    }
                }
                // Checked after the pilot lookup, so in free mode the camera's own transform wins
                // even when the pilot has bailed.
                if (_camMode == CameraMode.Free)
                {
                    transform = base.transform;
                }
                else if (_fixedModeVariables._viewingGhost)
                {
                    // The cast relies on the selection being an aircraft while the ghost flag is
                    // set; RunFixedCam only sets the flag for aircraft.
                    transform = (_selectedObject as Aircraft).GhostObject.StaticGhost;
                }
            }
            return transform;
        }

        public bool Opt_FreeTacticalMovement
        {
            get
            {
                return _opt_tacticalMode_FreeTacticalMovement;
            }
        }
        public ControlMode ControlMode
        {
            get
            {
                return _controlMode;
            }
        }
        public bool TacticalControlMode
        {
            get
            {
                return _controlMode == ControlMode.Tactical;
            }
        }
        public bool PreMatchControlMode
        {
            get
            {
                return _controlMode == ControlMode.PreMatch;
            }
        }
        public bool AircraftControlMode
        {
            get
            {
                // True only when the aircraft control mode and the fixed camera are both active,
                // so an aircraft control with the iso view held open reports false.
                return _controlMode == ControlMode.Aircraft && _camMode == CameraMode.Fixed;
            }
        }

        public bool IsViewingGhost
        {
            get
            {
                return _fixedModeVariables._viewingGhost;
            }
        }
        /// <summary>
        /// Flips the flag alone; unlike the ghost toggle in RunFixedCam it neither stores the
        /// distance nor starts a tween.
        /// </summary>
        public void ToggleIsViewingGhost()
        {
            _fixedModeVariables._viewingGhost = !_fixedModeVariables._viewingGhost;
        }
        /// <summary>
        /// In fixed mode this is the roll-fix flag and in dolly mode it is whether the dolly
        /// rotates with the object; every other mode reports false.
        /// </summary>
        public bool RollFixedEnabled
        {
            get
            {
                var rollFixed = false;
                switch (_camMode)
                {
                    case CameraMode.Fixed:
                        rollFixed = _fixedModeVariables._rollFixEnabled;
                        break;
                    case CameraMode.Dolly:
                        rollFixed = _dollyModeOptions._rotateWithObject;
                        break;
                }
                return rollFixed;
            }
        }

        public bool TweenTransitionActive
        {
            get
            {
                return _tweenTransitionActive;
            }
        }

        /// <summary>
        /// Creates the movement parent, starts in Menu control with no camera mode, and builds
        /// empty sequences so the first Kill in each tween helper has an object to act on. Camera
        /// and listener fall back to components on the same GameObject. The static UI and selection
        /// events are subscribed here and removed in OnDestroy.
        /// </summary>
        void Awake()
        {
            _movementParent = new GameObject("CameraMovementParent").transform;
            _camMode = CameraMode.None;
            _controlMode = ControlMode.Menu;
            _moveToObjTweenSeq = DOTween.Sequence();
            _tween_refRotationSequence = DOTween.Sequence();
            _fovTweenSeq = DOTween.Sequence();

            if (_myCamera == null)
            {
                _myCamera = GetComponent<Camera>();
            }
            if (_myFmodListenerController == null)
            {
                _myFmodListenerController = GetComponent<FmodListenerController>();
            }

            CinematicModeUI.ToggleFreeCam += CinematicModeUI_SetFreeCam;
            CinematicModeUI.ToggleHardPoint += CinematicModeUI_SetHardPoint;
            CinematicModeUI.ToggleFixedCam += CinematicModeUI_SetFixedCam;
            CinematicModeUI.ToggleDollyCam += CinematicModeUI_SetDollyCam;
            SelectionTargettingController.OnSelectedObjectChanged += SetSelectedObject;
            SelectionTargettingController.OnTargettedObjectChanged += HandleTargetedObjectChanged;
            // When turn playback starts while the ghost is shown, the view leaves the ghost and
            // glides back to the live object.
            EventAggregator.Listen(this, EventDef.TurnPlaybackStarted, () => {
                if (_fixedModeVariables._viewingGhost)
                {
                    _fixedModeVariables._viewingGhost = false;
                    Tween_TranslateToSelectedObject();
                }
            });
        }

        /// <summary>
        /// Static events keep a reference to this instance, so they are removed here to stop calls
        /// into a destroyed component.
        /// </summary>
        void OnDestroy()
        {
            CinematicModeUI.ToggleFreeCam -= CinematicModeUI_SetFreeCam;
            CinematicModeUI.ToggleHardPoint -= CinematicModeUI_SetHardPoint;
            CinematicModeUI.ToggleFixedCam -= CinematicModeUI_SetFixedCam;
            CinematicModeUI.ToggleDollyCam -= CinematicModeUI_SetDollyCam;
            SelectionTargettingController.OnSelectedObjectChanged -= SetSelectedObject;
            SelectionTargettingController.OnTargettedObjectChanged -= HandleTargetedObjectChanged;
        }

        /// <summary>
        /// Leaves ghost view on every call, even when the same object is passed again, and stamps
        /// the movement time at the end. Only a real change updates the selection: an aircraft
        /// brings in its target and a fresh copy of its hardpoint list, and the current camera mode
        /// reacts in its own way.
        /// </summary>
        private void SetSelectedObject(MonoBehaviour updatedReferenceObject)
        {
            _fixedModeVariables._viewingGhost = false;
            if (updatedReferenceObject != _selectedObject)
            {
                _selectedObject = updatedReferenceObject;
                bool isAircraft = _selectedObject is Aircraft;
                if (isAircraft)
                {
                    _targetObject = (_selectedObject as Aircraft).MyTarget;
                    _loadedHardpoints.Clear();
                    _loadedHardpoints.AddRange((_selectedObject as Aircraft).AircraftDefinition().MyHardpointsProfile.Hardpoints);
                }
                switch (_camMode)
                {
                    case CameraMode.Fixed:
                        Tween_TranslateToSelectedObject();
                        break;
                    case CameraMode.Free:
                        // Free mode starts tracking the new selection itself, not its target.
                        _freeModeVariables._trackingTarget = true;
                        TrackSelectedObject();
                        break;
                    case CameraMode.Iso:
                        if (_opt_tacticalCentroidOnSelectedObject)
                        {
                            // The pivot jumps to the new object and the position error tween then
                            // smooths the camera's move, because the error is measured from where
                            // the camera still is.
                            _movementParent.position = SelectedObjectPosition;
                            Tween_IsoPositionErrorToZero();
                        }
                        break;
                    case CameraMode.Hardpoint:
                        if (isAircraft && _loadedHardpoints.Count > 0)
                        {
                            // Hardpoint mode starts on the first hardpoint; an aircraft without
                            // hardpoints falls back to fixed mode.
                            _activeHardpointDefinition = _loadedHardpoints[0];
                        }
                        else
                        {
                            SetCamMode(CameraMode.Fixed);
                        }
                        break;
                }
            }
            StoreMovementTimeframe();
        }

        /// <summary>
        /// Reacts only when the aircraft whose target changed is the current selection; the new
        /// target is read back from that aircraft.
        /// </summary>
        private void HandleTargetedObjectChanged(MonoBehaviour targetObject, MonoBehaviour masterObject)
        {
            if (masterObject == _selectedObject)
            {
                TrackTargetAirplane();
            }
        }
        /// <summary>
        /// Nothing changes when the requested mode is already active, apart from the UI update and
        /// the log. A real change cancels auto-rotation, picks the camera mode for the control mode
        /// and stamps the movement time. PreMatch control uses the iso camera with auto-rotation
        /// and shows only world UI.
        /// </summary>
        public void SetControlMode(ControlMode modeToSet)
        {
            if (modeToSet != _controlMode)
            {
                _controlMode = modeToSet;
                _state_autorotateActive = false;
                switch (modeToSet)
                {
                    case ControlMode.Cinematic:
                        SetCamMode(CameraMode.Free);
                        break;
                    case ControlMode.Aircraft:
                        UIMaster.SetVisibilityMode(UIVisibilityMode.All);
                        SetCamMode(CameraMode.Fixed);
                        break;
                    case ControlMode.Tactical:
                        // The entered event is sent before the iso setup runs.
                        EventAggregator.Emit(EventDef.TacticalViewEntered);
                        UIMaster.SetVisibilityMode(UIVisibilityMode.All);
                        SetCamMode(CameraMode.Iso);
                        if(_opt_autoRotateTacCam) {
                            TriggerAutoRotate();
                        }
                        break;
                    case ControlMode.Editor:
                        SetCamMode(CameraMode.Free);
                        break;
                    case ControlMode.Menu:
                        SetCamMode(CameraMode.None);
                        break;
                    case ControlMode.PreMatch:
                        SetCamMode(CameraMode.Iso);
                        TriggerAutoRotate();
                        UIMaster.SetVisibilityMode(UIVisibilityMode.WorldOnly);
                        break;
                    case ControlMode.ModelViewer:
                        SetCamMode(CameraMode.Fixed);
                        break;
                    case ControlMode.Menu_ActiveAirspace:
                        SetCamMode(CameraMode.Fixed);
                        break;
                }
                StoreMovementTimeframe();
            }
            // The UI is told the control mode on every call, not only when it changes.
            UIMaster.SetControlMode(modeToSet);
            Debug.Log("Camera Control Mode Set To: " + _controlMode);
        }

        /// <summary>
        /// Auto-rotation stays on until any camera input arrives in RunIsoCam, the iso top-down
        /// button is pressed or the control mode changes.
        /// </summary>
        public void TriggerAutoRotate()
        {
            _state_autorotateActive = true;
        }
        public float LastRotateTime
        {
            get
            {
                return _state_lastRotateTime;
            }
        }
        private void StoreRotationTimeframe()
        {
            _state_lastRotateTime = Time.time;
        }

        /// <summary>
        /// Has no effect outside the fixed and dolly modes.
        /// </summary>
        public void ToggleRollMode()
        {
            switch (_camMode)
            {
                case CameraMode.Fixed:
                    ToggleFixedCamRollMode();
                    break;
                case CameraMode.Dolly:
                    ToggleDollyOrientation();
                    break;
            }
        }

        /// <summary>
        /// The later of the two stamps; a rotation at 12.0 s and a move at 15.5 s give 15.5.
        /// </summary>
        public float LastCameraActionTime
        {
            get
            {
                return Mathf.Max(_state_lastRotateTime, _state_lastMovementTime);
            }
        }
        private void StoreMovementTimeframe()
        {
            _state_lastMovementTime = Time.time;
        }

        public float LastMovementTime
        {
            get
            {
                return _state_lastMovementTime;
            }
        }

        /// <summary>
        /// Update handles mode-change buttons and gathers this frame's inputs; LateUpdate uses
        /// those inputs to move the camera. Blocked input zeroes the inputs; when input is allowed
        /// but no controller has been active, neither branch runs and the previous frame's inputs
        /// remain.
        /// </summary>
        private void Update()
        {
            var inputBlockers = ScrambleEngineManager.GetInputBlockers();
            bool gameInputsDisabled = inputBlockers.NotInGameplay ||
                        inputBlockers.PauseMenuOpen ||
                        inputBlockers.ReticleSelectionHappening ||
                        inputBlockers.TargetSelectionHappening ||
                        inputBlockers.TextBoxOpen;

            Rewired.Player player = BrInput.Player;
            // GetLastActiveController is needed below to tell joystick from other devices.
            if (!gameInputsDisabled && player != null && player.controllers != null && player.controllers.GetLastActiveController() != null)
            {
                // Joystick and other devices read different press events for the same actions.
                var joytickUsed = player.controllers.GetLastActiveController().type == Rewired.ControllerType.Joystick;
                var shortPressDown = false;
                _camInputs_ThisFrame = GatherCameraInputs();
                var _enteredCinematic = false;
                switch (_controlMode)
                {
                    case ControlMode.Aircraft:
                        // A joystick counts a timed hold; other devices count a release that did
                        // not finish a long press.
                        shortPressDown = joytickUsed ? player.GetButtonTimedPressDown(100, .3f) : player.GetButtonUp(100) && !player.GetButtonLongPressUp(100);
                        bool tacViewButtonPressDown = joytickUsed ? player.GetButtonUp(104) : player.GetButtonDown(104);
                        if (tacViewButtonPressDown)
                        {
                            SetControlMode(ControlMode.Tactical);
                            // Set on every control mode change in this switch, so the per-mode
                            // update below is skipped for the frame of the change.
                            _enteredCinematic = true;

                        }
                        else if (shortPressDown && !_opt_disableCinematicMode)
                        {
                            SetControlMode(ControlMode.Cinematic);
                            _enteredCinematic = true;
                        }
                        break;
                    case ControlMode.Tactical:
                    case ControlMode.PreMatch:
                        bool shortPressUp = joytickUsed ? player.GetButtonUp(124) : player.GetButtonDown(124);
                        if (shortPressUp)
                        {
                            EventAggregator.Emit(EventDef.TacticalViewExited);
                            SetControlMode(ControlMode.Aircraft);
                            _enteredCinematic = true;
                        }
                        break;
                    case ControlMode.Cinematic:
                        // On joystick a release counts only if the timed-press-up check for 0.3 s
                        // is not true; other devices count any release.
                        shortPressUp = joytickUsed ? !player.GetButtonTimedPressUp(125, .3f) && player.GetButtonUp(125) : player.GetButtonUp(125);
                        if (shortPressUp)
                        {
                            SetControlMode(ControlMode.Aircraft);
                            _enteredCinematic = true;
                        }
                        break;
                }
                // Menu, PreMatch, ModelViewer and Menu_ActiveAirspace have no per-frame button
                // logic here.
                if (!_enteredCinematic)
                {
                    switch (_controlMode)
                    {
                        case ControlMode.Menu:
                        case ControlMode.PreMatch:
                        case ControlMode.ModelViewer:
                        case ControlMode.Menu_ActiveAirspace:
                            break;
                        case ControlMode.Aircraft:
                            AircraftControlModeUpdateLogic();
                            break;
                        case ControlMode.Editor:
                            EditorControlModeUpdate();
                            break;
                    }
                }
            }
            else if (gameInputsDisabled)
            {
                _camInputs_ThisFrame = new CameraInputs();
            }

            // Runs even when input is blocked, so the listener velocity keeps following the camera
            // mode.
            SetFmodListenerVelocity();
        }

        /// <summary>
        /// Passes the selected aircraft's velocity to the audio listener in fixed mode; any other
        /// mode or selection gives a zero velocity.
        /// </summary>
        private void SetFmodListenerVelocity()
        {
            if (_myFmodListenerController != null)
            {
                Vector3 velocity = Vector3.zero;
                if (_camMode == CameraMode.Fixed)
                {
                    if (_selectedObject != null)
                    {
                        if (_selectedObject is Aircraft)
                        {
                            velocity = (_selectedObject as Aircraft)._visibleStates.PhysicsStates.Velocity;
                        }
                    }
                }
                _myFmodListenerController._velocity = velocity;
            }
        }

        /// <summary>
        /// In the editor both camera buttons have the same effect in each branch; in fixed mode the
        /// second one asks for fixed mode again, which SetCamMode only logs.
        /// </summary>
        private void EditorControlModeUpdate()
        {
            bool tacCamPress = BrInput.Player.GetButtonDown(104);
            bool airCamPress = BrInput.Player.GetButtonDown(100);
            switch (_camMode)
            {
                case CameraMode.None:
                case CameraMode.Free:
                case CameraMode.Hardpoint:
                case CameraMode.Dolly:
                    if (tacCamPress)
                    {
                        SetCamMode(CameraMode.Iso);
                    }
                    else if (airCamPress)
                    {
                        SetCamMode(CameraMode.Iso);
                    }
                    break;
                case CameraMode.Iso:
                    if (tacCamPress)
                    {
                        SetCamMode(CameraMode.Free);
                    }
                    else if (airCamPress)
                    {
                        SetCamMode(CameraMode.Free);
                    }
                    break;
                case CameraMode.Fixed:
                    if (tacCamPress)
                    {
                        SetCamMode(CameraMode.Iso);
                    }
                    else if (airCamPress)
                    {
                        SetCamMode(CameraMode.Fixed);
                    }
                    break;
            }
        }
        /// <summary>
        /// A short press of the action enters the iso view and a short release returns to the fixed
        /// view.
        /// </summary>
        private void AircraftControlModeUpdateLogic()
        {
            bool movementButtonLTpress = BrInput.Player.GetButtonShortPressDown(126);
            bool movementButtonLTrelease = BrInput.Player.GetButtonShortPressUp(126);
            if (movementButtonLTpress)
            {
                SetCamMode(CameraMode.Iso);
            }
            else if (movementButtonLTrelease)
            {
                SetCamMode(CameraMode.Fixed);
            }
        }

        /// <summary>
        /// Leaving fixed mode first saves the orbit distance. The setup runs before _camMode is
        /// assigned; the fixed, free and iso setups assign _camMode themselves so
        /// SelectedObjectTransform and ApplyRotationToMovementParent inside them already use the
        /// new mode's rules.
        /// </summary>
        private void SetCamMode(CameraMode modeToSet)
        {
            if (_camMode != modeToSet)
            {
                if (_camMode == CameraMode.Fixed)
                {
                    FixedCamMode_Exit();
                }
                switch (modeToSet)
                {
                    case CameraMode.Free:
                        SetupFreeCam();
                        break;
                    case CameraMode.Fixed:
                        SetUpFixedCam();
                        break;
                    case CameraMode.Iso:
                        SetupIsoCam("");
                        break;
                    case CameraMode.Hardpoint:
                        SetupHardpointCam();
                        if (_loadedHardpoints.Count == 0)
                        {
                            // SetupHardpointCam has already set up the fixed camera for an empty
                            // list, so the recorded mode becomes fixed to match.
                            modeToSet = CameraMode.Fixed;
                        }
                        break;
                    case CameraMode.Dolly:
                        SetupDollyCam();
                        break;
                    case CameraMode.PreMatch:
                        SetUpPreMatchCam();
                        break;
                }

                _camMode = modeToSet;
                Debug.Log("ScrambleCam :: Camera Mode: " + _camMode);
            }
            else
            {
                Debug.Log("ScrambleCam :: Camera Mode already set as: " + _camMode);
            }
        }

        /// <summary>
        /// Runs after every Update, so it uses this frame's inputs. Reticle and target selection do
        /// not stop the camera here; they only zero its inputs, while menus, pause and text boxes
        /// stop it entirely.
        /// </summary>
        private void LateUpdate()
        {
            var inputBlockers = ScrambleEngineManager.GetInputBlockers();
            bool gameInputsDisabled = inputBlockers.NotInGameplay ||
                        inputBlockers.PauseMenuOpen ||
                        inputBlockers.TextBoxOpen;
            if (!gameInputsDisabled)
            {
                bool usingMouse = !BrInput.IsJoystickActive;
                if (inputBlockers.ReticleSelectionHappening || inputBlockers.TargetSelectionHappening)
                {
                    _camInputs_ThisFrame = new CameraInputs();
                }
                else
                {
                    if (usingMouse)
                    {
                        _integrateCameraInputs = true;
                    }
                    else
                    {
                        _integrateCameraInputs = false;
                    }
                }
                // With discrete zoom levels, aircraft control changes distance only through the
                // zoom-level button, so the continuous zoom axis is dropped.
                if (_fixedModeOptions._useDiscreteZoomLevels && _controlMode == ControlMode.Aircraft)
                {
                    _camInputs_ThisFrame.Zoom = 0;
                }
                // Modes with no Run method, such as None, leave the camera exactly on the parent
                // with its rotation.
                Vector3 _localPositionOffset = Vector3.zero;
                Quaternion _localRotationOffset = Quaternion.identity;

                switch (_camMode)
                {
                    case CameraMode.Hardpoint:
                        RunHardpointCam(_camInputs_ThisFrame, ref _movementParent, out _localPositionOffset, out _localRotationOffset);
                        break;
                    case CameraMode.Iso:
                        RunIsoCam(_camInputs_ThisFrame, ref _movementParent, out _localPositionOffset, out _localRotationOffset);
                        break;
                    case CameraMode.Free:
                        RunFreeCam(_camInputs_ThisFrame, ref _movementParent, out _localPositionOffset, out _localRotationOffset);
                        break;
                    case CameraMode.Fixed:
                        RunFixedCam(_camInputs_ThisFrame, ref _movementParent, out _localPositionOffset, out _localRotationOffset);
                        break;
                    case CameraMode.Dolly:
                        RunDollyCam(_camInputs_ThisFrame, ref _movementParent, out _localPositionOffset, out _localRotationOffset);
                        break;
                    case CameraMode.PreMatch:
                        RunPreMatchCam(_camInputs_ThisFrame, ref _movementParent, out _localPositionOffset, out _localRotationOffset);
                        break;
                    default:
                        break;
                }
                
                // TransformPoint applies the parent's position, rotation and scale to the local
                // offset.
                Vector3 pos = _movementParent.TransformPoint(_localPositionOffset);
                Vector3 aerocamPosOffset = Vector3.zero;
                if(_aeroCam_MasterEnable && _camMode == CameraMode.Fixed) {
                    CalculateAeroFX();
                    aerocamPosOffset = _aerocamLagRealized_worldFrame;
                }
                Vector3 finalPos = pos + aerocamPosOffset;
                // The water clamp comes after the aero offset so a downward lag cannot push the
                // camera below the limit; a y of 3 plus an offset of -1 gives 2, which becomes
                // 5.5.
                if (finalPos.y < WATER_HEIGHT_CONSTRAINT)
                {
                    finalPos.y = WATER_HEIGHT_CONSTRAINT;
                }
                Quaternion rot = _movementParent.rotation * _localRotationOffset;

                transform.position = finalPos;
                transform.rotation = rot;

                // While a FOV tween runs the error adds to the target; a target of 60 with an
                // error of -40 shows 20 and ends at 60.
                float camFov = _camFov + _camFovtweenError;
                _myCamera.fieldOfView = camFov;
            }
        }

        public CameraModeFixedOptions FixedModeOptions
        {
            get
            {
                return _fixedModeOptions;
            }
        }
        /// <summary>
        /// Saves the distance only when it is positive, so leaving before any distance was set
        /// keeps the earlier memory.
        /// </summary>
        private void FixedCamMode_Exit()
        {
            if (_fixedModeVariables._fixedCamDistance > 0f)
            {
                _fixedModeVariables._fixedCamDistanceMemory = _fixedModeVariables._fixedCamDistance;
            }
        }
        /// <summary>
        /// Does nothing without a selection. Otherwise puts the parent on the object with no
        /// rotation, sets _camMode early, restores the distance and seeds the reference frame: the
        /// object's own angles with roll fix on, world axes with it off. The tweens that follow
        /// rebuild the frames and ease the view, FOV and position in.
        /// </summary>
        private void SetUpFixedCam()
        {
            if (_selectedObject == null)
            {
                return;
            }
            _movementParent.transform.position = _selectedObject.transform.position;
            _movementParent.transform.rotation = Quaternion.identity;
            _fixedModeVariables._trackingTarget = false;
            _fixedModeVariables._autoRotateSpeed = 0f;
            _camMode = CameraMode.Fixed;
            // Uses the saved distance when there is one, otherwise the default distance or zoom
            // level 0.
            RestoreDistanceMemory();
            if (_fixedModeVariables._rollFixEnabled)
            {
                var selectedObjectAzElRoll = SelectedObjectTransform().rotation.GetAzElRoll();
                _fixedModeVariables._refFrame_Az = selectedObjectAzElRoll.x;
                _fixedModeVariables._refFrame_El = selectedObjectAzElRoll.y;
                _fixedModeVariables._refFrame_Roll = selectedObjectAzElRoll.z;
                _fixedModeVariables._controlFrame_Az = 0f; 
                // The tail view starts tilted by the configured elevation offset, -10 degrees with
                // the defaults.
                _fixedModeVariables._controlFrame_El = 0f + _fixedModeOptions._tailViewElevationOffset;
                _fixedModeVariables._controlFrame_Roll = 0f; 
            }
            else
            {
                _fixedModeVariables._refFrame_Az = 0f;
                _fixedModeVariables._refFrame_El = 0f;
                _fixedModeVariables._refFrame_Roll = 0f;
            }
            // The distance tween starts from the parent's distance to SelectedObjectTransform,
            // which is zero unless that resolves to another transform such as a bailed pilot or
            // the ghost.
            Tween_TranslateToSelectedObject();
            TweenReferenceFrameOrientation();
            Tween_FOVRunSequence(_fixedModeOptions._camFOV_Default);
            // Applied now so the parent is turned correctly before the first LateUpdate in fixed
            // mode.
            ApplyRotationToMovementParent();
        }
        /// <summary>
        /// Handles the fixed-mode buttons, then orbits the selected object: the control angles
        /// change with input, tracking or auto-rotation, ApplyRotationToMovementParent turns the
        /// parent, the parent moves onto the object along the tweened distance, and the camera sits
        /// behind the parent at the zoom distance.
        /// </summary>
        private void RunFixedCam(CameraInputs camInputs, ref Transform movementParent, out Vector3 localPositionOffset, out Quaternion localRotationOffset)
        {
            bool shortPressUp = BrInput.Player.GetButtonUp(95);
            bool shortPressUpNormal = BrInput.Player.GetButtonShortPressUp(95);
            // True for a release that was not a short press, meaning the button was held longer;
            // this press cycles the zoom level.
            bool shortPressUpTailView = shortPressUp && !shortPressUpNormal;
            bool rollFixToggered = BrInput.Player.GetButtonDown(99);
            bool ghostStateToggered = BrInput.Player.GetButtonDown(41);
            bool trackTarget = BrInput.Player.GetButtonDown(43);
            // The ghost can only be toggled while the airspace is in preview; leaving preview ends
            // ghost view and resets the zoom.
            if (Airspace.GetMode() == AirspaceMode.Preview)
            {
                if (ghostStateToggered)
                {
                    if (_selectedObject is Aircraft)
                    {
                        _fixedModeVariables._viewingGhost = !_fixedModeVariables._viewingGhost;
                        
                        if (_fixedModeVariables._viewingGhost)
                        {
                            // The live view's distance and zoom level are saved before the ghost
                            // view switches to zoom level 1, which is 50 units with the defaults.
                            _fixedModeVariables._fixedCamDistanceMemory = _fixedModeVariables._fixedCamDistance;
                            _fixedModeVariables._zoomLevelMemory = _fixedModeVariables._zoomLevel;
                            if (_fixedModeOptions._useDiscreteZoomLevels)
                            {
                                SetFixedCamZoomLevel(1);
                            }
                        }
                        else
                        {
                            RestoreDistanceMemory();
                        }
                        Tween_TranslateToSelectedObject();
                    }
                }
            }
            else if (_fixedModeVariables._viewingGhost)
            {
                _fixedModeVariables._viewingGhost = false;
                SetDefaultFixedcamZoomLevel();
                Tween_TranslateToSelectedObject();
            }
            if (rollFixToggered)
            {
                ToggleFixedCamRollMode();
            }
            // With two levels the sequence runs 0, 1, 0, since SetFixedCamZoomLevel wraps any
            // index at or past the count to 0.
            if (shortPressUpTailView && _fixedModeOptions._useDiscreteZoomLevels)
            {
                int zoomLevel = _fixedModeVariables._zoomLevel + 1;
                SetFixedCamZoomLevel(zoomLevel);
            }
            // Tracking the target is refused during planning in aircraft control.
            var inPlanningPhase = Airspace.InPlanning() && _controlMode == ControlMode.Aircraft;
            if (trackTarget && !inPlanningPhase)
            {
                EnableTrackTarget();
            }
            localRotationOffset = Quaternion.identity;
            if (_selectedObject != null)
            {
                float translateVertical = camInputs.TranslateVertical;
                float translateHorizontal = camInputs.TranslateHorizontal;
                float translateUpDown = camInputs.TranslateUpDown;
                float rotateVertical = camInputs.RotateVertical;
                float rotateHorizontal = camInputs.RotateHorizontal;

                // With single-axis controls the rotate stick orbits the camera, by being read as
                // negated translate input, and glance is turned off.
                if(!_fixedModeOptions._twinAxisControls) {
                    translateVertical = -camInputs.RotateVertical;
                    translateHorizontal = -camInputs.RotateHorizontal;
                    rotateVertical = 0;
                    rotateHorizontal = 0;
                }
                Vector3 selectedObjectPosition = SelectedObjectTransform().position;
                bool calculateGlanceAngles = rotateVertical != 0 || rotateHorizontal != 0;
                bool anyTranslateInput = translateVertical != 0 || translateHorizontal != 0 || translateUpDown != 0;
                // Any orbit or glance input cancels tracking; otherwise tracking aims the control
                // frame from the object to the target with the tracking offsets added.
                if (_fixedModeVariables._trackingTarget && (calculateGlanceAngles || anyTranslateInput))
                {
                    _fixedModeVariables._trackingTarget = false;
                }
                else if (_fixedModeVariables._trackingTarget && _targetObject != null)
                {
                    Vector3 offset = selectedObjectPosition.AzElRangeToTgt(_targetObject.transform.position);
                    _fixedModeVariables._controlFrame_Az = offset.x + _trackingAzOffset;
                    _fixedModeVariables._controlFrame_El = offset.y + _trackingElOffset;
                }
                else
                {
                    _fixedModeVariables._trackingTarget = false;
                }

                float deltaTime = Time.deltaTime;

                // The orbit rate is rate times sensitivity times input times frame time; full
                // input at 60, 2 and 0.016 s moves elevation about 1.92 degrees in a frame, and
                // elevation is then held between -80 and 80.
                float elRotateInput = _fixedModeOptions._elRotationRate * _fixedModeOptions._rotationSensitivity * (-translateVertical) * deltaTime;
                float azRotateInput = _fixedModeOptions._azRotationRate * _fixedModeOptions._rotationSensitivity * (-translateHorizontal) * deltaTime;

                if (elRotateInput != 0f || azRotateInput != 0f)
                {
                    StoreRotationTimeframe();
                }
                _fixedModeVariables._controlFrame_El = Mathf.Clamp(_fixedModeVariables._controlFrame_El + elRotateInput, -80f, 80f);
                _fixedModeVariables._controlFrame_Az += azRotateInput;

                GlanceRotationData data = new GlanceRotationData
                {
                    AzDeltaLeft = _fixedModeOptions._glanceAzRange,
                    AzDeltaRight = _fixedModeOptions._glanceAzRange,
                    ElDeltaDown = _fixedModeOptions._glanceElRange,
                    ElDeltaUp = _fixedModeOptions._glanceElRange,
                    HorizontalInput = rotateHorizontal,
                    VerticalInput = rotateVertical,
                };
                IntegrateGlanceAngles(data);
                localRotationOffset = Quaternion.Euler(_glanceEl, _glanceAz, 0f);
                // The parent is rotated before it is repositioned, because the repositioning uses
                // the parent's current offset from the object.
                ApplyRotationToMovementParent();

                // The parent keeps its direction from the object but its distance becomes the
                // tweened offset, so as the offset reaches zero the parent settles on the object.
                Vector3 fromObjectToCam = (_movementParent.transform.position - selectedObjectPosition);
                movementParent.transform.position = selectedObjectPosition + fromObjectToCam.normalized * _tweenTranslationOffset;
                // Positive zoom shortens the distance; an axis of 1 at speed 100 and 0.02 s
                // removes 2 units, clamped to the range 10 to 150 with the defaults.
                float fixedCamDeltaZoom = -camInputs.Zoom * _fixedModeOptions._zoomSpeed * deltaTime;
                float newDistance = _fixedModeVariables._fixedCamDistance + fixedCamDeltaZoom;
                _fixedModeVariables._fixedCamDistance = Mathf.Clamp(newDistance, _fixedModeOptions._distanceMin, _fixedModeOptions._distanceMax);
                localPositionOffset = Vector3.back * _fixedModeVariables._fixedCamDistance;
            }
            else
            {
                localPositionOffset = Vector3.zero;
            }
            // Auto-rotate speed is applied in degrees per second whether or not anything is
            // selected.
            _fixedModeVariables._controlFrame_Az += Time.deltaTime * _fixedModeVariables._autoRotateSpeed;
        }
        /// <summary>
        /// The reference and control frames are rebuilt for the new state and the change is eased
        /// so the view does not jump.
        /// </summary>
        private void ToggleFixedCamRollMode()
        {
            _fixedModeVariables._rollFixEnabled = !_fixedModeVariables._rollFixEnabled;
            TweenReferenceFrameOrientation();
        }
        /// <summary>
        /// A positive saved distance wins; zero or less falls back to the default level or
        /// distance.
        /// </summary>
        private void RestoreDistanceMemory()
        {
            if (_fixedModeVariables._fixedCamDistanceMemory > 0f)
            {
                _fixedModeVariables._fixedCamDistance = _fixedModeVariables._fixedCamDistanceMemory;
            }
            else
            {
                SetDefaultFixedcamZoomLevel();
            }
        }
        private void SetDefaultFixedcamZoomLevel()
        {
            if (_fixedModeOptions._useDiscreteZoomLevels)
            {
                SetFixedCamZoomLevel(0);
            }
            else
            {
                _fixedModeVariables._fixedCamDistance = _fixedModeOptions._defaultDistance;
            }
        }
        /// <summary>
        /// Any index at or past the count wraps to 0; with levels 150 and 50, asking for 2 gives
        /// level 0 and a distance of 150.
        /// </summary>
        public void SetFixedCamZoomLevel(int zoomLevel)
        {
            if (zoomLevel >= _fixedModeOptions._zoomLevels.Count)
            {
                zoomLevel = 0;
            }
            _fixedModeVariables._zoomLevel = zoomLevel;
            _fixedModeVariables._fixedCamDistance = _fixedModeOptions._zoomLevels[_fixedModeVariables._zoomLevel];
        }
        /// <summary>
        /// Degrees per second added to the control azimuth each frame by RunFixedCam.
        /// </summary>
        public void SetFixedCamAutoRotateSpeed(float speed)
        {
            _fixedModeVariables._autoRotateSpeed = speed;
        }
        /// <summary>
        /// Sets the target FOV at once; any running FOV tween error is still added on top in
        /// LateUpdate.
        /// </summary>
        public void SetFixedCamFOV(float fov)
        {
            _camFov = fov;
        }

        /// <summary>
        /// These UI handlers only act while cinematic control is active.
        /// </summary>
        public void CinematicModeUI_SetFreeCam()
        {
            if (_controlMode == ControlMode.Cinematic)
                SetCamMode(CameraMode.Free);
        }
        public void CinematicModeUI_SetFixedCam()
        {
            if (_controlMode == ControlMode.Cinematic)
                SetCamMode(CameraMode.Fixed);
        }
        public void CinematicModeUI_SetDollyCam()
        {
            if (_controlMode == ControlMode.Cinematic)
                SetCamMode(CameraMode.Dolly);
        }

        /// <summary>
        /// Keeps the current view: the azimuth and elevation come from the camera's rotation, and
        /// the gap between the camera and the destination becomes a position offset that eases to
        /// zero, so the camera glides to the destination. The camera's roll is handed to the
        /// reference tween as an error, so it eases out.
        /// </summary>
        private void SetupFreecamWithOffset(Vector3 destinationPosition)
        {
            _fixedModeVariables._viewingGhost = false;
            _freeModeVariables._trackingTarget = false;
            _camMode = CameraMode.Free;
            Vector3 position = transform.position;
            Vector3 azElRoll = transform.rotation.GetAzElRoll();
            _freeModeVariables._azimuth = azElRoll.x;
            _freeModeVariables._elevation = azElRoll.y;
            Vector3 posOffset = position - destinationPosition;
            _freeModeVariables._targetPosition = destinationPosition;
            _tweenFreecamPosOffset = posOffset;
            Tween_FreecamTranslationOffsetToZero();
            Tween_RefRotationErrorsRunSequence(new Vector3(0f, 0f, azElRoll.z));
            ApplyRotationToMovementParent();
        }

        /// <summary>
        /// Uses the camera's own position as destination, so the position offset is zero and the
        /// camera stays where it is.
        /// </summary>
        private void SetupFreeCam()
        {
            SetupFreecamWithOffset(transform.position);
        }
        /// <summary>
        /// Free flight: tracking buttons, a speed boost that ramps while translate input is strong,
        /// movement in the parent's frame with a height clamp, then rotation by tracking or input
        /// and FOV change by the zoom axis outside aircraft control.
        /// </summary>
        private void RunFreeCam(CameraInputs camInputs_ThisFrame, ref Transform movementParent, out Vector3 _localPositionOffset, out Quaternion _localRotationOffset)
        {
            bool trackSelected = BrInput.Player.GetButtonDown(50);
            bool trackTarget = BrInput.Player.GetButtonDown(43);
            if (trackSelected)
            {
                _freeModeVariables._trackingTarget = true;
                TrackSelectedObject();
            }
            else if (trackTarget)
            {
                EnableTrackTarget();
            }

            _localPositionOffset = Vector3.zero;
            _localRotationOffset = Quaternion.identity;

            float translateHorizontal = camInputs_ThisFrame.TranslateHorizontal;
            float translateVertical = camInputs_ThisFrame.TranslateVertical;
            float translateUpDown = camInputs_ThisFrame.TranslateUpDown;
            float rotateHorizontal = camInputs_ThisFrame.RotateHorizontal;
            float rotateVertical = camInputs_ThisFrame.RotateVertical;
            Vector3 translateInputs = new Vector3(translateHorizontal, translateUpDown, translateVertical);
            float translateInputsMagnitude = translateInputs.magnitude;
            float deltaTime = Time.deltaTime;
            bool anyRotateInput = rotateHorizontal != 0f || rotateVertical != 0f;
            if (_freeModeVariables._trackingTarget && anyRotateInput)
            {
                _freeModeVariables._trackingTarget = false;
            }
            // The boost changes by (multiplier - 1) / ramp time per second; with 5 and 0.5 that is
            // 8 per second, so going from 1 to 5 takes half a second.
            float deltaTranslateSpeedModifier = (_freeModeOptions._fastTranslateMultiplier - 1f) * deltaTime / _freeModeOptions._fastTranslateRampTime;
            if (translateInputsMagnitude > _freeModeOptions._fastTranslateInputThreshold)
            {
                _translateSpeedMultiplier += deltaTranslateSpeedModifier;
               
            }
            else
            {
                _translateSpeedMultiplier -= deltaTranslateSpeedModifier;
            }

            _translateSpeedMultiplier = Mathf.Clamp(_translateSpeedMultiplier, 1f, _freeModeOptions._fastTranslateMultiplier);
            float combinedTranslateSpeed = _freeModeOptions._translateSpeed * _translateSpeedMultiplier;
            float xTranslate = combinedTranslateSpeed * translateVertical * deltaTime;
            float zTranslate = combinedTranslateSpeed * translateHorizontal * deltaTime;
            float yTranslate = combinedTranslateSpeed * translateUpDown * deltaTime;
            // Vertical stick moves along the parent's forward, horizontal along its right and the
            // up/down axis along its up.
            Vector3 target = Vector3.forward * xTranslate + Vector3.right * zTranslate + Vector3.up * yTranslate;
            // Uses the parent's rotation from the previous frame, since
            // ApplyRotationToMovementParent runs later in this method.
            _freeModeVariables._targetPosition += movementParent.transform.rotation * target;
            // The floor is the water impact height plus _heightAboveOcean, 1 unit with the
            // defaults; the ceiling is 5000 with the defaults.
            float minimumHeight = GameplayParameters.Damage_WaterImpactHeight + _freeModeOptions._heightAboveOcean;
            float maximumHeight = _freeModeOptions._maximumHeight;

            if (_freeModeVariables._targetPosition.y < minimumHeight)
            {
                _freeModeVariables._targetPosition.y = minimumHeight;
            }
            else if (_freeModeVariables._targetPosition.y > maximumHeight)
            {
                _freeModeVariables._targetPosition.y = maximumHeight;
            }

            // The tween offset is added only to the parent's position, so the target position
            // itself never carries the glide.
            movementParent.transform.position = _freeModeVariables._targetPosition + _tweenFreecamPosOffset;

            // Tracking sets the angles toward the target first and input is added after, but any
            // rotate input has already cleared tracking above.
            if (_freeModeVariables._trackingTarget && _targetObject != null)
            {
                Vector3 azElTo = movementParent.transform.position.AzElRangeToTgt(_targetObject.transform.position);
                _freeModeVariables._azimuth = azElTo.x;
                _freeModeVariables._elevation = azElTo.y;
            }

            float rotateSpeed = _freeModeOptions._rotateSpeed * _freeModeOptions._rotationSensitivity;

            float azDelta = rotateHorizontal * rotateSpeed * deltaTime;
            float elDelta = rotateVertical * rotateSpeed * deltaTime;
            _freeModeVariables._azimuth += azDelta;
            // Elevation is held within plus or minus 89 degrees with the defaults, short of
            // straight up or down.
            _freeModeVariables._elevation = Mathf.Clamp(_freeModeVariables._elevation + elDelta, -_freeModeOptions._elevationClamp, _freeModeOptions._elevationClamp);

            ApplyRotationToMovementParent();

            // In aircraft control the zoom axis leaves the free-flight FOV unchanged.
            if (_controlMode != ControlMode.Aircraft)
            {
                float fovDelta = (-camInputs_ThisFrame.Zoom) * _freeModeOptions._fovChangeSpeed * deltaTime;
                float newFov = _camFov + fovDelta;
                _camFov = Mathf.Clamp(newFov, _freeModeOptions._fovMin, _freeModeOptions._fovMax);
            }
        }

        /// <summary>
        /// Chooses the pivot and angles for the iso view and then eases toward them from the
        /// current view. The azimuth is kept or reset, the elevation takes its default, and the
        /// pivot is the selected object or the airspace centroid at a chosen altitude. Because
        /// _camMode is set first, SelectedObjectPosition applies the navgrid altitude option.
        /// </summary>
        private void SetupIsoCam(string info)
        {
            _isoModeVariables._topDownViewActive = false;
            _fixedModeVariables._viewingGhost = false;
            _camMode = CameraMode.Iso;
            AirspaceExtents airspaceExtents = Airspace.GetAirspaceExtents();
            Vector3 centroid = airspaceExtents.Centroid;
            Vector3 azElRoll_orig = transform.rotation.GetAzElRoll();
            if (_opt_isoCam_MaintainAzimuthOnModeSwitch) {
                float azMaintained = azElRoll_orig.x;
                _isoModeVariables._azimuth = azMaintained;
            }
            else {
                _isoModeVariables._azimuth = _isoModeOptions._azimuthDefault;
            }
            _isoModeVariables._elevation = _isoModeOptions._elevationDefault;

            Vector3 objectPosition = centroid;
            if (_opt_tacticalCentroidOnSelectedObject)
            {
                objectPosition = SelectedObjectPosition;
            }
            else if (_opt_tacticalAltDefaultToAirspaceAltitude) {
                objectPosition.y = airspaceExtents.Centroid.y;
            }
            else {
                objectPosition.y = Navgrid_Base.Instance.GetAltitude;
            }
            // The old camera angles minus the new iso angles become reference errors; a camera at
            // azimuth 40 and elevation -10 moving to 0 and -30 starts with errors of 40 and 20, so
            // the first frame shows the old view.
            float azError = azElRoll_orig.x - _isoModeVariables._azimuth;
            float elError = azElRoll_orig.y - _isoModeVariables._elevation;
            float rollError = azElRoll_orig.z;
            _movementParent.position = objectPosition;
            Debug.Log("Camera Error: Az: "+azError.ToString("0")+"  El: "+elError.ToString("0")+"  Roll: "+rollError.ToString("0"));
            Tween_RefRotationErrorsRunSequence(new Vector3(azError, elError, rollError));
            ApplyRotationToMovementParent();
            Tween_FOVRunSequence(_isoModeOptions._fovDefault);
            // Also computes the radius and starts the position error tween from wherever the
            // camera is.
            SetIsoCamZoomLevel(0);
        }
        /// <summary>
        /// Wraps the index at the count, stores it, takes the radius multiplier from the first zoom
        /// entry, recomputes the desired offset and eases the camera toward it.
        /// </summary>
        void SetIsoCamZoomLevel(int zoomLevel)
        {
            if (zoomLevel >= _isoModeOptions._zoomLevels.Count)
            {
                zoomLevel = 0;
            }
            _isoModeVariables._zoomState = zoomLevel;
            float zoomLevelRaw = 1f;
            zoomLevelRaw = _isoModeOptions._zoomLevels[0];
            
            _isoModeVariables._zoomLevelRaw = zoomLevelRaw;
            SetIsoCamPositionOffset();
            Tween_IsoPositionErrorToZero();
        }
        /// <summary>
        /// While the position tween runs the error is added; at zero the camera sits exactly at the
        /// desired offset.
        /// </summary>
        private Vector3 IsoLocalPositionOffset
        {
            get
            {
                return (_isoModeVariables._desiredLocalPosOffset + _isoModeVariables._localPosOffsetError);
            }
        }
        /// <summary>
        /// Radius is the default or the airspace's maximum radius, times the raw zoom, clamped to
        /// the range; 1000 times 3 gives 3000, and an airspace radius of 4000 times 3 gives 12000,
        /// clamped to 10000.
        /// </summary>
        private void SetIsoCamPositionOffset()
        {
            float airspaceRadius = Airspace.GetAirspaceExtents().Radius_Max;
            float radius = _isoModeOptions._defaultRadius;
            if (_opt_tacticalZoomRelAirspace)
            {
                radius = airspaceRadius;
            }
            float clampedRadius = Mathf.Clamp(radius * _isoModeVariables._zoomLevelRaw, _isoModeOptions._minRadius, _isoModeOptions._maxRadius);
            _isoModeVariables._desiredLocalPosOffset = Vector3.back * clampedRadius;
        }
        /// <summary>
        /// Iso view: a button toggles top-down view and advances the zoom state, then input turns
        /// the view, auto-rotation may stand in for horizontal input, the pivot moves in the
        /// horizontal frame of the azimuth, the magnet may pull or snap it, and the zoom changes
        /// the radius or the FOV.
        /// </summary>
        private void RunIsoCam(CameraInputs camInputs, ref Transform movementParent, out Vector3 _localPositionOffset, out Quaternion _localRotationOffset)
        {
            if (BrInput.Player.GetButtonDown(107))
            {
                if (_opt_tacticalTopDownModeAvailable)
                {
                    _isoModeVariables._topDownViewActive = !_isoModeVariables._topDownViewActive;
                    // The elevation is saved on entering top-down and restored on leaving it.
                    if (_isoModeVariables._topDownViewActive)
                    {
                        _isoModeVariables._elevationMemory = _isoModeVariables._elevation;
                    }
                    else
                    {
                        _isoModeVariables._elevation = _isoModeVariables._elevationMemory;
                    }
                }
                // Pre-increment, so the zoom state moves on before SetIsoCamZoomLevel wraps it
                // back to 0 past the last level.
                int zoomLevel = ++_isoModeVariables._zoomState;
                SetIsoCamZoomLevel(zoomLevel);
                _state_autorotateActive = false;
            }

            float translateVertical = camInputs.TranslateVertical;
            float translateHorizontal = camInputs.TranslateHorizontal;
            float translateUpDown = camInputs.TranslateUpDown;
            bool zeroGimbalControlInputs = camInputs.ZeroTranslateInputs;
            float rotateVertical = camInputs.RotateVertical;
            float rotateHorizontal = camInputs.RotateHorizontal;
            float zoom = camInputs.Zoom;

            float peekVertical = 0f;
            float peekHorizontal = 0f;
            float deltaTime = Time.deltaTime;
            // With glance enabled the rotate axes become peek input, elevation turn comes from
            // negated vertical translate input and azimuth turn from negated horizontal rotate
            // input.
            if (_allowGlanceAngles)
            {
                peekVertical = camInputs.RotateVertical;
                peekHorizontal = camInputs.RotateHorizontal;
                rotateVertical = -camInputs.TranslateVertical;
                rotateHorizontal = -camInputs.RotateHorizontal;
                GlanceRotationData glance = new GlanceRotationData
                {
                    AzDeltaLeft = _isoModeOptions._peekAzimuthRange,
                    AzDeltaRight = _isoModeOptions._peekAzimuthRange,
                    ElDeltaDown = _isoModeOptions._peekElevationRange,
                    ElDeltaUp = _isoModeOptions._peekElevationRange,
                    HorizontalInput = peekHorizontal,
                    VerticalInput = peekVertical,
                };
                IntegrateGlanceAngles(glance);
            }
            else
            {
                _glanceAz = 0f;
                _glanceEl = 0f;
            }

            float elevationRotateInput = _isoModeOptions._elevationRotationRate * rotateVertical * deltaTime;
            float maxElAngle = 80f;
            // With the horizon clamp the upper limit is -5 degrees, so the view looks down by at
            // least 5 degrees; without it the limit is 80.
            if (_opt_tacticalClampElToHorizon) {
                maxElAngle = _isoModeOptions._clampedElevationAngle;
            }
            if (_isoModeVariables._topDownViewActive)
            {
                // Top-down forces the view straight down every frame, ignoring elevation input.
                _isoModeVariables._elevation = -90f;
            }
            else
            {
                _isoModeVariables._elevation = Mathf.Clamp(_isoModeVariables._elevation + elevationRotateInput, -80f, maxElAngle);
            }

            float rotateHorizontal_final = rotateHorizontal;
            // Any camera input this frame ends auto-rotation, so the user takes over at once.
            if (_state_autorotateActive && _camInputs_ThisFrame.InputsNull) {
                rotateHorizontal_final = _param_autoRotateInputRatio;;
            }
            else {
                _state_autorotateActive = false;
            }
            // At the default rate of 90 and an input of 0.2 this turns 18 degrees per second.
            float azimuthRotateInput = _isoModeOptions._azimuthRotationRate * rotateHorizontal_final * deltaTime;

            _isoModeVariables._azimuth += azimuthRotateInput;
            if (elevationRotateInput != 0f || azimuthRotateInput != 0f)
            {
                StoreRotationTimeframe();
            }

            // The parent is turned before the offsets are read so the pivot's movement uses this
            // frame's azimuth.
            ApplyRotationToMovementParent();
            _localRotationOffset = Quaternion.Euler(_glanceEl, _glanceAz, 0f);
            _localPositionOffset = IsoLocalPositionOffset;
            Vector3 finalPos = _movementParent.position;

            // "Tactical Magnet" feature
            TacticalMagnetInfo tacticalMagnetInfo = new TacticalMagnetInfo();
            if (_opt_tacticalMagnet_Enabled)
            {
                tacticalMagnetInfo = GetTacticalMagnetInputs_World();
                // The world pull vector is turned about the vertical by the current azimuth and
                // then added to the stick values, with each sum clamped to the range -1 to 1.
                Vector3 magnetInputs = Quaternion.Euler(new Vector3(0, _isoModeVariables._azimuth, 0)) * tacticalMagnetInfo.magnetInputs;
                float rightInput = translateHorizontal + magnetInputs.x;
                float forwardInput = translateVertical + magnetInputs.z;
                float upDownInput = translateUpDown + magnetInputs.y;
                translateHorizontal = Mathf.Clamp(rightInput, -1, 1);
                translateVertical = Mathf.Clamp(forwardInput, -1, 1);
                translateUpDown = Mathf.Clamp(upDownInput, -1, 1);
            }

            // Movement is along the ground plane of the current azimuth, so pitching the view does
            // not change the height.
            if (_opt_tacticalMode_FreeTacticalMovement) {
                Vector3 fwdVector = Quaternion.Euler(0, _isoModeVariables._azimuth, 0) * Vector3.forward;
                Vector3 rightVector = Quaternion.Euler(0, _isoModeVariables._azimuth, 0) * Vector3.right;
                Vector3 fwdMovement = fwdVector * translateVertical * _isoModeOptions._translateSpeed * deltaTime;
                Vector3 rightMovement = rightVector * translateHorizontal * _isoModeOptions._translateSpeed * deltaTime;
                finalPos += fwdMovement + rightMovement;
            }
            if(_opt_tactical_AltSlewMovement) {
                Vector3 upMovement =  Vector3.up * translateUpDown * _isoModeOptions._translateSpeed * deltaTime;
                finalPos += upMovement;
                // Altitude slewing keeps the pivot between the navgrid altitude and 10000.
                float lowerClamp = Navgrid_Base.Instance.GetAltitude;
                float finalY = Mathf.Clamp(finalPos.y, lowerClamp, 10000f);
                finalPos.y = finalY;
            }
            if (_opt_tacticalMagnet_Enabled)
            {
                if (tacticalMagnetInfo.aircraftIdx > -1)
                {
                    if (zeroGimbalControlInputs)
                    {
                        // The snap needs an aircraft in range and no translate input; if the new
                        // pivot is farther from that aircraft than it was before the move, the
                        // pivot jumps onto the aircraft.
                        if ((finalPos - tacticalMagnetInfo.aircraftPosition).magnitude > tacticalMagnetInfo.distanceToAircraft)
                        {
                            finalPos = tacticalMagnetInfo.aircraftPosition;
                        }
                    }
                }
            }
            _movementParent.position = finalPos;


            // The raw zoom moves smoothly between the minimum and maximum levels; an axis of 1 at
            // speed 10 and 0.02 s lowers it by 0.2.
            if (_opt_tacticalCam_ZoomViaPosition) {
                float currentZoom = _isoModeVariables._zoomLevelRaw;
                float deltaZoom = (-zoom) * _isoModeOptions._zoomSpeed * deltaTime;
                float finalZoom = Mathf.Clamp(currentZoom + deltaZoom, (float)_isoModeOptions._minZoomLevel, (float)_isoModeOptions._maxZoomLevel);
                _isoModeVariables._zoomLevelRaw = finalZoom;
            }

            // Recomputed every frame so the radius follows the raw zoom and the current airspace
            // size.
            SetIsoCamPositionOffset();

            // Off by default, so iso zoom changes the radius rather than the FOV.
            if (_isoModeOptions._fovEnable) {
                float deltaFOV = (-camInputs.Zoom) * _isoModeOptions._fovSpeed * deltaTime;
                float newFov = _camFov + deltaFOV;
                _camFov = Mathf.Clamp(newFov, _isoModeOptions._fovMin, _isoModeOptions._fovMax);
            }
        }

        /// <summary>
        /// Uses the selected object's own transform, not SelectedObjectTransform, and the airspace
        /// centroid when nothing is selected; in iso mode the force option replaces the height with
        /// the navgrid altitude.
        /// </summary>
        private Vector3 SelectedObjectPosition
        {
            get
            {
                Vector3 selectedObjectPosition;
                selectedObjectPosition = (_selectedObject != null ? _selectedObject.transform.position : Airspace.GetAirspaceExtents().Centroid);
                if(_camMode == CameraMode.Iso && _opt_tacticalMode_ForceToNavgridAltitude) {
                    selectedObjectPosition.y = Navgrid_Base.Instance.GetAltitude;
                }
                return selectedObjectPosition;
            }
        }

        /// <summary>
        /// Returns the list itself, so changes made by the caller also change the hardpoints the
        /// camera cycles through.
        /// </summary>
        public List<HardpointDefinition> LoadedHardpoints
        {
            get
            {
                return _loadedHardpoints;
            }
        }
        public HardpointDefinition ActiveHardpointDefinition
        {
            get
            {
                return _activeHardpointDefinition;
            }
        }

        /// <summary>
        /// Starts on the first hardpoint, or falls back to the fixed camera when the list is empty.
        /// </summary>
        private void SetupHardpointCam()
        {
            if (_loadedHardpoints.Count > 0)
            {
                int indexToSet = 0;
                SetHardpointByIdx(indexToSet);
            }
            else
            {
                SetUpFixedCam();
            }
        }

        /// <summary>
        /// Wraps both ways: with three hardpoints an index of 3 becomes 0 and -1 becomes 2.
        /// </summary>
        private void SetHardpointByIdx(int indexToSet)
        {
            if (_loadedHardpoints.Count > 0) {
                if(indexToSet >= _loadedHardpoints.Count) { indexToSet = 0;}
                else if(indexToSet < 0) { indexToSet = _loadedHardpoints.Count - 1;}
                _activeHardpointIdx = indexToSet;
                _activeHardpointDefinition = _loadedHardpoints[_activeHardpointIdx];
            }
            else {
                SetUpFixedCam();
            }
        }

        public void CinematicModeUI_SetupHardpointCam()
        {
            if (_controlMode == ControlMode.Cinematic)
            {
                SetCamMode(CameraMode.Hardpoint);
            }
        }
        public void CinematicModeUI_IncrementHardpoint()
        {
            SetHardpointByIdx(_activeHardpointIdx + 1);
        }
        /// <summary>
        /// SetCamMode first selects the first hardpoint, and the given definition then replaces it.
        /// </summary>
        private void CinematicModeUI_SetHardPoint(HardpointDefinition hardpointDefinition)
        {
            if (_controlMode == ControlMode.Cinematic)
            {
                SetCamMode(CameraMode.Hardpoint);
                _activeHardpointDefinition = hardpointDefinition;
            }
        }
        /// <summary>
        /// Fixes the parent to the selected object's position and rotation, so the hardpoint offset
        /// is in the object's local frame. It needs a selected object and an active definition.
        /// Glance limits come from the definition, the definition's y angle gives yaw and its z
        /// angle gives pitch, and the zoom axis changes the FOV within the definition's band.
        /// </summary>
        protected void RunHardpointCam(CameraInputs inputs, ref Transform movementParent, out Vector3 _localPositionOffset, out Quaternion _localRotationOffset)
        {
            _movementParent.transform.position = _selectedObject.transform.position;
            _movementParent.transform.rotation = _selectedObject.transform.rotation;
            HardpointDefinition def = _activeHardpointDefinition;
            if (_hardpointJustSet)
            {
                _camFov = def.Zoom;
                _hardpointJustSet = false;
            }

            // LateUpdate turns this local offset into a world point through the parent.
            _localPositionOffset = def.PositionOffset;

            GlanceRotationData data = new GlanceRotationData
            {
                AzDeltaLeft = def.LeftAzDelta,
                AzDeltaRight = def.RightAzDelta,
                ElDeltaDown = def.NegElDelta,
                ElDeltaUp = def.PosElDelta,
                HorizontalInput = inputs.RotateHorizontal,
                VerticalInput = inputs.RotateVertical,
            };
            IntegrateGlanceAngles(data);
            Vector3 euler = def.EulerOffset;
            float azRotation = euler.y + _glanceAz;
            float elRotation = euler.z + _glanceEl;
            Vector3 rollPitchYaw = new Vector3(elRotation, azRotation, 0);
            _localRotationOffset = Quaternion.Euler(rollPitchYaw);
            float fovDelta = (-inputs.Zoom) * _freeModeOptions._fovChangeSpeed * Time.deltaTime;
            float newFov = _camFov + fovDelta;
            // The FOV band is centred on the definition's zoom; 40 with deltas of 10 below and 20
            // above gives a range of 30 to 60.
            float minZoom = def.Zoom - def.NegZoomDelta;
            float maxZoom = def.Zoom + def.PosZoomDelta;
            _camFov = Mathf.Clamp(newFov, minZoom, maxZoom);
        }

        /// <summary>
        /// Keeps the camera where it is by building the offset from its current pose, and starts
        /// the dolly FOV from the camera's current FOV.
        /// </summary>
        private void SetupDollyCam()
        {
            if (_dollyModeOptions._rotateWithObject)
            {
                DollyCam_MatchSelectedObjectOrientation();
            }
            else
            {
                DollyCam_SetupWorldSpaceDolly();
            }

            _dollyVariables._cameraFOV = _myCamera.fieldOfView;
        }

        /// <summary>
        /// The reference frame becomes the object's angles with a zero control frame, and the
        /// camera's offset is stored in the object's local frame, so that at this moment the camera
        /// stays in place and from then on moves with the object.
        /// </summary>
        private void DollyCam_MatchSelectedObjectOrientation()
        {
            _movementParent.transform.position = SelectedObjectPosition;
            Quaternion rotation = SelectedObjectTransform().rotation;
            _dollyVariables._refFrameAzElRoll = rotation.GetAzElRoll();
            _dollyVariables._controlFrameAzElRoll = Vector3.zero;
            Vector3 delta = transform.position - _movementParent.transform.position;
            Vector3 offset = Quaternion.Inverse(rotation) * delta;
            _dollyVariables._translationOffset = offset;
        }

        /// <summary>
        /// The reference frame becomes world axes, the offset is stored in world space and the
        /// control frame takes the camera's azimuth and elevation, so the view direction carries
        /// over and roll is dropped.
        /// </summary>
        private void DollyCam_SetupWorldSpaceDolly()
        {
            _movementParent.transform.position = SelectedObjectPosition;
            Vector3 offset = transform.position - _movementParent.transform.position;
            _dollyVariables._translationOffset = offset;
            Vector3 currentAzEl = transform.rotation.GetAzElRoll();
            Vector3 dollyComponentsControlFrame = new Vector3();
            dollyComponentsControlFrame.x = currentAzEl.x;
            dollyComponentsControlFrame.y = currentAzEl.y;
            dollyComponentsControlFrame.z = 0f;
            _dollyVariables._refFrameAzElRoll = Vector3.zero;
            _dollyVariables._controlFrameAzElRoll = dollyComponentsControlFrame;
        }

        /// <summary>
        /// The setup for the new frame runs before the option flips, since both setups work from
        /// the camera's current pose.
        /// </summary>
        private void ToggleDollyOrientation()
        {
            bool rotateWithObject = !_dollyModeOptions._rotateWithObject;
            if (rotateWithObject)
            {
                DollyCam_MatchSelectedObjectOrientation();
            }
            else
            {
                DollyCam_SetupWorldSpaceDolly();
            }
            _dollyModeOptions._rotateWithObject = rotateWithObject;
        }

        /// <summary>
        /// Follows the object, moves the camera offset in the direction the control frame faces,
        /// and aims that frame either at a tracked target when no rotate input is given, or by
        /// input otherwise. Any rotate input clears tracking. The FOV integrates its own value,
        /// clamped between 0.1 and 120.
        /// </summary>
        void RunDollyCam(CameraInputs camInputs_ThisFrame, ref Transform movementParent, out Vector3 localPositionOffset, out Quaternion localRotationOffset)
        {
            float translateHorizontal = camInputs_ThisFrame.TranslateHorizontal;
            float translateVertical = camInputs_ThisFrame.TranslateVertical;
            float translateUpDown = camInputs_ThisFrame.TranslateUpDown;
            float rotateHorizontal = camInputs_ThisFrame.RotateHorizontal;
            float rotateVertical = camInputs_ThisFrame.RotateVertical;
            float rotateRoll = camInputs_ThisFrame.RotateRoll;
            bool zeroGimbalControlInputs = camInputs_ThisFrame.ZeroRotateInputs;
            float zoom = -camInputs_ThisFrame.Zoom;
            if (camInputs_ThisFrame.FunctionToggle)
            {
                ToggleDollyOrientation();
                ApplyRotationToMovementParent();
                localPositionOffset = _dollyVariables._translationOffset;
            }
            if (BrInput.Player.GetButtonDown(43))
            {
                _dollyModeOptions._trackTarget = !_dollyModeOptions._trackTarget;
            }

            Transform selectedObjectTransform = SelectedObjectTransform();
            Vector3 selectedObjectAzElRoll = selectedObjectTransform.rotation.GetAzElRoll();
            float deltaTime = Time.deltaTime;

            // The parent follows SelectedObjectTransform, so a bailed pilot is followed when there
            // is one.
            movementParent.transform.position = selectedObjectTransform.position;
            Vector3 refFrame;
            bool shouldMatchObjectOrientation = _dollyModeOptions._rotateWithObject;
            if (shouldMatchObjectOrientation)
            {
                refFrame = selectedObjectAzElRoll;
            }
            else
            {
                refFrame = Vector3.zero;
            }
            _dollyVariables._refFrameAzElRoll = refFrame;
            
            // In dolly mode ApplyRotationToMovementParent uses only the reference frame; the
            // control frame is applied below as a local rotation.
            ApplyRotationToMovementParent();
            Vector3 offset = _dollyVariables._translationOffset;
            float dollyComponentTranslation = _dollyModeOptions._translationSpeed * deltaTime;
            float x = translateHorizontal * dollyComponentTranslation;
            float z = translateVertical * dollyComponentTranslation;
            float y = translateUpDown * dollyComponentTranslation;
            Vector3 dollyComponents;
            dollyComponents.x = x;
            dollyComponents.y = y;
            dollyComponents.z = z;
            Vector3 azElRoll = _dollyVariables._controlFrameAzElRoll;

            // Moves the offset in the control frame's facing direction, using the same signs as
            // the rotation applied below, so a forward input moves along the view direction.
            Vector3 travel = Quaternion.Euler(-azElRoll.y, azElRoll.x, -azElRoll.z) * dollyComponents;
            Vector3 offset_post = offset + travel;
            _dollyVariables._translationOffset = offset_post;
            localPositionOffset = offset_post;

            // Use zero gimbal rotate inputs instead of rotate inputs, as this is not really a gimbal camera mode
            if (zeroGimbalControlInputs && _dollyModeOptions._trackTarget && _targetObject != null)
            {
                // The direction to the target is measured from the camera, not from the object,
                // and then turned into the parent's frame.
                Vector3 fromObjectToTarget = _targetObject.transform.position - base.transform.position;
                Vector3 relativePosition;
                relativePosition = Quaternion.Inverse(_movementParent.transform.rotation) * fromObjectToTarget;

                Vector3 azElTo = Vector3.zero.AzElRangeToTgt(relativePosition);
                _dollyVariables._controlFrameAzElRoll = new Vector3(azElTo.x, azElTo.y, 0f);
            }
            else
            {
                _dollyModeOptions._trackTarget = false;
                float rotateStep = _dollyModeOptions._rotationSpeed * deltaTime;
                float azDelta = rotateHorizontal * rotateStep;
                float elDelta = rotateVertical * rotateStep;
                float rollDelta = rotateRoll * rotateStep;
                // Azimuth and roll are wrapped while elevation is clamped to straight up or down.
                float newAz = (azElRoll.x + azDelta).Wrap180();
                float rawEl = azElRoll.y + elDelta;
                float maxEl = 90f;
                float newEl = Mathf.Clamp(rawEl, -maxEl, maxEl);
                float newRoll = (azElRoll.z + rollDelta).Wrap180();
                Vector3 azElRoll_set;
                azElRoll_set.x = newAz;
                azElRoll_set.y = newEl;
                azElRoll_set.z = newRoll;
                // In world-space dolly the roll stays zero.
                if (!shouldMatchObjectOrientation)
                {
                    azElRoll_set.z = 0f;
                }
                _dollyVariables._controlFrameAzElRoll = azElRoll_set;
            }
            Vector3 anglesToApply = _dollyVariables._controlFrameAzElRoll;
            localRotationOffset = Quaternion.Euler(-anglesToApply.y, anglesToApply.x, -anglesToApply.z);
            float fovDelta = zoom * _dollyModeOptions._fovSpeed * deltaTime;
            float newFov = Mathf.Clamp(_dollyVariables._cameraFOV + fovDelta, 0.1f, 120f);
            _dollyVariables._cameraFOV = newFov;
            _camFov = newFov;
        }
        /// <summary>
        /// Gathers the first plane of each distinct section, in the order enemy sections, friendly
        /// sections not holding the player, then player sections, and starts the pre-match sequence
        /// with them. Each section needs at least one plane.
        /// </summary>
        private void SetUpPreMatchCam()
        {
            List<Aircraft> enemyAircraft = Airspace.EnemyAircraft();
            List<Aircraft> friendlyAircraft = Airspace.FriendlyAircraft();
            List<Aircraft> playerAircraft = Airspace.PlayerAircraft();

            List<AirSection> sectionsAdded = new List<AirSection>();
            foreach (Aircraft aircraft in enemyAircraft)
            {
                if (!sectionsAdded.Contains(aircraft.info.section))
                {
                    sectionsAdded.Add(aircraft.info.section);
                }
            }
            foreach (Aircraft friendly in friendlyAircraft)
            {
                if (!sectionsAdded.Contains(friendly.info.section))
                {
                    if (!playerAircraft.Contains(friendly))
                    {
                        sectionsAdded.Add(friendly.info.section);
                    }
                }
            }
            foreach (Aircraft player in playerAircraft)
            {
                if (!sectionsAdded.Contains(player.info.section))
                {
                    sectionsAdded.Add(player.info.section);
                }
            }
            List<Aircraft> leadAircraft = new List<Aircraft>();
            foreach (AirSection section in sectionsAdded)
            {
                leadAircraft.Add(section._Planes[0]);
            }
            StartCoroutine(RunPreMatchSequence(leadAircraft));
        }
        /// <summary>
        /// Orbits the airspace for 5 s, then visits each lead aircraft with a 1 s move in, a 3 s
        /// swing around it and a 0.23 s pause, and finally hands control to the aircraft view.
        /// </summary>
        private IEnumerator RunPreMatchSequence(List<Aircraft> leadAircraft)
        {
            AirspaceExtents airspaceExtents = Airspace.GetAirspaceExtents();
            Vector3 airspaceCentroid = airspaceExtents.Centroid;

            float lowest = float.MaxValue;
            float totalY = 0f;
            foreach (Aircraft aircraft in leadAircraft)
            {
                totalY += aircraft.transform.position.y;
                if (aircraft.transform.position.y < lowest)
                {
                    lowest = aircraft.transform.position.y;
                }
            }
            float average = totalY / (float)leadAircraft.Count;

            float radiusAverage = airspaceExtents.Radius_Average;

            // The pivot starts above the centroid at the average lead altitude, pitched 45 degrees
            // and set back by the average airspace radius.
            _preMatchModeVariables._currentPosition = airspaceCentroid + average * Vector3.up;
            _preMatchModeVariables._currentRotation = Quaternion.Euler(45f, 0f, 0f);
            _preMatchModeVariables._currentpositionOffset = radiusAverage * Vector3.back;
            _preMatchModeVariables._currentrotationOffset = Quaternion.identity;

            float timer = 0f;
            float orbitTime = 5f;
            while (timer < orbitTime)
            {
                timer += Time.deltaTime;
                yield return null;
                // Squaring the progress eases in: at 2.5 s of 5 the values have moved a quarter of
                // the way; Mathf.Lerp clamps the progress once it passes 1 on the last step.
                float relTime = timer / orbitTime;
                relTime *= relTime;
                _preMatchModeVariables._currentPosition = airspaceCentroid + Mathf.Lerp(average, lowest, relTime) * Vector3.up;
                _preMatchModeVariables._currentRotation = Quaternion.Euler(Mathf.Lerp(45f, 13f, relTime), Mathf.Lerp(0f, 166f, relTime), 0f);
                _preMatchModeVariables._currentpositionOffset = Mathf.Lerp(radiusAverage, 0.8f * radiusAverage, relTime) * Vector3.back;
            }

            foreach (Aircraft aircraft in leadAircraft)
            {
                Vector3 targetPosition = aircraft.transform.position;
                // A half turn about world up makes the parent face the aircraft's tail, so the
                // offset of -35 forward places the camera in front of the aircraft looking back at
                // it.
                Quaternion targetRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f)) * aircraft.transform.rotation;
                Vector3 targetPositionOffset = -35f * Vector3.forward;
                Quaternion targetRotationOffset = Quaternion.identity;
                // Two half turns cancel, so without a target the final view is the aircraft's own
                // rotation with the camera 65 units behind it.
                Quaternion finalRot = Quaternion.Euler(new Vector3(0f, 180f, 0f)) * targetRotation;
                Vector3 finaltOffsetPos = -65f * Vector3.forward;

                Aircraft targettedObject = aircraft.MyTarget;
                if (targettedObject != null)
                {
                    Vector3 relativePosition = targettedObject.transform.position - aircraft.transform.position;
                    // With a target the final view looks from the aircraft to the target.
                    finalRot = Quaternion.LookRotation(relativePosition);
                    targetRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f)) * finalRot;
                    Vector3 angles = targetRotation.eulerAngles;
                    // The yaw is turned half way round and the pitch and roll are negated, giving
                    // the reverse of the look toward the target, so the camera first sits 35 units
                    // toward the target and looks back at the aircraft.
                    angles = new Vector3(-1f * angles.x, angles.y, -1f * angles.z);
                    targetRotation = Quaternion.Euler(angles);
                    // The final camera drops 10 units when the target is level or above and rises
                    // 10 units when it is below.
                    if (Vector3.Dot(relativePosition, Vector3.up) >= 0f)
                    {
                        finaltOffsetPos += 10f * Vector3.down;
                    }
                    else
                    {
                        finaltOffsetPos += 10f * Vector3.up;
                    }
                }

                // Yielding the started coroutine waits for it to finish before the next step.
                yield return StartCoroutine(LerpToNextTarget(targetPosition, targetRotation, targetPositionOffset, targetRotationOffset));

                yield return StartCoroutine(LerpAroundTarget(finaltOffsetPos, finalRot));

                yield return new WaitForSeconds(0.23f);
            }
            // Pre-match control ends by switching to aircraft control, which selects the fixed
            // camera.
            SetControlMode(ControlMode.Aircraft);
        }
        /// <summary>
        /// Starts from the parent's current pose, which RunPreMatchCam copied from the pre-match
        /// variables, so each step continues from the last; over 1 s with squared progress it moves
        /// pivot, rotation and both offsets to the new values.
        /// </summary>
        private IEnumerator LerpToNextTarget(Vector3 targetPosition, Quaternion targetRotation, Vector3 targetPositionOffset, Quaternion targetRotationOffset)
        {
            Vector3 startPosition = _movementParent.transform.position;
            Quaternion startRotation = _movementParent.transform.rotation;
            Vector3 startOffsetPosition = _preMatchModeVariables._currentpositionOffset;
            Quaternion startOffsetRotation = _preMatchModeVariables._currentrotationOffset;
            float lerpTime = 1f;
            float time = 0f;
            while (time < lerpTime)
            {
                time += Time.deltaTime;
                float relativeTime = time / lerpTime;
                relativeTime *= relativeTime;
                _preMatchModeVariables._currentPosition = Vector3.Lerp(startPosition, targetPosition, relativeTime);
                _preMatchModeVariables._currentRotation = Quaternion.Lerp(startRotation, targetRotation, relativeTime);
                _preMatchModeVariables._currentpositionOffset = Vector3.Lerp(startOffsetPosition, targetPositionOffset, relativeTime);
                _preMatchModeVariables._currentrotationOffset = Quaternion.Lerp(startOffsetRotation, targetRotationOffset, relativeTime);
                yield return null;
            }
        }
        /// <summary>
        /// Keeps the pivot and moves only the offset and rotation, over 3 s with squared progress,
        /// so the camera swings around the aircraft.
        /// </summary>
        private IEnumerator LerpAroundTarget(Vector3 targetPositionOffset, Quaternion targetRotation)
        {
            Vector3 startOffsetPosition = _preMatchModeVariables._currentpositionOffset;
            Quaternion startOffsetRotation = _preMatchModeVariables._currentRotation;
            float lerpTime = 3f;
            float time = 0f;
            while (time < lerpTime)
            {
                time += Time.deltaTime;
                float relativeTime = time / lerpTime;
                relativeTime *= relativeTime;
                _preMatchModeVariables._currentpositionOffset = Vector3.Lerp(startOffsetPosition, targetPositionOffset, relativeTime);
                _preMatchModeVariables._currentRotation = Quaternion.Lerp(startOffsetRotation, targetRotation, relativeTime);
                yield return null;
            }
            yield return null;
        }
        /// <summary>
        /// Only copies the animated pose; the coroutines do all the motion.
        /// </summary>
        private void RunPreMatchCam(CameraInputs camInputs, ref Transform movementParent, out Vector3 localPositionOffset, out Quaternion localRotationOffset)
        {
            movementParent.transform.position = _preMatchModeVariables._currentPosition;
            movementParent.transform.rotation = _preMatchModeVariables._currentRotation;
            localPositionOffset = _preMatchModeVariables._currentpositionOffset;
            localRotationOffset = _preMatchModeVariables._currentrotationOffset;
        }
        /// <summary>
        /// Reads the default axes, replaces the rotate and translate axes with each mode's own set
        /// for fixed, free and iso, and while the action read by GetButton(0) is held uses another
        /// pair for rotation. The zero flags come from the raw values before the invert options
        /// flip the rotate signs.
        /// </summary>
        private CameraInputs GatherCameraInputs() {
            float rotateHorizontal = BrInput.Player.GetAxis(6);
            float rotateVertical = BrInput.Player.GetAxis(7);
            float rotateRoll = BrInput.Player.GetAxis(120);
            float translateHorizontal = BrInput.Player.GetAxis(4);
            float translateVertical = BrInput.Player.GetAxis(5);
            float translateUpDown = BrInput.Player.GetAxis(75);
            float zoom = BrInput.Player.GetAxis(1);

            bool functionToggle = BrInput.Player.GetButtonDown(99);

            switch (_camMode)
            {
                case CameraMode.Fixed:
                    rotateHorizontal = BrInput.Player.GetAxis(79);
                    rotateVertical = BrInput.Player.GetAxis(78);
                    translateHorizontal = BrInput.Player.GetAxis(76);
                    translateVertical = BrInput.Player.GetAxis(77);
                    break;
                case CameraMode.Free:
                    rotateHorizontal = BrInput.Player.GetAxis(82);
                    rotateVertical = BrInput.Player.GetAxis(84);
                    translateHorizontal = BrInput.Player.GetAxis(80);
                    translateVertical = BrInput.Player.GetAxis(81);
                    break;
                case CameraMode.Iso:
                    rotateHorizontal = BrInput.Player.GetAxis(85);
                    rotateVertical = BrInput.Player.GetAxis(83);
                    translateHorizontal = BrInput.Player.GetAxis(86);
                    translateVertical = BrInput.Player.GetAxis(87);
                    break;
            }
            if(BrInput.Player.GetButton(0)) {
                rotateHorizontal = BrInput.Player.GetAxis(101);
                rotateVertical = BrInput.Player.GetAxis(102);
            }

            // Zoom and the function toggle count too, so a zoom-only or toggle-only frame is not
            // treated as empty.
            bool zeroGimbalControlInputs = false;
            if(translateVertical == 0 && translateHorizontal == 0 && zoom == 0 && rotateVertical == 0 &&
                rotateHorizontal == 0 && rotateRoll == 0 && translateUpDown == 0 && !functionToggle) {
                zeroGimbalControlInputs = true;
            }

            return new CameraInputs {
                RotateHorizontal = (OptionsModel.InvertCameraX ? -1 : 1) * rotateHorizontal,
                RotateVertical = (OptionsModel.InvertCameraY ? -1 : 1) * rotateVertical,
                RotateRoll = rotateRoll,
                ZeroRotateInputs = (rotateVertical == 0f && rotateHorizontal == 0f && rotateRoll == 0f),
                
                TranslateHorizontal = translateHorizontal,
                TranslateVertical = translateVertical,
                TranslateUpDown = translateUpDown,
                ZeroTranslateInputs = (translateHorizontal == 0 && translateVertical == 0 && translateUpDown == 0),
                
                Zoom = zoom,
                FunctionToggle = functionToggle,
                InputsNull = zeroGimbalControlInputs,
            };
        }

        /// <summary>
        /// Builds the parent rotation as the reference frame rotation followed by the control frame
        /// rotation, each made as yaw about up, then pitch about right and roll about forward, both
        /// negated. Pitch is negated because a positive turn about Unity's right axis tilts forward
        /// downward, so positive elevation looks up. Modes not listed leave every angle at zero.
        /// </summary>
        private void ApplyRotationToMovementParent()
        {
            float az = 0f;
            float el = 0f;
            float roll = 0f;
            float azRet = 0f;
            float elRet = 0f;
            float rollRet = 0f;

            switch (_camMode)
            {
                case CameraMode.Fixed:
                    // With roll fix on the reference frame is read again from the object on every
                    // call, so the orbit turns with the object.
                    if (_fixedModeVariables._rollFixEnabled)
                    {
                        var azElRoll = SelectedObjectTransform().rotation.GetAzElRoll();
                        _fixedModeVariables._refFrame_Az = azElRoll.x;
                        _fixedModeVariables._refFrame_El = azElRoll.y;
                        _fixedModeVariables._refFrame_Roll = azElRoll.z;
                    }
                    az = _fixedModeVariables._refFrame_Az + _tweenAzElRoll_RefOffset.x;
                    el = _fixedModeVariables._refFrame_El + _tweenAzElRoll_RefOffset.y;
                    roll = _fixedModeVariables._refFrame_Roll + _tweenAzElRoll_RefOffset.z;
                    azRet = _fixedModeVariables._controlFrame_Az + _tweenAzElRoll_ControlOffset.x;
                    elRet = _fixedModeVariables._controlFrame_El + _tweenAzElRoll_ControlOffset.y;
                    rollRet = _fixedModeVariables._controlFrame_Roll + _tweenAzElRoll_ControlOffset.z;
                    break;
                case CameraMode.Free:
                    az = _freeModeVariables._azimuth + _tweenAzElRoll_RefOffset.x;
                    el = _freeModeVariables._elevation + _tweenAzElRoll_RefOffset.y;
                    roll = _tweenAzElRoll_RefOffset.z;
                    break;
                case CameraMode.Iso:
                    az = _isoModeVariables._azimuth + _tweenAzElRoll_RefOffset.x;
                    el = _isoModeVariables._elevation + _tweenAzElRoll_RefOffset.y;
                    roll = _tweenAzElRoll_RefOffset.z;
                    break;
                // Dolly uses only the reference frame and no tween offsets here; its control frame
                // is applied in RunDollyCam.
                case CameraMode.Dolly:
                    az = _dollyVariables._refFrameAzElRoll.x;
                    el = _dollyVariables._refFrameAzElRoll.y;
                    roll = _dollyVariables._refFrameAzElRoll.z;
                    break;
            }

            // As an example, azimuth 90 with zero elevation and roll points the parent's forward
            // along world +x.
            Quaternion rotation = Quaternion.AngleAxis(az, Vector3.up) * Quaternion.AngleAxis(-el, Vector3.right) * Quaternion.AngleAxis(-roll, Vector3.forward);
            Quaternion quaternion = Quaternion.AngleAxis(azRet, Vector3.up) * Quaternion.AngleAxis(-elRet, Vector3.right) * Quaternion.AngleAxis(-rollRet, Vector3.forward);
            Quaternion rotation2 = rotation * quaternion;
            _movementParent.transform.rotation = rotation2;
        }
        /// <summary>
        /// Measures where the camera is now in the parent's local frame, stores the gap to the
        /// desired offset as an error and eases it to zero over _tweenTranslationTime; a camera at
        /// local z -500 heading for -3000 starts with an error of +2500. This shares its sequence
        /// with the other position tweens, so starting one cancels another.
        /// </summary>
        private void Tween_IsoPositionErrorToZero()
        {
            Vector3 localPosition = _movementParent.transform.InverseTransformPoint(transform.position);
            _isoModeVariables._localPosOffsetError = localPosition - _isoModeVariables._desiredLocalPosOffset;
            Vector3 initialOffsetError = _isoModeVariables._localPosOffsetError;
            _moveToObjTweenSeq.Kill();
            _tweenTransitionActive = true;
            _moveToObjTweenSeq = DOTween.Sequence();

            _moveToObjTweenSeq.Append(DOTween.To(() => {
                return initialOffsetError;
            }, x => {
                _isoModeVariables._localPosOffsetError = x;
            }, Vector3.zero, _tweenTranslationTime));
        }

        /// <summary>
        /// Eases the free-mode offset to zero from its current value over _tweenTranslationTime,
        /// cancelling any other position tween that shares the sequence.
        /// </summary>
        private void Tween_FreecamTranslationOffsetToZero()
        {
            Vector3 initialOffset = _tweenFreecamPosOffset;
            _moveToObjTweenSeq.Kill();
            _tweenTransitionActive = true;
            _moveToObjTweenSeq = DOTween.Sequence();

            _moveToObjTweenSeq.Append(DOTween.To(() => {
                return initialOffset;
            }, x => {
                _tweenFreecamPosOffset = x;
            }, Vector3.zero, _tweenTranslationTime));
        }

        /// <summary>
        /// Measures the parent's distance to the orbit transform, or to the centroid when nothing
        /// is selected, and eases it to zero; RunFixedCam places the parent along that distance, so
        /// it glides onto the object. Completion clears the transition flag.
        /// </summary>
        private void Tween_TranslateToSelectedObject()
        {
            Vector3 selectedObjectPosition = Airspace.GetAirspaceExtents().Centroid;
            if (_selectedObject != null)
            {
                selectedObjectPosition = SelectedObjectTransform().position;
            }
            Vector3 centroidVector = selectedObjectPosition - _movementParent.transform.position;
            float currentDistToTarget = centroidVector.magnitude;
            _tweenTranslationOffset = currentDistToTarget;
            _moveToObjTweenSeq.Kill();
            _tweenTransitionActive = true;
            _moveToObjTweenSeq = DOTween.Sequence();

            _moveToObjTweenSeq.Append(DOTween.To(() => {
                return currentDistToTarget;
            }, x => {
                _tweenTranslationOffset = x;
            }, 0f, _tweenTranslationTime)
                .OnComplete(() => {
                    _tweenTransitionActive = false;
                }));
        }

        /// <summary>
        /// Works out the reference and control frames for the current roll-fix state, assigns them
        /// at once and eases the old minus new difference to zero, so the visible view starts
        /// unchanged. Azimuth differences are wrapped so the turn takes the short way. Roll fix
        /// uses the object's angles and the tail view; without it the reference is world axes and
        /// the control takes the camera's current azimuth and elevation.
        /// </summary>
        private void TweenReferenceFrameOrientation()
        {
            Vector3 previousRefFrame = new Vector3(_fixedModeVariables._refFrame_Az, _fixedModeVariables._refFrame_El, _fixedModeVariables._refFrame_Roll);
            Vector3 previousControlFrame = new Vector3(_fixedModeVariables._controlFrame_Az, _fixedModeVariables._controlFrame_El, _fixedModeVariables._controlFrame_Roll);
            
            Vector3 noRollWorldCoords = Vector3.zero;
            Vector3 selectedObjectAzElRoll = SelectedObjectTransform().rotation.GetAzElRoll();

            Vector3 targetRefFrame = Vector3.zero;
            Vector3 targetControlFrame = Vector3.zero;
            if (_fixedModeVariables._rollFixEnabled)
            {
                targetRefFrame = selectedObjectAzElRoll;
                targetControlFrame = new Vector3(0f, _tailViewElOffset, 0f);
            }
            else
            {
                targetRefFrame = noRollWorldCoords;
                Vector3 currentAzElRoll = transform.rotation.GetAzElRoll();
                targetControlFrame = new Vector3(currentAzElRoll.x, currentAzElRoll.y, 0f);
            }

            _fixedModeVariables._refFrame_Az = targetRefFrame.x;
            _fixedModeVariables._refFrame_El = targetRefFrame.y;
            _fixedModeVariables._refFrame_Roll = targetRefFrame.z;
            _fixedModeVariables._controlFrame_Az = targetControlFrame.x;
            _fixedModeVariables._controlFrame_El = targetControlFrame.y;
            _fixedModeVariables._controlFrame_Roll = targetControlFrame.z;

            Vector3 refFrameOffset = previousRefFrame - targetRefFrame;
            refFrameOffset.x = refFrameOffset.x.Wrap180();
            Vector3 controlFrameOffset = previousControlFrame - targetControlFrame;
            controlFrameOffset.x = controlFrameOffset.x.Wrap180();

            Tween_RefRotationErrorsRunSequence(refFrameOffset);
            Tween_ControlRotationErrorsRunSequence(controlFrameOffset);
        }
        /// <summary>
        /// Makes the selection itself the tracked object and marks it as selection tracking for
        /// IsTrackingSelected.
        /// </summary>
        private void TrackSelectedObject()
        {
            _targetObject = _selectedObject;
            _selectedAircraftTracked = true;
            _targetAircraftTracked = false;

            EnableTrackTarget();
        }
        /// <summary>
        /// Tracks whatever the selected aircraft is targeting; the selection must be an aircraft.
        /// </summary>
        private void TrackTargetAirplane()
        {
            _targetObject = (_selectedObject as Aircraft).MyTarget;
            _selectedAircraftTracked = false;
            _targetAircraftTracked = true;

            EnableTrackTarget();
        }
        /// <summary>
        /// The look tween writes the fixed-mode control angles whatever the mode, then the current
        /// mode's tracking flag is set; hardpoint and iso modes set no flag.
        /// </summary>
        private void EnableTrackTarget()
        {
            Tween_LookAtTarget();
            switch (_camMode)
            {
                case CameraMode.Free:
                    _freeModeVariables._trackingTarget = true;
                    break;
                case CameraMode.Fixed:
                    _fixedModeVariables._trackingTarget = true;
                    break;
                case CameraMode.Dolly:
                    _dollyModeOptions._trackTarget = true;
                    break;
                case CameraMode.Hardpoint:
                    break;
            }
        }
        public bool IsTrackingAircraft
        {
            get
            {
                bool trackingAircraft = false;
                switch (_camMode)
                {
                    case CameraMode.Free:
                        trackingAircraft = _freeModeVariables._trackingTarget;
                        break;
                    case CameraMode.Fixed:
                        trackingAircraft = _fixedModeVariables._trackingTarget;
                        break;
                    case CameraMode.Dolly:
                        trackingAircraft = DollyCamOpts._trackTarget;
                        break;
                }
                return trackingAircraft;
            }
        }
        /// <summary>
        /// True only when the tracked object came from the selection's target and the current mode
        /// is tracking.
        /// </summary>
        public bool IsTrackingTarget
        {
            get
            {
                return _targetAircraftTracked && IsTrackingAircraft;
            }
        }
        public bool IsTrackingSelected
        {
            get
            {
                return _selectedAircraftTracked && IsTrackingAircraft;
            }
        }
        /// <summary>
        /// Does nothing when there is no tracked object.
        /// </summary>
        public void Tween_LookAtTarget()
        {
            if (_targetObject != null)
            {
                Tween_LookAtPoint(_targetObject.transform.position);
            }
        }
        /// <summary>
        /// With roll fix the tail view is straight behind the object, lifted by the tail elevation
        /// offset; without it the control angles take the object's world azimuth and elevation. The
        /// change is applied at once and eased through the control tween.
        /// </summary>
        public void Tween_RotateToTail()
        {
            Vector3 currentAzElRollControlFrame = AzElRollControl_Current;
            Vector3 targetAzElRollControlFrame = Vector3.zero;
            if (_fixedModeVariables._rollFixEnabled)
            {
                targetAzElRollControlFrame.x = 0f;
                targetAzElRollControlFrame.y = _tailViewElOffset;
                targetAzElRollControlFrame.z = 0f;
            }
            else
            {
                Vector3 selectedObjectAzElRoll = SelectedObjectTransform().rotation.GetAzElRoll();
                targetAzElRollControlFrame.x = selectedObjectAzElRoll.x;
                targetAzElRollControlFrame.y = selectedObjectAzElRoll.y;
                targetAzElRollControlFrame.z = 0f;
            }
            Vector3 errors = currentAzElRollControlFrame - targetAzElRollControlFrame;
            _fixedModeVariables._controlFrame_Az = targetAzElRollControlFrame.x;
            _fixedModeVariables._controlFrame_El = targetAzElRollControlFrame.y;
            _fixedModeVariables._controlFrame_Roll = targetAzElRollControlFrame.z;
            Tween_ControlRotationErrorsRunSequence(errors);
        }
        public Vector3 AzElRollControl_Current
        {
            get
            {
                return new Vector3(_fixedModeVariables._controlFrame_Az, _fixedModeVariables._controlFrame_El, _fixedModeVariables._controlFrame_Roll);
            }
        }
        /// <summary>
        /// Same composition as the reference part of ApplyRotationToMovementParent, without the
        /// tween offsets.
        /// </summary>
        public Quaternion ReferenceFrameRotation
        {
            get
            {
                return Quaternion.AngleAxis(_fixedModeVariables._refFrame_Az, Vector3.up) * Quaternion.AngleAxis(-_fixedModeVariables._refFrame_El, Vector3.right) * Quaternion.AngleAxis(-_fixedModeVariables._refFrame_Roll, Vector3.forward);
            }
        }
        /// <summary>
        /// Expresses the vector from the parent to the point in the reference frame, then reads
        /// azimuth, elevation and range from the origin.
        /// </summary>
        public Vector3 AzElRngToPoint_RefFrame(Vector3 point)
        {
            Vector3 vectorFromCamToPt = point - _movementParent.transform.position;
            Vector3 relativeVector = Quaternion.Inverse(ReferenceFrameRotation) * vectorFromCamToPt;
            return Vector3.zero.AzElRangeToTgt(relativeVector);
        }

        /// <summary>
        /// Sets the control frame to face the point plus the tracking offsets, and eases the
        /// wrapped old minus new difference so the view turns from where it was.
        /// </summary>
        private void Tween_LookAtPoint(Vector3 lookPosition)
        {
            Vector3 azElTo = AzElRngToPoint_RefFrame(lookPosition);
            Vector3 newControlFrame = new Vector3(azElTo.x + _trackingAzOffset, azElTo.y + _trackingElOffset, 0f);
            Vector3 azElRollControl_Current = new Vector3(_fixedModeVariables._controlFrame_Az, _fixedModeVariables._controlFrame_El, _fixedModeVariables._controlFrame_Roll);
            Vector3 controlErrors2 = azElRollControl_Current - newControlFrame;
            controlErrors2.x = controlErrors2.x.Wrap180();
            Debug.Log("Camera Tween AzWrapped: " + controlErrors2.x.ToString("0"));
            _fixedModeVariables._controlFrame_Az = newControlFrame.x;
            _fixedModeVariables._controlFrame_El = newControlFrame.y;
            _fixedModeVariables._controlFrame_Roll = newControlFrame.z;
            Tween_ControlRotationErrorsRunSequence(controlErrors2);
        }
        /// <summary>
        /// Kills the previous sequence, sets the error at once and eases it to zero over the
        /// fixed-mode rotation tween time, 0.5 s with the defaults.
        /// </summary>
        private void Tween_RefRotationErrorsRunSequence(Vector3 currentErrors)
        {
            _tween_refRotationSequence.Kill();
            _tween_refRotationSequence = DOTween.Sequence();
            _tweenAzElRoll_RefOffset = currentErrors;
            _tween_refRotationSequence.Append(DOTween.To(() => {
                return _tweenAzElRoll_RefOffset;
            }, x => {
                _tweenAzElRoll_RefOffset = x;
            }, Vector3.zero, _fixedModeOptions._tweenRotationTime));
        }

        /// <summary>
        /// Same pattern as the reference tween, but the tween starts from the captured errors
        /// rather than the live field.
        /// </summary>
        private void Tween_ControlRotationErrorsRunSequence(Vector3 currentErrors)
        {
            _tween_controlRotationSequence.Kill();
            _tween_controlRotationSequence = DOTween.Sequence();
            _tweenAzElRoll_ControlOffset = currentErrors;
            _tween_controlRotationSequence
                .Append(DOTween.To(() => {
                return currentErrors;
            }, x => {
                _tweenAzElRoll_ControlOffset = x;
            }, Vector3.zero, _fixedModeOptions._tweenRotationTime));
        }

        /// <summary>
        /// The FOV target is stored immediately and the difference to the camera's current FOV is
        /// eased out; for example current 20 and target 60 start the error at -40 and shrink it to
        /// 0.
        /// </summary>
        private void Tween_FOVRunSequence(float desiredFOV)
        {
            _camFov = desiredFOV;
            float currentFovError = _myCamera.fieldOfView - desiredFOV;
            _camFovtweenError = currentFovError;
            _fovTweenSeq.Kill();
            _fovTweenSeq = DOTween.Sequence();
            // Uses the rotation tween duration from the fixed options for every mode.
            _fovTweenSeq.Append(DOTween.To(() => {
                return currentFovError;
            }, x => {
                _camFovtweenError = x;
            }, 0f, _fixedModeOptions._tweenRotationTime));
        }

        /// <summary>
        /// Without integration, used for joystick, each frame moves the glance input by
        /// _glanceTimeCoeff of its gap to the stick: a held full stick goes 0.9, then 0.99. With
        /// integration, used for mouse, input times frame time times the coefficient is added each
        /// frame. Both are clamped to the range -1 to 1 and mapped onto the side's range; -0.5 with
        /// a left range of 60 gives an azimuth of -30.
        /// </summary>
        private void IntegrateGlanceAngles(GlanceRotationData glanceData)
        {
            float inputHorizontal = glanceData.HorizontalInput;
            float inputVertical = glanceData.VerticalInput;
            float deltaInputHorizontal = inputHorizontal - _glanceInput_Horizontal;
            if (_integrateCameraInputs)
            {
                deltaInputHorizontal = inputHorizontal * Time.deltaTime;
                if(deltaInputHorizontal != 0) {
                    Debug.Log("HorizontalInput: "+deltaInputHorizontal.ToString("0"));
                }
            }
            float timeCoefficientHorizontal = deltaInputHorizontal * _glanceTimeCoeff;
            _glanceInput_Horizontal = Mathf.Clamp(_glanceInput_Horizontal + timeCoefficientHorizontal, -1f, 1f);
            float deltaInputVertical = inputVertical - _glanceInput_Vertical;
            if (_integrateCameraInputs)
            {
                deltaInputVertical = inputVertical * Time.deltaTime;
            }
            float timeCoefficientVertical = deltaInputVertical * _glanceTimeCoeff;
            _glanceInput_Vertical = Mathf.Clamp(_glanceInput_Vertical + timeCoefficientVertical, -1f, 1f);
            float absHorizontal = Mathf.Abs(_glanceInput_Horizontal);
            float glanceAzRange = glanceData.AzDeltaRight;
            if (_glanceInput_Horizontal < 0f)
            {
                glanceAzRange = glanceData.AzDeltaLeft;
            }
            _glanceAz = Mathf.Sign(_glanceInput_Horizontal) * Mathf.Lerp(0f, glanceAzRange, absHorizontal);
            float absVertical = Mathf.Abs(_glanceInput_Vertical);
            float glanceElRange = glanceData.ElDeltaUp;
            if (_glanceInput_Vertical < 0f)
            {
                glanceElRange = glanceData.ElDeltaDown;
            }
            float sign = -1f;
            // Elevation is negated to suit the pitch sign of the Euler angles it feeds.
            _glanceEl = sign * Mathf.Sign(_glanceInput_Vertical) * Mathf.Lerp(0f, glanceElRange, absVertical);
        }

        /// <summary>
        /// Dolly settings shown in the inspector; the rotate and track flags also change at
        /// runtime.
        /// </summary>
        [System.Serializable]
        public struct CameraModeDollyOptions
        {
            public float _translationSpeed;
            public Vector3 _defaultTranslationOffset;
            public bool _rotateWithObject;
            public float _rotationSpeed;
            public float _defaultFOV;
            public float _fovSpeed;
            public bool _trackTarget;
        }
        /// <summary>
        /// Dolly state: offset of the camera from the object, reference and control angles as
        /// azimuth, elevation and roll, and the dolly's own FOV.
        /// </summary>
        [System.Serializable]
        public struct CameraModeDollyVariables
        {
            public Vector3 _translationOffset;
            public Vector3 _refFrameAzElRoll;
            public Vector3 _controlFrameAzElRoll;
            public float _cameraFOV;
        }
        /// <summary>
        /// Fixed-mode settings; _zoomLevels holds distances used when _useDiscreteZoomLevels is on,
        /// otherwise _defaultDistance and the zoom axis set the distance.
        /// </summary>
        [System.Serializable]
        public struct CameraModeFixedOptions
        {
            public bool _useDiscreteZoomLevels;
            public float _defaultDistance;
            public float _tailViewElevationOffset;
            public List<float> _zoomLevels;

            public float _distanceMin;
            public float _distanceMax;
            public float _zoomSpeed;
            public float _azRotationRate;
            public float _elRotationRate;
            public float _glanceAzRange;
            public float _glanceElRange;
            [Range(1f, 10f)]
            public float _rotationSensitivity;
            public bool _twinAxisControls;
            public float _camFOV_Default;
            public float _cameraFOVMax;
            public float _cameraFOVMin;
            public float _tweenRotationTime;
        }
        /// <summary>
        /// Fixed-mode state; the memory fields let ghost view and mode exits return to the earlier
        /// distance.
        /// </summary>
        [System.Serializable]
        public struct CameraModeFixedVariables
        {
            public bool _trackingTarget;
            public int _zoomLevel;
            public int _zoomLevelMemory;
            public float _fixedCamDistance;
            public float _fixedCamDistanceMemory;
            public bool _rollFixEnabled;
            public float _refFrame_Az;
            public float _refFrame_El;
            public float _refFrame_Roll;
            public float _controlFrame_Az;
            public float _controlFrame_El;
            public float _controlFrame_Roll;
            public bool _viewingGhost;
            public float _autoRotateSpeed;
        }
        [System.Serializable]
        public struct CameraModeFreeOptions
        {
            public float _translateSpeed;
            public float _fastTranslateMultiplier;
            public float _fastTranslateRampTime;
            public float _fastTranslateInputThreshold;
            public float _rotateSpeed;
            [Range(1f, 10f)]
            public float _rotationSensitivity;
            public float _elevationClamp;
            public float _fovDefault;
            public float _fovMin;
            public float _fovMax;
            public float _fovChangeSpeed;
            public float _heightAboveOcean;
            public float _maximumHeight;
        }
        /// <summary>
        /// Free-mode state; the angles feed ApplyRotationToMovementParent and the target position
        /// is the height-clamped point the parent follows.
        /// </summary>
        [System.Serializable]
        public struct CameraModeFreeVariables
        {
            public bool _trackingTarget;
            public float _azimuth;
            public float _elevation;
            public Vector3 _targetPosition;
        }
        [System.Serializable]
        public struct CameraModeIsoOptions
        {
            public float _azimuthDefault;
            public float _elevationDefault;
            public float _azimuthRotationRate;
            public float _elevationRotationRate;
            public float _peekAzimuthRange;
            public float _peekElevationRange;
            public float _fovDefault;
            public bool _fovEnable;
            public float _fovMin;
            public float _fovMax;
            public float _fovSpeed;
            public float _minRadius;
            public float _maxRadius;
            public List<float> _zoomLevels;

            public float _translateSpeed;
            public float _defaultRadius;
            public float _clampedElevationAngle;
            public int _minZoomLevel;
            public int _maxZoomLevel;
            public float _zoomSpeed;
        }
        /// <summary>
        /// Iso state; the desired offset plus the tweened error give the camera's local position
        /// behind the pivot.
        /// </summary>
        struct CameraModeIsoVariables
        {
            public float _azimuth;
            public float _elevation;
            public Vector3 _desiredLocalPosOffset;
            public Vector3 _localPosOffsetError;
            public int _zoomState;
            public float _zoomLevelRaw;
            public bool _topDownViewActive;
            public float _elevationMemory;
        }
        [System.Serializable]
        public struct CameraModePreMatchOptions
        {
        }
        [System.Serializable]
        public struct CameraModePreMatchVariables
        {
            public Vector3 _currentPosition;

            public Quaternion _currentRotation;

            public Vector3 _currentpositionOffset;

            public Quaternion _currentrotationOffset;
        }
        /// <summary>
        /// Glance limits in degrees for each side and the raw input, passed to
        /// IntegrateGlanceAngles by fixed, iso and hardpoint modes.
        /// </summary>
        public struct GlanceRotationData
        {
            public float AzDeltaLeft;
            public float AzDeltaRight;
            public float ElDeltaDown;
            public float ElDeltaUp;
            public float HorizontalInput;
            public float VerticalInput;
        }
        /// <summary>
        /// aircraftIdx stays -1 when no aircraft is within the magnet radius; otherwise it holds
        /// the aircraft's airspace ID, its position, its distance from the pivot and the pull
        /// vector.
        /// </summary>
        public struct TacticalMagnetInfo
        {
            public int aircraftIdx;
            public Vector3 aircraftPosition;
            public float distanceToAircraft;
            public Vector3 magnetInputs;
        }

        /// <summary>
        /// With no live planes there is no pull. Squared
        /// distances avoid a square root for each plane.
        /// </summary>
        TacticalMagnetInfo GetTacticalMagnetInputs_World()
        {
            // Distances are measured from the pivot before this frame's movement.
            Vector3 camPos = _movementParent.position;

            TacticalMagnetInfo info = new TacticalMagnetInfo();
            info.aircraftIdx = -1;
            info.magnetInputs = Vector3.zero;

            List<Aircraft> availableAircraft = Airspace.LivePlanes_Review();
            if (availableAircraft.Count == 0)
            {
                return info;
            }

            // Linear search for the nearest live aircraft, starting from the first.
            Aircraft nearestAircraft = availableAircraft[0];
            Vector3 nearestAircraftPos = nearestAircraft._visibleStates.PhysicsStates.Position;
            Vector3 inputs = nearestAircraftPos - camPos;
            float distSqrd = inputs.sqrMagnitude;
            for(int i = 1; i < availableAircraft.Count; i++) {
                Aircraft checkAircraft = availableAircraft[i];
                Vector3 checkAircraftPos = checkAircraft._visibleStates.PhysicsStates.Position;
                Vector3 checkInputs = checkAircraftPos - camPos;
                float checkDistSqrd = checkInputs.sqrMagnitude;
                if(checkDistSqrd < distSqrd) {
                    nearestAircraft = checkAircraft;
                    nearestAircraftPos = checkAircraftPos;
                    inputs = checkInputs;
                    distSqrd = checkDistSqrd;
                }
            }
            Vector3 tacticalMagnetInputs = Vector3.zero;
            float dist = Mathf.Sqrt(distSqrd);
            // The pull has fixed strength whatever the distance inside the radius: an aircraft 60
            // units away with radius 100 gives a pull of 0.5 toward it.
            if(dist < _param_tacticalMagnet_Radius) {
                tacticalMagnetInputs = inputs.normalized * _param_tacticalMagnet_Strength;
                info.aircraftIdx = nearestAircraft.info.AirspaceID;
                info.aircraftPosition = nearestAircraftPos;
                info.distanceToAircraft = dist;
                info.magnetInputs = tacticalMagnetInputs;
            }
            return info;
        }

        /// <summary>
        /// Pushes the camera against the aircraft's acceleration: a g vector of (0, 3, 0) with 2
        /// units per g wants (0, -6, 0) in the aircraft frame. Each frame closes frame time over
        /// time scale of the gap, 4 percent at 0.02 s and 0.5 s, and preview mode eases the lag
        /// back to zero. The result is turned into world space by the aircraft's orientation.
        /// </summary>
        private void CalculateAeroFX() {
            if(_selectedObject is Aircraft) {
                AircraftPhysicsStates states = (_selectedObject as Aircraft)._visibleStates.PhysicsStates;
                Vector3 desired = -1 * states.StateDerivatives.totalGs * _aeroCam_lagDistPerG;
                Vector3 delta = desired - _aerocamLagRealized_aircraftFrame;
                float dt = Time.deltaTime / _aeroCam_lagTimescale;
                if(Airspace.GetMode() == AirspaceMode.Preview) {
                    delta = Vector3.zero - _aerocamLagRealized_aircraftFrame;
                }
                _aerocamLagRealized_aircraftFrame += delta * dt;
                _aerocamLagRealized_worldFrame = states.Orientation * _aerocamLagRealized_aircraftFrame;
            }
        }
    }
}
