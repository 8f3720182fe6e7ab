/*
 * A confirm/cancel dialog that tells the player what a pilot is currently doing and asks whether
 * to interrupt them. SetupWindow stores one handler for each button, and the listeners added in
 * Start call the matching handler and then clear it. ShowInterruptionWarning shows the container
 * and fills in the text. Handlers must be set before a button is pressed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class CampaignActivityInterruptionWindow : MonoBehaviour
    {

        public System.Action OnActivityInterruptionConfirmed;
        public System.Action OnActivityInterruptionCanceled;
        [SerializeField] Button _confirmInterruptionButton;
        [SerializeField] Button _cancelInterruptionButton;
        [SerializeField] GameObject _activityInterruptionWindowContainer;
        [SerializeField] TextMeshProUGUI _pilotStatusText;

        void Start()
        {
            _confirmInterruptionButton.onClick.AddListener(() =>
            {
                // Invoke does nothing if the caller did not set a handler before
                // the button is pressed.
                OnActivityInterruptionConfirmed?.Invoke();
                // Clearing the handler after the call means a second press does nothing until
                // SetupWindow runs again. Clearing it does not affect the cancel handler.
                OnActivityInterruptionConfirmed = null;
            });

            _cancelInterruptionButton.onClick.AddListener(() =>
            {
                OnActivityInterruptionCanceled?.Invoke();
                OnActivityInterruptionCanceled = null;
            });
        }

        /// <summary>
        /// Replaces both handlers, including any that are still set from an earlier call.
        /// </summary>
        public void SetupWindow(System.Action onConfirmed, System.Action onCanceled)
        {
            OnActivityInterruptionConfirmed = onConfirmed;
            OnActivityInterruptionCanceled = onCanceled;
        }

        public void ShowInterruptionWarning(CampaignPilotToken pilotTokenData)
        {
            _activityInterruptionWindowContainer.SetActive(true);
            // The state appears as its ToString text. The message is built fresh on each call.
            _pilotStatusText.text = pilotTokenData._associatedPilot.Name + " is " + pilotTokenData.state.ToString() + "\n\nAre you sure you want to interrupt and scramble them?";
            //Show confirmation message to abort idle pilot state
        }
    }
}
