/*
 * Pause menu panel that turns a configured list of objects on when shown and off when hidden. It
 * keeps the callback given to Show and runs it on hide. Unpausing runs the base behaviour, then
 * hides the panel.
 */
namespace CyreNor.Options
{
    using System.Collections.Generic;
    using System;

    using UnityEngine;

    public class PauseMenuOptions : PauseMenu
    {
        [SerializeField]
        private List<GameObject> _enableOnShow;

        private Action _onHide;

        public void Show(Action onHideCallback = null)
        {
            foreach (var ui in _enableOnShow)
            {
                ui.SetActive(true);
            }
            _onHide = onHideCallback;
        }

        public void Hide()
        {
            foreach (var ui in _enableOnShow)
            {
                ui.SetActive(false);
            }
            // The callback is kept after it runs, so each later Hide calls it again until a new
            // Show replaces it.
            if (_onHide != null)
            {
                _onHide();
            }
        }


        public override void OnUnpause()
        {
            base.OnUnpause();
            Hide();
        }
    }
}
