/*
 * A strategy asset for bailing out. Its DoStrategy returns false for every input, so this check on
 * its own never reports that the strategy applies.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "BailStrategyDecision", menuName = "Scramble/AI/Strategy Decision/Bail")]
    public class BailStrategyDecision : AIStrategyDecision
    {
        protected override AIStrategy MyStrategy()
        {
            return AIStrategy.Bail;
        }

        public override bool DoStrategy(Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats)
        {
            return false;
        }
    }

}
