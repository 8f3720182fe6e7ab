/*
 * Global AI manager settings asset for prediction depth, gun firing, easy-bot refinement and the
 * damaged-engine throttle cut.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "AISettings", menuName = "Scramble/AI/AI Manager Settings")]
    public class AISettings : ScriptableObject
    {
        [Header("AI Manager Settings")]
        public int _maxPredictionDepth = 3;
        public bool _fireGunsEveryMove = true;
        public int _refinementLevelsForEasyBots = 1;
        public bool _escapingPlanesWithDamagedEnginesCutThrottle = true;
    }
}
