/*
 * Fills a dropdown with every replay read from disk each time the widget is enabled, with a
 * placeholder option at index 0. It reports the replay matching the chosen option through
 * OnReplaySelected, or null for the placeholder.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class ReplaySelectionWidget : MonoBehaviour
    {
        [Header("Widget Components")]
        [SerializeField] private TMP_Dropdown _mapPanelScenarioSelectDropdown;

        private List<ReplayDefinition> _replayList = new List<ReplayDefinition>();

        private List<Button> _allButtons = new List<Button>();

        public Action<ReplayDefinition> OnReplaySelected;

        private void Awake()
        {
            _mapPanelScenarioSelectDropdown.onValueChanged.AddListener(HandleScenarioDropDownValueChanged);
        }

        private void OnEnable()
        {
            PopulateWithReplays();
        }

        private void PopulateWithReplays()
        {
            PopulateScenarioList(ReplayManager.GetAllReplays());
        }

        private void PopulateScenarioList(List<ReplayDefinition> replayList)
        {
            _mapPanelScenarioSelectDropdown.ClearOptions();
            // Keeps the list, so that dropdown index n maps to _replayList[n-1].
            _replayList = replayList;

            List<TMP_Dropdown.OptionData> mapPanelScenarioSelectOptions = new List<TMP_Dropdown.OptionData>();
            mapPanelScenarioSelectOptions.Add(new TMP_Dropdown.OptionData("Choose a replay..."));
            foreach (ReplayDefinition replay in replayList)
            {
                TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(replay.Metadata.ReplayName);
                mapPanelScenarioSelectOptions.Add(optionData);
            }
            _mapPanelScenarioSelectDropdown.AddOptions(mapPanelScenarioSelectOptions);
            _mapPanelScenarioSelectDropdown.RefreshShownValue();

            // Reports the placeholder on every rebuild, which clears any earlier selection in the
            // listener.
            HandleScenarioDropDownValueChanged(0);

            foreach (Button button in _allButtons)
            {
                button.interactable = true;
            }
        }

        public void HandleScenarioDropDownValueChanged(int selection)
        {
            // Index 0 is the placeholder; it and any negative index report null.
            if (selection <= 0)
            {
                if(OnReplaySelected != null)
                {
                    OnReplaySelected(null);
                }
                return;
            }
            // Picking the third option (index 2) selects the second replay in the list.
            ReplayDefinition scenarioDefinition = _replayList[selection - 1];
            if (OnReplaySelected != null)
            {
                OnReplaySelected(scenarioDefinition);
            }
        }
    }
}
