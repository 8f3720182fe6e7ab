/*
 * Scores candidate aircraft moves for the AI search, with each heuristic asset adding to or
 * subtracting from a move's heuristicScore. Most heuristics compare this aircraft's predicted
 * states against its current state, the target's predicted end state in enemyData, or moves the AI
 * manager predicts for other aircraft at the same generation. A strategy map asset groups an
 * ordered list of heuristics under one strategy and hands out a fresh queue of them. Some
 * heuristics also set flags on the move (tryEscape, tryBail, isTerminalMove) or change its
 * throttle, which AircraftMoveData later folds into control inputs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor.AISystem
{
    public abstract class AIHeuristic : ScriptableObject
    {
        /// <summary>
        /// Fetched from ScrambleEngineManager on every access, so heuristic assets keep no
        /// reference of their own to the manager.
        /// </summary>
        protected AIManager _aiManager { get => ScrambleEngineManager.AIManager; }
        public abstract AIHeuristicType HeuristicType();
        public abstract void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData);
    }

    [CreateAssetMenu(fileName = "StrategyHeuristicMap", menuName = "Scramble/AI/Strategy to Hueristic Map")]
    public class AIStrategyHeursticMap : ScriptableObject
    {
        [SerializeField]
        AIStrategy _strategy;
        [SerializeField]
        List<AIHeuristic> _heuristics;

        public AIStrategy Strategy { get => _strategy; }
        /// <summary>
        /// Builds a new queue on each read, so callers can dequeue heuristics without changing the
        /// serialized list.
        /// </summary>
        public Queue<AIHeuristic> HeuristicQueue { get => new Queue<AIHeuristic>(_heuristics); }
    }
    

    [CreateAssetMenu(fileName = "HeuristicEscape", menuName = "Scramble/AI/Heuristic/Escape")]
    public class HeuristicEscape : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.Escape;

        [Header("Heuristic: Escape")]
        [SerializeField]
        protected float _escapeBonusScore = 250.0f;
        [SerializeField]
        protected float _escapeEarlyScalingScore = 100.0f;
        [SerializeField]
        protected int _stepsToIncrementToTestEscapeSolution = 1;

        [Header("Heuristic: Closer To Target")]
        public float _fartherFromTargetBonusScore = 1.75f;
        public float _fartherFromTargetScalingScore = 1.75f;

        /// <summary>
        /// Escape bonus first, then a farther-from-target reward, then an optional throttle cut.
        /// </summary>
        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            Vector3 closestEnemyPosition = Airspace.GetNearestEnemyPosition(aircraft);
            float escapeDistanceSquared = Airspace.EscapeDistance;
            // Squared once here so the loop can compare against sqrMagnitude without a square root
            // per step.
            escapeDistanceSquared *= escapeDistanceSquared;

            // Set on every move this heuristic scores, whether or not an escaping state is found.
            move.tryEscape = true;

            // Samples every Nth predicted state and stops at the first one beyond escape range, so
            // only the earliest sampled escape is rewarded.
            for (int predictionStep = 0; predictionStep < move.predictedStates.Length; predictionStep += _stepsToIncrementToTestEscapeSolution)
            {
                if ((move.predictedStates[predictionStep].PhysicsStates.Position - closestEnemyPosition).sqrMagnitude >= escapeDistanceSquared)
                {
                    move.heuristicScore += _escapeBonusScore;
                    // Earlier escapes score higher: with 10 predicted states and escape found at
                    // step 2, this adds (1 - 2/10) * 100 = 80, for 330 in total with the 250
                    // bonus.
                    move.heuristicScore += (1.0f - (float)predictionStep / (float)move.predictedStates.Length) * _escapeEarlyScalingScore;
                    break;
                }
            }

            var selfStartingState = aircraft._simStates.PhysicsStates;
            // With no target, the starting enemy state falls back to its type's default value.
            var enemyStartingState = target == null ? default : target._simStates.PhysicsStates;
            var selfEndingState = move.predictedStates[move.predictedStates.Length - 1].PhysicsStates;
            // Uses the last predicted enemy state, or the type default when enemyData or its
            // predictions are missing or empty.
            var enemyEndingState = enemyData == null || enemyData.predictedStates == null || enemyData.predictedStates.Length == 0 ? default : enemyData.predictedStates[enemyData.predictedStates.Length - 1].PhysicsStates;
            var velocityMagnitude = move.aircraft.BulletSpeed;
            var endDistanceToTarget = EngagementDefinition.CalculateTargetStates(selfEndingState.Position, selfEndingState.Velocity, selfEndingState.AerodynamicQuaternion, enemyEndingState.Position, enemyEndingState.Velocity, velocityMagnitude);
            var startDistanceToTarget = EngagementDefinition.CalculateTargetStates(selfStartingState.Position, selfStartingState.Velocity, selfStartingState.AerodynamicQuaternion, enemyStartingState.Position, enemyStartingState.Velocity, velocityMagnitude);

            if (endDistanceToTarget.RelativePosition.sqrMagnitude > startDistanceToTarget.RelativePosition.sqrMagnitude)
            {
                move.heuristicScore += _fartherFromTargetBonusScore;
            }
            // Grows with the ratio of squared end distance to squared start distance: doubling the
            // distance gives a ratio of 4 and adds 1.75 * 4 = 7.
            move.heuristicScore += _fartherFromTargetScalingScore * (endDistanceToTarget.RelativePosition.sqrMagnitude / startDistanceToTarget.RelativePosition.sqrMagnitude);
            // The throttle cut needs the global setting on, the aircraft's current strategy to be
            // Escape, and unhealthy engines all at once.
            if(_aiManager.GlobalAISettings._escapingPlanesWithDamagedEnginesCutThrottle && _aiManager.GetStrategyForAircraft(aircraft) == AIStrategy.Escape && !aircraft.EnginesAreHealthy())
            {
                move.throttle = 0.5f;
            }
        }
    }

    [CreateAssetMenu(fileName = "HeuristicOceanImpact", menuName = "Scramble/AI/Heuristic/Ocean Imapct")]
    public class HeuristicOceanImpact : AIHeuristic
    {
        [Header("Heuristic: Ocean Impact")]
        [Space]
        public float _oceanImpactScore = -1000.0f;
        public float _oceanImpactHeightFudge = 0.5f;
        
        public override AIHeuristicType HeuristicType() => AIHeuristicType.Collision;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // States within the fudge height above the damage water line already count as an
            // impact.
            var waterLineHeightFudged = GameplayParameters.Damage_WaterImpactHeight + _oceanImpactHeightFudge;
            foreach (var predictedState in move.predictedStates)
            {
                // Only the first state below the line matters; the penalty is applied once and the
                // move is marked terminal.
                if(predictedState.PhysicsStates.Position.y < waterLineHeightFudged)
                {
                    move.heuristicScore += _oceanImpactScore;
                    move.isTerminalMove = true;
                    break;
                }
            }
        }
    }

    [CreateAssetMenuAttribute(fileName = "HeursiticCloserToTarget", menuName = "Scramble/AI/Heuristic/Closer to Target")]
    public class HeursiticCloserToTarget : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.CloserToTarget;

        [Header("Heuristic: Closer To Target")]
        public float _closerToTargetBonusScore = 1.75f;
        public float _closerToTargetScalingScore = 1.75f;
        public float _aboveTargetBonusScore = 0.2f;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            var selfStartingState = aircraft._simStates.PhysicsStates;
            var enemyStartingState = target == null ? default : target._simStates.PhysicsStates;
            var selfEndingState = move.predictedStates[move.predictedStates.Length - 1].PhysicsStates;
            var enemyEndingState = enemyData == null || enemyData.predictedStates == null || enemyData.predictedStates.Length == 0 ? default : enemyData.predictedStates[enemyData.predictedStates.Length - 1].PhysicsStates;
            var velocityMagnitude = move.aircraft.BulletSpeed;
            var endDistanceToTarget = EngagementDefinition.CalculateTargetStates(selfEndingState.Position, selfEndingState.Velocity, selfEndingState.AerodynamicQuaternion, enemyEndingState.Position, enemyEndingState.Velocity, velocityMagnitude);
            var startDistanceToTarget = EngagementDefinition.CalculateTargetStates(selfStartingState.Position, selfStartingState.Velocity, selfStartingState.AerodynamicQuaternion, enemyStartingState.Position, enemyStartingState.Velocity, velocityMagnitude);

            if (endDistanceToTarget.RelativePosition.sqrMagnitude < startDistanceToTarget.RelativePosition.sqrMagnitude)
            {
                move.heuristicScore += _closerToTargetBonusScore;
            }
            // Adds 1.75 * (1 - 0.25) = 1.3125 when the squared end distance is a quarter of the
            // starting one; moves that end farther away get a negative contribution.
            move.heuristicScore += _closerToTargetScalingScore * (1 - (endDistanceToTarget.RelativePosition.sqrMagnitude / startDistanceToTarget.RelativePosition.sqrMagnitude));
            // The bonus depends only on the sign of the relative position's vertical component at
            // the end of the move.
            if (endDistanceToTarget.RelativePosition.y < 0)
            {
                move.heuristicScore += _aboveTargetBonusScore;
            }
        }
    }

    [CreateAssetMenu(fileName = "HeursiticHasAShot", menuName = "Scramble/AI/Heuristic/Has a shot")]
    public class HeursiticHasAShot : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.HasAShot;

        [Header("Heuristic: Has A Shot")]
        public float _hasFiringSolutionBonusScore = 300.0f;
        
        [Header("Goal Decision: Can shoot target")]
        [Tooltip("If target is within this distance, it is elligble to be shot.")]
        [Range(0, 1000)] public float _distanceToTargetToTryShooting = 300;
        [Tooltip("If our heading to target is within this angle, it is elligble to be shot.")]
        [Range(0, 360)] public float _angleToTargetToTryShooting = 15;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // Judges only the final predicted state of each side, not the path between.
            var selfEndingState = move.predictedStates[move.predictedStates.Length - 1].PhysicsStates;
            var enemyEndingState = enemyData == null || enemyData.predictedStates == null || enemyData.predictedStates.Length == 0 ? default : enemyData.predictedStates[enemyData.predictedStates.Length - 1].PhysicsStates;

            if (WillDecideToShootTarget(selfEndingState, enemyEndingState, ScrambleEngineManager.AIManager.GetPersonalityFromAircraft(aircraft)))
            {
                // Firing chances found at deeper generations are worth less: generation 1 of a max
                // depth of 3 gives 1 - 1/3 ≈ 0.67, so about 200 of the 300 bonus.
                float scalingFactor = 1.0f - ((float)generation / (float)ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth);
                move.heuristicScore += scalingFactor * _hasFiringSolutionBonusScore;
            }
        }

        /// <summary>
        /// True when the target is within range and inside the angle cone around this aircraft's
        /// forward direction.
        /// </summary>
        bool WillDecideToShootTarget(AircraftPhysicsStates aircraftStates, AircraftPhysicsStates targetStates, AIPlayerPersonality personality)
        {
            var vectorToRival = targetStates.Position - aircraftStates.Position;
            // Compares squared values, so a 300 range is checked against 90000.
            if (vectorToRival.sqrMagnitude <= _distanceToTargetToTryShooting * _distanceToTargetToTryShooting)
            {
                if (Vector3.Angle(aircraftStates.Forward(), vectorToRival) <= _angleToTargetToTryShooting)
                {
                    return true;
                }
            }
            return false;
        }
    }

    [CreateAssetMenuAttribute(fileName = "HeursiticBehindTarget", menuName = "Scramble/AI/Heuristic/Behind Target")]
    public class HeursiticBehindTarget : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.BehindTarget;

        [Header("Heuristic: Behind Target")]
        public float _angleConsideredBehind = 22.5f;
        public float _behindBonusScore = 1.0f;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            var selfEndingState = move.predictedStates[move.predictedStates.Length - 1].PhysicsStates;
            var enemyEndingState = enemyData == null || enemyData.predictedStates == null || enemyData.predictedStates.Length == 0 ? default : enemyData.predictedStates[enemyData.predictedStates.Length - 1].PhysicsStates;
            var velocityMagnitude = move.aircraft.BulletSpeed;
            var endDistanceToTarget = EngagementDefinition.CalculateTargetStates(selfEndingState.Position, selfEndingState.Velocity, selfEndingState.AerodynamicQuaternion, enemyEndingState.Position, enemyEndingState.Velocity, velocityMagnitude);
            // Negating the relative position points it the other way for the angle test below.
            var enemyToSelfVectorRelativeEnemyVelocity = -endDistanceToTarget.RelativePosition;

            // With a 22.5 degree threshold, the angle between the enemy's forward and that vector
            // must exceed 157.5 degrees.
            if (180 - Vector3.Angle(enemyEndingState.Forward(), enemyToSelfVectorRelativeEnemyVelocity) < _angleConsideredBehind)
            {
                move.heuristicScore += _behindBonusScore;
            }
        }
    }

    [CreateAssetMenuAttribute(fileName = "HeursiticCollision", menuName = "Scramble/AI/Heuristic/Collision")]
    public class HeursiticCollision : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.Collision;

        [Header("Heuristic: Collision")]
        public float _distanceConsideredCollisionRisk = 20;
        public float _collisionScore = -500.0f;


        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // A 20 unit risk radius becomes 400 to match sqrMagnitude.
            float distSquared = _distanceConsideredCollisionRisk * _distanceConsideredCollisionRisk;
            // Every plane in the airspace except this one is checked against this move's predicted
            // path.
            foreach (var plane in Airspace.AllPlanes())
            {
                if (plane == aircraft) continue;

                // The other plane's move comes from the AI manager for the same generation, so
                // both paths are compared step by step in time.
                var otherPlaneMove = _aiManager.GetMoveDataForOtherAircraft(generation, aircraft, plane);

                if (otherPlaneMove == null || otherPlaneMove.predictedStates == null) continue;

                for (int predictionStep = 0; predictionStep < move.predictedStates.Length; predictionStep++)
                {
                    // Compares only as many steps as the shorter prediction covers.
                    if (otherPlaneMove.predictedStates.Length <= predictionStep)
                    {
                        break;
                    }
                    if ((move.predictedStates[predictionStep].PhysicsStates.Position - otherPlaneMove.predictedStates[predictionStep].PhysicsStates.Position).sqrMagnitude < distSquared)
                    {
                        // The penalty is applied at most once per other plane, so two near misses
                        // with different planes cost twice.
                        move.heuristicScore += _collisionScore;
                        break;
                    }
                }
            }
        }
    }

    [CreateAssetMenuAttribute(fileName = "HeursiticBlackOut", menuName = "Scramble/AI/Heuristic/Black Out")]
    public class HeursiticBlackOut : AIHeuristic
    {
        [SerializeField] float _bloodLevelToIgnoreHeuristic = 0.5f;
        [SerializeField] float _blackOutPenalty = -500.0f;
        [SerializeField] int _maxGenerationDepth = 3;
        public override AIHeuristicType HeuristicType() => AIHeuristicType.BlackOut;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // Skips scoring for generations deeper than the configured limit.
            if(generation > _maxGenerationDepth)
            {
                return;
            }

            bool currentGLoad;
            // The check runs only while the pilot's blood-in-head level is below the threshold.
            if (aircraft._simStates.PilotStates.BloodInHead < _bloodLevelToIgnoreHeuristic)
            {
                float blackOutGLoad = aircraft._simStates.PilotStates.BlackoutGFloor;
                foreach (var state in move.predictedStates)
                {
                    currentGLoad = state.StressLoads.PitchGs > blackOutGLoad;
                    if(currentGLoad)
                    {
                        // The penalty shrinks with depth: generation 0 gets the full -500,
                        // generation 1 gets -250, and it is applied once per move.
                        move.heuristicScore += (1 / (float)(generation + 1)) * _blackOutPenalty;
                        return;
                    }
                }
            }
        }
    }

    [CreateAssetMenuAttribute(fileName = "HeursiticEvade", menuName = "Scramble/AI/Heuristic/Evade")]
    public class HeursiticEvade : AIHeuristic
    {
        [Header("Heuristic: Evade")]
        public int _stepsToIncrementToTestEvadeSolution = 10;
        public float _scorePerGettingShotSolution = -1.0f;

        public override AIHeuristicType HeuristicType() => AIHeuristicType.Evade;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // Every threat is tested on its own, so penalties add up across threats and across
            // sampled steps.
            foreach (var enemyAircraft in threats)
            {
                var personalityForThis = ScrambleEngineManager.AIManager.GetPersonalityFromAircraft(aircraft);
                var gunRange = personalityForThis.ThreatCollector._threatMinimumDistance;
                var fieldOfView = personalityForThis.ThreatCollector._threatMinimumAngle;
                for (int predictionStep = 0; predictionStep < move.predictedStates.Length; predictionStep += _stepsToIncrementToTestEvadeSolution)
                {
                    var selfState = move.predictedStates[predictionStep].PhysicsStates;
                    // Expects the manager to return a move for each threat at this generation with
                    // at least as many predicted states as this move.
                    var targetState = ScrambleEngineManager.AIManager.GetEnemyMove(generation, enemyAircraft).predictedStates[predictionStep].PhysicsStates;

                    var vector = (selfState.Position - targetState.Position);
                    // Counts a sample when the distance is within the threat collector's minimum
                    // distance and the angle between this aircraft's forward and the
                    // threat-to-self vector is within its minimum angle.
                    if(vector.sqrMagnitude <= gunRange * gunRange && Vector3.Angle(selfState.Forward(), vector) <= fieldOfView)
                    {
                        // With 30 predicted states and a step of 10, samples 0, 10 and 20 are
                        // tested, so one threat can cost up to -3.
                        move.heuristicScore += _scorePerGettingShotSolution;
                    }
                }
            }

        }
    }

    [CreateAssetMenuAttribute(fileName = "HeuristicBail", menuName = "Scramble/AI/Heuristic/Bail")]
    public class HeuristicBail : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.Escape;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // Only flags the move for bailout; the score is left unchanged.
            move.tryBail = true;
        }
    }

    [CreateAssetMenuAttribute(fileName = "HeursiticAltitude", menuName = "Scramble/AI/Heuristic/Altitude")]
    public class HeursiticAltitude : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.Altitude;

        [Header("Heuristic: Altitude")]
        public float _gainingAltitudeBonusScore = 1.0f;
        public float _gainingAltitudeScalingScore = 1.0f;
        public float _altitudeConsideredLow = 30;
        public float _altitudeConsideredHigh = 300;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            var selfStartingState = aircraft._simStates.PhysicsStates;
            var selfEndingState = move.predictedStates[move.predictedStates.Length - 1].PhysicsStates;

            // scale down score the higher up we are
            float altitudeFactor = 1.0f - (Mathf.Max(0.0f, selfStartingState.Position.y - _altitudeConsideredLow) / (_altitudeConsideredHigh - _altitudeConsideredLow));
            // Altitude is rewarded twice: a bonus for ending higher than the starting height, and
            // a term for the end height.
            if (selfEndingState.Position.y > selfStartingState.Position.y)
            {
                move.heuristicScore += altitudeFactor * _gainingAltitudeBonusScore;
            }
            // Maps the end height onto the low to high band: with 30 and 300, ending at 165 gives
            // 135 / 270 = 0.5, clamped to 0..1 afterward.
            float relativeHeight = Mathf.Max(0, selfEndingState.Position.y - _altitudeConsideredLow) / (_altitudeConsideredHigh - _altitudeConsideredLow);
            relativeHeight = Mathf.Min(relativeHeight, 1);
            move.heuristicScore += relativeHeight * _gainingAltitudeScalingScore;
        }
    }

    [CreateAssetMenuAttribute(fileName = "HeursiticNearBomber", menuName = "Scramble/AI/Heuristic/Near Bomber")]
    public class HeursiticNearBomber : AIHeuristic
    {
        public override AIHeuristicType HeuristicType() => AIHeuristicType.NearBomber;

        [Header("Heuristic: Near Bomber")]
        [SerializeField] float _distanceMinimum = 50;
        [SerializeField] float _distanceMaximum = 200;
        [SerializeField] float _angleScalingScore = 50;
        [SerializeField] float _nearbyBonusScore = 25;

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // Nothing is scored when no friendly bomber is found.
            var nearestBomber = Airspace.NearestFriendlyBomber(aircraft);
            if (nearestBomber != null)
            {
                var selfEndingState = move.predictedStates[move.predictedStates.Length - 1].PhysicsStates;
                var bomberMove = _aiManager.GetEnemyMove(generation, nearestBomber);
                // Falls back to the type default when the bomber has no usable predicted states.
                var bomberEndingState = bomberMove == null || bomberMove.predictedStates == null || bomberMove.predictedStates.Length == 0 ? default : bomberMove.predictedStates[bomberMove.predictedStates.Length - 1].PhysicsStates;

                var vectorToRival = selfEndingState.Position - bomberEndingState.Position;
                var sqrDistance = vectorToRival.magnitude;
                // Holds the actual distance, not its square, and rewards it only strictly between
                // the minimum and maximum.
                if (sqrDistance > _distanceMinimum && sqrDistance < _distanceMaximum)
                {
                    move.heuristicScore += _nearbyBonusScore;
                }
                var normalizedAngleError = Quaternion.Angle(selfEndingState.Orientation, bomberEndingState.Orientation);
                // Quaternion.Angle returns 0 to 180 degrees, so this factor stays between 1 and
                // 0.5: a 90 degree difference adds 0.75 * 50 = 37.5.
                move.heuristicScore += (1.0f - normalizedAngleError / 360.0f) * _angleScalingScore;
            }
        }


    }
}
