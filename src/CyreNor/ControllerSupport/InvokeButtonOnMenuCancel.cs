/*
 * Each frame, when the Cancel action goes down on BrInput.Player, this clicks the Button on this
 * object, or failing that one in its children. The button must be active in the hierarchy and
 * interactable, and any CanvasGroup found must also be interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor.ControllerSupport {

    public class InvokeButtonOnMenuCancel : MonoBehaviour
    {
        Button _button;
        private Button Button {
            get {
                // The lookup is cached. A destroyed Button compares equal to null under Unity's
                // overloaded ==, so the getter searches again on the next access.
                if (_button == null) {
                    _button = GetComponent<Button>();
                    if (_button == null) {
                        _button = GetComponentInChildren<Button>();
                    }
                }
                return _button;
            }
        }

        CanvasGroup _canvasGroup;
        private CanvasGroup CanvasGroup {
            get {
                if (_canvasGroup == null) {
                    _canvasGroup = GetComponentInParent<CanvasGroup>();
                    if (_canvasGroup == null) {
                        _canvasGroup = GetComponent<CanvasGroup>();
                    }
                }
                return _canvasGroup;
            }
        }

        void Update()
        {
            // Check for Cancel events (B or Circle).
            if (
                BrInput.Player.GetButtonDown(
                    (int)InputConsts.Actions.Cancel)
                && Button != null
                && Button.gameObject.activeInHierarchy
                && Button.interactable) {

                // With no CanvasGroup found, the button's own active and interactable state alone
                // decides the click.
                if (CanvasGroup != null)
                {
                    if (CanvasGroup.interactable) {
                        Button.onClick.Invoke();
                    }
                }
                else 
                {
                    Button.onClick.Invoke();
                }
            }

        }
    }


}
