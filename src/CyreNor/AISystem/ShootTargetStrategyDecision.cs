/*
 * Chooses shooting when the target is within a set distance and a set angle off the aircraft's
 * nose.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "ShootTargetStrategyDecision", menuName = "Scramble/AI/Strategy Decision/Shoot Target")]
    public class ShootTargetStrategyDecision : AIStrategyDecision
    {
        [Tooltip("If target is within this distance, it is elligble to be shot.")]
        [Range(0f, 1000f)]
        public float _distanceToTargetToTryShooting = 200f;
        [Tooltip("If our heading to target is within this angle, it is elligble to be shot.")]
        [Range(0, 360)]
        public float _angleToTargetToTryShooting = 20f;

        protected override AIStrategy MyStrategy()
        {
            return AIStrategy.ShootTarget;
        }

        public override bool DoStrategy(Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats)
        {
            AircraftPhysicsStates myStates = aircraft._simStates.PhysicsStates;

            // target is read directly, so it must not be null.
            Vector3 toEnemyVector = target._simStates.PhysicsStates.Position - myStates.Position;

            // Uses squared distances, so 200 is checked against 40000. Vector3.Angle returns at
            // most 180, so an angle limit of 180 or more removes the angle test.
            if (toEnemyVector.sqrMagnitude <= (_distanceToTargetToTryShooting * _distanceToTargetToTryShooting)
                && Vector3.Angle(myStates.Forward(), toEnemyVector) <= _angleToTargetToTryShooting)
            {
                return true;
            }

            return false;
        }
    }

}
