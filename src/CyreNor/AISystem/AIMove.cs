/*
 * Holds a node of the AI move search tree and a move template asset. Each AircraftMoveData stores
 * one candidate input, its predicted states and its own heuristic score, and links to a parent and
 * children. Its deep score takes the best value found among its children and caches it. Its
 * control inputs property turns the stored turn/climb input and flags into the aircraft's full
 * control inputs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor.AISystem
{
    public class AircraftMoveData
    {
        public AircraftMoveData parent;
        /// <summary>
        /// Starts empty; a node with no children counts as a leaf when deep scores are calculated.
        /// </summary>
        public List<AircraftMoveData> children = new List<AircraftMoveData>();
        public bool isTerminalMove = false;
        public Aircraft aircraft;
        public Vector2 input = Vector2.zero;
        public float throttle = 1;
        public bool isFiring = false;
        public bool tryEscape = false;
        public bool tryBail = false;
        /// <summary>
        /// Heuristics add to this value, starting from a small positive base.
        /// </summary>
        public float heuristicScore = 0.1f;
        /// <summary>
        /// Negative infinity marks the deep score as not yet calculated.
        /// </summary>
        private float deepHeuristicScore = float.NegativeInfinity;
        /// <summary>
        /// Adds the best child's deep score, weighted by 0.1 raised to the generation, to this
        /// node's own score; a leaf uses its own score instead.
        /// </summary>
        private float CalculateDeepHeuristicScore(float generation, float maxGenerations)
        {
            float deepScore = 0;
            if(children != null && children.Count > 0)
            {
                deepScore = float.NegativeInfinity;
                foreach (var child in children)
                {
                    // Children are passed the same generation value this node received.
                    float score = child.GetDeepHeuristicScore(generation, maxGenerations);
                    if (score > deepScore)
                    {
                        deepScore = score;
                    }
                }
            }
            else
            {
                deepScore = heuristicScore;
            }
            // With generation 1, an own score of 2 and a best child score of 10, the result is 2 +
            // 0.1 * 10 = 3.
            return heuristicScore + Mathf.Pow(0.1f, generation) * deepScore;
        }

        public float GetDeepHeuristicScore(float generation, float maxGenerations)
        {
            // Calculated once and then cached; later changes to children or heuristicScore are not
            // reflected after the first call.
            if (float.IsNegativeInfinity(deepHeuristicScore))
            {
                deepHeuristicScore = CalculateDeepHeuristicScore(generation, maxGenerations);
            }
            return deepHeuristicScore;
        }
        public AircraftGameplayStates[] predictedStates;
        public ControlInputs controlInputs
        {
            get
            {
                // Converted again on every read, then the move's fire, escape, bail and throttle
                // values are written over the result.
                var convertedInputs = aircraft.ConvertTurnClimbToThreeAxis(input);
                
                convertedInputs.FireGuns = isFiring;
                convertedInputs.TryEscape = tryEscape;
                convertedInputs.Bailout = tryBail;
                convertedInputs.Throttle = throttle;
                return convertedInputs;
            }
        }
    }


    [CreateAssetMenu(fileName = "AIMove", menuName = "Scramble/AI/Move")]
    public class AIMove : ScriptableObject
    {
        /// <summary>
        /// Each move list starts with a single zero input.
        /// </summary>
        [SerializeField] Vector2 _primaryMove = Vector2.zero;
        [SerializeField] List<Vector2> _secondaryMoves = new List<Vector2>() { Vector2.zero};
        [SerializeField] List<Vector2> _tertiaryMoves = new List<Vector2>() { Vector2.zero};
        public Vector2 PrimaryMove { get => _primaryMove;}
        public List<Vector2> SecondaryMoves { get => _secondaryMoves;}
        public List<Vector2> TertiaryMoves { get => _tertiaryMoves;}
    }
}
