/*
 * Shows the campaign's stored parameters in editable text fields whenever the panel is enabled,
 * and sends them back through SquadronLeaderManager when the player confirms. On enable it first
 * checks which decimal separator the current culture prints, then fills every field from
 * SQLData.Parameters. On confirm, each decimal field has its separator converted to that culture's
 * form and is parsed in turn into a fresh CampaignParameters. The parameters are handed to the
 * manager and the panel hidden only when every field parses. Closing hides the panel without
 * saving.
 */
using System;
using TMPro;
using CyreNor;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotManagementCampaignSettingsController : MonoBehaviour
    {
        //Text Inputs
        [SerializeField] private TMP_InputField _missionChanceInputField;
        [SerializeField] private TMP_InputField _mission110AppearanceChanceInputField;

        [SerializeField] private TMP_InputField _staminaDrainInputField;
        [SerializeField] private TMP_InputField _availablePilotStaminaRecoveryInputField;
        [SerializeField] private TMP_InputField _unavailablePilotStaminaRecoveryInputField;
        [SerializeField] private TMP_InputField _injuryDaysInputField;

        /// <summary>
        /// True when the current culture formats decimals with a dot. CheckNotationUse sets it on
        /// each enable, and UseCultureSeparator reads it.
        /// </summary>
        private bool usesDot = false;

        public void OnEnable()
        {
            // Must run before the fields are filled, because the check writes its sample value
            // into the mission chance field, which the next line then overwrites.
            CheckNotationUse();
            _missionChanceInputField.text = SquadronLeaderManager.Instance.SQLData.Parameters.MissionChance.ToString();
            _mission110AppearanceChanceInputField.text = SquadronLeaderManager.Instance.SQLData.Parameters.Mission110AppearanceChance.ToString();
            _staminaDrainInputField.text = SquadronLeaderManager.Instance.SQLData.Parameters.PerMissionStaminaDeduction.ToString();
            _availablePilotStaminaRecoveryInputField.text = SquadronLeaderManager.Instance.SQLData.Parameters.AvailablePilotStaminaRecovery.ToString();
            _unavailablePilotStaminaRecoveryInputField.text = SquadronLeaderManager.Instance.SQLData.Parameters.UnavailablePilotStaminaRecovery.ToString();
            _injuryDaysInputField.text = SquadronLeaderManager.Instance.SQLData.Parameters.InjuredPilotHospitalDays.ToString();
        }

        private void CheckNotationUse()
        {
            // float.ToString uses the current culture, so 0.5f gives "0.5", or "0,5" in a comma
            // culture; the field serves as scratch space for this check.
            _missionChanceInputField.text = 0.5f.ToString();
            if (_missionChanceInputField.text.Contains('.'))
            {
                usesDot = true;
            }
            else
            {
                usesDot = false;
            }
        }

        public void OnCloseButtonPressed()
        {
            // Edits are dropped here, since the next enable refills every field from the stored
            // parameters.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Rewrites the field's decimal separator to the one the current culture uses (see usesDot).
        /// </summary>
        private void UseCultureSeparator(TMP_InputField field)
        {
            // In a comma culture, "0.25" becomes "0,25". Every occurrence is replaced, and the
            // result is written back into the field, so the player sees the converted text.
            if (usesDot == true && field.text.Contains(','))
            {
                field.text = field.text.Replace(',', '.');
            }
            else if (usesDot == false && field.text.Contains('.'))
            {
                field.text = field.text.Replace('.', ',');
            }
        }

        public void OnConfirmButtonPressed()
        {
            CampaignParameters cp = new CampaignParameters();

            // Each decimal field gets this separator swap, so edits typed with the other
            // separator are read in the current culture's notation.
            UseCultureSeparator(_missionChanceInputField);
            // float.TryParse also reads the current culture, which is why the separator is
            // converted first. At the first field that fails, the error is logged and the method
            // returns: nothing is applied and the panel stays open, though earlier fields already
            // hold converted text.
            if (float.TryParse(_missionChanceInputField.text, out float f))
            {
                cp.MissionChance = f;
            }
            else
            {
                Debug.LogError("Error trying to parse value for campaign parameter");
                return;
            }

            UseCultureSeparator(_mission110AppearanceChanceInputField);
            if (float.TryParse(_mission110AppearanceChanceInputField.text, out f))
            {
                cp.Mission110AppearanceChance = f;
            }
            else
            {
                Debug.LogError("Error trying to parse value for campaign parameter");
                return;
            }

            UseCultureSeparator(_staminaDrainInputField);
            if (float.TryParse(_staminaDrainInputField.text, out f))
            {
                cp.PerMissionStaminaDeduction = f;
            }
            else
            {
                Debug.LogError("Error trying to parse value for campaign parameter");
                return;
            }

            UseCultureSeparator(_availablePilotStaminaRecoveryInputField);
            if (float.TryParse(_availablePilotStaminaRecoveryInputField.text, out f))
            {
                cp.AvailablePilotStaminaRecovery = f;
            }
            else
            {
                Debug.LogError("Error trying to parse value for campaign parameter");
                return;
            }

            UseCultureSeparator(_unavailablePilotStaminaRecoveryInputField);
            if (float.TryParse(_unavailablePilotStaminaRecoveryInputField.text, out f))
            {
                cp.UnavailablePilotStaminaRecovery = f;
            }
            else
            {
                Debug.LogError("Error trying to parse value for campaign parameter");
                return;
            }

            // Hospital days are parsed as a whole number with no separator conversion, so input
            // such as "3.5" or "3,5" fails and stops the save.
            if (int.TryParse(_injuryDaysInputField.text, out int i))
            {
                cp.InjuredPilotHospitalDays = i;
            }
            else
            {
                Debug.LogError("Error trying to parse value for campaign parameter");
                return;
            }

            // Reached only when all six values parsed, so the manager always receives an object
            // with every one of them set.
            SquadronLeaderManager.Instance.SetCampaignParameters(cp);

            gameObject.SetActive(false);
        }
    }
}
