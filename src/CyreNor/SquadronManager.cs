using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    public class SquadronManager : PersistentSingleton<SquadronManager>
    {
        private const int PILOTS_TO_SPAWN = 12;

        [SerializeField] private CustomPaintjobSO defaultRAFCamo;
        [SerializeField] private CustomPaintjobSO defaultLWCamo;
        [SerializeField] private int maxNumberOfSquadrons = 4;
        [SerializeField] private int _minPilotPersonalityTraitNumber;
        [SerializeField] private int _maxPilotPersonalityTraitNumber = 2;
        [SerializeField] private int _pilotCoordinationTraitNumber = 1;

        public List<SquadronData> Squadrons;
        private SquadronData currentSquadron;
        private SquadronData scrambledSquadron;

        [SerializeField] private List<DefaultSquadronSO> defaultSquadrons;
        [SerializeField] private float wearMaxInitialValue;
        [SerializeField] private float wearMaxOffset;
        public Demo_DecalOnClick decalManager;

        private string version = "0.90";

        public static Action<string> OnCurrentSquadronChanged;
        public SquadronData CurrentSquadron => currentSquadron;

        public SquadronData ScrambledSquadron 
        {
            get 
            {
                if (scrambledSquadron == null) 
                { 
                    // Created lazily because currentSquadron is only known after Initialize. This
                    // throws if it is read before a current squadron exists.
                    scrambledSquadron = new SquadronData("", currentSquadron.AirForce, GetDefaultCamo(currentSquadron.AirForce)); 
                }
                return scrambledSquadron;
            }
        }
        
        public int MaxNumberOfSquadrons => maxNumberOfSquadrons;

        public CustomPaintjobSO DefaultRAFCamo => defaultRAFCamo;
        public CustomPaintjobSO DefaultLWCamo => defaultLWCamo;
        public string Version => version;

        /// <summary>
        /// Returns an aircraft of the current squadron. Returns null if not found
        /// </summary>
        /// <param name="aircraftID"></param>
        /// <returns></returns>
        public SquadronAircraftData GetAircraft(string aircraftID)
        {
           return currentSquadron.GetAircraftByID(aircraftID);
        }

        /// <summary>
        /// Clears all squadrons
        /// </summary>
        public void ClearSquadrons()
        {
            if (Squadrons != null)
            {
                Squadrons.Clear();
            }
            else
            {
                Squadrons = new List<SquadronData>();
            }
            currentSquadron = null;
        }

        /// <summary>
        /// Creates an empty squadron with the specified ID
        /// </summary>
        /// <param name="squadronID"></param>
        /// <returns></returns>
        public SquadronData CreateEmptySquadron(string squadronID, AirForceType airforce)
        {
            if(Squadrons == null)
            {
                Squadrons = new List<SquadronData>();
            }
            // Returns null when full, and callers that dereference the result will throw.
            if (Squadrons.Count >= MaxNumberOfSquadrons)
            {
                Debug.LogError("Squadron not created. Max number of squadrons reached");
                return null;
            }
            SquadronData newSquadron = new SquadronData(squadronID, airforce, GetDefaultCamo(airforce));
            // The first squadron created becomes current, so getters that read currentSquadron
            // have a target.
            if(Squadrons.Count == 0)
            {
                currentSquadron = newSquadron;
            }
            Squadrons.Add(newSquadron);
            return newSquadron;
        }

        private CamoData GetDefaultCamo(AirForceType airforce)
        {
            switch (airforce)
            {
                case AirForceType.RoyalAirForce:
                    return defaultRAFCamo.data;
                default:
                    // Every air force other than RAF falls back to the Luftwaffe camo.
                    return defaultLWCamo.data;
            }
        }

        /// <summary>
        /// Changes the current squadron given its ID
        /// </summary>
        /// <param name="newCurrentSquadronID"></param>
        public void ChangeCurrentSquadron(string newCurrentSquadronID)
        {
            for (int i = 0; i < Squadrons.Count; i++)
            {
                if(Squadrons[i].SquadronID == newCurrentSquadronID)
                {
                    currentSquadron = Squadrons[i];
                    // Switching squadrons discards any aircraft already scrambled.
                    scrambledSquadron = new SquadronData("", currentSquadron.AirForce, GetDefaultCamo(currentSquadron.AirForce));
                    OnCurrentSquadronChanged?.Invoke(currentSquadron.SquadronID);
                }
            }
        }

        /// <summary>
        /// Gets the squadron which matches the specified ID
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public SquadronData GetSquadronByID(string ID)
        {
            for (int i = 0; i < Squadrons.Count; i++)
            {
                if (Squadrons[i].SquadronID == ID)
                {
                    return Squadrons[i];
                }
            }
            return null;
        }

        /// <summary>
        /// This method must be called before usage in order to load squadrons and aircrafts into memory
        /// </summary>
        public void Initialize()
        {
            try 
            { 
                LoadSquadronsFromDataManager(); 
            }
            catch (Exception ex) 
            {
                // Any load failure wipes every squadron file and seeds a fresh squadron before the
                // exception is rethrown, so the next start finds valid data.
                DataManager.DeleteAllSquadronFiles();
                Debug.LogError("Deleting all squadron files from disk in order to create a non corrupt squadron");
                SquadronData newSquadron = CreateEmptySquadron("EA", AirForceType.RoyalAirForce);
                currentSquadron = newSquadron;
                CreatePilotsForCurrentSquadron();
                // Rethrowing this way resets the stack trace to this line.
                throw ex;
            }

            // Exactly one squadron is kept. A count of zero (nothing loaded or everything
            // discarded) or more than one leads to a fresh RAF squadron with a new random roster.
            if((Squadrons.Count == 0) || (Squadrons.Count > 1))
            {
                DataManager.DeleteAllSquadronFiles();
                ClearSquadrons();
                SquadronData newSquadron = CreateEmptySquadron("EA", AirForceType.RoyalAirForce);
                currentSquadron = newSquadron;
                CreatePilotsForCurrentSquadron();
            }
            else if (Squadrons[0].GetPilotsAsList().Count < PILOTS_TO_SPAWN)
            {
                Debug.LogError("Not enough pilots. Deleting squadron and creating a new one");
                ClearSquadrons();
                DataManager.DeleteSquadronFromDisk(new List<int> { 0 });
                SquadronData newSquadron = CreateEmptySquadron("EA", AirForceType.RoyalAirForce);
                currentSquadron = newSquadron;
                CreatePilotsForCurrentSquadron();
            }
            
            // Squadrons[0] is always set here, so this also rebuilds the scrambled squadron and
            // raises OnCurrentSquadronChanged.
            ChangeCurrentSquadron(Squadrons[0].SquadronID);
        }

        /// <summary>
        /// Clears the current pilot roster
        /// </summary>
        public void ClearCurrentPilotRoster()
        {
            // If no squadron, create one
            if (currentSquadron == null)
            {
                // CreateEmptySquadron returns null when the limit is reached, which makes the next
                // line throw.
                currentSquadron = CreateEmptySquadron("EA", AirForceType.RoyalAirForce);
            }

            // Clear current squadron roster
            CurrentSquadron.SquadronPilots.Clear();

            // Delete all match files
            if (Directory.Exists(Application.persistentDataPath + "/MatchResults/"))
            {
                // Every match result file is removed along with the roster, since results refer to
                // pilots that no longer exist.
                string[] matchFiles = Directory.GetFiles(Application.persistentDataPath + "/MatchResults/");
                foreach (string matchFile in matchFiles)
                {
                    File.Delete(matchFile);
                }
            }
        }

        /// <summary>
        /// Creates some random pilots for the current squadron
        /// </summary>
        public void CreatePilotsForCurrentSquadron()
        {
            for (int i = 0; i < PILOTS_TO_SPAWN; i++)
            {
                CampaignPilotToken newPilot;
                // About 30% of the new pilots are Polish and the rest British.
                if (UnityEngine.Random.value < 0.3f)
                {
                    newPilot = new CampaignPilotToken(NationType.Polish);
                }
                else
                {
                    newPilot = new CampaignPilotToken(NationType.British);
                }

                newPilot.state = PilotCampaignState.Available;

                // Get a list of all available traits
                List<PilotTrait> allAvailableTraits = PersistentSingleton<PilotTraitLibrary>.Instance.GetAvailablePilotTraits().Where(thisTrait => thisTrait.TraitType != PilotTraitType.Coordination).ToList();

                // Get a list of only Coordination traits
                List<PilotTrait> coordinationTraits = PersistentSingleton<PilotTraitLibrary>.Instance.GetAvailablePilotTraits().Where(thisTrait => thisTrait.TraitType == PilotTraitType.Coordination).ToList();

                // Add a random number of personality traits
                int totalTraits = UnityEngine.Random.Range(_minPilotPersonalityTraitNumber,_maxPilotPersonalityTraitNumber + 1);
                for (int j = 0; j < totalTraits; j++)
                {
                    // Picks without replacement so a pilot never gets the same trait twice. If the
                    // upper bound is above the number of non-coordination traits, the list runs
                    // out and indexing throws.
                    PilotTrait newTrait = allAvailableTraits[UnityEngine.Random.Range(0, allAvailableTraits.Count)];
                    allAvailableTraits.Remove(newTrait);
                    PilotTraitDefinition myTraitDefinition = newTrait.LoadedDefinition;
                    newPilot._associatedPilot.AddTrait(myTraitDefinition);
                }
                // Add random coordination traits
                for (int j = 0; j < _pilotCoordinationTraitNumber; j++)
                {
                    // Same draw without replacement from the coordination-only pool. This throws
                    // if _pilotCoordinationTraitNumber is larger than that pool.
                    PilotTrait newTrait = coordinationTraits[UnityEngine.Random.Range(0, coordinationTraits.Count)];
                    coordinationTraits.Remove(newTrait);
                    PilotTraitDefinition myTraitDefinition = newTrait.LoadedDefinition;
                    newPilot._associatedPilot.AddTrait(myTraitDefinition);
                }
                CurrentSquadron.AddPilot(newPilot);
            }
            // The new roster goes to disk at once, so a restart keeps it.
            SaveSquadrons();
        }

        public void PrintAllSquadrons()
        {
            for (int i = 0; i < Squadrons.Count; i++)
            {
                var airforceString = Squadrons[i].IsRAF ? "RAF" : "Luftwaffe";
                Debug.Log("Squadron with ID:" + Squadrons[i].SquadronID + " and airforce " + airforceString);
                Squadrons[i].PrintAllAircraftNames();
            }
        }

        /// <summary>
        /// Loads squadrons from disk, discarding them if they are invalid
        /// </summary>
        public void LoadSquadronsFromDataManager()
        {
            List<SquadronData> squadronsToLoad = DataManager.LoadSquadronsFromDisk();
            bool corruptSquadronData = false;
            // if squadronsToLoad is null means that no squadron was saved on disk, then we need to create a new one, like the one at the startup
            if (squadronsToLoad != null && squadronsToLoad.Count > 0)
            {
                Debug.Log("Found squadrons to load from disk");

                int i = 0;

                //verify integrity of the squadron at the current index
                bool AreExistingFilesValid()
                {
                    bool rafExistsOnce = false;
                    bool lwExistsOnce = false;

                    if (squadronsToLoad[i].AirForce == AirForceType.RoyalAirForce)
                    {
                        rafExistsOnce = true;
                    }
                    if (squadronsToLoad[i].AirForce == AirForceType.Luftwaffe)
                    {
                        lwExistsOnce = true;
                    }

                    List<SquadronAircraftData> aircraftsList = squadronsToLoad[i].GetAircraftsAsList();
                    for (int aircraftIndex = 0; aircraftIndex < aircraftsList.Count; aircraftIndex++)
                    {

                        //in this if we verify every squadron has only aircrafts of the correct airforce AND every aircraft has a AircraftSequenceID which is acceptable for its nationality
                        //for example a luftwaffe aircraft couldn't have a AircraftSequenceID like "QG" because it's not made out of a number
                        int canBeParsed;
                        // Rejected when the aircraft's air force differs from its squadron's or
                        // from the one its airframe implies, when a Luftwaffe sequence ID is not
                        // an integer, or when an RAF sequence ID is an integer.
                        if (aircraftsList[aircraftIndex].airForce != squadronsToLoad[i].AirForce || SquadronAircraftData.GetAirforceFromAirframe(aircraftsList[aircraftIndex].airframeType) != aircraftsList[aircraftIndex].airForce 
                            || (aircraftsList[aircraftIndex].airForce == AirForceType.Luftwaffe && !int.TryParse(aircraftsList[aircraftIndex].AircraftSequenceID, out canBeParsed))
                            || (aircraftsList[aircraftIndex].airForce == AirForceType.RoyalAirForce && int.TryParse(aircraftsList[aircraftIndex].AircraftSequenceID, out canBeParsed)))
                        {
                            Debug.LogError("Invalid squadron data found");
                            return false;
                        }
                    }
                    // A short roster does not make this method return false, but it still marks
                    // the whole load as corrupt through the captured flag.
                    if(squadronsToLoad[i].GetPilotsAsList().Count < PILOTS_TO_SPAWN)
                    {
                        corruptSquadronData = true;
                    }
                    // Each call checks a single squadron, so both flags can never be true here and
                    // this branch never returns false.
                    if (rafExistsOnce && lwExistsOnce){
                        return false;
                    }
                    return true;
                }

                //verify if version of squadron files is the same of the game and verify if files are not corrupt
                for (; i < squadronsToLoad.Count; i++)
                {
                    // A file saved under any other Application.version counts as corrupt, so every
                    // game update discards existing saves.
                    if (squadronsToLoad[i].Version != Application.version || !AreExistingFilesValid())
                    {
                        corruptSquadronData = true;
                    }
                }

                // Loading is all or nothing: one bad squadron discards every file and leaves
                // Squadrons empty for Initialize to reseed.
                if (!corruptSquadronData)
                { 
                    // OK, no mismatch, let's replace current squadron data with loaded squadron data
                    this.Squadrons = squadronsToLoad;
                }
                else
                {
                    //there is a mismatch between save file and the game version, we don't want errors therefore also for the other combinations than 1 as number of squadrons we do a fresh max RNG roster
                    DataManager.DeleteAllSquadronFiles();
                    ClearSquadrons();
                }
            }
            else
            {
                Debug.Log("Not found squadrons to load from disk.");
                DataManager.DeleteAllSquadronFiles();
                ClearSquadrons();
            }
        }

        private void LoadDefaultSquadrons()
        {
            Debug.Log("Loading default squadrons");
            SquadronData firstLoadedSquadron = null;

            for (int i = 0; i < defaultSquadrons.Count; i++)
            {
                if (firstLoadedSquadron == null)
                {
                    // The first default squadron is remembered so it becomes current. An empty
                    // defaultSquadrons list makes the ChangeCurrentSquadron call below throw.
                    firstLoadedSquadron = LoadSquadronFromScriptableObject(defaultSquadrons[i]);
                    continue;
                }

                LoadSquadronFromScriptableObject(defaultSquadrons[i]);
            }

            ChangeCurrentSquadron(firstLoadedSquadron.SquadronID);
            SaveSquadrons();
        }

        public void SaveSquadrons() => DataManager.SaveSquadronsToDisk(Squadrons);

        private SquadronData LoadSquadronFromScriptableObject(DefaultSquadronSO squadronSO)
        {
            SquadronData loadedSquadron = CreateEmptySquadron(squadronSO.data.SquadronID, squadronSO.data.AirForce);
            loadedSquadron.DefaultAircraft = squadronSO.data.DefaultAircraft;

            //load pilots
            for (int i = 0; i < squadronSO.data.GetPilotsAsList().Count; i++)
            {
                loadedSquadron.AddPilot(squadronSO.data.GetPilotsAsList()[i]);
            }

            //load aircrafts
            for (int i = 0; i < squadronSO.data.GetAircraftsAsList().Count; i++)
            {
                loadedSquadron.AddAircraft(squadronSO.data.GetAircraftsAsList()[i]);
            }

            if (squadronSO.data.DefaultCamo != null && squadronSO.data.DefaultCamo != null)
            {
                loadedSquadron.DefaultCamo = squadronSO.data.DefaultCamo;
            }

            return loadedSquadron;
        }

        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Scramble an aircraft to the scrambled squadron
        /// </summary>
        public void ScrambleAircraft(SquadronAircraftData aircraft)
        {
            // Only aircraft owned by the current squadron can be scrambled. Dictionary.Add throws
            // if the same serial number is scrambled twice.
            if (currentSquadron.SquadronAircraft.ContainsKey(aircraft.AircraftSerialNumber))
            {
                scrambledSquadron.SquadronAircraft.Add(aircraft.AircraftSerialNumber, aircraft);
            }
        }

        /// <summary>
        /// Remove the aircraft from the scrambled squadron
        /// </summary>
        public void RemoveScrambledAircraft(SquadronAircraftData aircraft)
        {
            if (scrambledSquadron.SquadronAircraft.ContainsKey(aircraft.AircraftSerialNumber))
            {
                scrambledSquadron.RemoveAircraft(aircraft.AircraftSerialNumber);
            }
        }

        /// <summary>
        /// Clear the scrambled squadron
        /// </summary>
        public void ClearScrambledSquadron()
        {
            if(scrambledSquadron!= null)
            {
                scrambledSquadron.SquadronAircraft.Clear();
            }
        }

        /// <summary>
        /// Returns the internal ID of an aircraft or a pilot
        /// </summary>
        /// <returns></returns>
        public static string GenerateInternalID()
        {
            char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".ToCharArray();
            string internalID = "";
            // Five characters from 36 symbols give 36^5 = 60,466,176 possible IDs. Uniqueness is
            // not checked.
            while (internalID.Length < 5)
            {
                internalID += chars[UnityEngine.Random.Range(0, chars.Length)].ToString();
            }
            return internalID;
        }

        public static string GenerateSquadronID()
        {
            char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
            string squadronID = "";
            // Two letters give 26^2 = 676 possible squadron IDs, also not checked for uniqueness.
            while (squadronID.Length < 2)
            {
                squadronID += chars[UnityEngine.Random.Range(0, chars.Length)].ToString();
            }
            return squadronID;
        }
    }
}
