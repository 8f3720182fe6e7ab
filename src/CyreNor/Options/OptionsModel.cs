/*
 * Holds the player's video, audio, gameplay and control settings in one scene object and stores
 * each group as JSON under its own PlayerPrefs key. Awake publishes the instance and loads or
 * defaults every group; Start applies video and audio, resets Rewired controller maps on first run
 * or after an application version change, then reloads defaults for any map lacking an action its
 * defined layout contains. All static accessors go through the instance, so they are usable only
 * after Awake; setters save their group at once, and the video and audio setters also apply it.
 */
using UnityEngine;

namespace CyreNor.Options
{
    public class OptionsModel : MonoBehaviour
    {
        #region Model State

        protected static OptionsModel _instance;
        /// <summary>
        /// Null until an OptionsModel has run Awake; each Awake reassigns it, so the most recently
        /// awakened instance is the one static members use.
        /// </summary>
        public static OptionsModel Instance => _instance;

        #endregion

        #region Video Options

        private const string VIDEO_VARIABLE = "Options_Video";

        private VideoOptions _videoOptions;

        #endregion

        #region Audio Options

        private const string AUDIO_VARIABLE = "Options_Audio";

        private AudioOptions _audioOptions;

        #endregion

        #region Gameplay Options

        private const string GAMEPLAY_VARIABLE = "Options_Gameplay";

        private GameplayOptions _gameplayOptions;

        #endregion

        #region Control Options

        private const string CONTROLS_VARIABLE = "Options_Controls";

        private ControlOptions _controlOptions;

        #endregion

        #region Global Settings

        private const bool CLEAR_REWIRED_ON_APPLICATION_UPDATE = true;

        private const string APP_VERSION_VARIABLE = "Last_Played_App_Version";

        private const bool CHECK_REWIRED_ON_APPLICATION_START = true;

        /// <summary>
        /// The four factors pair up as reciprocals: 1.60934 × 0.621371 ≈ 1 and 0.3048 × 3.28084 ≈
        /// 1.
        /// </summary>
        public const float MILES_TO_KM = 1.60934f;
        public const float FEET_TO_M = 0.3048f;
        public const float KM_TO_MILES = 0.621371f;
        public const float M_TO_FEET = 3.28084f;

        #endregion

        #region Initialization

        private void Awake()
        {
            _instance = this;

            // A null result (key absent) and an empty string both fall back to defaults built from
            // the current screen and quality settings.
            var videoJSON = GetVideoOptionsData();
            if (string.IsNullOrEmpty(videoJSON))
            {
                _videoOptions = new VideoOptions
                {
                    screenHeight = Screen.height,
                    screenWidth = Screen.width,
                    fullScreenMode = Screen.fullScreenMode,
                    vSyncCount = QualitySettings.vSyncCount
                };
            }
            else
            {
                // JsonUtility leaves any field missing from the JSON at its default, so a save
                // without vSyncCount would load 0; the check below keeps the current quality
                // setting in that case.
                _videoOptions = JsonUtility.FromJson<VideoOptions>(videoJSON);

                // to fix broken save from old naming convention
                if (!videoJSON.Contains("vSyncCount"))
                {
                    _videoOptions.vSyncCount = QualitySettings.vSyncCount;
                }
            }

            // Audio defaults to full volume (1) when nothing is stored.
            var audioJSON = GetAudioOptionsData();
            if (string.IsNullOrEmpty(audioJSON))
            {
                _audioOptions = new AudioOptions
                {
                    overallVolume = 1f
                };
            }
            else
            {
                _audioOptions = JsonUtility.FromJson<AudioOptions>(audioJSON);
            }

            // With nothing stored, GameplayOptions starts from its own field defaults.
            var gameplayJSON = GetGameplayOptionsData();
            if (string.IsNullOrEmpty(gameplayJSON))
            {
                _gameplayOptions = new GameplayOptions();
            }
            else
            {
                _gameplayOptions = JsonUtility.FromJson<GameplayOptions>(gameplayJSON);
            }

            var controlsJSON = GetControlOptionsData();
            if (string.IsNullOrEmpty(controlsJSON))
            {
                // Default sensitivity 0.5 gives a SensitivityMultiplier of exactly 1.
                _controlOptions = new ControlOptions
                {
                    invertCameraX = false,
                    invertCameraY = false,
                    invertControlX = false,
                    invertControlY = false,
                    joystickSensitivity = 0.5f,
                };
            }
            else
            {
                _controlOptions = JsonUtility.FromJson<ControlOptions>(controlsJSON);
            }
        }

