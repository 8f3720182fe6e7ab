/*
 * Loads the first campaign definition, restores a saved campaign from slot 0 if one exists, and
 * then drives the campaign one time step at a time. Each in-game day is split into as many steps
 * as the definition has day-part names. A daily schedule holds one scheduled task per step, and
 * each step consumes the task at its head. Flights are resolved by a random dogfight model that
 * turns pilot weights and enemy numbers into a win chance, spreads kills and damage across the
 * pilots, and then writes wear, health, career stats and a match log back into the squadron and
 * campaign data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Exposed through the persistent singleton, so the browsing UI and other scripts read
    /// `MatchHistory` and the time helpers from `Instance`.
    /// </summary>
    public class CampaignManager : PersistentSingleton<CampaignManager>
    {
        /// <summary>
        /// Whatever is assigned in the inspector is replaced in Start, either by a fresh
        /// CampaignData or by the one loaded from slot 0.
        /// </summary>
        [SerializeField] private CampaignData _campaignData;
        public CampaignData CampaignData => _campaignData;
        [Space]
        public CampaignDefinition _defaultCampaignDefinition;

        /// <summary>
        /// Kept on the manager rather than in `_campaignData`, so SaveCampaign does not write it;
        /// entries are appended in play order, oldest first.
        /// </summary>
        public List<MatchLog> MatchHistory = new();
        /// <summary>
        /// Rebuilt by GenerateDailySchedule at the start of every day; task 0 is always the task
        /// for the current step.
        /// </summary>
        public CampaignDailySchedule DailySchedule = new();
        /// <summary>
        /// True from the moment a day's schedule is generated until the next AdvanceTimeStep, which
        /// leaves briefing without consuming a task.
        /// </summary>
        public bool Briefing = true;

        /// <summary>
        /// The schedule is generated from the file definition before any save is loaded, so its
        /// task count follows the first campaign folder's day-part list.
        /// </summary>
        public void Start()
        {
            // Index 0 is taken blindly, so at least one campaign folder must exist or this line
            // throws.
            CampaignDefinition campaignFileDefinition = CampaignDefinition.CampaignDefinitionFromFile( CampaignDefinition.GetCampaignFolders()[0] );
            _campaignData = new CampaignData(campaignFileDefinition);

            Briefing = true;
            GenerateDailySchedule();
            // On a successful load the squadron is still filled from the definition's initial
            // rosters, not from anything stored in the save.
            if(LoadCampaign())
            {
                PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.SetSquadronPilots(campaignFileDefinition.InitialPilotRoster);
                PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.SetSquadronAircraft(campaignFileDefinition.InitialAircraftRoster);
            }
            else
            {
                // A new campaign starts with the initial aircraft roster as available tokens and
                // wraps each initial pilot in a new CampaignPilotToken.
                _campaignData.AvailableAircraftTokens = campaignFileDefinition.InitialAircraftRoster;
                _campaignData.AvailablePilotTokens = new();
                for (var i = 0; i < campaignFileDefinition.InitialPilotRoster.Count; i++)
                {
                    _campaignData.AvailablePilotTokens.Add(new CampaignPilotToken(campaignFileDefinition.InitialPilotRoster[i]));
                }
                // Leaves `_hasDrafted` false, so the new campaign still expects an initial draft.
                SetDraftInitialSquadron();
            }
            
            // Reads task 0 of the schedule built above, so the first scenario is ready before any
            // time step is taken.
            _campaignData._availableScenario = GetScenarioFromSchedule();
        }

        /// <summary>
        /// Returns true only when slot 0 produced data; on null the freshly built `_campaignData`
        /// is kept.
        /// </summary>
        public bool LoadCampaign()
        {
            CampaignData loadedCampaignData = CampaignLoader.LoadCampaignFromFile(0);
            if (loadedCampaignData != null)
            {
                _campaignData = loadedCampaignData;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Saves only `_campaignData` to slot 0; the schedule, briefing flag and match history live
        /// on the manager and are not passed.
        /// </summary>
        public void SaveCampaign()
        {
            CampaignLoader.SaveCampaignToFile(_campaignData, 0);
        }
        /// <summary>
        /// Replaces the data without regenerating the schedule or touching the squadron.
        /// </summary>
        public void CreateNewCampaign( CampaignDefinition newCampaignDefinition )
        {
            _campaignData = new CampaignData( newCampaignDefinition );
        }
        private void SetDraftInitialSquadron()
        {
            _campaignData._hasDrafted = false;
        }
        
        // Time step
        public static Action OnAdvanceTime;
        /// <summary>
        /// The scenario is first set from the current head task. Outside briefing, the step counter
        /// is advanced and that task is dropped. When the counter reaches a multiple of the day
        /// length, a new day is generated and briefing starts. Example with 3 day parts, starting
        /// at step 0 in briefing: call 1 only clears Briefing; calls 2 to 4 move the step to 1, 2
        /// and 3. On call 4, 3 % 3 == 0, so the scenario is nulled and a fresh schedule of 3 tasks
        /// is built. Economies, traits and pilot managers run on every call, and the static
        /// `OnAdvanceTime` fires last.
        /// </summary>
        public void AdvanceTimeStep()
        {
            _campaignData._availableScenario = GetScenarioFromSchedule();

            // While briefing, the head task has not been flown yet, so it is neither removed nor
            // counted.
            if (!Briefing)
            {
                _campaignData._currentCampaignTimeStep++;
                DailySchedule.ScheduledTasks.RemoveAt( 0 );

                // The guard stops GetScenarioFromSchedule from indexing an empty list after the
                // last task of the day is removed; in that case the scenario set above stays until
                // the day-end branch clears it.
                if( DailySchedule.ScheduledTasks.Count > 0 )
                    _campaignData._availableScenario = GetScenarioFromSchedule();
            }
            
            // `!Briefing` is checked after the increment, so the briefing call at step 0 (0 % n ==
            // 0) does not immediately start another day.
            if ( _campaignData._currentCampaignTimeStep % _campaignData._campaignDefinition.DateLoopDivisionsName.Count == 0 && !Briefing )
            {
                _campaignData._availableScenario = null;
                GenerateDailySchedule();
                Briefing = true;
            }
            else
            {
                Briefing = false;
            }

            // The simulations run on every call, including the call that only ends briefing.
            foreach (var campaignCurrencyEconomy in _campaignData.CurrencyEconomies)
            {
                campaignCurrencyEconomy.SimulateTimeStep();
            }

            _campaignData._campaignTraitManager.EvaluateTraitsOnTimeStep();
            _campaignData._aircraftWearManager.SimulateTimeStep();
            _campaignData._pilotStaminaManager.SimulateTimeStep();
            _campaignData._pilotTrainingManager.SimulateTimeStep();
            _campaignData._pilotHealthManager.SimulateTimeStep();
            _campaignData._pilotMoraleManager.SimulateTimeStep();

            // Per-step mission flags are reset only after all managers have run, so those managers
            // can still see who flew during this step.
            var pilotsAsList = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();
            for ( int i = 0; i < pilotsAsList.Count; i++ )
            {
                if( pilotsAsList[i]._hasBeenToMissionThisTimeStep )
                    pilotsAsList[i]._hasBeenToMissionThisTimeStep = false;
            }

            OnAdvanceTime?.Invoke();
        }

        /// <summary>
        /// Weather is an index in [0, number of WeatherType names) cast to the enum. The task list
        /// is replaced with a new one, and GenerateTask is called once per day-part name.
        /// </summary>
        private void GenerateDailySchedule()
        {
            DailySchedule.Weather = (WeatherType)UnityEngine.Random.Range( 0, Enum.GetNames(typeof(WeatherType)).Length );

            int dayLoopTime = _campaignData._campaignDefinition.DateLoopDivisionsName.Count;
            DailySchedule.ScheduledTasks = new List<CampaignScheduleTask>();

            for (int i = 0; i < dayLoopTime; i++)
            {
                DailySchedule.GenerateTask();
            }
        }
        /// <summary>
        /// Throws if the schedule is empty, so callers must ensure at least one task remains.
        /// </summary>
        private ScenarioDefinition GetScenarioFromSchedule()
        {
            return DailySchedule.ScheduledTasks[0].scheduledScenario;
        }
        
        /// <summary>
        /// The enemy side is whichever air force the campaign is not. Each enemy section counts as
        /// 3 aircraft, and each scrambled pilot counts as 1. The loser loses its whole side, and
        /// the winner loses a random part of its side. The resulting DogfightResult carries one
        /// PilotBattleResult per pilot, in the same order as `pilotsUsed`, which
        /// SetSquadronConsequencesFromResult relies on.
        /// </summary>
        public DogfightResult SimulateDogfight( ScenarioDefinition scenarioToSimulate, List<CampaignPilotToken> pilotsUsed )
        {
            AirForceType playerAirforce = _campaignData._campaignDefinition.CampaignAirforce;

            var enemy = new List<ScenarioSectionDefinition>();
            AirForceType enemyAirforce;

            if (playerAirforce == AirForceType.RoyalAirForce)
            {
                enemy = scenarioToSimulate.LuftwaffeSections;
                enemyAirforce = AirForceType.Luftwaffe;
            }
            else
            {
                enemy = scenarioToSimulate.RAFSections;
                enemyAirforce = AirForceType.RoyalAirForce;
            }
            // Example: 2 enemy sections give 6 enemy aircraft.
            float totalEnemyAircraft = enemy.Count*3;
            float totalAlliedAircraft = pilotsUsed.Count;

            float playerWinChances = GetPlayerWinChances( pilotsUsed, totalEnemyAircraft, totalAlliedAircraft );

            AirForceType winningAirforce;
            float playerSideCasualties;
            float enemySideCasualties;
            // `Random.value` lies in [0,1], so a chance of 1 always wins and a chance of 0 can
            // still win only when the roll is exactly 0.
            if (UnityEngine.Random.value <= playerWinChances)
            {
                winningAirforce = playerAirforce;
                enemySideCasualties = totalEnemyAircraft;
                // The float Range is inclusive and is later truncated to int. With 4 allied
                // aircraft, this gives 0 to 2 losses in practice, and 3 only when the roll hits
                // exactly 3.
                playerSideCasualties = UnityEngine.Random.Range(0, totalAlliedAircraft-1);
            }
            else
            {
                winningAirforce = enemyAirforce;
                playerSideCasualties = totalAlliedAircraft;
                enemySideCasualties = UnityEngine.Random.Range(0, totalEnemyAircraft-1);
            }

            DogfightResult result = new DogfightResult
            {
                WinningAirforce = winningAirforce,
                PlayerSideCasualties = (int)playerSideCasualties,
                EnemySideCasualties = (int)enemySideCasualties
            };
            
            const int minRounds = 15;
            const int maxRounds = 30;
            // The int overload excludes the upper bound, so flight time is 15 to 29 turns.
            int pilotFlightTime = UnityEngine.Random.Range(minRounds, maxRounds);

            float[] pilotsDamageDealt = new float[pilotsUsed.Count];
            int[] pilotsKills = new int[pilotsUsed.Count];

            // every enemy casualty is the fruit of damage dealt
            float totalDamageReceivedByEnemy = result.EnemySideCasualties * 100;

            // Each enemy kill accounts for 100 damage. Each pilot beyond the number of kills adds
            // 20 to 80 more. Example: 2 kills with 3 pilots gives 200 + one roll, say 50, for a
            // total of 250.
            if( result.EnemySideCasualties < pilotsUsed.Count )
            {
                int numExtraPilots = pilotsUsed.Count - result.EnemySideCasualties;
                float quantityOfExcessDamage = UnityEngine.Random.Range(20f, 80f) * numExtraPilots;
                totalDamageReceivedByEnemy += quantityOfExcessDamage;
            }

            // Each kill goes to a random pilot together with 60 to 100 damage, which is taken out
            // of the pool.
            for( int i = 0; i < result.EnemySideCasualties; i++ )
            {
                int pilotIndex = UnityEngine.Random.Range(0, pilotsUsed.Count);
                float damage = UnityEngine.Random.Range(60f, 100f);
                totalDamageReceivedByEnemy -= damage;
                pilotsDamageDealt[pilotIndex] += damage;
                pilotsKills[pilotIndex]++;
            }

            // Continuing the example, kills of 80 and 90 leave 80, so each of the 3 pilots gets
            // about 26.67 extra. If the kill rolls exceed the pool, nothing is spread.
            if( totalDamageReceivedByEnemy > 0 )
            {
                float quantityOfDamageEachRemainingPilot = totalDamageReceivedByEnemy / pilotsUsed.Count;
                for( int i = 0; i < pilotsUsed.Count; i++ )
                {
                    pilotsDamageDealt[i] += quantityOfDamageEachRemainingPilot;
                }
            }

            List<PilotBattleResult> results = new();
            for ( int i = 0; i < pilotsUsed.Count; i++ )
            {
                // The squadron's own token is marked, not just the passed token.
                PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(pilotsUsed[i]._associatedPilot.ID).SetHasBeenToMission();
                int pilotPersonalPilotTime = pilotFlightTime;
                float wearAccumulated = _campaignData._aircraftWearManager.GetRandomWear();
                float healthLost = 0;
                // Casualties are assigned to the first `PlayerSideCasualties` pilots in list
                // order, not chosen at random.
                if( i < result.PlayerSideCasualties )
                {
                    // Wear is pushed above 100, which SetSquadronConsequencesFromResult treats as
                    // a lost aircraft through `WearValue >= 100`.
                    wearAccumulated = 100 + UnityEngine.Random.value;

                    const float chanceToShootDownPlaneThatKillsHerInCombat = .5f;
                    float r = UnityEngine.Random.value;
                    // Half the time the pilot takes 0 to 20 health damage. Otherwise they lose 100
                    // health and fly for less time.
                    if(  r < chanceToShootDownPlaneThatKillsHerInCombat )
                    {
                        const float maxHealthLoss = 20f;
                        healthLost = UnityEngine.Random.Range(0, maxHealthLoss);
                    }
                    else
                    {
                        const float bailingOutTimeFraction = .5f;
                        // The int Range excludes its top, so at 29 turns up to 13 turns are cut.
                        pilotPersonalPilotTime = pilotFlightTime - UnityEngine.Random.Range(0, (int)(pilotFlightTime * bailingOutTimeFraction));
                        healthLost = 100;
                    }
                }
                // Both bounds are ints, so the speed is 150 to 249.
                float averageSpeed = UnityEngine.Random.Range(150, 250);

                // Distance scales with the match flight-time setting. MaxSpeed and MaxGs are fixed
                // at 300 and 9 for every simulated pilot.
                PilotBattleResult singlePilotBattleResult = new PilotBattleResult
                {
                    DamageReceived = wearAccumulated,
                    DamageDealt = pilotsDamageDealt[i],
                    PilotLostHealth = healthLost,
                    DistanceFlown = averageSpeed * pilotPersonalPilotTime * ScrambleEngineManager.GameSettings.matchConfig.flightTime,
                    MaxSpeed = 300,
                    MaxGs = 9,
                    Kills = pilotsKills[i],
                    PilotTurnsInCombat = pilotPersonalPilotTime,
                    pilotID = pilotsUsed[i]._associatedPilot.ID
                };
                results.Add( singlePilotBattleResult );
            }

            result.PilotBattleResults = new PilotBattleResults { BattleResultsList = results };

            return result;
        }
        /// <summary>
        /// Each pilot starts at weight 1, gains 0.25 per trait without negative effects and loses
        /// 0.25 per trait with them, and is then scaled by stamina. The chance is total weight /
        /// (total weight + enemy aircraft). Example: a pilot with one good trait at stamina factor
        /// 1 (1.25) plus a plain pilot at 0.5 gives 1.75. Against 6 aircraft, that is 1.75 / 7.75 ≈
        /// 0.23.
        /// </summary>
        public float GetPlayerWinChances( List<CampaignPilotToken> pilotsUsed, float totalEnemyAircraft, float totalAlliedAircraft )
        {
            float totalPilotWeights = 0;
            for( int i = 0; i < pilotsUsed.Count; i++ )
            {
                var pilot = pilotsUsed[i];
                float pilotWeight = 1;

                const float traitWeight = .25f;

                foreach(var trait in pilot._associatedPilot.Traits)
                {
                    if( !trait.HasNegativeEffects() )
                    {
                        pilotWeight += traitWeight;
                    }
                    else
                    {
                        pilotWeight -= traitWeight;
                    }
                }
                pilotWeight *= pilot.GetStaminaPercentage();
                totalPilotWeights += pilotWeight;
            }

            // If there are no pilots and no enemy aircraft, this divides 0 by 0.
            return totalPilotWeights / (totalPilotWeights + totalEnemyAircraft);
        }
        public void FightScenario()
        {
            ScrambleEngineManager.LoadMatch( _campaignData._availableScenario );
        }
        /// <summary>
        /// Uses the scenario set by the time-step logic. Consequences are applied before logging,
        /// and the result is also returned to the caller.
        /// </summary>
        public DogfightResult SimulateScenario( List<CampaignPilotToken> scrambledPilots )
        {
            var result = SimulateDogfight( _campaignData._availableScenario, scrambledPilots );
            SetSquadronConsequencesFromResult(result, scrambledPilots);
            
            LogMatchResult(result);
            return result;
        }
        private void LogMatchResult(DogfightResult result)
        {
            MatchLog log = new MatchLog();
            log.DogfightResult = result;
            log.TimeStep = CampaignData._currentCampaignTimeStep;

            MatchHistory.Add(log);
        }
        /// <summary>
        /// Index `i` pairs each scrambled pilot with the battle result built at the same position
        /// in SimulateDogfight.
        /// </summary>
        private void SetSquadronConsequencesFromResult(DogfightResult result, List<CampaignPilotToken> scrambledPilots)
        {
            for( int i = 0; i < scrambledPilots.Count; i++ )
            {
                var singlePilotBattleResult = result.PilotBattleResults.BattleResultsList[i];

                CampaignPilotToken pilot = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID( singlePilotBattleResult.pilotID );

                pilot.SetHasBeenToMission();

                // aircraft
                float damageReceived = singlePilotBattleResult.DamageReceived;
                // Wear is keyed by the aircraft ID assigned to the scrambled pilot.
                _campaignData._aircraftWearManager.SetAircraftWear(scrambledPilots[i]._associatedPilot.assignedAircraftID, damageReceived );

                // pilot
                pilot.LoseHealth(singlePilotBattleResult.PilotLostHealth);

                var pilotAircraft = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftByID(scrambledPilots[i]._associatedPilot.assignedAircraftID);
                // A pilot leaves the day's flight sections if they are dead, have no aircraft
                // assigned, or their aircraft's wear has reached 100.
                if( pilot._health <= 0 || String.IsNullOrEmpty(scrambledPilots[i]._associatedPilot.assignedAircraftID) || pilotAircraft.WearValue >= 100 )
                    DailySchedule.RemovePilotFromSections( pilot );

                GeneratePilotCareerStats(singlePilotBattleResult);
                pilot.AddMissionExperience();
            }
        }
        /// <summary>
        /// Counts and totals are summed across missions. Speed and G records keep only the highest
        /// value seen.
        /// </summary>
        public void GeneratePilotCareerStats(PilotBattleResult pilotResult)
        {
            PilotCareerStats _pilotCareerStats = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(pilotResult.pilotID)._associatedPilot.Stats;

            _pilotCareerStats.Kills += pilotResult.Kills;
            _pilotCareerStats.TotalDistance += pilotResult.DistanceFlown;
            _pilotCareerStats.TotalDamageDealt += pilotResult.DamageDealt;
            _pilotCareerStats.TotalDamageReceived += pilotResult.DamageReceived;
            _pilotCareerStats.MaxSpeed = Mathf.Max(_pilotCareerStats.MaxSpeed, pilotResult.MaxSpeed);
            _pilotCareerStats.MaxGsSupported = Mathf.Max(_pilotCareerStats.MaxGsSupported, pilotResult.MaxGs );
        }
        public void SetAircraftToRepair(SquadronAircraftData aircraft)
        {
            _campaignData._aircraftWearManager.SetAircraftToRepairing(aircraft);
        }
        public void SetPilotToRest(CampaignPilotToken pilot)
        {
            _campaignData._pilotStaminaManager.SendPilotToActivity(pilot);
        }
        public void SetPilotToTraining(CampaignPilotToken pilot)
        {
            _campaignData._pilotTrainingManager.SendPilotToActivity(pilot);
        }
        public void SetPilotToHospital(CampaignPilotToken pilot)
        {
            _campaignData._pilotHealthManager.SendPilotToActivity(pilot);
        }

        public void SetPilotToOnLeave(CampaignPilotToken pilot)
        {
            _campaignData._pilotMoraleManager.SendPilotToActivity(pilot);
        }
        /// <summary>
        /// Routes the interruption to the manager that owns the pilot's current activity. Any other
        /// state is ignored.
        /// </summary>
        public void SetPilotInterrupted(CampaignPilotToken pilot)
        {
            switch (pilot.state)
            {
                case PilotCampaignState.Resting:
                    CampaignData._pilotStaminaManager.SetPilotInterrupted(pilot);
                    break;
                case PilotCampaignState.Training:
                    CampaignData._pilotTrainingManager.SetPilotInterrupted(pilot);
                    break;
                case PilotCampaignState.Hospitalized:
                    CampaignData._pilotHealthManager.SetPilotInterrupted(pilot);
                    break;
                case PilotCampaignState.OnLeave:
                    CampaignData._pilotMoraleManager.SetPilotInterrupted(pilot);
                    break;
            }
        }

        /// <summary>
        /// The step modulo the day length picks the day-part name. Example: with 3 names, step 7
        /// gives index 1.
        /// </summary>
        public string GetCurrentCampaignTime()
        {
            return CampaignData._campaignDefinition.DateLoopDivisionsName[ CampaignData._currentCampaignTimeStep % CampaignData._campaignDefinition.DateLoopDivisionsName.Count];
        }
        /// <summary>
        /// Days are counted from 0. With 3 day parts, step 7 reads "Day 2 at time " followed by the
        /// second name.
        /// </summary>
        public string GetCampaignTimeFromTimestep(int timeStep)
        {
            string day = (timeStep/CampaignData._campaignDefinition.DateLoopDivisionsName.Count).ToString();
            string dayPart = CampaignData._campaignDefinition.DateLoopDivisionsName[ timeStep % CampaignData._campaignDefinition.DateLoopDivisionsName.Count];
            return "Day " + day + " at time " + dayPart;
        }

        public void SetDailyComposition(List<SquadronFlight> flights)
        {
            DailySchedule.SquadronFlights = flights;
        }
        /// <summary>
        /// Integer division, so every step of a day returns the same value.
        /// </summary>
        public int GetCurrentCampaignDay()
        {
            return _campaignData._currentCampaignTimeStep / _campaignData._campaignDefinition.DateLoopDivisionsName.Count;
        }
    }
}
