/*
 * Holds one scenario (sections of aircraft slots, match rules, name, version, atmospherics preset
 * name, ship seed and per-force objectives) in a form Unity's JsonUtility can save and load.
 * Scenarios are written as indented JSON into a user folder under Application.persistentDataPath,
 * and read back either from that folder or as TextAssets under a Resources "Scenarios" folder. The
 * listing helpers first gather file names, then parse each one; the multiplayer filter works on
 * the parsed results. Scenarios can also be built from the live airspace or generated at random by
 * placing each force's sections on opposite sides of a centre point. Default names draw on a
 * serial number kept in PlayerPrefs, so naming a scenario changes that shared counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//Defines a scenario to be loaded from file. No functionality other than serialization
//should be included.

namespace CyreNor
{
    /// <summary>
    /// Public fields of this [Serializable] class are what JsonUtility writes and reads; constants
    /// and the computed section properties are not part of the JSON.
    /// </summary>
    [Serializable]
    public class ScenarioDefinition
    {
        /// <summary>
        /// Stamped into VersionNumber by the constructor, by PrepareScenarioForExport and by both
        /// live-capture methods.
        /// </summary>
        private const string CURRENT_VERSION_CODE = "00.07.00";
        /// <summary>
        /// Appended to user file names on write, so the names returned by
        /// WriteScenarioDefinitionToUserStorage and listed for the user folder already include it.
        /// </summary>
        private const string FILETYPE = ".txt";
        /// <summary>
        /// Only the parameter-driven generator uses this, and only for the force the player is not
        /// on. Through PushAircraftCountToStack it gives sections of 2, with any remainder folded
        /// into the last section.
        /// </summary>
        private const int RANDOM_PARAMETER_AIRCRAFT_PER_SECTION = 2;
        /// <summary>
        /// Lowest spawn height a section centre may get in the parameter-driven generator; lower
        /// values are raised to this.
        /// </summary>
        private const float RANDOM_PARAMETER_MINIMUM_SPAWN_HEIGHT = 25;

        /// <summary>
        /// 0300 is simply 300, because C# has no octal literals. With the additional maximum, the
        /// parameter-driven generator picks a centre height of 300 plus up to 1500, so from 300 up
        /// to (not including) 1800.
        /// </summary>
        public const float RANDOM_HEIGHT_MINIMUM = 0300;
        public const float RANDOM_HEIGHT_ADDITONAL_MAXIMUM = 1500;

        /// <summary>
        /// Used with System.Random.Next, whose upper bound is exclusive, so the forward and side
        /// offsets come out between 200 and 499.
        /// </summary>
        private const int RANDOM_DISTANCE_RANGE_MINIMUM = 200;
        private const int RANDOM_DISTANCE_RANGE_MAXIMUM = 500;

        private const int RANDOM_DISTANCE_OFFSET_MINIMUM = 200;
        private const int RANDOM_DISTANCE_OFFSET_MAXIMUM = 500;

        /// <summary>
        /// Bounds for a section's extra altitude in the parameter-driven generator. The side with
        /// the advantage draws from [0, 350); the other side, or both when neither has it, draws
        /// from [-250, 1), which is -250 to 0.
        /// </summary>
        private const int RANDOM_ADDITONAL_HEIGHT_MINIMUM = -250;
        private const int RANDOM_ADDITONAL_HEIGHT_MAXIMUM = 350;

        /// <summary>
        /// Half-width, in degrees, of the random yaw added to a section's heading toward the
        /// centre. Advantage and disadvantage both use 25, so any non-zero advantage narrows both
        /// sides to about ±25, while a neutral match allows ±90.
        /// </summary>
        private const int RANDOM_FACING_ANGLE_ADVNATAGE = 25;
        private const int RANDOM_FACING_ANGLE_NORMAL = 90;
        private const int RANDOM_FACING_ANGLE_DISADVNATAGE = 25;

        /// <summary>
        /// The maximum bounds rangeOffset from RANDOM_TRANSLATION up to 249; the minimum bounds
        /// sideMove from -150 up to RANDOM_TRANSLATION, so sideMove is -150 to 149.
        /// </summary>
        private const int RANDOM_ADDITIONAL_DISTANCE_RANGE_MINIMUM = -150;
        private const int RANDOM_ADDITIONAL_DISTANCE_RANGE_MAXIMUM = 250;
        /// <summary>
        /// Serves both as the lower bound of the forward range offset and as the upper bound of the
        /// sideways jitter.
        /// </summary>
        private const int RANDOM_TRANSLATION = 150;

        /// <summary>
        /// Each entry belongs to one air force. The constructor sets this to an empty list, and the
        /// section queries below enumerate it directly.
        /// </summary>
        public List<ScenarioSectionDefinition> Sections;
        /// <summary>
        /// The constructor sets this to ScrambleEngineManager.DefaultMatchRules. Live captures take
        /// the active MatchManager's rules when one is running.
        /// </summary>
        public MatchRules MatchRules;

        /// <summary>
        /// For user scenarios this is also the file name, with FILETYPE added. A null or empty name
        /// is replaced during export.
        /// </summary>
        public string ScenarioName;
        public string VersionNumber;

        /// <summary>
        /// The random generators fill this either with a name built from cloud and time choices or
        /// with the PresetName of a randomly chosen preset. Live captures copy the active preset
        /// name.
        /// </summary>
        [SerializeField]
        public string AtmosphericsPresetName;

        /// <summary>
        /// Left at 0 by the constructor and by the parameter-driven generator. The other generators
        /// draw a random value, and live captures copy ShipManager's current seed.
        /// </summary>
        [SerializeField]
        public int ShipManagerSeed;

        /// <summary>
        /// Changes the scenario passed in: it overwrites the version and fills in a blank name.
        /// Filling in the name calls GetDefaultScenarioName, which uses up one serial number from
        /// PlayerPrefs.
        /// </summary>
        private static void PrepareScenarioForExport(ScenarioDefinition scenario)
        {
            scenario.VersionNumber = CURRENT_VERSION_CODE;

            if (string.IsNullOrEmpty(scenario.ScenarioName))
            {
                scenario.ScenarioName = GetDefaultScenarioName(scenario);

            };
        }

        /// <summary>
        /// Returns the bare file name with extension, for example "DF1v1_USER_SCENARIO003.txt",
        /// which is the form ReadScenarioDefinitionFromFile(false, ...) expects. Returns null if
        /// any exception occurs. The scenario has already been changed by PrepareScenarioForExport
        /// by the time a failure can happen.
        /// </summary>
        public static string WriteScenarioDefinitionToUserStorage(ScenarioDefinition scenario)
        {
            try
            {
                // Must run before ScenarioName is read, because it may supply that name.
                PrepareScenarioForExport(scenario);
                string filename = scenario.ScenarioName;

                // The true argument makes the JSON indented and easier to read.
                string json = JsonUtility.ToJson(scenario, true);
                string folderPath = Application.persistentDataPath + "/Scenarios/User/";

                // Creates the Scenarios/User folder on first use, so the StreamWriter below has a
                // directory to write into.
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

                string fullPath = folderPath + filename + FILETYPE;

                // Passing false for append truncates any existing file of the same name, so saving
                // twice under one name keeps only the last save.
                var sr = new System.IO.StreamWriter(fullPath, false);
                sr.Write(json);
                sr.Close();

                Debug.Log(json);
                Debug.Log(fullPath);
                return filename + FILETYPE;
            }
            catch (Exception e)
            {
                // Catches IO, path and serialization errors alike; callers can only tell that a
                // failure happened by the null return.
                Debug.LogError("Failed to write to project folder: " + e);
                return null;
            }
        }

        /// <summary>
        /// Writes nothing: it logs an error and returns null every time.
        /// </summary>
        public static string WriteScenarioDefinitionToProjectFolder(ScenarioDefinition scenario)
        {
            Debug.LogError("Write Scenario Definition to project fodler will not work outside of editor");
            return null;
        }

        /// <summary>
        /// Builds prefix + "USER_SCENARIO" + serial. A missing PlayerPrefs key counts as -1, so the
        /// first serial is 0, and "000" pads the serial to at least three digits. Example: 2 RAF
        /// sections, 1 Luftwaffe section and a stored value of 4 give "DF2v1_USER_SCENARIO005",
        /// store 5, and set scenario.ScenarioName to that result. Each call uses up a serial
        /// whether or not the name is ever saved.
        /// </summary>
        public static string GetDefaultScenarioName(ScenarioDefinition scenario)
        {
            string DefaultName = "USER_SCENARIO";
            int serial = -1;

            if (PlayerPrefs.HasKey("USER_SCENARIO_SERIAL_NUMBER"))
            {
                serial = PlayerPrefs.GetInt("USER_SCENARIO_SERIAL_NUMBER");
            }

            serial++;
            DefaultName = scenario.GetFileNamePrefix() + DefaultName + serial.ToString("000");

            scenario.ScenarioName = DefaultName;
            PlayerPrefs.SetInt("USER_SCENARIO_SERIAL_NUMBER", serial);

            return DefaultName;
        }

        /// <summary>
        /// User files are read from the user folder by the exact name given, extension included.
        /// Built-in scenarios are loaded through Resources by their asset name, which has no
        /// extension. A missing user file returns null without logging. A read or parse failure of
        /// a user file logs a warning and returns null. A built-in parse failure is not caught here
        /// and reaches the caller.
        /// </summary>
        public static ScenarioDefinition ReadScenarioDefinitionFromFile(bool isBuiltIn, string fileName)
        {
            if (!isBuiltIn)
            {
                string fullPath = Application.persistentDataPath + "/Scenarios/User/" + fileName;

                if (System.IO.File.Exists(fullPath))
                {
                    try
                    {
                        var sr = new System.IO.StreamReader(fullPath);
                        string json = sr.ReadToEnd();
                        sr.Close();
                        // JsonUtility fills only the fields present in the JSON. Anything the file
                        // lacks keeps the value the new object starts with.
                        return JsonUtility.FromJson<ScenarioDefinition>(json);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Failed to read scenario file " + fileName + ": " + e);
                        return null;
                    }
                }
                return null;
            }
            else
            {
                return ScenarioDefinition.FromTextAsset(Resources.Load<TextAsset>("Scenarios/" + fileName));
            }
        }

        /// <summary>
        /// Returns null for a null asset, which is how a built-in name that Resources cannot find
        /// comes back from ReadScenarioDefinitionFromFile.
        /// </summary>
        public static ScenarioDefinition FromTextAsset(TextAsset scenarioJSON)
        {
            if (scenarioJSON == null)
                return null;

            return JsonUtility.FromJson<ScenarioDefinition>(scenarioJSON.text);
        }

        /// <summary>
        /// For user scenarios, lists every file in the user folder, whatever its extension, as a
        /// name with extension, and returns an empty list if the folder does not exist yet. For
        /// built-ins, loads every TextAsset under Resources/Scenarios and returns their
        /// extension-less names. Those same assets are loaded again one at a time when they are
        /// parsed.
        /// </summary>
        public static List<string> GetScenarioFileNames(bool builtIn)
        {
            List<string> fileNames = new List<string>();
            if (!builtIn)
            {
                string folderPath = Application.persistentDataPath + "/Scenarios/User/";

                if (System.IO.Directory.Exists(folderPath))
                {
                    var dInfo = new System.IO.DirectoryInfo(folderPath);
                    var fileInfo = dInfo.GetFiles();

                    foreach (var fileInformation in fileInfo)
                    {
                        fileNames.Add(fileInformation.Name);
                    }
                }
            }
            else
            {
                var scenarios = Resources.LoadAll<TextAsset>("Scenarios/");
                foreach (TextAsset sScenario in scenarios)
                {
                    fileNames.Add(sScenario.name);
                }
            }
            return fileNames;
        }

        /// <summary>
        /// Takes a snapshot of the current airspace using each aircraft's _visibleStates.
        /// ScenarioDefFromSimStates below repeats this step for step but reads _simStates instead,
        /// so a change to one usually needs the same change in the other. ControllingPlayerID and
        /// OwningPlayerID are not set on the captured sections.
        /// </summary>
        public static ScenarioDefinition ScenarioDefFromVisibleStates()
        {
            ScenarioDefinition toRet = new ScenarioDefinition();
            // Copy the stuff that is relatively static over the game but still cached into def at construction time
            toRet.MatchRules = ScrambleEngineManager.ActiveGameplayManager is MatchManager ? (ScrambleEngineManager.ActiveGameplayManager as MatchManager).MyRules : ScrambleEngineManager.DefaultMatchRules;
            // The name uses local time with "hh", a 12-hour clock with no AM/PM field, so captures
            // taken twelve hours apart on the same day get the same name.
            toRet.ScenarioName = "AirspaceCopy-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss");
            toRet.VersionNumber = ScenarioDefinition.CURRENT_VERSION_CODE;
            // This replaces the field initializer's default objectives for both forces. When no
            // scenario is current, the value becomes null.
            toRet.FactionsObjectives = ScrambleEngineManager.CurrentScenario != null ? ScrambleEngineManager.CurrentScenario.FactionsObjectives : null;

            List<ScenarioSectionDefinition> sectionDefs = new List<ScenarioSectionDefinition>();
            foreach (AirSection s in Airspace.AllSections())
            {
                ScenarioSectionDefinition sDef = new ScenarioSectionDefinition();
                sDef.Airforce = s._AirForce;
                sDef.SquadronID = s._SquadronID;
                // A section counts as single-player when its controlling player is a
                // LocalPlayerManager.
                sDef.IsSinglePlayerSection = s._ControllingPlayer is LocalPlayerManager;
                // Reads only the first plane; a section with no planes is marked not playable here
                // and is then dropped by the empty-section check below.
                sDef.IsPlayableInMultiplayer = s._Planes.Count > 0 && !s._Planes[0]._botOverride_FlyAsDrone && !s._Planes[0].IsBomber;

                List<ScenarioAirplaneSlotDefinition> planeSlotDef = new List<ScenarioAirplaneSlotDefinition>();
                for (int i = 0; i < s._Planes.Count; i++)
                {
                    Aircraft plane = s._Planes[i];
                    ScenarioAirplaneSlotDefinition pDef = new ScenarioAirplaneSlotDefinition();
                    pDef.DefaultPlane = plane.info.airframeType;
                    // The captured slot allows only the airframe the aircraft is currently flying.
                    pDef.AvailablePlaneTypes = new List<AirframeType>() { plane.info.airframeType };
                    pDef.Position = plane._visibleStates.PhysicsStates.Position;
                    pDef.Orientation = plane._visibleStates.PhysicsStates.Orientation;
                    pDef.SerialNumber = plane.info.aircraftSerialNo;
                    pDef.SectionID = plane.info.sectionID;
                    pDef.FlyAsDrone = plane._botOverride_FlyAsDrone;
                    pDef.DroneFlightType = plane._botOverride_DroneFlightType;
                    pDef.InitialAircraftGameplayStates = plane._visibleStates;
                    // Pilot and AI settings are copied per aircraft so the captured scenario
                    // reproduces each pilot, not just each airframe.
                    pDef.PilotDef = plane._pilot.ToDefinition();
                    pDef.AIPlayerPersonalityName = plane.AIPersonality.name;
                    pDef.AIDifficulty = plane.DefaultAIDifficulty;
                    pDef.AIShowTruth = plane.DefaultShowTruthStatus;
                    planeSlotDef.Add(pDef);
                }
                sDef.PlaneSlots = planeSlotDef;
                if (planeSlotDef.Count > 0)
                {
                    sectionDefs.Add(sDef);
                }
            }
            toRet.Sections = sectionDefs;
            // The atmospherics preset and ship seed come from live singletons, so both must exist
            // when this runs.
            toRet.AtmosphericsPresetName = PersistentSingleton<AtmosphericsManager>.Instance.ActivePresetName;
            toRet.ShipManagerSeed = ShipManager.Instance.CurrentSeed;
            return toRet;
        }

        /// <summary>
        /// Same capture as ScenarioDefFromVisibleStates, but positions, orientations and initial
        /// gameplay states come from each aircraft's _simStates.
        /// </summary>
        public static ScenarioDefinition ScenarioDefFromSimStates()
        {
            ScenarioDefinition toRet = new ScenarioDefinition();
            // Copy the stuff that is relatively static over the game but still cached into def at construction time
            toRet.MatchRules = ScrambleEngineManager.ActiveGameplayManager is MatchManager ? (ScrambleEngineManager.ActiveGameplayManager as MatchManager).MyRules : ScrambleEngineManager.DefaultMatchRules;
            toRet.ScenarioName = "AirspaceCopy-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss");
            toRet.VersionNumber = ScenarioDefinition.CURRENT_VERSION_CODE;
            toRet.FactionsObjectives = ScrambleEngineManager.CurrentScenario != null ? ScrambleEngineManager.CurrentScenario.FactionsObjectives : null;

            List<ScenarioSectionDefinition> sectionDefs = new List<ScenarioSectionDefinition>();
            foreach (AirSection s in Airspace.AllSections())
            {
                ScenarioSectionDefinition sDef = new ScenarioSectionDefinition();
                sDef.Airforce = s._AirForce;
                sDef.SquadronID = s._SquadronID;
                sDef.IsSinglePlayerSection = s._ControllingPlayer is LocalPlayerManager;
                sDef.IsPlayableInMultiplayer = s._Planes.Count > 0 && !s._Planes[0]._botOverride_FlyAsDrone && !s._Planes[0].IsBomber;
                List<ScenarioAirplaneSlotDefinition> planeSlotDef = new List<ScenarioAirplaneSlotDefinition>();
                for (int i = 0; i < s._Planes.Count; i++)
                {
                    Aircraft plane = s._Planes[i];
                    ScenarioAirplaneSlotDefinition pDef = new ScenarioAirplaneSlotDefinition();
                    pDef.DefaultPlane = plane.info.airframeType;
                    pDef.AvailablePlaneTypes = new List<AirframeType>() { plane.info.airframeType };
                    // Here the position and orientation are read from the simulation states rather
                    // than the visible states.
                    pDef.Position = plane._simStates.PhysicsStates.Position;
                    pDef.Orientation = plane._simStates.PhysicsStates.Orientation;
                    pDef.SerialNumber = plane.info.aircraftSerialNo;
                    pDef.SectionID = plane.info.sectionID;
                    pDef.FlyAsDrone = plane._botOverride_FlyAsDrone;
                    pDef.DroneFlightType = plane._botOverride_DroneFlightType;
                    pDef.InitialAircraftGameplayStates = plane._simStates;
                    pDef.PilotDef = plane._pilot.ToDefinition();
                    pDef.AIPlayerPersonalityName = plane.AIPersonality.name;
                    pDef.AIDifficulty = plane.DefaultAIDifficulty;
                    pDef.AIShowTruth = plane.DefaultShowTruthStatus;
                    planeSlotDef.Add(pDef);
                }
                sDef.PlaneSlots = planeSlotDef;
                if (planeSlotDef.Count > 0)
                {
                    sectionDefs.Add(sDef);
                }
            }
            toRet.Sections = sectionDefs;
            toRet.AtmosphericsPresetName = PersistentSingleton<AtmosphericsManager>.Instance.ActivePresetName;
            toRet.ShipManagerSeed = ShipManager.Instance.CurrentSeed;
            return toRet;
        }

        /// <summary>
        /// Built-ins whose asset cannot be loaded are skipped. A built-in whose JSON cannot be
        /// parsed throws out of this method instead.
        /// </summary>
        public static List<ScenarioDefinition> GetAllBuiltInScenarios()
        {
            List<string> builtInScenarios = ScenarioDefinition.GetScenarioFileNames(true);
            List<ScenarioDefinition> Scenarios = new List<ScenarioDefinition>();
            foreach (string s in builtInScenarios)
            {
                ScenarioDefinition _scenario = ScenarioDefinition.ReadScenarioDefinitionFromFile(true, s);
                if (_scenario != null)
                {
                    Scenarios.Add(_scenario);
                }
            }
            return Scenarios;
        }

        /// <summary>
        /// Parses every file in the user folder. Files that are missing or fail to read or parse
        /// come back as null and are left out, so the result can be shorter than the file list.
        /// </summary>
        public static List<ScenarioDefinition> GetAllUserScenarios()
        {
            List<string> builtInScenarios = ScenarioDefinition.GetScenarioFileNames(false);
            List<ScenarioDefinition> Scenarios = new List<ScenarioDefinition>();
            foreach (string s in builtInScenarios)
            {
                ScenarioDefinition _scenario = ScenarioDefinition.ReadScenarioDefinitionFromFile(false, s);
                if (_scenario != null)
                {
                    Scenarios.Add(_scenario);
                }
            }
            return Scenarios;
        }

        /// <summary>
        /// Copies every scenario from GetAllScenarios into a new list with no test applied. The
        /// result matches GetAllScenarios in content and order.
        /// </summary>
        public static List<ScenarioDefinition> GetAllSinglePlayerScenarios()
        {
            List<ScenarioDefinition> scenarios = GetAllScenarios();

            List<ScenarioDefinition> singlePlayerScenarios = new List<ScenarioDefinition>();
            foreach (ScenarioDefinition sc in scenarios)
            {
                singlePlayerScenarios.Add(sc);
            }

            return singlePlayerScenarios;
        }

        /// <summary>
        /// Returns true if no section is playable in multiplayer
        /// </summary>
        private bool IsSinglePlayerOnly()
        {
            // With no sections, the loop finds nothing, so an empty scenario counts as
            // single-player only.
            foreach (ScenarioSectionDefinition s in Sections)
            {
                //if found a playeable section (either drone or player controlled), return false
                if (s.IsPlayableInMultiplayer)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the scenarios that have at least one section flagged IsPlayableInMultiplayer.
        /// Every call re-reads all built-in and user scenarios.
        /// </summary>
        public static List<ScenarioDefinition> GetAllMultiplayerScenarios()
        {
            List<ScenarioDefinition> scenarios = GetAllScenarios();

            List<ScenarioDefinition> multiplayerScenarios = new List<ScenarioDefinition>();
            foreach (ScenarioDefinition sc in scenarios)
            {
                if (!sc.IsSinglePlayerOnly())
                {
                    multiplayerScenarios.Add(sc);
                }
            }

            return multiplayerScenarios;
        }


        /// <summary>
        /// Built-in scenarios come first, then user scenarios. Nothing is cached, so each call
        /// loads and parses everything again.
        /// </summary>
        public static List<ScenarioDefinition> GetAllScenarios()
        {
            List<ScenarioDefinition> scenarios = GetAllBuiltInScenarios();
            scenarios.AddRange(GetAllUserScenarios());
            return scenarios;
        }

        /// <summary>
        /// Returns the RAF sections in the current scenario
        /// </summary>
        public List<ScenarioSectionDefinition> RAFSections
        {
            get
            {
                // Builds a new filtered list on every access, so changes to the returned list do
                // not affect Sections.
                return Sections.Where(section => section.Airforce == AirForceType.RoyalAirForce).ToList();
            }
        }

        /// <summary>
        /// Returns the Luftwaffe sections in the current scenario
        /// </summary>
        public List<ScenarioSectionDefinition> LuftwaffeSections
        {
            get
            {
                return Sections.Where(section => section.Airforce == AirForceType.Luftwaffe).ToList();
            }
        }

        /// <summary>
        /// Returns the user controllable sections in the current scenario (Player controllable or playable in multiplayer)
        /// </summary>
        public List<ScenarioSectionDefinition> UserControllableSections
        {
            get
            {
                // A section is included if either flag is set, so a section marked both ways
                // appears only once.
                return Sections.Where(section => section.IsSinglePlayerSection || section.IsPlayableInMultiplayer).ToList();
            }
        }

        /// <summary>
        /// Starts with one objectives entry for each of the two forces. The live-capture methods
        /// overwrite this with the current scenario's list, or with null.
        /// </summary>
        [SerializeField]
        public List<AirforceObjectives> FactionsObjectives = new List<AirforceObjectives>() { new AirforceObjectives(AirForceType.RoyalAirForce),
        new AirforceObjectives(AirForceType.Luftwaffe) };

        /// <summary>
        /// Returns true if all the sections are controlled by unique players, otherwise false. 
        /// </summary>
        public bool AreSectionsControlledByUniquePlayers()
        {
            // Compares every pair of sections, so the cost grows with the square of the section
            // count. With zero or one section the result is true. Every generator here sets
            // ControllingPlayerID to 0, so any generated scenario with two or more sections
            // returns false.
            for (int i = 0; i < Sections.Count; i++)
            {
                for (int j = (i + 1); j < Sections.Count; j++)
                {
                    if (Sections[i].ControllingPlayerID == Sections[j].ControllingPlayerID)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs for every new scenario, including those built by the generators and capture
        /// methods. It reads ScrambleEngineManager.DefaultMatchRules.
        /// </summary>
        public ScenarioDefinition()
        {
            Sections = new List<ScenarioSectionDefinition>();
            MatchRules = ScrambleEngineManager.DefaultMatchRules;
            VersionNumber = CURRENT_VERSION_CODE;
        }

        public int TotalSectionCount()
        {
            return Sections.Count;
        }

        /// <summary>
        /// Counts sections, not aircraft. GetFileNamePrefix uses this and LuftwaffeSectionCount.
        /// </summary>
        public int RAFSectionCount()
        {
            int sectionsCounted = 0;

            foreach (ScenarioSectionDefinition section in Sections)
            {
                if (section.Airforce == AirForceType.RoyalAirForce)
                {
                    sectionsCounted++;
                }
            }

            return sectionsCounted;
        }

        /// <summary>
        /// Sections belonging to any other force are counted by neither method.
        /// </summary>
        public int LuftwaffeSectionCount()
        {
            int sectionsCounted = 0;
            foreach (ScenarioSectionDefinition section in Sections)
            {
                if (section.Airforce == AirForceType.Luftwaffe)
                {
                    sectionsCounted++;
                }
            }

            return sectionsCounted;
        }

        /// <summary>
        /// Example: 3 RAF sections and 2 Luftwaffe sections give "DF3v2_".
        /// </summary>
        public string GetFileNamePrefix()
        {
            string fileNamePrefix = "DF";

            fileNamePrefix += RAFSectionCount().ToString() + "v" + LuftwaffeSectionCount().ToString() + "_";

            return fileNamePrefix;
        }


        /// <summary>
        /// Splits count aircraft into sections of aircraftPerSection, and puts a final remainder
        /// smaller than twice that size into one bigger section. With a size of 2: 5 gives [2],[3];
        /// 4 gives [2],[2]; 1 gives [1]; 0 pushes nothing. aircraftPerSection must be positive, or
        /// count never reaches 0. Returns the same stack it received.
        /// </summary>
        private static Stack<List<AirframeType>> PushAircraftCountToStack(Stack<List<AirframeType>> stack, AirframeType type, int count, int aircraftPerSection)
        {
            while (count > 0)
            {
                if (count < aircraftPerSection * 2)
                {
                    List<AirframeType> section = new List<AirframeType>();
                    for (int i = 0; i < count; i++)
                    {
                        section.Add(type);
                    }
                    // Sets count to 0, which ends the loop after the remainder section.
                    count -= count;
                    stack.Push(section);
                }
                else
                {
                    List<AirframeType> section = new List<AirframeType>();
                    for (int i = 0; i < aircraftPerSection; i++)
                    {
                        section.Add(type);
                    }
                    count -= aircraftPerSection;
                    stack.Push(section);
                }
            }
            return stack;
        }

        /// <summary>
        /// A _randomSeed of 0 means an unseeded generator. Any other seed repeats the same sequence
        /// of draws, since every random choice below uses rand in a fixed order. The player's force
        /// gets a single section holding all of its aircraft; the other force is split into pairs.
        /// ScenarioName and ShipManagerSeed are left unset.
        /// </summary>
        public static ScenarioDefinition GenerateRandomScenario(ScenarioRandomizationParameters parameters)
        {
            System.Random rand = parameters._randomSeed == 0 ? new System.Random() : new System.Random(parameters._randomSeed);
            ScenarioDefinition toRet = new ScenarioDefinition();

            // Unknown means the player's side is chosen by a coin flip.
            AirForceType playerTeam = parameters._playerAirForce != AirForceType.Unknown ? parameters._playerAirForce : (rand.NextDouble() <= 0.5d ? AirForceType.RoyalAirForce : AirForceType.Luftwaffe);

            //first convert aircraft counts into drone sections
            Stack<List<AirframeType>> dfSpitSections = new Stack<List<AirframeType>>();
            Stack<List<AirframeType>> dfGerSections = new Stack<List<AirframeType>>();


            // The player's force always gets exactly one section pushed, even an empty one when
            // the count is 0, which later becomes a section with no slots.
            if (playerTeam == AirForceType.RoyalAirForce)
            {
                List<AirframeType> section = new List<AirframeType>();
                for (int i = 0; i < parameters._spitfireCount; i++)
                {
                    section.Add(AirframeType.Spitfire);
                }
                dfSpitSections.Push(section);
            }
            else
            {
                dfSpitSections = PushAircraftCountToStack(dfSpitSections, AirframeType.Spitfire, parameters._spitfireCount, RANDOM_PARAMETER_AIRCRAFT_PER_SECTION);
            }

            // The player's single Luftwaffe section is ordered 109s, then 110s, then Stukas.
            if (playerTeam == AirForceType.Luftwaffe)
            {
                List<AirframeType> section = new List<AirframeType>();
                for (int i = 0; i < parameters._109Count; i++)
                {
                    section.Add(AirframeType.Me109);
                }
                for (int i = 0; i < parameters._110Count; i++)
                {
                    section.Add(AirframeType.Me110);
                }
                for (int i = 0; i < parameters._stukaCount; i++)
                {
                    section.Add(AirframeType.Stuka);
                }

                dfGerSections.Push(section);
            }
            else
            {
                // Pushed in the order 109, 110, Stuka. Popping later takes them in reverse, so
                // Stuka sections are created first.
                dfGerSections = PushAircraftCountToStack(dfGerSections, AirframeType.Me109, parameters._109Count, RANDOM_PARAMETER_AIRCRAFT_PER_SECTION);
                dfGerSections = PushAircraftCountToStack(dfGerSections, AirframeType.Me110, parameters._110Count, RANDOM_PARAMETER_AIRCRAFT_PER_SECTION);
                dfGerSections = PushAircraftCountToStack(dfGerSections, AirframeType.Stuka, parameters._stukaCount, RANDOM_PARAMETER_AIRCRAFT_PER_SECTION);
            }



            //select center point for battle
            Vector3 battleToSpawnLocation = ((parameters._startHeightOption >= 0 ? parameters._startHeightOption : (RANDOM_HEIGHT_MINIMUM + ((float)rand.NextDouble() * RANDOM_HEIGHT_ADDITONAL_MAXIMUM))) * Vector3.up);

            //pick a distance between one side and the other

            float RAFForwardOffset = (float)rand.Next(RANDOM_DISTANCE_RANGE_MINIMUM, RANDOM_DISTANCE_RANGE_MAXIMUM);

            //pick a random "scenario direction"
            float scenarioDirectionAngle = (float)rand.NextDouble() * 360f;

            // Spacing between neighbouring sections sideways, drawn from 200 to 499 like
            // RAFForwardOffset. The centre height above uses _startHeightOption when it is 0 or
            // more, and otherwise a random value from 300 up to 1800.
            float sideOffset = rand.Next(RANDOM_DISTANCE_RANGE_MINIMUM, RANDOM_DISTANCE_RANGE_MAXIMUM);

            // A positive value favours the RAF. The option is read from the player's side and
            // negated for a Luftwaffe player. Example: a Luftwaffe player with option 1 gives -1,
            // so the Luftwaffe gets the higher altitude range.
            int advantageToReceive = (playerTeam == AirForceType.RoyalAirForce) ? parameters._playerAdvantageOption : (-1 * parameters._playerAdvantageOption);


            // Because Next excludes its upper bound, a maximum of 1 limits the non-advantaged side
            // to -250 up to 0.
            int angleAlt = advantageToReceive > 0 ? 0 : RANDOM_ADDITONAL_HEIGHT_MINIMUM;
            int angleAltMax = advantageToReceive > 0 ? RANDOM_ADDITONAL_HEIGHT_MAXIMUM : 1;
            int gerrangeAlt = advantageToReceive < 0 ? 0 : RANDOM_ADDITONAL_HEIGHT_MINIMUM;
            int gerrangeAltMax = advantageToReceive < 0 ? RANDOM_ADDITONAL_HEIGHT_MAXIMUM : 1;

            // Advantage and disadvantage both map to 25, so only a zero advantage gives the wider
            // ±90 jitter.
            int maxRAFIDirectand = advantageToReceive > 0 ? RANDOM_FACING_ANGLE_ADVNATAGE : (advantageToReceive < 0 ? RANDOM_FACING_ANGLE_DISADVNATAGE : RANDOM_FACING_ANGLE_NORMAL);
            int maxGerIDirectand = advantageToReceive < 0 ? RANDOM_FACING_ANGLE_ADVNATAGE : (advantageToReceive > 0 ? RANDOM_FACING_ANGLE_DISADVNATAGE : RANDOM_FACING_ANGLE_NORMAL);

            // Read before the loop, because each Pop inside the loop shrinks the stack.
            int rafSectionCount = dfSpitSections.Count;
            for (int i = 0; i < rafSectionCount; i++)
            {
                // rangeOffset runs from 150 to 249 and sideMove from -150 to 149, since Next
                // excludes its upper bound.
                float rangeOffset = rand.Next(RANDOM_TRANSLATION, RANDOM_ADDITIONAL_DISTANCE_RANGE_MAXIMUM);
                float additionalAlt = rand.Next(angleAlt, angleAltMax);

                float sideMove = rand.Next(RANDOM_ADDITIONAL_DISTANCE_RANGE_MINIMUM, RANDOM_TRANSLATION);

                // The integer division (i + 1) / 2 gives 0, 1, 1, 2, 2..., and the sign
                // alternates, so sections fan out as 0, -s, +s, -2s, +2s. Example: with sideOffset
                // 300, sections sit at 0, -300, 300, -600, 600 sideways, plus sideMove, and
                // RAFForwardOffset + rangeOffset forward.
                Vector3 placement = (((i % 2 == 0 ? 1f : -1f) * ((i + 1) / 2) * sideOffset) + sideMove) * Vector3.right +
                    (RAFForwardOffset + rangeOffset) * Vector3.forward;
                // The RAF turns by direction + 90 and the Luftwaffe by direction - 90, which puts
                // the two forces on opposite sides of the centre.
                placement = Quaternion.AngleAxis(scenarioDirectionAngle + 90f, Vector3.up) * placement;


                // The altitude jitter can reach -250, so a low centre could put a section below
                // the 25 floor, which is why the clamp below exists.
                Vector3 SectionSpawn = battleToSpawnLocation + placement + (additionalAlt * Vector3.up);
                if (SectionSpawn.y < RANDOM_PARAMETER_MINIMUM_SPAWN_HEIGHT)
                {
                    SectionSpawn.y = RANDOM_PARAMETER_MINIMUM_SPAWN_HEIGHT;
                }
                // LookRotation(-placement) points the section back toward the vertical axis
                // through the centre. placement has no vertical part and a forward length of at
                // least 350, so it is never zero. The random yaw is added on top.
                Quaternion SectionRotation = Quaternion.AngleAxis(rand.Next(-maxRAFIDirectand, maxRAFIDirectand), Vector3.up) * Quaternion.LookRotation(-placement);

                ScenarioSectionDefinition section = new ScenarioSectionDefinition();
                section.Airforce = AirForceType.RoyalAirForce;
                section.PlaneSlots = new List<ScenarioAirplaneSlotDefinition>();
                section.SquadronID = SquadronManager.GenerateSquadronID();
                section.IsPlayableInMultiplayer = true;
                section.IsSinglePlayerSection = playerTeam == AirForceType.RoyalAirForce;
                section.ControllingPlayerID = 0; //player ID start at 0 and go to 1
                section.OwningPlayerID = 0;
                toRet.Sections.Add(section);

                // Sections are taken from the stack in reverse of the order they were pushed. The
                // number of aircraft in the popped list sets the formation size.
                List<AirframeType> formation = dfSpitSections.Pop();
                //general spacing distance should be the wingspan of a spitfire
                Formation form = PrefabLibrary.Instance().GetFormation(AirForceType.RoyalAirForce, formation.Count);
                for (int j = 0; j < formation.Count; j++)
                {
                    ScenarioAirplaneSlotDefinition planeDef = new ScenarioAirplaneSlotDefinition();
                    planeDef.DefaultPlane = formation[j];
                    // Each slot's local offset and rotation from the formation prefab are turned
                    // by the section's rotation, then placed relative to the section's spawn
                    // point.
                    planeDef.Position = (SectionSpawn + (SectionRotation * form.planesInFormation[j].localPosition));
                    planeDef.Orientation = (SectionRotation * form.planesInFormation[j].localRotation);
                    planeDef.AIDifficulty = AISystem.AIDifficulty.Medium;
                    planeDef.AIShowTruth = AISystem.AIShowTruth.HideTruth;
                    // The first trait index runs from 0 to Count-2 and the second from the first
                    // up to Count-1. So a pilot can receive the same trait twice, and with 5
                    // traits the first choice is 0 to 3. An empty trait list makes Next throw.
                    if (parameters._traitsEnabled)
                    {
                        //give random traits to each pilot
                        List<PilotTrait_ScriptObj> traits = PersistentSingleton<PilotTraitLibrary>.Instance.AvailableTraitObjects;
                        int traitChoiceFirst = rand.Next(0, traits.Count - 1);
                        int traitChoiceSecond = rand.Next(traitChoiceFirst, traits.Count);
                        planeDef.PilotDef.TraitIDs = new List<string>() { traits[traitChoiceFirst].TraitID, traits[traitChoiceSecond].TraitID };
                    }
                    section.PlaneSlots.Add(planeDef);
                }
            }

            // Mirrors the RAF loop, but uses the Luftwaffe altitude range, the Luftwaffe yaw limit
            // and the opposite turn of -90.
            int luftSectionCount = dfGerSections.Count;
            for (int i = 0; i < luftSectionCount; i++)
            {
                float rangeOffset = rand.Next(RANDOM_TRANSLATION, RANDOM_ADDITIONAL_DISTANCE_RANGE_MAXIMUM);
                float additionalAlt = rand.Next(gerrangeAlt, gerrangeAltMax);

                float sideMove = rand.Next(RANDOM_ADDITIONAL_DISTANCE_RANGE_MINIMUM, RANDOM_TRANSLATION);

                Vector3 placement = (((i % 2 == 0 ? 1f : -1f) * ((i + 1) / 2) * sideOffset) + sideMove) * Vector3.right +
                    (RAFForwardOffset + rangeOffset) * Vector3.forward;
                placement = Quaternion.AngleAxis(scenarioDirectionAngle + -90f, Vector3.up) * placement;


                Vector3 SectionSpawn = battleToSpawnLocation + placement + (additionalAlt * Vector3.up);
                if (SectionSpawn.y < RANDOM_PARAMETER_MINIMUM_SPAWN_HEIGHT)
                {
                    SectionSpawn.y = RANDOM_PARAMETER_MINIMUM_SPAWN_HEIGHT;
                }
                Quaternion SectionRotation = Quaternion.AngleAxis(rand.Next(-maxGerIDirectand, maxGerIDirectand), Vector3.up) * Quaternion.LookRotation(-placement);

                ScenarioSectionDefinition section = new ScenarioSectionDefinition();
                section.Airforce = AirForceType.Luftwaffe;
                section.PlaneSlots = new List<ScenarioAirplaneSlotDefinition>();
                section.SquadronID = SquadronManager.GenerateSquadronID();
                section.IsPlayableInMultiplayer = true;
                // Marks a single-player section only when the player flies for the Luftwaffe.
                section.IsSinglePlayerSection = (playerTeam == AirForceType.Luftwaffe);
                section.ControllingPlayerID = 0; //player ID start at 0 and go to 1
                section.OwningPlayerID = 0;
                toRet.Sections.Add(section);

                List<AirframeType> formation = dfGerSections.Pop();

                //general spacing distance should be the wingspan of a 109
                Formation form = PrefabLibrary.Instance().GetFormation(AirForceType.RoyalAirForce, formation.Count);
                for (int j = 0; j < formation.Count; j++)
                {
                    ScenarioAirplaneSlotDefinition planeDef = new ScenarioAirplaneSlotDefinition();
                    planeDef.DefaultPlane = formation[j];
                    planeDef.Position = (SectionSpawn + (SectionRotation * form.planesInFormation[j].localPosition));
                    planeDef.Orientation = (SectionRotation * form.planesInFormation[j].localRotation);
                    planeDef.AIDifficulty = AISystem.AIDifficulty.Medium;
                    planeDef.AIShowTruth = AISystem.AIShowTruth.HideTruth;
                    if (parameters._traitsEnabled)
                    {
                        //give random traits to each pilot
                        List<PilotTrait_ScriptObj> traits = PersistentSingleton<PilotTraitLibrary>.Instance.AvailableTraitObjects;
                        int traitChoiceFirst = rand.Next(0, traits.Count - 1);
                        int traitChoiceSecond = rand.Next(traitChoiceFirst, traits.Count);
                        planeDef.PilotDef.TraitIDs = new List<string>() { traits[traitChoiceFirst].TraitID, traits[traitChoiceSecond].TraitID };
                    }
                    section.PlaneSlots.Add(planeDef);
                }
            }

            // Negative options are drawn at random: clouds 0 to 2 and time 0 to 4. Other values
            // append nothing to the name. Example: clouds 1 and time 3 give "Cloudy-Afternoon".
            // This name is not checked against AtmosphericsManager's presets here.
            int cloudAmount = parameters._cloudOption < 0 ? rand.Next(0, 3) : parameters._cloudOption;
            int timeAmount = parameters._timeOption < 0 ? rand.Next(0, 5) : parameters._timeOption;
            string presetPrefix = "";
            switch (cloudAmount)
            {
                case 0:
                    presetPrefix += "Clear-";
                    break;
                case 1:
                    presetPrefix += "Cloudy-";
                    break;
                case 2:
                    presetPrefix += "Overcast-";
                    break;
            }

            switch (timeAmount)
            {
                case 0:
                    presetPrefix += "Dawn";
                    break;
                case 1:
                    presetPrefix += "Morning";
                    break;
                case 2:
                    presetPrefix += "Noon";
                    break;
                case 3:
                    presetPrefix += "Afternoon";
                    break;
                case 4:
                    presetPrefix += "Dusk";
                    break;
            }
            toRet.AtmosphericsPresetName = presetPrefix;
            return toRet;
        }


        /// <summary>
        /// Uses UnityEngine.Random's global state, so there is no seed to repeat a layout. The
        /// first RAF section is the single-player section. Each section's slot count follows the
        /// 2-aircraft formation prefab, and every slot is a Spitfire or a 109. There is no height
        /// clamp: the lowest section centre is 300 - 250 = 50.
        /// </summary>
        public static ScenarioDefinition GenerateRandomScenario(int rafSectionCount, int luftwaffeSectionCount)
        {
            ScenarioDefinition toRet = new ScenarioDefinition();

            //select center point for battle
            Vector3 battleToSpawnLocation = UnityEngine.Random.Range(RANDOM_HEIGHT_MINIMUM, 1800f) * Vector3.up;

            //pick a distance between one side and the other
            float RAFForwardOffset = UnityEngine.Random.Range(200f, 500f);

            //pick a random "scenario direction"
            float scenarioDirectionAngle = UnityEngine.Random.Range(0f, 359f);

            // Float Range includes both ends, unlike System.Random.Next. Because 150 is combined
            // with a float lower bound, the float overload is used for sideMove as well.
            float sideOffset = UnityEngine.Random.Range(200f, 500f);

            // Same fan-out layout as the parameter-driven generator, but rangeOffset here can be
            // negative (-150 to 250), down to a forward offset of 50.
            for (int i = 0; i < rafSectionCount; i++)
            {
                float rangeOffset = UnityEngine.Random.Range(-150f, 250f);
                float additionalAlt = UnityEngine.Random.Range(-250f, 350f);

                float sideMove = UnityEngine.Random.Range(-150f, 150);

                Vector3 placement = (((i % 2 == 0 ? 1f : -1f) * ((i + 1) / 2) * sideOffset) + sideMove) * Vector3.right +
                    (RAFForwardOffset + rangeOffset) * Vector3.forward;
                placement = Quaternion.AngleAxis(scenarioDirectionAngle + 90f, Vector3.up) * placement;


                Vector3 SectionSpawn = battleToSpawnLocation + placement + (additionalAlt * Vector3.up);
                Quaternion SectionRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-90f, 90f), Vector3.up) * Quaternion.LookRotation(-placement);

                ScenarioSectionDefinition section = new ScenarioSectionDefinition();
                section.Airforce = AirForceType.RoyalAirForce;
                section.PlaneSlots = new List<ScenarioAirplaneSlotDefinition>();
                section.SquadronID = SquadronManager.GenerateSquadronID();
                section.IsPlayableInMultiplayer = true;
                section.IsSinglePlayerSection = i == 0;
                section.ControllingPlayerID = 0; //player ID start at 0 and go to 1
                section.OwningPlayerID = 0;
                toRet.Sections.Add(section);

                //general spacing distance should be the wingspan of a spitfire
                Formation form = PrefabLibrary.Instance().GetFormation(AirForceType.RoyalAirForce, 2);
                for (int j = 0; j < form.planesInFormation.Count; j++)
                {
                    ScenarioAirplaneSlotDefinition planeDef = new ScenarioAirplaneSlotDefinition();
                    planeDef.DefaultPlane = AirframeType.Spitfire;
                    planeDef.Position = (SectionSpawn + (SectionRotation * form.planesInFormation[j].localPosition));
                    planeDef.Orientation = (SectionRotation * form.planesInFormation[j].localRotation);
                    planeDef.AIDifficulty = AISystem.AIDifficulty.Medium;
                    planeDef.AIShowTruth = AISystem.AIShowTruth.HideTruth;
                    section.PlaneSlots.Add(planeDef);
                }
            }
            // The Luftwaffe sections use the same formation request and layout, are turned by -90,
            // and none is marked single-player.
            for (int i = 0; i < luftwaffeSectionCount; i++)
            {
                float rangeOffset = UnityEngine.Random.Range(-150f, 250f);
                float additionalAlt = UnityEngine.Random.Range(-250f, 350f);

                float sideMove = UnityEngine.Random.Range(-150f, 150);

                Vector3 placement = (((i % 2 == 0 ? 1f : -1f) * ((i + 1) / 2) * sideOffset) + sideMove) * Vector3.right +
                    (RAFForwardOffset + rangeOffset) * Vector3.forward;
                placement = Quaternion.AngleAxis(scenarioDirectionAngle + -90f, Vector3.up) * placement;


                Vector3 SectionSpawn = battleToSpawnLocation + placement + (additionalAlt * Vector3.up);
                Quaternion SectionRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-90f, 90f), Vector3.up) * Quaternion.LookRotation(-placement);

                ScenarioSectionDefinition section = new ScenarioSectionDefinition();
                section.Airforce = AirForceType.Luftwaffe;
                section.PlaneSlots = new List<ScenarioAirplaneSlotDefinition>();
                section.SquadronID = SquadronManager.GenerateSquadronID();
                section.IsPlayableInMultiplayer = true;
                section.IsSinglePlayerSection = false;
                section.ControllingPlayerID = 0; //player ID start at 0 and go to 1
                section.OwningPlayerID = 0;
                toRet.Sections.Add(section);

                //general spacing distance should be the wingspan of a 109
                Formation form = PrefabLibrary.Instance().GetFormation(AirForceType.RoyalAirForce, 2);
                for (int j = 0; j < form.planesInFormation.Count; j++)
                {
                    ScenarioAirplaneSlotDefinition planeDef = new ScenarioAirplaneSlotDefinition();
                    planeDef.DefaultPlane = AirframeType.Me109;
                    planeDef.Position = (SectionSpawn + (SectionRotation * form.planesInFormation[j].localPosition));
                    planeDef.Orientation = (SectionRotation * form.planesInFormation[j].localRotation);
                    planeDef.AIDifficulty = AISystem.AIDifficulty.Medium;
                    planeDef.AIShowTruth = AISystem.AIShowTruth.HideTruth;
                    section.PlaneSlots.Add(planeDef);
                }
            }

            // A preset is chosen only when the AtmosphericsManager singleton exists; otherwise the
            // name stays null. An empty Presets list would make the index fail.
            if (PersistentSingleton<AtmosphericsManager>.Instance != null)
            {
                AtmosphericsManager manager = PersistentSingleton<AtmosphericsManager>.Instance;
                AtmosphericPreset preset = manager.Presets[UnityEngine.Random.Range(0, manager.Presets.Count)];
                toRet.AtmosphericsPresetName = preset.PresetName;
            }

            // The int overload excludes its maximum, so the seed can be any int except
            // int.MaxValue.
            toRet.ShipManagerSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            return toRet;
        }

        /// <summary>
        /// Builds one RAF section whose size is given to GetFormation as rafAircraftCount, and
        /// splits the Luftwaffe aircraft into pairs, with an odd extra in the first section.
        /// Example: 5 gives max(1, 2) = 2 sections of sizes 3 and 2. 1 gives one section of 1; 0
        /// gives one section of size 0. Uses UnityEngine.Random and names the result "Random
        /// Match".
        /// </summary>
        public static ScenarioDefinition GenerateRandomScenarioByAircraftCount(int rafAircraftCount, int luftwaffeAircraftCount)
        {
            ScenarioDefinition toRet = new ScenarioDefinition();

            //select center point for battle
            Vector3 battleToSpawnLocation = UnityEngine.Random.Range(RANDOM_HEIGHT_MINIMUM, 1800f) * Vector3.up;

            //pick a distance between one side and the other
            float RAFForwardOffset = UnityEngine.Random.Range(200f, 500f);

            //pick a random "scenario direction"
            float scenarioDirectionAngle = UnityEngine.Random.Range(0f, 359f);

            float sideOffset = UnityEngine.Random.Range(200f, 500f);

            // Fixed at one section, so the loop runs once with i = 0. That means no sideways
            // fan-out, and the section is the single-player one.
            int rafSectionCount = 1;

            for (int i = 0; i < rafSectionCount; i++)
            {
                float rangeOffset = UnityEngine.Random.Range(-150f, 250f);
                float additionalAlt = UnityEngine.Random.Range(-250f, 350f);

                float sideMove = UnityEngine.Random.Range(-150f, 150);

                Vector3 placement = (((i % 2 == 0 ? 1f : -1f) * ((i + 1) / 2) * sideOffset) + sideMove) * Vector3.right +
                    (RAFForwardOffset + rangeOffset) * Vector3.forward;
                placement = Quaternion.AngleAxis(scenarioDirectionAngle + 90f, Vector3.up) * placement;


                Vector3 SectionSpawn = battleToSpawnLocation + placement + (additionalAlt * Vector3.up);
                Quaternion SectionRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-90f, 90f), Vector3.up) * Quaternion.LookRotation(-placement);

                ScenarioSectionDefinition section = new ScenarioSectionDefinition();
                section.Airforce = AirForceType.RoyalAirForce;
                section.PlaneSlots = new List<ScenarioAirplaneSlotDefinition>();
                section.SquadronID = SquadronManager.GenerateSquadronID();
                section.IsPlayableInMultiplayer = true;
                section.IsSinglePlayerSection = i == 0;
                section.ControllingPlayerID = 0; //player ID start at 0 and go to 1
                section.OwningPlayerID = 0;
                toRet.Sections.Add(section);

                //general spacing distance should be the wingspan of a spitfire
                Formation form = PrefabLibrary.Instance().GetFormation(AirForceType.RoyalAirForce, rafAircraftCount);
                for (int j = 0; j < form.planesInFormation.Count; j++)
                {
                    ScenarioAirplaneSlotDefinition planeDef = new ScenarioAirplaneSlotDefinition();
                    planeDef.DefaultPlane = AirframeType.Spitfire;
                    planeDef.Position = (SectionSpawn + (SectionRotation * form.planesInFormation[j].localPosition));
                    planeDef.Orientation = (SectionRotation * form.planesInFormation[j].localRotation);
                    planeDef.AIDifficulty = AISystem.AIDifficulty.Medium;
                    planeDef.AIShowTruth = AISystem.AIShowTruth.HideTruth;
                    section.PlaneSlots.Add(planeDef);
                }
            }
            // Integer division drops the odd aircraft, which is added back to the first section
            // below. Mathf.Max keeps at least one section for counts of 0 or 1.
            int luftwaffeSectionCount = Mathf.Max(1, luftwaffeAircraftCount / 2);
            bool extraAircraft = luftwaffeAircraftCount % 2 == 1;
            // Caps the base size at 2, and lets a count of 0 or 1 produce a section of that size.
            int sectionSize = Mathf.Min(2, luftwaffeAircraftCount);
            for (int i = 0; i < luftwaffeSectionCount; i++)
            {
                float rangeOffset = UnityEngine.Random.Range(-150f, 250f);
                float additionalAlt = UnityEngine.Random.Range(-250f, 350f);

                float sideMove = UnityEngine.Random.Range(-150f, 150);

                Vector3 placement = (((i % 2 == 0 ? 1f : -1f) * ((i + 1) / 2) * sideOffset) + sideMove) * Vector3.right +
                    (RAFForwardOffset + rangeOffset) * Vector3.forward;
                placement = Quaternion.AngleAxis(scenarioDirectionAngle + -90f, Vector3.up) * placement;


                Vector3 SectionSpawn = battleToSpawnLocation + placement + (additionalAlt * Vector3.up);
                Quaternion SectionRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-90f, 90f), Vector3.up) * Quaternion.LookRotation(-placement);

                ScenarioSectionDefinition section = new ScenarioSectionDefinition();
                section.Airforce = AirForceType.Luftwaffe;
                section.PlaneSlots = new List<ScenarioAirplaneSlotDefinition>();
                section.SquadronID = SquadronManager.GenerateSquadronID();
                section.IsPlayableInMultiplayer = true;
                section.IsSinglePlayerSection = false;
                section.ControllingPlayerID = 0; //player ID start at 0 and go to 1
                section.OwningPlayerID = 0;
                toRet.Sections.Add(section);

                // The extra aircraft goes to section 0 only when the count is odd and above 1.
                // With 1 aircraft, sectionSize is already 1, so adding one would double it.
                int currentSectionSize = sectionSize;
                if (extraAircraft && luftwaffeAircraftCount > 1 && i == 0) //never assign the odd aicraft in single player mode
                {
                    currentSectionSize++;
                }

                Formation form = PrefabLibrary.Instance().GetFormation(AirForceType.RoyalAirForce, currentSectionSize);
                for (int j = 0; j < form.planesInFormation.Count; j++)
                {
                    ScenarioAirplaneSlotDefinition planeDef = new ScenarioAirplaneSlotDefinition();
                    planeDef.DefaultPlane = AirframeType.Me109;
                    planeDef.Position = (SectionSpawn + (SectionRotation * form.planesInFormation[j].localPosition));
                    planeDef.Orientation = (SectionRotation * form.planesInFormation[j].localRotation);
                    planeDef.AIDifficulty = AISystem.AIDifficulty.Medium;
                    planeDef.AIShowTruth = AISystem.AIShowTruth.HideTruth;
                    section.PlaneSlots.Add(planeDef);
                }
            }

            if (PersistentSingleton<AtmosphericsManager>.Instance != null)
            {
                AtmosphericsManager manager = PersistentSingleton<AtmosphericsManager>.Instance;
                AtmosphericPreset preset = manager.Presets[UnityEngine.Random.Range(0, manager.Presets.Count)];
                toRet.AtmosphericsPresetName = preset.PresetName;
            }

            // Drawn the same way as in the section-count generator, so any int except int.MaxValue
            // is possible.
            toRet.ShipManagerSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

            toRet.ScenarioName = "Random Match";
            return toRet;
        }
    }
}
