/*
 * Floats a label over one aircraft on screen and, on request, shows a review panel for the
 * aircraft's AI move choices. Init supplies the aircraft, the canvas rect and three pointer
 * callbacks, which the pointer listeners set up in Awake forward to. Update follows the aircraft's
 * screen position and refreshes the goal text every frame. It also refreshes the hover info text,
 * but only while that text is visible. ToggleReviewGraphic and the review slider pick one
 * top-level move from the AIManager, show its deep score, ask the parent AIManagerUI to draw its
 * projection, and place pooled markers at the target's predicted final positions for each
 * prediction depth.
 */
using UnityEngine;
using TMPro;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine.UI;

namespace CyreNor.AISystem
{
    public class AIManagerUIPlaneEntry : MonoBehaviour
    {
        #region FIELDS

        [SerializeField]
        private Canvas _canvas = null;

        [SerializeField]
        private TextMeshProUGUI _goalText = null;

        [SerializeField]
        private TextMeshProUGUI _additionalInfoText = null;

        [SerializeField]
        private GameObject _targetIcon = null;

        [SerializeField]
        private GameObject _threatIcon = null;

        [SerializeField]
        private UnityEngine.EventSystems.EventTrigger _eventTrigger = null;

        [SerializeField]
        private GameObject _reviewGroup = null;

        [SerializeField]
        private Slider _reviewGroupSlider = null;

        [SerializeField]
        private TextMeshProUGUI _reviewGroupScoreText = null;

        [SerializeField]
        private GameObject _targetRendererPrefab = null;

        /// <summary>
        /// Looked up from ScrambleEngineManager on every access, so nothing is cached on this
        /// component.
        /// </summary>
        private AIManager _aiManager
        {
            get
            {
                return ScrambleEngineManager.AIManager;
            }
        }

        /// <summary>
        /// Projection markers keyed by prediction depth index, created on first use and afterwards
        /// only shown, moved or hidden, never destroyed here.
        /// </summary>
        private Dictionary<int, GameObject> _targetRenderers = new Dictionary<int, GameObject>();

        /// <summary>
        /// Stays null until Init runs; TrackAircraft does nothing while it or _canvasRect is null.
        /// </summary>
        private Aircraft _aircraft = null;
        private RectTransform _canvasRect = null;
        private Action<Aircraft> _onMouseHovered;
        private Action<Aircraft> _onMouseUnhovered;
        private Action<Aircraft> _onMouseClicked;
        #endregion FIELDS

        #region PUBLIC METHODS
        /// <summary>
        /// The listeners read _aircraft and the callbacks when the event fires, not when they are
        /// added, so Init may run after Awake; unset callbacks are skipped by the null-conditional
        /// calls.
        /// </summary>
        void Awake()
        {
            _eventTrigger.AddListener(UnityEngine.EventSystems.EventTriggerType.PointerEnter, (data) =>
            {
                _onMouseHovered?.Invoke(_aircraft);
                // TrackAircraft rebuilds the info text only while it is active, so hovering both
                // reveals it and turns on its per-frame refresh.
                _additionalInfoText.gameObject.SetActive(true);
            });

            _eventTrigger.AddListener(UnityEngine.EventSystems.EventTriggerType.PointerExit, (data) =>
            {
                _onMouseUnhovered?.Invoke(_aircraft);
                _additionalInfoText.gameObject.SetActive(false);
            });

            _eventTrigger.AddListener(UnityEngine.EventSystems.EventTriggerType.PointerClick, (data) =>
            {
                _onMouseClicked?.Invoke(_aircraft);
            });

            _reviewGroupSlider.onValueChanged.AddListener(HandleReviewSliderUpdated);
        }

        public void Init(Aircraft aircraft, RectTransform canvasRect, Action<Aircraft> onMouseHovered, Action<Aircraft> onMouseUnhovered, Action<Aircraft> onMouseClicked)
        {
            _aircraft = aircraft;
            _canvasRect = canvasRect;
            _onMouseHovered = onMouseHovered;
            _onMouseUnhovered = onMouseUnhovered;
            _onMouseClicked = onMouseClicked;
        }

        public void ToggleThreatGraphic(bool toggle)
        {
            _threatIcon.gameObject.SetActive(toggle);
        }

        public void ToggleTargetGraphic(bool toggle)
        {
            _targetIcon.gameObject.SetActive(toggle);
        }

        /// <summary>
        /// Hides every pooled projection first, so markers left from an earlier selection vanish
        /// even when toggling off or when the AIManager returns no move list.
        /// </summary>
        public void ToggleReviewGraphic(bool toggle)
        {
            HideTargetProjections();
            List<AircraftMoveData> moves = ScrambleEngineManager.AIManager.GetTopLevelMoves(_aircraft);
            if (moves != null)
            {
                _reviewGroup.SetActive(toggle);
                // The slider is an index into the move list, e.g. 4 moves give a range of 0 to 3.
                _reviewGroupSlider.maxValue = moves.Count - 1;

                if (toggle)
                {
                    // Shows the move at the slider's current position straight away, without
                    // waiting for the user to drag it.
                    HandleReviewSliderUpdated(_reviewGroupSlider.value);
                }
            }
        }
        #endregion PUBLIC METHODS

        #region PRIVATE METHODS

