/*
 * Keeps a draggable pilot token's send button and status text in step with drag releases and
 * pilot-sent events.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


namespace CyreNor
{
	public class CampaignActivityTokenUpdater : MonoBehaviour
	{
		[SerializeField] DraggableUIElement 		_draggableComponent;
		[SerializeField] TextMeshProUGUI 				_pilotStatusText;
		[SerializeField] UnityEngine.UI.Button	_activitySendButton;

		Transform																_initialDroppableZone;

		void Start()
		{
			CampaignActivitySendMenu.OnPilotSent += UpdatePilot;
			_draggableComponent.OnReleased += CheckToggleActivityButtonVisibility;
			// This zone is cached once at Start; later releases compare the element's
			// InitialParentZone against it.
			_initialDroppableZone = _draggableComponent.InitialParentZone.transform;
		}

		void OnDestroy()
		{
			CampaignActivitySendMenu.OnPilotSent -= UpdatePilot;
		}

		void CheckToggleActivityButtonVisibility(DraggableUIElement draggableComponent, System.Object pilotData)
		{
			// The button shows only while the released element's InitialParentZone is still the
			// cached zone.
			if (draggableComponent.InitialParentZone.transform == _initialDroppableZone)
				_activitySendButton.gameObject.SetActive(true);
			else
				_activitySendButton.gameObject.SetActive(false);
		}

		void UpdatePilot(CampaignPilotToken pilot)
		{
			// The as cast yields null for other element types, so only this component's own token
			// updates: it shows the pilot state, hides the button and disables dragging.
			if (pilot == (_draggableComponent.elementInformation as CampaignPilotToken))
			{
				_pilotStatusText.text = pilot.state.ToString();
				_activitySendButton.gameObject.SetActive(false);
				_draggableComponent.enabled = false;
			}
		}
	}
}
