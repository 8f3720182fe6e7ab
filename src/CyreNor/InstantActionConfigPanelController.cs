/*
 * Drives an instant-action setup form with two tabs: aircraft counts and starting altitudes for
 * the RAF and LW sides. Start writes the limits into the titles and wires the tab, randomise and
 * play buttons. Public Increase and Decrease methods step the text fields within their limits. An
 * empty field falls back to its placeholder text. The play handler parses and range-checks the
 * four values in order, logging an error and returning at the first invalid one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class InstantActionConfigPanelController : MonoBehaviour
    {

        /// <summary>
        /// The placeholder lookup expects each of these text objects to have a "Text Area" child,
        /// which in turn holds a "Placeholder" child with a TMP_Text.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _rafAircraftText;

        [SerializeField]
        private TextMeshProUGUI _lwAircraftText;


        [SerializeField]
        private TextMeshProUGUI _rafAltitudeText;

        [SerializeField]
        private TextMeshProUGUI _lwAltitudeText;

        /// <summary>
        /// Limits used by the titles, the play validation, the stepping buttons and the randomiser;
        /// one altitude limit is shared by both sides.
        /// </summary>
        [SerializeField]
        private int _maxRAFAircraft = 4;

        [SerializeField]
        private int _maxLWAircraft = 10;

        [SerializeField]
        private int _maxAltitude = 4000;


        [SerializeField]
        private Button _aircraftButton;
        [SerializeField]
        private Button _altitudeButton;

        [SerializeField]
        private TextMeshProUGUI _rafAircraftTitle;
        [SerializeField]
        private TextMeshProUGUI _lwAircraftTitle;
        [SerializeField]
        private TextMeshProUGUI _rafAltitudeTitle;
        [SerializeField]
        private TextMeshProUGUI _lwAltitudeTitle;

        [SerializeField]
        private Button _randomiseButton;
        [SerializeField]
        private Button _playButton;

        [SerializeField]
        private GameObject _aircraftSectionContainer;
        [SerializeField]
        private GameObject _altitudeSectionContainer;



        private void Start()
        {
            _rafAircraftTitle.text = $"RAF AIRCRAFT (max {_maxRAFAircraft})";
            _lwAircraftTitle.text = $"LW AIRCRAFT (max {_maxLWAircraft})";
            _rafAltitudeTitle.text = $"RAF ALTITUDE (max {_maxAltitude})";
            _lwAltitudeTitle.text = $"LW ALTITUDE (max {_maxAltitude})";

            _aircraftButton.onClick.AddListener(OnAircraftButtonClicked);
            _altitudeButton.onClick.AddListener(OnAltitudeButtonClicked);
            _randomiseButton.onClick.AddListener(OnRandomiseButtonClicked);
            _playButton.onClick.AddListener(OnPlayButtonClicked);
        }

        /// <summary>
        /// The two tab handlers keep exactly one section container active, and the randomise button
        /// checks which one it is.
        /// </summary>
        private void OnAltitudeButtonClicked()
        {
            _aircraftSectionContainer.SetActive(false);
            _altitudeSectionContainer.SetActive(true);
        }

        private void OnAircraftButtonClicked()
        {
            _aircraftSectionContainer.SetActive(true);
            _altitudeSectionContainer.SetActive(false);
        }

        private void OnPlayButtonClicked()
        {
            // An empty field is filled with its placeholder text, so the placeholder acts as the
            // default and becomes the field's actual text.
            if (string.IsNullOrEmpty(_rafAircraftText.text))
            {
                _rafAircraftText.text = _rafAircraftText.transform.Find("Text Area").transform.Find("Placeholder").GetComponent<TMP_Text>().text;
            }
            int rafCount;
            // Counts must parse as integers from 0 to the maximum inclusive. With a maximum of 4,
            // "5" and "-1" are both rejected, and the later fields are never checked.
            if (!int.TryParse(_rafAircraftText.text, out rafCount) || rafCount > _maxRAFAircraft || rafCount < 0)
            {
                Debug.LogError("Invalid RAF section count");
                return;
            }

            if (string.IsNullOrEmpty(_lwAircraftText.text))
            {
                _lwAircraftText.text = _lwAircraftText.transform.Find("Text Area").transform.Find("Placeholder").GetComponent<TMP_Text>().text;
            }
            int lwCount;
            if (!int.TryParse(_lwAircraftText.text, out lwCount) || lwCount > _maxLWAircraft || lwCount < 0)
            {
                Debug.LogError("Invalid lw section count");
                return;
            }

            if (string.IsNullOrEmpty(_rafAltitudeText.text))
            {
                _rafAltitudeText.text = _rafAltitudeText.transform.Find("Text Area").transform.Find("Placeholder").GetComponent<TMP_Text>().text;
            }
            float rafAlt;
            // Altitudes are parsed as floats and must lie from 0 to the altitude limit inclusive.
            if (!float.TryParse(_rafAltitudeText.text, out rafAlt) || rafAlt < 0f || rafAlt > _maxAltitude)
            {
                Debug.LogError("Invalid RAF altitude");
                return;
            }

            if (string.IsNullOrEmpty(_lwAltitudeText.text))
            {
                _lwAltitudeText.text = _lwAltitudeText.transform.Find("Text Area").transform.Find("Placeholder").GetComponent<TMP_Text>().text;
            }
            float lwAlt;
            if (!float.TryParse(_lwAltitudeText.text, out lwAlt) || lwAlt < 0f || lwAlt > _maxAltitude)
            {
                Debug.LogError("Invalid LW altitude");
                return;
            }

        }

        private void OnRandomiseButtonClicked()
        {
            // Randomises only the visible tab; if neither container is active, nothing changes.
            if (_aircraftSectionContainer.activeInHierarchy)
            {
                RandomiseSectionCounts();
            }
            else if (_altitudeSectionContainer.activeInHierarchy)
            {
                RandomiseHeight();
            }
        }

        private void RandomiseValues()
        {
            RandomiseHeight();
            RandomiseSectionCounts();
        }

        private void RandomiseSectionCounts()
        {
            // The int overload of Random.Range excludes its upper bound, so adding 1 makes the
            // maximum reachable: with a maximum of 4 the result is 1 to 4.
            int numRAF = Random.Range(1, _maxRAFAircraft + 1);
            int numLW = Random.Range(1, _maxLWAircraft + 1);
            _rafAircraftText.text = numRAF.ToString();
            _lwAircraftText.text = numLW.ToString();
        }

        private void RandomiseHeight()
        {
            // Produces whole hundreds from 100 up to one step below the limit because the upper
            // bound is exclusive. With 4000 this is Random.Range(1, 40) × 100, giving 100 to 3900.
            int numRAF = (Random.Range(1, _maxAltitude / 100) * 100);
            int numLW = (Random.Range(1, _maxAltitude / 100) * 100);
            _rafAltitudeText.text = numRAF.ToString();
            _lwAltitudeText.text = numLW.ToString();
        }

        /// <summary>
        /// Applies the same placeholder fallback as the play handler but does not write the value
        /// back into the field.
        /// </summary>
        private string FieldText(TextMeshProUGUI field)
        {
            if (string.IsNullOrEmpty(field.text))
            {
                return field.transform.Find("Text Area").transform.Find("Placeholder").GetComponent<TMP_Text>().text;
            }
            return field.text;
        }

        // Buttons
        public void IncreaseRAFAircraftCount()
        {
            // int.Parse throws when the text is not an integer. The count steps by one and is
            // clamped to 1..max, so with a maximum of 4, 4 + 1 stays 4 and 1 − 1 stays 1.
            int rafCount = int.Parse(FieldText(_rafAircraftText));
            rafCount = Mathf.Clamp(rafCount + 1, 1, _maxRAFAircraft);
            _rafAircraftText.text = rafCount.ToString();
        }
        public void DecreaseRAFAircraftCount()
        {
            int rafCount = int.Parse(FieldText(_rafAircraftText));
            rafCount = Mathf.Clamp(rafCount - 1, 1, _maxRAFAircraft);
            _rafAircraftText.text = rafCount.ToString();
        }
        public void IncreaseLWAircraftCount()
        {
            int lwCount = int.Parse(FieldText(_lwAircraftText));
            lwCount = Mathf.Clamp(lwCount + 1, 1, _maxLWAircraft);
            _lwAircraftText.text = lwCount.ToString();
        }
        public void DecreaseLWAircraftCount()
        {
            int lwCount = int.Parse(FieldText(_lwAircraftText));
            lwCount = Mathf.Clamp(lwCount - 1, 1, _maxLWAircraft);
            _lwAircraftText.text = lwCount.ToString();
        }


        public void IncreaseRAFAltitude()
        {
            // The text is parsed as a float and rounded, then stepped by 100 and clamped to
            // 100..max. For example, 3950 + 100 = 4050 clamps to 4000, and 150 − 100 = 50 clamps
            // to 100.
            int altitude = Mathf.RoundToInt(float.Parse(FieldText(_rafAltitudeText)));
            altitude = Mathf.Clamp(altitude + 100, 100, _maxAltitude);
            _rafAltitudeText.text = altitude.ToString();
        }
        public void DecreaseRAFAltitude()
        {
            int altitude = Mathf.RoundToInt(float.Parse(FieldText(_rafAltitudeText)));
            altitude = Mathf.Clamp(altitude - 100, 100, _maxAltitude);
            _rafAltitudeText.text = altitude.ToString();
        }
        public void IncreaseLWAltitude()
        {
            int altitude = Mathf.RoundToInt(float.Parse(FieldText(_lwAltitudeText)));
            altitude = Mathf.Clamp(altitude + 100, 100, _maxAltitude);
            _lwAltitudeText.text = altitude.ToString();
        }
        public void DecreaseLWAltitude()
        {
            int altitude = Mathf.RoundToInt(float.Parse(FieldText(_lwAltitudeText)));
            altitude = Mathf.Clamp(altitude - 100, 100, _maxAltitude);
            _lwAltitudeText.text = altitude.ToString();
        }
    }
}
