/*
 * Morale economy built on CampaignTokenEconomyManager. After the base behaviour, a completed
 * activity restores `_activityResourceGain`, idle pilots recover `_idlePilotMoraleRecovery`, and a
 * mission removes `_missionResourceDrain`.
 */
using System;

namespace CyreNor
{
    [Serializable]
    public class CampaignPilotMoraleManager : CampaignTokenEconomyManager
    {
        /// <summary>
        /// Defaults to 0, so idle morale stays flat unless this is set.
        /// </summary>
        public float _idlePilotMoraleRecovery;
        public override void ActivityEffectOnCompletion(CampaignPilotToken pilot)
        {
            base.ActivityEffectOnCompletion(pilot);
            pilot.RecoverMorale(_activityResourceGain);
        }
        public override void IdlePilotEffect(CampaignPilotToken pilot)
        {
            base.IdlePilotEffect(pilot);
            pilot.RecoverMorale(_idlePilotMoraleRecovery);
        }

        public override void MissionParticipationPilotEffect(CampaignPilotToken pilot)
        {
            base.MissionParticipationPilotEffect(pilot);
            pilot.LoseMorale(_missionResourceDrain);
        }
    }
}
