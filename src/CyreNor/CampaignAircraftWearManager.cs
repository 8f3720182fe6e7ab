using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Spends repair points to put aircraft into repair and ticks repair timers down each campaign
    /// time step.
    /// </summary>
    [System.Serializable]
    public class CampaignAircraftWearManager : CampaignTokenEconomyManager
    {
        public float _maxMissionWearDamage;
        public float _idleAircraftWearRecovery;
        public float _destroyedAircraftWearThreshold;

        public void SetAircraftToRepairing(SquadronAircraftData aircraft)
        {
            // Without a point the request is ignored silently; the aircraft keeps its state.
            if (_resourcePoints > 0)
            {
                aircraft.SetRepairing();
                aircraft.SetTimeUntilAvailable(this._activityTimeDuration);
                _resourcePoints--;
            }
        }

        public override void SimulateTimeStep()
        {
            // Points are added only on time steps that are multiples of the period; a period of 0
            // throws a divide-by-zero.
            if (PersistentSingleton<CampaignManager>.Instance.CampaignData._currentCampaignTimeStep % _resourcePointIncrementPeriod == 0)
            {
                _resourcePoints += _resourcePointIncrementAmount;
            }

            //find any aircraft that are not available, and tick down their available time
            //once the timer hits 0, reset their status to be available
            List<SquadronAircraftData> activeAircraft = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList().Where(craft => !craft.Available).ToList();
            for (int i = 0; i < activeAircraft.Count; i++)
            {
                activeAircraft[i].TickDownRepairTime();
                if (activeAircraft[i].Available)
                {
                    activeAircraft[i].Status = SquadronAircraftData.AircraftSquadronStatus.Available;
                }
                
            }



        }

        /// <summary>
        /// Call this class to adjust the damage of an existing aircraft
        /// Aircraft are checked against a threshold to determine if they are fully repaired or not
        /// During simulation, damages aircraft are ticked down until they are considered repaired
        /// </summary>
        /// <param name="aircraftSerialNumber"></param>
        /// <param name="damage"></param>
        public void SetAircraftWear(string aircraftSerialNumber, float damage)
        {
            PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftByID(aircraftSerialNumber).ChangeStatusBasedOnDamage(damage);
        }

        /// <summary>
        /// Call aircraft wear manager and have it calculate a random wear
        /// </summary>
        /// <param name="aircraftSerialNumber"></param>
        public void SetAircraftRandomWear(string aircraftSerialNumber)
        {
            PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftByID(aircraftSerialNumber).ChangeStatusBasedOnDamage(GetRandomWear());
        }

        public void SetAircraftLethalWear(string aircraftSerialNumber)
        {
            // Infinite damage exceeds any finite threshold, so the aircraft is always treated as
            // destroyed.
            PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftByID(aircraftSerialNumber).ChangeStatusBasedOnDamage(float.PositiveInfinity);
        }

        public float GetRandomWear()
        {
            // Uniform between 0 and _maxMissionWearDamage; example: a max of 40 gives wear from 0
            // to 40.
            return Random.value * _maxMissionWearDamage;
        }

       
    }
}
