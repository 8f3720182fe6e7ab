/*
 * Holds one pilot's persistent record and one squadron aircraft's record, both marked serializable
 * so Unity can store them. PilotData is built either from a PilotDefinition through
 * SetViaDefinition, or from a nationality with a generated name and ID. ToDefinition turns it back
 * into a definition that keeps traits only as IDs. SquadronAircraftData ties an aircraft to its
 * squadron through BelongingSquadronID and looks that squadron up in SquadronManager.Instance when
 * it links pilots or picks serial numbers. The link between pilot and aircraft is two-way: the
 * aircraft holds a CampaignPilotToken, and that token's pilot holds the aircraft's serial number
 * in assignedAircraftID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Identity, appearance and career record of one pilot. Traits are kept as PilotTrait objects,
    /// and AddTrait refuses duplicates and blank definitions.
    /// </summary>
    [System.Serializable]
    public class PilotData
    {
        #region SERIALIZED MEMBERS

        [SerializeField] private string _name = "";
        [SerializeField] private NationType _nationality;
        [SerializeField] private string _ID = "";
        /// <summary>
        /// Holds the serial number of the aircraft this pilot flies; null or empty means
        /// unassigned. SquadronAircraftData.SetPilot, ChangeStatusBasedOnDamage and
        /// SquadronData.AddAircraft write it.
        /// </summary>
        [SerializeField] public string assignedAircraftID;
        [SerializeField] private bool _isAlive = true;
        [SerializeField] private PilotCareerStats _stats = new PilotCareerStats();
        [SerializeField] private PilotProgression _progression = new PilotProgression();
        [SerializeField] private List<PilotTrait> _traits = new List<PilotTrait>();
        [SerializeField] private int _imageID = -1;
        [SerializeField] private Rank _rank;
        [SerializeField] private float _stamina;

        #endregion

        #region MEMBERS
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The palette is looked up by air force, not by the pilot's nationality, so the same pilot
        /// can show in different colors depending on the caller.
        /// </summary>
        public string ColoredName(AirForceType airforce)
        {
            Color textColor = PaletteManagerSO.GetPaletteViaAirforce(airforce)._hudTextColor.TextColor;
            return Name.WrapInColorHTMLTag(textColor);
        }

        /// <summary>
        /// First initial plus the text after the last space, e.g. "John Smith": LastIndexOf gives
        /// 4, Substring(5, 5) gives "Smith", so the result is "J. Smith". With no space,
        /// LastIndexOf is -1 and the whole name is used ("J. John"). The name must be non-empty for
        /// _name[0].
        /// </summary>
        public string ShortName
        {
            get
            {
                char firstChar = _name[0];
                int secondNameStarter = _name.LastIndexOf(" ");
                string secondName = _name.Substring(secondNameStarter + 1, _name.Length - secondNameStarter - 1);
                return $"{firstChar}. {secondName}";
            }
        }

        /// <summary>
        /// Cuts ShortName to at most 10 characters, e.g. "J. Smithson" becomes "J. Smithso";
        /// shorter names come back unchanged.
        /// </summary>
        public string TenCharName
        {
            get
            {
                string shortName = ShortName;
                int max = System.Math.Min(shortName.Length, 10);
                return shortName.Substring(0, max);
            }
        }

        public string ShortName_Colored(AirForceType airforce)
        {
            Color textColor = PaletteManagerSO.GetPaletteViaAirforce(airforce)._hudTextColor.TextColor;
            return ShortName.WrapInColorHTMLTag(textColor);
        }

        public NationType Nationality
        {
            get { return _nationality; }
            set { _nationality = value; }
        }
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public bool IsAlive => _isAlive;
        public PilotCareerStats Stats => _stats;
        public PilotProgression Progression => _progression;
        public List<PilotTrait> Traits => _traits;
        public int ImageID => _imageID;
        public Rank Rank => _rank;
        public float Stamina => _stamina;

        #endregion

        #region METHODS

        /// <summary>
        /// Exports name, nationality, ID, image, rank, stamina and trait IDs only. Alive state,
        /// career stats, progression and aircraft assignment are left out, so a round trip through
        /// SetViaDefinition resets them.
        /// </summary>
        public PilotDefinition ToDefinition()
        {
            List<string> traitIDs = new List<string>();
            foreach (PilotTrait trait in _traits)
                traitIDs.Add(trait.LoadedDefinition.TraitID);

            return new PilotDefinition()
            {
                Name = _name,
                Nationality = _nationality,
                ID = _ID,
                TraitIDs = traitIDs,
                ImageID = _imageID,
                Rank = _rank,
                Stamina = _stamina
            };
        }

        /// <summary>
        /// Field initializers have already created the trait list; Initialize replaces it with a
        /// new empty one.
        /// </summary>
        public PilotData() 
        {
            Initialize();
        }

        private void Initialize()
        {
            _traits = new List<PilotTrait>();
        }

        /// <summary>
        /// Field initializers run before SetViaDefinition, so _progression and _traits exist even
        /// though SetViaDefinition does not set progression.
        /// </summary>
        public PilotData(PilotDefinition definition)
        {
            SetViaDefinition(definition);
        }

        /// <summary>
        /// Any nationality other than German counts as RAF, e.g. Polish and British both return
        /// true.
        /// </summary>
        public bool IsRAFNationality()
        {
            return Nationality != NationType.German;
        }

        /// <summary>
        /// Overwrites this pilot from a definition. The pilot is revived and given fresh stats, and
        /// blank fields are filled in with generated values.
        /// </summary>
        public void SetViaDefinition(PilotDefinition definition)
        {
            _name = definition.Name;
            _nationality = definition.Nationality;
            _ID = definition.ID;
            _isAlive = true;
            _stats = new PilotCareerStats();
            _imageID = definition.ImageID;
            _rank = definition.Rank;
            // A stamina of 0 is read as "not set" and becomes full stamina (1). Other values are
            // clamped, e.g. 1.4 becomes 1 and -0.2 becomes 0.
            if (definition.Stamina == 0)
                _stamina = 1;
            else
                _stamina = Mathf.Clamp(definition.Stamina, 0, 1);

            List<Sprite> pilotFaces = PrefabLibrary.Instance().LibraryData.RAFPilots_Sprites;
            // An ImageID of -1 asks for a random face. The index is drawn from the RAF sprite list
            // for non-German pilots and from the Luftwaffe list for German ones. Random.Range with
            // ints excludes the upper bound, so the index is always within the list.
            if (definition.ImageID == -1)
            {
                if (_nationality != NationType.German)
                    _imageID = Random.Range(0, pilotFaces.Count);
                else
                    _imageID = Random.Range(0, PrefabLibrary.Instance().LibraryData.LWPilots_Sprites.Count);
            }

            // A missing ID is replaced by a generated 5-character one. Uniqueness against other
            // pilots is not checked here.
            if (string.IsNullOrEmpty(_ID))
                _ID = SquadronManager.GenerateInternalID();

            if (string.IsNullOrEmpty(_name))
            {
                PilotNameGenerator pilotNameGenerator = new PilotNameGenerator();
                _name = pilotNameGenerator.GenerateName(Nationality);
            }

            // The old traits are cleared before the definition's trait IDs are added. AddTrait
            // then skips unknown (blank) definitions and repeated IDs.
            if (_traits != null)
                _traits.Clear();
            else
                _traits = new List<PilotTrait>();
            if (definition.TraitIDs != null)
            {
                foreach (string traitID in definition.TraitIDs)
                {
                    PilotTraitDefinition traitDef = PilotTraitLibrary.GetTraitDefinitionViaID(traitID);
                    AddTrait(traitDef);
                }
            }
        }

        /// <summary>
        /// Creates a new recruit with a generated name, a fresh ID, stats and progression. ImageID
        /// stays -1, stamina stays 0 and rank keeps its default value.
        /// </summary>
        public PilotData(NationType nationality, List<string> pilotNamesToAvoid = null)
        {
            PilotNameGenerator pilotNameGenerator = new PilotNameGenerator();
            _name = pilotNameGenerator.GenerateName(nationality, pilotNamesToAvoid);
            _stats = new PilotCareerStats();
            _ID = SquadronManager.GenerateInternalID();
            _isAlive = true;
            _progression = new PilotProgression();
        }

        public void AddTrait(PilotTraitDefinition traitDef)
        {
            // A definition equal to a newly constructed PilotTraitDefinition counts as blank and
            // is ignored. The duplicate scan runs only for real definitions and stops at the first
            // equal trait.
            bool isValidTrait = !traitDef.Equals(new PilotTraitDefinition());
            bool isTraitAlreadyOwned = false;
            if (isValidTrait)
            {
                Debug.Log("Trying to add trait: " + traitDef.Name);
                foreach (PilotTrait trait in _traits)
                {
                    PilotTraitDefinition def = trait.LoadedDefinition;
                    isTraitAlreadyOwned = def.Equals(traitDef);
                    if (isTraitAlreadyOwned)
                        break;
                }
            }

            if (isValidTrait && !isTraitAlreadyOwned)
            {
                PilotTrait trait = new PilotTrait(traitDef);
                _traits.Add(trait);
            }
        }

        /// <summary>
        /// Removes only the first trait whose definition equals the argument. An unknown definition
        /// leaves the list unchanged.
        /// </summary>
        public void RemoveTrait(PilotTraitDefinition traitDefToRemove)
        {
            PilotTrait traitToRemove = null;
            foreach (PilotTrait trait in _traits)
            {
                if (trait.LoadedDefinition.Equals(traitDefToRemove))
                {
                    traitToRemove = trait;
                    break;
                }
            }
            if (traitToRemove != null)
                _traits.Remove(traitToRemove);
        }

        public void ClearMyTraits()
        {
            _traits.Clear();
        }

        /// <summary>
        /// Converts the rank passed in, not this pilot's own rank. Ranks not listed here give
        /// "N/A".
        /// </summary>
        public string PilotShortRank(Rank rank)
        {
            string shortRank = "N/A";
            switch (rank)
            {
                case Rank.PilotOfficer:
                    shortRank = "P/O";
                    break;
                case Rank.FlightOfficer:
                    shortRank = "F/O";
                    break;
                case Rank.SergeantPilot:
                    shortRank = "SGT";
                    break;
                case Rank.FlightSergeant:
                    shortRank = "F/SGT";
                    break;
                default:
                    break;
            }
            return shortRank;
        }

        /// <summary>
        /// Only sets the alive flag. The pilot stays in any squadron dictionary and keeps any
        /// aircraft link.
        /// </summary>
        public void KillPilot()
        {
            _isAlive = false;
        }

        #endregion
    }

    /// <summary>
    /// Cumulative per-pilot counters. SetViaDefinition resets them by replacing the object.
    /// </summary>
    [System.Serializable]
    public class PilotCareerStats
    {
        public int Kills;
        public int Sorties;
        public float MaxSpeed;
        public float MaxGsSupported;
        public float TotalDamageDealt;
        public float TotalDamageReceived;
        public float TotalDistance;
    }

    [System.Serializable]
    public class SquadronAircraftData
    {
        /// <summary>
        /// Status is separate from the Available flag: repair ticking changes Available, while
        /// damage changes Status.
        /// </summary>
        public enum AircraftSquadronStatus { Available, Damaged, Destroyed, Repairing }

        #region MEMBERS

        public string BelongingSquadronID;
        public AircraftLivery livery;
        public CampaignPilotToken pilotToken;
        public string AircraftSequenceID;
        public AirForceType airForce;
        public AirframeType airframeType;
        [SerializeField] AircraftSquadronStatus status;
        public AircraftSquadronStatus Status { get { return status; } set { status = value; } }
        public string AircraftSerialNumber;
        public AircraftStats AircraftStats;
        public float WearValue;
        public float Cost;
        public int TimeUntilAvailable;
        public bool Available;

        #endregion

        /// <summary>
        /// Null only clears this aircraft's token; the previous pilot's assignedAircraftID is left
        /// as it was.
        /// </summary>
        public void SetPilot(CampaignPilotToken newPilot)
        {
            if (newPilot == null)
            {
                pilotToken = null;
                return;
            }

            // Pilot was never in my squadron, so it transfers into my squadron.
            if (!SquadronManager.Instance.GetSquadronByID(BelongingSquadronID).SquadronPilots.ContainsValue(newPilot))
            {
                PilotDictionary pilotDictionary = SquadronManager.Instance.GetSquadronByID(BelongingSquadronID).SquadronPilots;
                // A pilot not yet in the squadron is added under a fresh random key, regenerated
                // until unused. The key is not the pilot's own ID.
                string randomGeneratedID = SquadronManager.GenerateInternalID();
                while (pilotDictionary.ContainsKey(randomGeneratedID.ToString()))
                    randomGeneratedID = SquadronManager.GenerateInternalID();

                pilotDictionary.Add(randomGeneratedID, newPilot);
            }

            // Pilot is on an aircraft, remove the linkage for the other aircraft as well
            if (newPilot._associatedPilot.assignedAircraftID != null && newPilot._associatedPilot.assignedAircraftID != "")
                SquadronManager.Instance.GetSquadronByID(BelongingSquadronID).GetAircraftByID(newPilot._associatedPilot.assignedAircraftID).SetPilot(null);

            // The pilot's old aircraft has already been released, so after these lines the pilot
            // points only at this aircraft's serial number.
            pilotToken = newPilot;
            pilotToken._associatedPilot.assignedAircraftID = AircraftSerialNumber;
        }

        /// <summary>
        /// The serial number is regenerated until it does not collide with the owning squadron's
        /// aircraft keys. This check only happens when the squadron and its dictionary exist.
        /// </summary>
        public SquadronAircraftData(string belongingSquadronID, AirframeType type, CamoData camo = null, string sequenceID = null)
        {
            BelongingSquadronID = belongingSquadronID;
            AircraftSerialNumber = SquadronManager.GenerateInternalID();
            SquadronData squadron = SquadronManager.Instance.GetSquadronByID(belongingSquadronID);
            if (squadron != null)
            {
                AircraftDictionary squadronPlanes = squadron.SquadronAircraft;
                if (squadronPlanes != null)
                {
                    while (squadronPlanes.ContainsKey(AircraftSerialNumber))
                        AircraftSerialNumber = SquadronManager.GenerateInternalID();
                }
            }

            airframeType = type;
            livery = new AircraftLivery();
            AircraftStats = new AircraftStats();
            airForce = GetAirforceFromAirframe(type);
            Available = true;

            // An explicit sequence ID wins. Otherwise RAF aircraft get a random letter A–Z and
            // others get a random number 0–19, since the int Range upper bound is exclusive.
            if (sequenceID != null)
            {
                AircraftSequenceID = sequenceID;
            }
            else if (airForce == AirForceType.RoyalAirForce)
            {
                char[] alphanewids = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
                AircraftSequenceID = alphanewids[UnityEngine.Random.Range(0, alphanewids.Length)].ToString();
            }
            else
            {
                AircraftSequenceID = UnityEngine.Random.Range(0, 20).ToString();
            }

            // Camo is chosen in this order: the argument, then the squadron's default, then the
            // air force's default paintjob from SquadronManager.
            if (camo != null)
                livery.camoData = camo;
            else if (SquadronManager.Instance.GetSquadronByID(belongingSquadronID) != null)
                livery.camoData = SquadronManager.Instance.GetSquadronByID(belongingSquadronID).DefaultCamo;
            else
                livery.camoData = airForce == AirForceType.RoyalAirForce ? SquadronManager.Instance.DefaultRAFCamo.data : SquadronManager.Instance.DefaultLWCamo.data;
            livery.GenerateRandomWearValueAndOffset();
            Status = AircraftSquadronStatus.Available;
        }

        /// <summary>
        /// Only Defiant, Gladiator, Spitfire and Hurricane map to the RAF; every other airframe is
        /// Luftwaffe.
        /// </summary>
        public static AirForceType GetAirforceFromAirframe(AirframeType airframe)
        {
            if ((airframe == AirframeType.Defiant ||
                 airframe == AirframeType.Gladiator ||
                 airframe == AirframeType.Spitfire ||
                 airframe == AirframeType.Hurricane))
                return AirForceType.RoyalAirForce;
            else
                return AirForceType.Luftwaffe;
        }

        /// <summary>
        /// Marks the aircraft unavailable for a number of TickDownRepairTime calls. Status is not
        /// changed.
        /// </summary>
        public void SetTimeUntilAvailable(int timeToRepair)
        {
            TimeUntilAvailable = timeToRepair;
            Available = false;
        }

        /// <summary>
        /// For example, after SetTimeUntilAvailable(3), the third tick reaches 0, sets Available
        /// and clears wear. Later ticks keep it at or below 0 and available.
        /// </summary>
        public void TickDownRepairTime()
        {
            TimeUntilAvailable--;
            if (TimeUntilAvailable <= 0)
            {
                Available = true;
                WearValue = 0f;
            }
        }

        public void SetRepairing()
        {
            Status = AircraftSquadronStatus.Repairing;
        }

        /// <summary>
        /// Wear adds up over calls. For example, with a threshold of 100, wear 60 plus 50 damage
        /// gives 110, which is Destroyed, and the pilot's assignedAircraftID is cleared while
        /// pilotToken stays set. Wear exactly at the threshold is only Damaged, and wear of 0 or
        /// less is Available.
        /// </summary>
        public void ChangeStatusBasedOnDamage(float damageReceived)
        {
            WearValue += damageReceived;
            float threshold = CampaignManager.Instance.CampaignData._aircraftWearManager._destroyedAircraftWearThreshold;
            if (WearValue > threshold)
            {
                Status = AircraftSquadronStatus.Destroyed;
                if (pilotToken != null)
                    pilotToken._associatedPilot.assignedAircraftID = null;
            }
            else if (WearValue > 0)
            {
                Status = AircraftSquadronStatus.Damaged;
            }
            else
                Status = AircraftSquadronStatus.Available;
        }

        /// <summary>
        /// Needs Available status and a named pilot. The Available flag and remaining repair time
        /// are not checked.
        /// </summary>
        public bool IsAvailableForMission()
        {
            return Status == AircraftSquadronStatus.Available && 
                pilotToken != null &&
                !string.IsNullOrEmpty(pilotToken._associatedPilot.Name);
        }
    }

    /// <summary>
    /// Lifetime totals for one airframe, kept apart from pilot career stats.
    /// </summary>
    [System.Serializable]
    public class AircraftStats
    {
        public int TotalKills;
        public float TotalDamageTaken;
        public float TotalFlyDistance;
        public float TotalDamageDealt;
    }
}
