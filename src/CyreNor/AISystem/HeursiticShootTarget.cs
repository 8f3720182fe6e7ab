/*
 * Rewards a move for each sampled predicted step at which the aircraft's nose is within a firing
 * angle of the enemy's predicted position at the same step, and marks such moves as firing.
 */
using UnityEngine;

namespace CyreNor.AISystem
{
    [CreateAssetMenu(fileName = "HeursiticShootTarget", menuName = "Scramble/AI/Heuristic/Shoot Target")]
    public class HeursiticShootTarget : AIHeuristic
    {
        [Header("Heuristic: Shoot Target")]
        [SerializeField] protected int _stepsToIncrementToTestShootSolution = 1;
        [SerializeField] protected float _angleToPassFiringSolution = 7.5f;
        [SerializeField] protected float _bonusScorePerFiringSolution = 1f;
        [SerializeField] protected float _scalingScorePerFiringSolution = 1f;

        public override AIHeuristicType HeuristicType()
        {
            return AIHeuristicType.ShootTarget;
        }

        public override void ApplyHeuristicToMove(AircraftMoveData move, int generation, Aircraft aircraft, Aircraft target, System.Collections.Generic.List<Aircraft> threats, AircraftMoveData enemyData)
        {
            // The same index is used for both predictions, so enemyData must have at least as many
            // predicted states as the move, and the step size must be positive for the loop to
            // advance.
            for (int i = 0; i < move.predictedStates.Length; i += _stepsToIncrementToTestShootSolution)
            {
                AircraftPhysicsStates myStates = move.predictedStates[i].PhysicsStates;
                AircraftPhysicsStates enemyStates = enemyData.predictedStates[i].PhysicsStates;

                // The angle is taken to the enemy's plain position, with no bullet lead applied.
                float angleToEnemy = Vector3.Angle(myStates.Forward(), (enemyStates.Position - myStates.Position));

                // if we are under the angle, we have a firing solution
                if (angleToEnemy < _angleToPassFiringSolution)
                {
                    // Example with the defaults: an angle of 3° gives 1 + (1 - 3/7.5) × 1 = 1.6
                    // for that step.
                    move.heuristicScore += _bonusScorePerFiringSolution;

                    // the closer we are, the greater the bonus
                    move.heuristicScore += (1.0f - (angleToEnemy / _angleToPassFiringSolution)) * _scalingScorePerFiringSolution;

                    // note that we are firing
                    move.isFiring = true;
                }
            }
        }
    }

}
