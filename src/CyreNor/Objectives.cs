/*
 * Tracks each air force's mission objectives and scores them against the aircraft in an airspace.
 * AirforceObjectives holds one side's list, which starts with a single Attrition objective.
 * SetupObjectives then adds bomber objectives depending on which sides have bombers present.
 * UpdateObjectiveProgress is static and handles one objective per call: it overwrites that
 * objective's CompletionRate with a raw count taken from the aircraft list, then asks the
 * Objective whether that count beats its threshold. Objective stores the type, the current count
 * and the threshold, and formats the result as text.
 */
using System.Collections.Generic;
using System.Linq;
using CyreNor;

namespace CyreNor
{
    [System.Serializable]
    public class AirforceObjectives
    {
        public AirForceType Airforce;
        /// <summary>
        /// Every new instance starts with one Attrition objective whose threshold is 0.5, so a side
        /// with no bombers in play still has something to score.
        /// </summary>
        public List<Objective> Objectives = new List<Objective> { new Objective(Objective.ObjectiveType.Attrition, 0.5f) };

        public AirforceObjectives(AirForceType airforce)
        {
            Airforce = airforce;
        }

        /// <summary>
        /// Counts bombers per side in one pass, then adds at most one defensive and one offensive
        /// bomber objective. Each is added only if neither type of its pair is already in the list,
        /// so a second call with the same airspace adds nothing. Escort counts as the defensive
        /// type and Intercept as the offensive one, though this method only ever creates
        /// DefendBombers and KillBombers.
        /// </summary>
        public void SetupObjectives(List<Aircraft> airspaceToCheck)
        {
            int numFriendlyBombers = 0;
            int numEnemyBombers = 0;

            foreach (var aircraft in airspaceToCheck)
            {
                if (aircraft.IsBomber)
                {
                    // Any air force other than this one counts as the enemy.
                    if (aircraft.info.airForce == Airforce)
                    {
                        numFriendlyBombers++;
                    }
                    else
                    {
                        numEnemyBombers++;
                    }
                }
            }

            // set up defend objectives if there are friendly bombers to defend
            if (numFriendlyBombers > 0)
            {
                var defendBomberObj = Objectives.Where(objective => objective.Type == Objective.ObjectiveType.DefendBombers || objective.Type == Objective.ObjectiveType.EscortBombers).FirstOrDefault();
                if (defendBomberObj == null)
                {
                    float requiredCompletionRate = 0.5f;
                    Objectives.Add(new Objective(Objective.ObjectiveType.DefendBombers, requiredCompletionRate));
                }
            }

            if (numEnemyBombers > 0)
            {
                var killBomberObj = Objectives.Where(objective => objective.Type == Objective.ObjectiveType.KillBombers || objective.Type == Objective.ObjectiveType.InterceptBombers).FirstOrDefault();
                if (killBomberObj == null)
                {
                    float requiredCompletionRate = 0.5f;
                    Objectives.Add(new Objective(Objective.ObjectiveType.KillBombers, requiredCompletionRate));
                }
            }
            
        }

