/*
 * Runs the cinematic-camera panel: fixed buttons for free, fixed and dolly cameras plus one
 * generated button per hardpoint of the selected aircraft, each raising a static event when
 * chosen. UpdateRenderers reads the inherited hiding flags to show the panel, fade it out after a
 * delay, or deactivate it. It then rebuilds the hardpoint buttons and re-invokes whichever index
 * was selected before. Pointer enter and exit, registered in Awake, restore full opacity under the
 * mouse and fade it out again on leaving. Update cycles the visibility mode, steps the selection
 * with input actions, and rewrites the dolly label from the game camera's dolly options.
 */
using DG.Tweening;
using CyreNor.Options;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CyreNor.ScrambleCam;

namespace CyreNor
{
    public class CinematicModeUI : UIBaseObject
    {
        [SerializeField] private GameObject _graphicsParent;
        [SerializeField] private CanvasGroup _graphicsParentCanvasGroup;
        [SerializeField] private EventTrigger _graphicsParentEventTrigger;
        [SerializeField] private TextMeshProUGUI _visibilityModeText;

        [SerializeField] private Button _freeCamButton;
        [SerializeField] private Button _fixedCamButton;
        [SerializeField] private Button _dollyCamButton;
        /// <summary>
        /// Label of the dolly button, found in Awake and rewritten every frame by UpdateButtonText
        /// while the panel is active.
        /// </summary>
        private TextMeshProUGUI _ref_dollyButtonTMPro;

        [SerializeField] private GameObject _hardpointButtonPrefab;

        public static event Action ToggleFreeCam;
        public static event Action ToggleFixedCam;
        public static event Action ToggleDollyCam;
        public static event Action<HardpointDefinition> ToggleHardPoint;

        /// <summary>
        /// Order matters: the three camera buttons sit at indices 0 to 2, then hardpoint buttons in
        /// profile order. Cycling and the restore step in UpdateRenderers both work by index.
        /// </summary>
        private List<Button> _allButtons = new List<Button>();

        // Runtime-selected
        private Button _selectedButton;

        // State
        private bool _mouseIsOver;

        // Ref
        private ScrambleCam _ref_scrambleCam;

        /// <summary>
        /// Requires the dolly button to have a TextMeshProUGUI child, or the cached label stays
        /// null.
        /// </summary>
        private void Awake()
        {
            // Register pointer callbacks in code instead of using SerializeField and fighting unreliable beviour in UnityEvents
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerEnter;
            entry.callback.AddListener((BaseEventData eventData) => { HandlePointerEnter(); });
            _graphicsParentEventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerExit;
            entry.callback.AddListener((BaseEventData eventData) => { HandlePointerExit(); });
            _graphicsParentEventTrigger.triggers.Add(entry);

            _ref_dollyButtonTMPro = _dollyCamButton.GetComponentInChildren<TextMeshProUGUI>();
        }

        protected override void Start()
        {
            base.Start();
            // Game camera whose dolly options feed the dolly button label.
            _ref_scrambleCam = ScrambleEngineManager.ScrambleCam_Game;
        }

        private void HandlePointerEnter()
        {
            Rewired.Player player = BrInput.Player;
            // Reacts only when a last active controller exists and is not a joystick. Otherwise
            // the enter is ignored and _mouseIsOver stays false.
            if (_graphicsParent.activeInHierarchy && (player?.controllers?.GetLastActiveController() != null) && player.controllers.GetLastActiveController().type != Rewired.ControllerType.Joystick)
            {
                // Kills any running or delayed fade without completing it, so it cannot lower the
                // alpha after it is set to 1.
                _graphicsParentCanvasGroup.DOKill(false);
                _graphicsParentCanvasGroup.alpha = 1f;
                _mouseIsOver = true;
            }
        }

        private void HandlePointerExit()
        {
            Rewired.Player player = BrInput.Player;
            // Cleared before the check so the flag is false even when no fade runs.
            _mouseIsOver = false;
            if (_graphicsParent.activeInHierarchy 
                && _state_Hiding 
                && (player?.controllers?.GetLastActiveController() != null) && player.controllers.GetLastActiveController().type != Rewired.ControllerType.Joystick)
            {
                _graphicsParentCanvasGroup.DOKill(false);
                _graphicsParentCanvasGroup.DOFade(0f, 0.3f);
                _mouseIsOver = false;
            }
        }

