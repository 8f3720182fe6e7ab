/*
 * Lets a UI element report hover text by testing the mouse against its own screen rectangle every
 * frame instead of relying on pointer events. It registers itself with the tooltip manager on
 * Start and unregisters on destroy. Update turns rectangle hits into enter and exit transitions.
 * The manager can read HasMouseFocus, the text from the overridable GetTooltipText, and an
 * optional anchor rect for placement.
 */
using UnityEngine;

namespace CyreNor {
    public class TooltipComponent : MonoBehaviour {
        [TextArea]
        [SerializeField] protected string _tooltipText;

        [SerializeField] RectTransform _associatedTooltipPosition;

        [Tooltip("With a game object assigned here, the tooltip will only show if the object has at least one child game object")]
        [SerializeField] Transform _childrenDependancyActivation;

        public string TooltipText { get { return _tooltipText; } }
        bool _isInsideTooltip;
        public bool HasMouseFocus { get { return _isInsideTooltip; } }

        public RectTransform AssociatedTooltipPosition { get { return _associatedTooltipPosition; } }

        RectTransform _tooltipRectTransform;

        // No longer have an event subscription due to requirements for mouse to stop hovering
        private void Start() {
            _tooltipRectTransform = GetComponent<RectTransform>();
            TooltipManager.Instance.RegisterTooltip(this);
        }
        private void OnDestroy() {
            TooltipManager.Instance.UnregisterTooltip(this);
        }

        public void OnPointerEnter() {
            //only pass through if the specified children dependant object has at least one child
            if ((_childrenDependancyActivation != null && _childrenDependancyActivation.childCount > 0) || _childrenDependancyActivation == null) {
                _isInsideTooltip = true;
            } else {
                gameObject.SetActive(false);
            }
        }
        public void OnPointerExit() {
            _isInsideTooltip = false;
        }

        /// <summary>
        /// Clearing the flag here means a disabled or self-deactivated tooltip is never left
        /// reported as focused.
        /// </summary>
        public void OnDisable() {
            _isInsideTooltip = false;
        }

        public void Highlight() {
        }

        public void StopHighlight() {
        }

        public void Update() {
            if (IsInsideHoverArea()) {
                // The flag is set before OnPointerEnter runs. That call may still turn the object
                // off, in which case OnDisable clears the flag again.
                if (!_isInsideTooltip) {
                    _isInsideTooltip = true;
                    OnPointerEnter();
                }
            } else {
                if (_isInsideTooltip) {
                    _isInsideTooltip = false;
                    OnPointerExit();
                }
            }
        }

        bool IsInsideHoverArea() {

            // The rectangle is projected through the UI effects camera, so hits line up with
            // Input.mousePosition only when that camera renders this element.
            var buttonScreenRect = RectTransformToScreenSpace(_tooltipRectTransform, ScrambleEngineManager.UIFXCamera);

            float xMin = buttonScreenRect.xMin;
            float xMax = buttonScreenRect.xMax;
            float yMin = buttonScreenRect.yMin;
            float yMax = buttonScreenRect.yMax;
            // The comparisons are strict, so a pointer exactly on an edge counts as outside.
            return (Input.mousePosition.x > xMin && Input.mousePosition.x < xMax && Input.mousePosition.y < yMax && Input.mousePosition.y > yMin);
        }

        public virtual string GetTooltipText() {
            return _tooltipText;
        }

        public Rect RectTransformToScreenSpace(RectTransform transform, Camera cam, bool cutDecimals = false) {

            Vector3[] v = new Vector3[4];
            Vector3[] screenPos = new Vector3[4];

            transform.GetWorldCorners(v);

            for (int i = 0; i < 4; i++) {
                screenPos[i] = cam.WorldToScreenPoint(v[i]);

                // The int cast truncates toward zero, so 12.7 becomes 12.
                if (cutDecimals) {
                    screenPos[i].x = (int)screenPos[i].x;
                    screenPos[i].y = (int)screenPos[i].y;
                }
            }

            // GetWorldCorners returns bottom-left, top-left, top-right and bottom-right, so
            // corners 0 and 2 give the rectangle's origin and size.
            var rect = new Rect(screenPos[0].x, screenPos[0].y,
                screenPos[2].x - screenPos[0].x,
                screenPos[2].y - screenPos[0].y);

            return rect;
        }

    }
}
