/*
 * Runs the flight-control panel for one aircraft. It decides whether the local player may edit
 * that aircraft's controls, turns stick, button and mouse input into a ControlInputs command
 * written back under the aircraft's ControlsLock, and redraws sliders, sprites, damage markers,
 * stall and limit graphics from the aircraft's state. LateUpdate is the per-frame entry point: it
 * checks CheckControlAllowed and the engine's input blockers, builds the command in
 * RunAceCombatControls, writes it and calls SetUIFromAircraft. UpdateRenderers copies
 * _selectedAircraft into _currentlySelectedAircraft through SetAircraft, then shows or hides the
 * panel, sliding it with DOTween when _doAnimation is set. Listeners registered in Awake track the
 * controlling player and the submitted-controls text, and a pilot-actions menu (a ShapesMenu or
 * the built-in arc menu) offers the same toggles as the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using CyreNor.Events;
using CyreNor.Options;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyreNor
{
    /// <summary>
    /// Two aircraft fields are in play. _selectedAircraft is the one read by several setters, and
    /// _currentlySelectedAircraft is the copy that SetAircraft takes from it on each
    /// UpdateRenderers. Until that first copy it stays null, so CheckControlAllowed returns false
    /// and neither LateUpdate nor mouse input touches any aircraft.
    /// </summary>
    public class ControlSurfacesPanel : UIBaseObjectAnimated
    {
        /// <summary>
        /// Assigned only in SetAircraft. Null here means CheckControlAllowed is false and
        /// CheckInputPanelAgainstPlayer and CheckDisableControls return early without changing
        /// anything.
        /// </summary>
        private Aircraft _currentlySelectedAircraft;

        [UnityEngine.HeaderAttribute("Object References")]
        public ThrottleYawSlider Yaw;
        public ThrottleYawSlider Throttle;
        public GameObject APToggleContainer;
        public Toggle ChaseTailButton;

        public PitchRoll2DSlider pitchRollSlider;

        public GameObject InputPanel;

        public TextMeshProUGUI submittedText;

        public FadeImageOnInput FadeMaster;

        /// <summary>
        /// Set by EnableUI and cleared by DisableUI. UpdateRenderers shows the graphics only when
        /// this is true and the panel is not hiding.
        /// </summary>
        protected bool _shouldRender = false;

        [SerializeField] private GameObject _ref_MasterGraphicsParent;
        
        [SerializeField] private GameObject _ref_SimplifiedSchemeParent;
        [SerializeField] private TwinAxisMap _ref_SimplifiedAxisMap; // if this is set, then render it
        /// <summary>
        /// These single-axis displays are used by SetUIFromAircraft only when
        /// _ref_SimplifiedAxisMap is null. Roll receives the x and pitch receives the y of the
        /// aircraft's turn/climb vector.
        /// </summary>
        [SerializeField] private SingleAxisMap _ref_SimpleAxisRoll;
        [SerializeField] private SingleAxisMap _ref_SimpleAxisPitch;

        public Image PitchMarker;
        public Image RollMarker;
        public Image YawMarker;
        public Image ThrottleMarker;
        /// <summary>
        /// Start gives each of these its own material copy with the sprite as _Mask.
        /// FlashAPSuggestionMarkers later writes _singlePulseTime on those copies.
        /// </summary>
        public List<Image> APMarkers;

        /// <summary>
        /// Handed to the marker shaders in Start. The roll and pitch markers get the full colour,
        /// while the throttle and yaw markers get it divided by two, which halves every channel
        /// including alpha.
        /// </summary>
        [ColorUsage(true,true)]
        public Color ComponentHurtCol;
        [ColorUsage(true,true)]
        public Color ComponentDestroyedCol;

        [SerializeField] private GameObject _ref_BailImage_Large;
        [SerializeField] private GameObject _ref_EscapeImage_Large;
        [SerializeField] private GameObject _ref_BlackoutImage;
        /// <summary>
        /// Filled and enabled by SetUIFromAircraft only while _opt_renderControlLimitsString is
        /// set; otherwise it is disabled there.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _ref_controlLimitsLabel;

        /// <summary>
        /// Target colour of the manoeuvre-name flash in CycleAutopilotManeuver, which starts from
        /// Color.clear and tweens to this over APTextFlashDuration seconds.
        /// </summary>
        [ColorUsage(true,true)]
        public Color APTextFlashCol;
        public float APTextFlashDuration;

        public Ease FlashEaseType;
        /// <summary>
        /// Captured from submittedText in Start and restored by the flash tween's OnComplete, so
        /// the text goes back to how it looked before any flash.
        /// </summary>
        private Color _APTextOrigCol;
        private string _APTextOrigText;
        /// <summary>
        /// Held so a new flash can kill the running one first; otherwise the old tween's OnComplete
        /// would hide and reset the text partway through the new flash.
        /// </summary>
        private DG.Tweening.Tween APTextFlashTween;
        
        [SerializeField] private bool _opt_renderControlLimitsString;

        [UnityEngine.HeaderAttribute("Limitation Objects")]
        [SerializeField] private RectTransform _pitchRollLimit_UpperGraphic;
        [SerializeField] private RectTransform _pitchRollLimit_LowerGraphic;
        [SerializeField] private RectTransform _pitchRollLimit_LeftGraphic;
        [SerializeField] private RectTransform _pitchRollLimit_RightGraphic;

        [UnityEngine.HeaderAttribute("Options")]
        [SerializeField] private bool _disableThrottle;
        public GameObject ThrottlePanelObject;
        /// <summary>
        /// Selects the input scheme. When true, UpdateRenderers shows the simplified scheme and
        /// hides InputPanel, and stick input edits the aircraft's turn/climb vector rather than raw
        /// pitch, roll and yaw. The Home key flips it while control is allowed.
        /// </summary>
        public bool TurnClimbAssistEnabled;
        public bool InvertTurnClimbAssist_Pitch;
        /// <summary>
        /// When true, RunAceCombatControls treats stick input as a direction in camera space and
        /// rotates it into the aircraft's frame before use.
        /// </summary>
        public bool CameraRelativeAssist;

        /// <summary>
        /// Looked up by ID on every read, so it follows whatever the player model returns for
        /// _controllingPlayerID at that moment. The ID starts at 0 until SetControllingPlayer runs.
        /// </summary>
        private PlayerManager _controllingPlayer => ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(_controllingPlayerID);
        /// <summary>
        /// Scratch value shared with CheckStatus. It is reset to 0 at each SetUIFromAircraft and
        /// then overwritten per component in ColorDamageImages.
        /// </summary>
        private int damageState;
        private int _controllingPlayerID = 0;

        /// <summary>
        /// Cycled by CycleAutopilotManeuver. Its name, upper-cased, is what the flash shows in
        /// submittedText.
        /// </summary>
        protected AutopilotManeuver _apManeuverType;
        protected ControlInputs _apCommandInputs;

        /// <summary>
        /// Draws three crosses above the aircraft, facing the camera: black at the reference point,
        /// blue at the camera-relative input, red at the aircraft-relative input. It reads
        /// inputs_camRelative and inputs_aircraftRelative, so it is only meaningful right after
        /// RunAceCombatControls has filled them in its CameraRelativeAssist branch.
        /// </summary>
        private void DebugDrawing()
        {
            var playerCamTransform = ScrambleEngineManager.ScrambleCam_Game.transform;

            Vector3 playerCamUp = playerCamTransform.rotation.Up();
            Vector3 playerCamRight = playerCamTransform.rotation.Right();

            float debugArrowLength = 5.0f;
            float debugCardinalInterval = 2.0f;

            // The origin is lifted debugArrowLength * 2 = 10 units along the camera's up axis, so
            // the crosses sit above the aircraft instead of inside it.
            var aircraftOrigin = _currentlySelectedAircraft._visibleStates.PhysicsStates.Position + (playerCamUp * debugArrowLength * 2.0f);

            // Only the x (roll) and y (pitch) parts are drawn, each scaled by 5 along the camera's
            // right and up axes. The z (yaw) part never shows.
            var inputVector_camRelative = (playerCamUp * inputs_camRelative.y * debugArrowLength) +
                                          (playerCamRight * inputs_camRelative.x * debugArrowLength);

            var inputVector_aircraftRelative = (playerCamUp * inputs_aircraftRelative.y * debugArrowLength) +
                                               (playerCamRight * inputs_aircraftRelative.x * debugArrowLength);

            RuntimeDebugDraw.Draw.DrawCross(aircraftOrigin, debugCardinalInterval, playerCamTransform.rotation, Color.black);
            RuntimeDebugDraw.Draw.DrawCross(aircraftOrigin + inputVector_camRelative, debugCardinalInterval, playerCamTransform.rotation, Color.blue);
            RuntimeDebugDraw.Draw.DrawCross(aircraftOrigin + inputVector_aircraftRelative, debugCardinalInterval, playerCamTransform.rotation, Color.red);
        }

        /// <summary>
        /// Gives every marker image a private material and configures its shader, then records
        /// submittedText's starting look for the flash to restore.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Copying the material means the SetTexture and SetColor calls below, and the later
            // _DamageStatus writes, change only this image. Without the copy, every Image sharing
            // the asset would change with it.
            PitchMarker.material = new Material(PitchMarker.material);
            RollMarker.material = new Material(RollMarker.material);
            YawMarker.material = new Material(YawMarker.material);
            ThrottleMarker.material = new Material(ThrottleMarker.material);

            // The marker's own sprite texture becomes the shader mask, so the damage pulse is
            // drawn only inside the marker's shape.
            ThrottleMarker.material.SetTexture("_Mask", ThrottleMarker.sprite.texture);
            ThrottleMarker.material.SetColor("_HurtPulseColor", ComponentHurtCol / 2);
            ThrottleMarker.material.SetColor("_DestroyedPulseColor", ComponentDestroyedCol / 2);
           
            RollMarker.material.SetTexture("_Mask", RollMarker.sprite.texture);
            RollMarker.material.SetColor("_HurtPulseColor", ComponentHurtCol);
            RollMarker.material.SetColor("_DestroyedPulseColor", ComponentDestroyedCol);

            YawMarker.material.SetTexture("_Mask", YawMarker.sprite.texture);
            YawMarker.material.SetColor("_HurtPulseColor", ComponentHurtCol / 2);
            YawMarker.material.SetColor("_DestroyedPulseColor", ComponentDestroyedCol / 2);

            PitchMarker.material.SetTexture("_Mask", PitchMarker.sprite.texture);
            PitchMarker.material.SetColor("_HurtPulseColor", ComponentHurtCol);
            PitchMarker.material.SetColor("_DestroyedPulseColor", ComponentDestroyedCol);

            foreach (var APMarker in APMarkers)
            {
                APMarker.material = new Material(APMarker.material);
                APMarker.material.SetTexture("_Mask", APMarker.sprite.texture);
            }

            // Captured here rather than in Awake, after base.Start, so it holds the text and
            // colour as they stand once the panel has started.
            _APTextOrigCol = submittedText.color;
            _APTextOrigText = submittedText.text;
        }
        
        /// <summary>
        /// Registers the event handlers and the chase-tail toggle listener, records the panel's
        /// rest position, and hooks the mouse collector. Running this in Awake means the listeners
        /// are in place before any Start.
        /// </summary>
        private void Awake()
        {
            // PlayerSelected drives two handlers: one stores the new controlling player and the
            // other re-decides whether this panel is enabled for the current aircraft.
            EventAggregator.Listen<PlayerManager>(this, EventDef.PlayerSelected, SetControllingPlayer);
            EventAggregator.Listen(this, EventDef.PlayerSelected, CheckInputPanelAgainstPlayer);
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, CheckInputPanelAgainstPlayer);
            // A new planning phase hides the "submitted" text; LocalControlsSubmitted below shows
            // it again through CheckDisableControls.
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, () => submittedText.enabled = false);
            EventAggregator.Listen(this, EventDef.LocalControlsSubmitted, CheckDisableControls);

            // The bool argument is ignored and the handler reads isOn from the toggle itself.
            ChaseTailButton.onValueChanged.AddListener((bool a) => { HandleChaseTailToggleChange(ChaseTailButton); });
            
            // Captured before any tween moves the root. UpdateRenderers slides the panel back to
            // this position when showing it.
            _inPos = _graphicsRootTransform.anchoredPosition;

            // The mouse collector is optional. When present, it calls back with highlight changes
            // and with the per-frame drag delta that HandleMouseControlsChange applies.
            if (_mouseInputCollector != null)
            {
                _mouseInputCollector.Init(ToggleHighlightedLook, HandleMouseControlsChange);
            }
        }

        void ToggleHighlightedLook(bool isHighlighted)
        {
            _ref_SimplifiedAxisMap.ToggleHighlightedLook(isHighlighted);
        }

        /// <summary>
        /// Applies a mouse drag to the turn/climb vector. The frame's delta is added to the current
        /// vector and each component is clamped to [-1, 1]. For example, current (0.8, -0.2) plus
        /// delta (0.5, 0.1) gives (1.3, -0.1), which becomes (1.0, -0.1). Nothing changes unless
        /// CheckControlAllowed passes.
        /// </summary>
        void HandleMouseControlsChange(Vector2 frameInputDelta)
        {
            if (!CheckControlAllowed()) return;
            var originalTC = _selectedAircraft.TurnClimbCommands;

            frameInputDelta += originalTC;
            
            if (frameInputDelta.x > 1.0f)
            {
                frameInputDelta.x = 1.0f;
            }
            else if (frameInputDelta.x < -1.0f)
            {
                frameInputDelta.x = -1.0f;
            }

            if (frameInputDelta.y > 1.0f)
            {
                frameInputDelta.y = 1.0f;
            }
            else if (frameInputDelta.y < -1.0f)
            {
                frameInputDelta.y = -1.0f;
            }

            _selectedAircraft.TrySetTurnClimbCommands(frameInputDelta);
            // Refreshes the panel at once so the axis map follows the drag within the same frame.
            SetUIFromAircraft();
        }
        
          /// <summary>
          /// Hides the submitted text only when the controlling player actually changes, so one
          /// player's "submitted" state is not shown to the next. Reselecting the same player
          /// leaves it alone.
          /// </summary>
          public void SetControllingPlayer(PlayerManager player)
        {
            if (_controllingPlayerID != player.PlayerID)
            {
                submittedText.enabled = false;
            }
            
            _controllingPlayerID = player.PlayerID;
            CheckControlAllowed();
        }

        /// <summary>
        /// While the pilot-actions menu is open, the highlight is redrawn every frame so it follows
        /// the selection index that RunPilotActionsArc moves.
        /// </summary>
        private void Update()
        {
            if (_state_pilotActionsMenuActive)
            {
                RenderArcMenu();
            }
        }

        /// <summary>
        /// Refreshes the aircraft first. SetAircraft calls CheckInputPanelAgainstPlayer, which sets
        /// _shouldRender through EnableUI or DisableUI. That has to happen before _shouldRender is
        /// read below, or the panel would show or hide one call late.
        /// </summary>
        public override void UpdateRenderers()
        {
            bool show = !_state_Hiding;

            SetAircraft(_selectedAircraft);
            RenderArcMenu();

            if (_doAnimation)
            {
                if (show && _shouldRender)
                {
                    // The root is hidden, so it is placed at (0, -100) and tweened up to _inPos
                    // over TWEEN_TIME. If already visible, it is snapped to _inPos instead.
                    if (!_graphicsRootTransform.gameObject.activeInHierarchy)
                    {
                        // DOTween.Kill on the transform stops any slide-out still running,
                        // including its OnComplete, which would otherwise deactivate the panel
                        // just after it was shown.
                        DG.Tweening.DOTween.Kill(_graphicsRootTransform);
                        _graphicsRootTransform.anchoredPosition = new Vector2(0, -100.0f);
                        _graphicsRootTransform.gameObject.SetActive(true);
                        _graphicsRootTransform.DOAnchorPos(_inPos, TWEEN_TIME);
                    }
                    else
                    {
                        DG.Tweening.DOTween.Kill(_graphicsRootTransform);
                        _graphicsRootTransform.gameObject.SetActive(true);
                        _graphicsRootTransform.anchoredPosition = _inPos;
                    }

                    _ref_MasterGraphicsParent.SetActive(true);
                    
                    submittedText.gameObject.SetActive(true);

                    // The simplified turn/climb scheme and the raw InputPanel are mutually
                    // exclusive, keyed on TurnClimbAssistEnabled.
                    _ref_SimplifiedSchemeParent.SetActive(TurnClimbAssistEnabled);
                    InputPanel.SetActive(!TurnClimbAssistEnabled);
                }
                else
                {
                    if (_graphicsRootTransform.gameObject.activeInHierarchy)
                    {
                        DG.Tweening.DOTween.Kill(_graphicsRootTransform);
                        // Deactivation waits for the tween's OnComplete so the slide down to (0,
                        // -100) stays visible. Killing first keeps an earlier slide-in from
                        // fighting it.
                        _graphicsRootTransform.DOAnchorPos(new Vector2(0, -100.0f), TWEEN_TIME).OnComplete(() =>
                        {
                            _graphicsRootTransform.gameObject.SetActive(false);
                            _ref_MasterGraphicsParent.SetActive(false);
                        });
                    }
                    else
                    {
                        // Already inactive, so no tween: the root is parked at the off-screen
                        // start position directly.
                        _graphicsRootTransform.gameObject.SetActive(false);
                        _graphicsRootTransform.anchoredPosition = new Vector2(0, -100.0f);
                    }
                }
            }
            else
            {
                // Without animation only the master graphics parent is toggled.
                // _graphicsRootTransform keeps its position and active state.
                if (show && _shouldRender)
                {
                    _ref_MasterGraphicsParent.SetActive(true);
                    _ref_SimplifiedSchemeParent.SetActive(TurnClimbAssistEnabled);
                    InputPanel.SetActive(!TurnClimbAssistEnabled);
                }
                else
                {
                    _ref_MasterGraphicsParent.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Flips between the turn/climb and raw control schemes and redraws immediately so the
        /// visible panels match the new mode.
        /// </summary>
        private void ToggleTurnClimbAssis()
        {
            TurnClimbAssistEnabled = !TurnClimbAssistEnabled;
            UpdateRenderers();
        }

        /// <summary>
        /// Shows submittedText exactly when the selected aircraft's owner has submitted controls.
        /// With no aircraft or no owner it returns without touching the text.
        /// </summary>
        void CheckDisableControls()
        {
            if (_currentlySelectedAircraft == null) return;
            if (_currentlySelectedAircraft.MyPlayer == null) return;

            submittedText.enabled = _currentlySelectedAircraft.MyPlayer.SubmittedControls;
        }

        /// <summary>
        /// Besides allowing the panel to render, this re-syncs the submitted text with the owner's
        /// current state.
        /// </summary>
        public void EnableUI()
        {
            _shouldRender = true;
            CheckDisableControls();
        }

        /// <summary>
        /// Tells the engine that no control surface is being modified, so a hidden panel cannot
        /// leave that report stuck at true.
        /// </summary>
        public void DisableUI()
        {
            _shouldRender = false;

            ScrambleEngineManager.ReportControlSurfaceModifying(false);
        }

        /// <summary>
        /// Grants control only when every one of these holds: the airspace is in Preview mode, an
        /// aircraft and its owner exist, the owner is the controlling player, the owner has not
        /// submitted controls, and ejection has not begun. Any null aircraft or owner gives false.
        /// </summary>
        public bool CheckControlAllowed()
        {
            var mode = Airspace.Instance()._mode;
            bool preview = mode == AirspaceMode.Preview;
            bool ret = false;

            if (_currentlySelectedAircraft != null && _currentlySelectedAircraft.MyPlayer != null)
            {
                ret = preview && _currentlySelectedAircraft.MyPlayer == _controllingPlayer &&
                      !_currentlySelectedAircraft.MyPlayer.SubmittedControls && !_currentlySelectedAircraft._simStates.EjectionStates.EjectionInitialized;
            }

            return ret;
        }

        public void HandleChaseTailToggleChange(Toggle button)
        {
            SetChaseTail(button.isOn);
        }

        /// <summary>
        /// Sets chase-tail (AllowAutopilotControl) to an exact value from the toggle. The lock
        /// keeps the read-change-write of the command together against other code locking the same
        /// ControlsLock, and the write happens only when the value really differs.
        /// </summary>
        public void SetChaseTail(bool chaseTail)
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                ControlInputs cmd = _currentlySelectedAircraft.ControlInputCommands;

                if (cmd.AllowAutopilotControl != chaseTail)
                {
                    cmd.AllowAutopilotControl = chaseTail;
                    _currentlySelectedAircraft.TrySetControlInputCommands(cmd);
                }
            }
        }

       

        /// <summary>
        /// Per-frame input pass. It resets the live-input flag, handles the Home toggle, slider
        /// states and the chase-tail toggle when control is allowed, then either builds and writes
        /// a new command or services the pilot-actions menu. It finishes by reporting to the engine
        /// whether input was live this frame.
        /// </summary>
        private void LateUpdate()
        {
            bool localPlayerControlAllowed = CheckControlAllowed();
            InputBlockers inputBlockers = ScrambleEngineManager.GetInputBlockers();
            
            // Any one active blocker diverts the frame away from flight input and into the menu
            // handling below.
            var shortCircuitPanel = inputBlockers.ExternalRadialMenuActive ||
                                    inputBlockers.HistoryScrubbing ||
                                    inputBlockers.GameplayPhaseTransitioning ||
                                    inputBlockers.PauseMenuOpen ||
                                    inputBlockers.NotInGameplay ||
                                    inputBlockers.ReticleSelectionHappening ||
                                    inputBlockers.TargetSelectionHappening ||
                                    inputBlockers.ReplayModeActive ||
                                    inputBlockers.TextBoxOpen;
            
            // Cleared before RunAceCombatControls may set it, so the report at the end reflects
            // only this frame.
            _state_inputsLiveThisFrame = false;
            bool tutorialToggleAssist = Input.GetKeyDown(KeyCode.Home);
            
            if (localPlayerControlAllowed)
            {
                if (tutorialToggleAssist)
                {
                    ToggleTurnClimbAssis();
                }

                if (_disableThrottle)
                {
                    ThrottlePanelObject?.SetActive(false);
                }
                else
                {
                    ThrottlePanelObject?.SetActive(true);
                    Throttle.EnableSlider();
                }

                Yaw.EnableSlider();

                
                // The chase-tail toggle is offered only when the gameplay parameter enables it and
                // the aircraft is on a target's tail. With the parameter off, the container is
                // hidden and the toggle button below can never fire.
                bool tutorialOnTargetTail = GameplayParameters.Controls_ChaseTailEnable;
                
                bool runOnTargetTail = _currentlySelectedAircraft.OnTargetTail;
                if (tutorialOnTargetTail)
                {
                    if (runOnTargetTail != APToggleContainer.activeSelf)
                    {
                        APToggleContainer.gameObject.SetActive(runOnTargetTail);
                    }
                }
                else
                {
                    runOnTargetTail = false;
                    APToggleContainer.gameObject.SetActive(false);
                }

                ControlInputs cmd = _currentlySelectedAircraft.ControlInputCommands;
                // Read before taking the lock. It is only true while the chase-tail option is
                // live.
                bool toggleChaseTail = runOnTargetTail && BrInput.Player.GetButtonUp(69);

                lock (_currentlySelectedAircraft.ControlsLock)
                {
                    if (shortCircuitPanel == false)
                    {
                        AircraftGameplayStates simStates = _currentlySelectedAircraft._simStates;

                        if (!simStates.PilotStates.IsPassedOut)
                        {
                            // A pilot who is passed out sends no new command, so the aircraft
                            // keeps whatever command it last had.
                            cmd = RunAceCombatControls();
                            // Clamped again here so the turn/climb path, which copies pitch, roll
                            // and yaw straight from TrySetTurnClimbCommands, also passes through
                            // ClampedValues before being written.
                            cmd = cmd.ClampedValues();

                            // Applied after building the command, so the chase-tail button flips
                            // whatever value RunAceCombatControls produced.
                            if (toggleChaseTail)
                            {
                                cmd.AllowAutopilotControl = !cmd.AllowAutopilotControl;
                            }

                            _currentlySelectedAircraft.TrySetControlInputCommands(cmd);

                            // Redrawn inside the lock, straight after the write, so the sliders
                            // show the command just stored.
                            SetUIFromAircraft();
                        }
                    }
                    else
                    {
                        // Menu navigation runs only in this blocked branch; when no blocker is
                        // set, the flight branch above runs instead.
                        if (_state_pilotActionsMenuActive)
                        {
                            if (_param_useShapesMenu)
                            {
                                // With the ShapesMenu, this panel only mirrors whether the menu
                                // still reports itself active; the menu handles its own input.
                                _state_pilotActionsMenuActive = _ref_shapesMenu.MenuIsActive;
                            }
                            else
                            {
                                RunPilotActionsArc();
                            }
                        }
                        else if (inputBlockers.ExternalRadialMenuActive)
                        {
                            // This only clears the local menu flag. It neither reports to the
                            // engine nor redraws, unlike ClosePilotActionsArc.
                            CloseRadialMenu();
                        }
                    }
                }

                   
            }
            else
            {
                // Without control, both sliders are disabled, including the throttle slider even
                // when _disableThrottle hides its panel.
                Throttle.DisableSlider();
                Yaw.DisableSlider();
            }

            // Called every frame, allowed or not, so the engine's view is refreshed even on frames
            // where control is refused.
            ScrambleEngineManager.ReportControlSurfaceModifying(_state_inputsLiveThisFrame);
        }
        
        /*
        *  SECTION: Control Processors
        */
        private ControlInputs RunAceCombatControls()
        {
            // Builds this frame's command from the aircraft's current one. Stick axes add to
            // existing values instead of replacing them, and buttons toggle flags. The result is
            // returned for LateUpdate to write. It also sets _state_inputsLiveThisFrame as a side
            // effect.
            ControlInputs cmd = _currentlySelectedAircraft.ControlInputCommands;
            var rewirePlayer = BrInput.Player;

            float pitchAxis = rewirePlayer.GetAxis((int) InputConsts.Actions.BRCONTROLINPUT_P);
            float rollAxis = rewirePlayer.GetAxis((int) InputConsts.Actions.BRCONTROLINPUT_R);
            float yawAxis = rewirePlayer.GetAxis((int) InputConsts.Actions.BRCONTROLINPUT_Y);
            float throttleAxis = rewirePlayer.GetAxis((int) InputConsts.Actions.BRCONTROLINPUT_T);

            bool fireGunButton = BrInput.Player.GetButtonUp((int) InputConsts.Actions.BRCONTROLINPUT_SHOOT);
            bool fireGunButtonLongPress = BrInput.Player.GetButtonShortPress((int) InputConsts.Actions.BRCONTROLINPUT_SHOOT);
            bool bailoutButton = rewirePlayer.GetButtonDown((int) InputConsts.Actions.BRCONTROLINPUT_BAILOUT);
            bool throttleButton = rewirePlayer.GetButtonDown((int) InputConsts.Actions.BRCONTROLINPUT_THROTTLE_TOGGLE);
            bool escapeButton = rewirePlayer.GetButtonDown((int) InputConsts.Actions.BRCONTROLINPUT_ESCAPE_TOGGLE);
            bool wingsLevelButton = rewirePlayer.GetButtonDown((int) InputConsts.Actions.BRCONTROLINPUT_WINGS_LEVEL_FLIGHT);

            // The slow modifier wins when both modifiers are held. The result is then scaled by
            // the options sensitivity. For example, slow 0.33 with sensitivity 1.5 gives 0.495.
            float controlModifier = 1.0f;

            bool maxSpeedModifier = BrInput.Player.GetButton((int) InputConsts.Actions.BRCONTROLINPUT_SPEED_MODIFIER_FAST);
            if (BrInput.Player.GetButton((int) InputConsts.Actions.BRCONTROLINPUT_SPEED_MODIFIER_SLOW))
            {
                controlModifier = _param_slowModifierMultiplier;
            }
            else if (maxSpeedModifier)
            {
                controlModifier = _param_fastModifierMultiplier;
            }

            controlModifier *= OptionsModel.SensitivityMultiplier;

            // InvertControlY flips pitch only; InvertControlX flips both roll and yaw.
            if (OptionsModel.InvertControlY)
            {
                pitchAxis *= -1;
            }

            if (OptionsModel.InvertControlX)
            {
                rollAxis *= -1;
                yawAxis *= -1;
            }

  

      float pitchDirection = pitchAxis;
      float rollDirection = rollAxis;
      float yawDirection = yawAxis;

   
            // Dead-zone tests use the directions before any camera-relative rotation. An axis
            // counts once |value| >= controllerDeadZone, so at 0.1 a reading of 0.1 already
            // passes.
            bool pitchInput = Mathf.Abs(pitchDirection) >= controllerDeadZone;
            bool rollInput = Mathf.Abs(rollDirection) >= controllerDeadZone;
            bool yawInput = Mathf.Abs(yawDirection) >= controllerDeadZone;

       
              float throttleInput = Mathf.Abs(throttleAxis);

           
            ControlInputs tmp_cmdToSet = cmd;
            var aceCombatControlModifier = controlModifier;
            var filteredZoom = 1.0f;
            var aircraftControlMode = ScrambleEngineManager.ScrambleCam_Game.AircraftControlMode;

            // Packs roll into x, pitch into y and yaw into z. It removes the camera's rotation,
            // then applies the aircraft's aerodynamic rotation, and reads pitch back from y and
            // roll from x. Yaw keeps its unrotated value.
            if (CameraRelativeAssist)
            {
                //Camera Relative Vector Scanning
                inputs_camRelative = Vector3.up * pitchDirection + Vector3.right * rollDirection + Vector3.forward * yawDirection;

                var axisTransform = ScrambleEngineManager.ScrambleCam_Game.transform;
                var invCameraMatrix = Quaternion.Inverse(axisTransform.rotation);
                var rotated = invCameraMatrix * inputs_camRelative;

                inputs_aircraftRelative = (_currentlySelectedAircraft._visibleStates.PhysicsStates.AerodynamicQuaternion) * rotated;

                pitchDirection = inputs_aircraftRelative.y;
                rollDirection = inputs_aircraftRelative.x;

                DebugDrawing();
            }

            // When the camera is viewing the ghost, every stick increment is scaled by
            // _param_zoomSensitivity (0.33 by default).
            if (ScrambleEngineManager.ScrambleCam_Game.IsViewingGhost)
            {
                filteredZoom = _param_zoomSensitivity;
            }
            
            bool continueCheckingInputs = false;

            // With no bailout commanded, buttons and stick are processed only in aircraft control
            // mode. With a bailout already commanded, the else branch lets bail or fire presses
            // cancel it.
            if (!tmp_cmdToSet.Bailout)
            {
                bool cancelWingsLevel = BrInput.Player.GetButtonDown((int) InputConsts.Actions.BRCONTROLINPUT_CANCEL);
                if (aircraftControlMode)
                {
                    var nocmdWingsLevel = tmp_cmdToSet.WingsLevelOverride;

                    // With wings-level override on, stick movement is ignored, but the button
                    // toggles below still run.
                    if (!nocmdWingsLevel)
                    {
                        //*******************************************
                        // FLIGHT CONTROL MODIFICATIONS START
                        if (TurnClimbAssistEnabled)
                        {
                            Vector2 currentTurnClimbVector = _currentlySelectedAircraft.TurnClimbCommands;

                            Vector2 tmpTurnClimbAxisVector = currentTurnClimbVector;

                            // The cancel button zeroes the turn/climb vector, which is still sent
                            // through TrySetTurnClimbCommands below.
                            if (cancelWingsLevel)
                            {
                                tmpTurnClimbAxisVector = Vector2.zero;
                            }
                            else
                            {
                                if (rollInput)
                                {
                                    float rollSensitivityFactor = rollDirection * controllerSensitivity * filteredZoom * aceCombatControlModifier;
                                    float newRoll = currentTurnClimbVector.x + rollSensitivityFactor;
                                    newRoll = Mathf.Clamp(newRoll, -1.0f, 1.0f);

                                    tmpTurnClimbAxisVector.x = newRoll;

                                    continueCheckingInputs = true;
                                }


                                if (pitchInput)
                                {
                                    float pitchSensitivityFactor = pitchDirection * controllerSensitivity * filteredZoom * aceCombatControlModifier;
                                    float newPitch = currentTurnClimbVector.y + pitchSensitivityFactor;
                                    newPitch = Mathf.Clamp(newPitch, -1.0f, 1.0f);

                                    tmpTurnClimbAxisVector.y = newPitch;

                                    continueCheckingInputs = true;
                                }
                            }

                            // The aircraft turns the requested vector into pitch, roll and yaw,
                            // and those values replace the command's axes rather than the raw
                            // stick.
                            var newTurnClimbVector = _currentlySelectedAircraft.TrySetTurnClimbCommands(tmpTurnClimbAxisVector);

                            tmp_cmdToSet.Pitch = newTurnClimbVector.Pitch;
                            tmp_cmdToSet.Roll = newTurnClimbVector.Roll;
                            tmp_cmdToSet.Yaw = newTurnClimbVector.Yaw;
                        }
                        else
                        {
                            // Raw mode: cancel zeroes all three axes. Otherwise each axis past the
                            // dead zone adds its increment to the aircraft's current command, yaw
                            // included, and ClampedValues bounds the result.
                            if (cancelWingsLevel)
                            {
                                tmp_cmdToSet.Roll = 0.0f;
                                tmp_cmdToSet.Pitch = 0.0f;
                                tmp_cmdToSet.Yaw = 0.0f;
                            }
                            else
                            {
                                if (rollInput)
                                {
                                    float sensitivityFactor = rollDirection * controllerSensitivity * filteredZoom * aceCombatControlModifier;

                                    tmp_cmdToSet.Roll = cmd.Roll + sensitivityFactor;

                                    continueCheckingInputs = true;
                                }


                                if (pitchInput)
                                {
                                    float sensitivityFactor = pitchDirection * controllerSensitivity * filteredZoom * aceCombatControlModifier;

                                    tmp_cmdToSet.Pitch = cmd.Pitch + sensitivityFactor;

                                    continueCheckingInputs = true;
                                }

                                if (yawInput)
                                {
                                    float sensitivityFactor = yawDirection * controllerSensitivity * filteredZoom * aceCombatControlModifier;

                                    tmp_cmdToSet.Yaw = cmd.Yaw + sensitivityFactor;

                                    continueCheckingInputs = true;
                                }

                                tmp_cmdToSet = tmp_cmdToSet.ClampedValues();
                            }
                        }

                        // FLIGHT CONTROL MODIFICATIONS END
                        //*******************************************
                    }

                    bool joystickIsActive = BrInput.IsJoystickActive;

                    // When a joystick is active, the second SHOOT query opens the pilot-actions
                    // menu and wins over the fire toggle, so guns do not flip on the same frame.
                    if (fireGunButtonLongPress && joystickIsActive)
                    {
                        RunPilotActionsMenu();
                    }
                    else if (fireGunButton)
                    {
                        tmp_cmdToSet.FireGuns = !tmp_cmdToSet.FireGuns;
                    }

                    if (bailoutButton)
                    {
                        tmp_cmdToSet.Bailout = !tmp_cmdToSet.Bailout;
                    }

                    if (escapeButton)
                    {
                        tmp_cmdToSet.TryEscape = !tmp_cmdToSet.TryEscape;
                    }

                    if (wingsLevelButton)
                    {
                        tmp_cmdToSet.WingsLevelOverride = !tmp_cmdToSet.WingsLevelOverride;
                    }

                    // Uses _state_currentThrottle, which SetUIFromAircraft keeps current, to step
                    // Cut → Half → Full → Cut. The new state is written as 0, 0.75 or 1.
                    if (throttleButton)
                    {
                        ThrottleState nextThrottleState = GetNextThrottleState();
                        float finalThrottle = ThrottleStateToFloat(nextThrottleState);
                        tmp_cmdToSet.Throttle = finalThrottle;
                    }

                    // Only fire, bail, cancel and stick movement mark input as live; throttle,
                    // escape, wings-level and menu presses do not.
                    _state_inputsLiveThisFrame = aircraftControlMode &&
                                                 (fireGunButton || bailoutButton || cancelWingsLevel || continueCheckingInputs);
                }
            }
            else
            {
                // While bailing, bail, fire and the second SHOOT query all toggle Bailout, so any
                // of them cancels the bail.
                bool isBailing = bailoutButton || fireGunButton || fireGunButtonLongPress;

                if (isBailing)
                {
                    tmp_cmdToSet.Bailout = !tmp_cmdToSet.Bailout;
                }

                _state_inputsLiveThisFrame = aircraftControlMode && isBailing;
            }

            return tmp_cmdToSet;
        }
        
         /*
        *  SECTION: UI State Processors
        */
        private void CycleAutopilotManeuver(bool cycleForward)
        {
            // Forward order is LevelWings → TurnRight → PointAtTarget → TurnLeft → LevelWings;
            // backward runs the reverse. Any other manoeuvre value stays as it is.
            if (cycleForward)
            {
                switch (_apManeuverType)
                {
                    case AutopilotManeuver.LevelWings:
                        _apManeuverType = AutopilotManeuver.TurnRight;
                        break;
                    case AutopilotManeuver.TurnRight:
                        _apManeuverType = AutopilotManeuver.PointAtTarget;
                        break;
                    case AutopilotManeuver.PointAtTarget:
                        _apManeuverType = AutopilotManeuver.TurnLeft;
                        break;
                    case AutopilotManeuver.TurnLeft:
                        _apManeuverType = AutopilotManeuver.LevelWings;
                        break;
                }
            }
            else
            {
                switch (_apManeuverType)
                {
                    case AutopilotManeuver.LevelWings:
                        _apManeuverType = AutopilotManeuver.TurnLeft;
                        break;
                    case AutopilotManeuver.TurnLeft:
                        _apManeuverType = AutopilotManeuver.PointAtTarget;
                        break;
                    case AutopilotManeuver.PointAtTarget:
                        _apManeuverType = AutopilotManeuver.TurnRight;
                        break;
                    case AutopilotManeuver.TurnRight:
                        _apManeuverType = AutopilotManeuver.LevelWings;
                        break;
                }
            }

            // The text shows the new manoeuvre's name in capitals, starts fully transparent and
            // fades to APTextFlashCol using FlashEaseType with 2.0 passed as the overshoot
            // argument.
            submittedText.text = _apManeuverType.ToString().ToUpper();
            submittedText.enabled = true;
            submittedText.color = Color.clear;

            // The previous flash is killed first so its completion handler cannot restore the old
            // text while this one is running.
            TweenExtensions.Kill(APTextFlashTween);
            APTextFlashTween = submittedText.DOColor(APTextFlashCol, APTextFlashDuration)
                .SetEase(FlashEaseType, 2.0f).OnComplete(() =>
                {
                    submittedText.enabled = false;
                    submittedText.text = _APTextOrigText;
                    submittedText.color = _APTextOrigCol;
                });
        }

        /// <summary>
        /// The root that UpdateRenderers slides between (0, -100) and _inPos.
        /// </summary>
        [SerializeField] private RectTransform _graphicsRootTransform;

        private Vector2 _inPos;

         [SerializeField] private GameObject _ref_radialMenuParentTransform;

        /// <summary>
        /// True while a pilot-actions menu is open. It drives Update's arc redraw and LateUpdate's
        /// menu handling, and it is cleared by CloseRadialMenu, ClosePilotActionsArc or the
        /// ShapesMenu's own state.
        /// </summary>
        private bool _state_pilotActionsMenuActive;

        [SerializeField] private ShapesMenu _ref_shapesMenu;

        /*
        *  SECTION: Radial Menu Processors
        */
        [SerializeField] private bool _param_useShapesMenu;

        
        [UnityEngine.HeaderAttribute("Leave Messages")]
        [SerializeField] private TextMeshProUGUI _ref_escapeTextBox;
        /// <summary>
        /// Colour given to _ref_graphicToColorForStall when StallPrediction fires; it overrides the
        /// hover yellow.
        /// </summary>
        [SerializeField] private Color _param_stallControlColor;

        [UnityEngine.HeaderAttribute("References: Sprite Systems")]

        [SerializeField] private UnityEngine.UI.Image _ref_throttleGraphic;
        [SerializeField] private Sprite _ref_throttleSprite_CUT;
        [SerializeField] private Sprite _ref_throttleSprite_HALF;
        [SerializeField] private Sprite _ref_throttleSprite_FULL;
        [SerializeField] private TextMeshProUGUI _ref_throttleText;

        [SerializeField] private UnityEngine.UI.Image _ref_ammoGraphic;
        [SerializeField] private Sprite _ref_ammoSprite_SAFE;
        [SerializeField] private Sprite _ref_ammoSprite_FIRING;
        /// <summary>
        /// Ammo pips. RenderAmmoGraphics enables pip i only when the ammo fraction exceeds i /
        /// count.
        /// </summary>
        [SerializeField] private List<UnityEngine.UI.Image> _ref_ammoCounterImages;
        [SerializeField] private TextMeshProUGUI _ref_ammoCountText;

        [SerializeField] private UnityEngine.UI.Image _ref_escapeGraphic;
        [SerializeField] private Sprite _ref_escapeSprite_ENABLED;
        [SerializeField] private Sprite _ref_escapeSprite_DISABLED;

        [SerializeField] private UnityEngine.UI.Image _ref_bailoutGraphic;
        [SerializeField] private Sprite _ref_bailoutSprite_ENABLED;
        [SerializeField] private Sprite _ref_bailoutSprite_DISABLED;

        [SerializeField] private GameObject _ref_stallWarningGraphics;
        [SerializeField] private UnityEngine.UI.Image _ref_graphicToColorForStall;
        [SerializeField] private GameObject _ref_wingsLevelGraphics;
        [SerializeField] private UnityEngine.UI.Image _ref_wingsLevelButtonImage;
        [SerializeField] private Sprite _ref_levelFlightSprite_ENABLED;
        [SerializeField] private Sprite _ref_levelFlightSprite_DISABLED;

        /// <summary>
        /// Each of these is turned off while bail graphics show and back on when they clear.
        /// </summary>
        [SerializeField] private List<GameObject> _ref_ObjectsToDisableDuringBail = new List<GameObject>() ;
        
        [SerializeField] private List<GameObject> _ref_graphicsToHideDuringBlackout;
        

        [UnityEngine.HeaderAttribute("ArcMenuParameters")]
        [SerializeField] private List<ArcButtonInfo> _ref_arcButtonsList;

        [SerializeField] private GameObject _ref_arcMenuBackground;

        /*
        *  SECTION: Mouse Control
        */
        [UnityEngine.HeaderAttribute("Mouse Control")]
        [SerializeField]  private ControlSurfacesMouseInput _mouseInputCollector;


        /// <summary>
        /// Index into _ref_arcButtonsList, wrapped at both ends by CycleArcMenuSelection.
        /// </summary>
        private int _state_arcMenuIdx = 0;

        [UnityEngine.HeaderAttribute("Parameters")]
        public float AP_Lerp_TimeConst = 5f;
        /// <summary>
        /// Per-frame increment factor for stick input in both control schemes. controllerDeadZone
        /// is the minimum |axis| that counts as input.
        /// </summary>
        public float controllerSensitivity = 0.25f;
        public float controllerDeadZone = 0.1f;

        /// <summary>
        /// Stick-increment multipliers while the fast or slow modifier button is held; slow takes
        /// priority.
        /// </summary>
        [SerializeField] private float _param_fastModifierMultiplier = 2.0f;
        [SerializeField] private float _param_slowModifierMultiplier = 0.33f;
        [SerializeField] private float _param_zoomSensitivity = 0.33f;

        [SerializeField] private string _param_leaveMessage_IsLeaving = "Is Leaving Combat";
        [SerializeField] private string _param_leaveMessage_TryingLeave = "Attempting to Leave";
        [SerializeField] private string _param_leaveMessage_Default = "Leave Combat";

        [UnityEngine.HeaderAttribute("Stall Parameters")]
        [SerializeField] private float _param_stallAirspeedRatio = 0.3f;
        [SerializeField] private float _param_stallPitchRatio = -0.7f;


        /// <summary>
        /// Derived from cmd.Throttle in SetUIFromAircraft and read by GetNextThrottleState, so
        /// throttle cycling starts from the last drawn state.
        /// </summary>
        private ThrottleState _state_currentThrottle;

        private bool _state_inputsLiveThisFrame;
        /// <summary>
        /// Minimum seconds between two arc-selection moves; 0.1 allows at most ten steps per second
        /// while the scroll axis is held.
        /// </summary>
        [SerializeField] private float _param_arcMenuDebounceTime = 0.1f;
        [SerializeField] private float _param_arcMenuIncrementAxisThreshold = 0.2f;
        /// <summary>
        /// Written by RunAceCombatControls in camera-relative mode and read by DebugDrawing for the
        /// crosses.
        /// </summary>
        private Vector3 inputs_camRelative = Vector3.zero;
        private Vector3 inputs_aircraftRelative = Vector3.zero;
        private float _state_arcMenuDebounceTimestamp;
        
        [Serializable]
        private struct ArcButtonInfo
        {
            public UnityEngine.UI.Image ButtonHighlighter;
            public UnityEngine.Events.UnityEvent CallbackAction;
        }

        /// <summary>
        /// Three throttle detents. ThrottleStateToFloat maps them to 0, 0.75 and 1, and
        /// ProcessThrottleState maps a throttle value back.
        /// </summary>
        public enum ThrottleState
        {
            Cut,
            Half,
            Full
        }

        /// <summary>
        /// Wraps at both ends. With four buttons, index 3 moving up becomes 0, and index 0 moving
        /// down becomes 3.
        /// </summary>
        private void CycleArcMenuSelection(bool up)
        {
            if (up)
            {
                _state_arcMenuIdx++;

                if (_state_arcMenuIdx >= _ref_arcButtonsList.Count)
                {
                    _state_arcMenuIdx = 0;
                }
            }
            else
            {
                _state_arcMenuIdx--;

                if (_state_arcMenuIdx < 0)
                {
                    _state_arcMenuIdx = _ref_arcButtonsList.Count - 1;
                }
            }
        }


        /// <summary>
        /// Opens the pilot-actions menu. With the ShapesMenu, four labelled buttons (fire guns,
        /// bail, cycle throttle, escape) are built with callbacks that ignore their string
        /// argument, and the menu flag is set directly. Otherwise the arc menu is opened.
        /// </summary>
        private void RunPilotActionsMenu()
        {
            if (_param_useShapesMenu)
            {
                var menuButtons = new List<ShapesMenu.ShapesMenuButtonInfo>();

                var button_1 = new ShapesMenu.ShapesMenuButtonInfo()
                {
                    TextContent = "Fire Guns",
                    Callback = (string x) =>
                    {
                        ToggleFireGuns();
                    },
                };

                menuButtons.Add(button_1);

                var button_2 = new ShapesMenu.ShapesMenuButtonInfo()
                {
                    TextContent = "Bail",
                    Callback = (string x) =>
                    {
                        ToggleBail();
                    },
                };

                menuButtons.Add(button_2);

                var button_3 = new ShapesMenu.ShapesMenuButtonInfo()
                {
                    TextContent = "Cycle Throttle",
                    Callback = (string x) =>
                    {
                        CycleThrottle();
                    },
                };

                menuButtons.Add(button_3);

                var button_4 = new ShapesMenu.ShapesMenuButtonInfo()
                {
                    TextContent = "Escape",
                    Callback = (string x) =>
                    {
                        ToggleEscape();
                    },
                };

                menuButtons.Add(button_4);
                _ref_shapesMenu.SetupMenu(menuButtons);

                _state_pilotActionsMenuActive = true;
            }
            else
            {
                InitializePilotActionsArc();
            }

        }

        /// <summary>
        /// A scroll axis beyond ±_param_arcMenuIncrementAxisThreshold moves the selection, at most
        /// once per debounce window. For example, axis 0.5 at Time.time 10.00 moves one step, and
        /// the next step is allowed after 10.10. Cancel closes the menu and wins over select.
        /// Select runs the highlighted callback but leaves the menu open.
        /// </summary>
        private void RunPilotActionsArc()
        {
            float axisValue = BrInput.Player.GetAxis((int) InputConsts.Actions.BRCONTROLINPUT_ELLIPSIS_SCROLL_AXIS);

            bool menuDown = axisValue < -_param_arcMenuIncrementAxisThreshold;
            bool menuUp = axisValue > _param_arcMenuIncrementAxisThreshold;

            float realtimeNow = Time.time;

            bool selectButton = BrInput.Player.GetButtonDown((int) InputConsts.Actions.BRCONTROLINPUT_SELECT);
            bool cancelButton = BrInput.Player.GetButtonDown((int) InputConsts.Actions.BRCONTROLINPUT_CANCEL);

            // The debounce timestamp moves forward only when the selection actually moves, so a
            // centred axis never delays the next step.
            if (realtimeNow > _state_arcMenuDebounceTimestamp)
            {
                bool applyDebounce = false;

                if (menuUp)
                {
                    CycleArcMenuSelection(true);
                    applyDebounce = true;
                }
                else if (menuDown)
                {
                    CycleArcMenuSelection(false);
                    applyDebounce = true;
                }

                if (applyDebounce)
                {
                    _state_arcMenuDebounceTimestamp = realtimeNow + _param_arcMenuDebounceTime;
                }
            }

            if (cancelButton)
            {
                ClosePilotActionsArc();
            }
            else if (selectButton)
            {
                _ref_arcButtonsList[_state_arcMenuIdx].CallbackAction.Invoke();
            }
        }

        public void CloseRadialMenu()
        {
            _state_pilotActionsMenuActive = false;
        }

        /// <summary>
        /// Reports the menu to the engine and redraws, so the background and highlight appear in
        /// the same call.
        /// </summary>
        private void InitializePilotActionsArc()
        {
            _state_pilotActionsMenuActive = true;
            ScrambleEngineManager.ReportRadialMenuActive(true);
            UpdateRenderers();
        }

        /// <summary>
        /// Mirror of InitializePilotActionsArc: clears the flag, tells the engine the menu is gone,
        /// and redraws to hide the background.
        /// </summary>
        private void ClosePilotActionsArc()
        {
            _state_pilotActionsMenuActive = false;
            ScrambleEngineManager.ReportRadialMenuActive(false);
            UpdateRenderers();
        }

        /// <summary>
        /// The background follows the menu flag. While open, only the highlighter at
        /// _state_arcMenuIdx is enabled; when closed, the highlighters keep their last state.
        /// </summary>
        private void RenderArcMenu()
        {
            _ref_arcMenuBackground.SetActive(_state_pilotActionsMenuActive);

            if (_state_pilotActionsMenuActive)
            {
                for (int iter = 0, len = _ref_arcButtonsList.Count; iter < len; iter++)
                {
                    var btn = _ref_arcButtonsList[iter];
                    var maskComponent = btn.ButtonHighlighter;

                    if (iter == _state_arcMenuIdx)
                    {
                        maskComponent.enabled = true;
                    }
                    else
                    {
                        maskComponent.enabled = false;
                    }
                }
            }
        }

        public void ThrottleButtonClick()
        {
            CycleThrottle();
        }

       

        /// <summary>
        /// Steps Cut → Half → Full → Cut from the last drawn throttle state. Cut is the starting
        /// value if none of the cases match.
        /// </summary>
        protected ThrottleState GetNextThrottleState()
        {
            ThrottleState retVal = ThrottleState.Cut;
  
            switch (_state_currentThrottle)
            {
                case ThrottleState.Cut:
                    retVal = ThrottleState.Half;
                    break;
                case ThrottleState.Half:
                    retVal = ThrottleState.Full;
                    break;
                case ThrottleState.Full:
                    retVal = ThrottleState.Cut;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Half is 0.75, which ProcessThrottleState reads back as Half because it is above 0 but
        /// not above 0.8. Full (1) and Cut (0) round-trip the same way.
        /// </summary>
        protected float ThrottleStateToFloat(ThrottleState state)
        {
            float retVal = 0f;

            switch (state)
            {
                case ThrottleState.Full:
                    retVal = 1f;
                    break;
                case ThrottleState.Half:
                    retVal = 0.75f;
                    break;
                case ThrottleState.Cut:
                    retVal = 0f;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Applies the next throttle detent immediately. The returned delegate only logs a message
        /// when invoked.
        /// </summary>
        public System.Action<string> CycleThrottle()
        {
            ThrottleState nextThrottleState = GetNextThrottleState();

            SetThrottleViaThrottleState(nextThrottleState);
            return (string x) =>
            {
                Debug.Log("Toggled Throttle from Radial Menu");
            };
        }

        /// <summary>
        /// Writes the detent's throttle value to _selectedAircraft under its lock and redraws,
        /// which also updates _state_currentThrottle.
        /// </summary>
        public void SetThrottleViaThrottleState(ThrottleState stateToSet)
        {
            float finalThrottle = ThrottleStateToFloat(stateToSet);

            lock (_selectedAircraft.ControlsLock)
            {
                ControlInputs tmp_cmdToSet = _selectedAircraft.ControlInputCommands;
                tmp_cmdToSet.Throttle = finalThrottle;
                _selectedAircraft.TrySetControlInputCommands(tmp_cmdToSet);
                SetUIFromAircraft();
            }
        }

        public void FiringButtonClick()
        {
            ToggleFireGuns();
        }

        /// <summary>
        /// Flips FireGuns and redraws the whole panel. The lock is taken on
        /// _currentlySelectedAircraft while the command is read from _selectedAircraft; both refer
        /// to the same aircraft once SetAircraft has run.
        /// </summary>
        public System.Action<string> ToggleFireGuns()
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                ControlInputs cmd = _selectedAircraft.ControlInputCommands;
                ControlInputs updateCmd = cmd;
                updateCmd.FireGuns = !cmd.FireGuns;
                _selectedAircraft.TrySetControlInputCommands(updateCmd);
                UpdateRenderers();
            }

            return (string x) =>
            {
                Debug.Log("Toggled Fire Guns");
            };
        }

        public void BailoutButtonClick()
        {
            ToggleBail();
        }


        /// <summary>
        /// Flips the Bailout flag and redraws from the aircraft. The returned delegate only logs.
        /// </summary>
        public System.Action<string> ToggleBail()
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                ControlInputs cmd = _selectedAircraft.ControlInputCommands;
                ControlInputs updateCmd = cmd;
                updateCmd.Bailout = !cmd.Bailout;
                _selectedAircraft.TrySetControlInputCommands(updateCmd);
                SetUIFromAircraft();
            }

            return (string x) =>
            {
                Debug.Log("Toggled Bail from Radial Menu");
            };
        }

        public void EscapeButtonClick()
        {
            ToggleEscape();
        }

        /// <summary>
        /// Flips TryEscape and redraws from the aircraft. The returned delegate only logs.
        /// </summary>
        public System.Action<string> ToggleEscape()
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                ControlInputs cmd = _selectedAircraft.ControlInputCommands;
                ControlInputs updateCmd = cmd;
                updateCmd.TryEscape = !cmd.TryEscape;
                _selectedAircraft.TrySetControlInputCommands(updateCmd);
                SetUIFromAircraft();
            }

            return (string x) =>
            {
                Debug.Log("Toggled Escape from Radial Menu");
            };
        }

        public void HandleFireButtonToggleChange(Toggle button)
        {
            SetFiring(button.isOn);
        }

        /// <summary>
        /// Unlike ToggleFireGuns, this sets FireGuns to the toggle's value and writes only when it
        /// differs, so a toggle echoing the current state does not trigger a write.
        /// </summary>
        public void SetFiring(bool fire)
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                ControlInputs cmd = _currentlySelectedAircraft.ControlInputCommands;

                if (cmd.FireGuns != fire)
                {
                    cmd.FireGuns = fire;
                    _currentlySelectedAircraft.TrySetControlInputCommands(cmd);
                }
            }
        }

        public void HandleBailButtonToggleChange(Toggle button)
        {
            SetBailout(button.isOn);
        }

        /// <summary>
        /// Sets Bailout to the toggle's value, writing only when it changes.
        /// </summary>
        public void SetBailout(bool bailout)
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                ControlInputs cmd = _currentlySelectedAircraft.ControlInputCommands;

                if (cmd.Bailout != bailout)
                {
                    cmd.Bailout = bailout;
                    _currentlySelectedAircraft.TrySetControlInputCommands(cmd);
                }
            }
        }

        public void HandleEscapeButtonToggleChange(Toggle button)
        {
            SetEscape(button.isOn);
        }

        /// <summary>
        /// Sets TryEscape to the toggle's value, writing only when it changes.
        /// </summary>
        public void SetEscape(bool escape)
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                ControlInputs cmd = _currentlySelectedAircraft.ControlInputCommands;

                if (cmd.TryEscape != escape)
                {
                    cmd.TryEscape = escape;
                    _currentlySelectedAircraft.TrySetControlInputCommands(cmd);
                }
            }
        }

        /// <summary>
        /// Wings-level goes through the aircraft's SetWingsLevelOverride rather than a full command
        /// write. The UI refresh happens after the lock is released.
        /// </summary>
        public void WingsLevelButtonClick()
        {
            lock (_currentlySelectedAircraft.ControlsLock)
            {
                bool newWingsLevelState = !_currentlySelectedAircraft.ControlInputCommands.WingsLevelOverride;
                _currentlySelectedAircraft.SetWingsLevelOverride(newWingsLevelState);
            }

            SetUIFromAircraft();
        }

        /// <summary>
        /// The returned heading is the Y Euler angle of Orientation formatted without decimals, so
        /// 271.6 becomes "272".
        /// </summary>
        private string GetHeading(AircraftPhysicsStates state)
        {
            var playerInputRef = state.Orientation * new Vector3(0, 0, 1);
            playerInputRef.y = 0;
            playerInputRef.Normalize();

            float result = state.Orientation.eulerAngles.y;
            if (result < 0)
                result += 360f;
            else if (result > 360)
                result -= 360f;

            return $"{result:0}";
        }

        /// <summary>
        /// Makes the aircraft current and re-decides whether the panel is enabled for it. A null
        /// aircraft resets the sliders and autopilot marks; any other aircraft gets a full
        /// SetUIFromAircraft refresh.
        /// </summary>
        private void SetAircraft(Aircraft aircraft)
        {
            _currentlySelectedAircraft = aircraft;

            CheckInputPanelAgainstPlayer();

            if (_currentlySelectedAircraft == null)
            {
                pitchRollSlider.SetPitch(0f);
                pitchRollSlider.SetRoll(0f);
                Yaw.SetValue(0f);
                // Slider 0 is mid-range. On the throttle slider that corresponds to
                // SliderToThrottle(0) = 0.5.
                Throttle.SetValue(0f);
                pitchRollSlider.SetAutopilotPitchRoll(0.0f, 0.0f);
                Throttle.SetAPValue(0f);
                return;
            }

            SetUIFromAircraft();
        }

        /// <summary>
        /// Only an aircraft owned by another player disables the panel. An aircraft with no owner,
        /// or one owned by the controlling player, enables it, and a null aircraft changes nothing.
        /// </summary>
        private void CheckInputPanelAgainstPlayer()
        {
            if (_currentlySelectedAircraft == null)
                return;

            if (_currentlySelectedAircraft.MyPlayer != null && _currentlySelectedAircraft.MyPlayer != _controllingPlayer)
            {
                DisableUI();
            }
            else
            {
                EnableUI();
            }
        }

        /*
        *  SECTION: UI State Processors
        */
        public ThrottleState ProcessThrottleState(float throttleFloat)
        {
            ThrottleState retVal = ThrottleState.Cut;

            if (throttleFloat > 0.0f)
            {
                if (throttleFloat > 0.8f)
                {
                    retVal = ThrottleState.Full;
                }
                else
                {
                    retVal = ThrottleState.Half;
                }
            }

            return retVal;
        }
      

        /// <summary>
        /// Redraws everything from the aircraft's current command and state. It needs
        /// _currentlySelectedAircraft to be non-null, and it must run before GetNextThrottleState
        /// is used because it sets _state_currentThrottle.
        /// </summary>
        private void SetUIFromAircraft()
        {
            ControlInputs cmd = _currentlySelectedAircraft.ControlInputCommands;
            ControlSurfaceLimits limits = _currentlySelectedAircraft.GetControlLimits;
            
            AircraftPhysicsStates humanPilotStates = _currentlySelectedAircraft._simStates.PhysicsStates;
            AircraftPhysicsStates drawingPilotStates = _currentlySelectedAircraft.GhostObject.FinalFrameStates;

            pitchRollSlider.SetPitch(cmd.Pitch);
            pitchRollSlider.SetRoll(cmd.Roll);
            Yaw.SetValue(cmd.Yaw);
            // The throttle's 0..1 value is mapped onto the slider's -1..1 range.
            Throttle.SetValue(ThrottleToSlider(cmd.Throttle));

            var aircraftSimState = _selectedAircraft._simStates;

            SetBlackoutGraphics(aircraftSimState.PilotStates.IsPassedOut);
            RenderAmmoGraphics(cmd.FireGuns, _currentlySelectedAircraft.AmmoRemaining(), _currentlySelectedAircraft.AmmoPercentage());
            ChaseTailButton.isOn = cmd.AllowAutopilotControl;

            RenderEscapeButtonGraphics(cmd.TryEscape);
            RenderWingsLevelGraphics(cmd.WingsLevelOverride);

            var ejecting = _selectedAircraft._simStates.EjectionStates.EjectionInitialized;
            // Bail graphics show once ejection has begun, even if the Bailout command has been
            // cleared.
            RenderBailGraphics(ejecting || cmd.Bailout ? true : false);

            _state_currentThrottle = ProcessThrottleState(cmd.Throttle);

            if (_ref_throttleGraphic != null)
            {
                RenderThrottleGraphics(_state_currentThrottle);
            }

            // Cleared before ColorDamageImages so damage from an earlier refresh cannot carry
            // over.
            damageState = 0;

            ColorDamageImages();
            PositionLimitGraphics();
            SetLimits();

            Vector2 turnClimbVector = _currentlySelectedAircraft.TurnClimbCommands;

            if (_ref_SimplifiedAxisMap != null)
            {
                _ref_SimplifiedAxisMap.SetAxisValues(turnClimbVector);
                // The secondary axis shows the previous turn/climb command beside the current one.
                _ref_SimplifiedAxisMap.SetSecondaryAxisValues(_currentlySelectedAircraft.PrevTurnClimbCommands);

                Vector2 turnminmax = new Vector2(limits.TurnMinimum, limits.TurnMaximum);
                Vector2 climbminmax = new Vector2(limits.ClimbMinimum, limits.ClimbMaximum);

                _ref_SimplifiedAxisMap.SetLimitValues(turnminmax, climbminmax);
                _ref_SimplifiedAxisMap.SetLimitWarning(limits.SituationalLimitActive);
            }
            else
            {
                if (_ref_SimpleAxisRoll != null)
                {
                    _ref_SimpleAxisRoll.SetAxisValue(turnClimbVector.x);
                }
                
                if (_ref_SimpleAxisPitch != null)
                {
                    _ref_SimpleAxisPitch.SetAxisValue(turnClimbVector.y);
                }
            }
            
            // The stall check takes the worse (lower) of the live and ghost-final airspeed ratios,
            // with the commanded pitch. For example, ratios 0.5 and 0.25 give 0.25, which is below
            // 0.3; pitch -0.8 is below -0.7, so the warning shows.
            float predictedAirspeedRatio = Mathf.Min(humanPilotStates.AirspeedRatio, drawingPilotStates.AirspeedRatio);
            float predictedPitch = cmd.Pitch;

            bool stallActive =
                StallPrediction(predictedAirspeedRatio, predictedPitch, _param_stallAirspeedRatio, _param_stallPitchRatio);

            _ref_stallWarningGraphics.SetActive(stallActive);

            // Colour priority is stall colour over mouse hover or press yellow, over white.
            Color colorToConsider = Color.white;

            if (_mouseInputCollector != null && (_mouseInputCollector.MouseOver || _mouseInputCollector.MouseDown))
            {
                colorToConsider = Color.yellow;
            }

            if (stallActive)
            {
                colorToConsider = _param_stallControlColor;
            }
            _ref_graphicToColorForStall.color = colorToConsider;
          

            if (_opt_renderControlLimitsString)
            {
                // One line per limited axis, so the label is empty when no axis is limited.
                string toSet = "";

                var ctrlLimits = _selectedAircraft.AreControlsLimited(turnClimbVector);
                if (ctrlLimits.PitchIsLimited)
                {
                    toSet += "Pitch Control Limited\n";
                }
                
                if (ctrlLimits.RollIsLimited)
                {
                    toSet += "Roll Control Limited\n";
                }

                if (ctrlLimits.YawIsLimited)
                {
                    toSet += "Yaw Control Limited";
                }
                
                _ref_controlLimitsLabel.text = toSet;
                _ref_controlLimitsLabel.enabled = true;
            }
            else
            {
                _ref_controlLimitsLabel.enabled = false;
            }
        }

        /// <summary>
        /// Both conditions use strict less-than, so values exactly at a threshold do not count.
        /// </summary>
        private bool StallPrediction(float predictedAirspeedRatio, float predictedPitchRatio, float stallAirspeedRatio, float stallPitchRatio)
        {
            bool unsatisfactoryAirspeed = predictedAirspeedRatio < stallAirspeedRatio;
            bool unsatisfactoryPitch = predictedPitchRatio < stallPitchRatio;

            return unsatisfactoryAirspeed && unsatisfactoryPitch;
        }

        /// <summary>
        /// Places the four limit bars in local space by scaling the slider's half-size by each
        /// limit. For example, a 200×200 slider with PitchMaximum 0.5 puts the upper bar at y = 50,
        /// and RollMinimum -1 puts the left bar at x = -100.
        /// </summary>
        private void PositionLimitGraphics()
        {
            var pitchRollRectTransform =
                (pitchRollSlider.transform) as RectTransform;

            var centerPointPRSlider = pitchRollRectTransform.sizeDelta / 2;

            var controlSurfaceLimit = _currentlySelectedAircraft.GetControlLimits;

            var upperY = controlSurfaceLimit.PitchMaximum * centerPointPRSlider.y;
            var lowerY = controlSurfaceLimit.PitchMinimum * centerPointPRSlider.y;

            var rightX = controlSurfaceLimit.RollMaximum * centerPointPRSlider.x;
            var leftX = controlSurfaceLimit.RollMinimum * centerPointPRSlider.x;

            Vector3 leftSide = new Vector3(leftX, 0, 0);
            Vector3 rightSide = new Vector3(rightX, 0, 0);

            _pitchRollLimit_LeftGraphic.localPosition = leftSide;
            _pitchRollLimit_RightGraphic.localPosition = rightSide;

            Vector3 upperSide = new Vector3(0, upperY, 0);
            Vector3 lowerSide = new Vector3(0, lowerY, 0);

            _pitchRollLimit_UpperGraphic.localPosition = upperSide;
            _pitchRollLimit_LowerGraphic.localPosition = lowerSide;
        }

        /// <summary>
        /// Coroutine, to be run with StartCoroutine, that pulses every AP marker for about 1.5 s.
        /// Each frame the strength moves toward 0 by the fraction elapsed / duration of what
        /// remains, so it fades faster than linearly from its start of 6.
        /// </summary>
        public IEnumerator FlashAPSuggestionMarkers()
        {
            float elapsedTime = 0f;
            float duration = 1.5f;
            float pulseStrength = 6.0f;
            while (elapsedTime < duration)
            {
                pulseStrength = Mathf.Lerp(pulseStrength, 0f, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                foreach (var APMarker in APMarkers)
                {
                    APMarker.material.SetFloat("_singlePulseTime", pulseStrength);
                }

                yield return null;
            }

            pulseStrength = 0f;
            yield return null;
        }

        /// <summary>
        /// Resets all four markers to undamaged, then gives each marker the status of its
        /// components. Engines drive throttle, ailerons roll, Rudder_Left yaw and Elevator_Left
        /// pitch. Only non-zero statuses are written, so a healthy component later in the list does
        /// not clear earlier damage, but a later hurt one replaces an earlier destroyed one.
        /// </summary>
        public void ColorDamageImages()
        {
            if (ThrottleMarker != null)
            {
                ThrottleMarker.material.SetInt("_DamageStatus", 0);
            }

            if (RollMarker != null)
            {
                RollMarker.material.SetInt("_DamageStatus", 0);
            }
            
            if (YawMarker != null)
            {
                YawMarker.material.SetInt("_DamageStatus", 0);
            }

            if (PitchMarker != null)
            {
                PitchMarker.material.SetInt("_DamageStatus", 0);
            }
            

            foreach (DamageComponent component in _currentlySelectedAircraft._damageableComponents)
            {
                DamagePartType type = component.Type();
                // All three engines drive the throttle marker.
                if (type == DamagePartType.Engine_Center || type == DamagePartType.Engine_Left || type == DamagePartType.Engine_Right)
                {
                    damageState = CheckStatus(component);
                    if (ThrottleMarker != null)
                    {
                        if (damageState > 0)
                        {
                            ThrottleMarker.material.SetInt("_DamageStatus", CheckStatus(component));
                        }
                    }
                }
                else if (type == DamagePartType.Aileron_Left || type == DamagePartType.Aileron_Right)
                {
                    damageState = CheckStatus(component);
                    if (RollMarker != null)
                    {
                        if (damageState > 0)
                        {
                            RollMarker.material.SetInt("_DamageStatus", damageState);
                        }
                    }
                }
                else if (type == DamagePartType.Rudder_Left)
                {
                    damageState = CheckStatus(component);
                    if (YawMarker != null)
                    {
                        if (damageState > 0)
                        {
                            YawMarker.material.SetInt("_DamageStatus", CheckStatus(component));
                        }
                    }
                }
                else if (type == DamagePartType.Elevator_Left)
                {
                    damageState = CheckStatus(component);
                    if (PitchMarker != null)
                    {
                        if (damageState > 0)
                        {
                            PitchMarker.material.SetInt("_DamageStatus", CheckStatus(component));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps Healthy, Hurt and Destroyed to 0, 1 and 2. It also stores that value in
        /// damageState, and an unlisted status leaves the previous value.
        /// </summary>
        private int CheckStatus(DamageComponent componentToCheck)
        {
            switch (componentToCheck.GetSimState().Status)
            {
                case DamageStatus.Healthy:
                    damageState = 0;
                    break;
                case DamageStatus.Hurt:
                    damageState = 1;
                    break;
                case DamageStatus.Destroyed:
                    damageState = 2;
                    break;
            }

            return damageState;
        }

        /// <summary>
        /// Maps throttle 0..1 onto slider -1..1: 0 becomes -1, 0.75 becomes 0.5, 1 becomes 1.
        /// SliderToThrottle below is its exact inverse.
        /// </summary>
        public float ThrottleToSlider(float throttleValue)
        {
            return throttleValue * 2.0f - 1.0f;
        }

        public float SliderToThrottle(float sliderValue)
        {
            return (sliderValue + 1.0f) / 2.0f;
        }

        /// <summary>
        /// The limit centre follows the previous frame's inputs, with roll negated into x and pitch
        /// in y. The axis limits and skill are always forced to full range and 1.
        /// </summary>
        private void SetLimits()
        {
            if (_currentlySelectedAircraft != null)
            {
                pitchRollSlider.SetLimitCenter(new Vector2(-_currentlySelectedAircraft.PrevControlInputs.Roll,
                    _currentlySelectedAircraft.PrevControlInputs.Pitch));
                pitchRollSlider.pitchLimit = 1.0f;
                pitchRollSlider.rollLimit = 1.0f;
                Throttle.ForceLimits(-1.0f, 1.0f);
                Yaw.ForceLimits(-1.0f, 1.0f);

                Throttle.SetSkill(1.0f);
                Yaw.SetSkill(1.0f);
            }
        }
        

        /// <summary>
        /// The blackout image and the listed graphics are opposites: blacked out shows the image
        /// and hides the rest.
        /// </summary>
        private void SetBlackoutGraphics(bool isBlackedOut)
        {
            _ref_BlackoutImage.SetActive(isBlackedOut);

            for (int i = 0; i < _ref_graphicsToHideDuringBlackout.Count; i++)
            {
                var graphic = _ref_graphicsToHideDuringBlackout[i];
                graphic.SetActive(!isBlackedOut);
            }
        }

        private void RenderThrottleGraphics(ThrottleState stateToRender)
        {
            switch (stateToRender)
            {
                case ThrottleState.Cut:
                    _ref_throttleGraphic.sprite = _ref_throttleSprite_CUT;
                    _ref_throttleText.text = "CUT";
                    break;
                case ThrottleState.Half:
                    _ref_throttleGraphic.sprite = _ref_throttleSprite_HALF;
                    _ref_throttleText.text = "HALF";
                    break;
                case ThrottleState.Full:
                    _ref_throttleGraphic.sprite = _ref_throttleSprite_FULL;
                    _ref_throttleText.text = "FULL";
                    break;
            }
        }

        /// <summary>
        /// Pip i is shown when the ammo fraction exceeds i / count, with the fraction treated as 0
        /// to 1. For example, with 5 pips at 0.5, pips 0, 1 and 2 (thresholds 0, 0.2, 0.4) show and
        /// pips 3 and 4 hide. At 0 every pip hides.
        /// </summary>
        private void RenderAmmoGraphics(bool firing, int ammoCount, float ammoPct)
        {
            if (firing)
            {
                _ref_ammoGraphic.sprite = _ref_ammoSprite_FIRING;
            }
            else
            {
                _ref_ammoGraphic.sprite = _ref_ammoSprite_SAFE;
            }

            _ref_ammoCountText.text = $"{ammoCount}";

            int imageCount = _ref_ammoCounterImages.Count;

            for (int iter = 0, len = imageCount; iter < len; iter++)
            {
                var ammoCounter = _ref_ammoCounterImages[iter];

                float progress = (float) iter / (float) imageCount;
                bool shouldDisplay = ammoPct > progress;

                ammoCounter.enabled = shouldDisplay;
            }
        }

        private void RenderWingsLevelGraphics(bool wingsLevelActive)
        {
            if (wingsLevelActive)
            {
                _ref_wingsLevelGraphics.SetActive(true);
                _ref_wingsLevelButtonImage.sprite = _ref_levelFlightSprite_ENABLED;
            }
            else
            {
                _ref_wingsLevelGraphics.SetActive(false);
                _ref_wingsLevelButtonImage.sprite = _ref_levelFlightSprite_DISABLED;
            }
        }

        /// <summary>
        /// The label reads the default leave message unless escape is requested, in which case it
        /// reads the attempting-to-leave message.
        /// </summary>
        private void RenderEscapeButtonGraphics(bool escapeEnabled)
        {
            string escapeMessage = _param_leaveMessage_Default;
            
            if (escapeEnabled)
            {
                _ref_escapeGraphic.sprite = _ref_escapeSprite_ENABLED;
                escapeMessage = _param_leaveMessage_TryingLeave;
            }
            else
            {
                _ref_escapeGraphic.sprite = _ref_escapeSprite_DISABLED;
            }

            _ref_escapeTextBox.text = escapeMessage;
        }

        /// <summary>
        /// Bailing swaps the button sprite, shows the large bail image and turns off every object
        /// in _ref_ObjectsToDisableDuringBail; clearing it reverses all three.
        /// </summary>
        private void RenderBailGraphics(bool bailoutEnabled)
        {
            if (bailoutEnabled)
            {
                _ref_bailoutGraphic.sprite = _ref_bailoutSprite_ENABLED;
            }
            else
            {
                _ref_bailoutGraphic.sprite = _ref_bailoutSprite_DISABLED;
            }
            
            _ref_BailImage_Large.SetActive(bailoutEnabled);

            foreach (var o in _ref_ObjectsToDisableDuringBail)
            {
                o.SetActive(!bailoutEnabled);
            }
        }
    }
}
