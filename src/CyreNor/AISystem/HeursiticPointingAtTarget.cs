/*
 * Scores a candidate move by how closely it ends pointed at the target. There is a bonus plus a
 * linear term inside a threshold angle, a linear term over 0–180 degrees, and a flat bonus when
 * the ending angle is smaller than the current one. All terms are added onto move.heuristicScore.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "HeursiticPointingAtTarget", menuName = "Scramble/AI/Heuristic/Pointing at Target")]
    public class HeursiticPointingAtTarget : AIHeuristic
    {
        [Header("Heuristic: Pointing At Target")]
        public float _angleConsideredPointingAtTarget = 22.5f;
        public float _pointingAtTargetBonusScore = 1f;
        public float _pointingAtTargetScalingScore = 1f;
        public float _bonusForIncreasedPointing = 1f;

        public override AIHeuristicType HeuristicType()
        {
            return AIHeuristicType.PointingAtTarget;
        }

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats, AircraftMoveData enemyData)
        {
            float bulletSpeed = aircraft.BulletSpeed;

            AircraftPhysicsStates myCurrentStates = aircraft._simStates.PhysicsStates;
            // A null target, or a missing or empty enemy prediction, falls back to a new
            // AircraftPhysicsStates.
            AircraftPhysicsStates targetCurrentStates = target == null ? new AircraftPhysicsStates() : target._simStates.PhysicsStates;
            AircraftPhysicsStates myEndingStates = move.predictedStates[^1].PhysicsStates;
            AircraftPhysicsStates enemyEndingStates = enemyData == null || enemyData.predictedStates == null || enemyData.predictedStates.Length == 0 ? new AircraftPhysicsStates() : enemyData.predictedStates[^1].PhysicsStates;

            // The current angle is measured against the target's live state, while the ending
            // angle is measured against the last predicted state in enemyData.
            EngagementDefinition myCurrentEngagement = EngagementDefinition.CalculateTargetStates(myCurrentStates.Position, myCurrentStates.Velocity, myCurrentStates.AerodynamicQuaternion, targetCurrentStates.Position, targetCurrentStates.Velocity, bulletSpeed);
            EngagementDefinition myEndingEngagement = EngagementDefinition.CalculateTargetStates(myEndingStates.Position, myEndingStates.Velocity, myEndingStates.AerodynamicQuaternion, enemyEndingStates.Position, enemyEndingStates.Velocity, bulletSpeed);

            float currentAngleToTarget = Vector3.Angle(myCurrentStates.Forward(), myCurrentEngagement.RelativePosition);
            float endingAngleToTarget = Vector3.Angle(myEndingStates.Forward(), myEndingEngagement.RelativePosition);

            // first component: if we are under this angle, it is a bonus to pointing at target
            if (endingAngleToTarget <= _angleConsideredPointingAtTarget)
            {
                move.heuristicScore += _pointingAtTargetBonusScore;
                // Example with the defaults: an ending angle of 11.25° gives 1 + 0.5 here and 1 -
                // 11.25/180 = 0.9375 below. If the current angle was 30°, another 1 is added, for
                // a total of 3.4375.
                move.heuristicScore += (1.0f - (endingAngleToTarget / _angleConsideredPointingAtTarget)) * _pointingAtTargetScalingScore;
            }

            // second component: reward for pointing at target regardless of the angle we are at
            move.heuristicScore += (1.0f - (endingAngleToTarget / 180.0f)) * _pointingAtTargetScalingScore;

            // third component: we are rewarded for increasing the likelihood we are pointing at target
            if (endingAngleToTarget < currentAngleToTarget)
            {
                move.heuristicScore += _bonusForIncreasedPointing;
            }
        }
    }
}
