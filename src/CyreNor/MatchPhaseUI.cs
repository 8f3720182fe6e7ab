/*
 * Runs the in-match phase bar. Each frame, Update reads the input blockers and the replay flag,
 * then turns a press and release of input action 112 into a phase advance. If action 43 is pressed
 * while action 112 is held, it finishes the match with wings level instead. UpdateRenderers
 * redraws the turn counter, rewind glyph and button row, plus a banner shown when the main player
 * or either side has no live aircraft. Two private flags carry state across frames.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using CyreNor.Events;

namespace CyreNor
{
    public class MatchPhaseUI : UIBaseObject
    {


        [SerializeField]
        private GameObject _uiRoot;

        [SerializeField]
        private GameObject _ref_matchPhaseButtonsHolder;

        [SerializeField]
        private CanvasGroup _rootCanvasGroup;

        [SerializeField]
        private TextMeshProUGUI _turnText;

        [SerializeField]
        private GameObject _rewindGlyphContainer;

        [SerializeField]
        private TextMeshProUGUI _rewindText;

        [SerializeField]
        private TextMeshProUGUI _ref_PilotsResolvingTextbox;

        [SerializeField]
        private string _param_pilotsResolvingMessage;

        [SerializeField]
        private string _enemyResolvingText = "ENEMY aircraft are out of play";

        [SerializeField]
        private string _param_mainPlayerResolvingText;

        [SerializeField]
        private string _param_LWResolvingText;

        [SerializeField]
        private string _param_RAFResolvingText;



        /// <summary>
        /// Copied from ReplayManager each frame; during an unbroken replay it hides the phase
        /// buttons and blocks phase input.
        /// </summary>
        private bool _state_unbrokenReplayActive = false;

        /// <summary>
        /// Set when the advance press begins in preview mode. A release advances the phase only if
        /// this latch is still set, so a press that started in another mode cannot end planning.
        /// </summary>
        private bool _state_allowPlanningEndLatch = false; 

        public override void UpdateRenderers()
        {
            _ref_matchPhaseButtonsHolder.SetActive(!_state_unbrokenReplayActive); 

            // The banner is shown whenever any of the out-of-planes checks is true.
            bool waitingForPilotsToResolve = WaitingForPilotsToResolve();
            _ref_PilotsResolvingTextbox.gameObject.SetActive(waitingForPilotsToResolve);
            
            if(waitingForPilotsToResolve)
            {
                var pilotMessage = "_param_pilotsResolvingMessage";
                // The priority order picks one headline: the main player's loss comes before the
                // enemy's, then LW, then RAF.
                if(MainPlayerOutOfPlanes())
                {
                    pilotMessage = _param_mainPlayerResolvingText;
                }
                else if(EnemyOutOfPlanes())
                {
                    pilotMessage = _enemyResolvingText;
                }
                else if(LWOutOfPlanes())
                {
                    pilotMessage = _param_LWResolvingText;
                }
                else if(RAFOutOfPlanes())
                {
                    pilotMessage = _param_RAFResolvingText;
                }
                _ref_PilotsResolvingTextbox.text = pilotMessage + "\n" + _param_pilotsResolvingMessage;
            }

            // Rewind controls appear from the second turn on. The counter is 1-based, so index 0
            // reads "Turn 1".
            _rewindGlyphContainer.SetActive(SimulationMaster.CurrentTurnIndex > 0);
            _rewindText.gameObject.SetActive(SimulationMaster.CurrentTurnIndex > 0);
            _turnText.text = "Turn " + (SimulationMaster.CurrentTurnIndex + 1);

            _uiRoot.SetActive(!_state_Hiding);
        }


        private void Update()
        {
            InputBlockers blockers = ScrambleEngineManager.GetInputBlockers();
            _state_unbrokenReplayActive = ReplayManager.UnbrokenReplayActive; 

            // Phase input is ignored while outside gameplay, paused, transitioning, replaying or
            // showing a text box; the latch keeps its value through those frames.
            if(!(blockers.NotInGameplay || blockers.PauseMenuOpen || blockers.GameplayPhaseTransitioning || _state_unbrokenReplayActive || blockers.TextBoxOpen))
            {
                bool planningEndDownKey = BrInput.Player.GetButtonUp(112);
                bool planningEndDownEdge = BrInput.Player.GetButtonDown(112);
                bool inPreviewPhase = (Airspace.GetMode() == AirspaceMode.Preview);
                bool inGameplay = (ScrambleEngineManager.ScrambleCam_Game.ControlMode != ControlMode.PreMatch);
                bool planningEndHoldKey = BrInput.Player.GetButton(112); 
                bool levelingKeyDown = BrInput.Player.GetButtonDown(43);  

                if(planningEndDownEdge && inPreviewPhase)
                {
                    _state_allowPlanningEndLatch = true; 
                }

                // This is computed before the latch is cleared below. On the release frame
                // GetButton is already false, so clearing first would stop the advance from ever
                // firing.
                bool advancePhaseButtonTriggered = _state_allowPlanningEndLatch && planningEndDownKey && inPreviewPhase && inGameplay;

                if(!planningEndHoldKey)
                {
                    _state_allowPlanningEndLatch = false; 
                }

                // Holding the advance action while pressing action 43 finishes the match, but only
                // while a side is out of planes. It takes precedence over an advance in the same
                // frame.
                if(planningEndHoldKey && levelingKeyDown && WaitingForPilotsToResolve())
                {
                    LevelWingsAndFinishMatch();
                }
                else if(advancePhaseButtonTriggered)
                {
                    AdvancePhase();
                }
            }
        }
        
        private void HideMatchPhaseButtons()
        {
            _ref_matchPhaseButtonsHolder.SetActive(false);
        }

        public void EndMatchImmediately()
        {   
            ScrambleEngineManager.EndMatchImmediately();
        }

        public void LevelWingsAndFinishMatch()
        {
            ScrambleEngineManager.LevelWingsAndAdvanceTurns();
        }

        private bool WaitingForPilotsToResolve()
        {
            bool mainPlayerResolved = MainPlayerOutOfPlanes();
            bool lwResolved = LWOutOfPlanes();
            bool rafResolved = RAFOutOfPlanes();
            // True when any of the three checks finds a live-plane count below 1.
            return mainPlayerResolved || lwResolved || rafResolved; 
        }

        private bool MainPlayerOutOfPlanes()
        {
            return ScrambleEngineManager.PlayerModel.MainPlayer().MyLivePlanes().Count < 1;
        }

        private bool EnemyOutOfPlanes()
        {
            // Maps the player's air force to the opposing side; any other air force value returns
            // false.
            AirForceType airForce = PlayerModel.GetPlayerAirforce();
            if(airForce == AirForceType.RoyalAirForce)
            {
                return LWOutOfPlanes();
            }
            else if( airForce == AirForceType.Luftwaffe)
            {
                return RAFOutOfPlanes();
            }
            return false; 
        }

        private bool LWOutOfPlanes()
        {
            return Airspace.Instance()._Luftwaffe.LivePlanes().Count < 1;
        }

        private bool RAFOutOfPlanes()
        {
            return Airspace.Instance()._RoyalAirForce.LivePlanes().Count < 1;
        }

        /// <summary>
        /// Shared by the key path in Update and the on-screen advance button; it sets preview mode
        /// before emitting the end-phase event.
        /// </summary>
        public void AdvancePhase()
        {
            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Preview);
            EventAggregator.Emit(EventDef.EndPhaseButtonTrigger);
        }
        
        public void HandleAdvanceButtonClick()
        {
            AdvancePhase();
        }

        public void HandleReviewButtonClick()
        {
            ScrambleEngineManager.EnterReviewPhase(); 
        }
    }
}
