/*
 * Places a targeting helper marker over a world point on the canvas and shows or hides the whole
 * helper through its canvas group alpha. A button click hands boresight target selection to the
 * selection targeting controller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyreNor {
    public class TargettingHelperUI : UIBaseObject {
        [SerializeField] CanvasGroup _canvasGroup;

        [SerializeField] RectTransform _centreRect;

        Canvas _parentCanvas;

        void Awake() {
            _parentCanvas = GetComponentInParent<Canvas>();
            _centreRect.gameObject.SetActive(false);
        }


        public void ToggleTargettingHelper(bool enabled, Vector3 orthoWorldPoint) {
            _centreRect.gameObject.SetActive(enabled);
            if (enabled) {
                var canvasRect = _parentCanvas.GetComponent<RectTransform>();
                // Falls back to Camera.main when the canvas has no world camera assigned.
                var viewportPosition = (_parentCanvas.worldCamera == null ? Camera.main : _parentCanvas.worldCamera).WorldToViewportPoint(orthoWorldPoint);
                // Maps the viewport's 0..1 range to an offset from the canvas centre. On a
                // 1920-wide canvas, viewport x 0.75 gives 1440 - 960 = 480.
                var worldObject_ScreenPosition = new Vector2(
                ((viewportPosition.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f)),
                ((viewportPosition.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)));

                _centreRect.anchoredPosition = worldObject_ScreenPosition;
            }
        }

        public override void UpdateRenderers() {
            _canvasGroup.alpha = _state_Hiding ? 0 : 1;
        }

        public void HandleButtonClicked() {
            Debug.LogError($"fgh");
            SelectionTargettingController.Instance.SelectBoresightTarget();
        }

    }
}
