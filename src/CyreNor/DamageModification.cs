/*
 * Describes how damage alters the flight model as ratio reductions, control biases and lift and
 * drag changes, and lets several parts' effects be summed with +.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct DamageModification
    {
        public float ThrustRatioReduction;
        public float RudderRatioReduction;
        public float ElevatorRatioReduction;
        public float AileronRatioReduction;
        public float RollBias;
        public float PitchBias;
        public float YawBias;

        public float LiftScalarReduction;
        public float DragRatioAddition;

        /// <summary>
        /// Reductions are capped at 1 but not floored, lift reduction stays in 0..1, drag addition
        /// is floored at -1, and biases add without limit; thrust reductions of 0.7 and 0.5 combine
        /// to 1, not 1.2.
        /// </summary>
        public static DamageModification operator +(DamageModification a, DamageModification b)
        {
            return new DamageModification()
            {
                ThrustRatioReduction = Mathf.Min(a.ThrustRatioReduction + b.ThrustRatioReduction, 1f),

                RudderRatioReduction = Mathf.Min(a.RudderRatioReduction + b.RudderRatioReduction, 1f),
                ElevatorRatioReduction = Mathf.Min(a.ElevatorRatioReduction + b.ElevatorRatioReduction, 1f),
                AileronRatioReduction = Mathf.Min(a.AileronRatioReduction + b.AileronRatioReduction, 1f),

                RollBias = a.RollBias + b.RollBias,
                PitchBias = a.PitchBias + b.PitchBias,
                YawBias = a.YawBias + b.YawBias,

                LiftScalarReduction = Mathf.Clamp(a.LiftScalarReduction + b.LiftScalarReduction, 0f, 1f),
                DragRatioAddition = Mathf.Clamp(a.DragRatioAddition + b.DragRatioAddition, -1f, float.PositiveInfinity)
            };
        }

        /// <summary>
        /// Fields not set here default to zero too, so this equals a plain new
        /// DamageModification().
        /// </summary>
        public static DamageModification HealthyModification()
        {
            return new DamageModification()
            {
                ThrustRatioReduction = 0f,
                RudderRatioReduction = 0f,
                ElevatorRatioReduction = 0f,
                AileronRatioReduction = 0f,
                RollBias = 0f,
            };
        }
    }
}
