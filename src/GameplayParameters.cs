/*
 * Singleton that exposes gameplay tuning values as static properties backed by fields of the one
 * live instance. Awake keeps the first instance and destroys the GameObject of any later one;
 * Start then copies values from the GameplayParametersData asset through the static setters.
 * Several setters also push the value into another system (the flight model, the flight path
 * markers, the projectile master or the controls panel), so assigning the property keeps both in
 * step. A few properties have no field and read the asset live. Every static property goes through
 * _instance, so reading or writing one before Awake throws a NullReferenceException.
 */
using UnityEngine;

public class GameplayParameters : MonoBehaviour
{
    /// <summary>
    /// Read by SetParametersViaDataObject in Start, and read live by the properties that go
    /// straight to the asset.
    /// </summary>
    public GameplayParametersData _data;
    // STATIC BEHAVIOUR

    private static GameplayParameters _instance;//private so this instance can be created in the Awake function.

    public bool _useBulletSimulationForGhosts; // de-selected turned OFF streamlined raycast for ghosts 
    public GUIStyle _debugStyle;
    /// <summary>
    /// The data asset has no matching value, so this holds 0 until something assigns it.
    /// </summary>
    public static float TurnSimulationTime { get => _instance._turnSimulationTime; set => _instance._turnSimulationTime = value; }
    /// <summary>
    /// Reads the asset on every access instead of a copied field, so it has no setter.
    /// </summary>
    public static float ScrubButtonHoldTime { get => _instance._data.ScrubWithButtonsTimer; }
    private void Awake()
    {
        if (_instance != null)
        {
            // A second instance removes its whole GameObject, other components included; the
            // return keeps it from replacing _instance.
            Destroy(gameObject);
            return;
        }
        _instance = this;
        gameObject.name = "Gameplay Parameters Singleton";
    }

    private void Start()
    {
        // Runs after Awake, so _instance is set. The setters it triggers also need FlightModel,
        // ProjectileMaster and the ScrambleEngineManager panels to exist by this point.
        SetParametersViaDataObject();
    }

    public static GameplayParameters Instance()
    {
        if (_instance == null)
        {
            // Only logs; the null is still returned to the caller.
            Debug.LogError("Gameplay Parameters instance is null");
        }
        return _instance;
    }

    /// <summary>
    /// Assignment order matters only through the setters' side calls. KillEngineOnAircraftDeath,
    /// Damage_WaterImpactHeight and TurnSimulationTime are not copied here, so they keep their
    /// field values until assigned.
    /// </summary>
    public void SetParametersViaDataObject()
    {
        // .. setting of parameters gets called here, so that the original parameters data object doesn't get smashed
        // when the enum properties are being set on it
        
        // note, changes made to parameters inside the gameplayParameters component won't update the data objects
        // instead the gameplayParametersData object is the source of truth
        // use the inspector in editor mode for the gameplayParametersData object to change the data

        Gravity_mps = _instance._data.Gravity;
        SimulationTimestep_s = _instance._data.SimulationTimestep;

        Damage_ComponentSphereScale = _instance._data.Damage_ComponentSphereScale;
        Damage_DistanceForMaxSphereScale = _instance._data.Damage_DistanceForMaxSphereScale;
        Damage_SphereScaleBuffVsDistance = _instance._data.Damage_SphereScaleBuffVsDistance;
        Damage_UseCurveForSphereBuffs = _instance._data.Damage_UseCurveForSphereBuffs;
        Damage_BulletHalflifeDistance = _instance._data.Damage_BulletHalflifeDistance;
        Damage_AllowFriendlyFire = _instance._data.Damage_AllowFriendlyFire;
        
        ImpactFxCooldown_s = _instance._data.ImpactFxCooldown_s;
        FlightPathMarkerScale = _instance._data.FlightPathMarkerScale;
        Ghost_GunsightRange = _instance._data.Ghost_GunsightAimRange;
        EndPlanningLockoutTime = _instance._data.EndPlanningLockoutTime;
        UI_RenderStatesOnPlanesInWorld = _instance._data.UI_RenderStateTextOnPlanes;
        UI_ConsciousnessWarningRatio = _instance._data.UI_ConsciousnessWarningRatio;
        UI_PhaseTransitionMessageTime = _instance._data.PhaseTransitionMessageTime;
        Assist_TurnClimbControl = _instance._data.TurnClimbAssist_Enable;
        Assist_invertPitchControl = _instance._data.InvertPitchControls_Enable;
        Controls_ControlsRelativeToCamera = _instance._data.CameraRelativeControl_Enable;
        Controls_ChaseTailEnable = _instance._data.PilotChaseTail_Enable;
        
        Aircraft_BomberAirspeedRatio = _instance._data.Aircraft_BomberAirspeedRatio;
        Aircraft_BomberHeadingTolerance = _instance._data.Aircraft_BomberHeadingTolerance;
        Aircraft_DroneTurnAngle_degps = _instance._data.Aircraft_DroneTurnAngle_degps;
    }
    #region static properties

