/*
 * Builds a campaign's configuration from a folder of text files and holds the tunable numbers the
 * campaign runs on. CampaignDefinitionFromFile opens CampaignDefinition.txt in the given folder
 * and reads named sections one after another. For each key the parser reports as found, it copies
 * the value into a fresh struct, so a missing section or key leaves that field at its default.
 * Task-generation percentages are turned into fractions, and interruption cost strings are split
 * into resource and cost pairs. The two roster sections name further files, which the private
 * roster readers parse line by line. GetCampaignFolders lists candidate folders, each ending in a
 * slash so it can be passed straight to the loader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// All members are public fields. Because this is a struct, assigning it makes a copy, so
    /// changing a numeric field on a copy leaves the loaded definition unchanged.
    /// </summary>
    [Serializable]
    public struct CampaignDefinition
    {
        // Airforce campaign is competed under. Defines Squadron traits, colones and roster
        public AirForceType CampaignAirforce;

        // Pilots where campaign start
        public List<PilotData> InitialPilotRoster;

        // Aircraft squadron where campaign start
        public List<SquadronAircraftData> InitialAircraftRoster;

        // Defines different currencies available for this campaign
        public List<CampaignCurrencyEconomy> AvailableCurrencyEconomies;

        // Maximum number of pilots squadron can sustain
        public int MaxPilotCount;

        /// <summary>
        /// Loaded from the General section's DraftChosenPilots key; stays zero when the key is
        /// absent.
        /// </summary>
        public int DraftChosenPilots;

        // Maximum number of aircraft squadron can sustain
        public int MaxAircraftCount;

        // Pilots presented on offer refresh
        public int PresentedDraftPilots;

        /// <summary>
        /// Loaded from General's PresentedDraftPilotsLevel key as an integer; stays zero when
        /// absent.
        /// </summary>
        public int PresentedDraftPilotsLevel;

        // Aircraft presented on offer refresh
        public int PresentedDraftAircraft;

        // Defines names of the R-R loop division days
        public List<string> DateLoopDivisionsName;

        // Defines name of the R-R loop cycle
        public string DateLoopCycleName;

        // Defines the time of day where day progression stops
        public string EndDayTime;

        // Defines how many personality traits pilots should have

        public int PilotPersonalityTraits;

        // Amounts of sections per flight
        public int SectionsPerFlight;

        // Amounts of squadron flights
        public int SquadronFlights;

        // Amounts of pilots per section 
        public int PilotsPerSection;

        // Maximum number of specific mission type generation per day
        public SerializableDictionary<int, int> DailyTasksMaxGeneration;

        public float IntelFeedEnemyStrengthReliableThreshold;
        public float IntelFeedEnemyAppearanceReliableThreshold;

        /// <summary>
        /// These three fatigue values are read as floats from the Fatigue section; a missing key
        /// leaves the field at zero.
        /// </summary>
        public float MaxFatigue;
        public float IdlePilotFatigueRecovery;
        public float MissionFatigueDrain;

        /// <summary>
        /// FatigueRestRecovery is read as a float and FatigueRestTime as an integer, both from the
        /// Fatigue section.
        /// </summary>
        public float FatigueRestRecovery;
        public int FatigueRestTime;

        /// <summary>
        /// The rest point settings are integers from the Fatigue section, read through one shared
        /// temporary that is reset to zero before each lookup.
        /// </summary>
        public int InitialRestPoints;
        public int RestPointIncrementAmount;
        public int RestPointIncrementPeriod;
        /// <summary>
        /// Stays null unless the Fatigue section has an InterruptionCosts entry. A malformed pair
        /// still adds a default entry, so the list's count matches the number of comma-separated
        /// items in the file.
        /// </summary>
        public List<ActivityInterruptionCost> RestInterruptionCost;


        /// <summary>
        /// Wear thresholds and recovery rates are read as floats from the AircraftWear section.
        /// </summary>
        public float DestroyedAircraftWearThreshold;
        public float IdleAircraftWearRecovery;
        public float RepairAircraftWearRecovery;
        public float MaxMissionWearDamage;

        /// <summary>
        /// Integer taken from AircraftWear's RepairAircraftTime key.
        /// </summary>
        public int RepairAircraftTime;

        public int InitialRepairPoints;
        public int RepairPointIncrementAmount;
        public int RepairPointIncrementPeriod;
        /// <summary>
        /// Filled from AircraftWear's InterruptionCosts entry with the same pair format and null
        /// rule as RestInterruptionCost.
        /// </summary>
        public List<ActivityInterruptionCost> RepairInterruptionCost;

        /// <summary>
        /// Read as floats from the PilotExperience section; MaxLevel below comes from the same
        /// section as an integer.
        /// </summary>
        public float LevelUpExperiencePoints;
        public float ExperiencePointsPerMission;

        public int MaxLevel;

        /// <summary>
        /// Training gain, fatigue, time and point settings are read from the PilotTraining section.
        /// </summary>
        public float TrainingExperienceGain;
        public float TrainingFatigue;
        public int TrainingPoints;
        public int InitialTrainingPoints;
        public int PilotTrainingTime;
        public int TrainingPointIncrementPeriod;
        public int TrainingPointIncrementAmount;
        /// <summary>
        /// Null unless PilotTraining has an InterruptionCosts entry; it then holds one item per
        /// comma-separated pair.
        /// </summary>
        public List<ActivityInterruptionCost> TrainingInterruptionCost;

        /// <summary>
        /// Health gains and the health cap are read as floats from the PilotHealth section, and the
        /// hospital point settings below it as integers.
        /// </summary>
        public float HospitalizedHealthGain;
        public float IdlePilotHealthGain;
        public float MaxHealth;

        public int HospitalizedPoints;
        public int InitialHospitalizedPoints;
        public int PilotHospitalizedTime;
        public int HospitalizedPointIncrementPeriod;
        public int HospitalizedPointIncrementAmount;
        /// <summary>
        /// Null unless PilotHealth has an InterruptionCosts entry; it then holds one item per
        /// comma-separated pair.
        /// </summary>
        public List<ActivityInterruptionCost> HospitalizedInterruptionCost;

        /// <summary>
        /// Morale values are read as floats from the PilotMorale section, and the partying point
        /// settings as integers.
        /// </summary>
        public float PartyingMoraleGain;
        public float PartyingFatigue;
        public float IdlePilotMoraleGain;
        public float MaxMorale;

        public int PartyingPoints;
        public int InitialPartyingPoints;
        public int PilotPartyingTime;
        public int PartyingPointIncrementPeriod;
        public int PartyingPointIncrementAmount;
        /// <summary>
        /// Null unless PilotMorale has an InterruptionCosts entry; it then holds one item per
        /// comma-separated pair.
        /// </summary>
        public List<ActivityInterruptionCost> PartyingInterruptionCost;

        /// <summary>
        /// Task-generation chances are stored as fractions. The file holds whole percentages that
        /// the loader multiplies by 0.01, so 35 in the file becomes 0.35f here.
        /// </summary>
        public float StartingPercentageChanceToGenerateStandDown;
        public float StandDownPercentageChangePerDay;

        public float StartingPercentageChanceToGenerateChannelPatrol;
        public float ChannelPatrolMissionChance;
        public float ChannelPatrolAppearancePercentageChangePerDay;
        public float ChannelPatrolMissionChancePercentageChangePerDay;

        public float StartingPercentageChanceToGenerateStandBy;
        public float StandByMissionChance;
        public float StandByAppearancePercentageChangePerDay;
        public float StandByMissionChancePercentageChangePerDay;

        public float StartingPercentageChanceToGenerateRaid;
        public float RaidMissionChance;
        public float RaidAppearancePercentageChangePerDay;
        public float RaidMissionChancePercentageChangePerDay;

        public int SimulationTimeStep;

        /// <summary>
        /// Reads every supported section from folderPath + "CampaignDefinition.txt". The path is
        /// joined by plain concatenation, so folderPath must end with a separator, as the paths
        /// from GetCampaignFolders do. Exceptions from Enum.Parse, int.Parse and float.Parse are
        /// not caught in this method and reach the caller; only the two roster readers trap their
        /// own errors.
        /// </summary>
        public static CampaignDefinition CampaignDefinitionFromFile(string folderPath)
        {
            // Starts from an all-default struct: numbers are zero and strings null until a key is
            // read. The four collections below are created up front so they are not null on return
            // even when their sections are missing. The interruption cost lists and the division
            // names are created only when their keys are found.
            var campaignDefinition = new CampaignDefinition();
            campaignDefinition.AvailableCurrencyEconomies = new List<CampaignCurrencyEconomy>();
            campaignDefinition.InitialPilotRoster = new List<PilotData>();
            campaignDefinition.InitialAircraftRoster = new List<SquadronAircraftData>();
            campaignDefinition.DailyTasksMaxGeneration = new SerializableDictionary<int, int>();
            // The parser receives the full file path. Each section below is fetched by name and
            // skipped entirely when GetChunk returns null.
            ParserFile.CParserFile parserFile =
                new ParserFile.CParserFile(folderPath + "CampaignDefinition.txt");

            // Reused for every lookup; each field is assigned only when its own lookup reports
            // success.
            bool callSuccess;

            ParserFile.CParserFileChunk campaignDefinitionChunk =
                parserFile.GetChunk("CampaignDefinition");

            if (campaignDefinitionChunk != null)
            {
                string value = "";
                callSuccess = campaignDefinitionChunk.GetString("AirForceType", ref value);
                if (callSuccess)
                {
                    // Enum.Parse is case-sensitive here. It throws ArgumentException for a name
                    // that is not an AirForceType member, which aborts the whole load.
                    campaignDefinition.CampaignAirforce = (AirForceType)Enum.Parse(typeof(AirForceType), value);
                }
            }

            ParserFile.CParserFileChunk generalChunk =
                parserFile.GetChunk("General");

            if (generalChunk != null)
            {
                // General holds integer settings only. Each is read into its own local and copied
                // over only when the read succeeds.
                int dValue = 0;
                callSuccess = generalChunk.GetValue("PilotPersonalityTraits", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.PilotPersonalityTraits = dValue;
                }
                
                int maxPilotCount = 0;
                callSuccess = generalChunk.GetValue("MaxPilotCount", ref maxPilotCount);
                if (callSuccess)
                {
                    campaignDefinition.MaxPilotCount = maxPilotCount;
                }

                int draftChosenPilots = 0;
                callSuccess = generalChunk.GetValue("DraftChosenPilots", ref draftChosenPilots);
                if (callSuccess)
                {
                    campaignDefinition.DraftChosenPilots = draftChosenPilots;
                }
                
                int maxAircraftCount = 0;
                callSuccess = generalChunk.GetValue("MaxAircraftCount", ref maxAircraftCount);
                if (callSuccess)
                {
                    campaignDefinition.MaxAircraftCount = maxAircraftCount;
                }

                int presentedDraftPilots = 0;
                callSuccess = generalChunk.GetValue("PresentedDraftPilots", ref presentedDraftPilots);
                if (callSuccess)
                {
                    campaignDefinition.PresentedDraftPilots = presentedDraftPilots;
                }
                
                int presentedDraftPilotsLevel = 0;
                callSuccess = generalChunk.GetValue("PresentedDraftPilotsLevel", ref presentedDraftPilotsLevel);
                if (callSuccess)
                {
                    campaignDefinition.PresentedDraftPilotsLevel = presentedDraftPilotsLevel;
                }

                int presentedDraftAircraft = 0;
                callSuccess = generalChunk.GetValue("PresentedDraftAircraft", ref presentedDraftAircraft);
                if (callSuccess)
                {
                    campaignDefinition.PresentedDraftAircraft = presentedDraftAircraft;
                }

                int sections = 0;
                // The file key is SquadronSections, but the value lands in SectionsPerFlight, so
                // renaming either side alone breaks the link between them.
                callSuccess = generalChunk.GetValue("SquadronSections", ref sections);
                if (callSuccess)
                {
                    campaignDefinition.SectionsPerFlight = sections;
                }

                int flights = 0;
                callSuccess = generalChunk.GetValue("SquadronFlights", ref flights);
                if (callSuccess)
                {
                    campaignDefinition.SquadronFlights = flights;
                }

                int pilotsPerSection = 0;
                callSuccess = generalChunk.GetValue("PilotsPerSection", ref pilotsPerSection);
                if (callSuccess)
                {
                    campaignDefinition.PilotsPerSection = pilotsPerSection;
                }
            }

            ParserFile.CParserFileChunk pilotExpChunk =
                parserFile.GetChunk("PilotExperience");

            if (pilotExpChunk != null)
            {
                // LevelUpExperiencePoints and ExperiencePointsPerMission are read as floats, and
                // MaxLevel as an integer.
                float value = 0.0f;
                callSuccess = pilotExpChunk.GetFloat("LevelUpExperiencePoints", ref value);
                if (callSuccess)
                {
                    campaignDefinition.LevelUpExperiencePoints = value;
                }

                float expIncreament = 0.0f;
                callSuccess = pilotExpChunk.GetFloat("ExperiencePointsPerMission", ref expIncreament);
                if (callSuccess)
                {
                    campaignDefinition.ExperiencePointsPerMission = expIncreament;
                }

                int dValue = 0;
                callSuccess = pilotExpChunk.GetValue("MaxLevel", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.MaxLevel = dValue;
                }
            }

            ParserFile.CParserFileChunk dateLoopChunk =
                parserFile.GetChunk("DateLoop");

            if (dateLoopChunk != null)
            {
                // DateLoop supplies the cycle name, a numbered list of division names and the
                // end-of-day time, all as strings.
                string value = "";
                callSuccess = dateLoopChunk.GetString("DateLoopCycleName", ref value);
                if (callSuccess)
                {
                    campaignDefinition.DateLoopCycleName = value;
                }

                string subDivValue = "";
                // Created whenever the DateLoop section exists, so with no divisions found it is
                // empty rather than null.
                campaignDefinition.DateLoopDivisionsName = new List<string>();
                // The bound is the section's entry count minus one, and keys are numbered from 1:
                // with 9 entries it asks for Division1 through Division8. A missing number is
                // skipped without leaving a gap, so the names after it move down one index.
                for (int i = 0; i < dateLoopChunk.GetEntryCount() - 1; i++)
                {
                    callSuccess = dateLoopChunk.GetString("Division" + (i + 1), ref subDivValue);
                    if (callSuccess)
                    {
                        campaignDefinition.DateLoopDivisionsName.Add(subDivValue);
                    }
                }

                string cutoffTime = "";
                callSuccess = dateLoopChunk.GetString("EndDayTime", ref cutoffTime);
                if (callSuccess)
                {
                    // Stored as raw text; no hour and minute parsing happens in this loader.
                    campaignDefinition.EndDayTime = cutoffTime;
                }
            }

            ParserFile.CParserFileChunk taskGenerationChunk =
                parserFile.GetChunk("TaskGeneration");

            if (taskGenerationChunk != null)
            {
                //Stand down chance
                int standDownBaseChance = 0;
                // Each task-generation value is read as an integer percent and scaled by 0.01
                // before storing. A missing key leaves the field at 0f.
                callSuccess = taskGenerationChunk.GetValue("StartingPercentageChanceToGenerateStandDown", ref standDownBaseChance);
                if (callSuccess)
                {
                    campaignDefinition.StartingPercentageChanceToGenerateStandDown = standDownBaseChance * 0.01f;
                }

                int standDownChancePerDay = 0;
                callSuccess = taskGenerationChunk.GetValue("StandDownPercentageChangePerDay", ref standDownChancePerDay);
                if (callSuccess)
                {
                    // Per-day changes use the same scale: 5 in the file becomes 0.05f.
                    campaignDefinition.StandDownPercentageChangePerDay = standDownChancePerDay * 0.01f;
                }
                
                // Channel patrol mission
                int channelBaseChance = 0;
                // Channel patrol has a base appearance chance and a mission chance, each with its
                // own per-day change, all scaled by 0.01. The stand-by and raid blocks below
                // repeat this four-key pattern.
                callSuccess = taskGenerationChunk.GetValue("StartingPercentageChanceToGenerateChannelPatrol", ref channelBaseChance);
                if (callSuccess)
                {
                    campaignDefinition.StartingPercentageChanceToGenerateChannelPatrol = channelBaseChance * 0.01f;
                }
                
                int channelMissionBaseChance = 0;
                callSuccess = taskGenerationChunk.GetValue("ChannelPatrolMissionChance", ref channelMissionBaseChance);
                if (callSuccess)
                {
                    campaignDefinition.ChannelPatrolMissionChance = channelMissionBaseChance * 0.01f;
                }

                int channelChancePerDay = 0;
                callSuccess = taskGenerationChunk.GetValue("ChannelPatrolAppearancePercentageChangePerDay", ref channelChancePerDay);
                if (callSuccess)
                {
                    campaignDefinition.ChannelPatrolAppearancePercentageChangePerDay = channelChancePerDay * 0.01f;
                }
                
                int channelMissionChancePerDay = 0;
                callSuccess = taskGenerationChunk.GetValue("ChannelPatrolMissionChancePercentageChangePerDay", ref channelMissionChancePerDay);
                if (callSuccess)
                {
                    campaignDefinition.ChannelPatrolMissionChancePercentageChangePerDay = channelMissionChancePerDay * 0.01f;
                }
                
                // Stand by mission
                int standByBaseChance = 0;
                // Same four-key pattern as channel patrol, with StandBy in each key name.
                callSuccess = taskGenerationChunk.GetValue("StartingPercentageChanceToGenerateStandBy", ref standByBaseChance);
                if (callSuccess)
                {
                    campaignDefinition.StartingPercentageChanceToGenerateStandBy = standByBaseChance * 0.01f;
                }
                
                int standaByMissionBaseChance = 0;
                callSuccess = taskGenerationChunk.GetValue("StandByMissionChance", ref standaByMissionBaseChance);
                if (callSuccess)
                {
                    campaignDefinition.StandByMissionChance = standaByMissionBaseChance * 0.01f;
                }
                
                int standByChancePerDay = 0;
                callSuccess = taskGenerationChunk.GetValue("StandByAppearancePercentageChangePerDay", ref standByChancePerDay);
                if (callSuccess)
                {
                    campaignDefinition.StandByAppearancePercentageChangePerDay = standByChancePerDay * 0.01f;
                }
                
                int standByMissionChancePerDay = 0;
                callSuccess = taskGenerationChunk.GetValue("StandByMissionChancePercentageChangePerDay", ref standByMissionChancePerDay);
                if (callSuccess)
                {
                    campaignDefinition.StandByMissionChancePercentageChangePerDay = standByMissionChancePerDay * 0.01f;
                }
                
                // Raid mission
                int raidBaseChance = 0;
                // Same four-key pattern again, with Raid in each key name.
                callSuccess = taskGenerationChunk.GetValue("StartingPercentageChanceToGenerateRaid", ref raidBaseChance);
                if (callSuccess)
                {
                    campaignDefinition.StartingPercentageChanceToGenerateRaid = raidBaseChance * 0.01f;
                }
                
                int raidMissionBaseChance = 0;
                callSuccess = taskGenerationChunk.GetValue("RaidMissionChance", ref raidMissionBaseChance);
                if (callSuccess)
                {
                    campaignDefinition.RaidMissionChance = raidMissionBaseChance * 0.01f;
                }
                
                int raidChancePerDay = 0;
                callSuccess = taskGenerationChunk.GetValue("RaidAppearancePercentageChangePerDay", ref raidChancePerDay);
                if (callSuccess)
                {
                    campaignDefinition.RaidAppearancePercentageChangePerDay = raidChancePerDay * 0.01f;
                }
                
                int raidMissionChancePerDay = 0;
                callSuccess = taskGenerationChunk.GetValue("RaidMissionChancePercentageChangePerDay", ref raidMissionChancePerDay);
                if (callSuccess)
                {
                    campaignDefinition.RaidMissionChancePercentageChangePerDay = raidMissionChancePerDay * 0.01f;
                }
            }

            ParserFile.CParserFileChunk dailyTasksChunk =
                parserFile.GetChunk("MaxTasksPerDay");

            if (dailyTasksChunk != null)
            {
                // Each entry of MaxTasksPerDay is taken as a key and value pair, and both sides
                // are parsed as integers. For example, an entry with key 2 and value 3 stores 3
                // under 2. Non-numeric text makes int.Parse throw FormatException, which escapes
                // this method.
                foreach (var taskData in dailyTasksChunk.GetLinesAsKeyValuePairs())
                {
                    campaignDefinition.DailyTasksMaxGeneration.Add(int.Parse(taskData.Key), int.Parse(taskData.Value));
                }
            }
            
            ParserFile.CParserFileChunk pilotFatigueChunk =
                parserFile.GetChunk("Fatigue");

            if (pilotFatigueChunk != null)
            {
                // The Fatigue section gives four floats and then the integer rest settings.
                float value = 0.0f;
                callSuccess = pilotFatigueChunk.GetFloat("MaxFatigue", ref value);
                if (callSuccess)
                {
                    campaignDefinition.MaxFatigue = value;
                }

                float maxFatigueLoss = 0.0f;
                callSuccess = pilotFatigueChunk.GetFloat("IdlePilotFatigueRecovery", ref maxFatigueLoss);
                if (callSuccess)
                {
                    campaignDefinition.IdlePilotFatigueRecovery = maxFatigueLoss;
                }

                float missionFatigue = 0.0f;
                callSuccess = pilotFatigueChunk.GetFloat("MissionFatigueDrain", ref missionFatigue);
                if (callSuccess)
                {
                    campaignDefinition.MissionFatigueDrain = missionFatigue;
                }
                float fatigueRestRecovery = 0.0f;
                callSuccess = pilotFatigueChunk.GetFloat("FatigueRestRecovery", ref fatigueRestRecovery);
                if (callSuccess)
                {
                    campaignDefinition.FatigueRestRecovery = fatigueRestRecovery;
                }

                int fatigueRestTime = 0;
                callSuccess = pilotFatigueChunk.GetValue("FatigueRestTime", ref fatigueRestTime);
                if (callSuccess)
                {
                    campaignDefinition.FatigueRestTime = fatigueRestTime;
                }

                // dValue is shared by the three rest point keys and set back to zero before each
                // lookup.
                int dValue = 0;
                callSuccess = pilotFatigueChunk.GetValue("InitialRestPoints", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.InitialRestPoints = dValue;
                }

                dValue = 0;
                callSuccess = pilotFatigueChunk.GetValue("RestPointIncrementAmount", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.RestPointIncrementAmount = dValue;
                }


                dValue = 0;
                callSuccess = pilotFatigueChunk.GetValue("RestPointIncrementPeriod", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.RestPointIncrementPeriod = dValue;
                }

                // InterruptionCosts is a comma-separated list of pairs. Each pair is a resource
                // name and a cost separated by a single space.
                string interruptionCosts = "";
                callSuccess = pilotFatigueChunk.GetString("InterruptionCosts", ref interruptionCosts);
                if (callSuccess)
                {
                    campaignDefinition.RestInterruptionCost = new List<ActivityInterruptionCost>();
                    // Example: "ResA 2.5, ResB 1" splits on commas into "ResA 2.5" and " ResB 1".
                    // Trimming removes the leading space, and splitting on the space then gives
                    // two tokens each, so the costs are 2.5 and 1.
                    string[] iceField = interruptionCosts.Split(',');
                    for (var index = 0; index < iceField.Length; index++)
                    {
                        iceField[index] = iceField[index].Trim();
                        string[] iceValues = iceField[index].Split(' ');
                        ActivityInterruptionCost interruptionCost = new ActivityInterruptionCost();
                        // Any token count other than two is logged, followed by each token. This
                        // includes a bare name, or two spaces between the parts ("ResA  2.5"
                        // splits into three tokens). The entry is still added with its default
                        // fields.
                        if (iceValues.Length != 2)
                        {
                            Debug.LogError("Activity interruption cost formatting error. Length: " + iceValues.Length);
                            for (int i = 0; i < iceValues.Length; i++)
                            {
                                Debug.LogError(iceValues[i]);
                            }
                        }
                        else
                        {
                            // en-US parsing makes a dot the decimal separator whatever the
                            // machine's locale; a comma cannot appear here because commas already
                            // split the pairs. float.Parse throws on a non-numeric cost, and that
                            // exception is not caught.
                            var cultureInfo = new CultureInfo("en-US");

                            interruptionCost.ResourceType = iceValues[0];
                            interruptionCost.ResourceCost = float.Parse(iceValues[1], cultureInfo);
                        }

                        // Added in both branches, so the list has exactly one entry per
                        // comma-separated item.
                        campaignDefinition.RestInterruptionCost.Add(interruptionCost);
                    }
                }
            }
            
            ParserFile.CParserFileChunk aircraftWearChunk =
                parserFile.GetChunk("AircraftWear");

            if (aircraftWearChunk != null)
            {
                // AircraftWear gives floats for the wear threshold and recovery rates, then
                // integers for repair time and repair points.
                float destroyedWearThreshold = 0.0f;
                callSuccess = aircraftWearChunk.GetFloat("DestroyedAircraftWearThreshold", ref destroyedWearThreshold);
                if (callSuccess)
                {
                    campaignDefinition.DestroyedAircraftWearThreshold = destroyedWearThreshold;
                }

                float maxIdleWearLoss = 0.0f;
                callSuccess = aircraftWearChunk.GetFloat("IdleAircraftWearRecovery", ref maxIdleWearLoss);
                if (callSuccess)
                {
                    campaignDefinition.IdleAircraftWearRecovery = maxIdleWearLoss;
                }

                float missionWear = 0.0f;
                callSuccess = aircraftWearChunk.GetFloat("MaxMissionWearDamage", ref missionWear);
                if (callSuccess)
                {
                    campaignDefinition.MaxMissionWearDamage = missionWear;
                }
                float repairRestRecovery = 0.0f;
                callSuccess = aircraftWearChunk.GetFloat("RepairAircraftWearRecovery", ref repairRestRecovery);
                if (callSuccess)
                {
                    campaignDefinition.RepairAircraftWearRecovery = repairRestRecovery;
                }

                int repairingTime = 0;
                callSuccess = aircraftWearChunk.GetValue("RepairAircraftTime", ref repairingTime);
                if (callSuccess)
                {
                    campaignDefinition.RepairAircraftTime = repairingTime;
                }

                // dValue is shared by the three repair point keys and reset to zero before each
                // lookup.
                int dValue = 0;
                callSuccess = aircraftWearChunk.GetValue("InitialRepairPoints", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.InitialRepairPoints = dValue;
                }

                dValue = 0;
                callSuccess = aircraftWearChunk.GetValue("RepairPointIncrementAmount", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.RepairPointIncrementAmount = dValue;
                }


                dValue = 0;
                callSuccess = aircraftWearChunk.GetValue("RepairPointIncrementPeriod", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.RepairPointIncrementPeriod = dValue;
                }

                string interruptionCosts = "";
                callSuccess = aircraftWearChunk.GetString("InterruptionCosts", ref interruptionCosts);
                if (callSuccess)
                {
                    // Same pair format as the rest costs, but the error branch here logs a single
                    // message without listing the tokens.
                    campaignDefinition.RepairInterruptionCost = new List<ActivityInterruptionCost>();
                    string[] iceField = interruptionCosts.Split(',');
                    foreach (var iceFieldChunk in iceField)
                    {
                        string[] iceValues = iceFieldChunk.Trim().Split(' ');
                        ActivityInterruptionCost interruptionCost = new ActivityInterruptionCost();
                        if (iceValues.Length != 2)
                        {
                            Debug.LogError("Activity interruption cost formatting error");
                        }
                        else
                        {
                            var cultureInfo = new CultureInfo("en-US");

                            interruptionCost.ResourceType = iceValues[0];
                            interruptionCost.ResourceCost = float.Parse(iceValues[1], cultureInfo);
                        }

                        // Added whether or not the pair parsed, keeping one entry per
                        // comma-separated item.
                        campaignDefinition.RepairInterruptionCost.Add(interruptionCost);
                    }
                }
            }

            ParserFile.CParserFileChunk pilotTrainingChunk =
                parserFile.GetChunk("PilotTraining");

            if (pilotTrainingChunk != null)
            {
                // PilotTraining gives floats for experience gain and fatigue, then integer time
                // and point settings.
                float expGain = 0.0f;
                callSuccess = pilotTrainingChunk.GetFloat("TrainingExperienceGain", ref expGain);
                if (callSuccess)
                {
                    campaignDefinition.TrainingExperienceGain = expGain;
                }
                float fatigueLoss = 0.0f;
                callSuccess = pilotTrainingChunk.GetFloat("TrainingFatigue", ref fatigueLoss);
                if (callSuccess)
                {
                    campaignDefinition.TrainingFatigue = fatigueLoss;
                }

                int trainingTime = 0;
                callSuccess = pilotTrainingChunk.GetValue("PilotTrainingTime", ref trainingTime);
                if (callSuccess)
                {
                    campaignDefinition.PilotTrainingTime = trainingTime;
                }

                int dValue = 0;
                callSuccess = pilotTrainingChunk.GetValue("InitialTrainingPoints", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.InitialTrainingPoints = dValue;
                }

                dValue = 0;
                callSuccess = pilotTrainingChunk.GetValue("TrainingPointIncrementAmount", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.TrainingPointIncrementAmount = dValue;
                }


                dValue = 0;
                callSuccess = pilotTrainingChunk.GetValue("TrainingPointIncrementPeriod", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.TrainingPointIncrementPeriod = dValue;
                }

                string interruptionCosts = "";
                callSuccess = pilotTrainingChunk.GetString("InterruptionCosts", ref interruptionCosts);
                if (callSuccess)
                {
                    // Same pair parsing as the other activities; malformed pairs become default
                    // entries.
                    campaignDefinition.TrainingInterruptionCost = new List<ActivityInterruptionCost>();
                    string[] iceField = interruptionCosts.Split(',');
                    foreach (var iceFieldChunk in iceField)
                    {
                        string[] iceValues = iceFieldChunk.Trim().Split(' ');
                        ActivityInterruptionCost interruptionCost = new ActivityInterruptionCost();
                        if (iceValues.Length != 2)
                        {
                            Debug.LogError("Activity interruption cost formatting error");
                        }
                        else
                        {
                            var cultureInfo = new CultureInfo("en-US");

                            interruptionCost.ResourceType = iceValues[0];
                            interruptionCost.ResourceCost = float.Parse(iceValues[1], cultureInfo);
                        }

                        campaignDefinition.TrainingInterruptionCost.Add(interruptionCost);
                    }
                }
            }

            ParserFile.CParserFileChunk pilotHealthChunk =
                parserFile.GetChunk("PilotHealth");

            if (pilotHealthChunk != null)
            {
                // PilotHealth gives floats for health gains and the cap, then integer hospital
                // settings.
                float value = 0.0f;
                callSuccess = pilotHealthChunk.GetFloat("HospitalizedHealthGain", ref value);
                if (callSuccess)
                {
                    campaignDefinition.HospitalizedHealthGain = value;
                }

                float maxHealthGain = 0.0f;
                callSuccess = pilotHealthChunk.GetFloat("IdlePilotHealthGain", ref maxHealthGain);
                if (callSuccess)
                {
                    campaignDefinition.IdlePilotHealthGain = maxHealthGain;
                }

                float maxHealth = 0.0f;
                callSuccess = pilotHealthChunk.GetFloat("MaxHealth", ref maxHealth);
                if (callSuccess)
                {
                    campaignDefinition.MaxHealth = maxHealth;
                }
                
                int dValue = 0;

                callSuccess = pilotHealthChunk.GetValue("InitialHospitalizedPoints", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.InitialHospitalizedPoints = dValue;
                }

                int hospitalizationTime = 0;
                callSuccess = pilotHealthChunk.GetValue("PilotHospitalizedTime", ref hospitalizationTime);
                if (callSuccess)
                {
                    campaignDefinition.PilotHospitalizedTime = hospitalizationTime;
                }

                dValue = 0;
                callSuccess = pilotHealthChunk.GetValue("HospitalizedPointIncrementPeriod", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.HospitalizedPointIncrementPeriod = dValue;
                }

                dValue = 0;
                callSuccess = pilotHealthChunk.GetValue("HospitalizedPointIncrementAmount", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.HospitalizedPointIncrementAmount = dValue;
                }

                string interruptionCosts = "";
                callSuccess = pilotHealthChunk.GetString("InterruptionCosts", ref interruptionCosts);
                if (callSuccess)
                {
                    // Same pair parsing as the other activities; malformed pairs become default
                    // entries.
                    campaignDefinition.HospitalizedInterruptionCost = new List<ActivityInterruptionCost>();
                    string[] iceField = interruptionCosts.Split(',');
                    foreach (var iceFieldChunk in iceField)
                    {
                        string[] iceValues = iceFieldChunk.Trim().Split(' ');
                        ActivityInterruptionCost interruptionCost = new ActivityInterruptionCost();
                        if (iceValues.Length != 2)
                        {
                            Debug.LogError("Activity interruption cost formatting error");
                        }
                        else
                        {
                            var cultureInfo = new CultureInfo("en-US");

                            interruptionCost.ResourceType = iceValues[0];
                            interruptionCost.ResourceCost = float.Parse(iceValues[1], cultureInfo);
                        }

                        campaignDefinition.HospitalizedInterruptionCost.Add(interruptionCost);
                    }
                }
            }

            ParserFile.CParserFileChunk pilotMoraleChunk =
                parserFile.GetChunk("PilotMorale");

            if (pilotMoraleChunk != null)
            {
                // PilotMorale gives floats for morale gains and the cap, then integer partying
                // settings.
                float value = 0.0f;
                callSuccess = pilotMoraleChunk.GetFloat("PartyingMoraleGain", ref value);
                if (callSuccess)
                {
                    campaignDefinition.PartyingMoraleGain = value;
                }

                float maxMoraleLoss = 0.0f;
                callSuccess = pilotMoraleChunk.GetFloat("IdlePilotMoraleGain", ref maxMoraleLoss);
                if (callSuccess)
                {
                    campaignDefinition.IdlePilotMoraleGain = maxMoraleLoss;
                }

                float maxMorale = 0.0f;
                callSuccess = pilotMoraleChunk.GetFloat("MaxMorale", ref maxMorale);
                if (callSuccess)
                {
                    campaignDefinition.MaxMorale = maxMorale;
                }

                int dValue = 0;

                callSuccess = pilotMoraleChunk.GetValue("InitialPartyingPoints", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.InitialPartyingPoints = dValue;
                }

                int partyTime = 0;
                callSuccess = pilotMoraleChunk.GetValue("PilotPartyingTime", ref partyTime);
                if (callSuccess)
                {
                    campaignDefinition.PilotPartyingTime = partyTime;
                }

                dValue = 0;
                callSuccess = pilotMoraleChunk.GetValue("PartyingPointIncrementAmount", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.PartyingPointIncrementAmount = dValue;
                }

                dValue = 0;
                callSuccess = pilotMoraleChunk.GetValue("PartyingPointIncrementPeriod", ref dValue);
                if (callSuccess)
                {
                    campaignDefinition.PartyingPointIncrementPeriod = dValue;
                }

                string interruptionCosts = "";
                callSuccess = pilotMoraleChunk.GetString("InterruptionCosts", ref interruptionCosts);
                if (callSuccess)
                {
                    // Same pair parsing as the other activities; malformed pairs become default
                    // entries.
                    campaignDefinition.PartyingInterruptionCost = new List<ActivityInterruptionCost>();
                    string[] iceField = interruptionCosts.Split(',');
                    foreach (var iceFieldChunk in iceField)
                    {
                        string[] iceValues = iceFieldChunk.Trim().Split(' ');
                        ActivityInterruptionCost interruptionCost = new ActivityInterruptionCost();
                        if (iceValues.Length != 2)
                        {
                            Debug.LogError("Activity interruption cost formatting error");
                        }
                        else
                        {
                            var cultureInfo = new CultureInfo("en-US");

                            interruptionCost.ResourceType = iceValues[0];
                            interruptionCost.ResourceCost = float.Parse(iceValues[1], cultureInfo);
                        }

                        campaignDefinition.PartyingInterruptionCost.Add(interruptionCost);
                    }
                }
            }

            ParserFile.CParserFileChunk pilotRosterChunk =
                parserFile.GetChunk("InitialPilots");

            // The section only names a roster file. PilotRosterFromFile reads it from the same
            // folder, and its result replaces the empty list created at the start.
            if (pilotRosterChunk != null)
            {
                string fileName = "";
                callSuccess = pilotRosterChunk.GetString("PilotRoster", ref fileName);
                if (callSuccess)
                {
                    campaignDefinition.InitialPilotRoster = PilotRosterFromFile(folderPath, fileName);
                }
            }

            ParserFile.CParserFileChunk aircraftRosterChunk =
                parserFile.GetChunk("InitialAircraft");

            // As with pilots, the section names a file in the same folder whose parsed list
            // replaces the empty starting list.
            if (aircraftRosterChunk != null)
            {
                string fileName = "";
                callSuccess = aircraftRosterChunk.GetString("AircraftRoster", ref fileName);
                if (callSuccess)
                {
                    campaignDefinition.InitialAircraftRoster = AircraftRosterFromFile(folderPath, fileName);
                }
            }

            // Returned by value. A copy of the struct shares the same list objects, because
            // copying a struct copies references, not list contents.
            return campaignDefinition;
        }
        
        /// <summary>
        /// Reads one pilot per line from a comma-separated file, skipping empty lines and lines
        /// that begin with //. The columns are name, nationality, rank, image number and traits, in
        /// that order. Any exception, such as a missing file, a bad enum name or a short line, is
        /// logged, and the pilots read before it are returned, so the roster can come back partial.
        /// </summary>
        private static List<PilotData> PilotRosterFromFile(string folderPath, string fileName)
        {
            List<PilotData> pilots = new List<PilotData>();
            try
            {
                StreamReader sr = new StreamReader(folderPath + fileName);
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Length > 0 && !line.StartsWith("//"))
                    {
                        // A line needs at least five columns; with fewer, reading fieldValues[1]
                        // to fieldValues[4] throws IndexOutOfRangeException and the read stops at
                        // that line.
                        string[] fieldValues = line.Split(new char[] {','});
                        PilotDefinition pilotDefinition = new PilotDefinition();
                        // An empty column is skipped, leaving that PilotDefinition field at its
                        // default.
                        if (!string.IsNullOrEmpty(fieldValues[0]))
                        {
                            pilotDefinition.Name = fieldValues[0];
                        }

                        if (!string.IsNullOrEmpty(fieldValues[1]))
                        {
                            // Case-sensitive parse; an unknown nation name throws and is caught
                            // below.
                            pilotDefinition.Nationality = (NationType)Enum.Parse(typeof(NationType), fieldValues[1]);
                        }

                        if (!string.IsNullOrEmpty(fieldValues[2]))
                        {
                            pilotDefinition.Rank = (Rank)Enum.Parse(typeof(Rank), fieldValues[2]);
                        }

                        if (!string.IsNullOrEmpty(fieldValues[3]))
                        {
                            // Int32.Parse throws on text that is not a whole number, which also
                            // ends the read.
                            pilotDefinition.ImageID = Int32.Parse(fieldValues[3]);
                        }

                        if (!string.IsNullOrEmpty(fieldValues[4]))
                        {
                            // Traits are joined by ampersands: "T1 & T2" becomes "T1" and "T2"
                            // after trimming.
                            string[] traits = fieldValues[4].Split(new char[] {'&'});
                            for (int i = 0; i < traits.Length; i++)
                            {
                                traits[i] = traits[i].Trim();
                            }
                            pilotDefinition.TraitIDs = new List<string>(traits);
                        }
                        else
                        {
                            // An empty traits column gives an empty list rather than null.
                            pilotDefinition.TraitIDs = new List<string>();
                        }

                        // Every roster pilot starts with stamina set to 1.0f.
                        pilotDefinition.Stamina = 1.0f;

                        PilotData newPilotData = new PilotData(pilotDefinition);

                        pilots.Add(newPilotData);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to parse pilot roster for " + folderPath + fileName + "\n" + e);
            }
            return pilots;
        }
        
        /// <summary>
        /// Reads one airframe per line, skipping empty lines and lines that begin with //, and uses
        /// only the first column. Errors are logged, and the aircraft read before the failure are
        /// returned.
        /// </summary>
        private static List<SquadronAircraftData> AircraftRosterFromFile(string folderPath, string fileName)
        {
            List<SquadronAircraftData> aircraftList = new List<SquadronAircraftData>();
            try
            {
                StreamReader sr = new StreamReader(folderPath + fileName);
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Length > 0 && !line.StartsWith("//"))
                    {
                        // All spaces are removed before splitting, so " TypeA , x" yields "TypeA"
                        // as the first column.
                        line = line.Replace(" ", "");
                        string[] fieldValues = line.Split(new char[] { ',' });
                        // A line whose first column is empty adds nothing.
                        if (!string.IsNullOrEmpty(fieldValues[0]))
                        {
                            // Case-sensitive parse; an unknown airframe name throws and is caught
                            // below.
                            AirframeType type = (AirframeType)Enum.Parse(typeof(AirframeType), fieldValues[0]);
                            aircraftList.Add(new SquadronAircraftData(null, type, null, null));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to parse aircraft roster for " + folderPath + fileName + "\n" + e);
            }
            return aircraftList;
        }


        /// <summary>
        /// Lists each subfolder of StreamingAssets/Campaigns as a path that can be passed to
        /// CampaignDefinitionFromFile. DirectoryInfo.GetDirectories throws
        /// DirectoryNotFoundException when Campaigns does not exist, and the order of the folders
        /// it returns is not guaranteed.
        /// </summary>
        public static List<string> GetCampaignFolders()
        {
            var fileList = new List<string>();
            var folderPath = Application.streamingAssetsPath + "/Campaigns";
            var folders = new DirectoryInfo(folderPath).GetDirectories();
            foreach (var folder in folders)
            {
                // Built from the base path plus the folder name, with a trailing slash because the
                // loader joins file names by plain concatenation.
                fileList.Add(folderPath + "/" + folder.Name + "/");
            }

            return fileList;
        }
    }
}
