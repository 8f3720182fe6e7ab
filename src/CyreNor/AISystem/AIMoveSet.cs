/*
 * Serialized asset that pairs a strategy with a projection depth and a list of move templates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "AIMoveSet", menuName = "Scramble/AI/Move Set")]
    public class AIMoveSet : ScriptableObject
    {


        [SerializeField]
        AIStrategy _strategy;

        /// <summary>
        /// Defaults to three levels.
        /// </summary>
        [SerializeField]
        int _projectionDepth = 3;

        [SerializeField]
        List<AIMove> _moves;
        public AIStrategy Strategy { get => _strategy;}
        public int ProjectionDepth { get => _projectionDepth; }
        public List<AIMove> Moves { get => _moves;}
    }
}
