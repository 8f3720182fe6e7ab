/*
 * Lets the user pick a saved scenario, preview it on a map and load it into the editor. Selections
 * from the widget arrive through the handler subscribed in Awake, which fills or clears the map
 * and enables or disables the load button. LoadScenario then locks the canvas group, hands the
 * scenario to the editor manager and asks the editor UI to hide this menu.
 */
using CyreNor;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class ScenarioEditorLoadMenu : MonoBehaviour
    {
        [SerializeField]
        private ScenarioEditorManager _scenarioEditorManager;

        [SerializeField]
        private ScenarioEditorUI _scenarioEditorUI;

        [SerializeField]
        private CanvasGroup _omniCanvasGroup;

        [SerializeField]
        private MultiplayerRoomMap _map;

        [SerializeField]
        private ScenarioSelectionWidget _scenarioSelectionWidget;

        [SerializeField]
        private CanvasGroup _selectionWidgetCanvasGroup;

        [SerializeField]
        private Button _loadButton;

        private ScenarioDefinition _selectedScenario;

        private void Awake()
        {
            _scenarioSelectionWidget.OnScenarioSelected += HandleScenarioSelectionChanged;
        }

        /// <summary>
        /// Each time the menu opens, interaction is restored and the map and load button are reset
        /// to the no-selection state, so an earlier preview is not left on the map.
        /// </summary>
        private void OnEnable()
        {
            _omniCanvasGroup.interactable = true;
            HandleScenarioSelectionChanged(null);
            _loadButton.interactable = false;
            _scenarioSelectionWidget.gameObject.SetActive(true);
        }

        private void HandleScenarioSelectionChanged(ScenarioDefinition scenarioDefinition)
        {
            if (scenarioDefinition == null)
            {
                _map.DepopulateMap();
                _loadButton.interactable = false;
                return;
            }

            _selectedScenario = scenarioDefinition;
            _map.PopulateMapFromScenarioDefinition(_selectedScenario);
            _loadButton.interactable = true;
        }


        public void LoadScenario()
        {
            // Interaction is turned off first, which blocks further clicks on the canvas group
            // while the load runs.
            if (_selectedScenario != null)
            {
                _omniCanvasGroup.interactable = false;
                LoadScenario(_selectedScenario);
            }
        }

        private void LoadScenario(ScenarioDefinition scenarioDefinition)
        {
            _scenarioEditorManager.LoadScenario(scenarioDefinition);
            _scenarioEditorUI.HandleHideFullScreenMenu(gameObject);
        }
    }
}
