/*
 * Picks a target from the live enemies of an aircraft, comparing the enemy closest to the nose
 * with the nearest enemy. GetTarget tracks both in one pass and prefers the nose enemy only when
 * its off-nose angle is below a serialized threshold.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenuAttribute(fileName = "AITargetDecider", menuName = "Scramble/AI/Target Decider")]
    public class AITargetDecider : ScriptableObject
    {

        /// <summary>
        /// Measured in degrees. Vector3.Angle returns at most 180, so any value above 180 always
        /// picks the nose enemy when the two candidates differ.
        /// </summary>
        [SerializeField][Range(0f, 360f)] private float _angleToPreferInFrontTarget = 45.0f;

        public Aircraft GetTarget(Aircraft myPlane)
        {
            System.Collections.Generic.List<Aircraft> enemies = Airspace.GatherLiveEnemies(myPlane);

            AircraftPhysicsStates myStates = myPlane._simStates.PhysicsStates;
            float bulletSpeed = myPlane.BulletSpeed;
            float bestScoreForEngagement = float.PositiveInfinity;
            Aircraft bestAircraftForEngagement = null;
            float closestDistance = float.PositiveInfinity;
            Aircraft closestAircraft = null;
            foreach (Aircraft enemy in enemies)
            {
                AircraftPhysicsStates enemyStates = enemy._simStates.PhysicsStates;
                EngagementDefinition engagement = EngagementDefinition.CalculateTargetStates(myStates.Position, myStates.Velocity, myStates.Orientation, enemyStates.Position, enemyStates.Velocity, bulletSpeed);
                Vector3 deltaPosition = enemy._simStates.PhysicsStates.Position - myPlane._simStates.PhysicsStates.Position;
                float angle = Vector3.Angle(myPlane._simStates.PhysicsStates.Forward(), deltaPosition);
                // The score is the plain straight-line distance to the enemy.
                float score = deltaPosition.magnitude;

                if (angle < bestScoreForEngagement)
                {
                    bestScoreForEngagement = angle;
                    bestAircraftForEngagement = enemy;
                }

                if (score < closestDistance)
                {
                    closestDistance = score;
                    closestAircraft = enemy;
                }
            }

            // If the enemy list is empty, both candidates are null and null is returned. Strict <
            // comparisons keep the earlier enemy on ties. For example, with A at 300 units and 10°
            // off the nose, and B at 200 units and 90° off, A is returned because 10 < 45; if A
            // were 60° off, B would be returned.
            if (closestAircraft == bestAircraftForEngagement)
            {
                return closestAircraft;
            }
            if (bestScoreForEngagement < _angleToPreferInFrontTarget)
            {
                return bestAircraftForEngagement;
            }
            else
            {
                return closestAircraft;
            }

        }

    }

}
