/*
 * Builds one day's task list for the campaign and answers lookups over its squadron flights and
 * sections. GenerateTask appends one task per call. It rolls a task type against cumulative
 * chances read from the CampaignManager singleton's CampaignData. It builds a scenario with
 * enemies only when a second roll succeeds. It places the task at a random minute inside the next
 * unfilled day division and attaches intel whose accuracy depends on a third roll. The size of
 * ScheduledTasks at each call drives both the type roll and the division the new task lands in, so
 * tasks have to be generated one after another into the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public class CampaignDailySchedule
    {
        /// <summary>
        /// Tasks in generation order; each one's position matches the day division it was placed
        /// in, counted from the campaign's current time step, and CampaignEventSummaryManager reads
        /// index 0 as the current task.
        /// </summary>
        public List<CampaignScheduleTask> ScheduledTasks = new List<CampaignScheduleTask>();
        public List<SquadronFlight> SquadronFlights = new List<SquadronFlight>();

        public WeatherType Weather;

        #region AUXILIAR_METHODS

        /// <summary>
        /// Scans every section of every flight and returns the first whose SectionID equals id, or
        /// null when none match, which includes the case of no flights at all.
        /// </summary>
        public SquadronSection GetSectionByID(string id)
        {
            for(int i = 0; i < SquadronFlights.Count; i++)
            {
                for (int j = 0; j < SquadronFlights[i].Sections.Count; j++)
                {
                    if(SquadronFlights[i].Sections[j].SectionID == id)
                    {
                        return SquadronFlights[i].Sections[j];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search over the flights; the first match on FlightID wins, null if none.
        /// </summary>
        public SquadronFlight GetFlightByID(string id)
        {
            for (int i = 0; i < SquadronFlights.Count; i++)
            {
                if (SquadronFlights[i].FlightID == id)
                {
                    return SquadronFlights[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Precondition: the pilot's BelongingSectionID must name a section in these flights,
        /// because the lookup result is used without a null check.
        /// </summary>
        public void RemovePilotFromSections(CampaignPilotToken pilotToRemove)
        {
            var section = GetSectionByID(pilotToRemove.BelongingSectionID);
            section.RemovePilot(pilotToRemove);
        }

        /// <summary>
        /// Returns one entry per task, in the same order as ScheduledTasks; tasks that rolled no
        /// enemies contribute null entries, so callers must expect nulls.
        /// </summary>
        public List<ScenarioDefinition> GetScheduledScenarios()
        {
            List<ScenarioDefinition> scenarios = new List<ScenarioDefinition>();

            for(int i = 0; i < ScheduledTasks.Count; i++)
            {
                scenarios.Add(ScheduledTasks[i].scheduledScenario);
            }

            return scenarios;
        }


        #endregion //

        #region TASK_GENERATION_METHODS

        public void GenerateTask()
        {
            ScheduleTaskType taskType;
            // Base roll in [0, 1]; it is compared against cumulative thresholds below, not against
            // each chance on its own.
            float taskChance = UnityEngine.Random.value;

            float standDownPercentageChance = PersistentSingleton<CampaignManager>.Instance.CampaignData.GetStandDownPercentageChance();
            // Each threshold adds the next chance to the previous one. Example: chances 0.2, 0.3,
            // 0.3 and 0.2 give thresholds 0.2, 0.5, 0.8 and 1.0, so a roll of 0.6 picks Standby.
            float channelPatrolPercentageChance = standDownPercentageChance + PersistentSingleton<CampaignManager>.Instance.CampaignData.GetChannelPatrolPercentageChance();
            float standbyPercentageChance = channelPatrolPercentageChance + PersistentSingleton<CampaignManager>.Instance.CampaignData.GetStandByPercentageChance();
            float raidPercentageChance = standbyPercentageChance + PersistentSingleton<CampaignManager>.Instance.CampaignData.GetRaidPercentageChance();

            // Every stand-down already scheduled pushes the roll up by 0.33, with the total push
            // clamped to 1, which makes another stand-down less likely. Example: one existing
            // stand-down and a base roll of 0.1 give 0.43, which with the thresholds above selects
            // ChannelPatrol instead of StandDown.
            taskChance = taskChance + Mathf.Clamp01(0.33f * ScheduledTasks.Where(taskToCheck => taskToCheck.taskType == ScheduleTaskType.StandDown).Count());
            // Once the non-stand-down tasks reach the day's maximum, the roll becomes 0, which
            // lands on StandDown as long as that chance is not negative; a maximum of 0 forces
            // this on every call.
            if (ScheduledTasks.Where(taskToCheck => taskToCheck.taskType != ScheduleTaskType.StandDown).Count() >= PersistentSingleton<CampaignManager>.Instance.CampaignData.GetMaxDailyTasks())
            {
                taskChance = 0;
            }

            if (taskChance <= standDownPercentageChance)
            {
                taskType = ScheduleTaskType.StandDown;
            }
            else if (taskChance <= channelPatrolPercentageChance)
            {
                taskType = ScheduleTaskType.ChannelPatrol;
            }
            else if (taskChance <= standbyPercentageChance)
            {
                taskType = ScheduleTaskType.Standby;
            }
            else if (taskChance <= raidPercentageChance)
            {
                taskType = ScheduleTaskType.Raid;
            }
            else
            {
                // Rolls above the last threshold fall back to StandDown; this happens when the
                // pushed roll exceeds the sum of the chances.
                taskType = ScheduleTaskType.StandDown;
            }

            // Null when the task has no enemies; the intel step below treats null as a scenario of
            // strength 1.
            ScenarioDefinition scenarios = GenerateScenarioBasedOnTask(taskType);

            // The slot is the current time step plus the tasks already scheduled, wrapped by the
            // number of day divisions. Example: 3 divisions, current step 1 and one task already
            // scheduled give slot 2.
            int nextTimeStepToSchedule = (PersistentSingleton<CampaignManager>.Instance.CampaignData._currentCampaignTimeStep + ScheduledTasks.Count) % PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.DateLoopDivisionsName.Count;
            // The slot ends where the following division starts; past the last division the
            // campaign's EndDayTime is used instead, as for index 3 in the example above.
            string nextTimeStepStart = GetNextTimeStep(nextTimeStepToSchedule + 1);

            CampaignDayTime scenarioOccurence = GenerateTimeOccurrence(PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.DateLoopDivisionsName[nextTimeStepToSchedule], nextTimeStepStart);
            CampaignScheduleTask newScheduledTask = new CampaignScheduleTask()
            {
                taskType = taskType,
                scheduledScenario = scenarios,
                scenarioTimeOccurrence = scenarioOccurence
            };

            // One roll is shared by both intel estimates, so a report is reliable or unreliable
            // about strength and appearance together.
            float intelStrength = UnityEngine.Random.value;

            int enemyStrengthIntel = GetEnemyStrengthIntelFromReliability(newScheduledTask, intelStrength);
            float enemyAppearenceIntel = GetEnemyAppearanceIntelFromReliability(newScheduledTask, intelStrength);

            CampaignIntel generatedIntel = new CampaignIntel()
            {
                IntelStrength = intelStrength,
                EnemyStrength = enemyStrengthIntel,
                EnemyAppearanceLikelyhood = enemyAppearenceIntel
            };

            newScheduledTask.taskIntel = generatedIntel;

            ScheduledTasks.Add(newScheduledTask);
        }

        /// <summary>
        /// Returns the start-time name of division nextTimeStep, or the day's end time when the
        /// index is past the last division.
        /// </summary>
        private string GetNextTimeStep(int nextTimeStep)
        {
            if(nextTimeStep < PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.DateLoopDivisionsName.Count)
            {
                return PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.DateLoopDivisionsName[nextTimeStep];
            }
            else
            {
                return PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.EndDayTime;
            }
        }

        /// <summary>
        /// Reads both times as digit strings whose last two characters are minutes and the rest
        /// hours, converts them to minutes since midnight and draws a minute between them. Example:
        /// "0930" and "1200" give 570 and 720, and a draw of 615 becomes 10:15. Strings under three
        /// characters, or with non-digits, throw from the indexing or from int.Parse.
        /// </summary>
        private CampaignDayTime GenerateTimeOccurrence(string time, string nextTime)
        {
            char[] hourDefinition = time.ToCharArray();
            string minuteDefinition = time[time.Length - 2].ToString() + time[time.Length - 1].ToString();
            string hour = "";

            for (int i = 0; i < hourDefinition.Length - 2; i++)
            {
                hour = hour + hourDefinition[i].ToString();
            }

            int hourParsed = int.Parse(hour);
            int minutesParsed = int.Parse(minuteDefinition);

            int currentTimeTotalValue = (hourParsed * 60) + minutesParsed;

            char[] hourDefinitionNext = nextTime.ToCharArray();
            string minuteDefinitionNext = nextTime[nextTime.Length - 2].ToString() + nextTime[nextTime.Length - 1].ToString();
            string hourNext = "";

            for (int i = 0; i < hourDefinitionNext.Length - 2; i++)
            {
                hourNext = hourNext + hourDefinitionNext[i].ToString();
            }

            int hourParsedNext = int.Parse(hourNext);
            int minutesParsedNext = int.Parse(minuteDefinitionNext);

            int nextTimeTotalValue = (hourParsedNext * 60) + minutesParsedNext;

            // Both bounds are ints, so this is Unity's integer Range: the start minute is
            // inclusive and the end exclusive, and equal bounds return the start.
            float totalValueOccurence = UnityEngine.Random.Range(currentTimeTotalValue, nextTimeTotalValue);
            // Splits the total minutes into clock parts, e.g. 615 gives 10 hours and 15 minutes.
            int minutes = (int)totalValueOccurence % 60;
            int hours = (int)totalValueOccurence / 60;

            var timeOccurence = new CampaignDayTime() { Minutes = minutes, Hours = hours };

            return timeOccurence;
        }

        /// <summary>
        /// Decides how many enemy flights the task brings, then builds a random scenario only when
        /// that number is positive; otherwise it returns null.
        /// </summary>
        public ScenarioDefinition GenerateScenarioBasedOnTask(ScheduleTaskType task)
        {
            int enemyFlightsAmount = 0;
            // A single roll gates enemy presence for every task type; it succeeds when it falls
            // below that type's mission chance for the current day.
            float enemySpawnChance = UnityEngine.Random.value;

            switch (task)
            {
                case ScheduleTaskType.StandDown:
                    enemyFlightsAmount = 0;
                    break;

                case ScheduleTaskType.ChannelPatrol:
                    if (enemySpawnChance < PersistentSingleton<CampaignManager>.Instance.CampaignData.GetChannelPatrolMissionPercentageChance())
                    {
                        enemyFlightsAmount = 1;
                    }
                    break;

                case ScheduleTaskType.Standby:
                    if (enemySpawnChance < PersistentSingleton<CampaignManager>.Instance.CampaignData.GetStandByMissionPercentageChance())
                    {
                        // Integer Range excludes the upper bound, so a successful standby roll
                        // gives 2 or 3 flights.
                        enemyFlightsAmount = UnityEngine.Random.Range(2, 4);
                    }
                    break;

                case ScheduleTaskType.Raid:
                    if (enemySpawnChance < PersistentSingleton<CampaignManager>.Instance.CampaignData.GetRaidMissionPercentageChance())
                    {
                        // With bounds 3 and 4, a successful raid roll always gives exactly 3
                        // flights.
                        enemyFlightsAmount = UnityEngine.Random.Range(3, 4);
                    }
                    break;

                default:
                    enemyFlightsAmount = 0;
                    break;
            }

            ScenarioDefinition scenarioDefinition = null;

            if (enemyFlightsAmount > 0)
            {
                scenarioDefinition = ScenarioDefinition.GenerateRandomScenario(enemyFlightsAmount, enemyFlightsAmount);
            }

            return scenarioDefinition;
        }
        #endregion //

        #region INTEL_GENERATION_METHODS

        /// <summary>
        /// Estimates enemy strength as three per enemy section, or 1 when there is no scenario,
        /// then shifts it by random noise whose size shrinks as intelStrength grows; an
        /// intelStrength of 1 returns the true figure. Example: 2 sections give 6, and with
        /// intelStrength 0.5 and a noise roll of 0.9 the factor is 0.8 × 0.5 = 0.4, the shift
        /// rounds 2.4 to 2, and the report is 8. The result is clamped to 1–12.
        /// </summary>
        private int GetEnemyStrengthIntelFromReliability(CampaignScheduleTask task, float intelStrength)
        {
            int strenghtByPilots = 1;

            if (task.scheduledScenario != null)
            {
                strenghtByPilots = task.scheduledScenario.LuftwaffeSections.Count * 3;
            }

            float differenceFactor = (UnityEngine.Random.value * 2 - 1) * (1.0f - intelStrength);

            int difference = Mathf.RoundToInt(strenghtByPilots * differenceFactor);

            return Mathf.Clamp(strenghtByPilots + difference, 1, 12);
        }

        /// <summary>
        /// Starts from the task type's real mission chance and adds noise within ±(1 −
        /// intelStrength), clamped to [0, 1]. Example: chance 0.6, intelStrength 0.7 and a noise
        /// roll of 0.25 give 0.6 − 0.15 = 0.45.
        /// </summary>
        private float GetEnemyAppearanceIntelFromReliability(CampaignScheduleTask task, float intelStrength)
        {
            float mainEnemySpawnChance = 0;

            switch (task.taskType)
            {
                case ScheduleTaskType.StandDown:
                    mainEnemySpawnChance = 0;
                    break;

                case ScheduleTaskType.ChannelPatrol:
                    mainEnemySpawnChance = PersistentSingleton<CampaignManager>.Instance.CampaignData.GetChannelPatrolMissionPercentageChance();
                    break;

                case ScheduleTaskType.Standby:
                    mainEnemySpawnChance = PersistentSingleton<CampaignManager>.Instance.CampaignData.GetStandByMissionPercentageChance();
                    break;

                case ScheduleTaskType.Raid:
                    mainEnemySpawnChance = PersistentSingleton<CampaignManager>.Instance.CampaignData.GetRaidMissionPercentageChance();
                    break;

                default:
                    mainEnemySpawnChance = 0;
                    break;
            }

            float differenceFactor = (UnityEngine.Random.value * 2 - 1) * (1.0f - intelStrength);

            return Mathf.Clamp01(mainEnemySpawnChance + differenceFactor);
        }
        #endregion //        
    }
}
