/*
 * Runs the squadron-leader campaign as a single instance, and Start loads SquadronLeaderData from
 * a JSON file in persistentDataPath or starts fresh. FightScenario turns the chosen pilot tokens
 * into a random scenario and loads the match; UpdateStatesFromResult then applies injuries and
 * deaths, adds casualties and logs the result to a file per time step. AdvanceTimeStep moves
 * through four slots a day, and on rollover ProgressDay recovers stamina, releases recovered
 * pilots and saves both squadrons and campaign data. Several setters change data without saving,
 * so their changes persist only with the next save.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class SquadronLeaderManager : MonoBehaviour
    {
        public SquadronLeaderData SQLData { get { return _SQLData; } }
        private SquadronLeaderData _SQLData;

        public bool IsSQLMatch = false;

        private static SquadronLeaderManager _instance;
        public static SquadronLeaderManager Instance { get { return _instance; } }

        private void Awake()
        {
            // A later duplicate destroys its own GameObject and leaves the first instance in
            // place.
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void Start()
        {
            _SQLData = ReadSQLDataFromFile();

            // With no file, reading yields null, and the data is replaced by fresh defaults of day
            // 1, slot 0.
            if (_SQLData == null)
            {
                _SQLData = new SquadronLeaderData();
            }
        }

        #region IO
        private SquadronLeaderData ReadSQLDataFromFile()
        {
            string filePath = Application.persistentDataPath + "/SquadronLeader.json";
            SquadronLeaderData data = null;

            if (File.Exists(filePath))
            {
                StreamReader reader = new StreamReader(filePath);
                // Reads only the first line, which holds the whole document because
                // SaveSQLDataToFile writes compact JsonUtility output. Parse errors reach the
                // caller after finally closes the reader.
                var jsonString = reader.ReadLine();
                try
                {
                    data = JsonUtility.FromJson<SquadronLeaderData>(jsonString);
                }
                catch(Exception e)
                {
                    throw e;
                }
                finally
                {
                    reader.Close();
                }
            }

            return data;
        }

        private void SaveSQLDataToFile()
        {
            string filePath = Application.persistentDataPath + "/SquadronLeader.json";
            string jsonData = JsonUtility.ToJson(_SQLData);

            StreamWriter writer = new StreamWriter(filePath);
            writer.Write(jsonData);
            writer.Close();
        }

        private static void DeleteSQLFile()
        {
            string filePath = Application.persistentDataPath + "/SquadronLeader.json";

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        #endregion

        /// <summary>
        /// Clears the finished-match flag without saving.
        /// </summary>
        public void SetShownAfterActionReport()
        {
            _SQLData.HasFinishedSQLMatch = false;
        }

        public void SetDayStarted()
        {
            _SQLData.HasDayStarted = true;

            SaveSQLDataToFile();
        }

        public void AdvanceTimeStep()
        {
            SQLData.TimeSlot++;
            // TimeSlot runs from 0 to 3, and reaching 4 advances the day and wraps to 0.
            // ProgressDay saves while TimeSlot is still 4, and the save below stores the wrapped
            // value.
            if (SQLData.TimeSlot == 4)
            {
                ProgressDay();
                SQLData.TimeSlot = 0;
            }
            SaveSQLDataToFile();
        }

        private void ProgressDay()
        {
            SQLData.DayCounter++;
            SQLData.HasDayStarted = false;

            // Dead pilots are skipped. With default parameters, available pilots recover 10
            // stamina, while pilots on leave or in hospital recover 40. Hospitalized pilots tick
            // their counter first and become Available once it reaches zero or below.
            List<CampaignPilotToken> tokens = SquadronManager.Instance.CurrentSquadron.GetPilotsAsList();
            for (int i = 0; i < tokens.Count; i++)
            {
                if(tokens[i].state == PilotCampaignState.OnLeave)
                {
                    tokens[i].RecoverStamina(SQLData.Parameters.UnavailablePilotStaminaRecovery);
                }
                else if(tokens[i].state == PilotCampaignState.Available)
                {
                    tokens[i].RecoverStamina(SQLData.Parameters.AvailablePilotStaminaRecovery);
                }
                else if (tokens[i].state == PilotCampaignState.Hospitalized)
                {
                    tokens[i].TickDownAvailableTime();
                    tokens[i].RecoverStamina(SQLData.Parameters.UnavailablePilotStaminaRecovery);
                    if (tokens[i]._timeUntilAvailable <= 0)
                    {
                        tokens[i].state = PilotCampaignState.Available;
                    }
                }
            }

            SquadronManager.Instance.SaveSquadrons();
            SaveSQLDataToFile();
        }

        /// <summary>
        /// Replaces the parameters without saving.
        /// </summary>
        public void SetCampaignParameters(CampaignParameters newParameters)
        {
            SQLData.Parameters = newParameters;
        }

        /// <summary>
        /// Static but needs Instance to exist; it deletes the save file and resets the data to
        /// defaults in memory.
        /// </summary>
        internal static void ClearData()
        {
            DeleteSQLFile();
            Instance._SQLData = new SquadronLeaderData();
        }

        public void UpdateStatesFromResult(DogfightResult result, ReplayDefinition replay)
        {
            for (int i = 0; i < result.PilotBattleResults.BattleResultsList.Count; i++)
            {
                PilotBattleResult pilotBattleResult = result.PilotBattleResults.BattleResultsList[i];
                // Only pilots who lost health change state: destroyed ones become Dead, and the
                // rest are hospitalized for InjuredPilotHospitalDays, 2 by default. Pilots with no
                // health loss keep their state.
                if (pilotBattleResult.PilotLostHealth > 0)
                {
                    if (pilotBattleResult.InPlayMode == InPlayMode.Destroyed)
                    {
                        SquadronManager.Instance.CurrentSquadron.GetPilotByID(pilotBattleResult.pilotID).state = PilotCampaignState.Dead;
                    }
                    else
                    {
                        SquadronManager.Instance.CurrentSquadron.GetPilotByID(pilotBattleResult.pilotID).state = PilotCampaignState.Hospitalized;
                        SquadronManager.Instance.CurrentSquadron.GetPilotByID(pilotBattleResult.pilotID).SetTimeUntilAvailable(SQLData.Parameters.InjuredPilotHospitalDays);
                    }
                }
            }

            SQLData.TotalPlayerLosses += result.PlayerSideCasualties;
            SQLData.TotalEnemyLosses += result.EnemySideCasualties;

            LogResultToFile(result, replay);
        }

        private void LogResultToFile(DogfightResult result, ReplayDefinition replay)
        {
            MatchLog data = new MatchLog();
            data.replay = replay;
            data.DogfightResult = result;

            // The log ID joins the day and time slot digits, so day 5 slot 2 gives 52. Slot 0,
            // which AdvanceTimeStep leaves after a rollover, is read as slot 3 of the previous
            // day, so day 6 slot 0 gives 53.
            int day = SQLData.DayCounter;
            int timeSlot = SQLData.TimeSlot;

            if(timeSlot == 0)
            {
                day--;
                timeSlot = 3;
            }

            int replayID = int.Parse(day.ToString() + timeSlot.ToString());

            data.TimeStep = replayID;

            string directoryPath = Application.persistentDataPath + "/MatchResults/";

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            string filePath = directoryPath + "Result_" + replayID.ToString() + ".txt";
            string jsonData = JsonUtility.ToJson(data);

            // Overwrites any earlier file with the same ID.
            StreamWriter writer = new StreamWriter(filePath, false);
            writer.Write(jsonData);
            writer.Close();
        }

        /// <summary>
        /// Sets the finished flag and leaves match mode without saving.
        /// </summary>
        public void SetFinishedSQLMatch()
        {
            SQLData.HasFinishedSQLMatch = true;
            IsSQLMatch = false;
        }

        public void FightScenario(List<CampaignPilotToken> pilotTokens)
        {
            // Integer Random.Range excludes its upper bound, so the second argument is 2 to 6.
            ScenarioDefinition scenarioDefinition = ScenarioDefinition.GenerateRandomScenarioByAircraftCount(pilotTokens.Count, UnityEngine.Random.Range(2,7));

            //Place relevant pilots into the RAF section
            List<ScenarioAirplaneSlotDefinition> planeSlots = new List<ScenarioAirplaneSlotDefinition>();
            for (int i = 0; i < pilotTokens.Count; i++)
            {
                // Null tokens are skipped, but each kept pilot copies the RAF plane slot at its
                // own index i, so tokens [A, null, C] produce a two-entry list built from slots 0
                // and 2.
                if (pilotTokens[i] != null)
                {
                    ScenarioAirplaneSlotDefinition planeSlot = scenarioDefinition.RAFSections[0].PlaneSlots[i];
                    List<string> traitIDs = new List<string>();
                    for(int j = 0; j < pilotTokens[i]._associatedPilot.Traits.Count; j++)
                    {
                        traitIDs.Add(pilotTokens[i]._associatedPilot.Traits[j].LoadedDefinition.TraitID);
                    }

                    // Copies identity, current stamina and trait IDs into a fresh PilotDefinition
                    // for the match.
                    planeSlot.PilotDef = new PilotDefinition { ImageID = pilotTokens[i]._associatedPilot.ImageID, Name = pilotTokens[i]._associatedPilot.Name, Rank = pilotTokens[i]._associatedPilot.Rank, 
                                                                ID = pilotTokens[i]._associatedPilot.ID, Nationality = pilotTokens[i]._associatedPilot.Nationality, Stamina = pilotTokens[i].GetStaminaPercentage(), TraitIDs = traitIDs };

                    planeSlots.Add(planeSlot);
                }
            }
            // Rebuilds section 0 with the new plane list and the current squadron's ID and copies
            // every other field from the generated section.
            scenarioDefinition.Sections[0] = new ScenarioSectionDefinition{ PlaneSlots = planeSlots, Airforce = scenarioDefinition.Sections[0].Airforce,
                                                                       ControllingPlayerID = scenarioDefinition.Sections[0].ControllingPlayerID, IsPlayableInMultiplayer = scenarioDefinition.Sections[0].IsPlayableInMultiplayer,
                                                                       IsSinglePlayerSection = scenarioDefinition.Sections[0].IsSinglePlayerSection, OwningPlayerID = scenarioDefinition.Sections[0].OwningPlayerID,
                                                                       SectionTarget = scenarioDefinition.Sections[0].SectionTarget, SquadronID = SquadronManager.Instance.CurrentSquadron.SquadronID };

            //Deal with special aircraft appearances (Me110 and Stukas)
            for (int i = 1; i < scenarioDefinition.Sections.Count; i++)
            {
                ScenarioSectionDefinition section = scenarioDefinition.Sections[i];
                // One draw per section gives every plane in that section the same outcome. With
                // both chances at 0.25, a draw of 0.1 gives Me110, 0.4 gives Stuka and 0.7 keeps
                // the generated plane; the loop starts at 1, so section 0 is untouched.
                float randomValue = UnityEngine.Random.value;

                for (int j = 0; j < section.PlaneSlots.Count; j++)
                {
                    float me110Chance = SQLData.Parameters.Mission110AppearanceChance;
                    float stukaChance = SQLData.Parameters.MissionStukaAppearanceChance;

                    if (randomValue < me110Chance)
                    {
                        // The slot is read out, changed and written back into the list so the
                        // change is kept.
                        ScenarioAirplaneSlotDefinition plane = section.PlaneSlots[j];
                        plane.DefaultPlane = AirframeType.Me110;
                        section.PlaneSlots[j] = plane;
                    }
                    else if (randomValue < me110Chance + stukaChance)
                    {
                        ScenarioAirplaneSlotDefinition plane = section.PlaneSlots[j];
                        plane.DefaultPlane = AirframeType.Stuka;
                        section.PlaneSlots[j] = plane;
                    }
                }
            }

            // Flags the match and saves squadrons before the match is loaded.
            IsSQLMatch = true;
            SquadronManager.Instance.SaveSquadrons();

            ScrambleEngineManager.LoadMatch(scenarioDefinition);
        }

        public void SaveSectionComposition(List<SquadronSection> sections)
        {
            for(int i = 0; i < sections.Count; i++)
            {
                for(int j = 0; j < sections[i].Pilots.Count; j++)
                {
                    if (sections[i].Pilots[j] != null)
                    {
                        // Adds or overwrites each slot at key i*3+j, so section 1 slot 2 maps to
                        // 5; keys from earlier saves outside these sections remain.
                        if (!SQLData.SectionSlotsAssignments.ContainsKey((i * 3) + j))
                        {
                            SQLData.SectionSlotsAssignments.Add((i * 3) + j, sections[i].Pilots[j]._associatedPilot.ID);
                        }
                        else
                        {
                            SQLData.SectionSlotsAssignments[(i * 3) + j] = sections[i].Pilots[j]._associatedPilot.ID;
                        }
                    }
                    else
                    {
                        if (!SQLData.SectionSlotsAssignments.ContainsKey((i * 3) + j))
                        {
                            SQLData.SectionSlotsAssignments.Add((i * 3) + j, "-1");
                        }
                        else
                        {
                            SQLData.SectionSlotsAssignments[(i * 3) + j] = "-1";
                        }
                    }
                }
            }
        }
    }
}
