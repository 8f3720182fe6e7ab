/*
 * Pilot identity, per-battle statistics and campaign scheduling records, plus the trait model. A
 * trait definition carries lists of constraint and effect entries, each a type enum paired with
 * one float Value, split into combat and campaign variants. The four small Type and Value structs
 * share that shape but use different enums, so their entries cannot be swapped even though the
 * fields match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Lacks [Serializable], so the taskIntel field of CampaignScheduleTask is not stored by Unity
    /// even though that struct is serializable.
    /// </summary>
    public struct CampaignIntel
    {
        public float EnemyAppearanceLikelyhood;
        public int EnemyStrength;
        public float IntelStrength;
    }

    [Serializable]
    public struct CampaignParameters
    {
        public float MissionChance;
        public float Mission110AppearanceChance;
        public float MissionStukaAppearanceChance;
        public float PerMissionStaminaDeduction;
        public float AvailablePilotStaminaRecovery;
        public float UnavailablePilotStaminaRecovery;
        /// <summary>
        /// Whole days, and MaxCampaignDays is also an int, while the stamina fields above are
        /// floats.
        /// </summary>
        public int InjuredPilotHospitalDays;
        public int MaxCampaignDays;
    }

    [Serializable]
    public struct CampaignScheduleTask
    {
        public ScheduleTaskType taskType;
        public ScenarioDefinition scheduledScenario;
        public CampaignDayTime scenarioTimeOccurrence;
        public CampaignIntel taskIntel;
    }

    [Serializable]
    public struct PilotBattleResult
    {
        public string pilotID;
        public int Kills;
        public int DamagedAircraftCount;
        public int PilotTurnsInCombat;
        public float PilotLostHealth;
        public float DamageDealt;
        public float DamageReceived;
        public float DistanceFlown;
        public float MaxSpeed;
        public float MaxGs;
        public int RemainingBullets;
        public int MaxBullets;
        /// <summary>
        /// The pilot's end state: InPlay, Escaped, Bailed or Destroyed, with InPlay as the default.
        /// </summary>
        public InPlayMode InPlayMode;
    }

    [Serializable]
    public struct PilotDefinition
    {
        public string Name;
        public NationType Nationality;
        public string ID;
        /// <summary>
        /// Holds trait ID strings, the same kind of value as the TraitID string in
        /// PilotTraitDefinition; null until allocated.
        /// </summary>
        public List<string> TraitIDs;
        public Rank Rank;
        public int ImageID;
        public float Stamina;
    }

    [Serializable]
    public struct PilotTraitDefinition
    {
        public string TraitID;
        public string Name;
        public string Description;
        public string DetailedDescription;
        public string Prompt;
        public bool IsCampaignTrait;
        public PilotTraitType TraitType;
        public Sprite Icon;
        public PilotTrait_SimpleIconType SimpleIconType;
        /// <summary>
        /// All four lists are null in a default value, so each needs a null check or allocation
        /// before use.
        /// </summary>
        public List<TraitConstraint> Constraints;
        public List<TraitEffect> Effects;
        public List<TraitCampaignConstraint> CampaignConstraints;
        public List<TraitCampaignEffect> CampaignEffects;
    }

    [Serializable]
    public struct TraitCampaignConstraint
    {
        public TraitCampaignConstraintType Type;
        /// <summary>
        /// Its meaning depends on Type; the struct stores one number for every constraint kind.
        /// </summary>
        public float Value;
    }

    [Serializable]
    public struct TraitCampaignEffect
    {
        public TraitCampaignEffectType Type;
        public float Value;
    }

    [Serializable]
    public struct TraitConstraint
    {
        public TraitConstraintType Type;
        public float Value;
    }

    [Serializable]
    public struct TraitEffect
    {
        public TraitEffectType Type;
        public float Value;
    }
}
