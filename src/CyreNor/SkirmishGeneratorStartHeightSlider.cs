/*
 * Shows a named altitude band for the slider value instead of a number.
 */
using UnityEngine;

namespace CyreNor
{
    public class SkirmishGeneratorStartHeightSlider : SkirmishGeneratorRandomSlider
    {

        /// <summary>
        /// Replaces the base Start rather than calling it, so only this one listener is added.
        /// </summary>
        protected override void Start()
        {
            _slider.onValueChanged.AddListener((value) =>
            {
                RefreshText();
            });

            RefreshText();
        }

        public override void RefreshText()
        {
            float value = _slider.value;
            // Cases are tested in order, so each covers the range up from the previous bound: 0.5
            // shows Sea Level and 2.5 shows Medium Altitude. Values of 4 or more match no case and
            // leave the label unchanged.
            switch (value)
            {
                case < 0.0f:
                    _valueLabel.text = "Random";
                    break;
                case < 1.0f:
                    _valueLabel.text = "Sea Level";
                    break;
                case < 2.0f:
                    _valueLabel.text = "Low Altitude";
                    break;
                case < 3.0f:
                    _valueLabel.text = "Medium Altitude";
                    break;
                case < 4.0f:
                    _valueLabel.text = "High Altitude";
                    break;
            }
        }
    }
}
