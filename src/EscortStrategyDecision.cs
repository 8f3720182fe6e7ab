/*
 * An AI strategy asset for Escort. DoStrategy checks its conditions in order: an optional
 * target-range check, then the nearest friendly bomber, then an optional threat check around that
 * bomber. It returns true only when the target is outside the range (if that check is on), a
 * bomber exists, and the collector (if used and assigned) finds no threats to it.
 */
using System.Collections.Generic;
using CyreNor.AISystem;
using UnityEngine;
using CyreNor;

/// <summary>
/// Chooses to escort the nearest friendly bomber, unless the target is within engagement range or the bomber is threatened
/// </summary>
[CreateAssetMenu(fileName = "EscortStrategyDecision", menuName = "Scramble/AI/Strategy Decision/Escort")]
public class EscortStrategyDecision : AIStrategyDecision
{
    [Header("Threat Collector for \"My Bomber\"")]
    [SerializeField] private bool _useThreatCollector = true;
    [SerializeField] private AIThreatCollector _threatCollector;
    
    [Header("This aircraft to target aircraft distance")]
    [SerializeField] private bool _breakEscortWhenTargetInRange = true;
    [SerializeField] private float _targetDistanceToEngage = 400f;
    
    protected override AIStrategy MyStrategy()
    {
        return AIStrategy.Escort;
    }
    
    public override bool DoStrategy(Aircraft aircraft, Aircraft target, List<Aircraft> threats)
    {
        if (_breakEscortWhenTargetInRange)
        {
            // Squared distances are compared to avoid a square root. With the default of 400, a
            // target closer than 160000 squared units breaks the escort.
            if ((target._simStates.PhysicsStates.Position - aircraft._simStates.PhysicsStates.Position).sqrMagnitude <
                _targetDistanceToEngage * _targetDistanceToEngage)
            {
                return false;
            }    
        }
        
        var myBomber = Airspace.NearestFriendlyBomber(aircraft);

        if (myBomber != null)
        {
            if (_useThreatCollector && _threatCollector != null)
            {
                // Any threat to the bomber breaks the escort. A missing collector or an unticked
                // flag skips this check.
                if (_threatCollector.CollectThreats(myBomber).Count > 0)
                {
                    return false;
                }    
            }

            return true;
        }
        
        // Without a friendly bomber there is nothing to escort.
        return false;
    }
}
