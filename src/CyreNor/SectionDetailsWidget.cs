/*
 * An editor panel for one scenario section's settings: its heading, the single-player, multiplayer
 * and drone toggles, drone behaviour and AI personality. GrantControl locks selection and loads
 * the panel from the selected section. Each UI handler writes one change straight back to that
 * section, and turning single-player on goes through the ScenarioEditorManager.
 */
using CyreNor.AISystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class SectionDetailsWidget : ScenarioEditorWidget
    {
        [SerializeField]
        private ScenarioEditorManager _scenarioEditorManager;

        [SerializeField]
        private TextMeshProUGUI _infoText;
        [SerializeField]
        private Toggle _singlePlayerToggle;
        [SerializeField]
        private Toggle _multiPlayerToggle;
        [SerializeField]
        private Toggle _droneToggle;
        [SerializeField]
        private TMP_Dropdown _droneBehaviourDropdown;
        [SerializeField]
        private TMP_Dropdown _aiPersonalityDropdown;

        private ScenarioEditorSection _section;

        public override void GrantControl(MonoBehaviour selectedObject)
        {
            base.GrantControl(selectedObject);
            SelectionTargettingController.SetSelectionLock(true);

            Initialize(selectedObject as ScenarioEditorSection);
        }

        public override void RevokeControl()
        {
            base.RevokeControl();
            SelectionTargettingController.SetSelectionLock(false);
        }

        private void Initialize(ScenarioEditorSection section)
        {
            _section = section;

            // For example, a non-bomber section with ID 4 reads Squadron: 4, with the air force
            // name in brackets on the next line.
            _infoText.text = (section.IsBomberSection ? "Bomber Section: " : "Squadron: ") + section.SectionID + "\n(" + section.AirForceType.ToString() + ")";

            // Bomber sections get every control disabled and their toggles are not loaded, so the
            // toggles keep whatever the last section showed; both dropdowns are still filled.
            if (section.IsBomberSection)
            {
                _singlePlayerToggle.interactable = false;
                _multiPlayerToggle.interactable = false;
                _droneToggle.interactable = false;
                _droneBehaviourDropdown.interactable = false;
                _aiPersonalityDropdown.interactable = false;
            }
            else
            {
                _singlePlayerToggle.interactable = true;
                _multiPlayerToggle.interactable = true;
                _droneToggle.interactable = true;
                _droneBehaviourDropdown.interactable = true;
                _aiPersonalityDropdown.interactable = true;

                // Loaded without notify so that filling the panel does not run the toggle
                // handlers, which would write back to the section or call the manager.
                _singlePlayerToggle.SetIsOnWithoutNotify(section.IsSingleplayerSection);
                _multiPlayerToggle.SetIsOnWithoutNotify(section.PlayableInMultiplayer);
                _droneToggle.SetIsOnWithoutNotify(section.IsDroneSection);
            }

            _droneBehaviourDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> droneOptions = new List<TMP_Dropdown.OptionData>();
            // The options are enum names in Enum.GetValues order, sorted by underlying value.
            // HandleDroneBehaviourChanged parses the chosen text back by name, so the option text
            // must match the names exactly.
            var enumValueArray = System.Enum.GetValues(typeof(DroneFlightType));

            int index = 0;
            int selectedIndex = 0;
            foreach (var item in enumValueArray)
            {
                droneOptions.Add(new TMP_Dropdown.OptionData(item.ToString()));

                if ((DroneFlightType)item == section.DroneBehaviour)
                {
                    selectedIndex = index;
                }

                index++;
            }
            _droneBehaviourDropdown.AddOptions(droneOptions);
            _droneBehaviourDropdown.SetValueWithoutNotify(selectedIndex);

            _aiPersonalityDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> personalityOptions = new List<TMP_Dropdown.OptionData>();

            List<AIPlayerPersonality> allPersonalities = ScrambleEngineManager.AIManager.AllPersonalities;
            index = 0;
            selectedIndex = 0;
            // The option order matches AllPersonalities so HandleAIPersonalityChanged can map a
            // dropdown index back; a personality missing from the list leaves index 0 shown.
            foreach(AIPlayerPersonality personality in allPersonalities)
            {
                personalityOptions.Add(new TMP_Dropdown.OptionData(personality.name));

                if(personality == section.AIPlayerPersonality)
                {
                    selectedIndex = index;
                }

                index++;
            }
            _aiPersonalityDropdown.AddOptions(personalityOptions);
            _aiPersonalityDropdown.SetValueWithoutNotify(selectedIndex);
        }

        public void HandleDroneBehaviourChanged(int index)
        {
            // Reads the option text rather than casting the index, so the mapping holds whatever
            // values the enum members have.
            string selectedOption = _droneBehaviourDropdown.options[index].text;

            object result = System.Enum.Parse(typeof(DroneFlightType), selectedOption);

            _section.DroneBehaviour = (DroneFlightType)result;
        }

        public void HandleAIPersonalityChanged(int index)
        {
            // Make sure value is up to date
            List<AIPlayerPersonality> allPersonalities = ScrambleEngineManager.AIManager.AllPersonalities;
            _section.AIPlayerPersonality = allPersonalities[index];
        }

        public void HandleSinglePlayerToggler(bool isOn)
        {
            // Turning on goes through the manager; turning off clears only this section's flag.
            if (isOn)
            {
                _scenarioEditorManager.SetSectionAsSinglePlayerSection(_section);
            }
            else
            {
                _section.IsSingleplayerSection = false;
            }
        }
        public void HandleMultiPlayerToggler(bool isOn)
        {
            _section.PlayableInMultiplayer = isOn;
        }
        public void HandleDroneToggler(bool isOn)
        {
            _section.IsDroneSection = isOn;
        }
    }
}