    #region DEBUGGING & EDITOR STUFF

    private float _turnSimulationTime;

    #endregion

    #region GENERAL

    private bool _killEnginesOnAircraftDeath;
    private float _gravity_mps;
    //is edited in scramblemanager, "currently the editor plays with the gravity variable to slow the game down"
    private float _simulationTimestep_s;

    public static bool KillEngineOnAircraftDeath
    {
        get => _instance._killEnginesOnAircraftDeath;
        set => _instance._killEnginesOnAircraftDeath = value;
    }
    public static float Gravity_mps
    {
        get => _instance._gravity_mps;
        set 
        {
            _instance._gravity_mps = value;
            // Writes through to FlightModel, so its instance must exist whenever gravity is set.
            CyreNor.FlightModel.Instance().Gravity = _instance._gravity_mps;
        }
    } 

    public static float SimulationTimestep_s 
    {
        get => _instance._simulationTimestep_s;
        set 
        {
            _instance._simulationTimestep_s = value;
            // Keeps the flight model's physics step equal to this value.
            CyreNor.FlightModel.Instance().PhysicsTimestep = _instance._simulationTimestep_s;
        }
    }
    #endregion

    #region UI

    private float _endPlanningLockoutTime;
    private float _impactFxCooldown_s;
    private float _flightPathMarkerScale;
    private float _ui_phaseTransitionMessageTime;
    /// <summary>
    /// Initialised to 0.5, the same default the asset declares; the other fields start at zero or
    /// false until Start copies the asset.
    /// </summary>
    private float _ui_consciousnessWarningRatio = 0.5f;
    private bool _ui_renderStateTextOnPlanes;
        

    public static float EndPlanningLockoutTime 
    { 
        get => _instance._endPlanningLockoutTime; 
        set => _instance._endPlanningLockoutTime = value; 
    }
    
    public static float ImpactFxCooldown_s { get => _instance._impactFxCooldown_s; set => _instance._impactFxCooldown_s = value; }
    public static float FlightPathMarkerScale 
    { 
        get => _instance._flightPathMarkerScale; 
        set
        {
            _instance._flightPathMarkerScale = value;
            // Marker sizes are refreshed as soon as the scale changes.
            CyreNor.ScrambleEngineManager.FlightPathManager.UpdateMarkerSizes();
        } 
    }
    public static float UI_PhaseTransitionMessageTime 
    { 
        get => _instance._ui_phaseTransitionMessageTime; 
        set => _instance._ui_phaseTransitionMessageTime = value; 
    }
    public static bool UI_RenderStatesOnPlanesInWorld 
    { 
        get => _instance._ui_renderStateTextOnPlanes; 
        set => _instance._ui_renderStateTextOnPlanes = value; 
    }
    public static float UI_ConsciousnessWarningRatio
    {
        get => _instance._ui_consciousnessWarningRatio;
        set => _instance._ui_consciousnessWarningRatio = value;
    }
    #endregion

    #region PROJECTILES & DAMAGE

    
    private float _damage_componentSphereScale;
    private float _damage_distanceForMaxSphereScale;
    /// <summary>
    /// Shares the asset's curve object rather than a copy, so editing this curve edits the asset's
    /// curve.
    /// </summary>
    private AnimationCurve _damage_SphereScaleBuffVsDistance;
    private bool _damage_useCurveForSphereBuffs;
    
    // these properties are static so that they can be easily accessed by the Mask shader class to determine the radius
    // of the deflection spheres, and how to scale those spheres depending on range to aircraft.
    public static float Damage_ComponentSphereScale 
    { 
        get => _instance._damage_componentSphereScale; 
        set => _instance._damage_componentSphereScale = value; 
    }
    public static float Damage_DistanceForMaxSphereScale 
    { 
        get => _instance._damage_distanceForMaxSphereScale; 
        set => _instance._damage_distanceForMaxSphereScale = value; 
    }

    public static AnimationCurve Damage_SphereScaleBuffVsDistance
    {
        get => _instance._damage_SphereScaleBuffVsDistance;
        set => _instance._damage_SphereScaleBuffVsDistance = value;
    }
    public static bool Damage_UseCurveForSphereBuffs
    {
        get => _instance._damage_useCurveForSphereBuffs;
        set => _instance._damage_useCurveForSphereBuffs = value;
    }
    #endregion

    #region GHOSTS

    /// <summary>
    /// Comes from this component's inspector field, not from the data asset.
    /// </summary>
    public static bool UseBulletSimForGhosts => _instance._useBulletSimulationForGhosts;

    private float _ghost_gunsightRange;
    
