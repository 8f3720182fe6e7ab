/*
 * Exposes scenario data set in the Inspector through static properties backed by a single scene
 * instance. The first ScenarioLibrary to run Awake becomes that instance, and any later one
 * destroys its own GameObject. The file also declares the asset type that holds instant-action
 * randomization settings and the serializable parameter set it stores.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class ScenarioLibrary : MonoBehaviour
    {
        [Header("Data")]
        [SerializeField]
        private List<MissionPack> _singlePlayerPacks;

        [SerializeField]
        private bool _displayBuiltInInSinglePlayer = true;

        [SerializeField]
        private bool _displayUserInSinglePlayer = true;

        [SerializeField]
        private EditorScenarioRandomizationSetting _instantActionSettings;

        private static ScenarioLibrary _instance;
        /// <summary>
        /// These getters read _instance directly, so using them before any ScenarioLibrary has run
        /// Awake throws a null reference exception.
        /// </summary>
        public static List<MissionPack> SinglePlayerPacks => _instance._singlePlayerPacks;
        public static bool DisplayBuiltInInSinglePlayer => _instance._displayBuiltInInSinglePlayer;
        public static bool DisplayUserInSinglePlayer => _instance._displayUserInSinglePlayer;

        public static ScenarioRandomizationParameters InstantActionParameters
        {
            get
            {
                // With an asset assigned, callers get the asset's own parameter object, so any
                // changes they make are shared; without one, each read returns a fresh default
                // set.
                return _instance._instantActionSettings != null
                    ? _instance._instantActionSettings._parameters
                    : new ScenarioRandomizationParameters();
            }
        }

        private void Awake()
        {
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }
    }

    /// <summary>
    /// CreateAssetMenu adds an entry under Unity's Assets &gt; Create menu for making these assets.
    /// </summary>
    [CreateAssetMenu(fileName = "RandomizationSetting", menuName = "Scramble/Scenarios/RandomizationSetting")]
    public class EditorScenarioRandomizationSetting : ScriptableObject
    {
        [SerializeField]
        public ScenarioRandomizationParameters _parameters = new ScenarioRandomizationParameters();
    }

    [System.Serializable]
    public class ScenarioRandomizationParameters
    {
        [SerializeField]
        public int _randomSeed;

        // these will determine the aircraft for each faction
        [SerializeField]
        public int _spitfireCount;

        [SerializeField]
        public int _109Count;
        [SerializeField]
        public int _110Count;
        [SerializeField]
        public int _stukaCount;

        [SerializeField]
        public AirForceType _playerAirForce = AirForceType.Unknown;

        [SerializeField]
        [Range(-1,1)]
        public int _playerAdvantageOption = 0; // left for even, right for advantage, -1 for randomize

        /// <summary>
        /// Range attributes only bound the Inspector slider; values set from code are not clamped.
        /// </summary>
        [SerializeField]
        [Range(-1, 2)]
        public int _cloudOption = -1;

        [SerializeField]
        [Range(-1, 4)]
        public int _timeOption = -1; // dawn, morning, noon, evening, night

        [SerializeField]
        public bool _traitsEnabled;

        [SerializeField]
        public int _playerTraitAdvantage;

        [SerializeField]
        public int _enemyTraitAdvantage;

        [SerializeField]
        [Range(-1, 1800)]
        public int _startHeightOption = -1;
    }
}
