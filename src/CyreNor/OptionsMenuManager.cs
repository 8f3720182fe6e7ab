/*
 * Options panel that reflects gameplay and control settings in UI toggles and a sensitivity
 * slider. Through PauseMenu it is shown on pause and hidden on unpause, and each time it is shown,
 * PopulateToggles reloads the controls from the stored settings. Change listeners added in Start
 * write any edit straight back to those settings. The slider holds controller sensitivity between
 * 0.01 and 0.05 and displays it as a value from 1 to 10.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CyreNor.Options;

namespace CyreNor
{
    public class OptionsMenuManager : PauseMenu
    {
        public UnityEngine.UI.Toggle TurnClimbAssist_Toggle;
        public UnityEngine.UI.Toggle InvertPitchControl_Toggle;
        public UnityEngine.UI.Toggle CameraRelativeControl_Toggle;
        public UnityEngine.UI.Toggle HideUI_Toggle;
        public UnityEngine.UI.Toggle _RunMatchesAsBotMatches;

        [SerializeField] private Slider _sensitivityToggle;
        [SerializeField] private TextMeshProUGUI _sensitivityCurrentValue;

        /// <summary>
        /// Slider range for controller sensitivity; SetSensitivityText maps this range onto the 1
        /// to 10 scale shown to the player.
        /// </summary>
        private float _sensitivityMin = 0.01f;
        private float _sensitivityMax = 0.05f;

        private void Start()
        {
            TurnClimbAssist_Toggle.onValueChanged.AddListener(TurnClimb_SetGameplayParam);

            InvertPitchControl_Toggle.onValueChanged.AddListener(InvertPitch_SetGameplayParam);

            CameraRelativeControl_Toggle.onValueChanged.AddListener(CameraRelativeControl_SetGameplayParam);

            HideUI_Toggle.onValueChanged.AddListener(HideUI_SetParam);

            _sensitivityToggle.onValueChanged.AddListener(HandleSensitivityToggle);

            // Runs after the listeners are attached, so any toggle whose value changes here writes
            // the same value straight back.
            PopulateToggles();
        }

        public override void OnPause()
        {
            ShowWindow();
        }
        public override void OnUnpause()
        {
            HideWindow();
        }

        private void HideWindow()
        {
            // Only the first child, the window content, is switched; this component's own
            // GameObject stays active.
            this.transform.GetChild(0).gameObject.SetActive(false);
        }
        public void PopulateToggles()
        {
            TurnClimbAssist_Toggle.isOn = GameplayParameters.Assist_TurnClimbControl;
            InvertPitchControl_Toggle.isOn = GameplayParameters.Assist_invertPitchControl;
            CameraRelativeControl_Toggle.isOn = GameplayParameters.Controls_ControlsRelativeToCamera;
            // Set without notification so loading the value does not fire that toggle's change
            // handlers.
            _RunMatchesAsBotMatches.SetIsOnWithoutNotify(ScrambleEngineManager.RunMatchesAsBotMatches);
            // The bot-match toggle is locked while a MatchManager is the active gameplay manager.
            if (ScrambleEngineManager.ActiveGameplayManager != null && ScrambleEngineManager.ActiveGameplayManager is MatchManager)
            {
                _RunMatchesAsBotMatches.interactable = false;
            }
            if (_sensitivityToggle != null)
            {
                float controllerSensitivity = ScrambleEngineManager.ControlsPanel.controllerSensitivity;

                _sensitivityToggle.minValue = _sensitivityMin;
                _sensitivityToggle.maxValue = _sensitivityMax;
                // The slider clamps this value to its range, and a changed value fires
                // HandleSensitivityToggle, which writes the clamped value back to the controls
                // panel.
                _sensitivityToggle.value = controllerSensitivity;

                SetSensitivityText(controllerSensitivity);
            }
        }

        private void ShowWindow()
        {
            PopulateToggles();
            this.transform.GetChild(0).gameObject.SetActive(true);
        }

        private void ToggleActiveWindowState()
        {
            if (this.transform.GetChild(0).gameObject.activeSelf)
            {
                HideWindow();
            }
            else
            {
                ShowWindow();
            }
        }

        public void TurnClimb_SetGameplayParam(bool enabled)
        {
            GameplayParameters.Assist_TurnClimbControl = enabled;                         // This is how you change user-settable data again.
        }

        public void InvertPitch_SetGameplayParam(bool enabled)
        {
            GameplayParameters.Assist_invertPitchControl = enabled;
        }

        public void CameraRelativeControl_SetGameplayParam(bool enabled)
        {
            GameplayParameters.Controls_ControlsRelativeToCamera = enabled;
        }

        public void HideUI_SetParam(bool hideUI)
        {
            UIMaster.SetVisibilityMode(hideUI ? UIVisibilityMode.None : UIVisibilityMode.All);
        }

        public void HandleRunAsMatchesAsBotMatches(bool enabled)
        {
            ScrambleEngineManager.RunMatchesAsBotMatches = enabled;
        }

        private void HandleSensitivityToggle(float value)
        {
            ScrambleEngineManager.ControlsPanel.controllerSensitivity = value;

            SetSensitivityText(value);
        }

        private void SetSensitivityText(float value)
        {
            // Example: 0.03 normalises to 0.5 and is shown as 5.5; 0.01 is shown as 1.0.
            // Mathf.Lerp clamps its fraction, so values outside the range are shown as 1.0 or
            // 10.0.
            float normValue = (value - _sensitivityMin) / (_sensitivityMax - _sensitivityMin);

            float shownSensitivity = Mathf.Lerp(1f, 10f, normValue);

            _sensitivityCurrentValue.text = shownSensitivity.ToString("#.0");
        }
    }
}
