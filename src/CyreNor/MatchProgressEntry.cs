/*
 * One icon bound to a single aircraft. It shows the pilot's short name, overlays a sprite for how
 * the pilot left play, toggles a selection marker, and makes its aircraft the selected object when
 * clicked. The controller assigns the aircraft and then calls SetVisualStatus; until an aircraft
 * is assigned, status updates are ignored. The button's visual states are mirrored by scale: 1.05
 * when highlighted or selected, 0.95 when pressed, and 1 otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class MatchProgressEntry : MonoBehaviour
    {
        [SerializeField] private GameObject _selectedTick;
        [SerializeField] private Image _baseImage = null;
        [SerializeField] private Image _statusOverlay = null;
        [SerializeField] private Sprite _deadOverlay = null;
        [SerializeField] private Sprite _bailedOverlay = null;
        [SerializeField] private Sprite _escapedOverlay = null;
        /// <summary>
        /// The last status passed to SetVisualStatus while an aircraft was assigned.
        /// </summary>
        public InPlayMode status;

        [SerializeField] ButtonWithCallback _callbackButton;

        private Aircraft _myAircraft;

        public Image BaseImage
        {
            get
            {
                return _baseImage;
            }
        }
        /// <summary>
        /// Write-only. The name label is set before the aircraft is stored, so the value must not
        /// be null when a label is wired.
        /// </summary>
        public Aircraft MyAircraft
        {
            set
            {
                if (_pilotNameText != null) _pilotNameText.text = value._pilot.ShortName;
                _myAircraft = value;
            }
        }
        [SerializeField] TextMeshProUGUI _pilotNameText;
        [SerializeField] private GameObject _enableOnSelect;

        public void Select()
        {
            if (_enableOnSelect != null) _enableOnSelect.SetActive(true);
        }

        public void Deselect()
        {
            if (_enableOnSelect != null) _enableOnSelect.SetActive(false);
        }

        /// <summary>
        /// The icon starts unmarked. The click handler reads _myAircraft at click time, not now, so
        /// it uses an aircraft assigned later.
        /// </summary>
        private void Awake()
        {
            Deselect();

            if (_callbackButton != null)
            {
                _callbackButton.onClick.AddListener(() => {
                    SelectionTargettingController.Instance.SetSelectedObject(_myAircraft);
                });
                _callbackButton.ApplyDisabledGraphic += (instant) => {
                    transform.localScale = Vector3.one;
                };
                _callbackButton.ApplyHighlightedGraphic += (instant) => {
                    transform.localScale = 1.05f * Vector3.one;
                };
                _callbackButton.ApplyNormalGraphic += (instant) => {
                    transform.localScale = Vector3.one;
                };
                _callbackButton.ApplyPressedGraphic += (instant) => {
                    transform.localScale = 0.95f * Vector3.one;
                };
                _callbackButton.ApplySelectedGraphic += (instant) => {
                    transform.localScale = 1.05f * Vector3.one;
                };
            }

            if (_enableOnSelect != null) _enableOnSelect.SetActive(false);
        }

        /// <summary>
        /// InPlay hides the overlay, and Destroyed, Escaped and Bailed show it with their own
        /// sprite. Any other value is stored in status but leaves the overlay as it was.
        /// </summary>
        public void SetVisualStatus(InPlayMode pilotStatus)
        {
            if(_myAircraft == null)
            { 
                return; 
            }
            // Update the visual.
            status = pilotStatus;

            switch (pilotStatus)
            {
                default:
                    break;

                case InPlayMode.InPlay:
                    _statusOverlay.gameObject.SetActive(false);

                    break;

                case InPlayMode.Destroyed:
                    _statusOverlay.gameObject.SetActive(true);
                    _statusOverlay.sprite = _deadOverlay;

                    break;

                case InPlayMode.Escaped:
                    _statusOverlay.gameObject.SetActive(true);
                    _statusOverlay.sprite = _escapedOverlay;

                    break;

                case InPlayMode.Bailed:
                    _statusOverlay.gameObject.SetActive(true);
                    _statusOverlay.sprite = _bailedOverlay;

                    break;
            }
        }
    }
}
