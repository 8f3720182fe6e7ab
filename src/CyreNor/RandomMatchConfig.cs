/*
 * Lets the player pick RAF and LW aircraft counts with two sliders, mirrors the values into
 * labels, and starts a match from a scenario generated for those counts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class RandomMatchConfig : MonoBehaviour
    {

        [SerializeField]
        private TextMeshProUGUI _rafAircraftText;

        [SerializeField]
        private TextMeshProUGUI _lwAircraftText;

        [SerializeField]
        private Slider _rafCountSlider;

        [SerializeField]
        private Slider _lwCountSlider;

        [SerializeField]
        private int _maxRAFAircraft = 4;

        [SerializeField]
        private int _maxLWAircraft = 10;


        private void Start()
        {
            // Listeners are attached before the first label write, so each label follows every
            // later slider change, including those made by RandomiseValues.
            _rafCountSlider.onValueChanged.AddListener((value) =>
            {
                _rafAircraftText.text = "RAF Planes: " + ((int) value).ToString();
            });
            _rafAircraftText.text = "RAF Planes: " + ((int) _rafCountSlider.value).ToString();

            _lwCountSlider.onValueChanged.AddListener((value) =>
            {
                _lwAircraftText.text = "LW Planes: " + ((int) value).ToString();
            });
            _lwAircraftText.text = "LW Planes: " + ((int) _lwCountSlider.value).ToString();

            _rafCountSlider.maxValue = _maxRAFAircraft;
            _lwCountSlider.maxValue = _maxLWAircraft;
        }

        public void OnPlayButtonClicked()
        {
            // Slider values are truncated to int, so 3.7 becomes 3.
            ScrambleEngineManager.LoadMatch(ScenarioDefinition.GenerateRandomScenarioByAircraftCount((int) _rafCountSlider.value, (int) _lwCountSlider.value));
        }

        public void RandomiseValues()
        {
            // The int overload excludes its upper bound, so adding 1 allows the maximum: 1 to 10
            // LW and 1 to 4 RAF with the default limits.
            _lwCountSlider.value = Random.Range(1, _maxLWAircraft + 1);
            _rafCountSlider.value = Random.Range(1, _maxRAFAircraft + 1);
        }
    }
}