        private void Start()
        {
            // Only video and audio have an apply step here; gameplay and control values are read
            // on demand through the static properties.
            ApplyVideoOptions(_videoOptions);
            ApplyAudioOptions(_audioOptions);

            var currentAppVersion = Application.version;
            // A missing version key (first launch) or a stored version different from
            // Application.version resets the controller maps; the current version is then stored
            // so the reset happens once per version.
            if(PlayerPrefs.HasKey(APP_VERSION_VARIABLE))
            {
                if(currentAppVersion != PlayerPrefs.GetString(APP_VERSION_VARIABLE))
                {
                    RestoreRewiredDefaults();
                }
            }
            else
            {
                RestoreRewiredDefaults();
            }

            PlayerPrefs.SetString(APP_VERSION_VARIABLE, currentAppVersion);

            // Runs after any reset, so it checks the maps as they now stand.
            CheckRewiredForUnassigned();
        }

        #endregion

        #region All-Settings

        private void RestoreRewiredDefaults()
        {
            Debug.Log("OptionsModel :: Application update detected, restoring default controls.");

            // Loads default joystick, keyboard and mouse maps for every Rewired player; these
            // three controller types are the only ones reset.
            var allPlayers = Rewired.ReInput.players.Players;
            for(int i = 0; i < allPlayers.Count; i++)
            {
                var player = allPlayers[i];

                player.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Joystick);
                player.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Keyboard);
                player.controllers.maps.LoadDefaultMaps(Rewired.ControllerType.Mouse);
            }

