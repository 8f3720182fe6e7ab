/*
 * Stores a set of serialized numbers and animation curves as a project asset, for other code to
 * read as autopilot settings. Nothing in this class reads or checks the values, so what each one
 * does depends entirely on the code that consumes the asset.
 */
using UnityEngine;

/// <summary>
/// Adds a Create menu entry under Scramble that makes a new asset of this type, with
/// AutoPilotTuning as its default file name.
/// </summary>
[CreateAssetMenu(fileName = "AutoPilotTuning", menuName = "Scramble/Auto Pilot Tuning")]
public class AutoPilotTuning : ScriptableObject
{
    public float AP_RollRatePerTurn = 180f;
    public float AP_PitchRatePerTurn = 90f;
    public float AP_PitchClamp = 0.9f;

    public float AP_AzErrorToRoll = 15f;

    public float AP_NoseOverPitchThreshold = -15f;

    public float AP_MaxRollErrorToAllowPitch = 60f;

    public float AP_RollErrorForYawBoost = 90f;

    public float AP_Delta_CompensationFactor = 0.5f;

    /// <summary>
    /// This is an int rather than a float, so it can only hold whole counts.
    /// </summary>
    public int AP_IterationCount = 3;

    public float AP_MaxFireRange = 500f;

    public float AP_MaxAimpointAngleError = 4f;

    public int AP_FiringSolutionTurnSubdivisions = 10;

    public float AP_NoseoverBoost = 6f;

    public float AP_OceanImpactHeight = 100f;

    public float AP_OceanImpactPrediction_s = 6f;

    public float AP_MinManeuverSpeedRatio = 0.4f;

    public float AP_CloseRangeDistance = 600.0f;

    public float AP_TargetingConeHalfAngle = 15.0f;

    public float AP_ChasingVelocityDotThreshold = 0.5f;

    public float AP_Chasing_RollErrorForMaxGain = 15f;
    public float AP_Chasing_PitchErrorForMaxGain = 15f;
    public float AP_Chasing_YawErrorForMaxGain = 10f;

    /// <summary>
    /// Curves are edited in the inspector, and their keys are saved with the asset.
    /// </summary>
    public AnimationCurve AP_Chasing_SmallAngleScalar;

    public float AP_AverageLivePilot_SmoothingFactor = 3.0f;

    public float AP_PitchSlip_AzAnglePerTurn = 20.0f;

    public AnimationCurve ClimbToPitch;
    public AnimationCurve TurnToRoll;
    public AnimationCurve TurnToYaw;
}
