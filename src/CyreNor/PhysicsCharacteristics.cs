/*
 * Stores two physics constants and a Default preset: gravity coefficient 2 and a 0.02 s timestep,
 * which is 50 steps per second.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct PhysicsCharacteristics
    {
        //Constants Generation
        public float GravityCoefficient;
        public float PhysicsTimestep;

        public static PhysicsCharacteristics Default => new PhysicsCharacteristics()
        {
            GravityCoefficient = 2.0f,
            PhysicsTimestep = 0.02f
        };
    }
}