            // If no UserDataStore_PlayerPrefs exists in the scene, the reset maps are loaded but
            // not saved, and only a log line records it.
            var rewiredUserDataStore = FindObjectOfType<Rewired.Data.UserDataStore_PlayerPrefs>();
            if(rewiredUserDataStore != null)
            {
                Debug.Log("OptionsModel :: Attempting to save rewired settings after restoring defaults.");
                rewiredUserDataStore.Save();
            }
            else
            {
                Debug.Log("OptionsModel :: Could not find Rewired's UserDataStore_PlayerPrefs");
            }
        }

        /// <summary>
        /// For each player's map, looks for an action the map's defined layout contains but the
        /// player's map does not bind, and at the first one reloads defaults for that controller
        /// type and moves on to the next map. The action category is looked up by the map
        /// category's name, so a map with no same-named action category is skipped. The data store
        /// is saved once at the end if any reload happened.
        /// </summary>
        private void CheckRewiredForUnassigned()
        {
            var requireDefaultReload = false;

            var allPlayers = Rewired.ReInput.players.Players;
            for (int pi = 0; pi < allPlayers.Count; pi++)
            {
                var player = allPlayers[pi];

                var allPlayerMaps = player.controllers.maps.GetAllMaps();
                foreach (var map in allPlayerMaps)
                {
                    var conMapCat = Rewired.ReInput.mapping.GetMapCategory(map.categoryId);
                    if(conMapCat == null)
                    {
                        continue;
                    }

                    var mapActCat = Rewired.ReInput.mapping.GetActionCategory(conMapCat.name);
                    if(mapActCat == null)
                    {
                        continue;
                    }

                    var allActions = Rewired.ReInput.mapping.ActionsInCategory(mapActCat.id);
                    foreach (var action in allActions)
                    {
                        var hasMapForAction = false;
                        foreach (var actElementMap in map.AllMaps)
                        {
                            if(actElementMap.actionId == action.id)
                            {
                                hasMapForAction = true;
                                break;
                            }
                        }

                        // Asks the controller map defined for this controller, category and layout
                        // whether it contains the action; actions it lacks are never reported as
                        // unassigned.
                        var actionIsAssignable = Rewired.ReInput.mapping.GetControllerMapInstance(map.controller, map.categoryId, map.layoutId).ContainsAction(action.name);

                        if(!hasMapForAction && actionIsAssignable)
                        {
                            Debug.Log($"OptionsModel :: Could not find an element assigned to action: {action.name}, for map type {map.controllerType.ToString()}, will now restore default controls.");
                            player.controllers.maps.LoadDefaultMaps(map.controllerType);
                            requireDefaultReload = true;
                            break;
                        }
                    }
                }
            }

            if(requireDefaultReload)
            {
                var rewiredUserDataStore = FindObjectOfType<Rewired.Data.UserDataStore_PlayerPrefs>();
                if (rewiredUserDataStore != null)
                {
                    Debug.Log("OptionsModel :: Attempting to save rewired settings after checking for unassigned.");
                    rewiredUserDataStore.Save();
                }
                else
                {
                    Debug.Log("OptionsModel :: Could not find Rewired's UserDataStore_PlayerPrefs");
                }
            }
        }

        #endregion

        #region Video Settings

        private string GetVideoOptionsData()
        {
            if (PlayerPrefs.HasKey(VIDEO_VARIABLE))
            {
                return PlayerPrefs.GetString(VIDEO_VARIABLE);
            }
            return null;
        }

        /// <summary>
        /// Serializes the group, writes it and flushes PlayerPrefs; an empty result is logged and
        /// the stored value left unchanged. The other three Save methods follow the same pattern.
        /// </summary>
        private void SaveVideoOptions()
        {
            var json = JsonUtility.ToJson(_videoOptions);
            if(!string.IsNullOrEmpty(json))
            {
                PlayerPrefs.SetString(VIDEO_VARIABLE, json);
                PlayerPrefs.Save();
            }
            else
            {
                Debug.LogError("OptionsModel :: Writing video data to string produced empty data.");
            }
        }

        private void ApplyVideoOptions(VideoOptions videoOptions)
        {
            // Width, height and mode always go through Screen.SetResolution together, so changing
            // only the mode re-applies the stored size as well.
            Screen.SetResolution(videoOptions.screenWidth, videoOptions.screenHeight, videoOptions.fullScreenMode);
            QualitySettings.vSyncCount = videoOptions.vSyncCount;
        }

        /// <summary>
        /// The options value is read, changed and written back to the field before it is applied
        /// and saved, so the field, the screen and PlayerPrefs end up matching.
        /// </summary>
        public static void SetFullScreenMode(FullScreenMode mode)
        {
            var vo = _instance._videoOptions;
            vo.fullScreenMode = mode;

            _instance._videoOptions = vo;

            _instance.ApplyVideoOptions(vo);
            _instance.SaveVideoOptions();
        }

        /// <summary>
        /// Only width and height are taken from the Resolution; its refresh rate is not stored.
        /// </summary>
        public static void SetResolution(Resolution resolution)
        {
            var vo = _instance._videoOptions;
            vo.screenWidth = resolution.width;
            vo.screenHeight = resolution.height;

            _instance._videoOptions = vo;

            _instance.ApplyVideoOptions(vo);
            _instance.SaveVideoOptions();
        }

        /// <summary>
        /// Sets QualitySettings directly rather than calling ApplyVideoOptions, so toggling vsync
        /// does not re-apply the resolution; enabled stores a count of 1.
        /// </summary>
        public static void SetVSyncEnabled(bool enabled)
        {
            var vo = _instance._videoOptions;
            vo.vSyncCount = enabled ? 1 : 0;
            QualitySettings.vSyncCount = vo.vSyncCount;

            _instance._videoOptions = vo;

            _instance.SaveVideoOptions();
        }

        /// <summary>
        /// True for any positive count, so a loaded value of 2 also reads as enabled.
        /// </summary>
        public static bool VSyncEnabled => _instance._videoOptions.vSyncCount > 0;

        #endregion

        #region Audio Settings

        private string GetAudioOptionsData()
        {
            if (PlayerPrefs.HasKey(AUDIO_VARIABLE))
            {
                return PlayerPrefs.GetString(AUDIO_VARIABLE);
            }
            return null;
        }

        private void SaveAudioOptions()
        {
            var json = JsonUtility.ToJson(_audioOptions);
            if (!string.IsNullOrEmpty(json))
            {
                PlayerPrefs.SetString(AUDIO_VARIABLE, json);
                PlayerPrefs.Save();
            }
            else
            {
                Debug.LogError("OptionsModel :: Writing Audio data to string produced empty data.");
            }
        }

        private void ApplyAudioOptions(AudioOptions audioOptions)
        {
            FmodMasterController.SetMasterVolume(audioOptions.overallVolume);
        }

        public static float OverallVolume => _instance._audioOptions.overallVolume;

        /// <summary>
        /// Pushes the volume to FmodMasterController immediately, then saves.
        /// </summary>
        public static void SetOverallAudioVolume(float volume)
        {
            var ao = _instance._audioOptions;
            ao.overallVolume = volume;

            _instance._audioOptions = ao;

            _instance.ApplyAudioOptions(ao);
            _instance.SaveAudioOptions();
        }

        #endregion

        #region Gameplay Settings

        /// <summary>
        /// Gameplay setters change the stored group and save at once; these values have no apply
        /// step.
        /// </summary>
        public static bool UseMetric
        {
            get { return _instance._gameplayOptions.useMetric; }
            set
            {
                _instance._gameplayOptions.useMetric = value;
                _instance.SaveGameplayOptions();
            }
        }

        public static bool ZeroControlsOnturnStart
        {
            get { return _instance._gameplayOptions.zeroControlsOnTurnStart; }
            set
            {
                _instance._gameplayOptions.zeroControlsOnTurnStart = value;
                _instance.SaveGameplayOptions();
            }
        }

        private string GetGameplayOptionsData()
        {
            if (PlayerPrefs.HasKey(GAMEPLAY_VARIABLE))
            {
                return PlayerPrefs.GetString(GAMEPLAY_VARIABLE);
            }
            return null;
        }

        private void SaveGameplayOptions()
        {
            var json = JsonUtility.ToJson(_gameplayOptions);
            if (!string.IsNullOrEmpty(json))
            {
                PlayerPrefs.SetString(GAMEPLAY_VARIABLE, json);
                PlayerPrefs.Save();
            }
            else
            {
                Debug.LogError("OptionsModel :: Writing Gameplay data to string produced empty data.");
            }
        }

        private void ApplyGameplayOptions(GameplayOptions gameplayOptions)
        {
            
        }

        #endregion

        #region Control Settings
        private string GetControlOptionsData()
        {
            if (PlayerPrefs.HasKey(CONTROLS_VARIABLE))
            {
                return PlayerPrefs.GetString(CONTROLS_VARIABLE);
            }
            return null;
        }

        private void SaveControlOptions()
        {
            var json = JsonUtility.ToJson(_controlOptions);
            if (!string.IsNullOrEmpty(json))
            {
                PlayerPrefs.SetString(CONTROLS_VARIABLE, json);
                PlayerPrefs.Save();
            }
            else
            {
                Debug.LogError("OptionsModel :: Writing Controls data to string produced empty data.");
            }
        }

        private void ApplyControlsOptions(ControlOptions controlOptions)
        {

        }

        /// <summary>
        /// Each control setter saves the whole controls group, so setting several values in a row
        /// writes PlayerPrefs once per value.
        /// </summary>
        public static bool InvertCameraY
        {
            get { return _instance._controlOptions.invertCameraY; }
            set
            {
                _instance._controlOptions.invertCameraY = value;
                _instance.SaveControlOptions();
            }
        }

        public static bool InvertCameraX
        {
            get { return _instance._controlOptions.invertCameraX; }
            set
            {
                _instance._controlOptions.invertCameraX = value;
                _instance.SaveControlOptions();
            }
        }

        public static bool InvertControlY
        {
            get { return _instance._controlOptions.invertControlY; }
            set
            {
                _instance._controlOptions.invertControlY = value;
                _instance.SaveControlOptions();
            }
        }

        public static bool InvertControlX
        {
            get { return _instance._controlOptions.invertControlX; }
            set
            {
                _instance._controlOptions.invertControlX = value;
                _instance.SaveControlOptions();
            }
        }

        public static float JoystickSensitivity
        {
            get { return _instance._controlOptions.joystickSensitivity; }
            set
            {
                _instance._controlOptions.joystickSensitivity = value;
                _instance.SaveControlOptions();
            }
        }

        /// <summary>
        /// Maps sensitivity 0..1 linearly onto 0.25..1.75: 0 gives 0.25, 0.5 gives 1.0, 1 gives
        /// 1.75; Mathf.Lerp clamps, so out-of-range values stop at those ends.
        /// </summary>
        public static float SensitivityMultiplier => Mathf.Lerp(0.25f, 1.75f, JoystickSensitivity);

        #endregion

    }

}
