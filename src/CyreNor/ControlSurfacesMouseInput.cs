/*
 * Turns a left-button drag on a UI element, or a held middle mouse button anywhere, into per-frame
 * control deltas sent to a callback. A second callback receives a look on/off state driven by
 * hover and drag. Init supplies both callbacks, and Awake registers the pointer listeners on the
 * EventTrigger. Update converts the pixel movement since the last frame into a fraction of half
 * the screen. It then applies the inversion options and a multiplier that depends on whether the
 * game camera is viewing the ghost.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyreNor
{
    public class ControlSurfacesMouseInput : MonoBehaviour
    {
        [SerializeField] private EventTrigger _eventTrigger;

        /// <summary>
        /// True from a left press on the element, or a middle press anywhere, until release or
        /// disable.
        /// </summary>
        public bool MouseDown => _mouseDown;
        private bool _mouseDown;

        public bool MouseOver => _mouseOver;
        private bool _mouseOver;

        /// <summary>
        /// Moved forward every drag frame, so each delta covers only one frame's motion.
        /// </summary>
        private Vector2 _lastMousePosition;

        private Action<bool> _toggleSelectedLookCallback;
        private Action<Vector2> _controlsChangedCallback;

        private const float JOYSTICK_MULTIPLIER = 5f;
        private const float JOYSTICK_MULTIPLIER_GHOST = 1f;

        private const bool MIDDLE_MOUSE_TO_DO_MOUSE_INPUT = true;

        /// <summary>
        /// Until this is called both callbacks are null: look toggles are skipped and drags send
        /// nothing.
        /// </summary>
        public void Init(Action<bool> toggleSelectedLookCallback, Action<Vector2> controlsChangedCallback)
        {
            _toggleSelectedLookCallback = toggleSelectedLookCallback;
            _controlsChangedCallback = controlsChangedCallback;
        }

        private void Awake()
        {
            _eventTrigger.AddListener(EventTriggerType.PointerEnter, (PointerEventData data) =>
            {
                _mouseOver = true;
                _toggleSelectedLookCallback?.Invoke(true);
            });

            _eventTrigger.AddListener(EventTriggerType.PointerExit, (PointerEventData data) => 
            { 
                // Leaving mid-drag keeps the look on; PointerUp turns it off later if the pointer
                // is still outside.
                if (!_mouseDown)
                {
                    _toggleSelectedLookCallback?.Invoke(false);
                }
                _mouseOver = false;
            });

            _eventTrigger.AddListener(EventTriggerType.PointerDown, (PointerEventData data) =>
            {
                // Only the left button starts a drag from the element.
                if (data.button == PointerEventData.InputButton.Left)
                {
                    _mouseDown = true;
                    _lastMousePosition = data.position;
                }
            });

            _eventTrigger.AddListener(EventTriggerType.PointerUp, (PointerEventData data) =>
            {
                if (data.button == PointerEventData.InputButton.Left)
                {
                    _mouseDown = false;
                    if (!_mouseOver)
                        _toggleSelectedLookCallback?.Invoke(false);
                }
            });
        }

        private void OnDisable()
        {
            // Ends any drag and forces the look off, because a release that happens while disabled
            // is never seen.
            _mouseDown = false;
            _toggleSelectedLookCallback?.Invoke(false);
        }

        void Update()
        {
            if (_mouseDown && _controlsChangedCallback != null)
            {
                Vector2 newPosition = Input.mousePosition;
                Vector2 delta = newPosition - _lastMousePosition;

                // Example on 1920x1080: moving 96 px right and 54 px up gives (96/960, 54/540) =
                // (0.1, 0.1). Times 5 that is (0.5, 0.5), or (0.1, 0.1) while viewing the ghost.
                // The halving is integer division.
                Vector2 normalized_delta = new Vector2(delta.x / (Screen.width/2), delta.y / (Screen.height/2));

                if (CyreNor.Options.OptionsModel.InvertControlY)
                {
                    normalized_delta.y = -1f * normalized_delta.y;
                }
                if (CyreNor.Options.OptionsModel.InvertControlX)
                {
                    normalized_delta.x = -1f * normalized_delta.x;
                }

                float overall_multiplier = ScrambleEngineManager.ScrambleCam_Game.IsViewingGhost ? JOYSTICK_MULTIPLIER_GHOST : JOYSTICK_MULTIPLIER;
                _controlsChangedCallback(overall_multiplier * normalized_delta);
                _lastMousePosition = newPosition;
            }

            //Update with middle mouse input as well
            if (MIDDLE_MOUSE_TO_DO_MOUSE_INPUT)
            {
                // A middle press starts a drag without any hover check and turns the look on.
                if (BrInput.Player.GetButtonDown(InputConsts.Actions.ACTION_MENU_MIDDLE_MOUSE_CLICK))
                {
                    _mouseDown = true;
                    _lastMousePosition = Input.mousePosition;
                    _toggleSelectedLookCallback?.Invoke(true);
                }

                if (BrInput.Player.GetButtonUp(InputConsts.Actions.ACTION_MENU_MIDDLE_MOUSE_CLICK))
                {
                    _mouseDown = false;
                    // As with the left button, the look stays on if the pointer is still over the
                    // element.
                    if (!_mouseOver)
                        _toggleSelectedLookCallback?.Invoke(false);
                }
            }
        }
    }
}