    public static float Ghost_GunsightRange 
    { 
        get => _instance._ghost_gunsightRange; 
        set => _instance._ghost_gunsightRange = value; 
    }
    
    #endregion
    #region DAMAGE

    
    private float _damage_bulletHalflifeDistance;
    private float _damage_waterImpactHeight;
    /// <summary>
    /// Stays false until Start copies the asset value, whose default is true.
    /// </summary>
    private bool _damage_allowFriendlyFire = false;
    
    public static float Damage_BulletHalflifeDistance 
    { 
        get => _instance._damage_bulletHalflifeDistance; 
        set => _instance._damage_bulletHalflifeDistance = value; 
    }
    public static float Damage_WaterImpactHeight
    {
        get => _instance._damage_waterImpactHeight;
        set => _instance._damage_waterImpactHeight = value;
    }

    public static bool Damage_AllowFriendlyFire
    {
        get => _instance._damage_allowFriendlyFire;
        set
        {
            _instance._damage_allowFriendlyFire = value;
            // Also sets ProjectileMaster's own flag, so ProjectileMaster.Instance must exist
            // whenever this is assigned.
            CyreNor.ProjectileMaster.Instance._allowFriendlyFire = value;
        }
    }


    #endregion

    #region CONTROLS & ASSISTS

    /// <summary>
    /// Each setter below mirrors its flag onto the controls panel, except Controls_ChaseTailEnable,
    /// which only stores it.
    /// </summary>
    private bool _assist_turnClimbControl;
    private bool _assist_invertPitchControl;
    private bool _controlsRelativeToCamera;
    private bool _controlsChaseTailEnable;

    public static bool Assist_TurnClimbControl
    {
        get => _instance._assist_turnClimbControl;
        set 
        {
            _instance._assist_turnClimbControl = value;
            CyreNor.ScrambleEngineManager.ControlsPanel.TurnClimbAssistEnabled = value;
        }
    }

    public static bool Assist_invertPitchControl
    {
        get => _instance._assist_invertPitchControl;
        set
        {
            _instance._assist_invertPitchControl = value;
            CyreNor.ScrambleEngineManager.ControlsPanel.InvertTurnClimbAssist_Pitch = value;
        } 
    }
    
    public static bool Controls_ControlsRelativeToCamera
    {
        get => _instance._controlsRelativeToCamera;
        set 
        { 
            _instance._controlsRelativeToCamera = value;
            CyreNor.ScrambleEngineManager.ControlsPanel.CameraRelativeAssist = value;
        }
    }

    public static bool Controls_ChaseTailEnable
    {
        get => _instance._controlsChaseTailEnable;
        set => _instance._controlsChaseTailEnable = value;
    }
    #endregion

    #region AIRCRAFT

    private float _aircraft_bomberAirspeedRatio;
    private float _aircraft_bomberHeadingTolerance;
    private float _aircraft_droneTurnAngle_degps;
    public static float Aircraft_BomberAirspeedRatio
    {
        get => _instance._aircraft_bomberAirspeedRatio;
        set => _instance._aircraft_bomberAirspeedRatio = value;
    }
    public static float Aircraft_BomberHeadingTolerance
    {
        get => _instance._aircraft_bomberHeadingTolerance;
        set => _instance._aircraft_bomberHeadingTolerance = value;
    }
    /// <summary>
    /// Read-only and read straight from the asset on each access, like the Pilot_ values below.
    /// </summary>
    public static float Aircraft_PullTriggerConeAngleTolerance
    {
        get => _instance._data.Aircraft_PullTriggerConeAngleTolerance;
    }
    public static float Aircraft_DroneTurnAngle_degps
    {
        get => _instance._aircraft_droneTurnAngle_degps;
        set => _instance._aircraft_droneTurnAngle_degps = value;
    }
    
    /// <summary>
    /// Pilot values have no backing field, so edits to the asset during play take effect on the
    /// next read.
    /// </summary>
    public static float Pilot_StaminaFloor_Gs
    {
        get => _instance._data.Pilot_StaminaFloor_Gs;
    }
    public static float Pilot_StaminaAccelerant
    {
        get => _instance._data.Pilot_StaminaAccelerant;
    }
    public static float Pilot_StaminaRegainScalar
    {
        get => _instance._data.Pilot_StaminaRegainScalar;
    }
    public static float Pilot_ConsciousnessFloor_Gs
    {
        get => _instance._data.Pilot_ConsciousnessFloor_Gs;
    }
    public static float Pilot_ConsciousnessAccelerant
    {
        get => _instance._data.Pilot_ConsciousnessAccelerant;
    }
    public static float Pilot_ConsciousnessMaxScalar
    {
        get => _instance._data.Pilot_ConsciousnessMaxScalar;
    }
    
    #endregion
    #endregion
}
