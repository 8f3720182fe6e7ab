using System;
using System.Collections.Generic;

namespace CyreNor
{
    /// <summary>
    /// Serialized settings plus per-day rules for one pilot activity; subclasses override the
    /// virtual effect hooks to set what the activity does.
    /// </summary>
    [Serializable]
    public class CampaignTokenEconomyManager
    {
        public bool IsEconomyEnabled;

        public int _initialResourcePoints; // The starting value of resource points for the campaign.
        public float _maxResourcePoints = 100f;

        /// <summary>
        /// Each send-off spends one point, and SendPilotToActivity ignores the request when none
        /// are left.
        /// </summary>
        public int _resourcePoints = 10; //Number of pilots you can send off on activities.
        /// <summary>
        /// Must be non-zero; the modulo in SimulateTimeStep throws DivideByZeroException at 0. With
        /// period 3, points are added on timesteps 0, 3, 6 and so on.
        /// </summary>
        public int _resourcePointIncrementPeriod; //Resource points are incremented every this many timesteps.
        public int _resourcePointIncrementAmount;

        public float _missionResourceDrain = 10f;

        public List<ActivityInterruptionCost> _interruptionCosts; // List of costs associated with interrupting an activity.

        public float _activityResourceGain = 100f;

        public int _activityTimeDuration = 3; // Activity time duration in timesteps/days.

        public PilotCampaignState _pilotStateToSet;

        public static Action<CampaignPilotToken> OnActivityCompleted;

        public virtual void SimulateTimeStep()
        {
            if (PersistentSingleton<CampaignManager>.Instance.CampaignData._currentCampaignTimeStep % _resourcePointIncrementPeriod == 0)
            {
                _resourcePoints += _resourcePointIncrementAmount;
            }

            List<CampaignPilotToken> tokens = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();
            for (int i = 0; i < tokens.Count; i++)
            {
                // Mission participation is checked first, so a pilot who flew this timestep gets
                // no activity countdown or idle effect that day.
                if (tokens[i]._hasBeenToMissionThisTimeStep)
                {
                    MissionParticipationPilotEffect(tokens[i]);
                }
                else if (tokens[i].state == _pilotStateToSet) //Turn-specific pilot effect (general activity).
                {
                    tokens[i].TickDownAvailableTime();
                    // A pilot counts as finished only once the countdown has set the state back to
                    // Available, so the completion effect runs once, on the day the time runs out.
                    if (tokens[i].state == PilotCampaignState.Available)
                    {
                        ActivityEffectOnCompletion(tokens[i]);
                    }
                }
                else if (tokens[i].state == PilotCampaignState.Available) //Pilot is idle and can be activated.
                {
                    IdlePilotEffect(tokens[i]);
                }
            }
        }

        /// <summary>
        /// Sends the pilot to the chosen activity, removing one resource point.
        /// </summary>
        /// <param name="pilot">Relevant pilot token.</param>
        public virtual void SendPilotToActivity(CampaignPilotToken pilot)
        {
            if (_resourcePoints > 0)
            {
                // The state is set before the timer and send-off effect so overrides of
                // ActivityEffectOnSendOff already see the pilot as away.
                pilot.state = _pilotStateToSet;
                pilot.SetTimeUntilAvailable(_activityTimeDuration); //Pilot will be out for this number of turns.
                ActivityEffectOnSendOff(pilot);
                _resourcePoints--;
            }
        }

        /// <summary>
        /// Changes the pilot's well-being variables when participating in a mission in the same timestep of sending off for an activity.
        /// </summary>
        /// <param name="pilot">Relevant pilot token.</param>
        public virtual void MissionParticipationPilotEffect(CampaignPilotToken pilot)
        {
        }

        /// <summary>
        /// Defines how an idle pilot's attributes change over time when not participating in any activity.
        /// </summary>
        /// <param name="pilot">Relevant pilot token.</param>
        public virtual void IdlePilotEffect(CampaignPilotToken pilot)
        {
        }

        /// <summary>
        /// Determines the immediate impact on a pilot's attributes when they are sent on a specific activity.
        /// </summary>
        /// <param name="pilot">Relevant pilot token.</param>
        public virtual void ActivityEffectOnSendOff(CampaignPilotToken pilot)
        {
            
        }

        /// <summary>
        /// Specifies how an activity concludes its effect on a pilot, such as changes in morale or stamina.
        /// </summary>
        /// <param name="pilot">Relevant pilot token.</param>
        public virtual void ActivityEffectOnCompletion(CampaignPilotToken pilot)
        {
            // Subclasses that override this must call the base method or completion listeners are
            // never notified.
            OnActivityCompleted?.Invoke(pilot);
        }

        /// <summary>
        /// Describes the consequences experienced by a pilot when an ongoing activity is abruptly interrupted.
        /// </summary>
        /// <param name="pilot">Relevant pilot token.</param>
        public virtual void ActivityInterruptionEffect(CampaignPilotToken pilot)
        {
            pilot.state = PilotCampaignState.Available;
        }

        /// <summary>
        /// Sets pilot to interruption state, punishing the player and setting the pilot as available.
        /// </summary>
        /// <param name="pilot">Relevant pilot token.</param>
        public void SetPilotInterrupted(CampaignPilotToken pilot)
        {
            // Resource names are matched by exact case-sensitive string; any other name is
            // silently skipped.
            foreach(ActivityInterruptionCost interruptionCost in _interruptionCosts)
            {
                switch (interruptionCost.ResourceType)
                {
                    case "Fatigue":
                        pilot.DrainStamina(interruptionCost.ResourceCost);
                        break;
                    case "Health":
                        pilot.LoseHealth(interruptionCost.ResourceCost);
                        break;
                    case "Morale":
                        pilot.LoseMorale(interruptionCost.ResourceCost);
                        break;
                }
            }
            pilot.state = PilotCampaignState.Available;
        }
    }
}
