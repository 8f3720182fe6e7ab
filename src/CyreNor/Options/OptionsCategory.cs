/*
 * One category tab in the options menu. Start subscribes to the button's five graphic-state
 * events. Each handler scales the first child (1.1 when highlighted or selected, 0.9 when pressed,
 * 1 otherwise) and plays a UI sound on highlight, select and press. ToggleIsChosen stores the
 * chosen flag and sets the roundel and name colour to match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor.Options
{
    public class OptionsCategory : MonoBehaviour
    {
        #region FIELDS

        [SerializeField]
        Color _deselectedTextColor, _selectedTextColor;

        [SerializeField]
        TextMeshProUGUI _nameText;

        [SerializeField]
        Image _selectedRondel;

        [SerializeField]
        ButtonWithCallback _callbackButton;

        /// <summary>
        /// Changed only by ToggleIsChosen; the disabled graphic hides the chosen look but leaves
        /// this flag as it is.
        /// </summary>
        bool _isChosen;
        #endregion FIELDS

        #region PROPERTIES
        public ButtonWithCallback CallbackButton
        {
            get { return _callbackButton; }
        }

        public bool IsChosen
        {
            get { return _isChosen; }
        }
        #endregion PROPERTIES

        #region UNITY METHODS

        public void Start()
        {
            // Subscribed once in Start, so the handlers need the button to exist by then.
            _callbackButton.ApplyDisabledGraphic += ApplyDisabledGraphic;
            _callbackButton.ApplyHighlightedGraphic += ApplyHighlightedGraphic;
            _callbackButton.ApplyNormalGraphic += ApplyNormalGraphic;
            _callbackButton.ApplyPressedGraphic += ApplyPressedGraphic;
            _callbackButton.ApplySelectedGraphic += ApplySelectedGraphic;
        }
        #endregion UNITY METHODS

        #region PUBLIC METHODS

        public void ToggleIsChosen(bool isChosen)
        {
            _isChosen = isChosen;
            _selectedRondel.gameObject.SetActive(_isChosen);
            _nameText.color = _isChosen ? _selectedTextColor : _deselectedTextColor;
        }

        protected void ApplyNormalGraphic(bool instant)
        {
            // Every handler scales child index 0, so the object needs at least one child; the
            // instant flag is ignored.
            transform.GetChild(0).localScale = Vector3.one;
        }

        protected void ApplyHighlightedGraphic(bool instant)
        {
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
            FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
        }

        protected void ApplyPressedGraphic(bool instant)
        {
            transform.GetChild(0).localScale = 0.9f * Vector3.one;
            FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.ButtonClick);
        }

        protected void ApplySelectedGraphic(bool instant)
        {
            // Same scale and sound as the highlight, so keyboard or gamepad selection looks like
            // mouse hover.
            transform.GetChild(0).localScale = 1.1f * Vector3.one;
            FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
        }

        /// <summary>
        /// Greys the tab out even if it is chosen, but does not clear _isChosen.
        /// </summary>
        protected void ApplyDisabledGraphic(bool instant)
        {
            _nameText.color = _deselectedTextColor;
            _selectedRondel.gameObject.SetActive(false);
            transform.GetChild(0).localScale = Vector3.one;
        }
        #endregion PUBLIC METHODS
    }
}
