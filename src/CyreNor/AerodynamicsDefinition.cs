/*
 * Holds one aircraft's aerodynamic tuning as editor-set curves and constants, and turns a speed
 * ratio plus control inputs into accelerations in g and a roll rate. Drag, lift and yaw are read
 * from curves and scaled by the square of the speed ratio, while thrust is the maximum times
 * throttle. The methods keep no state, so they can be called in any order.
 */
using UnityEngine;

namespace CyreNor
{
    [CreateAssetMenu(fileName = "NewAerodynamicsDefinition", menuName = "Scramble/Aerodynamics Definition")]
    public class AerodynamicsDefinition : ScriptableObject
    {
        [Header("Thrust")]
        public float MaxThrustGs;
        public AnimationCurve ThrustScaleVsSpeed;

        [Header("Drag")]
        public AnimationCurve DragVsElevator_Gs;
        public AnimationCurve DragVsSpeedRatio_Gs;
        public AnimationCurve DragVsRudder_Gs;

        [Header("Lift")]
        public AnimationCurve LiftVsElevator_Gs;
        public AnimationCurve LiftEffVsSpeed;

        [Header("Roll")]
        public AnimationCurve MaxRollRateVsSpeed;
        public AnimationCurve RollScaleVsYaw;

        [Header("Yaw")]
        public float YawGlimitVsLiftGlimit;

        [Header("Aero Angles")]
        public float maxAlpha;
        public float maxNegativeAlpha;
        public float maxBeta;

        [Header("Stall")] // Stall occurs when aero stops functioning, and the plane enters a freefall
        public float StallSpeedRatio; // Speed ratio under which the aircraft will become uncontrollable 
        public ControlInputs ControlInputTimeConstants; // These are the timeConstants for our inputs

        /// <summary>
        /// Net axial g at full thrust with neutral elevator and no rudder: drag uses only the speed
        /// curve plus the elevator curve at zero pitch.
        /// </summary>
        public float LevelAxialGsAtRefSpeed(float speedRatio)
        {
            float dragAxialAtRefSpeed = DragVsSpeedRatio_Gs.Evaluate(speedRatio) + DragVsElevator_Gs.Evaluate(0f);
            float thrustAtRef = MaxThrustGs;

            return thrustAtRef - dragAxialAtRefSpeed * speedRatio * speedRatio;
        }

        public float AxialGs(float speedRatio, ControlInputs inputs)
        {
            float dragAxialG = DragVsElevator_Gs.Evaluate(inputs.Pitch) + DragVsRudder_Gs.Evaluate(inputs.Yaw) + DragVsSpeedRatio_Gs.Evaluate(speedRatio);
            float thrustG = MaxThrustGs * inputs.Throttle;

            ///Axial drag gets scaled by the square of velocity
            return thrustG - dragAxialG * speedRatio * speedRatio;
        }

        public float LiftGs(float speedRatio, ControlInputs inputs)
        {
            return LiftVsElevator_Gs.Evaluate(inputs.Pitch) * speedRatio * speedRatio;
        }

        public float YawGs(float speedRatio, ControlInputs inputs)
        {
            // Yaw is sized from the lift curve at full elevator, not the current pitch; with that
            // lift at 9 g, a ratio of 0.5, yaw input 1 and speed ratio 1, the result is 4.5 g.
            float liftGsAtSpeed = (LiftVsElevator_Gs.Evaluate(1f));
            return YawGlimitVsLiftGlimit * liftGsAtSpeed * inputs.Yaw * speedRatio * speedRatio;
        }

        public float RollRate(float speedRatio, ControlInputs inputs)
        {
            float rateToOutput = MaxRollRateVsSpeed.Evaluate(speedRatio);
            float rollCurveScale = RollScaleVsYaw.Evaluate(Mathf.Abs(inputs.Yaw));
            // When roll and yaw point opposite ways the yaw scale is negated; roll 1, yaw -0.5 and
            // a curve value of 0.2 give a multiplier of 0.8.
            if (Mathf.Sign(inputs.Roll) != Mathf.Sign(inputs.Yaw))
            {
                rollCurveScale *= -1f;
            }

            return rateToOutput * (inputs.Roll * (1f + rollCurveScale));
        }
    }
}
