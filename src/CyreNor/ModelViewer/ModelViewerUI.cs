/*
 * Builds and drives the model viewer's on-screen controls. In Start it collapses the left and
 * bottom panels and animates them in, creates one selection entry per viewable airframe, and sets
 * up the sliders. The camera orbit, model orbit, height and optional FOV sliders forward their
 * values to the ModelViewerManager or the game camera. The hide and show buttons play DOTween
 * animations that stagger in opposite orders, and they switch the VisibilityToggleHider between
 * auto-hiding and always visible.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace CyreNor.ModelViewer
{

    public class ModelViewerUI : MonoBehaviour
    {
        #region FIELDS

        [SerializeField]
        ModelViewerManager _manager;

        [SerializeField]
        RectTransform _leftGroup = null;

        [SerializeField]
        CanvasGroup _leftGroupContent = null;

        [SerializeField]
        RectTransform _bottomGroup = null;

        [SerializeField]
        CanvasGroup _bottomGroupContent = null;

        [SerializeField]
        Button _exitButton = null;

        [SerializeField]
        private Slider _cameraAutoOrbitSpeedSlider = null;
        private const float CAMERA_ORBIT_MAX_SPEED = 360;

        [SerializeField]
        private Slider _modelAutoOrbitSpeedSlider = null;
        private const float MODEL_ORBIT_MAX_SPEED = 360;

        [SerializeField]
        private Slider _aircraftHeightSlider = null;
        /// <summary>
        /// Height range in the manager's units; the slider reaches it through a squared curve, not
        /// a straight line.
        /// </summary>
        private const float PLANE_MAX_HEIGHT = 5400, PLANE_MIN_HEIGHT = 10;
        private const float PLANE_DEFAULT_HEIGHT = 800f;
        private List<ModelSelectEntry> _modelSelectEntries = new List<ModelSelectEntry>();

        [SerializeField]
        GameObject _modelSelectEntryPrefab;

        [SerializeField]
        VisibilityToggleHider _visibilityToggle;

        [SerializeField]
        Button _hideGraphicsButton = null, _showGraphicsButton = null;

        [SerializeField]
        Slider _fovSlider = null;

        /// <summary>
        /// Length of each step in the show and hide animations; the delays below are multiples of
        /// it.
        /// </summary>
        const float ANIM_PERIOD = .15f;
        #endregion FIELDS

        #region UNITY METHODS

        void Start()
        {
            Canvas uiCanvas = GetComponentInChildren<Canvas>();
            if (uiCanvas != null)
            {
                uiCanvas.worldCamera = ScrambleEngineManager.UIFXCamera;
            }

            // Collapsed starting state: the left panel is flattened vertically and the bottom
            // panel horizontally, so the show animation grows them out along those axes.
            _leftGroup.localScale = new Vector3(1, 0, 1);
            _leftGroupContent.alpha = 0;
            _bottomGroup.localScale = new Vector3(0, 1, 1);
            _bottomGroupContent.alpha = 0;
            DoShowAnimation();

            _hideGraphicsButton.gameObject.SetActive(true);
            _showGraphicsButton.gameObject.SetActive(false);

            foreach (AirframeType t in _manager.ViewableTypes)
            {
                // The prefab is a template already in the hierarchy; each copy goes under the
                // template's own parent and is switched on, which suggests the template itself
                // stays inactive.
                GameObject GO = GameObject.Instantiate(_modelSelectEntryPrefab, _modelSelectEntryPrefab.transform.parent);
                GO.SetActive(true);
                ModelSelectEntry entry = GO.GetComponent<ModelSelectEntry>();
                // A pick loads that aircraft and then re-tints every entry, so only the chosen one
                // looks selected.
                entry.SetAirframeType(t, (AirframeType type) =>
                    {
                        _manager.LoadAircraft(type);
                        foreach (ModelSelectEntry e in _modelSelectEntries)
                        {
                            e.CheckSelection(type);
                        }
                    });
                _modelSelectEntries.Add(entry);
            }
            // Symmetric range, so the sign picks the orbit direction and 0 stops it.
            _cameraAutoOrbitSpeedSlider.minValue = -1 * CAMERA_ORBIT_MAX_SPEED;
            _cameraAutoOrbitSpeedSlider.maxValue = CAMERA_ORBIT_MAX_SPEED;
            // Listeners are added before the value is set, so if setting it to 0 changes the
            // value, the manager is told too.
            _cameraAutoOrbitSpeedSlider.onValueChanged.AddListener((value) =>
            {
                _manager.SetCameraAutoRotateSpeed(value);
            });
            _cameraAutoOrbitSpeedSlider.value = 0;

            _modelAutoOrbitSpeedSlider.minValue = -1 * MODEL_ORBIT_MAX_SPEED;
            _modelAutoOrbitSpeedSlider.maxValue = MODEL_ORBIT_MAX_SPEED;
            _modelAutoOrbitSpeedSlider.onValueChanged.AddListener((value) =>
            {
                _manager.SetModelAutoRotateSpeed(value);
            });
            _modelAutoOrbitSpeedSlider.value = 0;

            _aircraftHeightSlider.minValue = 0;
            _aircraftHeightSlider.maxValue = 1f;
            _aircraftHeightSlider.wholeNumbers = false;
            _aircraftHeightSlider.onValueChanged.AddListener((value) =>
            {
                // Squaring gives finer control near the ground, e.g. 0.5 becomes 0.25, which is 10
                // + 0.25 * 5390 = 1357.5.
                _manager.SetModelHeight(Mathf.Lerp(PLANE_MIN_HEIGHT, PLANE_MAX_HEIGHT , value * value));
            });
            // This is the inverse of the squared curve, so the slider starts at the default height
            // of 800.
            _aircraftHeightSlider.value = Mathf.Sqrt((PLANE_DEFAULT_HEIGHT - PLANE_MIN_HEIGHT) / (PLANE_MAX_HEIGHT - PLANE_MIN_HEIGHT));

            // The FOV slider is optional; when present, its range and start value come from the
            // game camera's fixed-mode options.
            if(_fovSlider != null)
            {
                //get values from the camera
                var fixedModeOptions = ScrambleEngineManager.ScrambleCam_Game.FixedModeOptions;

                _fovSlider.minValue = fixedModeOptions._cameraFOVMin;
                _fovSlider.maxValue = fixedModeOptions._cameraFOVMax;
                _fovSlider.value = fixedModeOptions._camFOV_Default;
                _fovSlider.onValueChanged.AddListener((fov) =>
                {
                    ScrambleEngineManager.ScrambleCam_Game.SetFixedCamFOV(fov);
                });
            }
        }

        #endregion UNITY METHODS

        #region PUBLIC METHODS
        public void HandleExitButton()
        {
            _manager.ExitModelViewer();
        }
        public void HandleHideButton()
        {
            // The exit button is hidden at once instead of animating with the panels.
            _exitButton.gameObject.SetActive(false);
            DoHideAnimation();
            _hideGraphicsButton.gameObject.SetActive(false);
            _showGraphicsButton.gameObject.SetActive(true);
            // Turns on auto-hide so the remaining graphics fade out until the pointer is over
            // them.
            _visibilityToggle.HidingEnabled = true;
        }
        public void HandleShowButton()
        {
            _exitButton.gameObject.SetActive(true);
            DoShowAnimation();
            _hideGraphicsButton.gameObject.SetActive(true);
            _showGraphicsButton.gameObject.SetActive(false);
            _visibilityToggle.HidingEnabled = false;
        }

        public void ResetPlaneRotate()
        {
            // Setting the slider fires its listener, so this also stops the model's rotation in
            // the manager.
            _modelAutoOrbitSpeedSlider.value = 0f;
        }

        public void ResetCameraRotate()
        {
            _cameraAutoOrbitSpeedSlider.value = 0f;
        }

        #endregion PUBLIC METHODS

        #region PRIVATE METHODS

        /// <summary>
        /// Kill with complete false stops running tweens without jumping them to their end, so a
        /// show that interrupts a hide starts from the current scale and alpha. Order: left panel
        /// grows over 0 to 0.15 s, its content fades in over 0.15 to 0.30 s, the bottom panel grows
        /// over 0.30 to 0.45 s, and its content fades in over 0.45 to 0.60 s.
        /// </summary>
        void DoShowAnimation()
        {
            DOTween.Kill(_leftGroup, false);
            DOTween.Kill(_leftGroupContent, false);
            DOTween.Kill(_bottomGroup, false);
            DOTween.Kill(_bottomGroupContent, false);
            _leftGroup.DOScale(Vector3.one, ANIM_PERIOD);            
            _leftGroupContent.DOFade(1, ANIM_PERIOD).SetDelay(ANIM_PERIOD);
            _bottomGroup.DOScale(Vector3.one, ANIM_PERIOD).SetDelay(.30f);
            _bottomGroupContent.DOFade(1, ANIM_PERIOD).SetDelay(.45f);
        }

        /// <summary>
        /// The reverse of the show: content fades out before its panel collapses, left first, over
        /// 0 to 0.15 s and 0.15 to 0.30 s, then bottom over 0.30 to 0.45 s and 0.45 to 0.60 s.
        /// </summary>
        void DoHideAnimation()
        {
            DOTween.Kill(_leftGroup, false);
            DOTween.Kill(_leftGroupContent, false);
            DOTween.Kill(_bottomGroup, false);
            DOTween.Kill(_bottomGroupContent, false);
            _leftGroup.DOScale(new Vector3(1, 0, 1), ANIM_PERIOD).SetDelay(ANIM_PERIOD);
            _leftGroupContent.DOFade(0, ANIM_PERIOD);
            _bottomGroup.DOScale(new Vector3(0, 1, 1), ANIM_PERIOD).SetDelay(.45f);
            _bottomGroupContent.DOFade(0, ANIM_PERIOD).SetDelay(.30f);
        }

        #endregion PRIVATE METHODS
    }
}
