/*
 * Widens threat collection for bombers. If the base distance-and-angle check finds any threat,
 * that list is returned as it is. Otherwise, an enemy within a larger radius is added when its
 * heading ray and the bomber's heading ray cross ahead of both, and the enemy also points within
 * the base angle. The ray test uses yaw only, in the horizontal XZ plane.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "BomberThreatCollector", menuName = "Scramble/AI/Bomber Threat Collector")]
    public class BomberThreatCollector : AIThreatCollector
    {
        [Header("If an enemy is within this distance, it is elligble to be considered a threat.")]
        [Range(100f, 3000f)]
        [SerializeField] private float _distanceToBeConcernedWithConvergence = 2000.0f;

        public override List<Aircraft> CollectThreats(Aircraft aircraft)
        {
            // Stored in the shared _threats field, so the list returned is the one this call
            // assigns there.
            _threats = base.CollectThreats(aircraft);
            if (_threats.Count > 0)
            {
                return _threats;
            }

            // Reached only when the base check found nothing, so the list starts empty and only
            // the wider test adds to it.
            List<Aircraft> enemies = Airspace.GatherLiveEnemies(aircraft);

            foreach (Aircraft enemy in enemies)
            {
                Vector3 toMe = aircraft._simStates.PhysicsStates.Position - enemy._simStates.PhysicsStates.Position;

                if (toMe.sqrMagnitude <= _distanceToBeConcernedWithConvergence * _distanceToBeConcernedWithConvergence)
                {
                    if (CheckRayIntersection(enemy._simStates.PhysicsStates.Position, enemy._simStates.PhysicsStates.Orientation.eulerAngles, aircraft._simStates.PhysicsStates.Position, aircraft._simStates.PhysicsStates.Orientation.eulerAngles))
                    {
                        if (Vector3.Angle(enemy._simStates.PhysicsStates.Forward(), toMe) <= _threatMinimumAngle)
                        {
                            _threats.Add(enemy);
                        }
                    }
                }
            }

            return _threats;
        }

        /// <summary>
        /// The direction arguments are Euler angles; their x and z are zeroed so only yaw remains,
        /// and that yaw is turned into a heading on the XZ plane. Solves o1 + t1·d1 = o2 + t2·d2.
        /// For example, with an enemy at (0,0) on yaw 0 and the bomber at (10,10) on yaw 270,
        /// denominator is -1, t1 = 10 and t2 = 10, so the rays cross.
        /// </summary>
        bool CheckRayIntersection(Vector3 rayOrigin1, Vector3 directionVector1, Vector3 rayOrigin2, Vector3 directionVector2)
        {
            directionVector1.x = 0;
            directionVector2.x = 0;
            directionVector1.z = 0;
            directionVector2.z = 0;

            Vector3 dir1 = Quaternion.Euler(directionVector1) * Vector3.forward;
            Vector3 dir2 = Quaternion.Euler(directionVector2) * Vector3.forward;

            float x1 = rayOrigin1.x, x2 = rayOrigin2.x;
            float z1 = rayOrigin1.z, z2 = rayOrigin2.z;
            float x3 = dir1.x, x4 = dir2.x;
            float z3 = dir1.z, z4 = dir2.z;

            float denominator = (x4 * z3 - x3 * z4);

            // If the lines are parallel, there is no intersection
            if (Mathf.Abs(denominator) <= float.Epsilon)
            {
                return false;
            }

            float t1 = ((z2 - z1) * x4 - (x2 - x1) * z4) / denominator;
            float t2 = ((z2 - z1) * x3 - (x2 - x1) * z3) / denominator;

            // Check if the intersection point is in front of both rays
            return t1 > 0 && t2 > 0;
        }
    }

}
