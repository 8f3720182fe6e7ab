/*
 * Kinds of heuristic an AI can score, grouped by the comments into safety, utility, geometry,
 * personality and consolidated sets. None holds value zero, so a field left at its default reads
 * as no heuristic.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    public enum AIHeuristicType
    {
        None,

        // Safety
        OceanImpact,

        // Danger/Utility
        ShootTarget,
        Evade,

        // Geometry
        PointingAtTarget,
        Speed,
        Uprightness,

        // Personality
        Altitude,
        CloserToTarget,

        // New consolidated types
        HasAShot,
        BehindTarget,
        Collision,
        BlackOut,
        NearBomber,
        Escape
    }
}
