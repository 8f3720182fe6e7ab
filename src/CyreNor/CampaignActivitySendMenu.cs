/*
 * A menu that sends the selected pilot to a campaign activity. Awake creates one button for each
 * PilotCampaignState value from index 2 on. Each button passes that value to SendPilotToActivity.
 * OpenWindow must run before a press so that _selectedPilot is set. SendPilotToActivity checks
 * that the matching resource pool in the campaign data has a point left, then hands the pilot to
 * CampaignManager. On success it closes the window and raises the static OnPilotSent event. If the
 * pool is empty, nothing happens and the window stays open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class CampaignActivitySendMenu : MonoBehaviour
    {
        [SerializeField] Transform _windowContainer;
        [SerializeField] TextMeshProUGUI _sendPilotTitleText;
        [SerializeField] Button _buttonActivityPrefab;
        private CampaignPilotToken _selectedPilot;
        [SerializeField] CampaignSquadronManagement _squadronManagement;

        public static System.Action<CampaignPilotToken> OnPilotSent;
        public void Awake()
        {
            // The count comes from the enum's names. Starting at 2 means the first two values in
            // declaration order get no button.
            for (int i = 2; i < System.Enum.GetNames(typeof(PilotCampaignState)).Length; i++)
            {
                Button newActivityButton = Instantiate(_buttonActivityPrefab, _windowContainer);
                // The for-loop variable is shared across iterations, so each listener needs its
                // own copy. Without it, every button would send the final value of i.
                int index = i;
                newActivityButton.onClick.AddListener(() => { SendPilotToActivity(index);});
                newActivityButton.GetComponentInChildren<TextMeshProUGUI>().text = "Set " + ((PilotCampaignState)i).ToString();

            }


        }

        private void SendPilotToActivity(int index)
        {
            PilotCampaignState activityIndex = (PilotCampaignState)index;
            // Stays false for Available, for a value with no case, or for an empty pool. When
            // false, the window stays open and no event is raised.
            bool success = false;
            switch (activityIndex)
            {
                  case PilotCampaignState.Available:
                        Debug.LogError("Can't send a pilot on an activity that makes them available");
                    break;
                case PilotCampaignState.Resting:
                      // Only reads the pool. This class never decrements _resourcePoints itself.
                      if (CanSpendRestPoint())
                    {
                        success = true;
                        PersistentSingleton<CampaignManager>.Instance.SetPilotToRest(_selectedPilot);
                    }
                    break;
                case PilotCampaignState.Training:
                    if (CanSpendTrainingPoint())
                    {
                        success = true;
                        PersistentSingleton<CampaignManager>.Instance.SetPilotToTraining(_selectedPilot);
                    }
                    break;
                case PilotCampaignState.Hospitalized:

                    if (CanSpendHealthPoint())
                    {

                        success = true;
                        PersistentSingleton<CampaignManager>.Instance.SetPilotToHospital(_selectedPilot);
                    }
                    break;
                case PilotCampaignState.OnLeave:
                    if (CanSpendMoralePoint())
                    {
                        success = true;
                        PersistentSingleton<CampaignManager>.Instance.SetPilotToOnLeave(_selectedPilot);
                    }
                    break;
            }

            // The window closes before OnPilotSent listeners run.
            if (success)
            {
                CloseWindow();
                OnPilotSent?.Invoke(_selectedPilot);
            }
        }

        /// <summary>
        /// True only when at least one stamina point is left. A count of zero or less blocks
        /// resting.
        /// </summary>
        private bool CanSpendRestPoint()
        {
            return PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotStaminaManager._resourcePoints > 0;
        }

        private bool CanSpendTrainingPoint()
        {
            return PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotTrainingManager._resourcePoints > 0;
        }

        private bool CanSpendHealthPoint()
        {
            return PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotHealthManager._resourcePoints > 0;
        }

        private bool CanSpendMoralePoint()
        {
            return PersistentSingleton<CampaignManager>.Instance.CampaignData._pilotMoraleManager._resourcePoints > 0;
        }

        /// <summary>
        /// Sets the pilot that every activity button will send. It should be called before any
        /// button is pressed.
        /// </summary>
        public void OpenWindow(CampaignPilotToken pilot)
        {
            _windowContainer.gameObject.SetActive(true);
            _selectedPilot = pilot;
            _sendPilotTitleText.text = "Send " + pilot._associatedPilot.Name + " to...";

        }

        /// <summary>
        /// Only hides the container. The buttons and _selectedPilot are kept for the next
        /// OpenWindow.
        /// </summary>
        public void CloseWindow()
        {
            _windowContainer.gameObject.SetActive(false);
        }

    }
}
