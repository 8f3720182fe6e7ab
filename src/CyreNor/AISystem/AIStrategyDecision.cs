/*
 * A base asset for strategy checks: each subclass names its AIStrategy and decides through
 * DoStrategy whether that strategy applies to an aircraft, given its target and threats.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    public abstract class AIStrategyDecision : ScriptableObject
    {
        protected abstract AIStrategy MyStrategy();

        public abstract bool DoStrategy(Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats);

        public AIStrategy Strategy => MyStrategy();

        protected AIManager _aiManager => ScrambleEngineManager.AIManager;
    }
}
