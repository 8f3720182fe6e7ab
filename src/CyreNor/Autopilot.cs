/*
 * Turns an aircraft's current physics state and a goal (level flight, a heading change, a target
 * to aim at or a point to look at) into roll, pitch, yaw and throttle commands. Most methods make
 * a first guess by dividing an angle error by a per-turn rate from the plane's
 * AutoPilotPersonality. They then refine it by predicting one turn's worth of sim frames with
 * plane.PredictFlightpath and adding the error left at the last predicted frame to the command.
 * PointAtTarget picks between PitchSlipTurn and DirectTurnInputs, and AverageAPLookVector steps
 * the flight model itself with MouselookCommands. The file also declares AircraftData, a
 * serializable record of one aircraft's identity, tallies and side.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace CyreNor
{
    [System.Serializable]
    public struct AircraftData
    {
        public int AirspaceID;
        public string aircraftSerialNo;
        public string squadronID;
        public string sectionID;
        public int kills;
        public int friendlyKills;
        public bool isDestroyed;
        public AirSection section;
        public AirForceType airForce;
        public AirframeType airframeType;
        /// <summary>
        /// Joins the two IDs with no separator, so squadronID "A" and sectionID "1" give "A1".
        /// </summary>
        public string Name { get => squadronID + sectionID; }
    }

    public class Autopilot
    {
        /// <summary>
        /// Rolls the wings level and steers the velocity vector to desiredClimbAngle in degrees,
        /// always at full throttle. The first guess is proportional; up to five refinement passes
        /// then each add the residual error at the last predicted frame to the current command. If
        /// the frame count t is zero, the loop never runs and the first guess is returned as is.
        /// </summary>
        public static ControlInputs AutoLevel(Aircraft plane, float desiredClimbAngle = 0f)
        {
            AircraftPhysicsStates currentPlaneStates = plane._simStates.PhysicsStates;

            // The plane counts as inverted when its body up axis points below the horizon.
            bool isInverted = (currentPlaneStates.Orientation * Vector3.up).y < 0;
            Vector3 planeRight = currentPlaneStates.Orientation * Vector3.right;

            float rollError = -currentPlaneStates.VelocityAngles.Roll;
            float pitchError = desiredClimbAngle - currentPlaneStates.VelocityAngles.Pitch;

            // When inverted, the roll target moves by 180 degrees, and the side is chosen by
            // whether the right wing points up or down.
            if (isInverted)
                rollError -= 180 * Mathf.Sign(planeRight.y);

            float rollRatePerTurn = plane.AutoPilotPersonality.AP_RollRatePerTurn;
            float pitchRatePerTurn = plane.AutoPilotPersonality.AP_PitchRatePerTurn;

            // For example, a velocity roll of 30 degrees with a roll rate of 60 degrees per turn
            // gives rollError -30 and rollInput -0.5. Yaw copies roll so the rudder works with the
            // bank.
            float rollInput = rollError / rollRatePerTurn;
            float yawInput = rollInput;
            // The sign is inverted, so a demand to climb above the current flight path angle gives
            // a negative pitch input in this control convention.
            float pitchInput = -pitchError / pitchRatePerTurn;

            // Only positive pitch is scaled by AP_NoseoverBoost and clamped here. Roll and
            // negative pitch are clamped inside the refinement loop.
            if (pitchInput > 0)
            {
                pitchInput *= plane.AutoPilotPersonality.AP_NoseoverBoost;
                pitchInput = Mathf.Clamp(pitchInput, -1, 1);
            }

            ControlInputs commands_Final = new ControlInputs { Roll = rollInput, Yaw = yawInput, Pitch = pitchInput, Throttle = 1 };

            int t = ScrambleEngineManager.Get_SimFramesPerTurn();

            for (int iterations = 0; iterations < 5 && t > 0; iterations++)
            {
                // The prediction returns t states, and index t - 1 is the state at the end of the
                // turn.
                AircraftPhysicsStates predictedStates_Final = plane.PredictFlightpath(t, commands_Final)[t - 1];

                rollError = -predictedStates_Final.VelocityAngles.Roll;
                float rollInputAdj_iter = rollError / rollRatePerTurn;
                // Corrections add onto the previous command, so each pass moves the command
                // further by whatever error the prediction still shows.
                float rollInput_iter = commands_Final.Roll + rollInputAdj_iter;

                float pitchInputAdj_iter = -(desiredClimbAngle - predictedStates_Final.VelocityAngles.Pitch) / pitchRatePerTurn;
                float pitchInput_iter = commands_Final.Pitch + pitchInputAdj_iter;

                commands_Final.Roll = Mathf.Clamp(rollInput_iter, -1, 1);
                commands_Final.Yaw = rollInput_iter;
                commands_Final.Pitch = Mathf.Clamp(pitchInput_iter, -1, 1);
            }

            return commands_Final;
        }
        /// <summary>
        /// Banks 75 degrees toward the side given by the sign of signedDeltaAzimuth and pulls with
        /// a pitch input that grows with the size of the turn. Pitch is fixed before refinement;
        /// the five passes adjust only roll and yaw from the predicted end state.
        /// </summary>
        public static ControlInputs FlatTurn(Aircraft plane, float signedDeltaAzimuth)
        {
            int t = ScrambleEngineManager.Get_SimFramesPerTurn();
            ControlInputs commands_Final = new ControlInputs();

            AircraftPhysicsStates currentPlaneStates_t0 = plane._simStates.PhysicsStates;
            float bigAngle = Mathf.Abs(signedDeltaAzimuth);

            float bankAngle = 75 * Mathf.Sign(signedDeltaAzimuth);

            float rollError = bankAngle - currentPlaneStates_t0.VelocityAngles.Roll;
            // Wraps the error into -180..180 so the plane rolls the short way. For example, a
            // target of 75 with a current roll of -150 gives 225, which becomes -135.
            rollError = rollError > 180 ? rollError - 360 : rollError < -180 ? rollError + 360 : rollError;

            float absRollError = Mathf.Abs(rollError);

            float rollInput = Mathf.Clamp(rollError / plane.AutoPilotPersonality.AP_RollRatePerTurn, -1, 1);
            float yawInput = rollInput;

            float desiredPitch = 25;
            // The turn size only adds to the pull once the bank is within 90 degrees of its
            // target. For example, a 40 degree turn with a 30 degree roll error adds 40 * 60 / 90
            // = 26.7, so the demand is 51.7 degrees. At a pitch rate of 50, that gives -1.03,
            // which is clamped to -0.9.
            float pitchErrorMod = bigAngle * Mathf.Clamp((90 - absRollError) / 90, 0, 1);

            float pitchInput = Mathf.Clamp(-(desiredPitch + pitchErrorMod) / plane.AutoPilotPersonality.AP_PitchRatePerTurn, -0.9f, 0.9f);

            commands_Final.Roll = rollInput;
            commands_Final.Pitch = pitchInput;
            commands_Final.Yaw = yawInput;
            commands_Final.Throttle = 1f;

            AircraftPhysicsStates[] predictedFlightpath = new AircraftPhysicsStates[t];
            for (int iterations = 5; iterations > 0; iterations--)
            {
                predictedFlightpath = plane.PredictFlightpath(t, commands_Final);
                AircraftPhysicsStates predictedStates_Final = predictedFlightpath[t - 1];

                float fwdClampLimit = 70;
                // Predicted pitch, capped at 70 degrees either way and signed by turn direction,
                // is added to the bank target. For example, a right turn with a predicted pitch of
                // 10 gives a correction of +10 and a bank target of 85.
                float pitchCorrection = Mathf.Clamp(-predictedStates_Final.VelocityAngles.Pitch, -fwdClampLimit, fwdClampLimit) * -Mathf.Sign(signedDeltaAzimuth);
                rollError = bankAngle + pitchCorrection - predictedStates_Final.VelocityAngles.Roll;
                float rollInput_iter = rollError / plane.AutoPilotPersonality.AP_RollRatePerTurn;
                float totalRollInput = Mathf.Clamp(commands_Final.Roll + rollInput_iter, -1, 1);

                commands_Final.Roll = totalRollInput;

                float yawCorrIncrement = pitchCorrection;
                float maximumYawCorrIncrement = 0.5f;
                // Each pass nudges yaw by the same correction divided by 20, capped at 0.5. The 10
                // degree example above gives the full 0.5 step.
                float yawCorrectionValue = Mathf.Clamp(yawCorrIncrement / 20, -maximumYawCorrIncrement, maximumYawCorrIncrement);

                commands_Final.Yaw = Mathf.Clamp(commands_Final.Yaw + yawCorrectionValue, -1, 1);
            }

            return commands_Final;
        }
        /// <summary>
        /// Computes the angles to the lead point for this plane's bullet speed. Under 20 degrees
        /// total, it makes fine corrections with PitchSlipTurn using that same engagement.
        /// Otherwise it uses the bank-and-pull DirectTurnInputs.
        /// </summary>
        public static ControlInputs PointAtTarget(Aircraft plane, AircraftPhysicsStates targetToPointAt)
        {
            AircraftPhysicsStates currentPlaneStates = plane._simStates.PhysicsStates;

            ControlInputs commands = new ControlInputs { Throttle = 1 };

            // First calculate a basic turn
            EngagementDefinition engagementDefinition_Initial = EngagementDefinition.CalculateTargetStates
            (currentPlaneStates.Position, currentPlaneStates.Velocity,
                currentPlaneStates.Orientation, targetToPointAt.Position, targetToPointAt.Velocity, plane.BulletSpeed);

            float _az_totalAngleToIntercept_deg = engagementDefinition_Initial.AnglesToIntercept_Body.Total_deg;

            bool directPitchSlip = _az_totalAngleToIntercept_deg < 20;

            if (directPitchSlip)
            {
                commands = PitchSlipTurn(plane, engagementDefinition_Initial);
            }
            else
            {
                commands = DirectTurnInputs(plane, targetToPointAt);
            }

            return commands;
        }
        /// <summary>
        /// Keeps the roll input at zero and reaches the lead point with yaw for azimuth and pitch
        /// for elevation. Azimuth uses AP_PitchSlip_AzAnglePerTurn instead of the roll rate.
        /// Refinement runs AP_IterationCount times, and a count of zero or less returns the first
        /// guess. Each pass measures the predicted end state against the target position and
        /// velocity stored in the initial engagement, so the target itself is not moved forward.
        /// </summary>
        public static ControlInputs PitchSlipTurn(Aircraft plane, EngagementDefinition engagementDefinition_Initial)
        {
            OrientationErrors errorData = engagementDefinition_Initial.AnglesToIntercept_Body;

            float pitchError_deg = errorData.El_signedDeg;
            float rollError_deg = errorData.Az_signedDeg;

            float pitchRatePerTurn = plane.AutoPilotPersonality.AP_PitchRatePerTurn;
            float rollRatePerTurn_azRate = plane.AutoPilotPersonality.AP_PitchSlip_AzAnglePerTurn;

            float yawInput = rollError_deg / rollRatePerTurn_azRate;
            float pitchInput = -pitchError_deg / pitchRatePerTurn;

            ControlInputs commands_Final = new ControlInputs
            {
                Roll = 0,
                Pitch = Mathf.Clamp(pitchInput, -1, 1),
                Yaw = Mathf.Clamp(yawInput, -1, 1),
                Throttle = 1
            };

            int t = ScrambleEngineManager.Get_SimFramesPerTurn();

            AircraftPhysicsStates[] predictedFlightpath = plane.PredictFlightpath(t, commands_Final);
            AircraftPhysicsStates predictedStates_Final = predictedFlightpath[t - 1];

            for (int iterations = plane.AutoPilotPersonality.AP_IterationCount; iterations > 0; iterations--)
            {
                // The predicted error is measured with the aerodynamic quaternion instead of the
                // body orientation used for the initial engagement.
                OrientationErrors errorData_Pred = EngagementDefinition.CalculateTargetStates
                    (predictedStates_Final.Position,
                    predictedStates_Final.Velocity,
                    predictedStates_Final.AerodynamicQuaternion,
                    engagementDefinition_Initial.TargetPosition,
                    engagementDefinition_Initial.TargetVelocity,
                    plane.BulletSpeed)
                    .AnglesToIntercept_Body;

                float rollInputAdj_iter = errorData_Pred.Az_signedDeg / rollRatePerTurn_azRate;
                float pitchInputAdj_iter = -errorData_Pred.El_signedDeg / pitchRatePerTurn;

                float yawInput_iter = commands_Final.Yaw + rollInputAdj_iter;
                float pitchInput_iter = commands_Final.Pitch + pitchInputAdj_iter;

                commands_Final.Yaw = Mathf.Clamp(yawInput_iter, -1, 1);
                commands_Final.Pitch = Mathf.Clamp(pitchInput_iter, -1, 1);

                predictedFlightpath = plane.PredictFlightpath(t, commands_Final);
                predictedStates_Final = predictedFlightpath[t - 1];
            }

            return commands_Final;
        }
        /// <summary>
        /// Banks so the lead point lies in the plane's lift plane (RollToTotal_deg) and pulls by
        /// the total angle to it. It then adds a correction for how far the new command differs
        /// from the command already applied, and refines over five predicted passes that adjust
        /// roll from the roll angle and pitch from elevation alone.
        /// </summary>
        public static ControlInputs DirectTurnInputs(Aircraft plane, AircraftPhysicsStates targetStatesFinalFrame)
        {
            AircraftPhysicsStates currentPlaneStates = plane._simStates.PhysicsStates;
            AutoPilotTuning apTuning = plane.AutoPilotPersonality;

            ControlInputs commands_Final = new ControlInputs { Throttle = 1 };

            float pitchInput = 0;
            float rollInput = 0;
            float yawInput = 0;

            EngagementDefinition engagementDefinition = EngagementDefinition.CalculateTargetStates
            (currentPlaneStates.Position, currentPlaneStates.Velocity,
            currentPlaneStates.Orientation, targetStatesFinalFrame.Position, targetStatesFinalFrame.Velocity, plane.BulletSpeed);


            float _az_RollToIntercept_deg = engagementDefinition.AnglesToIntercept_Body.RollToTotal_deg;
            float _az_totalAngleToIntercept_deg = engagementDefinition.AnglesToIntercept_Body.Total_deg;
            float _az_angleToInterceptPlaneEl = engagementDefinition.AnglesToIntercept_Body.El_signedDeg;

            float _az_pos_totalAngleToIntercept_deg = _az_totalAngleToIntercept_deg;

            bool isBehind = _az_angleToInterceptPlaneEl < 0;

            // When the lead point is below the plane's pitch plane, the total angle is negated so
            // the pitch input changes sign. For example, a total of 60 degrees with a pitch rate
            // of 30 gives +2, which is boosted and then clamped to 1.
            if (isBehind) _az_pos_totalAngleToIntercept_deg = -_az_totalAngleToIntercept_deg;

            rollInput = _az_RollToIntercept_deg / apTuning.AP_RollRatePerTurn;
            yawInput = rollInput;
            pitchInput = -_az_pos_totalAngleToIntercept_deg / apTuning.AP_PitchRatePerTurn;

            // Nosedive damper, boosts positive pitch input.
            if (pitchInput > 0)
                pitchInput *= apTuning.AP_NoseoverBoost;

            // Pitch is allowed to reach 1 on the positive side but only -AP_PitchClamp on the
            // negative side, both here and in every refinement pass.
            pitchInput = Mathf.Clamp(pitchInput, -apTuning.AP_PitchClamp, 1);

            rollInput = Mathf.Clamp(rollInput, -1, 1);
            yawInput = Mathf.Clamp(yawInput, -1, 1);

            commands_Final.Yaw = yawInput;
            commands_Final.Roll = rollInput;
            commands_Final.Pitch = pitchInput;

            // Calculate deltas from the current command states and add them to the command inputs for compensation
            ControlInputs commandDeltas = commands_Final - currentPlaneStates.ControlInputCommands;
            // The change from the current command is scaled and added again. For example, with a
            // factor of 0.5, a roll moving from 0.2 to 0.6 becomes 0.6 + 0.2 = 0.8 before
            // ClampedValues.
            ControlInputs compensationFactor = commandDeltas.Scale(plane.AutoPilotPersonality.AP_Delta_CompensationFactor);
            commands_Final = (commands_Final + compensationFactor).ClampedValues();

            int t = ScrambleEngineManager.Get_SimFramesPerTurn();
            AircraftPhysicsStates[] predictedFlightpath = new AircraftPhysicsStates[t];

            // Predict the future states with the current commands and iterate to improve the flightpath
            int iterations = 5;
            while (iterations > 0)
            {
                predictedFlightpath = plane.PredictFlightpath(t, commands_Final);
                AircraftPhysicsStates predictedStates_Final = predictedFlightpath[t - 1];

                EngagementDefinition engagementDefinition_Pred = EngagementDefinition.CalculateTargetStates
                    (predictedStates_Final.Position, predictedStates_Final.Velocity, predictedStates_Final.Orientation,
                    targetStatesFinalFrame.Position, targetStatesFinalFrame.Velocity, plane.BulletSpeed);

                _az_RollToIntercept_deg = engagementDefinition_Pred.AnglesToIntercept_Body.RollToTotal_deg;
                _az_angleToInterceptPlaneEl = engagementDefinition_Pred.AnglesToIntercept_Body.El_signedDeg;

                // A needed roll beyond 110 degrees is folded by 180, so 150 becomes -30. The plane
                // then rolls the shorter way and puts the target on the other side of the lift
                // plane.
                if (Mathf.Abs(_az_RollToIntercept_deg) > 110)
                {
                    _az_RollToIntercept_deg = (_az_RollToIntercept_deg > 0) ? _az_RollToIntercept_deg - 180 : _az_RollToIntercept_deg + 180;
                }

                float rollInputAdj_iter = _az_RollToIntercept_deg / plane.AutoPilotPersonality.AP_RollRatePerTurn;

                float pitchInputAdj_iter = -_az_angleToInterceptPlaneEl / plane.AutoPilotPersonality.AP_PitchRatePerTurn;

                float rollInput_iter = commands_Final.Roll + rollInputAdj_iter;
                float pitchInput_iter = commands_Final.Pitch + pitchInputAdj_iter;

                commands_Final.Roll = Mathf.Clamp(rollInput_iter, -1, 1);

                commands_Final.Pitch = Mathf.Clamp(pitchInput_iter, -apTuning.AP_PitchClamp, 1);

                // Yaw follows the roll sum from before clamping and is clamped on its own.
                float yawInput_iter = rollInput_iter;
                commands_Final.Yaw = Mathf.Clamp(yawInput_iter, -1, 1);

                iterations--;
            }

            return commands_Final;
        }
        /// <summary>
        /// Works only from an orientation and the given rates, with no prediction. Pitch is the
        /// climb angle of the forward axis, for example forward.y 0.5 gives 30 degrees. Bank is
        /// measured against a level right-wing reference. Pitch is commanded only while the bank
        /// error is under 90 degrees; otherwise it stays 0. Roll is left unclamped and yaw keeps
        /// its default.
        /// </summary>
        public static ControlInputs PitchBankAngleHold(Quaternion initialOrientation, float desiredPitchAngle, float desiredBankAngle_posRight, float rollRatePerTurn, float pitchRatePerTurn)
        {
            Vector3 forward = initialOrientation * Vector3.forward;

            // Calculate pitch angle
            float pitchAngle = Mathf.Asin(forward.y) * Mathf.Rad2Deg;

            // Up crossed with forward is horizontal and at right angles to forward. For forward
            // (0,0,1) it is (1,0,0), which is the right wing of a level plane.
            Vector3 vectorA = Vector3.Cross(Vector3.up, forward);
            Vector3 vectorB = initialOrientation * Vector3.right;

            // Signed bank angle around the plane's forward axis
            float bankAngle_posRight = Vector3.SignedAngle(vectorA, vectorB, -forward);

            float bankErrorToCorrect_deg = desiredBankAngle_posRight - bankAngle_posRight;

            float rollInput = bankErrorToCorrect_deg / rollRatePerTurn;

            float pitchErrorToCorrect_deg = desiredPitchAngle - pitchAngle;
            float pitchInput = 0;

            if (Mathf.Abs(bankErrorToCorrect_deg) < 90)
            {
                pitchInput = Mathf.Clamp(-pitchErrorToCorrect_deg / pitchRatePerTurn, -1, 1);
            }

            ControlInputs commands = new ControlInputs { Throttle = 1, Pitch = pitchInput, Roll = rollInput };

            return commands;
        }
        /// <summary>
        /// A proportional controller with no prediction, aiming the plane at a world point. Each
        /// angle error is divided by its "error for max gain", so an error equal to that value
        /// gives full deflection. For example, a gain value of 20 and a 10 degree pitch error give
        /// 0.5. Pitch and yaw are measured from the velocity vector, not the nose.
        /// </summary>
        public static ControlInputs MouselookCommands(AircraftPhysicsStates planeStates, AutoPilotTuning apTuning, Vector3 targetPosition)
        {
            ControlInputs commands = new ControlInputs();
            commands.AllowAutopilotControl = true;
            commands.Throttle = 1;

            Vector3 targetNormalWorld = targetPosition - planeStates.Position;

            Vector3 rightWorld = planeStates.Right();
            Vector3 backWorld = planeStates.Back();

            Vector3 aimAxis = Vector3.Cross(targetNormalWorld, planeStates.Forward());
            // The cross product is normal to the plane holding the nose and the target. Its signed
            // angle from the right wing, about the back axis, is the roll that would put the
            // target in the pitch plane.
            float aimAngleR = Vector3.SignedAngle(rightWorld, aimAxis, backWorld);

            float rollInput = Mathf.Clamp(aimAngleR / apTuning.AP_Chasing_RollErrorForMaxGain, -1, 1);

            float pitchAngleError = Vector3.SignedAngle(planeStates.Velocity, targetNormalWorld, rightWorld);
            float pitchInput = Mathf.Clamp(pitchAngleError / apTuning.AP_Chasing_PitchErrorForMaxGain, -1, 1);

            float yawAngleError = Vector3.SignedAngle(planeStates.Velocity, targetNormalWorld, planeStates.Up());
            float yawInput = Mathf.Clamp(yawAngleError / apTuning.AP_Chasing_YawErrorForMaxGain, -1, 1);

            commands.Roll = rollInput;
            commands.Pitch = pitchInput;
            commands.Yaw = yawInput;

            return commands;
        }
        /// <summary>
        /// Flies t frames forward on a copy of the current state, calling MouselookCommands each
        /// frame and integrating with FlightModel. The damage modifier is read once and used for
        /// every frame. Each frame's command is weighted by (t - iters) *
        /// AP_AverageLivePilot_SmoothingFactor / t, so earlier frames count more. The sum is
        /// divided by t.
        /// </summary>
        public static ControlInputs AverageAPLookVector(Aircraft plane, Vector3 targetPoint)
        {
            int t = ScrambleEngineManager.Get_SimFramesPerTurn();
            AircraftPhysicsStates[] predictedFlightpath = new AircraftPhysicsStates[t];
            float physicsTimestep = FlightModel.GetPhysicsTimestep();
            AircraftPhysicsStates planeState_Current = plane._simStates.PhysicsStates;

            DamageModification totalDamageMod = plane.CumulativeDamageModification();

            float pitchClamped = 0;
            float rollClamped = 0;
            float headingClamped = 0;

            AutoPilotTuning apTuning = plane.AutoPilotPersonality;

            for (int iters = 0; iters < t; iters++)
            {
                ControlInputs commands = Autopilot.MouselookCommands(planeState_Current, plane.AutoPilotPersonality, targetPoint);

                // Use plane states and advance calculations
                AircraftStateDerivatives derivatives = FlightModel.CalculateDerivatives(plane.AircraftDefinition().AeroDefinition,
                        planeState_Current, commands, physicsTimestep, totalDamageMod, plane.MyPerformanceMods());

                AircraftPhysicsStates planeState_New = FlightModel.IntegrateAircraftStates(planeState_Current, derivatives, physicsTimestep);

                predictedFlightpath[iters] = planeState_New;
                planeState_Current = planeState_New;

                // For example, with t = 4 and a smoothing factor of 2, the weights are 2, 1.5, 1
                // and 0.5. A constant command c then comes out as 5c / 4 = 1.25c, so the result is
                // not a normalised average.
                float weight = ((float)(t - iters)) / ((float)t / apTuning.AP_AverageLivePilot_SmoothingFactor);

                pitchClamped += commands.Pitch * weight;
                rollClamped += commands.Roll * weight;
                headingClamped += commands.Yaw * weight;
            }

            ControlInputs commandsSmoothed = new ControlInputs { Throttle = 1, Pitch = pitchClamped / t, Roll = rollClamped / t, Yaw = headingClamped / t };

            return commandsSmoothed;
        }
    }


}
