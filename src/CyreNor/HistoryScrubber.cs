/*
 * Drives review-mode playback of recorded flight history. The slider, keyboard or controller input
 * and an optional loop all end in ScrubToFrameIdx, which pushes one turn-relative frame index to
 * the airspace, weapon, projectile, debris, pilot, effect and audio systems and then emits
 * FrameScrubbed. Static accessors read a single stored instance, so they need Awake to have run.
 * GiveControl loads either the last turn's or the whole match's time history and parks the slider
 * at its final frame; RevokeControl and ResetStates hide the scrubber and drop control. Update
 * reads input only in Review mode, while LateUpdate advances the loop and closes scrubs that were
 * not advanced this frame, with freshToScrub as the shared per-frame flag.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BeauRoutine;
using CyreNor.Events;


namespace CyreNor
{
    public class HistoryScrubber : UIBaseObjectAnimated
    {
        // A singleton component that manages Scrub History functionality

        private static HistoryScrubber _instance;

        //****************************************************************************
        // Object References
        //============================================================================

        [Header("Object References")]

        public GameObject ScrubberUIObject;
        public Slider SliderUIObject;
        public CanvasGroup SliderCanvasGroup; 
        public TextMeshProUGUI fameCountText;

        [SerializeField] private GameObject _toggleDurationButtonGroup;
        [SerializeField] private TextMeshProUGUI _turnCountText;
        [SerializeField] private Image _reviewLengthImage;
        [SerializeField] private Sprite _singleTurnSprite;
        [SerializeField] private Sprite _fullMatchSprite;
        [SerializeField] private TextMeshProUGUI _reviewLengthText;
        [SerializeField] private TextMeshProUGUI _leaveReviewText;

        /// <summary>
        /// Labels for the leave-review button, chosen in UpdateRenderers by whether the match is in
        /// Postmatch.
        /// </summary>
        private const string IN_MATCH_TEXT = "Enter Planning";
        private const string MATCH_OVER_TEXT = "View Score";

        private ScrambleCam _ref_gameCam;
        public bool AceCombatControlMode;
        private Vector2 _inPos;
        /// <summary>
        /// Accumulates scaled fixed delta time while looping; it is reset to 0 after every loop
        /// advance, so any remainder is dropped.
        /// </summary>
        private float _timeSinceLastScrub;
        private int _lastUpdateScrubFrame;
        /// <summary>
        /// Set while either Ace Combat scrub button is held, and cleared only once both buttons and
        /// the thumbstick are released, so a stick push that carries over from a button scrub does
        /// not start a plain stick scrub.
        /// </summary>
        private bool _buttonScrubLock;
        private bool _scrubbing;
        private bool _scrubbingForward;

        //****************************************************************************
        // Member Variables, and misc life cycle
        //============================================================================

        protected TurnInfo CurrentTurn;
        public Slider.SliderEvent mouseScrubEvent = new Slider.SliderEvent();

        /// <summary>
        /// Throws a NullReferenceException if no instance has been stored yet.
        /// </summary>
        public static TurnInfo LoadedTurnInfo { 
            get { return _instance.CurrentTurn; } 
        }

        /// <summary>
        /// Only the length is used here: valid frame indices run from 0 to Length - 1, and every
        /// scrub path clamps or wraps to that range.
        /// </summary>
        public float[] TurnTimeHistory { get; protected set; }
        public bool HasControl { get; protected set; }

        public int ScrubFrame { get; protected set; }
        public bool Looping { get; protected set; }
        /// <summary>
        /// Set true at the start of each Review-mode Update and at the end of each non-looping
        /// LateUpdate, and cleared by ScrubToFrameIdx. This limits controller scrubbing to one step
        /// per frame and lets LateUpdate tell that no step happened.
        /// </summary>
        protected bool freshToScrub;
        /// <summary>
        /// True while the loop runs or a manual scrub is open between StartScrub and EndScrub.
        /// </summary>
        public static bool IsScrubbing { get { return _instance.Looping || _instance._scrubbing; } }
        public static bool IsLooping { get { return _instance.Looping; } }
        public static bool ScrubbingForward { get { return _instance._scrubbingForward; } }
        public static HistoryScrubber Instance { get { return _instance; }}

        //****************************************************************************
        // Parameters
        //============================================================================

        [Header("Parameters")]
        public float ControllerScrubSpeed = 2f;
        /// <summary>
        /// When above 0, each looping LateUpdate advances exactly this many frames regardless of
        /// elapsed time; at 0 or below the advance is derived from accumulated time.
        /// </summary>
        public int FixedLoopFrameCount = 1;
        /// <summary>
        /// Multiplies Time.fixedDeltaTime to set loop playback speed; 1.2 plays at 120% of the
        /// fixed step.
        /// </summary>
        public float LoopSpeedCoefficient = 1.2f;

        private void Awake()
        {
            // A later duplicate destroys its own GameObject; _instance keeps pointing at the first
            // one.
            if (_instance != null)
            {
                Debug.LogWarning("Destroying a History Scrubber");
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
            }
            Looping = false;
            SliderUIObject.onValueChanged.AddListener(ScrubListener);
            // RevokeControl acts on _instance, so the scrubber starts hidden and without control.
            RevokeControl();

            // UpdateRenderers runs whenever a UIMasterUpdate event is emitted.
            EventAggregator.Listen(this, EventDef.UIMasterUpdate, UpdateRenderers);
            // Stores the slider panel's laid-out position as the target for the show tween.
            _inPos = (SliderCanvasGroup.transform as RectTransform).anchoredPosition;
        }

        protected override void Start()
        {
            base.Start();
            _ref_gameCam = ScrambleEngineManager.ScrambleCam_Game;
        }

        /// <summary>
        /// Clears TurnTimeHistory to null, so methods that read its Length need GiveControl to run
        /// before they are called again.
        /// </summary>
        public static void ResetStates()
        {
            _instance.CurrentTurn = new TurnInfo()
            {
                StartFrame = 0,
                EndFrame = 0,
                TurnIndex = 0
            };

            _instance._lastUpdateScrubFrame = 0;
            _instance._timeSinceLastScrub = 0;
            _instance._scrubbing = false;
            _instance._scrubbingForward = false;
            _instance.ScrubFrame = 0;
            _instance.TurnTimeHistory = null;
            _instance.ScrubFrame = 0;
            _instance.ShutDown();
        }

        public override void UpdateRenderers()
        {
            if(!_state_Hiding)
            {
                // The active gameplay manager must be a MatchManager here, because the as-cast
                // result is dereferenced directly.
                bool isPostMatch = (ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState == MatchState.Postmatch;
                if(isPostMatch)
                {
                    _toggleDurationButtonGroup.SetActive(false);
                }
                else
                {
                    _toggleDurationButtonGroup.SetActive(true);
                }
                _leaveReviewText.text = isPostMatch ? MATCH_OVER_TEXT : IN_MATCH_TEXT;

                if(_doAnimation)
                {
                    // Alpha serves as the shown or hidden marker, so repeated updates while
                    // visible do not restart the slide-in.
                    if(SliderCanvasGroup.alpha < 1f)
                    {
                        RectTransform rt = SliderCanvasGroup.transform as RectTransform;
                        // Stops any running show or hide tween first, which also drops a pending
                        // hide callback that would set alpha back to 0.
                        rt.DOKill();
                        Vector2 finalPos = _inPos;
                        rt.anchoredPosition = new Vector2(0, 100f); //Start down low
                        SliderCanvasGroup.alpha = 1f; //Show the panel
                        rt.DOAnchorPos(finalPos, TWEEN_TIME);
                    }
                }
                else
                {
                    SliderCanvasGroup.alpha = 1f;
                }
                    
                    
            }
            else
            {
                if(_doAnimation)
                {
                    if(SliderCanvasGroup.alpha > 0f)
                    {
                        RectTransform rt = SliderCanvasGroup.transform as RectTransform;
                        rt.DOKill();
                        // Alpha goes to 0 only when the slide-out finishes, so the panel stays
                        // visible while it moves away.
                        rt.DOAnchorPos(new Vector2(0, 100f), TWEEN_TIME).OnComplete(() => { SliderCanvasGroup.alpha = 0f; });
                    }
                    
                }
                else
                {
                    SliderCanvasGroup.alpha = 0f;
                }
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (Looping && !ScrambleEngineManager.IsPaused)
            {
                // Uses the fixed step per LateUpdate, not the real frame time. With fixedDeltaTime
                // 0.02 and a coefficient of 1.2, each call adds 0.024. With a 0.02 physics step
                // that rounds to 1 frame.
                float realtimeDeltaTime = Time.fixedDeltaTime * LoopSpeedCoefficient;
                float physicsTimestep = FlightModel.Instance().PhysicsTimestep;
                _timeSinceLastScrub += realtimeDeltaTime;
                // Because FixedLoopFrameCount defaults to 1, this test passes on every LateUpdate
                // unless that field is set to 0 or below.
                if (_timeSinceLastScrub >= physicsTimestep || FixedLoopFrameCount > 0)
                {
                    int frameAdvance = Mathf.RoundToInt(_timeSinceLastScrub / physicsTimestep);
                    if (FixedLoopFrameCount > 0)
                    {
                        frameAdvance = FixedLoopFrameCount;
                    }
                    int newScrubFrame = ScrubFrame + frameAdvance;
                    // Overshooting the end restarts at frame 0 instead of wrapping by the
                    // remainder.
                    if (newScrubFrame >= TurnTimeHistory.Length)
                    {
                        newScrubFrame = 0;
                    }
                    ScrubToFrameIdx(newScrubFrame);
                    SetSliderPosition();
                    _timeSinceLastScrub = 0;
                }
            }
            else
            {
                // When not looping, or while paused, a scrub that was not advanced during this
                // frame's Update is closed here, which emits ScrubFinish.
                if (_scrubbing && freshToScrub)
                {
                    EndScrub();
                }
                freshToScrub = true;
            }
        }
        
        //**********************************************************************************
        // Handling User Input
        //==================================================================================

        private void Update()
        {
            // Outside Review mode no input is read and freshToScrub is not set here.
            if (Airspace.GetMode() != AirspaceMode.Review)
            {
                return;
            }
            freshToScrub = true;
            bool isHistoryScrubbing = false;
            bool isAceCombatScrub = false;

            bool isPurelyMenuing = _ref_gameCam.ControlMode == ControlMode.Menu_ActiveAirspace;

            var inputBlockers = ScrambleEngineManager.GetInputBlockers();
            // Scrub input is ignored while the camera is in active-airspace menu mode, while a
            // history-scrub blocker is registered, or while a text box is open.
            bool blockHistoryScrubbingInputs = inputBlockers.HistoryScrubBlockers || isPurelyMenuing || inputBlockers.TextBoxOpen;

            if (HasControl && !blockHistoryScrubbingInputs)
            {
                if(AceCombatControlMode)
                {
                    isAceCombatScrub = ScrubAceCombatControls();
                    isHistoryScrubbing = isAceCombatScrub;
                }
                else
                {
                    if (BrInput.Player.GetButtonDown(InputConsts.Actions.ScrubEnableLooping))
                    {
                        ToggleLooping();
                    }

                    // On a joystick, the modifier must be held. While held, a button press steps
                    // one frame and a thumbstick push past the 0.2 dead zone drives
                    // ScrubWithController below. Releasing the stick or the modifier closes an
                    // open scrub.
                    if (BrInput._currentControllerType == Rewired.ControllerType.Joystick)
                    {
                        if (BrInput.Player.GetButton(InputConsts.Actions.ModifierKey))
                        {
                            if (BrInput.Player.GetButtonDown(InputConsts.Actions.ScrubFrameForward))
                            {
                                ScrubSingleFrame(true);
                            }
                            if (BrInput.Player.GetButtonDown(InputConsts.Actions.ScrubFrameReverse))
                            {
                                ScrubSingleFrame(false);
                            }

                            if (Mathf.Abs(BrInput.Player.GetAxis(InputConsts.Actions.ScrubThumbstickHorizontal)) > 0.2f)
                            {
                                isAceCombatScrub = true;
                            }
                            else if (_scrubbing)
                            {
                                EndScrub();
                            }
                            isHistoryScrubbing = true;
                        }
                        else if (_scrubbing)
                        {
                            EndScrub();
                        }
                    }
                    else
                    {
                        // Other controllers use GetButton, so holding a button steps one frame on
                        // every Update rather than once per press.
                        if (BrInput.Player.GetButton(InputConsts.Actions.ScrubFrameForward))
                        {
                            ScrubSingleFrame(true);
                        }
                        if (BrInput.Player.GetButton(InputConsts.Actions.ScrubFrameReverse))
                        {
                            ScrubSingleFrame(false);
                        }
                    }
                }
            }

            if (isAceCombatScrub)
            {
                ScrubWithController();
            }

            // Shows the turn-relative frame index, not the absolute match frame.
            fameCountText.text = ScrubFrame.ToString();
            _lastUpdateScrubFrame = ScrubFrame;
            ScrambleEngineManager.ReportHistoryScrubbing(isHistoryScrubbing);
        }

        /// <summary>
        /// Returns whether thumbstick scrubbing should run this frame. It checks in priority order:
        /// releasing the forward or reverse button when no scrub is open steps one frame, a
        /// loop-button release that is not a short-press release toggles looping, and otherwise the
        /// thumbstick is checked. In the "Fixed" camera mode the stick alone is enough unless the
        /// button lock is set. In other modes the stick must be combined with a timed scrub-button
        /// press or a short press of the loop button.
        /// </summary>
        public bool ScrubAceCombatControls()
        {
            bool isActive = false;
            bool thumbStickPress = Mathf.Abs(BrInput.Player.GetAxis(InputConsts.Actions.AceCombatScrubThumbstickHorizontal)) > 0.2f;
            float scrubHoldTime = GameplayParameters.ScrubButtonHoldTime;
            bool anyScrubButton = BrInput.Player.GetButton(InputConsts.Actions.AceCombatScrubFrameReverse) || BrInput.Player.GetButton(InputConsts.Actions.AceCombatScrubFrameForward);
            bool singleScrubForward = BrInput.Player.GetButtonUp(InputConsts.Actions.AceCombatScrubFrameForward) && !_scrubbing;
            bool singleScrubReverse = BrInput.Player.GetButtonUp(InputConsts.Actions.AceCombatScrubFrameReverse) && !_scrubbing;
            bool scrubShortPressForward = BrInput.Player.GetButtonTimedPress(InputConsts.Actions.AceCombatScrubFrameForward, scrubHoldTime);
            bool scrubShortPressReverse = BrInput.Player.GetButtonTimedPress(InputConsts.Actions.AceCombatScrubFrameReverse, scrubHoldTime);
            bool scrubButtonPress = thumbStickPress && (scrubShortPressForward || scrubShortPressReverse);
            bool shortPressToggleLooping = BrInput.Player.GetButtonShortPress(InputConsts.Actions.ScrubEnableLooping);
            bool singleToggleLooping = BrInput.Player.GetButtonUp(InputConsts.Actions.ScrubEnableLooping) && !BrInput.Player.GetButtonShortPressUp(InputConsts.Actions.ScrubEnableLooping);

            if (anyScrubButton)
            {
                _buttonScrubLock = true;
            }
            else if (_buttonScrubLock && !thumbStickPress)
            {
                _buttonScrubLock = false;
            }

            if (singleScrubForward)
            {
                ScrubSingleFrame(true);
            }
            else if (singleScrubReverse)
            {
                ScrubSingleFrame(false);
            }
            else if (singleToggleLooping)
            {
                ToggleLooping();
            }
            else if (ScrambleEngineManager.ScrambleCam_Game.CurrentCamModeString == "Fixed")
            {
                if ((thumbStickPress && !_buttonScrubLock) || scrubButtonPress)
                {
                    isActive = true;
                }
            }
            else {
                bool fastScrub = !_buttonScrubLock && thumbStickPress && shortPressToggleLooping;
                if (scrubButtonPress || fastScrub) //Thumb Stick Control
                {
                    isActive = true;
                }
            }
            return isActive;
        }

        public void EndScrub()
        {
            _scrubbing = false;
            // Only clears the flag and notifies listeners; the current frame is kept.
            EventAggregator.Emit(EventDef.ScrubFinish);
        }

        public void StartScrub()
        {
            _scrubbing = true;
            EventAggregator.Emit(EventDef.ScrubStart);
        }

        /// <summary>
        /// Looping is bracketed by the same ScrubStart and ScrubFinish events as manual scrubbing,
        /// and it always plays forward.
        /// </summary>
        public void ToggleLooping()
        {
            Looping = !Looping;
            if(Looping) {
                EventAggregator.Emit(EventDef.ScrubStart);
                _scrubbingForward = true;

            } else {
                EventAggregator.Emit(EventDef.ScrubFinish);
            }
        }

        /// <summary>
        /// Changes the flag without emitting ScrubStart or ScrubFinish and without setting the
        /// direction.
        /// </summary>
        public static void ForceLooping(bool loopingOn)
        {
            _instance.Looping = loopingOn;
        }

        /// <summary>
        /// Does no range check, so callers clamp or wrap the index first.
        /// </summary>
        public void ScrubToFrameIdx(int frameIdx)
        {
            ScrubFrame = frameIdx;

            Airspace.ScrubToFrame(ScrubFrame);
            GunMaster.Instance.ScrubToFrame_TurnRelative(ScrubFrame);
            TurretMaster.Instance.ScrubToFrame_TurnRelative(ScrubFrame);
            ProjectileMaster.Instance.ScrubToFrame(ScrubFrame);
            DebrisMaster.Instance.ScrubToFrame(ScrubFrame);
            BailedPilotMaster.Instance.ScrubToFrame(ScrubFrame);
            FxMaster.Instance.ScrubToFrame(ScrubFrame);
            FluidFxMaster.Instance.ScrubToFrame(ScrubFrame);


            // Audio takes the absolute frame: with StartFrame 300 and frameIdx 25 it receives 325,
            // while the other systems get 25.
            FmodMasterController.ScrubToFrame(CurrentTurn.StartFrame + frameIdx, Looping);
            // Marks that a step happened this frame, which blocks a second controller step and
            // tells LateUpdate not to end the scrub.
            freshToScrub = false; 
            EventAggregator.Emit(EventDef.FrameScrubbed);
            SetTurnText();
        }

        private void SetTurnText()
        {
            // In whole-history mode the turn containing ScrubFrame is looked up and shown 1-based
            // (TurnIndex 0 shows "Turn 1"); otherwise the simulation's current turn index is shown
            // as it is.
            int turnIndexToShow = SimulationMaster.Instance().DeliveringWholeHistory ? SimulationMaster.TurnInfoViaMasterFrame(ScrubFrame).TurnIndex + 1 : SimulationMaster.CurrentTurnIndex;
            _turnCountText.text = "Turn " + turnIndexToShow.ToString();
        }

        public void ScrubSingleFrame(bool isForward)
        {
            // Stops the loop without emitting ScrubFinish.
            Looping = false;
            int adjustment = isForward ? 1 : -1;
            // Clamped, so stepping back at frame 0 stays at 0 and stepping forward at the last
            // frame stays there.
            int nextFrameIdx = Mathf.Clamp(ScrubFrame + adjustment, 0, TurnTimeHistory.Length - 1);
            ScrubToFrameIdx(nextFrameIdx);
            SetSliderPosition();
        }

        public void ScrubListener(float updatedValue)
        {
            // The slider's range is 0 to Length - 1, so rounding yields a valid frame, for example
            // 12.6 becomes 13.
            int frameIdx = Mathf.RoundToInt(updatedValue);
            ScrubToFrameIdx(frameIdx);
        }

        public void ScrubWithController()
        {
            if (freshToScrub)
            {
                // With speed 2, a full stick push moves 2 frames per Update and an axis value of
                // 0.3 rounds 0.6 up to 1. Negative axis values move backward.
                int adjustment = Mathf.RoundToInt(ControllerScrubSpeed * BrInput.Player.GetAxis(InputConsts.Actions.AceCombatScrubThumbstickHorizontal));
                ScrubFrame += adjustment;
                int minFrame = 0;
                int maxFrame = TurnTimeHistory.Length - 1;
                ScrubFrame = Mathf.Clamp(ScrubFrame, minFrame, maxFrame);

                // Reaching frame 0 or the last frame closes the scrub, and a new one opens only
                // away from those limits.
                bool hitScrubLimit = ScrubFrame == minFrame || ScrubFrame == maxFrame;
                if (!_scrubbing && !hitScrubLimit)
                {
                    StartScrub();
                }
                else if (_scrubbing && hitScrubLimit)
                {
                    EndScrub();
                }

                SetSliderPosition();
                freshToScrub = false;
                // ScrubFrame was changed directly above, so this call, which reads it back through
                // the slider, is what moves the scene and emits FrameScrubbed.
                ScrubListener(SliderUIObject.value);
            }
        }

        //**********************************************************************************
        // Static referencing functions for starting, controlling, and revoking
        // in a reasonably intuitive interface. 
        //===============================================================================================


        public static int GetCurrentFrame()
        {
            // Unlike the other static accessors, this returns 0 instead of throwing when no
            // instance exists.
            if (_instance == null)
            {
                return 0;
            }
            return _instance.ScrubFrame;
        }
        public static void GiveControl()
        {
            _instance.SetupToScrubTurn();
        }

        public void SetupToScrubTurn()
        {
            // Must run first, because the next line needs the loaded history length.
            RetrieveTimeHistory();
            // Starts at the last recorded frame; only the slider is moved here, and no scrub call
            // is made directly.
            ScrubFrame = TurnTimeHistory.Length - 1;
            HasControl = true;
            Looping = false;
            SetSliderPosition();
            ScrubberUIObject.SetActive(true);
        }

        public static int FinalFrameIdx() {
            return _instance.TurnTimeHistory.Length - 1;
        }
        public static void ScrubToEnd() {
            _instance.ScrubToFrameIdx(FinalFrameIdx());
        }

        public void SetSliderPosition()
        {
            // The range is set before the value because the slider clamps its value to its current
            // range. Setting the value raises onValueChanged when it changes, which re-enters
            // ScrubToFrameIdx through ScrubListener.
            SliderUIObject.minValue = 0;
            SliderUIObject.maxValue = TurnTimeHistory.Length - 1;
            SliderUIObject.value = ScrubFrame;
            SetTurnText();
        }

        public static void RevokeControl()
        {
            _instance.ShutDown();
        }

        public void ShutDown()
        {
            // Hides the UI without emitting ScrubFinish or clearing _scrubbing.
            HasControl = false;
            Looping = false;
            ScrubberUIObject.SetActive(false);
        }

        public void RetrieveTimeHistory()
        {
            // The label and sprite track which history was loaded, so they change together with
            // TurnTimeHistory.
            if (SimulationMaster.Instance().DeliveringWholeHistory)
            {
                CurrentTurn = SimulationMaster.WholeMatchTurnInfo();
                TurnTimeHistory = SimulationMaster.RetrieveMatchTimeHistory();
                _reviewLengthText.text = "all turns";
                _reviewLengthImage.sprite = _fullMatchSprite;
            }
            else
            {
                CurrentTurn = SimulationMaster.LastFullTurnInfo();
                TurnTimeHistory = SimulationMaster.RetrieveTurnTimeHistory();
                _reviewLengthText.text = "single turns";
                _reviewLengthImage.sprite = _singleTurnSprite;
            }
        }

        public void HandleExitReveiwClick()
        {
            // Postmatch exits go to the score flow, matching the "View Score" label; otherwise the
            // airspace switches to preview, matching "Enter Planning".
            if(ScrambleEngineManager.CurrentMatchState == MatchState.Postmatch)
            {
                ScrambleEngineManager.HandleReviewExitRequest_Postmatch();
            }
            else
            {
                ScrambleEngineManager.SwitchAirspaceToPreview();
            }
        }

        public void HandleToggleDurationClick()
        {
            ScrambleEngineManager.ToggleReviewDuration();
        }
    }
}
