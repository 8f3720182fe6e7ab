/*
 * Adds a focus mode to an option entry: a press made without the mouse enters it, and another
 * press, Cancel, or the mouse becoming the last active controller leaves it. While focused, the
 * entry's Selectable navigation is switched off and an optional object is shown; leaving focus
 * puts both back. Subclasses read _hasFocus to decide whether axis input edits their value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine.Events;
using System.Linq;
using Rewired;

namespace CyreNor.Options
{
    public class FocusableOptionMenuEntry : OptionMenuEntry
    {
        [SerializeField] private GameObject _enableOnFocus;

        protected bool _hasFocus = false;

        /// <summary>
        /// Holds the navigation saved by GainFocus for LoseFocus to restore; within this class
        /// LoseFocus is only reached while _hasFocus is true, so it always restores a value
        /// GainFocus stored.
        /// </summary>
        protected Navigation _cacheNavigationOnGainFocus;

        #region Inputs

        public override void HandleButtonPress()
        {
            base.HandleButtonPress();

            if (_hasFocus)
            {
                LoseFocus();
            }
            else
            {
                // Focus is only entered from a non-mouse press, so clicking an entry never puts it
                // into focus mode.
                if (UIFocusManager.IsNotUsingMouse())
                {
                    GainFocus();
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            if (_hasFocus)
            {
                if (BrInput.Player.GetButtonDown(InputConsts.Actions.Cancel))
                {
                    LoseFocus();
                }
                else if (BrInput.Player.controllers.GetLastActiveController() != null && BrInput.Player.controllers.GetLastActiveController().type == ControllerType.Mouse)
                {
                    LoseFocus();
                }
            }
        }

        #endregion

        #region Focus

        protected virtual void GainFocus()
        {
            _hasFocus = true;

            // Disable navigation on this UI button to stop our (mis)use of focus from interfering with Unity's automatic focusing of UI buttons.
            _cacheNavigationOnGainFocus = navigation;
            navigation = new Navigation() { mode = Navigation.Mode.None };

            if (_enableOnFocus != null)
            {
                _enableOnFocus.SetActive(true);
            }
        }

        protected virtual void LoseFocus()
        {
            _hasFocus = false;

            navigation = _cacheNavigationOnGainFocus;

            if (_enableOnFocus != null)
            {
                _enableOnFocus.SetActive(false);
            }
        }

        #endregion

    }
}
