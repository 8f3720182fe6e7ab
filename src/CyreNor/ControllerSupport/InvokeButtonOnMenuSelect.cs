using UnityEngine;
using UnityEngine.UI;

namespace CyreNor.ControllerSupport {

    /// <summary>
    /// This component is to be fitted to any object containing a button
    /// class, such as scroll buttons in menus, and allowing them to
    /// fire when "A" (Cross or Select) is pressed on a controller.
    /// </summary>
    public class InvokeButtonOnMenuSelect : MonoBehaviour
    {
        Button _button;
        /// <summary>
        /// Looks on this object first, then its children, and caches the result; a missing button
        /// is searched for again on later frames.
        /// </summary>
        private Button Button {
            get {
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
        /// <summary>
        /// Checks this object and its parents for a canvas group, caching the first found.
        /// </summary>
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

        /// <summary>
        /// Every active instance reacts to the same press, so two visible select buttons both fire
        /// on one press.
        /// </summary>
        void Update()
        {
            // Check for Select events (A or x presses).
            if (
                BrInput.Player.GetButtonDown(
                    (int)InputConsts.Actions.Select)
                && Button != null
                && Button.gameObject.activeInHierarchy
                && Button.interactable
                ) {

                // An enclosing canvas group that is not interactable blocks the press even when
                // the button itself is interactable.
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
