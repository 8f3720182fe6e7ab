/*
 * A fixed-step flight simulation for game aircraft, with helpers for debris, bailed pilots and gun
 * aiming. FlightModel is a singleton component that holds tuning values, and its static methods
 * read them. Each step, CalculateDerivatives turns the current state, commanded controls, damage
 * and performance mods into accelerations, roll rate and target alpha/beta.
 * IntegrateAircraftStates then applies those to produce the next state, so the two must be called
 * in that order and the returned state fed back in. All aerodynamic terms scale with airspeed
 * divided by GameplayReferenceSpeed, and force terms are computed in G's before conversion to
 * m/s².
 */
using System;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Unity component used as a singleton. The static physics methods read its fields, so the
    /// tuning lives on whichever instance won in Awake or was created by Instance().
    /// </summary>
    public class FlightModel : MonoBehaviour 
    {
        /// <summary>
        /// Set by Awake or Instance(). Several static methods read this field directly instead of
        /// calling Instance(), so a FlightModel must already exist before they run.
        /// </summary>
        public static FlightModel _instance;

        // Debug Features
        public bool UseLegacyStamina;
        /// <summary>
        /// When true, IntegrateAircraftStates discards the roll rate, so the aircraft never rotates
        /// about its own forward axis.
        /// </summary>
        public bool NullRoll;
        public AnimationCurve StallRatioVsSpd;
        public float StallDragBoostCoeff;
        public float StallLiftKillCoeff;
        /// <summary>
        /// Gates the whole stall block in CalculateDerivatives. When false, the stall ratio, extra
        /// drag and lift reduction all stay 0.
        /// </summary>
        public bool AllowStalling;
        /// <summary>
        /// Read only when AllowStalling is true. It supplies the stall curve and both stall
        /// coefficients used in CalculateDerivatives.
        /// </summary>
        public StallDefinition StallParameters;
        public bool ApplyLiftEfficiencyToDrag;

        [SerializeField]
        public float Gravity = 9.81f;
        [SerializeField]
        public float PhysicsTimestep = 0.02f;
        [SerializeField]
        public float GameplayReferenceSpeed = 134f; // 300mph
        [SerializeField]
        public float IndicatedReferenceSpeed = 134f; // 300mph
        [SerializeField]
        public bool EmployControlInputLag = true;
        [SerializeField]
        public bool ManualFiring = true;
        [SerializeField]
        public float DamageScalePerSecond = 0.3f;
        [SerializeField]
        public float MinDamageScale = 0.2f;
        [SerializeField]
        public bool ImplementDamage = true;
        [SerializeField]
        public float MasterDragScale = 1f;

        /// <summary>
        /// Compared against the speed ratio. A ratio below this counts as low airspeed for the
        /// thrust boost.
        /// </summary>
        public float LowAirspeedThreshold = 0.4f;
        /// <summary>
        /// A speed ratio above this counts as high airspeed. The high-speed boost is only
        /// considered when the low-speed boost did not apply.
        /// </summary>
        public float HighAirspeedThreshold = 0.9f;
        /// <summary>
        /// Degrees, compared against the pitch of VelocityAngles. The velocity vector must point
        /// more steeply down than this to count as diving.
        /// </summary>
        public float DiveElevationThreshold = -70f;
        public float LowAirspeedThrustBoost = 1.5f;
        public float HighAirspeedThrustBoost = 1.2f;
        /// <summary>
        /// Multiplies only the elevator-induced drag while diving. Parasite and yaw drag are left
        /// unchanged.
        /// </summary>
        public float DiveDragCoefficient = 0.85f;

        public static float GetPhysicsTimestep ()
        {
            // Reads _instance directly, so calling this before any FlightModel exists fails
            // instead of creating one.
            return _instance.PhysicsTimestep;
        }

        public static FlightModel Instance()
        {
            // Lazily creates a GameObject carrying the component, so callers of Instance() never
            // receive null.
            if (_instance == null)
            {
                GameObject newGo = new GameObject("FlightModel Singleton");
                _instance = newGo.AddComponent<FlightModel>();
            }
            return _instance;
        }

        private void Awake()
        {
            // The first instance to wake keeps the static slot. Later duplicates destroy their
            // entire GameObject, not just this component.
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // Physics Thinking
        public static int PhysicsFramesForTime(float deltaTime)
        {
            // Floors the quotient, so leftover time is dropped. For example, 0.05 s with a 0.02 s
            // step gives 2.5, which floors to 2 frames.
            return Mathf.FloorToInt(deltaTime / _instance.PhysicsTimestep);
        }

        /// <summary>
        /// Pure function of its inputs plus the singleton's tuning. It builds each force in G's in
        /// world space, sums them with a 1 G gravity vector, and returns the total scaled to m/s².
        /// The returned struct also carries each component re-expressed in the body frame, the
        /// lagged control inputs for the next state, a roll rate in degrees per second, and target
        /// alpha and beta. Depending on the flags, it reads the damage mods and the stall or thrust
        /// tuning.
        /// </summary>
        public static AircraftStateDerivatives CalculateDerivatives(AerodynamicsDefinition aeroDef, AircraftPhysicsStates initialStates, ControlInputs commandedControls, float deltaTime, DamageModification damageBuffs, AircraftPerformanceMods performanceMods)
        {
            var thrustDamageMod = 1f;
            var elevatorDamageMod = 1f;
            var rudderDamageMod = 1f;
            var ailerongDamageMod = 1f;

            // Each reduction removes a fraction of authority. A ThrustRatioReduction of 0.25
            // leaves 0.75 of full thrust.
            if (_instance.ImplementDamage)
            {
                thrustDamageMod = 1f - damageBuffs.ThrustRatioReduction;
                elevatorDamageMod = 1f - damageBuffs.ElevatorRatioReduction;
                rudderDamageMod = 1f - damageBuffs.RudderRatioReduction;
                ailerongDamageMod = 1f - damageBuffs.AileronRatioReduction;
            }

            var derivatives = new AircraftStateDerivatives();

            // First-order lag toward the commanded values, using per-axis time constants. When lag
            // is disabled, the result is replaced on the next line.
            var intergatedControlInputs = initialStates.ControlInputStates.Integrate(aeroDef.ControlInputTimeConstants, commandedControls, deltaTime);
            if (!_instance.EmployControlInputLag)
            {
                intergatedControlInputs = commandedControls;
            }

            // Just pass fire guns through
            intergatedControlInputs.FireGuns = commandedControls.FireGuns;
            intergatedControlInputs.AllowAutopilotControl = commandedControls.AllowAutopilotControl;
            // Stored on the derivatives so that IntegrateAircraftStates can write it as the next
            // state's ControlInputStates, closing the lag loop.
            derivatives.IntegratedInputs = intergatedControlInputs;    

            // Invert Joystick/Elevator input
            var elevatorDelta = -intergatedControlInputs.Pitch;
            var rudderDelta = intergatedControlInputs.Yaw;
            var aileronDelta = intergatedControlInputs.Roll;


            // The bias is added after damage scaling, so it still acts at full damage. For
            // example, elevator 0.5 with a 0.4 reduction and a 0.1 bias gives 0.1 + 0.5 × 0.6 =
            // 0.4.
            var pitchInputAppliedToControl = damageBuffs.PitchBias + elevatorDelta * elevatorDamageMod;
            var yawInputAppliedToControl = damageBuffs.YawBias + rudderDelta * rudderDamageMod;
            var rollInputAppliedToControl = damageBuffs.RollBias + aileronDelta * ailerongDamageMod;


            // Unit vector in G's. It is added to the force sum as exactly 1 G downward.
            var gravityVector = Vector3.down;

            // Calculate stall state
            var currentAirspeed = initialStates.Airspeed;
            // Speed ratio used to index every curve. A NaN ratio is forced to 0 so the curve
            // lookups stay finite.
            var spdRatio = AirspeedRatio(currentAirspeed);
            if (float.IsNaN(spdRatio))
            {
                spdRatio = 0;
            }

            // Square of the speed ratio. At 67 m/s with a 134 m/s reference, the ratio is 0.5 and
            // the coefficient is 0.25, so forces scale to a quarter.
            var spdCoefficient = AirspeedCoefficient(currentAirspeed);


            var lowAirSpeed = spdRatio < _instance.LowAirspeedThreshold;
            var highAirspeed = spdRatio > _instance.HighAirspeedThreshold;
            // Pitch of the velocity vector from the previous state, in degrees.
            var diving = initialStates.VelocityAngles.Pitch < _instance.DiveElevationThreshold;

            var stallRatio = 0f;
            var extraDrag = 0f;
            var liftKiller = 0f;
            if (_instance.AllowStalling)
            {
                var stallDef = _instance.StallParameters;
                // Only the positive part of the applied elevator contributes, so nose-down input
                // never stalls. With a curve value of 0.8 and elevator 0.5, the stall ratio is
                // 0.4, and drag grows by a factor of 1 + StallDragBoostCoeff × 0.4.
                stallRatio = stallDef.StallRatioVsSpd.Evaluate(spdRatio) * Mathf.Clamp(pitchInputAppliedToControl, 0, 1); // Don't stall when pointed down
                extraDrag = stallDef.StallDragBoostCoeff * stallRatio;
                liftKiller = stallDef.StallLiftKillCoeff * stallRatio;
            }

            // Exposed so other systems can read the stall intensity. It is 0 when stalling is off
            // or the elevator is not positive.
            derivatives.StallEffectCoefficient = stallRatio;

            // Calculate lift
            var elevatorEfficiency = 1f;
            // The initial 1 is always overwritten by the curve value at the current speed ratio.
            elevatorEfficiency = aeroDef.LiftEffVsSpeed.Evaluate(spdRatio);

            // Lift in G's: curve value at the applied elevator, reduced by the stall, scaled by
            // speed squared and elevator efficiency. A curve value of 6 with coefficient 0.25,
            // efficiency 1 and no stall gives 1.5 G.
            var liftMagnitude = aeroDef.LiftVsElevator_Gs.Evaluate(pitchInputAppliedToControl) * (1f - liftKiller) * spdCoefficient * elevatorEfficiency;
            // Lift acts along the body up axis, not perpendicular to the velocity.
            var forceLift = initialStates.Orientation * Vector3.up * liftMagnitude;

            // Drag is taken along the body's backward axis instead of opposite the velocity. All
            // drag terms below reuse this direction.
            Vector3 forwardVectorForDrag = initialStates.Orientation * Vector3.back * _instance.MasterDragScale;

            // Calculate drag 
            var dragMagnitude = aeroDef.DragVsElevator_Gs.Evaluate(pitchInputAppliedToControl) * (1f  + extraDrag) * spdCoefficient;

            // Both operands are bools, so & simply requires both conditions.
            if (diving & performanceMods.DiveDragFactor)
            {
                dragMagnitude *= _instance.DiveDragCoefficient;
            }

            var forceElevatorDrag = dragMagnitude * forwardVectorForDrag;
            // Speed-dependent drag present whatever the control input. It is indexed by speed
            // ratio and scaled by the speed coefficient.
            var forceParasiteDrag = aeroDef.DragVsSpeedRatio_Gs.Evaluate(spdRatio) * spdCoefficient * forwardVectorForDrag;

            // Calculate yaw force
            var forceYawDrag = aeroDef.DragVsRudder_Gs.Evaluate(yawInputAppliedToControl) * spdCoefficient * forwardVectorForDrag;

            // Lift at full positive elevator at this speed. This sets the scale that the yaw G
            // limit is a fraction of. A curve value of 6 with coefficient 1 and a
            // YawGlimitVsLiftGlimit of 0.2 gives 1.2 G of side force per unit of yaw.
            float liftToGScope = aeroDef.LiftVsElevator_Gs.Evaluate(1f) * spdCoefficient;
            float gToLiftScope = aeroDef.YawGlimitVsLiftGlimit * liftToGScope;

            float gYaw = yawInputAppliedToControl * gToLiftScope;
            // Side force along the body right axis, proportional to the applied yaw.
            Vector3 forceYaw = initialStates.Right() * gYaw;


            float maxRollRateAirspeedRatioScaled = aeroDef.MaxRollRateVsSpeed.Evaluate(spdRatio);
            // Bonus or penalty on roll rate, looked up by the yaw magnitude.
            float rollRateFactorDueToAngle = aeroDef.RollScaleVsYaw.Evaluate(Mathf.Abs(yawInputAppliedToControl));

            // Mathf.Sign returns 1 for 0, so a zero input counts as positive here. When roll and
            // yaw oppose, the factor becomes a penalty.
            if (Mathf.Sign(rollInputAppliedToControl) != Mathf.Sign(yawInputAppliedToControl))
            {
                rollRateFactorDueToAngle *= -1;
            }

            // With a factor of 0.3, roll 1 with yaw +0.5 gives 1.3 × max rate, and roll 1 with yaw
            // -0.5 gives 0.7 × max rate.
            var finalRollRate = maxRollRateAirspeedRatioScaled * (rollInputAppliedToControl * (1f + rollRateFactorDueToAngle));

      
            float thrustScaledToAirspeed = aeroDef.ThrustScaleVsSpeed.Evaluate(spdRatio);
            // Uses the commanded throttle, not the lagged one, so thrust responds within the same
            // step even when input lag is on.
            float thrustMagnitude = aeroDef.MaxThrustGs * commandedControls.Throttle * thrustScaledToAirspeed;


            // The low-speed boost takes priority. At most one boost multiplies thrust in a given
            // step.
            if (performanceMods.LowSpeedThrustBoost && lowAirSpeed)
            {
                thrustMagnitude *= _instance.LowAirspeedThrustBoost;
            }
            else if (performanceMods.HighSpeedThrustBoost && highAirspeed)
            {
                thrustMagnitude *= _instance.HighAirspeedThrustBoost;
            }

            // calculating thrust force (entirely based on throttle)
            var thrustForce = initialStates.Orientation * Vector3.forward * thrustMagnitude * thrustDamageMod;
            
            // combining forces
            var totalForce = forceLift + forceElevatorDrag + forceYaw + forceYawDrag + thrustForce + gravityVector + forceParasiteDrag; // Finding Total Forces on Plane

            // calculating how the total force is felt (does not include gravity)
            var feltForce = totalForce - gravityVector;

            // Sum of the three drag terms, kept only for the body-frame readout.
            var dragForce = forceElevatorDrag + forceYawDrag + forceParasiteDrag;


            // Inverse orientation rotates each world-space term into the body frame. These
            // readouts are in G's, while Acceleration below is in m/s².
            var q = Quaternion.Inverse(initialStates.Orientation);
            derivatives.liftGs = q * forceLift ;
            derivatives.pitchDragGs = q * forceElevatorDrag;
            derivatives.yawDragGs = q * forceYawDrag;
            derivatives.yawGs = q * forceYaw;
            derivatives.thrustGs = q * thrustForce;
            derivatives.gravityGs = q * gravityVector;
            derivatives.parasiteGs = q * forceParasiteDrag;
            derivatives.totalGs = q * totalForce;
            derivatives.feltGs = q * feltForce;
            derivatives.dragSumGs = q * dragForce;

            // Total world acceleration, including gravity, in m/s².
            derivatives.Acceleration = totalForce * _instance.Gravity; // NOTE- forces are in G's
            derivatives.RollRate = finalRollRate;


            // A separate limit is used for negative elevator. With a maxAlpha of 12 and elevator
            // 0.5, alpha is 6. A negative input gives maxNegativeAlpha × input instead.
            var alphaCoefficient = aeroDef.maxAlpha;
            if (pitchInputAppliedToControl < 0)
            {
                alphaCoefficient = aeroDef.maxNegativeAlpha;
            }

            derivatives.Alpha = alphaCoefficient * pitchInputAppliedToControl;
            // Sideslip is linear in the applied yaw, with a single limit for both directions.
            derivatives.Beta = aeroDef.maxBeta * yawInputAppliedToControl;

            return derivatives;
        }

        public static float IndicatedAirspeed(float physicsSpeed)
        {
            // Physics speed is converted through the ratio. For example, 67 m/s with a 134 m/s
            // reference gives 0.5 × IndicatedReferenceSpeed.
            float speedRatio = AirspeedRatio(physicsSpeed);
            return speedRatio * Instance().IndicatedReferenceSpeed;
        }

        public static float IndicatedToPhysicsAirspeed(float indicatedAirspeed_mps)
        {
            // Inverse of IndicatedAirspeed: indicated × GameplayReferenceSpeed /
            // IndicatedReferenceSpeed.
            var ratio = Instance().GameplayReferenceSpeed / Instance().IndicatedReferenceSpeed;
            return indicatedAirspeed_mps * ratio;
        }

        public static float AirspeedCoefficient(float airspeed)
        {
            // Squaring makes forces grow with speed squared and discards the sign of the airspeed.
            var speedCoefficient = airspeed / Instance().GameplayReferenceSpeed;
            return speedCoefficient * speedCoefficient;
        }

        public static float AirspeedRatio(float airspeed)
        {
            // Linear ratio used to index the aerodynamic curves. It equals 1 at
            // GameplayReferenceSpeed.
            return airspeed / Instance().GameplayReferenceSpeed;
        }

        public static float RatioToAirspeed(float ratio)
        {
            // Inverse of AirspeedRatio.
            return Instance().GameplayReferenceSpeed * ratio;
        }

        public static AircraftPhysicsStates IntegrateAircraftStates(AircraftPhysicsStates initialStates, 
                                                                    AircraftStateDerivatives derivatives, float deltaTime)
        {
            // A new state is built rather than copied. Any field not assigned below, such as
            // RollAngle, stays at its default value.
            var newStates = new AircraftPhysicsStates();
            newStates.StateDerivatives = derivatives;

            newStates.Time = initialStates.Time + deltaTime;

            // Simple Euler Integration
            // Integrate Velocity
            var halfStepTime = deltaTime / 2;
            // Velocity advances by a full explicit Euler step. The half-step velocity is used only
            // for the position update.
            var halfStepAcceleration = derivatives.Acceleration * halfStepTime;
            var halfStepVelocity = initialStates.Velocity + halfStepAcceleration;

            var acceleration = derivatives.Acceleration * deltaTime;
            var newVelocity = initialStates.Velocity + acceleration;
            newStates.Velocity = newVelocity;

            // Integrate Position
            var avgVelocity = (initialStates.Velocity * halfStepTime) + (halfStepVelocity * halfStepTime);
            var velocityChange = avgVelocity;

            var newPosition = initialStates.Position + velocityChange;
            newStates.Position = newPosition;

            // Calculate and divide angle by step to get turn rate
            var postTimestepVelocityVector = newVelocity;
            var prevVelocityVector = initialStates.Velocity;

            // The nose is turned by exactly the angle between the old and new velocity, about
            // their common perpendicular. Orientation therefore follows the flight path. When the
            // velocity direction is unchanged, the angle is 0.
            var xAxis = Vector3.Cross(prevVelocityVector, postTimestepVelocityVector);
            var angleChangeThisTimestep = Vector3.Angle(prevVelocityVector, postTimestepVelocityVector);
            var velocityTurnRate = angleChangeThisTimestep / deltaTime;

   
            var xAxisQuat = Quaternion.AngleAxis(angleChangeThisTimestep, xAxis);

            // Left-multiplying applies the turn about world axes.
            var newForward = xAxisQuat * initialStates.Orientation;

            float rollAngleThisTimestep = derivatives.RollRate * deltaTime;
            if (_instance.NullRoll)
            {
                rollAngleThisTimestep = 0f;
            }

            // Right-multiplying applies roll about the aircraft's own forward axis after the
            // flight-path turn. Roll rate is in degrees per second, consistent with AngleAxis.
            var rollQuat = Quaternion.AngleAxis(-rollAngleThisTimestep, Vector3.forward);
            var updatedRot = newForward * rollQuat;

            newStates.Orientation = updatedRot;

            // Calculate current Angle of Attack
            // Apply half rate to help model convergence
            var rateOfAlphaBetaChange = 0.5f;
            var alphaDelta = (derivatives.Alpha - initialStates.AngleOfAttack) * rateOfAlphaBetaChange;
            var currentAlpha = initialStates.AngleOfAttack + alphaDelta;

            var aoAQuat = Quaternion.Euler(-currentAlpha, 0, 0);

            var betaDelta = (derivatives.Beta - initialStates.AngleOfSideslip) * rateOfAlphaBetaChange;

            var currentBeta = initialStates.AngleOfSideslip + betaDelta;
            var aoSQuat = Quaternion.Euler(0, currentBeta, 0);

            // The aerodynamic attitude is the flight-path orientation offset by sideslip and then
            // angle of attack in the local frame. This is where the nose points, as opposed to
            // where the aircraft travels.
            var aeroQuat = updatedRot * aoSQuat * aoAQuat;


            newStates.AerodynamicQuaternion = aeroQuat;
            newStates.AngleOfAttack = currentAlpha;
            newStates.AngleOfSideslip = currentBeta;
            // Saves the lagged inputs so the next CalculateDerivatives call lags from them.
            newStates.ControlInputStates = derivatives.IntegratedInputs;
            newStates.ControlInputCommands = initialStates.ControlInputCommands;

            // VelocityAngles describe the flight path, and NoseAngles describe the offset nose.
            // The dive test in CalculateDerivatives reads the former.
            newStates.VelocityAngles = VehicleAngles.AnglesFromQuaternion(updatedRot);
            newStates.NoseAngles = VehicleAngles.AnglesFromQuaternion(aeroQuat);

            return newStates;
        }

        /// <summary>
        /// Semi-implicit step for falling debris. Velocity is updated first, and the new velocity
        /// moves the position. Angular rates are driven by curves indexed by the speed ratio.
        /// </summary>
        public static DebrisState IntegrateDebris(DebrisState initialStates, DebrisAeroDefinition AeroDef, float deltaTime)
        {
            var newState = initialStates;

            var currentAirspeed = initialStates.Velocity.magnitude;
            var airspeedRatio = AirspeedRatio(currentAirspeed);

            // Gravity
            var gravityForce = 9.81f * Vector3.down * deltaTime;

            // Drag
            var netDragForce = -initialStates.Velocity.normalized * AirspeedCoefficient(currentAirspeed) * AeroDef.DragGsPerSpeedRatio;

            newState.Velocity = initialStates.Velocity + gravityForce + netDragForce;
            var newDist = newState.Velocity * deltaTime;
            newState.Position = initialStates.Position + newDist;


            var newPitchRate = AeroDef.PitchRateVsSpeedRatio.Evaluate(airspeedRatio);
            var newRollRate = AeroDef.RollRateVsSpeedRatio.Evaluate(airspeedRatio);
            var newYawRate = AeroDef.YawRateVsSpeedRatio.Evaluate(airspeedRatio);

            // Each rate becomes target + (target − current) × RotationTimeConst. With a target of
            // 10, a current rate of 4 and a constant of 0.5, the rate becomes 13.
            var pitchRateAdjustment = (newPitchRate - initialStates.AngularVelocity.x) * AeroDef.RotationTimeConst;
            var rollRateAdjustment = (newRollRate - initialStates.AngularVelocity.y) * AeroDef.RotationTimeConst;
            var yawRateAdjustment = (newYawRate - initialStates.AngularVelocity.z) * AeroDef.RotationTimeConst;

            var modifiedPitchRate = newPitchRate + pitchRateAdjustment;
            var modifiedRollRate = newRollRate + rollRateAdjustment;
            var modifiedYawRate = newYawRate + yawRateAdjustment;

            var angularVelocityVector = new Vector3(modifiedPitchRate, modifiedRollRate, modifiedYawRate);
            newState.AngularVelocity = angularVelocityVector;

            var newRotation = Quaternion.Euler(angularVelocityVector * deltaTime);

            // Right-multiplying applies the spin in the debris's own local frame.
            var updatedRot = initialStates.Rotation * newRotation;
            newState.Rotation = updatedRot;

            return newState;
        }

        /// <summary>
        /// Moves a pilot who has left the aircraft. Only an active, bailed, living pilot is
        /// integrated. In every other case position, velocity and orientation pass through
        /// unchanged, and an inactive pilot keeps IsActive false from the copied input.
        /// </summary>
        public static BailedPilotState IntegrateBailedPilotState(BailedPilotState initialState, BailedPilotAeroDefinition aeroDef, float timestep)
        {
            // Simple piloted integration
            var finalState = initialState;

            var newVelocity = initialState.Velocity;
            var newPosition = initialState.Position;
            var newRotation = initialState.Orientation;

            if (initialState.IsActive)
            {
                finalState.IsActive = true;

                if (initialState.IsBailed && !initialState.IsDead)
                {
                    var currentAirspeedRatio = AirspeedRatio(initialState.Velocity.magnitude);
                    var currentAirspeedCoefficient = currentAirspeedRatio * currentAirspeedRatio;

                    // Holds the square of the terminal speed ratio, so it compares directly with
                    // the squared current ratio.
                    var terminalSpeedRatio = aeroDef.TerminalSpeedRatio_Pilot * aeroDef.TerminalSpeedRatio_Pilot;
                    if (initialState.IsChuted)
                    {
                        terminalSpeedRatio = aeroDef.TerminalSpeedRatio_Chute * aeroDef.TerminalSpeedRatio_Chute;
                    }

                    // Drag in G's. For example, a terminal ratio of 0.4 (squared 0.16) and a
                    // current ratio of 0.2 (squared 0.04) give 0.25 G. At terminal speed this
                    // reaches 1 G, balancing gravity in a vertical fall.
                    var fallSpeedRatio = currentAirspeedCoefficient / terminalSpeedRatio;

                    // Gravity comes from GameplayParameters here, not from FlightModel.Gravity.
                    var gravity = GameplayParameters.Gravity_mps;
                    var gravityAccel = gravity * Vector3.down * timestep;
                    var chutePilotDrag = fallSpeedRatio * gravity * -initialState.Velocity.normalized * timestep + gravityAccel;

                    newVelocity = initialState.Velocity + chutePilotDrag;

                    var distance = newVelocity * timestep;
                    newPosition = initialState.Position + distance;

                    // Points the pilot's local down axis along the direction of travel.
                    newRotation = Quaternion.FromToRotation(Vector3.down, newVelocity);
                }
            }

            finalState.Orientation = newRotation;
            finalState.Position = newPosition;
            finalState.Velocity = newVelocity;

            return finalState;
        }
    }

    /// <summary>
    /// Aggregate per-aircraft gameplay state. Its properties rank how the aircraft left play.
    /// </summary>
    [Serializable]
    public struct AircraftGameplayStates
    {
        public AircraftPhysicsStates PhysicsStates;
        public AircraftDamageState DamageStates;
        public bool PullingTrigger;
        public AircraftStressLoads StressLoads;
        public BuffConstraintsState BuffConstraints;
        public AircraftSimEvent SimEvents;
        public AircraftWeaponsState WeaponsStates;
        public AircraftEjectionStates EjectionStates;
        public AircraftPilotStates PilotStates;

        /// <summary>
        /// True only while the pilot is alive and the aircraft is neither destroyed, escaped nor
        /// bailed.
        /// </summary>
        public bool IsControlled
        {
            get
            {
                var pilotAlive = PilotStates.Alive;
                var notDestroyed = !DamageStates.FullyDestroyed;
                var notActiveEscapee = !DamageStates.IsEscaped;
                var notBailed = !EjectionStates.PilotBailed;

                return pilotAlive && notDestroyed && notActiveEscapee && notBailed;
            }
        }

        /// <summary>
        /// Same test as IsControlled.
        /// </summary>
        public bool IsUnresolved
        {
            get
            {
                var pilotAlive = PilotStates.Alive;
                var notDestroyed = !DamageStates.FullyDestroyed;
                var notActiveEscapee = !DamageStates.IsEscaped;
                var notBailed = !EjectionStates.PilotBailed;

                return pilotAlive && notDestroyed && notActiveEscapee && notBailed;
            }
        }

        public bool IsDead
        {
            get
            {
                // Escape is not counted, so an escaped aircraft is neither dead nor controlled.
                return (DamageStates.FullyDestroyed || !PilotStates.Alive || EjectionStates.PilotBailed);
            }
        }

        /// <summary>
        /// Checks run in priority order. A dead pilot always reports Destroyed, and an aircraft
        /// that has both escaped and been destroyed reports Escaped.
        /// </summary>
        public InPlayMode GetPilotInPlay
        {
            get
            {
                var playMode = InPlayMode.InPlay;

                if (!PilotStates.Alive)
                {
                    playMode = InPlayMode.Destroyed;
                }
                else if (DamageStates.IsEscaped)
                {
                    playMode = InPlayMode.Escaped;
                }
                else if (EjectionStates.PilotBailed)
                {
                    playMode = InPlayMode.Bailed;
                }
                else if (DamageStates.FullyDestroyed)
                {
                    playMode = InPlayMode.Destroyed;
                }

                return playMode;
            }
        }

    }
    /// <summary>
    /// Pilot condition carried with the aircraft. Alive and Recovering together split the living
    /// pilot into conscious and passed out.
    /// </summary>
    [Serializable]
    public struct AircraftPilotStates
    {
        public float Stamina;
        public float StaminaRate;
        public float StaminaGFloor;

        public float BlackoutGFloor;
        // Blackout
        public float BloodInHead;
        public bool Recovering;
        public float BloodRate;
        public bool Alive;
        public int KillsThisMatch;

        public bool IsConscious
        {
            get
            {
                // A dead pilot is neither conscious nor passed out.
                return Alive && !Recovering;
            }
        }

        public bool IsPassedOut
        {
            get
            {
                return Alive && Recovering;
            }
        }
    }
    /// <summary>
    /// Heading, pitch and roll in degrees, derived from a rotation.
    /// </summary>
    [Serializable]
    public struct VehicleAngles
    {
        public float Roll; // Roll in deg
        public float Pitch; // Pitch in deg
        public float Heading; // Yaw in deg

        /// <summary>
        /// Calculate the heading, pitch and roll angles in degrees from an orientation
        /// </summary>
        /// <param name="orientation"></param>
        /// <returns></returns>
        public static VehicleAngles AnglesFromQuaternion(Quaternion orientation)
        {
            // The forward vector is not flattened onto the horizontal despite its name. Heading is
            // therefore the signed angle to the full nose vector about world up.
            var fwdXZ = orientation * Vector3.forward;
            var up = orientation * Vector3.up;
            var right = orientation * Vector3.right;

            var heading = Vector3.SignedAngle(Vector3.forward, fwdXZ, Vector3.up);
            // A rotated unit forward has length 1, so its y component is the sine of pitch. This
            // gives a range of -90 to 90 degrees.
            var pitch = Mathf.Asin(fwdXZ.y / 1) * Mathf.Rad2Deg;
            // Up × forward is the level right vector, so wings level gives 0 roll. The angle to
            // the body right is signed about the backward axis.
            var roll = Vector3.SignedAngle(Vector3.Cross(Vector3.up, fwdXZ), right, -fwdXZ);

            return new VehicleAngles { Roll = roll, Pitch = pitch, Heading = heading };
        }
    }

    /// <summary>
    /// Complete kinematic state of one aircraft for one step. Orientation tracks the velocity
    /// vector, and AerodynamicQuaternion adds alpha and sideslip to give the nose.
    /// </summary>
    [Serializable]
    public struct AircraftPhysicsStates
    {
        public float Time;
        public Vector3 Position;
        public Vector3 Velocity; // in m/s
        public float RollAngle;
        public ControlInputs ControlInputStates;
        public ControlInputs ControlInputCommands;

        public Quaternion Orientation; // Computed by applying roll then AoA as an euler
        public VehicleAngles VelocityAngles; // The Velocity Vector Angles
        public float AngleOfAttack;
        public float AngleOfSideslip;
        public Quaternion AerodynamicQuaternion;
        public VehicleAngles NoseAngles; // The Nose Angles

        public AircraftStateDerivatives StateDerivatives;

        // Conveniece - All Calculated from other states at call time
        public float Energy_Kinetic => 0.5f * (Velocity.magnitude * Velocity.magnitude);
        public float Energy_Potential => 9.81f * Position.y;
        public float Energy_Total => Energy_Kinetic + Energy_Potential;

        public Vector3 Forward()
        {
            return Orientation * Vector3.forward;
        }

        public Vector3 Forward_Aero()
        {
            return AerodynamicQuaternion * Vector3.forward;
        }

        public Vector3 Up()
        {
            return Orientation * Vector3.up;
        }

        public Vector3 UpAero()
        {
            return AerodynamicQuaternion * Vector3.up;
        }

        public Vector3 Right()
        {
            return Orientation * Vector3.right;
        }

        public Vector3 Back()
        {
            return Orientation * Vector3.back;
        }

        // Derived Conveniences
        public float Airspeed => Velocity.magnitude;
        public float AirspeedRatio => FlightModel.AirspeedRatio(Airspeed);
        public float Altitude => Position.y;

        /// <summary>
        /// The stick's Pitch is negated into elevator, so a pull-up is a negative Pitch. Passing a
        /// negative stallPitchRatio therefore flags slow flight with a hard pull.
        /// </summary>
        public bool StallWarning(float stallAirspeedRatio, float stallPitchRatio)
        {
            var speedRatioSlow = AirspeedRatio < stallAirspeedRatio;
            var pitchActive = ControlInputStates.Pitch < stallPitchRatio;

            return speedRatioSlow && pitchActive;
        }
    }
    /// <summary>
    /// Structural and control loads derived from one physics state, compared against per-aircraft
    /// limits.
    /// </summary>
    [Serializable]
    public struct AircraftStressLoads
    {
        public float AeroLoad;
        public float GLoad;
        public float PitchGs;
        public float PitchLoad;
        public float RollLoad;
        public float YawLoad;
        public float EngineLoad;
        public AircraftStressLoads(AircraftPhysicsStates states)
        {
            AeroLoad = states.AirspeedRatio;
            // Acceleration includes gravity, so steady level flight, where lift cancels gravity,
            // reads about 0 here rather than 1.
            GLoad = states.StateDerivatives.Acceleration.magnitude / FlightModel.Instance().Gravity;
            // Component of acceleration along the body up axis, in G's.
            PitchGs = Vector3.Dot(states.Orientation * Vector3.up, states.StateDerivatives.Acceleration) / FlightModel.Instance().Gravity;
            // Control loads are the input magnitude scaled by the linear speed ratio. For example,
            // full pitch at half the reference speed gives 0.5.
            PitchLoad = Mathf.Abs(states.ControlInputStates.Pitch) * AeroLoad;
            RollLoad = Mathf.Abs(states.ControlInputStates.Roll) * AeroLoad;
            YawLoad = Mathf.Abs(states.ControlInputStates.Yaw) * AeroLoad;
            EngineLoad = states.ControlInputStates.Throttle;

        }

        public bool LoadsExceedLimits(AircraftStressLoads loadLimits)
        {
            // A limit of zero or less disables that axis. AeroLoad and GLoad are never tested
            // here.
            var pitchGreater = loadLimits.PitchLoad > 0f && PitchLoad > loadLimits.PitchLoad;
            var rollGreater = loadLimits.RollLoad > 0f && RollLoad > loadLimits.RollLoad;
            var yawGreater = loadLimits.YawLoad > 0f && YawLoad > loadLimits.YawLoad;
            var engGreater = loadLimits.EngineLoad > 0f && EngineLoad > loadLimits.EngineLoad;

            return pitchGreater || rollGreater || yawGreater || engGreater;
        }
    }

    /// <summary>
    /// Input values range from -1 to 1 and represent the
    /// condition of a control surface
    /// NOTE: Roll is Longitudinal
    /// NOTE: Yaw is lateral
    /// </summary>
    [Serializable]
    public struct ControlInputs
    {
        /// <summary>
        /// Pitch is negated into elevator in CalculateDerivatives, so a negative Pitch pulls the
        /// nose up, as Loop uses -0.8.
        /// </summary>
        public float Roll;
        public float Pitch;
        public float Yaw;
        public float Throttle;
        public bool FireGuns;
        public bool AllowAutopilotControl;
        public bool Bailout;
        public bool TryEscape;
        public bool WingsLevelOverride;
        public int EnemyPlaneID;

        public override string ToString()
        {
            return "Control Inputs (" + Roll.ToString() + ":" + Pitch.ToString() + ":" + Yaw.ToString() + ")";
        }

        /// <summary>
        /// Each axis moves deltaTime/timeConstant of the way toward the command. With a constant of
        /// 0.1 and a step of 0.02, roll goes 0, 0.2, 0.36 toward a command of 1. Time constants
        /// must be positive, and a step longer than the constant overshoots. Non-axis fields are
        /// copied from the command, and nothing is clamped.
        /// </summary>
        public ControlInputs Integrate(ControlInputs timeConstant, ControlInputs commandInputs, float deltaTime)
        {
            var delRoll = (commandInputs.Roll - Roll);
            var newRoll = Roll + delRoll * deltaTime / timeConstant.Roll;

            var delPitch = (commandInputs.Pitch - Pitch);
            var newPitch = Pitch + delPitch * deltaTime / timeConstant.Pitch;

            var delYaw = (commandInputs.Yaw - Yaw);
            var newYaw = Yaw + delYaw * deltaTime / timeConstant.Yaw;

            var delThrottle = (commandInputs.Throttle - Throttle);
            var newThrottle = Throttle + delThrottle * deltaTime / timeConstant.Throttle;

            var clippedNewVals = commandInputs;
            clippedNewVals.Roll = newRoll;
            clippedNewVals.Pitch = newPitch;
            clippedNewVals.Yaw = newYaw;
            clippedNewVals.Throttle = newThrottle;

            return clippedNewVals;
        }

        /// <summary>
        /// Throttle is left unscaled. Only the three stick axes are multiplied.
        /// </summary>
        public ControlInputs Scale(float scaleFactor)
        {
            var scaledControlStates = this;

            scaledControlStates.Roll = this.Roll * scaleFactor;
            scaledControlStates.Yaw = this.Yaw * scaleFactor;
            scaledControlStates.Pitch = this.Pitch * scaleFactor;

            return scaledControlStates;
        }

        public ControlInputs ClampedValues()
        {
            var clamped = this;

            clamped.Roll = Mathf.Clamp(Roll, -1f, 1f);
            clamped.Pitch = Mathf.Clamp(Pitch, -1f, 1f);
            clamped.Yaw = Mathf.Clamp(Yaw, -1f, 1f);
            // Throttle is limited to 0 through 1, while the stick axes can be negative.
            clamped.Throttle = Mathf.Clamp(Throttle, 0f, 1f);

            return clamped;
        }

        /// <summary>
        /// Exact float comparison. EnemyPlaneID is not compared.
        /// </summary>
        public static bool AreEqual(ControlInputs left, ControlInputs right)
        {
            return left.Yaw == right.Yaw &&
                left.Pitch == right.Pitch &&
                left.Roll == right.Roll &&
                left.Throttle == right.Throttle &&
                left.FireGuns == right.FireGuns && 
                left.Bailout == right.Bailout && 
                left.TryEscape == right.TryEscape &&
                left.AllowAutopilotControl == right.AllowAutopilotControl &&
                left.WingsLevelOverride == right.WingsLevelOverride;
        }

        /// <summary>
        /// Only the four axes are combined. Bool and ID fields come from the left operand, in both
        /// operators.
        /// </summary>
        public static ControlInputs operator-(ControlInputs a, ControlInputs b)
        {
            var inputsSum = a;
            inputsSum.Yaw = a.Yaw - b.Yaw;
            inputsSum.Roll = a.Roll - b.Roll;
            inputsSum.Pitch = a.Pitch - b.Pitch;
            inputsSum.Throttle = a.Throttle - b.Throttle;

            return inputsSum;
        }

        public static ControlInputs operator+(ControlInputs a, ControlInputs b)
        {
            var inputsSum = a;
            inputsSum.Yaw = a.Yaw + b.Yaw;
            inputsSum.Roll = a.Roll + b.Roll;
            inputsSum.Pitch = a.Pitch + b.Pitch;
            inputsSum.Throttle = a.Throttle + b.Throttle;

            return inputsSum;
        }

        /// <summary>
        /// Centred stick with full throttle, and -1 meaning no target.
        /// </summary>
        public static ControlInputs NeutralInputs()
        {
            var neutral = new ControlInputs();

            neutral.Roll = 0f;
            neutral.Yaw = 0f;
            neutral.Pitch = 0f;
            neutral.Throttle = 1;
            neutral.FireGuns = false;
            neutral.Bailout = false;
            neutral.TryEscape = false;
            neutral.AllowAutopilotControl = false;
            neutral.EnemyPlaneID = -1;
            neutral.WingsLevelOverride = false;

            return neutral;
        }

        /// <summary>
        /// Canned manoeuvre. The small yaw matches the roll direction, and the slight negative
        /// Pitch is a gentle pull.
        /// </summary>
        public static ControlInputs RightRoll()
        {
            var rightRoll = new ControlInputs();

            rightRoll.Roll = 1f;
            rightRoll.Yaw = 0.1f;
            rightRoll.Pitch = -0.1f;
            rightRoll.Throttle = 1f;

            return rightRoll;
        }

        public static ControlInputs LeftRoll()
        {
            var leftRoll = new ControlInputs();

            leftRoll.Roll = -1f;
            leftRoll.Yaw = -0.1f;
            leftRoll.Pitch = -0.1f;
            leftRoll.Throttle = 1f;

            return leftRoll;
        }

        public static ControlInputs Loop()
        {
            var loop = new ControlInputs();

            loop.Roll = 0f;
            loop.Yaw = 0f;
            loop.Pitch = -0.8f;
            loop.Throttle = 1f;

            return loop;
        }

        public static ControlInputs NoseOver()
        {
            var noseover = new ControlInputs();

            noseover.Roll = 0f;
            noseover.Yaw = 0f;
            noseover.Pitch = 1f;
            noseover.Throttle = 1f;

            return noseover;
        }

        /// <summary>
        /// Keeps the current throttle but centres the stick and drops all actions.
        /// WingsLevelOverride is left at its default of false.
        /// </summary>
        public ControlInputs PilotPassedOut()
        {
            var passedOutInputs = new ControlInputs();
            passedOutInputs.Pitch = 0;
            passedOutInputs.Roll = 0;
            passedOutInputs.Yaw = 0;
            passedOutInputs.Throttle = Throttle;
            passedOutInputs.FireGuns = false;
            passedOutInputs.AllowAutopilotControl = false;
            passedOutInputs.Bailout = false;
            passedOutInputs.TryEscape = false;
            passedOutInputs.EnemyPlaneID = -1;

            return passedOutInputs;
        }
    }
    /// <summary>
    /// Angles from the body forward axis to a point. The point is given as a displacement already
    /// in the frame the angles should use.
    /// </summary>
    [Serializable]
    public struct OrientationErrors
    {
        // NOTE- Can use position offset and rotation offsets for additional interested metrics

        public float Az_signedDeg; // Horizontal Axis Offset, Positive is Right
        public float El_signedDeg; // Vertical Axis Offset, Positive is Up
        public float Total_deg;
        public float RollToTotal_deg;

        // NOTE: This should be called with Quaternion.inverse(orientationRef) * displacementVector;
        // i.e. pass in the displacement vector after a derotation back into the plane's body frame
        public static OrientationErrors ErrorsToTarget(Vector3 displacementVector)
        {
            var orientationErrors = new OrientationErrors();
            // Total off-axis angle, from 0 to 180 degrees.
            var total = Vector3.Angle(Vector3.forward, displacementVector);
            var cross = (Vector3.Cross(Vector3.forward, displacementVector));
            // The perpendicular to forward and the target is measured against left, signed about
            // the backward axis.
            var rollAngle = Vector3.SignedAngle(Vector3.left, cross, Vector3.back);

            var dist = displacementVector.magnitude;

            // Atan2 covers ±180 degrees, so targets behind still get a signed azimuth.
            var yaw = Mathf.Atan2(displacementVector.x, displacementVector.z) * Mathf.Rad2Deg;
            // A zero displacement divides 0 by 0 here, and the elevation comes out NaN.
            var pitch = Mathf.Asin(displacementVector.y / dist) * Mathf.Rad2Deg;

            orientationErrors.Total_deg = total;
            orientationErrors.RollToTotal_deg = rollAngle;
            orientationErrors.Az_signedDeg = yaw;
            orientationErrors.El_signedDeg = pitch;

            return orientationErrors;
        }
    }

    /// <summary>
    /// Relative geometry between this aircraft and a target, in world and body frames, plus a lead
    /// point for gunfire.
    /// </summary>
    public struct EngagementDefinition
    {
        public Vector3 MyPosition;
        public Vector3 MyVelocity;

        public Vector3 TargetPosition;
        public Vector3 TargetVelocity;

        public Vector3 RelativePosition; // World Space
        public Vector3 RelativePosition_BodyFrame;

        public Vector3 RelativeVelocity; // World Space
        public Vector3 RelativeVelocity_BodyFrame;

        public Vector3 InterceptPositionAbsolute;
        public Vector3 InterceptPositionRelative;
        public Vector3 InterceptPositionRelative_BodyFrame;

        public OrientationErrors AnglesToTarget_World;
        public OrientationErrors AnglesToTarget_Body;

        public OrientationErrors AnglesToIntercept_World;
        public OrientationErrors AnglesToIntercept_Body;

        public float RangeToTarget;
        public float RangeToIntercept;
        public float RangeRateToTarget; // Negative is closing, Positive is separating

        /// <summary>
        /// Fills world and body-frame relative vectors, angles, ranges and an intercept point. The
        /// body frame comes from rotating by the inverse of myOrientation.
        /// </summary>
        public static EngagementDefinition CalculateTargetStates(Vector3 myPosition, Vector3 myVelocity, Quaternion myOrientation, 
                                                               Vector3 targetPosition, Vector3 targetVelocity, float bulletMuzzleSpeed)
        {
            var def = new EngagementDefinition();

            def.MyPosition = myPosition;
            def.TargetPosition = targetPosition;
            def.MyVelocity = myVelocity;
            def.TargetVelocity = targetVelocity;

            var q = Quaternion.Inverse(myOrientation);

            var myToTarget = targetPosition - myPosition;

            var myToTarg_bodyFrame = q * myToTarget;

            var angleToTarget = Vector3.Angle(Vector3.forward, myToTarg_bodyFrame);
            var relVelocity = targetVelocity - myVelocity;

            var velocity_bodyFrame = q * relVelocity;

            def.RelativePosition = myToTarget;
            def.RelativePosition_BodyFrame = myToTarg_bodyFrame;
            // Given the world vector, these angles are measured from world forward rather than
            // from the nose.
            def.AnglesToTarget_World = OrientationErrors.ErrorsToTarget(myToTarget);
            def.AnglesToTarget_Body = OrientationErrors.ErrorsToTarget(myToTarg_bodyFrame);
            def.RelativeVelocity = relVelocity;
            def.RelativeVelocity_BodyFrame = velocity_bodyFrame;

            // Intercept Target
            var fullSpeed = myVelocity.magnitude + bulletMuzzleSpeed;
            var absTargetIntercept = CalcInterceptPosition(targetPosition, targetVelocity, myPosition, fullSpeed);

            var rWorldTargetIntercept = absTargetIntercept - myPosition;
            var rWorldTargetIntercept_Body = q * rWorldTargetIntercept;

            def.InterceptPositionAbsolute = absTargetIntercept;
            def.InterceptPositionRelative = rWorldTargetIntercept;
            def.InterceptPositionRelative_BodyFrame = rWorldTargetIntercept_Body;
            def.AnglesToIntercept_World = OrientationErrors.ErrorsToTarget(rWorldTargetIntercept);
            def.AnglesToIntercept_Body = OrientationErrors.ErrorsToTarget(rWorldTargetIntercept_Body);


            def.RangeToTarget = myToTarget.magnitude;
            def.RangeToIntercept = rWorldTargetIntercept.magnitude;
            // Relative velocity projected onto the line of sight.
            def.RangeRateToTarget = Vector3.Dot(relVelocity, myToTarget.normalized);

            return def;
        }

        // https://stackoverflow.com/questions/15543816/equation-for-intercepting-a-moving-target
        public static Vector3 CalcInterceptPosition(Vector3 targetPosition, Vector3 targetVelocity, 
                                                    Vector3 interceptorPosition, float interceptorSpeed)
        {
            var targetRelativeVectorToInterceptor = targetPosition - interceptorPosition;

            var distance = targetRelativeVectorToInterceptor.magnitude;
            // Target velocity component along the line from interceptor to target. A positive
            // value means the target is moving away.
            var projectedTargetSpeedToInterceptor = Vector3.Dot(targetVelocity, targetRelativeVectorToInterceptor.normalized);

            // How long it will take an intercepting shot to reach the opposing plane 
            var predictedFlightTime = distance / (interceptorSpeed - projectedTargetSpeedToInterceptor);

            // Single-pass estimate: time equals distance divided by closing speed. With 500 m, a
            // speed of 300 and a target receding at 100, time is 2.5 s. If the target recedes at
            // or above the interceptor's speed, the time becomes infinite or negative.
            var absolutePositionIntercept = targetPosition + targetVelocity * predictedFlightTime;

            return absolutePositionIntercept;
        }

        /// <summary>
        /// Accepts only a non-negative error within tolerance, so targets behind the gun are always
        /// rejected.
        /// </summary>
        public static bool GoodFiringSolution(Vector3 gunPosition, Vector3 gunVector, Vector3 aimPoint, float distanceTolerance)
        {
            var error = AimingError(gunPosition, gunVector, aimPoint);
            return error >= 0f && error <= distanceTolerance;
        }

        public static float AimingError(Vector3 gunPosition, Vector3 gunVector, Vector3 aimPoint)
        {
            var targetVector = aimPoint - gunPosition;
            // The cross-product magnitude equals the perpendicular miss distance only when
            // gunVector is unit length. Otherwise it is scaled by that length.
            var shortestDistancToTargetFromGunVector = Vector3.Cross(gunVector, targetVector).magnitude;

            // Out of plane bound check
            var dot = Vector3.Dot(targetVector, gunVector);
            if (dot < 0f)
            {
                // If we have angled just slightly too much to see the target from the gun vector give us the negative angle
                // We can use this negative distance to estimate how off we are to help determine when the enemy is outside
                // our vision cone
                shortestDistancToTargetFromGunVector *= -1;
            }

            return shortestDistancToTargetFromGunVector;
        }
    }
    
    /// <summary>
    /// Coarse yes/no flags about an engagement, using fixed thresholds.
    /// </summary>
    public struct EngagementEvaluation
    {
        public bool frontQuadrant;
        public bool closeRange;
        public bool separating;
        public bool closing;

        public static EngagementEvaluation EvaluateDefinition(EngagementDefinition defToEvaluate)
        {
            var evalDef = new EngagementEvaluation();
            // Proxidmity Tests
            var watchRadius = 600f;
            var quadrantDeg = 70f;
            var sepFasterThan = 150; // meters per second

            evalDef.closeRange = defToEvaluate.RelativePosition.magnitude < watchRadius;
            // Only azimuth is tested, so a target steeply above or below still counts as front
            // quadrant if its azimuth is within ±70 degrees.
            evalDef.frontQuadrant = defToEvaluate.AnglesToTarget_Body.Az_signedDeg > -quadrantDeg && defToEvaluate.AnglesToTarget_Body.Az_signedDeg < quadrantDeg;
            // Range rates between 0 and 150 m/s are neither separating nor closing.
            evalDef.separating = defToEvaluate.RangeRateToTarget > sepFasterThan;
            evalDef.closing = defToEvaluate.RangeRateToTarget < 0f;

            return evalDef;
        }
    }

    /// <summary>
    /// Asset holding the stall tuning that FlightModel.StallParameters references.
    /// </summary>
    [CreateAssetMenu(fileName = "NewStallDefinition", menuName = "Scramble/Stall Definition")]
    public class StallDefinition : ScriptableObject
    {
        /// <summary>
        /// Evaluated at the speed ratio. The result is multiplied by the positive elevator to give
        /// the stall ratio.
        /// </summary>
        public AnimationCurve StallRatioVsSpd;
        public float StallDragBoostCoeff; // 1 = 2x drag if stalled
        public float StallLiftKillCoeff; // 1 = no lift if stalled
    }
}
