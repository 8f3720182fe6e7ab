/*
 * Drives the random skirmish setup screen. Sliders for player air force, aircraft counts, start
 * height, advantage, clouds and time of day edit a ScenarioRandomizationParameters object, and
 * each change generates a fresh ScenarioDefinition and shows it on the ScenarioMap. Two static
 * parameter sets, one per player air force, hold the settings. The air force slider picks which
 * set every handler reads and writes, so each side keeps its last choices when the screen is
 * reopened. Aircraft count changes are clamped into range, and the corrected values are pushed
 * back into the sliders without firing their listeners. Cloud and time changes edit the current
 * definition's atmospherics name instead of rerolling it, and Start launches whatever definition
 * is on the map.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using CyreNor.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using TMPro;

namespace CyreNor
{
    public class RandomMatchMenu : ScrambleMenuBase
    {
        [Header("Menu Implementation")] 
        [SerializeField] private CanvasGroup _backgroundCanvasGroup;
        [SerializeField] private CanvasGroup _foregroundCanvasGroup;
        
        [Header("Navigation")] 
        [SerializeField] private Selectable _leaveButton;
        [SerializeField] private Selectable _startButton;
        /// <summary>
        /// Supplies the first and last selectables of the slider block, which Start links to the
        /// leave and start buttons.
        /// </summary>
        [SerializeField] private ButtonNavigationAssigner _navigationAssigner; 
        
        [Header("Map")] 
        [SerializeField] private ScenarioMap _scenarioMap;
        
        [Header("New Menu Reference")]
        [SerializeField] private Slider _airforceSlider;
        [SerializeField] private TextMeshProUGUI _airforceLabel;
        /// <summary>
        /// Refreshed after every alignment so their texts match values that were written without
        /// notification.
        /// </summary>
        [SerializeField] private List<SkirmishGeneratorRandomSlider> _randomSliders;

        [Header("RAF Friendly Sliders")] [SerializeField]
        private Slider _friendlySpitfireSlider;

        [Header("Luftwaffe Friendly Sliders")] [SerializeField]
        private Slider _friendly109Slider;

        [Header("RAF Enemy Sliders")] [SerializeField]
        private Slider _enemySpitfireSlider;
        
        [Header("Luftwaffe Enemy Sliders")] [SerializeField]
        private Slider _enemy109Slider;
        [SerializeField] private Slider _enemy110Slider;
        [SerializeField] private Slider _enemyStukaSlider;

        [Header("Spawn Conditions")] 
        [SerializeField] private Slider _startHeightSlider;
        [SerializeField] private Slider _advantageSlider;
        [SerializeField] private TextMeshProUGUI _advantageLabel;

        [Header("Weather Settings")] 
        [SerializeField] private Slider _cloudSettingsSlider;
        [SerializeField] private TextMeshProUGUI _cloudSettingLabel;
        [SerializeField] private Slider _timeSettingsSlider;
        [SerializeField] private TextMeshProUGUI _timeSettingLabel;

        /// <summary>
        /// Static, so these settings outlive the menu object; the RAF set is used when the air
        /// force slider is at or below 0.
        /// </summary>
        private static ScenarioRandomizationParameters _lastRAFParameters = new ScenarioRandomizationParameters {
            _playerAirForce = AirForceType.RoyalAirForce
        };

        private static ScenarioRandomizationParameters _lastLuftwaffeParameters = new ScenarioRandomizationParameters
                                                                             {
                                                                                 _playerAirForce = AirForceType.Luftwaffe
                                                                             };

        /// <summary>
        /// The scenario currently shown on the map and launched by Start; the weather handlers
        /// rename its atmospherics preset in place.
        /// </summary>
        private ScenarioDefinition _currentDefinition;

        /// <summary>
        /// Each access builds a new list, so these groups reflect the serialized slider fields at
        /// the moment they are read.
        /// </summary>
        private List<Slider> _rafFriendlySliders => new(){ _friendlySpitfireSlider };
        private List<Slider> _luftwaffeFriendlySliders => new() { _friendly109Slider };
        private List<Slider> _rafEnemySliders => new(){ _enemySpitfireSlider };
        private List<Slider> _luftwaffeEnemySliders => new(){ _enemy109Slider, _enemy110Slider, _enemyStukaSlider };

        /// <summary>
        /// An air force slider value of 0 or less selects the RAF set, and any value above 0
        /// selects the Luftwaffe set. Every handler goes through this, so switching air force swaps
        /// all remembered settings at once.
        /// </summary>
        private ScenarioRandomizationParameters _currentParameters {
            get {
                return _airforceSlider.value <= 0f ? _lastRAFParameters : _lastLuftwaffeParameters;
            }
        }
        
        /// <summary>
        /// Upper limits per side; the minimum keeps at least one plane on each side.
        /// </summary>
        private const int MAXIMUM_FRIENDLY_PLANES = 6;
        private const int MAXIMUM_ENEMY_PLANES =  6;
        private const int MINIMUM_PLANES = 1;
     

        public override GameObject GetFirstSelectableUIGameObject() {
            return _startButton.gameObject;
        }

        public override GameObject GetCurrentSelectedUIGameObject() {
            return _startButton.gameObject;
        }

        /// <summary>
        /// Raycasts are blocked at once. The background fades over 0.15s after 0.25s and the
        /// foreground over 0.15s after 0.35s, ending at 0.5s. Only then is the panel made
        /// interactable and base.Activate run; for non-mouse input, the start button is also
        /// focused.
        /// </summary>
        public override void Activate(Action OnComplete = null) {
            _foregroundCanvasGroup.blocksRaycasts = true;
            _backgroundCanvasGroup.blocksRaycasts = true;
            _backgroundCanvasGroup.DOFade(1, 0.15f).SetDelay(0.25f);

            _foregroundCanvasGroup.DOFade(1, 0.15f).SetDelay(0.35f).OnComplete(() => {
                base.Activate(OnComplete);
                _foregroundCanvasGroup.interactable = true;
                if (UIFocusManager.IsNotUsingMouse()) {
                    UIFocusManager.SetSelectedUIObject(GetCurrentSelectedUIGameObject());
                }
            });
        }

        /// <summary>
        /// Interaction is cut before any fade so nothing can be pressed while hiding. The
        /// background waits 0.15s, the length of the foreground fade, so the two run back to back
        /// and base.Deactivate follows at 0.3s.
        /// </summary>
        public override void Deactivate(Action OnComplete = null) {
            _foregroundCanvasGroup.blocksRaycasts = false;
            _backgroundCanvasGroup.blocksRaycasts = false;
            _foregroundCanvasGroup.interactable = false;

            _foregroundCanvasGroup.DOFade(0, 0.15f);
            _backgroundCanvasGroup.DOFade(0, 0.15f).SetDelay(0.15f).OnComplete(() => {
                base.Deactivate(OnComplete);
            });
        }

        protected override void Start() {
            base.Start();

            // Starts hidden and inert until Activate fades it in.
            _backgroundCanvasGroup.alpha = 0;
            _foregroundCanvasGroup.alpha = 0;

            _foregroundCanvasGroup.interactable = false;
            _foregroundCanvasGroup.blocksRaycasts = false;
            _backgroundCanvasGroup.blocksRaycasts = false;

            // Navigation is a struct, so each one is copied, edited and assigned back. The chain
            // runs from the leave button, through the slider block top to bottom, to the start
            // button, with links set in both directions.
            var newNavigation = _leaveButton.navigation;
            newNavigation.selectOnDown = _navigationAssigner.GetFirstSelectable();
            _leaveButton.navigation = newNavigation;

            var assignerFirstSelectable = _navigationAssigner.GetFirstSelectable();
            newNavigation = assignerFirstSelectable.navigation;
            newNavigation.selectOnUp = _leaveButton;
            assignerFirstSelectable.navigation = newNavigation;

            var assignerLastSelectable = _navigationAssigner.GetLastSelectable();
            newNavigation = assignerLastSelectable.navigation;
            newNavigation.selectOnDown = _startButton;
            assignerLastSelectable.navigation = newNavigation;
            

            newNavigation = _startButton.navigation;
            newNavigation.selectOnUp = _navigationAssigner.GetLastSelectable();
            _startButton.navigation = newNavigation;
            
            // The float is cast to int, so a fractional slider value is truncated before
            // HandlePlayerAirforceChanged compares it with 0 and 1.
            _airforceSlider.onValueChanged.AddListener(value => {
                HandlePlayerAirforceChanged((int)value);
            });

            // Every aircraft slider gets the ceiling of 6 set here, replacing whatever maximum the
            // inspector holds.
            foreach (var slider in _rafFriendlySliders) {
                slider.maxValue = MAXIMUM_FRIENDLY_PLANES;
            }
            
            foreach (var slider in _rafEnemySliders) {
                slider.maxValue = MAXIMUM_ENEMY_PLANES;
            }
            
            foreach (var slider in _luftwaffeFriendlySliders) {
                slider.maxValue = MAXIMUM_FRIENDLY_PLANES;
            }
            
            foreach (var slider in _luftwaffeEnemySliders) {
                slider.maxValue = MAXIMUM_ENEMY_PLANES;
            }
            
            // Friendly and enemy sliders of the same airframe write the same count field; only one
            // of each pair is shown for a given air force.
            _enemySpitfireSlider.onValueChanged.AddListener(value => {
                HandleAircraftSliderChanged(AirframeType.Spitfire, (int)value);
            });
            
            _friendlySpitfireSlider.onValueChanged.AddListener(value => {
                HandleAircraftSliderChanged(AirframeType.Spitfire, (int)value);
            });
            
            _enemy109Slider.onValueChanged.AddListener(value => {
                HandleAircraftSliderChanged(AirframeType.Me109, (int)value);
            });

            _friendly109Slider.onValueChanged.AddListener(value => {
                HandleAircraftSliderChanged(AirframeType.Me109, (int)value);
            });
            
            _enemy110Slider.onValueChanged.AddListener(value => {
                HandleAircraftSliderChanged(AirframeType.Me110, (int)value);
            });
            
            _enemyStukaSlider.onValueChanged.AddListener(value => {
                HandleAircraftSliderChanged(AirframeType.Stuka, (int)value);
            });

            // Maps the slider onto 0..1800, e.g. value 5 with max 10 gives 900.
            // AlignSlidersToCurrentSettings converts this stored value back into slider units
            // before writing it into the slider.
            _startHeightSlider.onValueChanged.AddListener(value => {
                _currentParameters._startHeightOption =
                    (int) ((value / _startHeightSlider.maxValue) * 1800);
                RerollScenario();
            });
            
            // The slider's value is stored as an integer; its sign alone drives the label,
            // positive for the player and negative for the enemy.
            _advantageSlider.onValueChanged.AddListener(value => {
                _currentParameters._playerAdvantageOption = (int) value;
               AlignAdvantageTextToSlider();
                RerollScenario();

            });
            
            // Updates only the cloud part of the current definition's preset name and respawns it,
            // so aircraft placement is kept. A negative option means random: Random.Range(0, 3)
            // picks 0, 1 or 2 for this rebuild, while the stored option stays negative.
            _cloudSettingsSlider.onValueChanged.AddListener(value => {
                 _currentParameters._cloudOption = (int)value;
                 var cloudIndex = _currentParameters._cloudOption;
                 if (cloudIndex < 0) {
                     cloudIndex = Random.Range(0, 3);
                 }

                 var atmosphericsName = "";
                 switch (cloudIndex) {
                     case 0:
                         atmosphericsName += "Clear-";
                         break;
                     case 1:
                         atmosphericsName += "Cloudy-";
                         break;
                     case 2:
                         atmosphericsName += "Overcast-";
                         break;
                 }

                 // Keeps the time-of-day part of the existing name: with cloud index 1 and preset
                 // Clear-Dusk, the result is Cloudy-Dusk.
                 if (_currentDefinition.AtmosphericsPresetName.Contains("Dawn")) {
                     atmosphericsName += "Dawn";
                 }
                 else if (_currentDefinition.AtmosphericsPresetName.Contains("Dusk")) {
                     atmosphericsName += "Dusk";
                 }
                 else if (_currentDefinition.AtmosphericsPresetName.Contains("Morning")) {
                     atmosphericsName += "Morning";
                 }
                 else if (_currentDefinition.AtmosphericsPresetName.Contains("Afternoon")) {
                     atmosphericsName += "Afternoon";
                 }
                 else if (_currentDefinition.AtmosphericsPresetName.Contains("Noon")) {
                     atmosphericsName += "Noon";
                 }

                 _currentDefinition.AtmosphericsPresetName = atmosphericsName;
                 AlignWeatherTextWithSliders();
                 _scenarioMap.SpawnScenarioInMap(_currentDefinition);
            });
            
            // Mirrors the cloud handler: the cloud prefix is kept and the time suffix replaced. A
            // negative option picks one of the five times via Random.Range(0, 5), which returns 0
            // through 4.
            _timeSettingsSlider.onValueChanged.AddListener(value => {
               _currentParameters._timeOption = (int)value;
               var timeIndex = _currentParameters._timeOption;
               if (timeIndex < 0) {
                   timeIndex = Random.Range(0, 5);
               }

               var atmosphericsName = "";
               if (_currentDefinition.AtmosphericsPresetName.Contains("Clear")) {
                   atmosphericsName += "Clear-";
               }              
               else if (_currentDefinition.AtmosphericsPresetName.Contains("Cloudy")) {
                   atmosphericsName += "Cloudy-";
               }
               else if (_currentDefinition.AtmosphericsPresetName.Contains("Overcast")) {
                   atmosphericsName += "Overcast-";
               }

               // Example: option 4 with preset Overcast-Noon gives Overcast-Dusk.
               switch (timeIndex) {
                   case 0:
                       atmosphericsName += "Dawn";
                       break;
                   case 1:
                       atmosphericsName += "Morning";
                       break;
                   case 2:
                       atmosphericsName += "Noon";
                       break;
                   case 3:
                       atmosphericsName += "Afternoon";
                       break;
                   case 4:
                       atmosphericsName += "Dusk";
                       break;
               }
               _currentDefinition.AtmosphericsPresetName = atmosphericsName;

               AlignWeatherTextWithSliders();
               _scenarioMap.SpawnScenarioInMap(_currentDefinition);
            });
        }

        /// <summary>
        /// Runs on every enable, and before Start on the first one. Slider visibility, clamped
        /// counts and the map therefore match the selected air force each time the screen opens.
        /// This also builds the first definition that the weather handlers edit.
        /// </summary>
        private void OnEnable() {
            HandlePlayerAirforceChanged((int)_airforceSlider.value);
        }

        /// <summary>
        /// Shows the slider groups for the chosen side. A value of 0 shows the Spitfire as friendly
        /// and the 109, 110 and Stuka as enemies; 1 shows the 109 as friendly and the Spitfire as
        /// enemy. Counts are then clamped and written back into the sliders, navigation is rebuilt
        /// for the newly visible sliders, and a new scenario is generated.
        /// </summary>
        private void HandlePlayerAirforceChanged(int sliderValue) {
            foreach (var slider in _rafFriendlySliders) {
                slider.gameObject.SetActive(sliderValue <= 0);
            }
            
            foreach (var slider in _luftwaffeEnemySliders) {
                slider.gameObject.SetActive(sliderValue <= 0);
            }

            foreach (var slider in _rafEnemySliders) {
                slider.gameObject.SetActive(sliderValue >= 1);
            }
            
            foreach (var slider in _luftwaffeFriendlySliders) {
                slider.gameObject.SetActive(sliderValue >= 1);
            }
            
            // Both maxima are 6 with the present constants; the air force decides which limit each
            // side gets.
            var rafMaximum = sliderValue == 0 ? MAXIMUM_FRIENDLY_PLANES : MAXIMUM_ENEMY_PLANES;
            var luftwaffeMax = sliderValue == 1 ? MAXIMUM_FRIENDLY_PLANES : MAXIMUM_ENEMY_PLANES;
            ValidateRAFCounts(AirframeType.Spitfire, rafMaximum);
            ValidateLuftwaffeCounts(AirframeType.Me110, luftwaffeMax);

            AlignSlidersToCurrentSettings();
            _navigationAssigner.ConfigureNavigation();
            RerollScenario();
        }
        
        /// <summary>
        /// Stores the new count in the selected parameter set, clamps both sides, writes any
        /// correction back to the sliders and rerolls.
        /// </summary>
        private void HandleAircraftSliderChanged(AirframeType airframeType, int count) {
            switch (airframeType) {
                case AirframeType.Me109:
                    _currentParameters._109Count = count;
                    break;
                case AirframeType.Me110:
                    _currentParameters._110Count = count;
                    break;
                case AirframeType.Spitfire:
                    _currentParameters._spitfireCount = count;
                    break;
                case AirframeType.Stuka:
                    _currentParameters._stukaCount = count;
                    break;
    
            }
            
            var rafMaximum = (int)_currentParameters._playerAirForce == 0 ? MAXIMUM_FRIENDLY_PLANES : MAXIMUM_ENEMY_PLANES;
            var luftwaffeMax = _currentParameters._playerAirForce == AirForceType.Luftwaffe? MAXIMUM_FRIENDLY_PLANES : MAXIMUM_ENEMY_PLANES;
            ValidateRAFCounts(airframeType, rafMaximum);
            ValidateLuftwaffeCounts(airframeType, luftwaffeMax);
            AlignSlidersToCurrentSettings();
            RerollScenario();
        }

        /// <summary>
        /// Clamps the Spitfire count into 1..maximum, one step per recursive call: a count of 0
        /// becomes 1, and 8 with a maximum of 6 becomes 7, then 6.
        /// </summary>
        private void ValidateRAFCounts(AirframeType updatedType, int maximum) {
            int totalCount = 0;
            totalCount += _currentParameters._spitfireCount;
            if (totalCount > maximum) {
                _currentParameters._spitfireCount--;
                ValidateRAFCounts(updatedType, maximum);
            }
            else if (totalCount < MINIMUM_PLANES) {
                _currentParameters._spitfireCount++;
                ValidateRAFCounts(updatedType, maximum);
            }
        }
        
        /// <summary>
        /// Clamps the combined 109, 110 and Stuka count into 1..maximum, one plane per recursive
        /// call.
        /// </summary>
        private void ValidateLuftwaffeCounts(AirframeType updatedType, int maximum) {
            int totalCount = 0;
            totalCount += _currentParameters._109Count;
            totalCount += _currentParameters._110Count;
            totalCount += _currentParameters._stukaCount;
            if (totalCount > maximum) {
                // When over the limit, a type other than the one just changed is trimmed first, so
                // the user's edit stands; the changed type is reduced only when the others are at
                // zero. Example: with 109 = 3 and 110 = 3, raising the Stuka to 2 gives 8 of 6.
                // The 110 drops to 2, then to 1, leaving 3, 1 and 2.
                switch (updatedType) {
                    case AirframeType.Me109:
                        if (_currentParameters._110Count > 0) {
                            _currentParameters._110Count -= 1;
                        }
                        else if (_currentParameters._stukaCount > 0) {
                            _currentParameters._stukaCount -= 1;
                        }
                        else {
                            _currentParameters._109Count -= 1;
                        }
                        break;
                    case AirframeType.Me110:
                        if (_currentParameters._109Count > 0) {
                            _currentParameters._109Count -= 1;
                        }
                        else if (_currentParameters._stukaCount > 0) {
                            _currentParameters._stukaCount -= 1;
                        }
                        else {
                            _currentParameters._110Count -= 1;
                        }
                        break;
                    case AirframeType.Stuka:
                        if (_currentParameters._110Count > 0) {
                            _currentParameters._110Count -= 1;
                        }
                        else if(_currentParameters._109Count > 0) {
                            _currentParameters._109Count -= 1;
                        }
                        else {
                            _currentParameters._stukaCount -= 1;
                        }
                        break;
                }
                ValidateLuftwaffeCounts(updatedType, maximum);

            }
            else if (totalCount < MINIMUM_PLANES) {
                // Under the minimum, a plane is added. Setting the 109 to 0 with none of the
                // others leaves the 110 at 1; the other cases add a 109.
                switch (updatedType) {
                    case AirframeType.Me109:
                        _currentParameters._110Count++;
                        break;
                    case AirframeType.Me110:
                        _currentParameters._109Count++;
                        break;
                    case AirframeType.Stuka:
                        _currentParameters._109Count++;
                        break;
                    default:
                        _currentParameters._109Count++;
                        break;
                }
                ValidateLuftwaffeCounts(updatedType, maximum);
            }
        }

        /// <summary>
        /// Writes the selected parameter set into every slider and label. SetValueWithoutNotify
        /// keeps the listeners, and so further clamping and rerolls, from firing again.
        /// </summary>
        private void AlignSlidersToCurrentSettings() {
            // The slider and label follow the parameter set's own air force, not the slider's raw
            // value.
            _airforceSlider.SetValueWithoutNotify((int)_currentParameters._playerAirForce == 0 ? 0 : 1);
            _airforceLabel.text = (int) _currentParameters._playerAirForce == 0 ? "Royal Air Force" : "Luftwaffe";
            
            _friendlySpitfireSlider.SetValueWithoutNotify(_currentParameters._spitfireCount);
            // Both Spitfire sliders and both 109 sliders mirror one count, whichever of each pair
            // is visible.
            _enemySpitfireSlider.SetValueWithoutNotify(_currentParameters._spitfireCount);
            
            _friendly109Slider.SetValueWithoutNotify(_currentParameters._109Count);
            _enemy109Slider.SetValueWithoutNotify(_currentParameters._109Count);
            _enemy110Slider.SetValueWithoutNotify(_currentParameters._110Count);
            _enemyStukaSlider.SetValueWithoutNotify(_currentParameters._stukaCount);
            
            // Example: a stored 900 with a slider maximum of 10 puts the slider at 5.
            _startHeightSlider.SetValueWithoutNotify(
                (_currentParameters._startHeightOption / 1800f) * _startHeightSlider.maxValue);
            _advantageSlider.SetValueWithoutNotify(_currentParameters._playerAdvantageOption);
            AlignAdvantageTextToSlider();

            _cloudSettingsSlider.SetValueWithoutNotify(_currentParameters._cloudOption);
            _timeSettingsSlider.SetValueWithoutNotify(_currentParameters._timeOption);
            AlignWeatherTextWithSliders();

            foreach (var slider in _randomSliders) {
                slider.RefreshText();
            }
        }

        private void AlignAdvantageTextToSlider() {
            if (_advantageSlider.value > 0) {
                _advantageLabel.text = "Player Advantage";
            }
            else if (_advantageSlider.value < 0) {
                _advantageLabel.text = "Enemy Advantage";
            }
            else {
                _advantageLabel.text = "Neutral";
            }
        }

        /// <summary>
        /// Each switch takes the first arm that matches, so the value falls into a band: -1 gives
        /// Random and 1.5 gives Cloudy. Cloud values from 3 up and time values from 5 up match no
        /// arm and leave the label as it was.
        /// </summary>
        private void AlignWeatherTextWithSliders() {
            switch (_cloudSettingsSlider.value) {
                case < 0:
                    _cloudSettingLabel.text = "Random";
                    break;
                case < 1:
                    _cloudSettingLabel.text = "Clear";
                    break;
                case < 2:
                    _cloudSettingLabel.text = "Cloudy";
                    break;
                case < 3:
                    _cloudSettingLabel.text = "Overcast";
                    break;
            }

            switch (_timeSettingsSlider.value) {
                case < 0:
                    _timeSettingLabel.text = "Random";
                    break;
                case < 1:
                    _timeSettingLabel.text = "Dawn";
                    break;
                case < 2:
                    _timeSettingLabel.text = "Morning";
                    break;
                case < 3:
                    _timeSettingLabel.text = "Noon";
                    break;
                case < 4:
                    _timeSettingLabel.text = "Afternoon";
                    break;
                case < 5:
                    _timeSettingLabel.text = "Dusk";
                    break;

            }
        }

        /// <summary>
        /// Every assignment to .value fires that slider's listener, so each line clamps or edits
        /// and rerolls on its own. The air force is set first, so the aircraft sliders randomized
        /// below belong to the newly selected side.
        /// </summary>
        public void HandleRandomizeAllButton() {
            _airforceSlider.value = Random.Range(0f, 1f);
            _timeSettingsSlider.value = Random.Range(_timeSettingsSlider.minValue,
                _timeSettingsSlider.maxValue);
            _cloudSettingsSlider.value = Random.Range(_cloudSettingsSlider.minValue,
                _cloudSettingsSlider.maxValue);

            _advantageSlider.value = Random.Range(_advantageSlider.minValue, _advantageSlider.maxValue);

            _startHeightSlider.value = Random.Range(_startHeightSlider.minValue, _startHeightSlider.maxValue);
            
            // Checks the selected parameter set's air force, which follows the air force slider
            // value assigned above.
            if ((int) _currentParameters._playerAirForce == 0) {
                _friendlySpitfireSlider.value = Random.Range(_friendlySpitfireSlider.minValue, _friendlySpitfireSlider.maxValue);

                _enemyStukaSlider.value = Random.Range(_enemyStukaSlider.minValue, _enemyStukaSlider.maxValue);
                _enemy110Slider.value = Random.Range(_enemy110Slider.minValue, _enemy110Slider.maxValue);
                _enemy109Slider.value = Random.Range(_enemy109Slider.minValue, _enemy109Slider.maxValue);

            }
            else {
                _friendly109Slider.value = Random.Range(_friendly109Slider.minValue, _friendly109Slider.maxValue);
                _enemySpitfireSlider.value = Random.Range(_enemySpitfireSlider.minValue, _enemySpitfireSlider.maxValue);
            }
        }

        /// <summary>
        /// Generates a fresh definition from the unchanged parameters and respawns the map.
        /// </summary>
        public void HandleRandomizeWithCurrentButton() {
            RerollScenario();
        }

        private void RerollScenario() {
            _currentDefinition = ScenarioDefinition.GenerateRandomScenario(_currentParameters);
            _scenarioMap.SpawnScenarioInMap(_currentDefinition);
        }

        /// <summary>
        /// Launches the definition currently shown on the map, including any weather edits made to
        /// it in place.
        /// </summary>
        public void HandleStartButton() {
            ScrambleEngineManager.LoadMatch(_currentDefinition);
        }

        /// <summary>
        /// A first back press moves focus to the leave button; a second press, made while that
        /// button is selected, returns to the main menu.
        /// </summary>
        protected override void HandleBackButton() {
            base.HandleBackButton();
            if (UIFocusManager.SelectedObject == _leaveButton.gameObject) {
                Call_MainMenu();
            }
            else {
                UIFocusManager.SetSelectedUIObject(_leaveButton.gameObject);
            }
        }
    }
}
