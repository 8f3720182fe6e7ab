/*
 * A serializable record of a replay: its metadata, the starting scenario, and each aircraft's
 * control inputs per turn, keyed first by airspace ID and then by turn number.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public class ReplayDefinition
    {
        public ReplayMetadata Metadata;

        [SerializeField]
        public ScenarioDefinition _initialScenarioDefinition;
        // Dictionary of AirspaceID keys with a dictionary of Turns recorded for every airspace 
        [SerializeField]
        private ReplayDictionary _controlsHistory = new ReplayDictionary();

        public ControlInputs GetControlsForAircraftInTurn(int airspaceID, int turn)
        {
            // Indexes both levels directly, with no check for a missing airspace ID or turn.
            return _controlsHistory[airspaceID][turn];
        }

        public int TotalRecordedTurns
        {
            get
            {
                // Counts the turns of whichever history Values yields first, assuming every
                // aircraft recorded the same turns; if no aircraft were recorded, the [0] index
                // throws.
                return new List<ControlsHistory>(_controlsHistory.Values)[0].Keys.Count;
            }
        }

        public void RecordControls(int airspaceID, int turn, ControlInputs controlInputCommands)
        {
            if (!_controlsHistory.ContainsKey(airspaceID))
            {
                _controlsHistory.Add(airspaceID, new ControlsHistory());
            }
            // Also covers a key that is present but holds a null history.
            if (_controlsHistory[airspaceID] == null)
            {
                _controlsHistory[airspaceID] = new ControlsHistory();
            }

            _controlsHistory[airspaceID].Add(turn, controlInputCommands);
        }

        public void SetInitialScenario(ScenarioDefinition scenario)
        {
            _initialScenarioDefinition = scenario;
            // Requires Metadata to be set; for example, a scenario named Dogfight gives the replay
            // name Dogfight_replay.
            Metadata.ReplayName = scenario.ScenarioName + "_replay";
        }
    }

    [Serializable]
    public class ReplayDictionary : SerializableDictionary<int, ControlsHistory> { }

    [Serializable]
    public class ControlsHistory : SerializableDictionary<int, ControlInputs> { }
}
