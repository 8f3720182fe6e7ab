/*
 * Wraps a Slider as a focusable option. Init sets the start value silently and registers a
 * listener that updates the label and forwards changes to the caller; focused axis steps move the
 * slider, which fires that listener.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine.Events;
using Rewired;
using System;

namespace CyreNor.Options
{
    public class OptionMenuSlider : FocusableOptionMenuEntry
    {
        [SerializeField] protected Slider _slider;
        [SerializeField] protected TextMeshProUGUI _sliderValueText;

        private Action<float> _onValueChanged;

        public virtual void Init(float currentValue, Action<float> onValueChanged)
        {
            _onValueChanged = onValueChanged;

            _slider.SetValueWithoutNotify(currentValue);

            // The listener reads _onValueChanged as it fires; while that is null, neither the
            // label nor a callback is updated.
            _slider.onValueChanged.AddListener((float value) =>
            {
                if (_onValueChanged != null)
                {
                    SetSliderValueText(value);
                    _onValueChanged(value);
                }

            });

            SetSliderValueText(currentValue);
        }

        protected virtual void SetSliderValueText(float value)
        {
            if (_sliderValueText != null)
            {
                // Shows the value as a percentage with at most one decimal: 0.5 gives "50", 0.123
                // gives "12.3".
                _sliderValueText.text = (value * 100f).ToString("###.#");
            }
        }

        protected override void HandleAxisPositive()
        {
            base.HandleAxisPositive();

            if (_hasFocus)
            {
                // Whole-number sliders move by 1, others by this frame's deltaTime (about 0.0167
                // at 60 fps).
                _slider.value += _slider.wholeNumbers ? 1f : Time.deltaTime;
            }
        }

        protected override void HandleAxisNegative()
        {
            base.HandleAxisNegative();

            if (_hasFocus)
            {
                _slider.value -= _slider.wholeNumbers ? 1f : Time.deltaTime;
            }
        }
    }
}
