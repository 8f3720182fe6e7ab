/*
 * An inspector-driven tool that saves the visible scenario and each aircraft's physics state, then
 * compares the live state against those saved copies and logs whether they match. Update treats
 * three serialized flags as one-shot buttons that run an action and clear themselves. Scenario
 * comparison rebuilds a ScenarioDefinition from the simulation states and checks section and slot
 * counts, positions and orientations. Physics comparison reads a JSON log from persistent storage
 * and compares it, plane by plane, with the current planes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{ 
    public class ReplayComparer : MonoBehaviour
    {
        [SerializeField]
        private ReplayManager _replayManager;

        [SerializeField]
        private bool compareScenarios;
        [SerializeField]
        private bool comparePhysicsStates;
        [SerializeField]
        private bool saveCurrentStates;
        [SerializeField]
        private ScenarioDefinition _comparingScenarioDef;

        private void Update()
        {
            // Each flag is cleared after its action, so ticking it in the inspector runs the
            // action once.
            if(compareScenarios)
            {
                CompareScenarioDef();
                compareScenarios = false;
            }
            if (comparePhysicsStates)
            {
                ComparePhysicsStates();
                comparePhysicsStates = false;
            }
            if(saveCurrentStates)
            {
                SaveVisibleScenarioDef();
                WritePhysicsStatesToFile();
                saveCurrentStates = false;
            }
        }

        public void CompareScenarioDef()
        {
            // The live scenario is renamed and kept in the serialized _comparingScenarioDef field,
            // while the saved one is read from CompareScenario.txt.
            ScenarioDefinition scenarioFromState = ScenarioDefinition.ScenarioDefFromSimStates();
            scenarioFromState.ScenarioName = "CompareScenario";
            _comparingScenarioDef = scenarioFromState;

            ScenarioDefinition scenarioFromFile = ScenarioDefinition.ReadScenarioDefinitionFromFile(false, "CompareScenario.txt");

            bool slotsReconciled = CompareScenarioSlots(scenarioFromState, scenarioFromFile);

            if(slotsReconciled)
            {
                Debug.LogError("woohoo scenarios are the same");
            }
            else
            {
                Debug.LogError("womp womp scenarios are different");
            }
        }

        public void WritePhysicsStatesToFile()
        {
            PhysicsStatesLog statesLog = GetPhysicsStatesLogFromAirspace();
            string fileName = "PhysicsStatesLog";
            // JsonUtility cannot serialize a bare List at the top level, so the list is wrapped in
            // PhysicsStatesLog; passing false to StreamWriter overwrites any earlier file.
            string jsonString = JsonUtility.ToJson(statesLog, true);

            // The full path is persistentDataPath followed by /Replays/User/PhysicsStatesLog.txt,
            // the same file that ComparePhysicsStates reads.
            string directoryPath = Application.persistentDataPath + "/Replays/User/"; ;
            if (!System.IO.Directory.Exists(directoryPath))
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }

            System.IO.StreamWriter writer = new System.IO.StreamWriter(directoryPath + fileName + ".txt", false);
            writer.Write(jsonString);
            writer.Close();
        }

        private static PhysicsStatesLog GetPhysicsStatesLogFromAirspace()
        {
            List<AircraftPhysicsStates> physicsStates = new List<AircraftPhysicsStates>();
            // Counts AllPlanes but fetches each plane by ID, so it relies on plane IDs running
            // from 0 to the plane count minus one.
            for (int i = 0; i < Airspace.AllPlanes().Count; i++)
            {
                physicsStates.Add(Airspace.GetPlaneByID(i)._simStates.PhysicsStates);
            }

            return new PhysicsStatesLog()
            {
                physicsStates = physicsStates
            };
        }

        public void ComparePhysicsStates()
        {
            string filePath = Application.persistentDataPath + "/Replays/User/PhysicsStatesLog.txt";

            PhysicsStatesLog existingStates = new PhysicsStatesLog();
            // If the log file is missing, the method logs an error and returns without comparing
            // anything.
            if (System.IO.File.Exists(filePath))
            {
                System.IO.StreamReader reader = new System.IO.StreamReader(filePath);
                string jsonString = reader.ReadToEnd();
                reader.Close();

                existingStates = JsonUtility.FromJson<PhysicsStatesLog>(jsonString);
            }
            else
            {
                Debug.LogError("Error reading log from file");
                return;
            }

            PhysicsStatesLog loadedStates = GetPhysicsStatesLogFromAirspace();
            // Entries are paired by index, so different plane counts end the check before any
            // per-plane comparison.
            if (loadedStates.physicsStates.Count != existingStates.physicsStates.Count)
            {
                Debug.LogError("Discrepancy in states count");
                return;
            }

            for(int i = 0; i < loadedStates.physicsStates.Count; i++)
            {
                // Uses the Equals of AircraftPhysicsStates and logs one line per plane, whatever
                // the result.
                if (!loadedStates.physicsStates[i].Equals(existingStates.physicsStates[i]))
                {
                    Debug.LogError("Physics state " + i + " is UNEQUAL");
                }
                else
                {
                    Debug.LogError("Physics state " + i + " is EQUAL");
                }
            }
        }

        public void SaveVisibleScenarioDef()
        {
            ScenarioDefinition scenarioFromState = ScenarioDefinition.ScenarioDefFromSimStates();
            // Uses the same name, CompareScenario, that CompareScenarioDef gives the live
            // scenario.
            scenarioFromState.ScenarioName = "CompareScenario";

            ScenarioDefinition.WriteScenarioDefinitionToUserStorage(scenarioFromState);
        }

        private bool CompareScenarioSlots(ScenarioDefinition scenario1, ScenarioDefinition scenario2)
        {
            bool slotsReconciled = true;

            // When the section or slot counts differ, only the sections and slots both scenarios
            // share are compared.
            if(scenario1.Sections.Count != scenario2.Sections.Count)
            {
                slotsReconciled = false;
                Debug.LogError("section count difference");
            }

            for(int i = 0; i < Mathf.Min(scenario1.Sections.Count, scenario2.Sections.Count); i++)
            {
                if(scenario1.Sections[i].PlaneSlots.Count != scenario2.Sections[i].PlaneSlots.Count)
                {
                    slotsReconciled = false;
                }
                // Example: sections with 3 and 2 slots are marked unequal because of the count,
                // and only slots 0 and 1 are compared.
                for(int j = 0; j < Mathf.Min(scenario1.Sections[i].PlaneSlots.Count, scenario2.Sections[i].PlaneSlots.Count); j++)
                {
                    if(scenario1.Sections[i].PlaneSlots[j].Position != scenario2.Sections[i].PlaneSlots[j].Position)
                    {
                        slotsReconciled = false;
                    }
                    if(!CompareQuaternions(scenario1.Sections[i].PlaneSlots[j].Orientation, scenario2.Sections[i].PlaneSlots[j].Orientation))
                    {
                        slotsReconciled= false;
                    }
                }
            }

            return slotsReconciled;
        }

        public bool CompareQuaternions(Quaternion a, Quaternion b)
        {
            // Components must match exactly, so any nonzero difference makes the quaternions
            // unequal. q and -q give the same rotation but still count as different.
            if (a.x - b.x != 0 || a.y - b.y != 0 || a.z - b.z != 0 || a.w - b.w != 0)
            {
                return false;
            }

            return true;
        }

        [System.Serializable]
        private class PhysicsStatesLog
        {
            public List<AircraftPhysicsStates> physicsStates;
        }
    }
}
