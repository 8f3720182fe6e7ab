/*
 * A strategy asset for advancing to the target. Its DoStrategy returns false for every input, so
 * this check on its own never reports that the strategy applies.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "AdvanceStrategyDecision", menuName = "Scramble/AI/Strategy Decision/Advance To Target")]
    public class AdvanceStrategyDecision : AIStrategyDecision
    {
        protected override AIStrategy MyStrategy()
        {
            return AIStrategy.AdvanceToTarget;
        }

        public override bool DoStrategy(Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats)
        {
            return false;
        }
    }
}
