/*
 * Steps through a list of tutorial lessons. It keeps two indices: the lesson the player has
 * reached and the lesson on screen, which can be an earlier one while reviewing. LoadLesson makes
 * a lesson current, activates its rings and records which rings must be flown through. Game events
 * then advance the lesson, depending on its end type: clearing rings, pressing end turn, or the
 * Next button. ShowLesson fills the header, body and video and decides which navigation buttons
 * are visible.
 */
using CyreNor;
using CyreNor.Events;
using CyreNor.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace CyreNor
{
    public class TutorialManager : MonoBehaviour
    {
        
        public TutorialWorldMarkers WorldMarkers;
        public TMP_Text headerText;
        public TMP_Text bodyText;
        public VideoPlayer videoPlayer;
        public Button backButton;
        public Button nextButton;
        public Button resetButton;

        public List<LessonScriptableObject> Lessons;
        /// <summary>
        /// Progress index: the furthest lesson loaded, which game events act on.
        /// </summary>
        private int _currentLessonIndex = 0;
        /// <summary>
        /// Index of the lesson on screen; it is never above the progress index through the buttons.
        /// </summary>
        private int _displayLessonIndex = 0;
        public KeyCode RecordStatesKey = KeyCode.Home;
        /// <summary>
        /// Ring indices still to be triggered before a ClearedRings lesson can end.
        /// </summary>
        private List<int> RingsNeedingTrigger = new List<int>();

        public PlaneResetter Resetter;
        public CountdownPanel countdownPanel;

        private void Start()
        {
            EventAggregator.Listen(this, EventDef.GameReadyToStart, ShowCountdownPanel);
            EventAggregator.Listen<GameObject>(this, EventDef.RingTriggered, HandleRingTrigger);
            EventAggregator.Listen(this, EventDef.ReviewStarted, HandleReviewStarted);
            EventAggregator.Listen(this, EventDef.PlanningPhaseEnded, HandleEndTurn);
            EventAggregator.Listen(this, EventDef.ReviewFinished, HandleEndTurn);
            // The first lesson is loaded at startup, after the listeners are in place.
            LoadLesson(0);
        }

        private void ShowCountdownPanel()
        {
            countdownPanel.gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            // A controller switch redraws the current lesson so the body text matches the active
            // input device.
            BrInput.ActiveControllerChanged += Refresh;
        }
        private void OnDisable()
        {
            BrInput.ActiveControllerChanged -= Refresh;
        }

        private void Update()
        {
            if (Input.GetKeyDown(RecordStatesKey))
            {
                // Recording is only accepted while the airspace is in Live mode.
                if (Airspace.GetMode() == AirspaceMode.Live)
                {
                    RecordStatesToLesson();
                }
            }
        }

        public void OnNextButton()
        {
            // On the current lesson, Next moves progress forward; while reviewing, it only moves
            // the displayed page.
            if (_displayLessonIndex == _currentLessonIndex)
            {
                AdvanceLesson();
            }
            else
            {
                int newLesson = _displayLessonIndex + 1;
                ShowLesson(newLesson);
            }
        }
        public void OnBackButton()
        {
            // ShowLesson ignores out-of-range indices, so Back on lesson 0 does nothing.
            int newLesson = _displayLessonIndex - 1;
            ShowLesson(newLesson);
        }

        private void Refresh()
        {
            // Jumps the display back to the current lesson, which also ends any review.
            ShowLesson(_currentLessonIndex);
        }

        private void ShowLesson(int lessonNumber)
        {
            // Indices outside the list leave the display and buttons unchanged.
            if (lessonNumber > -1 && lessonNumber < Lessons.Count)
            {
                _displayLessonIndex = lessonNumber;
                var currentLesson = Lessons[_displayLessonIndex];
                headerText.text = currentLesson.HeaderText;
                headerText.ComputeMarginSize();
                // Controller wording is used when a joystick is active; otherwise the mouse and
                // keyboard text is used.
                bodyText.text = BrInput.IsJoystickActive ? currentLesson.BodyText_Controller : currentLesson.BodyText_MouseKB;
                bodyText.ComputeMarginSize();
                videoPlayer.clip = currentLesson.videoClip;

                // While progress is still on lesson 0, all three buttons are hidden, whatever the
                // lesson's end type.
                bool lessonInitialised = _currentLessonIndex > 0;
                bool reviewingPill = _displayLessonIndex < _currentLessonIndex;
                bool lessonEndsWithNextButton = Lessons[_currentLessonIndex].ActionToEndLesson == LessonEndType.NextLessonButton;
                // Next appears when reviewing an earlier lesson or when the current lesson is
                // ended by the Next button.
                bool showNextButton = reviewingPill || lessonEndsWithNextButton;
                if (lessonInitialised)
                {
                    nextButton.gameObject.SetActive(showNextButton);
                    backButton.gameObject.SetActive(_displayLessonIndex > 0);
                    // Reset is offered only for an earlier lesson that allows resetting to it.
                    resetButton.gameObject.SetActive(reviewingPill && currentLesson.AllowResetToThisLesson);
                }
                else
                {
                    nextButton.gameObject.SetActive(false);
                    backButton.gameObject.SetActive(false);
                    resetButton.gameObject.SetActive(false);

                }
            }
        }
        public void LoadLesson(int lessonIndex)
        {
            // An index past the last lesson is ignored, so advancing from the final lesson leaves
            // it current.
            if (lessonIndex < Lessons.Count)
            {
                _currentLessonIndex = lessonIndex;
                ShowLesson(_currentLessonIndex);
                var currentLesson = Lessons[lessonIndex];
                //indicate rings 
                for (int i = 0; i < WorldMarkers.RingGobs.Count; i++)
                {
                    bool display = false;
                    // A ring is shown only if its index appears in the lesson's active list; for
                    // example active indices {1, 3} show rings 1 and 3 and hide the rest.
                    foreach (int j in currentLesson.ActiveRingIndices)
                    {
                        if (i == j)
                        {
                            display = true;
                        }
                    }
                    WorldMarkers.RingGobs[i].SetActive(display);
                }

                // setup for completion
                RingsNeedingTrigger.Clear();
                // Rings triggered before this lesson loaded do not count toward it.
                RingsNeedingTrigger.AddRange(currentLesson.RequiredRingsToComplete);
            }
        }

        public void HandleRingTrigger(GameObject ringObjectTriggered)
        {
            var rings = WorldMarkers.RingGobs;
            // Stays -1 for an object that is not a tutorial ring, which matches no required index.
            int index = -1;
            for (int i = 0; i < rings.Count; i++)
            {
                if (rings[i] == ringObjectTriggered)
                {
                    index = i;
                    break;
                }
            }
            for (int i = RingsNeedingTrigger.Count - 1; i > -1; i--)
            {
                if (RingsNeedingTrigger[i] == index)
                {
                    // Removes one matching entry; for example required [2, 5] with ring 5
                    // triggered leaves [2].
                    RingsNeedingTrigger.Remove(index);
                    break;
                }
            }
        }
        public void HandleReviewStarted()
        {
            if (Lessons[_currentLessonIndex].ActionToEndLesson == LessonEndType.ClearedRings)
            {
                // The check happens when a review starts, so the lesson advances on the turn in
                // which the last required ring was cleared.
                if (RingsNeedingTrigger.Count < 1)
                {
                    AdvanceLesson();
                }
            }
        }
        public void HandleEndTurn()
        {
            // Subscribed to both planning-phase-end and review-finished events.
            if (Lessons[_currentLessonIndex].ActionToEndLesson == LessonEndType.EndTurnButton)
            {
                AdvanceLesson();
            }
        }
        public void AdvanceLesson()
        {
            int newLesson = _currentLessonIndex + 1;
            LoadLesson(newLesson);
            
        }
        public void ResetToLessonDisplayed()
        {
            int lessonToRestore = _displayLessonIndex;
            var airMode = Airspace.GetMode();

            // Restores aircraft to the physics states saved for the displayed lesson, then makes
            // that lesson current again, which rolls progress back to it.
            var startStates = Lessons[lessonToRestore].PlaneStatesAtLessonStart;
            Resetter.ResetAircraftToPhysicsStates(startStates);
            LoadLesson(lessonToRestore);
        }

        public void RecordStatesToLesson()
        {
            var lesson = Lessons[_currentLessonIndex];
        }
    }
}
