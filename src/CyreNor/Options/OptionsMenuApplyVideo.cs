/*
 * Confirmation panel for video changes with a countdown that reverts on its own.
 * ShowApplyConfirmation stores the confirm and revert callbacks, opens the panel and restarts the
 * timer coroutine. The coroutine updates the revert button label each frame and calls HandleRevert
 * when the time runs out. It stops quietly if the panel is closed. HandleConfirm and HandleRevert
 * each run their callback, close the panel and stop the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace CyreNor.Options
{

    public class OptionsMenuApplyVideo : MonoBehaviour
    {
        #region FIELDS

        [SerializeField]
        GameObject _parentGO;

        [SerializeField]
        TextMeshProUGUI _revertButtonText;

        [SerializeField]
        Selectable _acceptButton, _revertButton;

        Action _confirmCallback, _revertCallback;
        #endregion FIELDS

        #region PUBLIC METHODS

        public void ShowApplyConfirmation(Action onConfirm, Action onRevert, float time)
        {
            _confirmCallback = onConfirm;
            _revertCallback = onRevert;
            _parentGO.SetActive(true);
            // Stops any earlier countdown, so a second request restarts from the full time instead
            // of running two timers.
            StopAllCoroutines();
            StartCoroutine(RunRevertTimer(time));
            // Without a mouse, focus starts on the revert button.
            if (UIFocusManager.IsNotUsingMouse() == true)
            {
                UIFocusManager.SetSelectedUIObject(_revertButton.gameObject);
            }
        }
        #endregion PUBLIC METHODS

        #region PRIVATE METHODS

        IEnumerator RunRevertTimer(float time)
        {
            float timer = time;
            while (timer > 0)
            {
                timer -= Time.deltaTime;
                // Closing the panel by any route ends the countdown without reverting.
                if (_parentGO.activeInHierarchy == false)
                {
                    break;
                }
                if (timer <= 0)
                {
                    // HandleRevert also stops all coroutines on this component, which includes
                    // this one.
                    HandleRevert();
                    break;
                }

                // "##" rounds to whole seconds, e.g. 9.6 shows "Revert 10s"; below 0.5 s the
                // number is empty because "#" drops a lone zero.
                _revertButtonText.text = $"Revert {timer.ToString("##")}s";
                yield return null;
            }
        }

        public void HandleConfirm()
        {
            _confirmCallback?.Invoke();
            _parentGO.SetActive(false);
            StopAllCoroutines();
        }

        public void HandleRevert()
        {
            _revertCallback?.Invoke();
            _parentGO.SetActive(false);
            StopAllCoroutines();
        }

        #endregion PRIVATE METHODS
    }
}
