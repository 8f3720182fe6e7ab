/*
 * An asset holding an ordered list of missions, each pairing a scenario text asset with
 * availability, completion and play-as data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    [CreateAssetMenu(fileName = "MissionPack", menuName = "Scramble/Scenarios/MissionPack")]
    public class MissionPack : ScriptableObject
    {
        public List<Mission> _missions;
    }

    [System.Serializable]
    public class Mission
    {
        public TextAsset builtInScenario;

        public bool isAvailable;
        public bool hasBeenCompleted;

        public int sectionIndexToPlayAs;

        /// <summary>
        /// Calls FromTextAsset on builtInScenario at every access.
        /// </summary>
        public ScenarioDefinition missionScenario
        {
            get
            {
                return ScenarioDefinition.FromTextAsset(builtInScenario);
            }
        }
    }
}
