/*
 * Health economy built on CampaignTokenEconomyManager. After the base behaviour, a completed
 * activity restores `_activityResourceGain`, idle pilots recover `_idlePilotHealthRecovery`, and
 * mission participation removes `_missionResourceDrain`.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public class CampaignPilotHealthManager : CampaignTokenEconomyManager
    {
        /// <summary>
        /// Defaults to 0, so idle pilots heal nothing unless this is set.
        /// </summary>
        public float _idlePilotHealthRecovery;
        public override void ActivityEffectOnCompletion(CampaignPilotToken pilot)
        {
            base.ActivityEffectOnCompletion(pilot);
            pilot.RecoverHealth(_activityResourceGain);
        }

        public override void IdlePilotEffect(CampaignPilotToken pilot)
        {
            base.IdlePilotEffect(pilot);
            pilot.RecoverHealth(_idlePilotHealthRecovery);
        }

        public override void MissionParticipationPilotEffect(CampaignPilotToken pilot)
        {
            base.MissionParticipationPilotEffect(pilot);
            pilot.LoseHealth(_missionResourceDrain);
        }
    }
}
