/*
 * A Slider that restyles its label, its handle image, its scale and its extra graphics for each
 * Unity UI selection state. DoStateTransition picks one of four Apply methods, plays an FMOD
 * one-shot UI sound on hover, selection and press, and then lets the base Slider transition run as
 * well. The instant flag is passed through, but no Apply method reads it, so every change is
 * immediate.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class ScrambleMenuSlider : Slider
    {
        [Header("Main Button Text")]
        [SerializeField]
        private TextMeshProUGUI _mainButtonText;
        [SerializeField]
        private Color _textNormalColor;
        [SerializeField]
        private Color _textSelectedColor;
        [SerializeField]
        private Color _textPressedColor;
        [SerializeField]
        private Color _textDisabledColor;

        [Header("Handle Image")]
        [SerializeField]
        private Image _handleImage;
        [SerializeField]
        private Color _handleNormalColor;
        [SerializeField]
        private Color _handleSelectedColor;
        [SerializeField]
        private Color _handlePressedColor;
        [SerializeField]
        private Color _handleDisabledColor;

        [Header("Scaling Animation")]
        [SerializeField]
        private float _selectedScale = 1.05f;
        /// <summary>
        /// Applied while pressed; at 0.95, a scale of 1 becomes 0.95 on all three axes.
        /// </summary>
        [SerializeField]
        private float _pressedScale = 0.95f;

        [Header("Additonal Graphics")]
        [SerializeField]
        private System.Collections.Generic.List<GameObject> _enableOnSelect;

        /// <summary>
        /// Pressed is entered once per press, so dragging the handle plays the click sound once,
        /// when the press begins.
        /// </summary>
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    ApplyNormalGraphic(instant);
                    break;


                case SelectionState.Highlighted:
                    ApplySelectedHiglightedGraphic(instant);
                    FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
                    break;

                case SelectionState.Pressed:
                    ApplyPressedGraphic(instant);
                    FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.ButtonClick);
                    break;

                case SelectionState.Selected:
                    ApplySelectedHiglightedGraphic(instant);
                    FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
                    break;

                case SelectionState.Disabled:
                    ApplyDisabledGraphic(instant);
                    break;
            }
            // The base call runs after the custom styling, which keeps Slider's own transition in
            // effect.
            base.DoStateTransition(state, instant);
        }

        public void ApplyNormalGraphic(bool instant)
        {
            // The label is optional; without it, only the handle, scale and extras change.
            if (_mainButtonText != null)
            {
                _mainButtonText.color = _textNormalColor;
            }

            if (_handleImage != null)
            {
                _handleImage.color = _handleNormalColor;
            }

            // Resets the scale of the whole slider, not just the handle.
            transform.localScale = Vector3.one;
            foreach (var graphic in _enableOnSelect)
            {
                graphic.SetActive(false);
            }
        }

        public void ApplyPressedGraphic(bool instant)
        {
            if (_mainButtonText != null)
            {
                _mainButtonText.color = _textPressedColor;
            }

            if (_handleImage != null)
            {
                _handleImage.color = _handlePressedColor;
            }

            transform.localScale = _pressedScale * Vector3.one;
            foreach (var graphic in _enableOnSelect)
            {
                graphic.SetActive(true);
            }
        }

        /// <summary>
        /// Shared by Highlighted and Selected; the slider stays enlarged to _selectedScale for as
        /// long as it keeps focus.
        /// </summary>
        public void ApplySelectedHiglightedGraphic(bool instant)
        {
            if (_mainButtonText != null)
            {
                _mainButtonText.color = _textSelectedColor;
            }

            if (_handleImage != null)
            {
                _handleImage.color = _handleSelectedColor;
            }

            transform.localScale = _selectedScale * Vector3.one;
            foreach (var graphic in _enableOnSelect)
            {
                graphic.SetActive(true);
            }
        }

        public void ApplyDisabledGraphic(bool instant)
        {
            if (_mainButtonText != null)
            {
                _mainButtonText.color = _textDisabledColor;
            }

            if (_handleImage != null)
            {
                _handleImage.color = _handleDisabledColor;
            }

            // Disabled restores unit scale and hides the extras, as Normal does; only the colours
            // differ.
            transform.localScale = Vector3.one;
            foreach (var graphic in _enableOnSelect)
            {
                graphic.SetActive(false);
            }
        }
    }

}
