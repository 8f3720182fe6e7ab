/*
 * Stamina economy built on CampaignTokenEconomyManager. Each override runs the base behaviour
 * first and then changes stamina. A completed activity restores `_activityResourceGain`, and a
 * mission drains `_missionResourceDrain`. Idle pilots recover `_idlePilotFatigueRecovery`,
 * multiplied by each RapidFatigueRecovery trait value read as a percentage.
 */
using System;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public class CampaignPilotFatigueManager : CampaignTokenEconomyManager
    {
        public float _idlePilotFatigueRecovery = 5;

        public override void ActivityEffectOnCompletion(CampaignPilotToken pilot)
        {
            base.ActivityEffectOnCompletion(pilot);
            pilot.RecoverStamina(_activityResourceGain);
        }
        public override void IdlePilotEffect(CampaignPilotToken pilot)
        {
            base.IdlePilotEffect(pilot);

            // Example: two such traits with value 150 turn the default 5 into 5 × 1.5 × 1.5 =
            // 11.25. A value below 100 slows recovery instead.
            var rapidFatigueTraits = pilot._activeTraitEffects.Where(traitEffect => traitEffect.Type == TraitCampaignEffectType.RapidFatigueRecovery).ToList();
            float resourceToAdd = _idlePilotFatigueRecovery;
            if(rapidFatigueTraits.Count > 0)
            {
                foreach (var trait in rapidFatigueTraits)
                    resourceToAdd *= trait.Value * 0.01f;
            }

            pilot.RecoverStamina(resourceToAdd);
        }
        public override void MissionParticipationPilotEffect(CampaignPilotToken pilot)
        {
            base.MissionParticipationPilotEffect(pilot);

            pilot.DrainStamina(_missionResourceDrain);
        }
    }
}
