/*
 * Holds the campaign progress that SquadronLeaderManager saves as JSON: day and time slot
 * counters, loss totals, section slot assignments, a finished-match flag and tunable
 * CampaignParameters, whose initializer sets the defaults for a new campaign.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public class SquadronLeaderData
    {
        public bool HasDayStarted = false;
        public int TimeSlot = 0;
        public int DayCounter = 1;
        public int TotalPlayerLosses = 0;
        public int TotalEnemyLosses = 0;
        /// <summary>
        /// Keys are section index times three plus slot index; values are pilot IDs, or "-1" for an
        /// empty slot.
        /// </summary>
        public SerializableDictionary<int, string> SectionSlotsAssignments = new SerializableDictionary<int, string>();
        public bool HasFinishedSQLMatch = false;
        public CampaignParameters Parameters = new CampaignParameters
        {
            MissionChance = 0.5f,
            Mission110AppearanceChance = 0.25f,
            MissionStukaAppearanceChance = 0.25f,
            PerMissionStaminaDeduction = 20,
            AvailablePilotStaminaRecovery = 10,
            UnavailablePilotStaminaRecovery = 40,
            InjuredPilotHospitalDays = 2,
            MaxCampaignDays = 30
        };
    }
}
