/*
 * Drives the phase countdown display. The label shows the seconds pushed by CountdownProgression
 * events, switching to the warning color and playing a tick sound at or below _warningSecondLimit.
 * EndPhaseLabel tracks who has submitted. SetAirspaceMode maps each airspace mode to a Prep method
 * that resets _recentValue and the submitted flag, sets the phase text, and switches on only that
 * phase's object list. Local and remote submission events update EndPhaseLabel, and the local
 * player's own text takes priority once set. Visibility follows the base class hiding state
 * through UpdateRenderers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace CyreNor.UI
{
    public class CountdownPanel : UIBaseObject
    {
        [Header("Options")]
        [SerializeField] bool _opt_renderPhaseObjects;
        [SerializeField] bool _opt_renderButtonText;

        [Header("Colors & Warning")]
        public Color _neutralTextColor = Color.white;

        /// <summary>
        /// Values at or below this count as warning. With the default 5, values 5, 4 and lower use
        /// _warningTextColor, and 6 and above use _neutralTextColor.
        /// </summary>
        public int _warningSecondLimit = 5;
        public Color _warningTextColor = Color.red;

        [Header("Object References")]
        [SerializeField] List<GameObject> _graphicsToEnable; // This is for the end button, which is a non-component bearing child GameObject of this one.
        public Text Label;
        public TMPro.TextMeshProUGUI EndPhaseLabel;

        [SerializeField] GameObject _ref_phaseObjectsMasterGOB;
        [SerializeField] GameObject _ref_buttonTextMasterGOB;
        public List<GameObject> PlanningPhaseGraphics;
        public List<GameObject> SimulationPhaseObjects;
        public List<GameObject> ReviewPhaseObjects;
        public List<GameObject> ObservePhaseObjects;

        [SerializeField] TurnCounter _ref_turnCounter;
        [SerializeField] GameObject _ref_reviewLabel;
        [SerializeField] GameObject _aiStillProcessingObject;

        [Header("Text Per Phase")]
        public string EndPlanningText;
        public string PlanSubmittedText;
        public string RemotePlayerSubmittedText;
        public string EndReviewText;
        public string ReviewSubmittedText;
        public string BeginMatchText;

        /// <summary>
        /// Holds the last value shown, or -1 after a phase change. A tick plays only when a
        /// warning-range value differs from it, so repeated events with the same second tick once.
        /// </summary>
        protected int _recentValue;
        [SerializeField] FmodMasterController.UISoundType _warningTickSound = FmodMasterController.UISoundType.ButtonClick;

        /// <summary>
        /// True once the local player has submitted in the current phase. Each Prep method clears
        /// it, and while it is set, remote submissions no longer overwrite EndPhaseLabel.
        /// </summary>
        bool _localPlayerSubmitted;

        bool _displaying = false;

        protected override void Start()
        {
            base.Start();

            Events.EventAggregator.Listen<int>(this, Events.EventDef.CountdownProgression, UpdateCountdownValue);
            Events.EventAggregator.Listen(this, Events.EventDef.CountdownZero, ZeroCountdown);

            // LocalControlsSubmitted is listened to three times: with the PlayerManager for the
            // label and for the button, and without a payload for the AI status check.
            Events.EventAggregator.Listen<PlayerManager>(this, Events.EventDef.LocalControlsSubmitted, pm => MarkControlsSubmitted(pm));
            Events.EventAggregator.Listen(this, Events.EventDef.LocalControlsSubmitted, CheckForAIStatus);
            Events.EventAggregator.Listen(this, Events.EventDef.RemoteControlsSubmitted, MarkRemotePlayersSubmitted);

            Events.EventAggregator.Listen<PlayerManager>(this, Events.EventDef.LocalControlsSubmitted, pm => DisableCountdownButton(pm));

            // MarkReviewSubmitted takes no player argument, so it sets the submitted text for any
            // LocalReviewSubmitted event, unlike MarkControlsSubmitted.
            Events.EventAggregator.Listen(this, Events.EventDef.LocalReviewSubmitted, MarkReviewSubmitted);
            Events.EventAggregator.Listen(this, Events.EventDef.RemoteReviewSubmitted, MarkRemotePlayersSubmitted);

            Events.EventAggregator.Listen<PlayerManager>(this, Events.EventDef.LocalReviewSubmitted, pm => DisableCountdownButton(pm));

            Events.EventAggregator.Listen(this, Events.EventDef.LocalReviewSubmitted, CheckForAIStatus);
        }

        void Update()
        {
            // Unlocks once Time.time passes the deadline set by LockButtonAtPlanningStart.
            // EnableCountdownButton clears the waiting flag, so this fires once per lock.
            if (_waitingForButtonUnlock && Time.time > _buttonUnlockTime)
            {
                EnableCountdownButton();
            }
        }

        void MarkControlsSubmitted(PlayerManager playerManager)
        {
            // Only a LocalPlayerManager marks local submission; other managers raising this event
            // leave the label and flag unchanged.
            if (playerManager is LocalPlayerManager)
            {
                EndPhaseLabel.text = PlanSubmittedText;
                _localPlayerSubmitted = true;
            }
        }

        void MarkReviewSubmitted()
        {
            EndPhaseLabel.text = ReviewSubmittedText;
            _localPlayerSubmitted = true;
        }

        void MarkRemotePlayersSubmitted()
        {
            // Shows RemotePlayerSubmittedText only while the local player has not submitted, so
            // the local player's own text is not replaced.
            if (_localPlayerSubmitted == false)
            {
                EndPhaseLabel.text = RemotePlayerSubmittedText;
            }
        }

        float _buttonUnlockTime;
        bool _waitingForButtonUnlock;
        void LockButtonAtPlanningStart()
        {
            _waitingForButtonUnlock = true;
            // For example, at Time.time 30 with a lockout of 3, the deadline is 33, and Update
            // unlocks on the first frame after that.
            _buttonUnlockTime = Time.time + GameplayParameters.EndPlanningLockoutTime;

            // Needs at least one entry in PlayerModel.LocalPlayers.
            DisableCountdownButton(ScrambleEngineManager.PlayerModel.LocalPlayers[0]);
        }

        private void EnableCountdownButton()
        {
            _waitingForButtonUnlock = false;
        }

        void DisableCountdownButton(PlayerManager playerManager)
        {
        }

        void CheckForAIStatus()
        {
            // Only switches the indicator on. PrepForPlanning and PrepForSimulation switch it off
            // again.
            if (ScrambleEngineManager.AIManager.IsCalculating)
            {
                _aiStillProcessingObject.SetActive(true);
            }
        }

        public override void SetAirspaceMode(AirspaceMode mode)
        {
            base.SetAirspaceMode(mode);
            // Modes not listed here get only the base class handling.
            switch (mode)
            {
                case AirspaceMode.Observe:
                    {
                        PrepForObservation();
                        break;
                    }
                case AirspaceMode.Preview:
                    {
                        PrepForPlanning();
                        break;
                    }
                case AirspaceMode.Live:
                    {
                        PrepForSimulation();
                        break;
                    }
                case AirspaceMode.Review:
                    {
                        PrepForReview();
                        break;
                    }
            }
        }

        void PrepForObservation()
        {
            // -1 resets the tick memory, so the first warning-range value of the new phase plays
            // the sound.
            _recentValue = -1;
            EndPhaseLabel.text = BeginMatchText;
            _localPlayerSubmitted = false;
            EnableGraphicsByList(ObservePhaseObjects);
            EnableCountdownButton();
            _ref_reviewLabel.SetActive(false);
            UpdateRenderers();
        }

        void PrepForPlanning()
        {
            _aiStillProcessingObject.SetActive(false);
            _recentValue = -1;
            EndPhaseLabel.text = EndPlanningText;
            _localPlayerSubmitted = false;
            EnableGraphicsByList(PlanningPhaseGraphics);
            EnableCountdownButton();
            if (_ref_turnCounter != null)
            {
                _ref_turnCounter.SetHideMe(false);
            }
            _ref_reviewLabel.SetActive(false);
            UpdateRenderers();
        }

        void PrepForSimulation()
        {
            _aiStillProcessingObject.SetActive(false);
            _recentValue = -1;
            // Simulation shows no end-phase text, and the countdown button is disabled here
            // instead of enabled as in the other phases.
            EndPhaseLabel.text = "";
            _localPlayerSubmitted = false;
            _ref_reviewLabel.SetActive(false);
            EnableGraphicsByList(SimulationPhaseObjects);
            DisableCountdownButton(ScrambleEngineManager.PlayerModel.LocalPlayers[0]);
            UpdateRenderers();
        }

        void PrepForReview()
        {
            _recentValue = -1;
            EndPhaseLabel.text = EndReviewText;
            _localPlayerSubmitted = false;
            EnableGraphicsByList(ReviewPhaseObjects);
            if (_ref_turnCounter != null)
            {
                _ref_turnCounter.SetHideMe(true);
            }
            // Review hides the turn counter and shows the review label. Planning shows the counter
            // when assigned, and the other phases hide the label.
            _ref_reviewLabel.SetActive(true);
            EnableCountdownButton();
            UpdateRenderers();
        }

        void EnableGraphicsByList(List<GameObject> listToShow)
        {
            // Every object in the four phase lists starts as a candidate for deactivation. Objects
            // in listToShow are activated and taken out, and the rest are switched off. Objects
            // outside the four lists are never touched.
            var listToDeactivate = new List<GameObject>();
            listToDeactivate.AddRange(ObservePhaseObjects);
            listToDeactivate.AddRange(PlanningPhaseGraphics);
            listToDeactivate.AddRange(SimulationPhaseObjects);
            listToDeactivate.AddRange(ReviewPhaseObjects);

            foreach (var toActivate in listToShow)
            {
                toActivate.SetActive(true);
                // Every copy is taken out, so an object listed in several other phase lists stays on.
                listToDeactivate.RemoveAll(g => g == toActivate);
            }

            foreach (var toDeactivate in listToDeactivate)
            {
                toDeactivate.SetActive(false);
            }
        }

        public override void UpdateRenderers()
        {
            _displaying = _state_Hiding == false;

            foreach (var examinedGraphic in _graphicsToEnable)
            {
                examinedGraphic.SetActive(_displaying);
            }

            // The master objects are set only while displaying. When hiding, just the end-button
            // graphics go off, and the masters keep their last state.
            if (_displaying)
            {
                _ref_buttonTextMasterGOB.SetActive(_opt_renderButtonText);
                _ref_phaseObjectsMasterGOB.SetActive(_opt_renderPhaseObjects);
            }
        }

        void ZeroCountdown()
        {
            // Writes only the text. The color and _recentValue stay as the last
            // UpdateCountdownValue call left them.
            Label.text = "0";
        }

        // Sent from Scramble Engine
        void UpdateCountdownValue(int value)
        {
            // With a limit of 5, value 7 sets the neutral color with no sound, and value 5 after 6
            // turns the label to the warning color and ticks. A second 5 keeps the color without
            // ticking. Value -1 is warning-colored too, and it ticks only if _recentValue differs.
            if (value > _warningSecondLimit)
            {
                Label.color = _neutralTextColor;
            }
            else
            {
                Label.color = _warningTextColor;

                if (value != _recentValue)
                {
                    FmodMasterController.PlayOneShotUISound(_warningTickSound);
                }
            }

            var stringToSet = value.ToString();
            // Negative values blank the label instead of showing a minus sign.
            if (value < 0)
            {
                stringToSet = "";
            }

            Label.text = stringToSet;
            _recentValue = value;
        }


    }
}
