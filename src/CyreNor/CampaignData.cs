/*
 * Holds the saved state of one campaign and turns a CampaignDefinition into runtime values. The
 * constructor copies the definition's day divisions, builds one currency economy per defined
 * economy and creates an unconfigured trait manager. It then configures five resource managers
 * (pilot fatigue, training, health, morale and aircraft wear) with limits, activity gains,
 * durations, interruption costs and starting resource points, with the time step set to 0. The
 * chance getters turn definition values into day-dependent figures that CampaignDailySchedule
 * reads through the CampaignManager singleton when it rolls tasks, enemy presence and intel.
 * Because those getters ask the singleton for the current day, they need a live CampaignManager as
 * well as this object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    [System.Serializable]
    public class CampaignData
    {
        /// <summary>
        /// Source definition; CampaignDailySchedule reads the day divisions and the end time from
        /// it directly rather than from the copies below.
        /// </summary>
        public CampaignDefinition _campaignDefinition;
        public SquadronData _campaignSquadron;
        /// <summary>
        /// Index of the current day division; CampaignDailySchedule adds its task count to this and
        /// wraps by the division count to place new tasks.
        /// </summary>
        public int _currentCampaignTimeStep;

        public ScenarioDefinition _availableScenario;

        public bool _hasDrafted = false;

        // The list of time step names.
        public List<string> _dateLoopDivisionsName = null;

        public string _dateLoopCycleName = null;

        public List<CampaignCurrencyEconomy> CurrencyEconomies = new List<CampaignCurrencyEconomy>();

        public List<SquadronAircraftData> AvailableAircraftTokens = new List<SquadronAircraftData>();
        public List<CampaignPilotToken> AvailablePilotTokens = new List<CampaignPilotToken>();
        public CampaignTraitManager _campaignTraitManager;

        public CampaignAircraftWearManager _aircraftWearManager;

        public CampaignPilotFatigueManager _pilotStaminaManager;
        public CampaignPilotTrainingManager _pilotTrainingManager;
        public CampaignPilotHealthManager _pilotHealthManager;
        public CampaignPilotMoraleManager _pilotMoraleManager;

        public CampaignData(CampaignDefinition campaignDefinition)
        {
            _campaignDefinition = campaignDefinition;
            // Takes whatever squadron the SquadronManager singleton holds at construction, so the
            // squadron chosen before this point is the one the campaign keeps.
            _campaignSquadron = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron;
            _currentCampaignTimeStep = 0;

            _dateLoopDivisionsName = campaignDefinition.DateLoopDivisionsName;
            _dateLoopCycleName = campaignDefinition.DateLoopCycleName;

            // A definition without economies leaves CurrencyEconomies empty and skips this loop.
            if (campaignDefinition.AvailableCurrencyEconomies != null)
            {
                foreach (var currentEconomy in campaignDefinition.AvailableCurrencyEconomies)
                {
                    CampaignCurrencyEconomy resultEconomy = new CampaignCurrencyEconomy();
                    resultEconomy.CurrencyName = currentEconomy.CurrencyName;
                    resultEconomy.SetIncome(currentEconomy.IncomePerTimeStep);
                    resultEconomy.StartingCurrency = currentEconomy.StartingCurrency;
                    // The starting amount is both recorded and deposited through AddCurrency, so
                    // the balance begins funded rather than only remembering the start value.
                    resultEconomy.AddCurrency(currentEconomy.StartingCurrency);

                    CurrencyEconomies.Add(resultEconomy);
                }
            }

            _campaignTraitManager = new CampaignTraitManager();

            _pilotStaminaManager = new CampaignPilotFatigueManager();

            // Each pilot manager is given the pilot state it assigns: Resting here, and Training,
            // Hospitalized and OnLeave for the managers below.
            _pilotStaminaManager._pilotStateToSet = PilotCampaignState.Resting;
            _pilotStaminaManager._maxResourcePoints = campaignDefinition.MaxFatigue;
            _pilotStaminaManager._missionResourceDrain = campaignDefinition.MissionFatigueDrain;

            _pilotStaminaManager._activityResourceGain = campaignDefinition.FatigueRestRecovery;
            _pilotStaminaManager._activityTimeDuration = campaignDefinition.FatigueRestTime;

            _pilotStaminaManager._initialResourcePoints = campaignDefinition.InitialRestPoints;
            _pilotStaminaManager._resourcePointIncrementPeriod = campaignDefinition.RestPointIncrementPeriod;
            _pilotStaminaManager._resourcePointIncrementAmount = campaignDefinition.RestPointIncrementAmount;

            _pilotStaminaManager._idlePilotFatigueRecovery = campaignDefinition.IdlePilotFatigueRecovery;

            _pilotStaminaManager._interruptionCosts = campaignDefinition.RestInterruptionCost;

            // Points available now are the initial points plus the increment amount times the
            // number of periods elapsed. With the time step just set to 0 that term is 0, so the
            // manager starts at its initial points, provided the period is nonzero. The same
            // formula is repeated for each manager.
            _pilotStaminaManager._resourcePoints = _pilotStaminaManager._initialResourcePoints +
                _currentCampaignTimeStep / _pilotStaminaManager._resourcePointIncrementPeriod *
                _pilotStaminaManager._resourcePointIncrementAmount;

            // The wear manager is configured like the pilot managers but gets no pilot state; its
            // three extra fields come from the definition's destroyed-wear threshold, idle
            // recovery and maximum mission wear.
            _aircraftWearManager = new CampaignAircraftWearManager();

            _aircraftWearManager._destroyedAircraftWearThreshold = campaignDefinition.DestroyedAircraftWearThreshold;
            _aircraftWearManager._idleAircraftWearRecovery = campaignDefinition.IdleAircraftWearRecovery;
            _aircraftWearManager._maxMissionWearDamage = campaignDefinition.MaxMissionWearDamage;

            _aircraftWearManager._activityResourceGain = campaignDefinition.RepairAircraftWearRecovery;
            _aircraftWearManager._activityTimeDuration = campaignDefinition.RepairAircraftTime;

            _aircraftWearManager._initialResourcePoints = campaignDefinition.InitialRepairPoints;
            _aircraftWearManager._resourcePointIncrementPeriod = campaignDefinition.RepairPointIncrementPeriod;
            _aircraftWearManager._resourcePointIncrementAmount = campaignDefinition.RepairPointIncrementAmount;

            _aircraftWearManager._interruptionCosts = campaignDefinition.RepairInterruptionCost;

            _aircraftWearManager._resourcePoints = _aircraftWearManager._initialResourcePoints +
                _currentCampaignTimeStep / _aircraftWearManager._resourcePointIncrementPeriod *
                _aircraftWearManager._resourcePointIncrementAmount;

            _pilotTrainingManager = new CampaignPilotTrainingManager();

            _pilotTrainingManager._pilotStateToSet = PilotCampaignState.Training;

            _pilotTrainingManager._activityResourceGain = campaignDefinition.TrainingExperienceGain;
            // Training carries its own fatigue value from the definition in addition to its
            // experience gain.
            _pilotTrainingManager._trainingFatigue = campaignDefinition.TrainingFatigue;

            _pilotTrainingManager._initialResourcePoints = campaignDefinition.InitialTrainingPoints;
            _pilotTrainingManager._activityTimeDuration = campaignDefinition.PilotTrainingTime;
            _pilotTrainingManager._resourcePointIncrementPeriod = campaignDefinition.TrainingPointIncrementPeriod;
            _pilotTrainingManager._resourcePointIncrementAmount = campaignDefinition.TrainingPointIncrementAmount;

            _pilotTrainingManager._interruptionCosts = campaignDefinition.TrainingInterruptionCost;

            _pilotTrainingManager._resourcePoints = _pilotTrainingManager._initialResourcePoints +
                _currentCampaignTimeStep / _pilotTrainingManager._resourcePointIncrementPeriod *
                _pilotTrainingManager._resourcePointIncrementAmount;

            _pilotHealthManager = new CampaignPilotHealthManager();

            _pilotHealthManager._pilotStateToSet = PilotCampaignState.Hospitalized;

            _pilotHealthManager._idlePilotHealthRecovery = campaignDefinition.IdlePilotHealthGain;
            _pilotHealthManager._activityResourceGain = campaignDefinition.HospitalizedHealthGain;

            _pilotHealthManager._initialResourcePoints = campaignDefinition.InitialHospitalizedPoints;
            _pilotHealthManager._activityTimeDuration = campaignDefinition.PilotHospitalizedTime;
            _pilotHealthManager._resourcePointIncrementPeriod = campaignDefinition.HospitalizedPointIncrementPeriod;
            _pilotHealthManager._resourcePointIncrementAmount = campaignDefinition.HospitalizedPointIncrementAmount;

            _pilotHealthManager._interruptionCosts = campaignDefinition.HospitalizedInterruptionCost;

            // Health and morale get a maximum, as fatigue does; training and aircraft wear get
            // none here.
            _pilotHealthManager._maxResourcePoints = campaignDefinition.MaxHealth;

            _pilotHealthManager._resourcePoints = _pilotHealthManager._initialResourcePoints +
                _currentCampaignTimeStep / _pilotHealthManager._resourcePointIncrementPeriod *
                _pilotHealthManager._resourcePointIncrementAmount;

            _pilotMoraleManager = new CampaignPilotMoraleManager();

            _pilotMoraleManager._pilotStateToSet = PilotCampaignState.OnLeave;

            _pilotMoraleManager._idlePilotMoraleRecovery = campaignDefinition.IdlePilotMoraleGain;
            _pilotMoraleManager._activityResourceGain = campaignDefinition.PartyingMoraleGain;

            _pilotMoraleManager._initialResourcePoints = campaignDefinition.InitialPartyingPoints;
            _pilotMoraleManager._activityTimeDuration = campaignDefinition.PilotPartyingTime;
            _pilotMoraleManager._resourcePointIncrementPeriod = campaignDefinition.PartyingPointIncrementPeriod;
            _pilotMoraleManager._resourcePointIncrementAmount = campaignDefinition.PartyingPointIncrementAmount;

            _pilotMoraleManager._interruptionCosts = campaignDefinition.PartyingInterruptionCost;

            _pilotMoraleManager._maxResourcePoints = campaignDefinition.MaxMorale;

            _pilotMoraleManager._resourcePoints = _pilotMoraleManager._initialResourcePoints +
                _currentCampaignTimeStep / _pilotHealthManager._resourcePointIncrementPeriod *
                _pilotHealthManager._resourcePointIncrementAmount;
        }

        #region INFLUENCE_SPAWN_CHANCE

        /// <summary>
        /// Each chance getter is linear in the campaign day: the starting value plus the day times
        /// the per-day change, with no clamping. Example: a start of 0.3 and a change of 0.02 give
        /// 0.4 on day 5. On long campaigns values can leave [0, 1], which moves the cumulative
        /// thresholds in CampaignDailySchedule.GenerateTask.
        /// </summary>
        public float GetStandDownPercentageChance()
        {
            float currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();

            return _campaignDefinition.StartingPercentageChanceToGenerateStandDown + currentCampaignDay * _campaignDefinition.StandDownPercentageChangePerDay;
        }

        public float GetChannelPatrolPercentageChance()
        {
            float currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();

            return _campaignDefinition.StartingPercentageChanceToGenerateChannelPatrol + currentCampaignDay * _campaignDefinition.ChannelPatrolAppearancePercentageChangePerDay;
        }

        /// <summary>
        /// Mission chances are the second roll: they decide whether a task of that type actually
        /// has enemies, and they are also the true value that the appearance intel is built around.
        /// </summary>
        public float GetChannelPatrolMissionPercentageChance()
        {
            float currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();

            return _campaignDefinition.ChannelPatrolMissionChance + currentCampaignDay * _campaignDefinition.ChannelPatrolMissionChancePercentageChangePerDay;
        }

        public float GetStandByPercentageChance()
        {
            float currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();

            return _campaignDefinition.StartingPercentageChanceToGenerateStandBy + currentCampaignDay * _campaignDefinition.StandByAppearancePercentageChangePerDay;
        }

        public float GetStandByMissionPercentageChance()
        {
            float currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();

            return _campaignDefinition.StandByMissionChance + currentCampaignDay * _campaignDefinition.StandByMissionChancePercentageChangePerDay;
        }

        public float GetRaidPercentageChance()
        {
            float currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();

            return _campaignDefinition.StartingPercentageChanceToGenerateRaid + currentCampaignDay * _campaignDefinition.RaidAppearancePercentageChangePerDay;
        }

        public float GetRaidMissionPercentageChance()
        {
            float currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();

            return _campaignDefinition.RaidMissionChance + currentCampaignDay * _campaignDefinition.RaidMissionChancePercentageChangePerDay;
        }

        /// <summary>
        /// Each DailyTasksMaxGeneration entry pairs a task limit (Key) with a day (Value). The
        /// limit taken is the one whose day is strictly after the current day and nearest to it,
        /// within 100 days; on a tie the first entry wins, and with no such entry the result is 0.
        /// Example: entries {2: day 5, 3: day 10} give 2 on day 3, 3 on day 5, and 0 from day 10
        /// on, which makes GenerateTask schedule only stand-downs.
        /// </summary>
        public int GetMaxDailyTasks()
        {
            int foundMaxTasks = 0;

            int currentCampaignDay = PersistentSingleton<CampaignManager>.Instance.GetCurrentCampaignDay();
            int minimumDayDistance = 100;

            foreach (var day in _campaignDefinition.DailyTasksMaxGeneration)
            {
                if (day.Value - currentCampaignDay > 0 && day.Value - currentCampaignDay < minimumDayDistance)
                {
                    foundMaxTasks = day.Key;
                    minimumDayDistance = day.Value - currentCampaignDay;
                }
            }

            return foundMaxTasks;
        }
        #endregion //
    }

}
