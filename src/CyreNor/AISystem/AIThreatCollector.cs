/*
 * Lists the live enemies that are both within a set distance of an aircraft and pointed at it;
 * these are its candidate threats.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CyreNor.AISystem
{
    [CreateAssetMenuAttribute(fileName = "AIThreatCollector", menuName = "Scramble/AI/Threat Collector")]
    public class AIThreatCollector : ScriptableObject
    {
        [Header("If an enemy is within this distance, it is elligble to be considered a threat.")]
        [Range(0, 2000f)] public float _threatMinimumDistance = 100.0f;
        [Header("If an enemy's heading is within this angle, it is elligble to be considered a threat.")]
        [Range(0, 360)] public float _threatMinimumAngle = 15.0f;

        /// <summary>
        /// Not filled by this class; a subclass stores its collected list here.
        /// </summary>
        protected List<Aircraft> _threats;

        public virtual List<Aircraft> CollectThreats(Aircraft aircraft)
        {
            List<Aircraft> threats = new();

            List<Aircraft> enemies = Airspace.GatherLiveEnemies(aircraft);

            foreach (Aircraft enemy in enemies)
            {
                // The vector runs from the enemy to the aircraft, so the angle test below measures
                // how far the enemy's nose is off the line to this aircraft.
                Vector3 toMe = aircraft._simStates.PhysicsStates.Position - enemy._simStates.PhysicsStates.Position;

                // Compares squared lengths to avoid a square root: a limit of 100 is checked
                // against 10000.
                if (toMe.sqrMagnitude <= _threatMinimumDistance * _threatMinimumDistance)
                {
                    // An enemy qualifies when its heading is within _threatMinimumAngle of
                    // pointing straight at the aircraft, 15° by default.
                    if (Vector3.Angle(enemy._simStates.PhysicsStates.Forward(), toMe) <= _threatMinimumAngle)
                    {
                        threats.Add(enemy);
                    }
                }
            }

            return threats;
        }
    }

}
