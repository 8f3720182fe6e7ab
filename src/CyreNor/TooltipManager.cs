/*
 * Runs one shared tooltip window for every registered tooltip component. Each frame, Update
 * toggles the minimized state on F1 and picks the first registered component that has mouse focus.
 * UpdateRenderers then shows or hides the window, fills its header and body text, and places it
 * according to the display mode. Fading is a per-frame Lerp of the canvas group's alpha. It only
 * fades in after a coroutine has waited for the hover delay and set the fading-in flag. Start must
 * run before positioning, because it records the window's authored position for the fixed absolute
 * mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using CyreNor;

namespace CyreNor
{
    public class TooltipManager : UIBaseObject
    {
        //References
        [SerializeField] private GameObject _windowContainer;
        [SerializeField] private RectTransform _windowRectTransform;
        [SerializeField] private TextMeshProUGUI _headerTextObject;
        [SerializeField] private TextMeshProUGUI _textDisplayer;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private CanvasScaler _canvasScaler;
        [SerializeField] private RectTransform _bodyRectTransform;
        List<TooltipComponent> _registeredTooltips = new List<TooltipComponent>();
        TooltipComponent _activeTooltip;

        //Parameters
        [Range(0,1)][SerializeField] float _fadeSpeed = 0.5f;
        [SerializeField] float _hoverTimeUntilShown = 0.5f;
        [SerializeField] float _delayToReappear = 0.75f;
        bool _canBeActivated = true;
        [SerializeField] TooltipDisplayMode _displayMode;
        [System.Serializable]
        enum TooltipDisplayMode
        {
            FixedAbsolute,
            FixedRelative,
            Dynamic
        }
        [SerializeField] string _param_headerText_Shown = "<u>Tooltip</u>\t(F1 Hide)";
        [SerializeField] string _param_headeerText_Hidden = "<u>Tooltip</u>\t(F1 Show)";

        // State
        bool _isFadingIn = false;
        bool _state_minimized = false;
        bool _state_showingWindow = false;
        Vector3 _absoluteFixedTooltipPosition = Vector3.zero;

        // Members
        private static TooltipManager _instance;
        /// <summary>
        /// Lazily resolves the singleton: it uses the cached instance, else an existing
        /// TooltipManager in the scene, else a new empty GameObject with a TooltipManager added.
        /// </summary>
        public static TooltipManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<TooltipManager>();
                    if (_instance == null)
                    {
                        var newInstance = new GameObject();
                        _instance = newInstance.AddComponent<TooltipManager>();
                    }
                }
                return _instance;
            }
        }


        protected virtual void Awake()
        {
            //singleton setup
            if (_instance == null)
            {
                _instance = this;
            }
            else if (_instance != this)
            {
                // Only this duplicate component is destroyed; its GameObject stays.
                Destroy(this);
            }
        }
        protected override void Start()
        {
            base.Start();
            _windowContainer.gameObject.SetActive(false);
            _canvasGroup.alpha = 0;
            // The anchored position authored in the scene is kept as the fixed spot used by the
            // FixedAbsolute display mode.
            _absoluteFixedTooltipPosition = _windowRectTransform.anchoredPosition;
        }

        public void SetTooltipEnable(bool enable)
        {
            // Read every frame by UpdateRenderers, which sets the window container's active state
            // to this value.
            _canBeActivated = enable;
        }
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                // F1 flips between the full tooltip and a header-only view, independently of which
                // tooltip is hovered.
                _state_minimized = !_state_minimized;
            }
            bool foundState = false;
            // Registration order decides priority: the first focused component in the list becomes
            // active, even if several report focus.
            for (int i = 0; i < _registeredTooltips.Count; i++)
            {
                var tooltip = _registeredTooltips[i];
                if (tooltip.HasMouseFocus)
                {
                    _activeTooltip = tooltip;
                    foundState = true;
                    break;
                }
            }
            if (!foundState)
            {
                _activeTooltip = null;
            }
            UpdateRenderers();
        }

        public override void UpdateRenderers()
        {
            // While the inherited hiding flag is set, the window is deactivated and none of the
            // state below changes.
            if (_state_Hiding)
            {
                _windowContainer.SetActive(false);
                return;
            }
            else
            {
                // render behavior
                if (_activeTooltip != null)
                {
                    // make active tooltip visible
                    if (!_state_showingWindow)
                    {
                        // Showing only starts the hover delay; alpha stays near zero until
                        // DelayToFadeIn sets the fading-in flag.
                        ShowTooltip();
                    }

                    // change and present data
                    if (_state_minimized)
                    {
                        // Minimized view keeps the header, with its show-hint text, and blanks the
                        // body.
                        _headerTextObject.text = _param_headeerText_Hidden;
                        _textDisplayer.text = "";
                    }
                    else
                    {
                        _headerTextObject.text = _param_headerText_Shown;
                        _textDisplayer.text = _activeTooltip.GetTooltipText();
                    }

                    // adjust box position to fit text data
                    AdjustWindowHeight();
                    AdjustWindowPosition();
                }
                else
                {
                    if (_state_showingWindow)
                    {
                        HideTooltip();
                    }
                }

                // static render behavior management
                if (_isFadingIn)
                {
                    if (_activeTooltip != null)
                    {
                        // Exponential approach applied once per frame, so it depends on frame
                        // rate: with _fadeSpeed 0.5, alpha goes 0 → 0.5 → 0.75 → 0.875.
                        _canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, 1.0f, _fadeSpeed);
                    }
                    else
                    {
                        _canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, 0.0f, _fadeSpeed);
                    }
                }
                else
                {
                    _canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, 0.0f, _fadeSpeed);
                }

                // Runs every frame after the fade, so SetTooltipEnable(false) keeps the container
                // inactive even while a tooltip is focused.
                _windowContainer.gameObject.SetActive(_canBeActivated);
            }
        }

        #region Private Behavorial Methods

        public void ShowTooltip()
        {
            StartCoroutine(DelayToFadeIn());
            _state_showingWindow = true;
        }

        void AdjustWindowHeight()
        {
            // Copies the whole sizeDelta, width included, so the window frame matches the text
            // body's current size.
            _windowRectTransform.sizeDelta = _bodyRectTransform.sizeDelta;
        }

        internal void HideTooltip()
        {
            _isFadingIn = false;
            _state_showingWindow = false;
        }

        void AdjustWindowPosition()
        {
            RectTransform hoveredRect = _activeTooltip.GetComponent<RectTransform>();
            // The hovered element's position, not the cursor, picks the quadrant; for example
            // viewport (0.7, 0.3) gives anchorDirection (1, 0), so the window grows left and up
            // from that corner.
            var mousePositionInViewport = ScrambleEngineManager.UIFXCamera.WorldToViewportPoint(hoveredRect.position);
            Vector2 anchorDirection = Vector3.zero;
            if (mousePositionInViewport.x > 0.5f)
            {
                anchorDirection.x = 1.0f;
            }
            if (mousePositionInViewport.y > 0.5f)
            {
                anchorDirection.y = 1.0f;
            }

            switch (_displayMode)
            {
                case TooltipDisplayMode.FixedAbsolute:
                    // The Vector3.one values convert to (1, 1), pinning the window by its
                    // top-right corner to the canvas's top-right corner.
                    _windowRectTransform.anchorMin = Vector3.one;
                    _windowRectTransform.anchorMax = Vector3.one;
                    _windowRectTransform.pivot = Vector3.one;
                    _windowRectTransform.anchoredPosition = _absoluteFixedTooltipPosition;
                    break;

                case TooltipDisplayMode.FixedRelative:
                    _windowRectTransform.anchorMin = anchorDirection;
                    _windowRectTransform.anchorMax = anchorDirection;
                    _windowRectTransform.pivot = anchorDirection;
                    // Places the window at the component's own marker transform, with the pivot
                    // turned toward the screen centre.
                    _windowRectTransform.position = _activeTooltip.AssociatedTooltipPosition.position;
                    break;

                case TooltipDisplayMode.Dynamic:
                    // change pivot of popup rect towards nearest out of bounds extense
                    _windowRectTransform.pivot = anchorDirection;
                    _windowRectTransform.anchorMin = Vector3.zero;
                    _windowRectTransform.anchorMax = Vector3.zero;
                    var refResolution = _canvasScaler.referenceResolution;
                    var screenResolution = new Vector2(Screen.width, Screen.height);
                    // Scales screen pixels into canvas reference units component by component;
                    // with reference 1920x1080 on a 3840x2160 screen, conversion is (0.5, 0.5) and
                    // a mouse at (1000, 600) gives anchored position (500, 300) from the
                    // bottom-left anchor.
                    var conversion = refResolution / screenResolution;
                    var inputPosition = Input.mousePosition;
                    var convertedInput = inputPosition * conversion;
                    _windowRectTransform.anchoredPosition = convertedInput;
                    break;
            }

        }
        IEnumerator DelayToFadeIn()
        {
            yield return new WaitForSeconds(_hoverTimeUntilShown);
            // Only here is fading in enabled; HideTooltip clears the flag.
            _isFadingIn = true;
        }
        #endregion

        #region Public component registration methods
        public void RegisterTooltip(TooltipComponent tooltipComponent)
        {
            _registeredTooltips.Add(tooltipComponent);
        }
        public void UnregisterTooltip(TooltipComponent tooltipComponent)
        {
            // Removes a single occurrence, so a component registered twice stays in the list once.
            _registeredTooltips.Remove(tooltipComponent);
        }
        public void HighlightAllTooltipComponents()
        {
            for (int i = 0; i < _registeredTooltips.Count; i++)
            {
                _registeredTooltips[i].Highlight();
            }
        }
        public void StopHighlightAllTooltipComponents()
        {
            for (int i = 0; i < _registeredTooltips.Count; i++)
            {
                _registeredTooltips[i].StopHighlight();
            }
        }
        #endregion
    }
}
