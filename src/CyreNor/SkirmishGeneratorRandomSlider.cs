/*
 * Keeps a text label in step with a slider, showing Random for negative values and the number
 * otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{

    public class SkirmishGeneratorRandomSlider : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI _valueLabel;
        [SerializeField]
        protected Slider _slider;

        protected virtual void Start()
        {
            _slider.onValueChanged.AddListener((value) =>
            {
                RefreshText();
            });

            RefreshText();
        }

        public virtual void RefreshText()
        {
            if (_slider.value < 0)
            {
                _valueLabel.text = "Random";
                return;
            }

            // The ###0 format rounds to a whole number with at least one digit, so 12.6 shows 13
            // and 0 shows 0.
            _valueLabel.text = _slider.value.ToString("###0");
        }
    }
}
