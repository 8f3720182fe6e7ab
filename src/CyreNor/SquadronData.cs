/*
 * Keeps one squadron's aircraft and pilots in serializable dictionaries, keyed by aircraft serial
 * number and pilot ID. AddAircraft is the central entry point. It repairs pilot-to-aircraft links,
 * fills in a blank sequence ID from nextAircraftSequenceID, advances that counter and raises
 * OnSquadronAircraftsChanged. The bulk setters and GenerateDefaultAircraft all go through it.
 * SquadronFlight groups sections under a flight ID and stamps that ID on each section and its
 * pilots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    [System.Serializable]
    public class SquadronData
    {
        #region MEMBERS

        public string SquadronID;
        public AirForceType AirForce;
        public AirframeType DefaultAircraft;
        [SerializeField] CamoData defaultCamo;
        [SerializeField] string version;

        /// <summary>
        /// Next callsign to hand out: a letter A–Z for the RAF, a number below 100 for other air
        /// forces. ProgressSequenceID advances it after each added aircraft.
        /// </summary>
        public string nextAircraftSequenceID;

        public CamoData DefaultCamo { get { return defaultCamo; } set { defaultCamo = value; } }

        public string Version { get { return version; } }

        /// <summary>
        /// Raised when aircraft are added or removed, and also when a pilot is removed.
        /// </summary>
        public System.Action OnSquadronAircraftsChanged;

        public AircraftDictionary SquadronAircraft = new AircraftDictionary();
        public AircraftDictionary DeadAircraft = new AircraftDictionary();
        public PilotDictionary SquadronPilots = new PilotDictionary();
        public PilotDictionary DeadSquadronPilots = new PilotDictionary();
        public bool IsRAF => AirForce == AirForceType.RoyalAirForce;

        #endregion

        /// <summary>
        /// Records Application.version, which SquadronManager compares on load to discard saves
        /// from other versions. The camo falls back to the air force default when null.
        /// </summary>
        public SquadronData(string squadronID, AirForceType airforce, CamoData defaultCamo)
        {
            if (defaultCamo != null)
                this.defaultCamo = defaultCamo;
            else
                this.defaultCamo = airforce == AirForceType.RoyalAirForce ? SquadronManager.Instance.DefaultRAFCamo.data : SquadronManager.Instance.DefaultLWCamo.data;
            if (airforce == AirForceType.RoyalAirForce)
                nextAircraftSequenceID = "A";
            else
                nextAircraftSequenceID = "0";
            this.version = Application.version;
            SquadronID = squadronID;
            AirForce = airforce;
            SquadronAircraft = new AircraftDictionary();
            SquadronPilots = new PilotDictionary();
        }

        /// <summary>
        /// Builds an aircraft of DefaultAircraft with the current sequence ID and adds it. The null
        /// fallback for non-RAF squadrons is "1", while the constructor starts at "0".
        /// </summary>
        public SquadronAircraftData GenerateDefaultAircraft()
        {
            if (nextAircraftSequenceID == null)
            {
                if (IsRAF)
                    nextAircraftSequenceID = "A";
                else
                    nextAircraftSequenceID = "1";
            }
            SquadronAircraftData newAircraft = new SquadronAircraftData(SquadronID, DefaultAircraft, defaultCamo, nextAircraftSequenceID);
            AddAircraft(newAircraft);
            return newAircraft;
        }

        /// <summary>
        /// For the RAF the next letter wraps around, so "Z" becomes "A". A value that is not a
        /// single capital letter is left unchanged. Other air forces count modulo 100, so "99"
        /// becomes "0"; a non-numeric value makes int.Parse throw.
        /// </summary>
        private void ProgressSequenceID()
        {
            if (IsRAF)
            {
                char[] alphanewids = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
                for (int i = 0; i < alphanewids.Length; i++)
                {
                    if (alphanewids[i].ToString().Equals(nextAircraftSequenceID))
                    {
                        nextAircraftSequenceID = alphanewids[(i + 1) % alphanewids.Length].ToString();
                        return;
                    }
                }
            }
            else
            {
                nextAircraftSequenceID = ((int.Parse(nextAircraftSequenceID) + 1) % 100).ToString();
            }
        }

        /// <summary>
        /// An aircraft whose serial number is already present is ignored completely: no pilot
        /// changes, no sequence advance and no event.
        /// </summary>
        public void AddAircraft(SquadronAircraftData data)
        {
            if (SquadronAircraft == null)
                SquadronAircraft = new AircraftDictionary();
            if (data.AircraftSerialNumber == null || data.AircraftSerialNumber == "")
                data.AircraftSerialNumber = SquadronManager.GenerateInternalID();
            if (!SquadronAircraft.ContainsKey(data.AircraftSerialNumber))
            {
                // A pilot whose ID is not in the roster is added as a new token wrapping the same
                // PilotData, and assignedAircraftID is not changed in that case. A known pilot
                // assigned elsewhere is taken off that aircraft and pointed at this one.
                if (data.pilotToken != null && data.pilotToken._associatedPilot.Name != "")
                {
                    if (!SquadronPilots.ContainsKey(data.pilotToken._associatedPilot.ID))
                        AddPilot(new CampaignPilotToken(data.pilotToken._associatedPilot));
                    else
                    {
                        if (data.pilotToken._associatedPilot.assignedAircraftID != data.AircraftSerialNumber)
                        {
                            if (data.pilotToken._associatedPilot.assignedAircraftID != null && SquadronAircraft.ContainsKey(data.pilotToken._associatedPilot.assignedAircraftID))
                                SquadronAircraft[data.pilotToken._associatedPilot.assignedAircraftID].pilotToken = null;
                            data.pilotToken._associatedPilot.assignedAircraftID = data.AircraftSerialNumber;
                        }
                    }
                }

                if (string.IsNullOrEmpty(nextAircraftSequenceID))
                {
                    if (IsRAF)
                        nextAircraftSequenceID = "A";
                    else
                        nextAircraftSequenceID = "1";
                }

                // Only an exactly empty sequence ID is filled in; null stays null.
                if (data.AircraftSequenceID == "")
                    data.AircraftSequenceID = nextAircraftSequenceID;

                // The counter advances even when the aircraft brought its own ID. For example,
                // with next "C", adding an aircraft with "Q" keeps "Q" and moves next to "D".
                ProgressSequenceID();
                data.BelongingSquadronID = SquadronID;
                SquadronAircraft.Add(data.AircraftSerialNumber, data);
                OnSquadronAircraftsChanged?.Invoke();
            }
        }

        /// <summary>
        /// Takes the first pilot, in dictionary order, whose assignedAircraftID is null. An empty
        /// string counts as assigned. With no match, the default pair yields null.
        /// </summary>
        public CampaignPilotToken GetUnassignedPilot()
        {
            var unassignedPilot = SquadronPilots.Where(x => x.Value._associatedPilot.ID != null && x.Value._associatedPilot.assignedAircraftID == null).FirstOrDefault();
            return unassignedPilot.Value;
        }

        /// <summary>
        /// The aircraft is looked up without a containment check. Every squadron managed by
        /// SquadronManager is then written to disk, not only this one.
        /// </summary>
        public void SaveCamoInAircraft(string aircraftID, CamoData newCamo)
        {
            SquadronAircraft[aircraftID].livery.camoData = newCamo;
            DataManager.SaveSquadronsToDisk(SquadronManager.Instance.Squadrons);
        }

        /// <summary>
        /// Null or empty IDs and unknown IDs all return null.
        /// </summary>
        public SquadronAircraftData GetAircraftByID(string aircraftID)
        {
            if (string.IsNullOrEmpty(aircraftID))
                return null;
            if (SquadronAircraft.ContainsKey(aircraftID))
                return SquadronAircraft[aircraftID];

            return null;
        }

        public CampaignPilotToken GetPilotByID(string pilotID)
        {
            if (SquadronPilots.ContainsKey(pilotID))
                return SquadronPilots[pilotID];
            return null;
        }

        /// <summary>
        /// Returns a new list, so changing it does not change the dictionary. A null dictionary is
        /// recreated empty first.
        /// </summary>
        public List<SquadronAircraftData> GetAircraftsAsList()
        {
            List<SquadronAircraftData> planesInSquadron = new List<SquadronAircraftData>();
            if (SquadronAircraft == null)
                SquadronAircraft = new AircraftDictionary();

            foreach (KeyValuePair<string, SquadronAircraftData> ac in SquadronAircraft)
            {
                planesInSquadron.Add(ac.Value);
            }
            return planesInSquadron;
        }

        public List<CampaignPilotToken> GetPilotsAsList()
        {
            List<CampaignPilotToken> pilotsInSquadron = new List<CampaignPilotToken>();
            if (SquadronPilots == null)
                SquadronPilots = new PilotDictionary();

            foreach (KeyValuePair<string, CampaignPilotToken> pilot in SquadronPilots)
            {
                pilotsInSquadron.Add(pilot.Value);
            }
            return pilotsInSquadron;
        }

        public void PrintAllAircraftNames()
        {
            foreach (KeyValuePair<string, SquadronAircraftData> aircraft in SquadronAircraft)
            {
                Debug.Log("Aircraft with serial number: " + aircraft.Value.AircraftSerialNumber);
                Debug.Log("Aircraft of type: " + aircraft.Value.airframeType.ToString());
                Debug.Log("Aircraft with pilot: " + aircraft.Value.pilotToken._associatedPilot.Name);
            }
        }

        public void PrintAllPilotNamesAndFatigue()
        {
            foreach (KeyValuePair<string, CampaignPilotToken> pilot in SquadronPilots)
            {
                Debug.Log("Pilot with name: " + pilot.Value._associatedPilot.Name);
                Debug.Log("Has Stamina: " + pilot.Value._stamina);
                Debug.Log("Has been on mission? " + pilot.Value._hasBeenToMissionThisTimeStep);
            }
        }

        /// <summary>
        /// A pilot whose ID is already in the roster is skipped silently. A pilot without an ID is
        /// given a generated one that is unused in this roster, which changes the pilot's data.
        /// </summary>
        public void AddPilot(CampaignPilotToken pilotToAdd)
        {
            if (pilotToAdd._associatedPilot.ID != null && pilotToAdd._associatedPilot.ID != "")
            {
                if (!SquadronPilots.ContainsKey(pilotToAdd._associatedPilot.ID))
                    SquadronPilots.Add(pilotToAdd._associatedPilot.ID, pilotToAdd);
            }
            else
            {
                pilotToAdd._associatedPilot.ID = SquadronManager.GenerateInternalID();
                while (SquadronPilots.ContainsKey(pilotToAdd._associatedPilot.ID))
                    pilotToAdd._associatedPilot.ID = SquadronManager.GenerateInternalID();
                SquadronPilots.Add(pilotToAdd._associatedPilot.ID, pilotToAdd);
            }
        }

        /// <summary>
        /// Creates a British or German recruit to match the squadron's air force and adds it
        /// directly under its generated ID.
        /// </summary>
        public CampaignPilotToken GenerateRandomPilot()
        {
            var pilotNames = new List<string>();
            foreach (var pilot in SquadronPilots)
            {
                var nameParts = pilot.Value._associatedPilot.Name.Split("'".ToCharArray());
                if (nameParts.Length > 1)
                {
                    var name = nameParts[1];
                    pilotNames.Add(name);
                }
            }

            var newPilot = new CampaignPilotToken(IsRAF ? NationType.British : NationType.German);
            SquadronPilots.Add(newPilot._associatedPilot.ID, newPilot);
            return newPilot;
        }

        /// <summary>
        /// Removing an unknown serial number still raises OnSquadronAircraftsChanged.
        /// </summary>
        public void RemoveAircraft(string aircraftSerialNumber)
        {
            SquadronAircraft.Remove(aircraftSerialNumber);
            OnSquadronAircraftsChanged?.Invoke();
        }

        /// <summary>
        /// Only removes the roster entry; any aircraft still holding this pilot's token keeps it.
        /// </summary>
        public void RemovePilot(CampaignPilotToken pilotToken)
        {
            SquadronPilots.Remove(pilotToken._associatedPilot.ID);
            OnSquadronAircraftsChanged?.Invoke();
        }

        /// <summary>
        /// Replaces the roster. Each PilotData gets a new token, and AddPilot drops repeated IDs.
        /// </summary>
        public void SetSquadronPilots(List<PilotData> newSquadronPilots)
        {
            SquadronPilots.Clear();
            foreach (PilotData pilot in newSquadronPilots)
            {
                AddPilot(new CampaignPilotToken(pilot));
            }
        }

        /// <summary>
        /// The sequence counter is not reset. Each aircraft goes through AddAircraft, so pilot
        /// links are reconciled and the event fires once per new aircraft.
        /// </summary>
        public void SetSquadronAircraft(List<SquadronAircraftData> newSquadronAircraft)
        {
            SquadronAircraft.Clear();
            foreach (SquadronAircraftData aircraft in newSquadronAircraft)
            {
                AddAircraft(aircraft);
            }
        }
    }

    /// <summary>
    /// Concrete subclasses give each generic dictionary its own named type for serialization.
    /// </summary>
    [System.Serializable] public class AircraftDictionary : SerializableDictionary<string, SquadronAircraftData> { }
    [System.Serializable] public class PilotDictionary : SerializableDictionary<string, CampaignPilotToken> { }

    [System.Serializable]
    public class SquadronFlight
    {
        [SerializeField]
        private string _belongingSquadronID;
        public List<SquadronSection> Sections = new List<SquadronSection>();

        public string BelongingSquadronID
        {
            get { return _belongingSquadronID; }
            set { _belongingSquadronID = value; }
        }

        public string FlightID;

        [SerializeField] public string FlightLeaderID;

        /// <summary>
        /// Stamps the current FlightID on the section and its pilots. Sections added before
        /// FlightID is set keep the old value.
        /// </summary>
        public void AddSection(SquadronSection section)
        {
            Sections.Add(section);
            section.BelongingFlightID = FlightID;
            foreach (var pilot in section.Pilots)
                pilot.BelongingFlightID = FlightID;
        }

        /// <summary>
        /// Clears the flight ID on the section and on its pilots, even if the section was not in
        /// this flight.
        /// </summary>
        public void RemoveSection(SquadronSection section)
        {
            Sections.Remove(section);
            section.BelongingFlightID = null;
            foreach (var pilot in section.Pilots)
                pilot.BelongingFlightID = null;
        }
    }
}
