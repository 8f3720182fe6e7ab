/*
 * A Button that restyles itself for each Unity UI selection state. DoStateTransition maps the
 * state to one of four Apply methods, which set the text and rondel colours, a uniform scale on
 * this transform and the active state of extra graphics. It also plays an FMOD one-shot UI sound
 * for hover, selection and press. The base transition still runs afterwards, so any transition set
 * on the Selectable applies on top of these changes.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class ScrambleMenuButton : Button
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

        [Header("Rondel Image")]
        [SerializeField]
        private Image _rondelImage;
        [SerializeField]
        private Color _rondelNormalColor;
        [SerializeField]
        private Color _rondelSelectedColor;
        [SerializeField]
        private Color _rondelPressedColor;
        [SerializeField]
        private Color _rondelDisabledColor;

        [Header("Scaling Animation")]
        [SerializeField]
        private float _selectedScale = 1.05f;
        [SerializeField]
        private float _pressedScale = 0.95f;

        [Header("Additonal Graphics")]
        [SerializeField]
        private System.Collections.Generic.List<GameObject> _enableOnSelect;

        /// <summary>
        /// Runs on each state change reported by the Selectable, so the hover sound plays again
        /// every time the state re-enters Highlighted or Selected, such as on returning from
        /// Pressed to Selected.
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
            // Called after the custom styling, so the Selectable's own transition, such as a
            // colour tint on its target graphic, still takes effect.
            base.DoStateTransition(state, instant);
        }

        public void ApplyNormalGraphic(bool instant)
        {
            // The text and the rondel are optional; each is styled only if it is assigned.
            if (_mainButtonText != null)
            {
                _mainButtonText.color = _textNormalColor;
            }

            if (_rondelImage != null)
            {
                _rondelImage.color = _rondelNormalColor;
            }

            // Sets this button's own transform back to unit scale, undoing the selected or pressed
            // scale.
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

            if (_rondelImage != null)
            {
                _rondelImage.color = _rondelPressedColor;
            }

            // At the default of 0.95, the button shrinks slightly while it is held.
            transform.localScale = _pressedScale * Vector3.one;
            foreach (var graphic in _enableOnSelect)
            {
                graphic.SetActive(true);
            }
        }

        /// <summary>
        /// Highlighted and Selected share this look, so mouse hover and keyboard or gamepad focus
        /// look the same.
        /// </summary>
        public void ApplySelectedHiglightedGraphic(bool instant)
        {
            if (_mainButtonText != null)
            {
                _mainButtonText.color = _textSelectedColor;
            }

            if (_rondelImage != null)
            {
                _rondelImage.color = _rondelSelectedColor;
            }

            transform.localScale = _selectedScale * Vector3.one;
            foreach (var graphic in _enableOnSelect)
            {
                graphic.SetActive(true);
            }
        }

        /// <summary>
        /// Matches Normal in scale and hidden extras, and differs only in its colours.
        /// </summary>
        public void ApplyDisabledGraphic(bool instant)
        {
            if (_mainButtonText != null)
            {
                _mainButtonText.color = _textDisabledColor;
            }

            if (_rondelImage != null)
            {
                _rondelImage.color = _rondelDisabledColor;
            }

            transform.localScale = Vector3.one;
            foreach (var graphic in _enableOnSelect)
            {
                graphic.SetActive(false);
            }
        }
    }

}
