/*
 * Rewards moves that gain airspeed, with a larger reward when the aircraft starts slow, and adds a
 * term for the ending speed within a slow-to-fast band.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "HeursiticSpeed", menuName = "Scramble/AI/Heuristic/Speed")]
    public class HeursiticSpeed : AIHeuristic
    {
        [Header("Heuristic: Speed")]
        public float _gainingSpeedBonusScore = 1f;
        public float _gainingSpeedScalingScore = 1f;
        public float _speedConsideredSlow = 60f;
        public float _speedConsideredFast = 200f;

        public override AIHeuristicType HeuristicType()
        {
            return AIHeuristicType.Speed;
        }

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats, AircraftMoveData enemyData)
        {
            AircraftPhysicsStates myCurrentStates = aircraft._simStates.PhysicsStates;
            AircraftPhysicsStates myEndingStates = move.predictedStates[^1].PhysicsStates;

            // we want faster speed
            float currentSpeedFactor = 1.0f - (Mathf.Max(0f, myCurrentStates.Airspeed - _speedConsideredSlow) / (_speedConsideredFast - _speedConsideredSlow));
            // currentSpeedFactor is 1 at or below the slow speed and falls linearly, with no
            // clamp, so it turns negative above the fast speed. With the defaults, a current speed
            // of 130 gives 1 - 70/140 = 0.5 as the gain bonus.
            if (myEndingStates.Airspeed > myCurrentStates.Airspeed)
            {
                move.heuristicScore += currentSpeedFactor * _gainingSpeedBonusScore;
            }

            // Clamped to the range 0–1: an ending speed of 270 gives 210/140 = 1.5, which is
            // capped at 1.
            float endingSpeedFactor = Mathf.Max(0f, myEndingStates.Airspeed - _speedConsideredSlow) / (_speedConsideredFast - _speedConsideredSlow);
            endingSpeedFactor = Mathf.Min(endingSpeedFactor, 1.0f);
            move.heuristicScore += endingSpeedFactor * _gainingSpeedScalingScore;
        }
    }
}
