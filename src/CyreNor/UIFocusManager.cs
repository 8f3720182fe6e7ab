/*
 * Tracks which device player 0 last used through Rewired and keeps the UI event system's selection
 * in step: keyboard and joystick get a selected element, while mouse gets none. A static instance
 * set in Awake backs the static members. A stack of previous selections lets LateUpdate restore a
 * usable element when input switches back from the mouse, discarding entries that are no longer
 * selectable. ForceControllerSelectionUpdate makes the next LateUpdate rerun the selection even
 * without a device change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;

namespace CyreNor
{
    public class UIFocusManager : MonoBehaviour
    {
        [SerializeField] private BaseInputModule _rewiredInputModule = null;
        [SerializeField] private EventSystem _rewiredEventSystem = null;
        
        /// <summary>
        /// Starts as Custom so the first active controller of any other type counts as a change in
        /// LateUpdate.
        /// </summary>
        private Rewired.ControllerType _lastType = ControllerType.Custom;
        private Stack<GameObject> _selectedObjectHistory = new Stack<GameObject>();
        
        /// <summary>
        /// The most recently awakened instance replaces any earlier one.
        /// </summary>
        private static UIFocusManager _instance = null;
        private bool _forceControllerUpdate = false;

        public static GameObject SelectedObject {  get { return _instance._rewiredEventSystem.currentSelectedGameObject; } }

        private void Awake()
        {
            _instance = this;
        }
        public static ControllerType CurrentControllerType {  get { return _instance._lastType; } }
        public static GameObject LastSelected { get { return _instance._selectedObjectHistory.Count > 0 ? _instance._selectedObjectHistory.Peek() : null; } }
        /// <summary>
        /// Reading peeks down the history, popping entries that fail IsSelectableGameObjectValid
        /// until a valid one is on top. For example, with a destroyed object, then a disabled
        /// button, then a live button from the top, two pops occur and the live button is returned
        /// while staying on the stack. Setting pushes without any check.
        /// </summary>
        private GameObject _lastSetSelectedObject
        {
            get
            {
                while (_selectedObjectHistory.Count > 0)
                {
                    GameObject potentialGO = _selectedObjectHistory.Peek();
                    if (IsSelectableGameObjectValid(potentialGO))
                    {
                        return potentialGO;
                    }
                    _selectedObjectHistory.Pop();
                }
                return null;
            }
            set { _selectedObjectHistory.Push(value); }
        }

        /// <summary>
        /// Valid means non-null, active in the hierarchy and carrying an interactable Selectable;
        /// if GetComponentInParent finds a CanvasGroup, only that nearest group is checked and it
        /// must be interactable too.
        /// </summary>
        private bool IsSelectableGameObjectValid(GameObject potentialGO)
        {
            Selectable selectable = potentialGO != null ? potentialGO.GetComponent<Selectable>() : null;
            CanvasGroup canvasGroup = selectable != null ? potentialGO.GetComponentInParent<CanvasGroup>() : null;
            if (potentialGO != null && potentialGO.activeInHierarchy && selectable != null && selectable.interactable)
            {
                if (canvasGroup != null ? canvasGroup.interactable : true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a keyboard or joystick as last active controller counts; mouse, other types or no
        /// controller yet return false.
        /// </summary>
        public static bool IsNotUsingMouse()
        {
            Controller currentController = ReInput.players.GetPlayer(0).controllers.GetLastActiveController();
            if (currentController != null)
            {
                if (currentController.type == ControllerType.Keyboard || currentController.type == ControllerType.Joystick) 
                {
                    return true;
                }
            }
            return false;
        }

        private void LateUpdate()
        {
            Controller currentController = ReInput.players.GetPlayer(0).controllers.GetLastActiveController();
            // Runs when the device type changes, or when a forced update is pending and the
            // previous type was not mouse; while on mouse, a forced update stays pending until the
            // type changes.
            if (currentController != null && (_lastType != currentController.type || (_lastType != ControllerType.Mouse && _forceControllerUpdate)))
            {
                _lastType = currentController.type;
                if (_forceControllerUpdate)
                {
                    _forceControllerUpdate = false;
                }

                if (currentController.type == ControllerType.Keyboard || currentController.type == ControllerType.Joystick)
                {
                    // If there's an existing selected object in our rewired event system, that is valid (still valid after changing devices, etc), always use that
                    if (_rewiredEventSystem.currentSelectedGameObject != null && IsSelectableGameObjectValid(_rewiredEventSystem.currentSelectedGameObject))
                    {
                        // Reselecting the current object also pushes it onto the history through
                        // SetSelectedUIObject.
                        Debug.Log("SetUpScreensManager :: Using current selected gameobject to select (" + _rewiredEventSystem.currentSelectedGameObject.name + ")");
                        SetSelectedUIObject(_rewiredEventSystem.currentSelectedGameObject);
                        return;
                    }
                    // Otherwise, if the last set caused a selection, we use that
                    if (_lastSetSelectedObject != null)
                    {
                        Debug.Log("SetUpScreensManager :: Using last selected object to select (" + _lastSetSelectedObject.name + ")");
                        SetSelectedUIObject(_lastSetSelectedObject);
                        return;
                    }
                    // Otherwise, select manager's activeMenu selected element as contingency
                    if (ScrambleEngineManager.SetUpScreensManager.ActiveMenu != null)
                    {
                        Debug.Log("SetUpScreensManager :: Using active set up screen to select (" + ScrambleEngineManager.SetUpScreensManager.ActiveMenu.name + ")");
                        SetSelectedUIObject(ScrambleEngineManager.SetUpScreensManager.ActiveMenu.GetCurrentSelectedUIGameObject());
                        return;
                    }
                }
                else
                {
                    // Switching away from keyboard or joystick saves the current selection to the
                    // history before clearing it, so returning to those devices can restore it.
                    if (_rewiredEventSystem.currentSelectedGameObject != null)
                    {
						_lastSetSelectedObject = _rewiredEventSystem.currentSelectedGameObject;
					}
					SetSelectedUIObject(null);
                }
            }
        }

        /// <summary>
        /// Clearing always reaches the event system, but a non-null object is applied only when not
        /// on mouse. Either way a non-null object is pushed onto the history, so a request made
        /// while on mouse can be restored later.
        /// </summary>
        public static void SetSelectedUIObject(GameObject uiObject)
        {
            Debug.Log("SetUpScreensManager :: Setting selected object to " + (uiObject != null ? uiObject.name : "null"));
            // Only change the selection when clearing it or when the controls are not mouse-based
            if (uiObject == null || IsNotUsingMouse())
            {
                _instance._rewiredEventSystem.SetSelectedGameObject(uiObject);
            }

            if (uiObject != null)
            {
                _instance._lastSetSelectedObject = uiObject;
            }
        }

        public static void ForceControllerSelectionUpdate() { _instance._forceControllerUpdate = true; }
    }
}
