/*
 * Asset holding the designer-edited values that GameplayParameters copies in Start or reads live;
 * the initialisers are only the values a newly created asset starts with.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "NewGameplayParameters", menuName = "Scramble/Gameplay Parameters")]
public class GameplayParametersData : ScriptableObject
{
    /// <summary>
    /// Reaches the flight model through GameplayParameters.Gravity_mps.
    /// </summary>
    public float Gravity = 9.81f;
    /// <summary>
    /// Seconds per physics step; 0.02 gives 50 steps per simulated second.
    /// </summary>
    public float SimulationTimestep = 0.02f;

    [Header("Projectiles and Damage")]
    public float Damage_ComponentSphereScale = 3f;
    public float Damage_DistanceForMaxSphereScale = 300f;
    public AnimationCurve Damage_SphereScaleBuffVsDistance;
    public bool Damage_UseCurveForSphereBuffs;
    public float Damage_BulletHalflifeDistance = 500f;
    /// <summary>
    /// This and Damage_KillEnginesOnAircraftDeath are not copied by SetParametersViaDataObject.
    /// </summary>
    public float Damage_WaterImpactHeight;
    public bool Damage_KillEnginesOnAircraftDeath = true;
    public bool Damage_AllowFriendlyFire = true;

    [Header("FX")]
    public float ImpactFxCooldown_s = 0.2f;
    public float FlightPathMarkerScale = 1f;
    [Header("Ghosts")]
    public float Ghost_GunsightAimRange = 500f;

    [Header("UI")]
    public float EndPlanningLockoutTime = 2f;
    /// <summary>
    /// Read live through GameplayParameters.ScrubButtonHoldTime rather than copied.
    /// </summary>
    public float ScrubWithButtonsTimer = 0.25f;
    public float PhaseTransitionMessageTime = 0.75f;
    public bool UI_RenderStateTextOnPlanes = true;
    public float UI_ConsciousnessWarningRatio = 0.5f;
    [Header("Controls & Assists")]
    public bool TurnClimbAssist_Enable = true;
    public bool CameraRelativeControl_Enable = false;
    public bool InvertPitchControls_Enable = false;
    public bool PilotChaseTail_Enable = false;

    [Header("Aircraft")]
    public float Aircraft_BomberAirspeedRatio = 0.6f;
    public float Aircraft_BomberHeadingTolerance = 15f;
    public float Aircraft_PullTriggerConeAngleTolerance = 65f;
    public float Aircraft_DroneTurnAngle_degps = 5f;

    /// <summary>
    /// The pilot values are read live, so editing them during play takes effect at once.
    /// </summary>
    [Header("Pilot Defaults")]
    public float Pilot_StaminaFloor_Gs = 4f;
    public float Pilot_StaminaAccelerant = .01f;
    public float Pilot_StaminaRegainScalar = 0.1f;
    public float Pilot_ConsciousnessFloor_Gs = 3f;
    public float Pilot_ConsciousnessAccelerant = 0.1f;
    public float Pilot_ConsciousnessMaxScalar = 2f;



}
