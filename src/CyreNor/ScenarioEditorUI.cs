/*
 * Drives the scenario editor's screen-space UI: status labels, action menus that follow the
 * current selection, full-screen menus, a yes/no confirmation window and two DOTween fades.
 * Selection changes arrive through SelectionTargettingController.OnSelectedObjectChanged and
 * switch between the no-selection menu and the selection menu, which shows section-only or
 * slot-only buttons. Showing a full-screen menu makes the status and action areas non-interactable
 * until the matching hide call. Delete and remove-slot actions go through ShowConfirmWindow, which
 * stores the callbacks that HandleConfirmYes or HandleConfirmNo run later.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using CyreNor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class ScenarioEditorUI : MonoBehaviour
    {
        [Header("External References")]

        [SerializeField] private ScenarioEditorManager _scenarioEditorManager;
        [SerializeField] private Canvas _rootCanvas;

        [Header("\"Full Screen\" Menus")]

        [SerializeField] private GameObject _landingMenu;
        [SerializeField] private GameObject _newScenarioMenu;
        [SerializeField] private GameObject _saveMenu;
        [SerializeField] private GameObject _loadMenu;
        [SerializeField] private GameObject _addMenu;

        [Header("Status Area References")]
        [SerializeField] private CanvasGroup _statusAreaGroup;
        [SerializeField] private TextMeshProUGUI _actionText;
        [SerializeField] private TextMeshProUGUI _cameraText;
        [SerializeField] private TextMeshProUGUI _selectionText;

        [Header("Action Area References")]
        [SerializeField] private CanvasGroup _actionAreaGroup;
        [SerializeField] private GameObject _nullSelectionActionMenu;
        [SerializeField] private GameObject _selectionActionMenu;
        [SerializeField] private List<GameObject> _allSelectionActionButtons;
        [SerializeField] private List<GameObject> _squadronSelectionActionButtons;
        [SerializeField] private List<GameObject> _aircraftSelectionActionButtons;

        [SerializeField] private GameObject _confirmWindow;
        [SerializeField] private TextMeshProUGUI _confirmWindowText;
        [SerializeField] private TextMeshProUGUI _saveFileNameText;

        [SerializeField] private CanvasGroup _focusUI;

        /// <summary>
        /// Hold the callbacks from the most recent ShowConfirmWindow call; each later call replaces
        /// them.
        /// </summary>
        private Action _onConfirmYes;
        private Action _onConfirmNo;


        /// <summary>
        /// Kept so ToggleFocusOverlay can stop a running fade before it starts the next one.
        /// </summary>
        private Sequence _focusUISequence;

        private void Start()
        {
            _selectionText.text = "Nothing Selected";
            _actionText.text = "Scenario Editor";

            // Sets the action menus from the manager's current selection. The landing menu is
            // shown next, which turns off interaction in the status and action areas.
            HandleWidgetDisabled();
            HandleShowFullScreenMenu(_landingMenu);
            // Unsubscribed in OnDestroy so the static event does not keep calling into a destroyed
            // UI.
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
        }

        private void OnDestroy()
        {
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
        }
        
        private void Update()
        {
            // Polled every frame from the game camera's current mode string.
            _cameraText.text = ScrambleEngineManager.ScrambleCam_Game.CurrentCamModeString;
        }
        
        private void HandleSelectedObjectChanged(MonoBehaviour obj)
        {
            _selectionText.text = obj != null ? "Selected: " + obj.gameObject.name + "(" + obj + ")" : "Nothing Selected";
            ToggleMenusBasedOnSelection(obj);
        }

        private void ToggleMenusBasedOnSelection(MonoBehaviour obj)
        {
            // Both menus start hidden, so a selection that is neither a section nor a slot ends up
            // with no action menu at all.
            _nullSelectionActionMenu.SetActive(false);
            _selectionActionMenu.SetActive(false);
            
            if (obj != null && (obj is ScenarioEditorSection || obj is ScenarioEditorAircraftSlot))
            {
                _selectionActionMenu.SetActive(true);           
                
                // Every selection button is hidden first, so a button that is in both the section
                // and slot lists only shows when its list applies.
                foreach (var button in _allSelectionActionButtons)
                {
                    button.SetActive(false);
                }

                if (obj is ScenarioEditorSection)
                {
                    foreach (var button in _squadronSelectionActionButtons)
                    {
                        button.SetActive(true);
                    }
                }
                else if (obj is ScenarioEditorAircraftSlot)
                {
                    foreach (var button in _aircraftSelectionActionButtons)
                    {
                        button.SetActive(true);
                    }
                }
            }
            else if (obj == null) 
            {
                _nullSelectionActionMenu.SetActive(true);
            }
        }

        /// <summary>
        /// A widget taking over hides both action menus; HandleWidgetDisabled brings back whichever
        /// one the current selection calls for.
        /// </summary>
        public void HandleWidgetEnabled()
        {
            _nullSelectionActionMenu.SetActive(false);
            _selectionActionMenu.SetActive(false);
        }

        public void HandleWidgetDisabled()
        {
            ToggleMenusBasedOnSelection(_scenarioEditorManager.SelectedObject);
        }

        public void HandleShowFullScreenMenu(GameObject fullscreenMenu)
        {
            fullscreenMenu.SetActive(true);
            
            _statusAreaGroup.interactable = false;
            _actionAreaGroup.interactable = false;
        }
        
        public void HandleHideFullScreenMenu(GameObject fullscreenMenu)
        {
            fullscreenMenu.SetActive(false);
            
            _statusAreaGroup.interactable = true;
            _actionAreaGroup.interactable = true;
        }

        public void HandleAddMenuButton()
        {
            HandleShowFullScreenMenu(_addMenu);
        }

        public void HandleSaveMenuButton()
        {
            HandleShowFullScreenMenu(_saveMenu);
        }
        
        public void HandleLoadMenuButton()
        {
            HandleShowFullScreenMenu(_loadMenu);
        }

        /// <summary>
        /// These splash buttons swap the landing menu for another menu directly instead of going
        /// through HandleHideFullScreenMenu, so the status and action areas stay non-interactable
        /// until a hide call.
        /// </summary>
        public void HandleSplashScreenNewButton()
        {
            _landingMenu.SetActive(false);
            _newScenarioMenu.SetActive(value: true);
        }

        public void HandleSplashScreenLoadButton()
        {
            _landingMenu.SetActive(false);
            _loadMenu.gameObject.SetActive(true);
        }

        public void HandleSplashScreenExitButton()
        {
            // Restores interaction before asking the engine to leave the airspace.
            HandleHideFullScreenMenu(_landingMenu);
            ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens();
        }

        /// <summary>
        /// Picks a message by selection type, with "Are you sure?" for anything else. Deletion only
        /// happens on a yes answer, and no action is set for no.
        /// </summary>
        public void HandleDeleteSelection()
        {
            string message = "Are you sure?";
            
            if (_scenarioEditorManager.SelectedObject is ScenarioEditorAircraftSlot)
            {
                message = "Delete aircraft and all associated data, are you sure?";
            }
            else if (_scenarioEditorManager.SelectedObject is ScenarioEditorSection)
            {
                message = "Delete squadron and all associated aircraft data, are you sure?";

            }
            
            ShowConfirmWindow(
                message,
                () =>
                {
                    _scenarioEditorManager.DeleteCurrentSelection();
                },
                null);
        }

        public void HandleRemoveSlot()
        {
            if (_scenarioEditorManager.SelectedObject is ScenarioEditorSection)
            {
                ScenarioEditorSection section = _scenarioEditorManager.SelectedObject as ScenarioEditorSection;
                
                // With more than one slot, the last slot is removed at once without confirmation;
                // e.g. with three slots, the one at index 2 goes. Removing the only slot instead
                // asks to delete the whole section.
                if (section.ScenarioEditorAircraftSlots.Count > 1)
                {
                    section.DeleteSlot(section.ScenarioEditorAircraftSlots[section.ScenarioEditorAircraftSlots.Count - 1]);
                    return;
                }
                
                string message = "Delete squadron and all associated aircraft data, are you sure?";

                ShowConfirmWindow(
                    message,
                    () =>
                    {
                        _scenarioEditorManager.DeleteCurrentSelection();
                    },
                    null);
            }
        }
        
        /// <summary>
        /// Does nothing unless a section is selected.
        /// </summary>
        public void HandleAddSlot()
        {
            if (_scenarioEditorManager.SelectedObject is ScenarioEditorSection)
            {
                (_scenarioEditorManager.SelectedObject as ScenarioEditorSection).AddSlot();
            }
        }
        
        public void HandleConfirmYes()
        {
            // The window closes after the callback runs, whether or not a callback was set.
            _onConfirmYes?.Invoke();
            _confirmWindow.SetActive(value: false);
        }
        
        public void HandleConfirmNo()
        {
            _onConfirmNo?.Invoke();
            _confirmWindow.SetActive(value: false);
        }

        private void ShowConfirmWindow(string text, Action onConfirmYes, Action onConfirmNo)
        {
            _confirmWindow.SetActive(value: true);
            _confirmWindowText.text = text;
            _onConfirmYes = onConfirmYes;
            _onConfirmNo = onConfirmNo;
        }

        /// <summary>
        /// Fades the "Saved" label in over 0.5 s, holds it for 3 s, then fades it out over 0.5 s,
        /// about 4 s in all.
        /// </summary>
        public void DoFileNameSequence(string filename)
        {
            _saveFileNameText.text = "Saved " + filename;
            
           DOTween.Sequence()
               .Append(
                   _saveFileNameText.DOFade(endValue: 1f, duration: 0.5f)
               )
               .AppendInterval(interval: 3f)
               .Append(
                   _saveFileNameText.DOFade(endValue: 0f, duration: 0.5f)
               );
        }
        
               
        public void ToggleFocusOverlay(bool isVisible)
        {
            // Killing the previous sequence keeps an unfinished fade from fighting the new one.
            // The new fade starts from the current alpha and takes 0.25 s.
            _focusUISequence?.Kill();

            _focusUISequence = DOTween.Sequence()
                .Append(_focusUI.DOFade(isVisible ? 1 : 0, 0.25f));
        }
    }
}
