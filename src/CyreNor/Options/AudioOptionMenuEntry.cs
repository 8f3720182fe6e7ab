/*
 * Volume row in the options menu. The slider runs from 0 to 1 and reads from and writes to
 * OptionsModel's overall volume, while the labels show it as a percentage from 0 to 100.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor.Options
{
    public class AudioOptionMenuEntry : OptionMenuEntry
    {
        #region FIELDS

        private const float SLIDER_MIN = 0f;
        private const float SLIDER_MAX = 1f;

        [SerializeField]
        Slider _volumeSlider;

        [SerializeField]
        TextMeshProUGUI _minText, _maxText, _currentText;
        #endregion FIELDS

        #region UNITY METHODS

        protected override void Start()
        {
            base.Start();

            _volumeSlider.minValue = SLIDER_MIN;
            _volumeSlider.maxValue = SLIDER_MAX;
            // "##0" keeps a single zero, so the minimum reads "0"; the maximum is scaled to read
            // "100".
            _minText.text = SLIDER_MIN.ToString("##0");
            _maxText.text = (100.0f * SLIDER_MAX).ToString("###");
            SetCurrentText();
            // Set without notify, so loading the stored volume does not trigger the slider's
            // change listeners and write it straight back.
            _volumeSlider.SetValueWithoutNotify(OptionsModel.OverallVolume);

        }
        #endregion UNITY METHODS

        #region PUBLIC METHODS

        public void HandleSliderValueChanged(float value)
        {
            OptionsModel.SetOverallAudioVolume(value);
            SetCurrentText();
        }

        #endregion PUBLIC METHODS

        #region PRIVATE METHODS

        private void SetCurrentText()
        {
            // Always read back from OptionsModel, so the label shows the stored volume, e.g. 0.35
            // shows "35".
            _currentText.text = (100.0f * OptionsModel.OverallVolume).ToString("##0");
        }
        #endregion PRIVATE METHODS
    }
}
