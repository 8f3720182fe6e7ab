/*
 * A training activity adds _activityResourceGain as experience and drains _trainingFatigue stamina
 * when it completes. An interrupted training drains the same stamina but gives no experience.
 */
using UnityEngine;

namespace CyreNor
{
    [System.Serializable]
    public class CampaignPilotTrainingManager : CampaignTokenEconomyManager
    {
        public float _trainingFatigue;
        public override void ActivityEffectOnCompletion(CampaignPilotToken pilot)
        {
            base.ActivityEffectOnCompletion(pilot);
            pilot.AddExperience(_activityResourceGain);
            pilot.DrainStamina(_trainingFatigue);
        }

        public override void ActivityInterruptionEffect(CampaignPilotToken pilot)
        {
            base.ActivityInterruptionEffect(pilot);
            pilot.DrainStamina(_trainingFatigue);
        }

    }
}
