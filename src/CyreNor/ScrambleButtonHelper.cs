/*
 * Exposes parameterless public methods that UI buttons can call, each forwarding to the engine
 * manager, the selection controller, the replay manager or the set-up screens. It also attaches
 * pointer sounds at startup. Awake adds an EventTrigger to the object and registers enter and
 * click entries only for sounds that are not None. The two sound fields therefore need their
 * values before Awake runs, since later changes add or remove no entries.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CyreNor
{
    public class ScrambleButtonHelper : MonoBehaviour
	{
		/// <summary>
		/// Setting either sound to None stops Awake from registering the matching trigger entry.
		/// </summary>
		[SerializeField] public FmodMasterController.UISoundType mouseOverSound = FmodMasterController.UISoundType.MouseOver; 
		[SerializeField] public FmodMasterController.UISoundType clickSound = FmodMasterController.UISoundType.ButtonClick;
		
		private EventTrigger _triggerComponent;

		#region Menu Load Type Buttons
		public void StartRandomMatch()
		{
			ScrambleEngineManager.LoadRandomMatch();
			AnalyticsManager.Event_InstantAction();
		}

		public void ReturnToLastSetUpScreen()
		{
			// Passes true, where LoadMainMenu passes false to the same call.
			ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens(true);
		}

        public void LoadMainMenu()
        {
            ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens(false);
        }

		public void SetSelectedObject(MonoBehaviour selectedObject) => SelectionTargettingController.Instance.SetSelectedObject(selectedObject);
		public void SetTargettedObject(MonoBehaviour targettedObject) => SelectionTargettingController.Instance.SetTargettedObject(targettedObject);

        public void LoadScenarioEditor()
		{
			ScrambleEngineManager.TransitionToGameplayFromMenu(ScrambleEngineManager.CurrentScenario, false);
		}

		public void LoadModelViewer()
		{
			ScrambleEngineManager.LoadModelViewer();
		}

		public void LoadManual()
		{
			ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.InGameManual);
		}

		public void LoadPilotManager()
		{
			ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.SquadronManagement);
		}
		#endregion

		#region Replays
		public void LoadReplayManager() => ReplayManager.ShowLoadReplayMenu();
		public void ShowSaveReplay() => ReplayManager.ShowSaveReplayMenu();
		#endregion

		#region Events
		private void Awake()
		{
			// A new EventTrigger component is always added rather than reusing one already on the
			// object.
			_triggerComponent = this.gameObject.AddComponent<EventTrigger>();
			
			if (mouseOverSound != FmodMasterController.UISoundType.None)
			{
				EventTrigger.Entry enterEntry = new EventTrigger.Entry();
				enterEntry.eventID = EventTriggerType.PointerEnter;
				enterEntry.callback.AddListener(RequestPlayEnterSound);
				_triggerComponent.triggers.Add(enterEntry);
			}

			if (clickSound != FmodMasterController.UISoundType.None)
			{
				EventTrigger.Entry pressEntry = new EventTrigger.Entry();
				pressEntry.eventID = EventTriggerType.PointerClick;
				pressEntry.callback.AddListener(RequestPlayClickSound);
				_triggerComponent.triggers.Add(pressEntry);
			}
		}

		/// <summary>
		/// Takes BaseEventData only to match the EventTrigger callback signature; the data is
		/// ignored.
		/// </summary>
		public void RequestPlayEnterSound(BaseEventData data)
		{
			FmodMasterController.PlayOneShotUISound(mouseOverSound);
		}

		public void RequestPlayClickSound(BaseEventData data)
		{
			FmodMasterController.PlayOneShotUISound(clickSound);
		}

		public void GoToMissionManager()
		{
			// The gameplay manager is unloaded before the external pause is requested.
			ScrambleEngineManager.UnloadActiveGameplayManager();
			ScrambleEngineManager.ExternalPauseGame();
		}
		#endregion

		#region Input Field
		public void OnInputSuccessful() { }

        public void OnInputFailed() { }
        #endregion
    }
}
