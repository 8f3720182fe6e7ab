/*
 * Binds two override toggles and two sliders to the AIManager's difficulty and truth override
 * flags and settings. Each toggle also switches whether its slider's CanvasGroup is interactable.
 * OnEnable copies the manager's current state into the controls. Whenever both overrides are on
 * and the overridden difficulty is VeryHard, the truth slider is forced to 0.
 */
using CyreNor.AISystem;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor {
    /// <summary>
    /// Allows the player to enable overrides for the AI Manager's difficulty and truth settings
    /// </summary>
    public class AIOptionsWidget : MonoBehaviour {

        [SerializeField] private Toggle _difficultyOverrideToggle;
        [SerializeField] private Slider _difficultySlider;
        [SerializeField] private CanvasGroup _difficultySliderGroup;
        [SerializeField] private Toggle _truthOverrideToggle;
        [SerializeField] private Slider _truthSlider;
        [SerializeField] private CanvasGroup _truthSliderGroup;
        /// <summary>
        /// This is evaluated on every access, so it reads whatever ScrambleEngineManager.AIManager
        /// returns at that moment.
        /// </summary>
        private AIManager _aiManager => ScrambleEngineManager.AIManager;

        private void Awake() {
            _difficultyOverrideToggle.onValueChanged.AddListener((toggle) => {
                if (toggle) {
                    _difficultySliderGroup.interactable = true;
                    _aiManager.DifficultyOverriden = true;
                    
                    if (_aiManager.TruthOverriden && _aiManager.OverridenDifficultySetting == AIDifficulty.VeryHard) {
                        // This assigns value rather than calling SetValueWithoutNotify, so the
                        // truth slider listener below runs when the value changes and stores truth
                        // setting 0 in the manager.
                        _truthSlider.value = 0;
                    }
                } else {
                    _difficultySliderGroup.interactable = false;
                    ScrambleEngineManager.AIManager.DifficultyOverriden = false;
                }
            });

            _difficultySlider.onValueChanged.AddListener((value) => {
                // The float slider value is cast straight to the enum. For example, 2 becomes the
                // AIDifficulty member whose underlying value is 2.
                ScrambleEngineManager.AIManager.OverridenDifficultySetting = (AIDifficulty)value;
                
                if (_aiManager.TruthOverriden && _aiManager.OverridenDifficultySetting == AIDifficulty.VeryHard) {
                    _truthSlider.value = 0;
                }
            });

            _truthOverrideToggle.onValueChanged.AddListener((toggle) => {
                if (toggle) {
                    _truthSliderGroup.interactable = true;
                    ScrambleEngineManager.AIManager.TruthOverriden = true;
                    
                    // This is the same VeryHard rule as the difficulty handlers, checked from the
                    // truth side, so enabling either override can trigger the reset.
                    if (_aiManager.DifficultyOverriden && _aiManager.OverridenDifficultySetting == AIDifficulty.VeryHard) {
                        _truthSlider.value = 0;
                    }
                } else {
                    _truthSliderGroup.interactable = false;
                    ScrambleEngineManager.AIManager.TruthOverriden = false;
                }
            });

            _truthSlider.onValueChanged.AddListener((value) => {
                ScrambleEngineManager.AIManager.OverridenTruthSetting = (AIShowTruth)value;
            });
        }

        /// <summary>
        /// The WithoutNotify setters update the controls without running the listeners from Awake,
        /// so opening the panel never writes values back or applies the VeryHard reset.
        /// </summary>
        private void OnEnable() {
            _difficultyOverrideToggle.SetIsOnWithoutNotify(_aiManager.DifficultyOverriden);
            _difficultySliderGroup.interactable = _aiManager.DifficultyOverriden;
            // Enums are cast to int to position the sliders, which is the reverse of the
            // listeners' float-to-enum cast.
            _difficultySlider.SetValueWithoutNotify((int) _aiManager.OverridenDifficultySetting);

            _truthOverrideToggle.SetIsOnWithoutNotify(_aiManager.TruthOverriden);
            _truthSliderGroup.interactable = _aiManager.TruthOverriden;
            _truthSlider.SetValueWithoutNotify((int) _aiManager.OverridenTruthSetting);
        }
    }
}
