/*
 * Load menu that keeps the replay selected in the widget, previews that replay's starting scenario
 * on the map and enables Load only while a replay is chosen. Load hands the replay to
 * ReplayManager, which starts the match, and then hides the menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class ReplayManagerLoadMenu : MonoBehaviour
    {
        [SerializeField] private ReplayManager _replayManager;
        [SerializeField] private CanvasGroup _omniCanvasGroup;
        [SerializeField] private MultiplayerRoomMap _map;
        [SerializeField] private ReplaySelectionWidget _replaySelectionWidget;
        [SerializeField] private CanvasGroup _selectionWidgetCanvasGroup;
        [SerializeField] private Button _loadButton;

        private ReplayDefinition _selectedReplay;

        private void Awake()
        {
            _replaySelectionWidget.OnReplaySelected += HandleReplaySelectionChanged;
        }

        private void OnEnable()
        {
            _omniCanvasGroup.interactable = true;
            // Each opening starts with an empty map and a disabled Load button, and enabling the
            // widget makes it rebuild its list.
            HandleReplaySelectionChanged(null);
            _loadButton.interactable = false;
            _replaySelectionWidget.gameObject.SetActive(true);
        }

        private void HandleReplaySelectionChanged(ReplayDefinition scenarioDefinition)
        {
            if(scenarioDefinition == null)
            {
                // A null selection from the placeholder option clears the preview.
                _map.DepopulateMap();
                _loadButton.interactable = false;
                return;
            }
            
            _selectedReplay = scenarioDefinition;
            _map.PopulateMapFromScenarioDefinition(_selectedReplay._initialScenarioDefinition);
            _loadButton.interactable = true;
        }

        public void LoadScenario()
        {
            if (_selectedReplay != null)
            {
                // Locks the whole canvas so that no further click reaches it while the match
                // loads.
                _omniCanvasGroup.interactable = false;
                LoadReplay(_selectedReplay);
            }
        }

        private void LoadReplay(ReplayDefinition replayDefinition)
        {
            _replayManager.OnLoadReplaySelected(replayDefinition);
            _replayManager.HideLoadMenu();
        }
    }
}
