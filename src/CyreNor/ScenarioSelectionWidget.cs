/*
 * Fills a TextMeshPro dropdown with scenarios from one of several sources, chosen by tab buttons:
 * the built-in scenarios, the user scenarios, or one button per mission pack. Awake registers the
 * listeners, makes a tab for each pack by cloning a template button, and fills the dropdown for
 * the first tab. Each fill replaces _scenarioList, puts a placeholder option at index 0, reports a
 * null selection, and disables the tab that was used so it reads as the current one. Dropdown
 * index n maps to _scenarioList[n - 1], and the result goes out through OnScenarioSelected.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CyreNor
{
	public class ScenarioSelectionWidget : MonoBehaviour
	{
		[Header("Widget Options")]
		[SerializeField] private bool _enableBuiltInScenarios = true;
		[SerializeField] private bool _enableUserScenarios = true;
		[SerializeField] private bool _missionPacksFirstInList = true;


		/// <summary>
		/// Awake loops over this list, so it has to be assigned in the inspector.
		/// </summary>
		[SerializeField] private List<MissionPack> _missionPacks;

		[Header("Widget Components")]
		[SerializeField] private TMP_Dropdown _mapPanelScenarioSelectDropdown;
		[SerializeField] private Button _builtInButton;
		[SerializeField] private Button _userButton;
		/// <summary>
		/// Template for the pack tabs; each clone is placed under the template's own parent and
		/// then activated.
		/// </summary>
		[SerializeField] private GameObject _tabButtonPrefab;

		/// <summary>
		/// Receives the chosen scenario, or null while the placeholder option is selected.
		/// </summary>
		public Action<ScenarioDefinition> OnScenarioSelected;

		/// <summary>
		/// Tab buttons in the order they were added: pack tabs first, then built-in and user, so
		/// index 0 is the first pack's tab whenever a pack exists.
		/// </summary>
		private List<Button> _allButtons = new List<Button>();
		/// <summary>
		/// The list behind the current dropdown options; index i is option i + 1.
		/// </summary>
		private List<ScenarioDefinition> _scenarioList;

		void Awake()
		{
			_mapPanelScenarioSelectDropdown.onValueChanged.AddListener(HandleScenarioDropDownValueChanged);

			if (!_enableBuiltInScenarios)
			{
				_builtInButton.gameObject.SetActive(false);
			}

			if (!_enableUserScenarios)
			{
				_userButton.gameObject.SetActive(false);
			}

			_builtInButton.onClick.AddListener(() =>
			{
				PopulateWithBuiltInScenarios();
			});

			_userButton.onClick.AddListener(() =>
			{
				PopulateWithUserScenarios();
			});

			// always do this-- disabling options above does not prevent mission packs being visible
			foreach (MissionPack missionPack in _missionPacks)
			{
				// Passing false keeps the clone's local layout relative to the parent instead of
				// its world position.
				GameObject newTabButton = Instantiate(_tabButtonPrefab, _tabButtonPrefab.transform.parent, false);
				newTabButton.SetActive(true);
				Button missionButton = newTabButton.GetComponent<Button>();
				_allButtons.Add(missionButton);
				newTabButton.GetComponentInChildren<TextMeshProUGUI>().text = missionPack.name;

				// The lambda captures this iteration's button and pack, so each tab fills the
				// dropdown from its own pack.
				missionButton.onClick.AddListener(() =>
				{
					PopulateWithMissionPack(missionButton, missionPack);
				});
			}

			// user and built in need to stay separate
			_allButtons.Add(_builtInButton);
			_allButtons.Add(_userButton);

			// if mission packs first && at least one exists
			if (_missionPacksFirstInList && _missionPacks.Count > 0)
			{
				// Moves built-in and then user to the end of their parent's children, so they
				// appear after the pack tabs in the order built-in, user.
				_builtInButton.transform.SetAsLastSibling();
				_userButton.transform.SetAsLastSibling();
				PopulateWithMissionPack(_allButtons[0], _missionPacks[0]);
			}
			else
			{
				// select the initial, appropriate tab
				if (_enableBuiltInScenarios)
				{
					// built ins first
					PopulateWithBuiltInScenarios();
				}
				else if (_enableUserScenarios)
				{
					// user scenarios first
					PopulateWithUserScenarios();
				}
				else
				{
					// mission packs first
					PopulateWithMissionPack(_allButtons[0], _missionPacks[0]);
				}
			}
		}

		/// <summary>
		/// Both helpers clear the options here as well, even though PopulateScenarioList clears
		/// them again.
		/// </summary>
		void PopulateWithBuiltInScenarios()
		{
			_mapPanelScenarioSelectDropdown.ClearOptions();
			PopulateScenarioList(_builtInButton, ScenarioDefinition.GetAllBuiltInScenarios());
		}

		void PopulateWithUserScenarios()
		{
			_mapPanelScenarioSelectDropdown.ClearOptions();
			PopulateScenarioList(_userButton, ScenarioDefinition.GetAllUserScenarios());
		}

		/// <summary>
		/// Copies each mission's scenario in pack order, so dropdown option n is mission n of the
		/// pack.
		/// </summary>
		void PopulateWithMissionPack(Button invokingButton, MissionPack missionPack)
		{
			List<ScenarioDefinition> convertedScenarioList = new List<ScenarioDefinition>();
			foreach (Mission m in missionPack._missions)
			{
				convertedScenarioList.Add(m.missionScenario);
			}

			PopulateScenarioList(invokingButton, convertedScenarioList);
		}

		void PopulateScenarioList(Button invokingButton, List<ScenarioDefinition> scenarioList)
		{
			_mapPanelScenarioSelectDropdown.ClearOptions();
			_scenarioList = scenarioList;
			List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
			// This placeholder shifts every scenario up by one index, and the handler below relies
			// on that shift.
			options.Add(new TMP_Dropdown.OptionData("choose a scenario..."));

			foreach (var scenario in scenarioList)
			{
				TMP_Dropdown.OptionData newData = new TMP_Dropdown.OptionData(scenario.ScenarioName);
				options.Add(newData);
			}

			_mapPanelScenarioSelectDropdown.AddOptions(options);
			_mapPanelScenarioSelectDropdown.RefreshShownValue();

			// Reports "no selection" as soon as the options change, so no listener keeps a
			// scenario from the previous source.
			HandleScenarioDropDownValueChanged(0);

			// Enables every tab and then disables the one that was used, leaving one disabled tab
			// at a time.
			foreach (Button b in _allButtons)
			{
				b.interactable = true;
			}

			invokingButton.interactable = false;
		}

		/// <summary>
		/// Also called directly with 0 after each fill.
		/// </summary>
		public void HandleScenarioDropDownValueChanged(int selection)
		{
			// the dropdown always has a "neutral state" at element 0, which represents no valid selection
			if (selection <= 0)
			{
				OnScenarioSelected?.Invoke(null);
				return;
			}

			// Subtracts one to skip the placeholder; for example, selection 3 gives
			// _scenarioList[2], the third scenario.
			ScenarioDefinition selectedScenario = _scenarioList[selection -1];
			OnScenarioSelected?.Invoke(selectedScenario);
		}

	}
}
