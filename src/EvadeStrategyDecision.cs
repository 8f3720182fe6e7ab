using System.Collections.Generic;
using CyreNor.AISystem;
using UnityEngine;
using CyreNor;

/// <summary>
/// Chooses an enemy aircraft (who wishes to inhibit our own) to "evade" - basically, we want to increase distance
/// from this threat, as it may be in a good position to engage us in aerial combat
/// </summary>
[CreateAssetMenu(fileName = "EvadeStrategyDecision", menuName = "Scramble/AI/Strategy Decision/Evade")]
public class EvadeStrategyDecision : AIStrategyDecision
{
    protected override AIStrategy MyStrategy()
    {
        return AIStrategy.Evade;
    }

    /// <summary>
    /// Evade as soon as any threat exists; a null list would throw.
    /// </summary>
    public override bool DoStrategy(Aircraft aircraft, Aircraft target, List<Aircraft> threats)
    {
        return threats.Count > 0;
    }
}