        /// <summary>
        /// Rates are absolute aircraft counts, not fractions, and the previous CompletionRate is
        /// replaced on every call. With the 0.5 thresholds set by SetupObjectives, a count of 1 or
        /// more passes, because IsObjectiveAchieved uses a strict greater-than.
        /// </summary>
        public static bool UpdateObjectiveProgress(AirForceType airforce, Objective objective, List<Aircraft> airspaceToCheck)
        {
            switch (objective.Type)
            {
                case Objective.ObjectiveType.KillBombers:
                    
                    // Counts enemy bombers shot down.
                    float enemyToKill = 0;
                    foreach (var ac in airspaceToCheck)
                    {
                        if (ac.IsBomber && ac.info.airForce != airforce) // if it's an enemy bomber
                        {
                            if (ac._simStates.IsDead)
                            {
                                enemyToKill += 1; // progress
                            }
                        }
                    }

                    objective.CompletionRate = enemyToKill;
                    
                    break;
                case Objective.ObjectiveType.DefendBombers:

                    float friendostSurvived = 0;
                    foreach (var ac in airspaceToCheck)
                    {
                        if (ac.IsBomber && ac.info.airForce == airforce) // if it's our bomber
                        {
                            if (!ac._simStates.IsDead)
                            {
                                friendostSurvived += 1; // progress
                            }
                        }
                    }
                    objective.CompletionRate = friendostSurvived;
                    
                    break;
                // Counts enemy bombers whose damage state is not IsEscaped, whether they are dead
                // or alive.
                case Objective.ObjectiveType.InterceptBombers:

                    float untouchedBombers = 0;
                    foreach (var ac in airspaceToCheck)
                    {
                        if (ac.IsBomber)
                        {
                            if (ac.info.airForce != airforce) // if it's enemy bomber 
                            {
                                if (!ac._simStates.DamageStates.IsEscaped) // and it's not escaped
                                {
                                    untouchedBombers += 1; // progress
                                }
                            }
                        }
                    }
                    
                    objective.CompletionRate = untouchedBombers;
                    
                    break;
                case Objective.ObjectiveType.EscortBombers:

                    float friendliesDoepedAround = 0;
                    foreach (var ac in airspaceToCheck)
                    {
                        if (ac.IsBomber && ac.info.airForce == airforce) // if it's our bomber
                        {
                            // EscortBombers tests IsAlive_SimStates, where DefendBombers above
                            // tests the negation of IsDead.
                            if (ac.IsAlive_SimStates)
                            {
                                friendliesDoepedAround += 1; // progress
                            }
                        }
                    }

                    
                    objective.CompletionRate = friendliesDoepedAround; // progress
                    
                    break;
                case Objective.ObjectiveType.Survive:
                    
                    float surviving = 0;
                    foreach (var ac in airspaceToCheck)
                    {
                        // Counts every living aircraft of this side, bombers and fighters alike.
                        if (ac.info.airForce == airforce && ac.IsAlive_SimStates)
                        {
                            surviving += 1;
                        }
                    }

                    objective.CompletionRate = surviving; // progress
                    
                    break;

                // Here team tallies this side's dead aircraft and us tallies the dead aircraft of
                // every other side. Example: 3 enemy losses and 2 own losses give 3 - 2 = 1, which
                // beats the default 0.5 threshold; equal losses give 0 and fail it.
                case Objective.ObjectiveType.Attrition:
                    float team = 0;
                    int us = 0;
                    
                    foreach (var ac in airspaceToCheck)
                    {
                        if (ac.info.airForce == airforce)
                        {
                            if (ac._simStates.IsDead)
                            {
                                team += 1;
                            }
                        }
                        else if (ac._simStates.IsDead)
                        {
                            us += 1;
                        }
                    }

                    float aircraftAdvantage = us - team; // if positive it's upside. if zero it's parity. if negative it's bad.
                    
                    objective.CompletionRate = aircraftAdvantage;
                    
                    break;
                default: break;
            }

            return objective.IsObjectiveAchieved();
        }
    }


    [System.Serializable]
    public class Objective
    {
        public enum ObjectiveType
        {
            KillBombers, DefendBombers, InterceptBombers, EscortBombers, Survive, Attrition
        }
        
        /// <summary>
        /// Holds a raw count, or for Attrition a signed difference in losses, as written by
        /// UpdateObjectiveProgress.
        /// </summary>
        public float CompletionRate;
        public ObjectiveType Type = ObjectiveType.Attrition;
        public float MinimumCompletionRateRequirement = 1.0f;

        public Objective(ObjectiveType type, float completionRateRequirement)
        {
            Type = type;
            MinimumCompletionRateRequirement = completionRateRequirement;
        }

        public bool IsObjectiveAchieved()
        {
            // Strictly greater, so a rate equal to the requirement is not achieved.
            return CompletionRate > MinimumCompletionRateRequirement;
        }

        /// <summary>
        /// Attrition prints a signed difference with '+' added only for positive values, for
        /// example '+1 = GOOD'; zero prints bare and negatives carry their own minus. Other types
        /// print count over threshold, for example '0/0.5 = BAD'.
        /// </summary>
        public string AssessObjectiveAsString()
        {
            string result = "";

            if (Type == ObjectiveType.Attrition)
            {
                if (CompletionRate > 0)
                {
                    result += "+";
                }
                result += CompletionRate.ToString();
            }
            else
            {
                result = CompletionRate.ToString() + "/" + MinimumCompletionRateRequirement.ToString();
            }
            
            if (IsObjectiveAchieved())
            {
                result += " = GOOD";
            }
            else
            {
                result += " = BAD";
            }

            return result;
        }
        
    }
}
