/*
 * Per-AI configuration asset that bundles the threat collector, target decider, an ordered
 * strategy decision list with a fallback, strategy-to-heuristic maps and a default move set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "AISettings", menuName = "Scramble/AI/AI Player Personality")]
    public class AIPlayerPersonality : ScriptableObject
    {
        [Header("Budget")]
        public int _refinementCount = 3;

        [Header("Pre Goal Decision Data Collection")]
        [SerializeField]
        AIThreatCollector _threatCollector;
        [SerializeField]
        AITargetDecider _targetDecider;
        [Header("Goal Decision Fallthrough Stack")]
        [SerializeField]
        List<AIStrategyDecision> _strategyDecisions;
        [SerializeField]
        AIStrategy _fallbackStrategy = AIStrategy.AdvanceToTarget;

        [Header("Strategy to Heursitic Map")]
        [SerializeField]
        List<AIStrategyHeursticMap> _heursticMap;

        [Header("MoveSets")]
        [Space]
        [SerializeField] AIMoveSet _defaultMoveSet;

        public AIThreatCollector ThreatCollector { get => _threatCollector;}
        public AITargetDecider TargetDecider { get => _targetDecider;}
        /// <summary>
        /// Returns a new queue each time, so decisions can be dequeued in order without touching
        /// the serialized list.
        /// </summary>
        public Queue<AIStrategyDecision> StrategyQueue { get => new Queue<AIStrategyDecision>(_strategyDecisions); }
        public AIStrategy FallbackStrategy { get => _fallbackStrategy; }
        /// <summary>
        /// The first map whose strategy matches wins; with no match the result is null, so callers
        /// must handle a missing heuristic set.
        /// </summary>
        public Queue<AIHeuristic> GetHeuristicsForStrategy(AIStrategy strategy)
        {
            foreach (var heursiticsForStrategy in _heursticMap)
            {
                if(heursiticsForStrategy.Strategy == strategy)
                {
                    return heursiticsForStrategy.HeuristicQueue;
                }
            }
            return null;
        }

        public AIMoveSet DefaultMoveSet { get => _defaultMoveSet;}
    }
}
