using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Section of a squadron composed mainly by a section leader, a wingman 
    /// and a pair number
    /// </summary>
    [System.Serializable]
    public class SquadronSection
    {
        #region Public Fields

        public string SectionID;
        [SerializeField] private string _belongingFlightID;

        [SerializeField] public string SectionLeaderID;

        #endregion Public Fields

        #region Public Properties

        public string BelongingFlightID
        {
            get
            {
                return _belongingFlightID;
            }
            set
            {
                _belongingFlightID = value;
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public SquadronSection(string belongingFlightID)
        {
            _belongingFlightID = belongingFlightID;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Assigns a pilot to this section
        /// </summary>
        /// <param name="pilot"></param>
        public void AddPilot(CampaignPilotToken pilot)
        {
            //If this pilot is already part of a section,
            //remove it from that other section first.
            if (!string.IsNullOrEmpty(pilot.BelongingSectionID))
            {
                // A pilot belongs to at most one section, found through the daily schedule. If
                // that section is not found, the pilot is reassigned without being removed from
                // its old list.
                SquadronSection currentSection = CampaignManager.Instance.DailySchedule.GetSectionByID(pilot.BelongingSectionID);

                if (currentSection != null)
                {
                    currentSection.RemovePilot(pilot);
                }
            }

            // Both IDs are stamped from this section so the pilot's flight always matches the
            // section's flight.
            pilot.BelongingSectionID = SectionID;
            pilot.BelongingFlightID = BelongingFlightID;
            Pilots.Add(pilot);

        }

        /// <summary>
        /// Removes a pilot from this section
        /// </summary>
        /// <param name="pilot"></param>
        public void RemovePilot(CampaignPilotToken pilot)
        {
            Pilots.Remove(pilot);
            // Ownership is cleared even when the pilot was not in this list.
            pilot.BelongingSectionID = null;
            pilot.BelongingFlightID = null;
        }
        #endregion Public Methods

        #region Public Fields
        public List<CampaignPilotToken> Pilots = new List<CampaignPilotToken>();
        #endregion Public Fields
    }
}
