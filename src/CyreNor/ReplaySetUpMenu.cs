/*
 * Builds the replay selection screen: a folder entry for each ReplayOriginType value on the left
 * and, once a folder is opened, a list of that origin's replays from ReplayManager on the right.
 * Awake creates the folders and sets up gamepad navigation and the replay mode dropdown. OnEnable
 * resets the selection and opens the instant-action list. Picking a replay previews its initial
 * scenario on the map, shows a version warning if needed, and enables the start button one frame
 * later; StartGame then hands the replay to ReplayManager. Navigation links between folders,
 * replays, start and exit are rewritten whenever the lists change, and Update uses Cancel to step
 * focus back.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CyreNor.ControllerSupport;

namespace CyreNor
{
	public class ReplaySetUpMenu : MonoBehaviour
	{
		[SerializeField] private GameObject _missionPackEntryPrefab;
		/// <summary>
		/// Once this many folder entries exist, the list's content pivot moves to its top edge;
		/// below that count the pivot stays at y 0.5, which centres the list vertically.
		/// </summary>
		const int MISSION_COUNT_TO_SWITCH_TO_TOP_ANCHORING = 13;
		[SerializeField] private RectTransform _missionContentPivotTransform;
		[SerializeField] private ButtonNavigationAssigner _missionNavigationAssigner;
		[SerializeField] private GameObject _replayEntryPrefab;
		const int REPLAY_COUNT_TO_SWITCH_TO_TOP_ANCHORING = 13;
		[SerializeField] private RectTransform _replayContentPivotTransform;
		[SerializeField] private ButtonNavigationAssigner _replayNavigationAssigner;
		[SerializeField] private TMP_Dropdown _replayModeDropdown;

		//Right side		
		[SerializeField] private ScenarioMap _map;

		//General
		[SerializeField] private CanvasGroup _omniCanvasGroup;
		[SerializeField] private Button _readyStartButton;
		[SerializeField] private Button _exitMenuButton;
		[SerializeField] private TextMeshProUGUI _versionWarningText;

		[SerializeField] private Toggle _continuousToggle;
		[SerializeField] private TextMeshProUGUI _continuousReplayText;

		/// <summary>
		/// The replay that StartGame loads. It is set only when a replay is picked, and resetting
		/// the selection to null leaves it as it was.
		/// </summary>
		private ReplayDefinition _selectedReplay;
		private List<MissionPackEntry> _missionEntries = new List<MissionPackEntry>();
		private List<ReplayEntry> _replayEntries = new List<ReplayEntry>();

		private void Awake()
		{
			PopulateFolders();

			if (_missionEntries.Count >= MISSION_COUNT_TO_SWITCH_TO_TOP_ANCHORING)
			{
				_missionContentPivotTransform.pivot = new Vector2(0, 1);
			}
			else
			{
				_missionContentPivotTransform.pivot = new Vector2(0, 0.5f);
			}

			//Mission Button Assignments
			List<Selectable> selectablesForMissionObjects = new List<Selectable>();
			foreach (MissionPackEntry missionPackEntry in _missionEntries)
			{
				selectablesForMissionObjects.Add(missionPackEntry.SinglePlayerScreenListEntry);
			}
			_missionNavigationAssigner.NavigableObjectList = selectablesForMissionObjects;
			_missionNavigationAssigner.ConfigureNavigation();

			//Button Nav On Top Mission Button
			Navigation tempNav = selectablesForMissionObjects[0].navigation;
			tempNav.selectOnUp = _exitMenuButton;
			selectablesForMissionObjects[0].navigation = tempNav;
			//Button Nav On Back Button
			tempNav = _exitMenuButton.navigation;
			tempNav.selectOnDown = selectablesForMissionObjects[0];
			_exitMenuButton.navigation = tempNav;

			if (UIFocusManager.IsNotUsingMouse())
			{
				if (_missionEntries != null && _missionEntries.Count > 0)
				{
					UIFocusManager.SetSelectedUIObject(_missionEntries[0].SinglePlayerScreenListEntry.gameObject);
				}
			}

			//Set up Replay Mode Dropdown
			_replayModeDropdown.ClearOptions();
			List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();
			// Adds one option per ReplayMode name, labelled with the enum name. An option's index
			// is cast back to ReplayMode, so this relies on the enum values running 0, 1, 2… in
			// declaration order.
			for (int i = 0; i < System.Enum.GetNames(typeof(ReplayMode)).Length; i++)
			{
				TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(((ReplayMode)i).ToString());
				dropdownOptions.Add(optionData);
			}
			_replayModeDropdown.AddOptions(dropdownOptions);
			// The value is set before the listener is attached, so this assignment cannot fire it.
			// The explicit call below then pushes the current mode to ReplayManager once.
			_replayModeDropdown.value = (int)ReplayManager.ReplayMode;
			_replayModeDropdown.RefreshShownValue();

			_replayModeDropdown.onValueChanged.AddListener(HandleReplayModeDropDownValueChanged);

			HandleReplayModeDropDownValueChanged((int)ReplayManager.ReplayMode);

		}

		private void PopulateFolders()
		{
			//Populate each folder entry to the replays.
			int entryCount = System.Enum.GetNames(typeof(ReplayOriginType)).Length;

			// Each pass clones the folder prefab under the prefab's own parent and activates it.
			// The lambda captures originType, a new local on each pass, so each folder loads its
			// own origin.
			for (int i = 0; i < entryCount; i++)
			{
				GameObject newEntryObject = Instantiate(_missionPackEntryPrefab, _missionPackEntryPrefab.transform.parent, false);
				newEntryObject.SetActive(true);
				MissionPackEntry newEntryObjectEntry = newEntryObject.GetComponent<MissionPackEntry>();
				_missionEntries.Add(newEntryObjectEntry);

				ReplayOriginType originType = (ReplayOriginType)i;

				newEntryObjectEntry.Initialize(GetFriendlyOriginName(originType),
					(MissionPackEntry entry) => { PopulateFromOriginType(entry, originType); });
			}
		}

		private static string GetFriendlyOriginName(ReplayOriginType originType)
		{
			// Any origin type the switch does not list falls back to this label.
			string toReturn = "Instant action";

			switch (originType)
			{
				case ReplayOriginType.InstantAction:
					toReturn = "Instant action";
					break;
				case ReplayOriginType.SinglePlayerMission:
					toReturn = "Single player mission";
					break;
			}

			return toReturn;
		}

		#region Local Player Options

		private void HandleReplayModeDropDownValueChanged(int value)
		{
			// The dropdown index becomes the mode directly, matching the option order built in
			// Awake.
			ReplayManager.Instance.SetReplayMode((ReplayMode)value);
		}


		public void ToggleReplayTextMode(bool continuous)
		{
			// true selects FullMatch and false selects TurnByTurn, and the label text changes to
			// match.
			if (continuous == true)
			{
				SetReplayModeUnbroken();
				_continuousReplayText.text = "Continuous Replay: Enabled";
				return;
			}
			else
			{
				SetReplayModeTurnByTurn();
				_continuousReplayText.text = "Continuous Replay: Disabled";
				return;
			}
		}

		public void SetReplayModeUnbroken()
		{
			ReplayManager.Instance.SetReplayMode(ReplayMode.FullMatch);
		}

		public void SetReplayModeTurnByTurn()
		{
			ReplayManager.Instance.SetReplayMode(ReplayMode.TurnByTurn);
		}


		#endregion

		/// <summary>
		/// Awake has already run on this object, so the folder entries exist. Each enable clears
		/// the old selection and map, then opens instant-action replays with the first folder entry
		/// marked as chosen.
		/// </summary>
		private void OnEnable()
		{

			_versionWarningText.gameObject.SetActive(false);
			_omniCanvasGroup.interactable = true;
			HandleReplaySelectionChanged(null, null);

			_readyStartButton.interactable = false;

			PopulateFromOriginType(_missionEntries[0], ReplayOriginType.InstantAction);

			if (UIFocusManager.IsNotUsingMouse())
			{
				UIFocusManager.SetSelectedUIObject(_missionEntries[0].SinglePlayerScreenListEntry.gameObject);
			}

			if (ReplayManager.ReplayMode == ReplayMode.FullMatch)
			{
				// Setting isOn raises the toggle's onValueChanged when the value actually changes.
				_continuousToggle.isOn = true;
			}
			else
			{
				_continuousToggle.isOn = false;
			}
		}

		/// <summary>
		/// Cancel moves focus back one level. On exit it returns to the main menu. On start it goes
		/// to the replay entry whose IsSelected is set. On a list entry with a ScenarioEntry on
		/// itself or a parent, it goes to the chosen folder. On any other list entry, it goes to
		/// the exit button.
		/// </summary>
		private void Update()
		{
			if (BrInput.Player.GetButtonDown(InputConsts.Actions.Cancel))
			{
				GameObject selectedGameObject = UIFocusManager.SelectedObject;
				if (selectedGameObject != null)
				{
					if (selectedGameObject == _exitMenuButton.gameObject)
					{
						ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
					}
					else if (selectedGameObject == _readyStartButton.gameObject)
					{
						foreach (ReplayEntry replayEntry in _replayEntries)
						{
							if (replayEntry.IsSelected)
							{
								UIFocusManager.SetSelectedUIObject(replayEntry.SinglePlayerScreenListEntry.gameObject);
							}
						}
					}
					else if (selectedGameObject.GetComponent<SinglePlayerScreenListEntry>() != null)
					{
						if (selectedGameObject.GetComponentInParent<ScenarioEntry>() != null)
						{
							foreach (MissionPackEntry missionPackEntry in _missionEntries)
							{
								if (missionPackEntry.IsChosen)
								{
									UIFocusManager.SetSelectedUIObject(missionPackEntry.SinglePlayerScreenListEntry.gameObject);
								}
							}
						}
						else
						{
							UIFocusManager.SetSelectedUIObject(_exitMenuButton.gameObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fetches this origin's replays and rebuilds the right-hand list, and marks invoker as the
		/// opened folder.
		/// </summary>
		private void PopulateFromOriginType(MissionPackEntry invoker, ReplayOriginType type)
		{
			List<ReplayDefinition> replays = ReplayManager.GetAllReplaysByOrigin(type);
			PopulateReplayList(invoker, replays);

		}

		void PopulateReplayList(MissionPackEntry invoker, List<ReplayDefinition> replayList)
		{
			// Clearing happens while the old entries are still in _replayEntries, so they are
			// un-toggled and the map is cleared before they are destroyed.
			HandleReplaySelectionChanged(null, null);

			//Clear old entries
			foreach (ReplayEntry oldReplayEntry in _replayEntries)
			{
				Destroy(oldReplayEntry.gameObject);
			}
			// Destroy takes effect later in the frame, but the list is emptied now, so later loops
			// never see the old entries.
			_replayEntries.Clear();

			//Toggle off other buttons
			foreach (MissionPackEntry missionPackEntries in _missionEntries)
			{
				missionPackEntries.ToggleIsChosen(false);
			}
			// Only the folder that was opened stays marked as chosen.
			invoker.ToggleIsChosen(true);

			//Populate replay entries
			foreach (ReplayDefinition replay in replayList)
			{
				GameObject newEntryObject = Instantiate(_replayEntryPrefab, _replayEntryPrefab.transform.parent, false);
				newEntryObject.SetActive(true);
				ReplayEntry newEntryObjectEntry = newEntryObject.GetComponent<ReplayEntry>();
				_replayEntries.Add(newEntryObjectEntry);

				// Each callback captures its own replay, so clicking an entry selects that
				// definition.
				newEntryObjectEntry.Initialize(replay,
					(ReplayEntry entry) => { HandleReplaySelectionChanged(entry, replay); });
			}

			// Same anchoring rule as for the folders, applied to the replay count.
			if (_replayEntries.Count >= REPLAY_COUNT_TO_SWITCH_TO_TOP_ANCHORING)
			{
				_replayContentPivotTransform.pivot = new Vector2(0, 1);
			}
			else
			{
				_replayContentPivotTransform.pivot = new Vector2(0, 0.5f);
			}

			//Button Assignments
			List<Selectable> selectablesForSPEntries = new List<Selectable>();
			foreach (ReplayEntry replayEntry in _replayEntries)
			{
				selectablesForSPEntries.Add(replayEntry.SinglePlayerScreenListEntry);
			}

			_replayNavigationAssigner.NavigableObjectList = selectablesForSPEntries;
			_replayNavigationAssigner.ConfigureNavigation();

			if (UIFocusManager.IsNotUsingMouse())
			{
				if (_replayEntries != null && _replayEntries.Count > 0)
				{
					UIFocusManager.SetSelectedUIObject(_replayEntries[0].SinglePlayerScreenListEntry.gameObject);
				}
			}

			// This runs only when the folder has replays. Each folder then points right to the
			// first replay, and each replay points left to the folder that was opened.
			if (_replayEntries.Count > 0)
			{
				AssignNavTargetToMissionEntries(_replayEntries[0].SinglePlayerScreenListEntry);

				//Nav on the right side. Get input. Set nav on left. 
				foreach (ReplayEntry replayEntry in _replayEntries)
				{
					Navigation navLeft = replayEntry.SinglePlayerScreenListEntry.navigation;
					navLeft.selectOnLeft = invoker.SinglePlayerScreenListEntry;
					replayEntry.SinglePlayerScreenListEntry.navigation = navLeft;
				}
			}
		}

		/// <summary>
		/// A null definition clears the map and disables start. A non-null one needs a non-null
		/// invoker, because that entry's navigation is rewired: start points up to it, and it
		/// points right to start.
		/// </summary>
		void HandleReplaySelectionChanged(ReplayEntry invoker, ReplayDefinition replayDefinition)
		{
			foreach (ReplayEntry replayEntry in _replayEntries)
			{
				replayEntry.ToggleIsChosen(false);
			}

			if (invoker != null)
			{
				invoker.ToggleIsChosen(true);
			}

			if (replayDefinition == null)
			{
				_map.Clear();
				_readyStartButton.interactable = false;
			}
			else
			{
				_selectedReplay = replayDefinition;
				_map.SpawnScenarioInMap(_selectedReplay._initialScenarioDefinition);
				// A new coroutine starts on every selection, so several can be pending if the
				// selection changes more than once in a frame.
				StartCoroutine(WaitAndEnableStartButton());

				Navigation tempNav = _readyStartButton.navigation;
				tempNav.selectOnUp = invoker.SinglePlayerScreenListEntry;
				_readyStartButton.navigation = tempNav;

				tempNav = invoker.SinglePlayerScreenListEntry.navigation;
				tempNav.selectOnRight = _readyStartButton;
				invoker.SinglePlayerScreenListEntry.navigation = tempNav;

				AssignVersionWarningText();
			}
		}

		/// <summary>
		/// A missing or empty app version counts as older. Any other version that differs, older or
		/// newer, gets the same wording plus the recorded version. A matching version hides the
		/// warning.
		/// </summary>
		private void AssignVersionWarningText()
		{
			string replayAppVersion = _selectedReplay.Metadata.AppVersion;
			if (string.IsNullOrEmpty(replayAppVersion))
			{
				_versionWarningText.gameObject.SetActive(true);
				_versionWarningText.text = "WARNING: Replay was recorded in an older version of the game, playback may not run as expected.";
			}
			else if (replayAppVersion != Application.version)
			{
				_versionWarningText.gameObject.SetActive(true);
				_versionWarningText.text = "WARNING: Replay was recorded in an older version of the game (" + replayAppVersion + "), playback may not run as expected.";
			}
			else
			{
				_versionWarningText.gameObject.SetActive(false);
			}
		}

		private IEnumerator WaitAndEnableStartButton()
		{
			//We need to wait at least 1 frame so we can wait for the map generation to start
			yield return null;
			_readyStartButton.interactable = true;
		}

		public void StartGame()
		{
			// Does nothing until a replay has been picked. Turning off the canvas group blocks
			// further menu input while the replay loads.
			if (_selectedReplay != null)
			{
				_omniCanvasGroup.interactable = false;
				ReplayManager.Instance.OnLoadReplaySelected(_selectedReplay);
			}
		}

		/// <summary>
		/// Order of preference: the selected replay entry, then the chosen folder, then the first
		/// replay, then the first folder, else null.
		/// </summary>
		public GameObject GetCurrentSelectedGameObject()
		{
			foreach (ReplayEntry replayEntry in _replayEntries)
			{
				if (replayEntry.IsSelected)
				{
					return replayEntry.SinglePlayerScreenListEntry.gameObject;
				}
			}
			foreach (MissionPackEntry missionPackEntry in _missionEntries)
			{
				if (missionPackEntry.IsChosen)
				{
					return missionPackEntry.SinglePlayerScreenListEntry.gameObject;
				}
			}

			if (_replayEntries != null && _replayEntries.Count > 0)
			{
				return _replayEntries[0].SinglePlayerScreenListEntry.gameObject;
			}
			else if (_missionEntries != null && _missionEntries.Count > 0)
			{
				return _missionEntries[0].SinglePlayerScreenListEntry.gameObject;
			}
			else
			{
				return null;
			}
		}

		void AssignNavTargetToMissionEntries(Selectable selectable)
		{
			foreach (MissionPackEntry entry in _missionEntries)
			{
				Navigation navRight = entry.SinglePlayerScreenListEntry.navigation;
				navRight.selectOnRight = selectable;
				entry.SinglePlayerScreenListEntry.navigation = navRight;
			}
		}

		public void OpenReplayFolder()
		{
			// Hands the directory path to Application.OpenURL, which asks the operating system to
			// open it.
			Application.OpenURL(ReplayManager.ReplayDirectoryPath);
		}
	}
}
