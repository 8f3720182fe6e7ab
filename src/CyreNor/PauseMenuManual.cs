/*
 * A pause menu whose extra objects are switched on by Show and off by Hide; unpausing hides them
 * and runs the callback passed to the last Show.
 */
namespace CyreNor
{
    using System.Collections.Generic;
    using UnityEngine;
    using Rewired;
    using System;

    public class PauseMenuManual : PauseMenu
    {
        [SerializeField] private List<GameObject> _enableOnShow;

        private Action _onHide;

        public void Show(Action onHideCallback = null)
        {
            foreach (var go in _enableOnShow)
            {
                go.SetActive(true);
            }

            // Replaced on every Show, so a Show without a callback clears an earlier one.
            _onHide = onHideCallback;
        }

        public void Hide()
        {
            foreach (var go in _enableOnShow)
            {
                go.SetActive(false);
            }

            if (_onHide != null) _onHide();
        }

        public override void OnUnpause()
        {
            base.OnUnpause();
            Hide();
        }
    }
}
