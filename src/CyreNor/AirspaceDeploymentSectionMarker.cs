/*
 * A screen-space marker that follows one air section on a canvas: every frame it sits over the
 * average position of the section's planes and scales with camera distance. SetSection picks the
 * air force colours and icons and stores the play callback; SetPlayer shows the owning player's
 * name and hides the play option. Pressing the marker selects the section's first plane, and
 * SetSelected and SetDeselected swap the highlight colour and show or hide the play option.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor
{
    public class AirspaceDeploymentSectionMarker : MonoBehaviour
    {
        /// <summary>
        /// Scale is interpolated between these: at or beyond _minScaleDistance the marker uses
        /// _minScale, and at or within _maxScaleDistance it uses _maxScale.
        /// </summary>
        [Header("Icon dynamic scale settings")]
        [SerializeField]
        [Range(1f, 10f)]
        private float _maxScale = 5f;
        [SerializeField]
        [Range(0.01f, 1f)]
        private float _minScale = 1f;
        [SerializeField]
        [Range(0f, 150f)]
        private float _maxScaleDistance = 50f;
        [SerializeField]
        [Range(150f, 2000f)]
        private float _minScaleDistance = 850f;

        [SerializeField]
        private Image _circle;
        [SerializeField]
        private List<GameObject> _rafIcons;
        [SerializeField]
        private List<GameObject> _luftwaffeIcons;
        [SerializeField]
        private GameObject _playThisSectionGroup;
        [SerializeField]
        private GameObject _playerLabelPill;
        [SerializeField]
        private TextMeshProUGUI _playerLabel;

        private AirSection _section;
        private System.Action<AirspaceDeploymentSectionMarker> _playThisSectionCallback;
        private Canvas _parentCanvas;
        private PaletteData _palette;
        /// <summary>
        /// Stays 0 until SetPlayer runs; SetSelected offers the play option only while it is 0.
        /// </summary>
        private int _playerID;

        public AirSection Section => _section;

        void Awake()
        {
            _parentCanvas = GetComponentInParent<Canvas>();

            _playerLabelPill.SetActive(false);
        }

        public void SetPlayer(PlayerManager playerManager)
        {

            if (_playerLabelPill != null && _playerLabel != null)
            {
                _playerLabelPill.SetActive(true);
                _playerLabel.text = playerManager.PlayerName;
            }

            _playerID = playerManager.PlayerID;

            // Once a player is set, the play option is hidden, and SetSelected will not show it
            // again unless that player's ID is 0.
            if (_playThisSectionGroup != null)
            {
                _playThisSectionGroup.SetActive(false);
            }
        }

        public void SetSection(AirSection section, System.Action<AirspaceDeploymentSectionMarker> playThisSectionCallback = null)
        {
            _section = section;
            _playThisSectionCallback = playThisSectionCallback;


            AirForceType airForce = section._AirForce;
            // The palette also supplies the selected and deselected circle colours, so SetSection
            // must run before SetSelected or SetDeselected.
            _palette = PaletteManagerSO.GetPaletteViaAirforce(airForce);
            _circle.color = _palette._menuTabColor.TabColor;

            if (airForce == AirForceType.RoyalAirForce)
            {
                foreach (GameObject rafIcon in _rafIcons)
                {
                    rafIcon.SetActive(true);
                }
                foreach (GameObject luftwaffeIcon in _luftwaffeIcons)
                {
                    luftwaffeIcon.SetActive(false);
                }
            }
            else if (airForce == AirForceType.Luftwaffe)
            {
                foreach (GameObject luftwaffeIcon in _luftwaffeIcons)
                {
                    luftwaffeIcon.SetActive(true);
                }
                foreach (GameObject rafIcon in _rafIcons)
                {
                    rafIcon.SetActive(false);
                }
            }
        }

        private void Update()
        {
            TrackSection();
        }

        private void TrackSection()
        {
            if (_section != null && _parentCanvas != null)
            {
                RectTransform canvasRect = _parentCanvas.GetComponent<RectTransform>();
                Camera worldToViewportCamera =
                    (_parentCanvas.worldCamera == null) ? Camera.main : _parentCanvas.worldCamera;

                //Update position
                Vector3 sectionCentre = SectionCentre(_section);
                Vector3 viewportPosition = worldToViewportCamera.WorldToViewportPoint(sectionCentre);
                // A section behind the camera is not shown.
                if (viewportPosition.z < 0f)
                {
                    transform.localScale = Vector3.zero;
                    return;
                }
                // Maps viewport coordinates, 0 to 1 on each axis, to an offset from the canvas
                // centre: on a 1600 by 900 canvas, viewport (0.75, 0.5) becomes (400, 0).
                Vector2 worldObject_ScreenPosition = new Vector2(
                    viewportPosition.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                    viewportPosition.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f
                );

                (transform as RectTransform).anchoredPosition = worldObject_ScreenPosition;

                //Update scale
                Vector3 dist = ScrambleEngineManager.ScrambleCam_Game.transform.position - sectionCentre;
                // Lerp clamps t to 0..1. With the defaults 850 and 50, a distance of 450 gives
                // (450-850)/(50-850) = 0.5 and a scale of 3; 1000 clamps to a scale of 1 and 20
                // clamps to 5.
                float normalisedDistance = (dist.magnitude - _minScaleDistance) / (_maxScaleDistance - _minScaleDistance);
                float scale = Mathf.Lerp(_minScale, _maxScale, normalisedDistance);
                
                transform.localScale = scale * Vector3.one;
                 // The inverse scale keeps the play-option group the same size as the marker grows
                 // or shrinks. Scale stays positive because both scale limits are positive.
                 _playThisSectionGroup.transform.localScale = (1f / scale) * Vector3.one;
            }
        }

        private Vector3 SectionCentre(AirSection section)
        {
            Vector3 sectionCentre = Vector3.zero;
            foreach (var plane in section._Planes)
            {
                sectionCentre += plane.gameObject.transform.position;
            }
            // Averages the plane positions: planes at x = 0 and x = 10 give a centre at x = 5.
            sectionCentre = (1f / section._Planes.Count) * sectionCentre;

            return sectionCentre;
        }

        public void HandleButtonPressed()
        {
            if (_section == null) return;

            // Selection is made by plane, not by section. The deployment manager's selection
            // handler reacts only to an Aircraft and reads the section from the aircraft's info.
            SelectionTargettingController.Instance.SetSelectedObject(_section._Planes[0]);
        }

        public void SetSelected()
        {
            // The highlight uses the palette's first outline colour; SetDeselected restores the
            // tab colour that SetSection applied.
            _circle.color = _palette._outlineColors.OutlineColor1;
            if (_playerID == 0 && _playThisSectionGroup != null)
            {
                _playThisSectionGroup.SetActive(true);
            }
            // Moving to the last sibling draws this marker above overlapping markers under the
            // same parent.
            transform.SetAsLastSibling();
        }

        public void SetDeselected()
        {
            _circle.color = _palette._menuTabColor.TabColor;

            if (_playThisSectionGroup != null)
            {
                _playThisSectionGroup.SetActive(false);
            }
        }

        public void HandlePlayThisSectionButton()
        {
            // When SetSection was called with the default null callback, nothing happens here.
            _playThisSectionCallback?.Invoke(this);
        }
    }
}