        /// <summary>
        /// Runs on every slider change and when the panel is toggled on; value is truncated to a
        /// list index.
        /// </summary>
        private void HandleReviewSliderUpdated(float value)
        {
            // In review mode this reads the previous turn's moves; otherwise it reads the current
            // turn's moves.
            List<AircraftMoveData> moves = Airspace.GetMode() == AirspaceMode.Review ? ScrambleEngineManager.AIManager.GetLastTurnsTopLevelMoves(_aircraft) : ScrambleEngineManager.AIManager.GetTopLevelMoves(_aircraft);
            // Guards the index, e.g. 3 moves and a value of 3 shows nothing.
            if (moves != null && moves.Count > value)
            {
                AircraftMoveData moveData = moves[(int)value];
                // Scores the move from depth 0 down to the global maximum prediction depth and
                // shows one decimal, e.g. 12.34 as "12.3".
                _reviewGroupScoreText.text = moveData.GetDeepHeuristicScore(0, ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth).ToString("0.0");

                // Ask the AIManagerUI to show the projection for this move use in review.
                GetComponentInParent<AIManagerUI>().DisplayProjectionForReview(_aircraft, moveData);

                // One marker per depth, from depth 0 up to the maximum prediction depth; the loop
                // stops at the first depth with no enemy move, so later markers keep their earlier
                // state.
                Aircraft enemy = _aircraft.MyTarget;
                for(int i = 0; i < ScrambleEngineManager.AIManager.GlobalAISettings._maxPredictionDepth; i++) {
                    AircraftMoveData moveForDepth = ScrambleEngineManager.AIManager.GetEnemyMove(i,enemy);
                    if(moveForDepth == null) {
                        break;
                    }
                    // Only the last predicted state of that depth's move is drawn, which is where
                    // the target ends up.
                    AircraftGameplayStates states = moveForDepth.predictedStates[moveForDepth.predictedStates.Length-1];
                    RenderTargetProjection(i, states);
                }
            }
        }

        /// <summary>
        /// Places the marker for this depth at the final frame's physics position and orientation
        /// in world space.
        /// </summary>
        void RenderTargetProjection(int generation, AircraftGameplayStates finalFrame) {
            GameObject gO = GetTargetProjection(generation);
           
            gO.SetActive(true);

            gO.transform.position = finalFrame.PhysicsStates.Position;
            gO.transform.rotation = finalFrame.PhysicsStates.Orientation;
        }

        GameObject GetTargetProjection(int generation) {
            if(_targetRenderers.ContainsKey(generation)) {
                return _targetRenderers[generation];
            }

            // Created with no parent, so the marker lives at scene root rather than under this UI.
            GameObject gO = GameObject.Instantiate(_targetRendererPrefab);
            _targetRenderers.Add(generation, gO);
            return gO;
        }

        void HideTargetProjections() {
            foreach(GameObject gO in _targetRenderers.Values) {
                gO.SetActive(false);
            }
        }

        void Update()
        {
            TrackAircraft();
        }

        void TrackAircraft()
        {
            if (_aircraft != null && _canvasRect != null)
            {
                // Projects through Camera.main, not through a camera tied to the canvas.
                Camera canvasCamera = Camera.main;
                Vector3 targetPos = _aircraft.transform.position;
                Vector3 screenPos = canvasCamera.WorldToViewportPoint(targetPos);

                // A negative viewport z means the aircraft is behind the camera, so the whole
                // label canvas is switched off rather than drawn mirrored.
                if (screenPos.z >= 0)   //target is in front of the camera
                {
                    _canvas.enabled = true;
                    // Turns viewport coordinates (0 to 1) into an offset from the canvas centre,
                    // e.g. x 0.75 on a 1920-wide canvas gives 0.75*1920 - 960 = 480.
                    Vector2 ViewportPosition = new Vector2(screenPos.x * _canvasRect.sizeDelta.x - _canvasRect.sizeDelta.x * 0.5f,
screenPos.y * _canvasRect.sizeDelta.y - _canvasRect.sizeDelta.y * 0.5f);

                    (transform as RectTransform).anchoredPosition = ViewportPosition;
                }
                else
                {
                    _canvas.enabled = false;
                }

                if (_aircraft.MyPlayer != null && _aircraft.MyPlayer is BotPlayerManager)
                {
                    //format the enum string to split at caps and add spaces between them
                    string concatenateString;
                    AIStrategy targetStrategy = ScrambleEngineManager.AIManager.GetStrategyForAircraft(_aircraft);
                    // Underscores are removed first, then the name is split before each capital
                    // letter except the first, e.g. "Hold_Position" becomes "Hold", "Position".
                    string[] splitStates = Regex.Split(targetStrategy.ToString().Replace("_", ""), @"(?<!^)(?=[A-Z])");

                    concatenateString = "";
                    foreach (string state in splitStates)
                    {
                        // Each word gets a trailing space, so the label also ends with one.
                        concatenateString += state + " ";
                    }

                    _goalText.text = concatenateString;
                }
                    
                else
                {
                    // Aircraft with a non-bot player show the player name; with no player at all
                    // the label is blank.
                    _goalText.text = (_aircraft.MyPlayer != null) ? _aircraft.MyPlayer.PlayerName : "";
                }

                // Built only while the hover info is shown, which saves the string work on every
                // other frame.
                if (_additionalInfoText.gameObject.activeInHierarchy)
                {
                    _additionalInfoText.text = _aiManager.HasAircraftProcessed(_aircraft) ? "Done" : "Calculating";
                    _additionalInfoText.text += "\n" + _aircraft.AIPersonality.name;
                    _additionalInfoText.text += "\n" + _aiManager.GetDifficulty(_aircraft);
                    _additionalInfoText.text += "\n" + (_aiManager.ShowTruth(_aircraft) ? "Show Truth" : "Hidden");
                    // The target line carries its own newline, so "Escaping?" still starts a fresh
                    // line; with no target an empty line stands in its place.
                    _additionalInfoText.text += "\n" + (_aircraft.MyTarget == null ? "" : $"Target: {_aircraft.MyTarget.name}\n");
                    _additionalInfoText.text += "Escaping? " + _aircraft.ControlInputCommands.TryEscape;
                }
            }
        }
        #endregion PRIVATE METHODS
    }
}