        public override void UpdateRenderers()
        {
            bool hideForUIMode = _state_HideForUIVisibilityMode;
            bool hideForControl = _state_HideForControlMode;
            bool hideForAirspace = _state_HideForAirspaceMode;

            // True only in UI visibility mode with neither control nor airspace hiding. For
            // example, UI true and control true gives false, so while hiding the panel is
            // deactivated instead of faded.
            bool hideWhenHiding = hideForUIMode && !hideForControl && !hideForAirspace;

            if (_state_Hiding && hideWhenHiding)
            {
                _graphicsParent.SetActive(true);
                // With the mouse over the panel it stays opaque. Otherwise it resets to 1 and
                // fades to 0 over 0.3 s after a 0.3 s delay.
                if (!_mouseIsOver)
                {
                    _graphicsParentCanvasGroup.alpha = 1f;
                    _graphicsParentCanvasGroup.DOKill(false);
                    _graphicsParentCanvasGroup.DOFade(0f, 0.3f).SetDelay(0.3f);
                }
            }
            else if (!_state_Hiding)
            {
                _graphicsParentCanvasGroup.DOKill(false);
                _graphicsParent.SetActive(true);
                _graphicsParentCanvasGroup.alpha = 1f;
            }
            else
            {
                _graphicsParent.SetActive(false);
            }

            if (_graphicsParent.activeInHierarchy)
            {
                UpdateVisibilityText();
                // Record selection
                int selectedIndex = _selectedButton != null ? _allButtons.IndexOf(_selectedButton) : 0;

                // Clear hardpoint buttons
                _allButtons.Remove(_freeCamButton);
                _allButtons.Remove(_fixedCamButton);
                _allButtons.Remove(_dollyCamButton);

                // With the three camera buttons taken out, only generated hardpoint buttons
                // remain, so only those are destroyed.
                foreach (Button button in _allButtons)
                {
                    Destroy(button.gameObject);
                }
                _allButtons.Clear();

                // Repopulate buttons
                _allButtons.Add(_freeCamButton);
                // Re-added in the same order so indices 0 to 2 keep meaning free, fixed and dolly.
                _allButtons.Add(_fixedCamButton);
                _allButtons.Add(_dollyCamButton);

                if (_selectedAircraft != null)
                {
                    foreach (HardpointDefinition hardpoint in _selectedAircraft.AircraftDefinition().MyHardpointsProfile.Hardpoints)
                    {
                        // The clone is a sibling of the prefab object and is activated explicitly.
                        GameObject hardpointButtonGO = Instantiate(_hardpointButtonPrefab, _hardpointButtonPrefab.transform.parent, false);
                        hardpointButtonGO.SetActive(true);
                        hardpointButtonGO.GetComponentInChildren<TextMeshProUGUI>().text = "Hardpoint: " + hardpoint.Name;
                        Button button = hardpointButtonGO.GetComponent<Button>();
                        // The lambda captures this iteration's hardpoint and button, so each click
                        // raises the event with its own definition and marks itself selected.
                        button.onClick.AddListener(() => { HandleHardpointButton(hardpoint); SetSelectedButton(button); });
                        _allButtons.Add(button);
                    }
                }

                // Reinvoke original seleciton
                if (_allButtons.Count > selectedIndex)
                {
                    // Clicking again re-raises that button's camera event. Example: hardpoint 2 at
                    // index 4, and the new aircraft has one hardpoint; then Count is 4, so free
                    // cam is only marked selected and ToggleFreeCam is not raised.
                    _allButtons[selectedIndex].onClick.Invoke();
                }
                else
                {
                    // Handle error by selecting free cam
                    SetSelectedButton(_freeCamButton);
                }
            }
        }

        private void Update()
        {
            if (_graphicsParent.activeInHierarchy)
            {
                if (BrInput.Player.GetButtonDown(InputConsts.Actions.ACTION_CINEMATIC_TOGGLE_UI))
                {
                    CycleVisibilityMode();
                }

                if (BrInput.Player.GetButtonDown(InputConsts.Actions.ACTION_CINEMATIC_CYCLE_DOWN))
                {
                    // Wraps forward: with 5 buttons, index 4 goes to 0. If the selection is not in
                    // the list, IndexOf gives -1 and this lands on 0.
                    int index = _allButtons.IndexOf(_selectedButton);
                    index++;
                    index %= _allButtons.Count;
                    _allButtons[index].onClick.Invoke();
                }
                else if (BrInput.Player.GetButtonDown(InputConsts.Actions.ACTION_CINEMATIC_CYCLE_UP))
                {
                    int index = _allButtons.IndexOf(_selectedButton);
                    index--;
                    // Wraps backward: 0 becomes Count - 1, and a missing selection (-1 becomes -2)
                    // also lands on the last button.
                    index = index < 0 ? _allButtons.Count - 1 : index;
                    _allButtons[index].onClick.Invoke();
                }

                UpdateButtonText();
            }
        }

        private void UpdateButtonText()
        {
            CameraModeDollyOptions dollyOpts = _ref_scrambleCam.DollyCamOpts;

            // Shows the two dolly option values, so the label follows option changes made
            // elsewhere.
            string targeting = "Dolly Cam\n" +
                                        $"Rotated With Aircraft: {dollyOpts._rotateWithObject}\n" +
                                        $"Tracking Target: {dollyOpts._trackTarget}";

            _ref_dollyButtonTMPro.text = targeting;
        }

        public void CycleVisibilityMode()
        {
            // Advances the shared mode first so the text shows the new value.
            UIMaster.IncrementVisibilityMode();
            UpdateVisibilityText();
        }

        private void UpdateVisibilityText()
        {
            _visibilityModeText.text = UIMaster.UIVisibilityMode.ToString();
        }

        public void SetToFreeCam()
        {
            ToggleFreeCam?.Invoke();
            SetSelectedButton(_freeCamButton);
        }

        public void SetToFixedCam()
        {
            ToggleFixedCam?.Invoke();
            SetSelectedButton(_fixedCamButton);
        }

        public void SetToDollyCam()
        {
            ToggleDollyCam?.Invoke();
            SetSelectedButton(_dollyCamButton);
        }

        private void HandleHardpointButton(HardpointDefinition hardpointDefinition)
        {
            ToggleHardPoint?.Invoke(hardpointDefinition);
        }

        /// <summary>
        /// Every button is re-enabled, then the chosen one is disabled, marking it as current and
        /// blocking a repeat click.
        /// </summary>
        private void SetSelectedButton(Button selected)
        {
            foreach (Button b in _allButtons)
            {
                b.interactable = true;
            }
            selected.interactable = false;
            _selectedButton = selected;
        }
    }
}
