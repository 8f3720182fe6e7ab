using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenuAttribute(fileName = "HeursiticUprightness", menuName = "Scramble/AI/Heuristic/Uprightness")]
    public class HeursiticUprightness : AIHeuristic
    {
        [Header("Heuristic: Uprightness")]
        public float _angleConsideredUpright = 15.0f;
        public float _uprightBonusScore = 1f;
        public float _uprightScalingScore = 1f;
        public float _bonusForIncreasedUprightness = 1f;

        public override AIHeuristicType HeuristicType()
        {
            return AIHeuristicType.Uprightness;
        }

        /// <summary>
        /// Mirrors the pointing heuristic, but uses the angle between the aircraft's up vector and
        /// world up.
        /// </summary>
        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats, AircraftMoveData enemyData)
        {
            AircraftPhysicsStates myCurrentStates = aircraft._simStates.PhysicsStates;
            AircraftPhysicsStates myEndingStates = move.predictedStates[^1].PhysicsStates;

            float currentAngleToUp = Vector3.Angle(myCurrentStates.Up(), Vector3.up);
            float endingAngleToUp = Vector3.Angle(myEndingStates.Up(), Vector3.up);

            // first component: if we are under this angle, it is a bonus to uprightness
            if (endingAngleToUp <= _angleConsideredUpright)
            {
                move.heuristicScore += _uprightBonusScore;
                // At 7.5 of 15 degrees this adds 0.5 times the scaling score. The threshold must
                // be non-zero, or 0/0 gives NaN.
                move.heuristicScore += (1.0f - (endingAngleToUp / _angleConsideredUpright)) * _uprightScalingScore;
            }

            // second component: reward for pointing upright regardless of the angle we are at
            move.heuristicScore += (1.0f - (endingAngleToUp / 180.0f)) * _uprightScalingScore;

            // third component: we are rewarded for increasing the likelihood we are upright
            if (endingAngleToUp < currentAngleToUp)
            {
                move.heuristicScore += _bonusForIncreasedUprightness;
            }
        }
    }
}
