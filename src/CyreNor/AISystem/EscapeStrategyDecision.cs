/*
 * Decides whether an aircraft should escape. Once a configurable turn count has passed, any
 * enabled condition returns true: failed overall health, engine, control or airframe checks, or no
 * gun with ammo left. The checks run in order and stop at the first one that holds; the target and
 * threats are not read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor.AISystem
{

    [CreateAssetMenu(fileName = "EscapeStrategyDecision", menuName = "Scramble/AI/Strategy Decision/Escape")]
    public class EscapeStrategyDecision : AIStrategyDecision
    {
        [Header("For design, maybe we don't want escape immediately")]
        [SerializeField] private int _turnsBeforeEscapeAllowed = 1;

        [Header("Possible conditions to escape using functions from aircraft.cs")]
        [SerializeField] private bool _escapeWhenNotHealthyEnough = true;
        [SerializeField] private bool _escapeWhenEnginesNotHealthy = true;
        [SerializeField] private bool _escapeWhenControlsNotHealthy = true;
        [SerializeField] private bool _escapeWhenAirframeNotHealthy = true;

        [Header("Toggle true and plane will attempt escape when out of ammo")]
        [SerializeField] private bool _escapeWhenNoAmmo = true;

        protected override AIStrategy MyStrategy()
        {
            return AIStrategy.Escape;
        }

        public override bool DoStrategy(Aircraft aircraft, Aircraft target, List<Aircraft> threats)
        {
            // With the default of 1, no escape is chosen on turn index 0.
            if (SimulationMaster.CurrentTurnIndex < _turnsBeforeEscapeAllowed)
                return false;

            if (_escapeWhenNotHealthyEnough && !aircraft.HealthyEnoughToContinue())
            {
                return true;
            }

            if (_escapeWhenEnginesNotHealthy && !aircraft.EnginesAreHealthy())
            {
                return true;
            }

            if (_escapeWhenControlsNotHealthy && !aircraft.ControlsAreHealthy())
            {
                return true;
            }

            if (_escapeWhenAirframeNotHealthy && !aircraft.AirframeIsIntact())
            {
                return true;
            }

            if (_escapeWhenNoAmmo)
            {
                bool foundAmmo = false;

                // One gun with ammo is enough to continue. An empty Weapons collection counts as
                // being out of ammo.
                foreach (Gun gun in aircraft.Weapons)
                {
                    if (gun.AmmoRemaining > 0)
                    {
                        foundAmmo = true;
                        break;
                    }
                }

                if (!foundAmmo)
                    return true;
            }

            return false;
        }
    }

}
