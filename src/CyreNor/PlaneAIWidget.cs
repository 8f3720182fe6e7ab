/*
 * An editor panel for one spawned aircraft's AI settings: difficulty and truth-display sliders
 * plus a personality dropdown. GrantControl locks selection and loads the panel from the slot's
 * spawned aircraft. The slider listeners added in Awake and the dropdown handler then write each
 * change straight back to that aircraft.
 */
using CyreNor.AISystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyreNor
{
    public class PlaneAIWidget : ScenarioEditorWidget
    {
        [SerializeField]
        private Slider _difficultySlider;
        [SerializeField]
        private Slider _truthSlider;
        [SerializeField]
        private TMP_Dropdown _aiPersonalityDropdown;

        private Aircraft _selectedAircraft;

        public override void GrantControl(MonoBehaviour selectedObject)
        {
            base.GrantControl(selectedObject);
            SelectionTargettingController.SetSelectionLock(true);

            Initialize(selectedObject as ScenarioEditorAircraftSlot);
        }

        public override void RevokeControl()
        {
            base.RevokeControl();
            SelectionTargettingController.SetSelectionLock(false);
        }

        private void Awake()
        {
            // The two listeners stop VeryHard difficulty and ShowTruth from being set together.
            // Setting slider.value, unlike SetValueWithoutNotify, raises onValueChanged, so the
            // pushed slider's own listener also runs and writes the aircraft.
            _difficultySlider.onValueChanged.AddListener(value =>
            {
                // Depends on Initialize having set _selectedAircraft before the user can move a
                // slider.
                _selectedAircraft.DefaultAIDifficulty = (AIDifficulty)value;

                if(_selectedAircraft.DefaultAIDifficulty == AIDifficulty.VeryHard)
                {
                    _truthSlider.value = 0;
                }
            });

            _truthSlider.onValueChanged.AddListener(value =>
            {
                _selectedAircraft.DefaultShowTruthStatus = (AIShowTruth)value;

                if(_selectedAircraft.DefaultShowTruthStatus == AIShowTruth.ShowTruth && _selectedAircraft.DefaultAIDifficulty == AIDifficulty.VeryHard)
                {
                    _difficultySlider.value = 2;
                }
            });
        }

        public void Initialize(ScenarioEditorAircraftSlot slot)
        {
            _selectedAircraft = slot.SpawnedAircraft;

            // Loading without notify keeps the listeners from rewriting the aircraft or applying
            // the VeryHard and ShowTruth rule while the panel fills.
            _difficultySlider.SetValueWithoutNotify((int)_selectedAircraft.DefaultAIDifficulty);
            _truthSlider.SetValueWithoutNotify((int)_selectedAircraft.DefaultShowTruthStatus);

            _aiPersonalityDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> personalityOptions = new List<TMP_Dropdown.OptionData>();

            List<AIPlayerPersonality> allPersonalities = ScrambleEngineManager.AIManager.AllPersonalities;
            int index = 0;
            // If the aircraft's personality is not in the list, index 0 is shown and the aircraft
            // is not changed.
            int selectedIndex = 0;
            foreach (AIPlayerPersonality personality in allPersonalities)
            {
                personalityOptions.Add(new TMP_Dropdown.OptionData(personality.name));

                if (personality == _selectedAircraft.AIPersonality)
                {
                    selectedIndex = index;
                }

                index++;
            }
            // The option order matches AllPersonalities, which HandleAIPersonalityChanged relies
            // on to map a dropdown index back to a personality.
            _aiPersonalityDropdown.AddOptions(personalityOptions);
            _aiPersonalityDropdown.SetValueWithoutNotify(selectedIndex);
        }

        public void HandleAIPersonalityChanged(int index)
        {
            // Make sure value is up to date
            List<AIPlayerPersonality> allPersonalities = ScrambleEngineManager.AIManager.AllPersonalities;
            _selectedAircraft.AIPersonality = allPersonalities[index];
        }
    }
}
