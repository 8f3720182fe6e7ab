/*
 * Shows a banner curtain with a message: it fades in, slides into place, holds for a time or until
 * the advance button, then slides out and fades away. ShowTransition starts one Transition
 * coroutine at a time, and the phases run in order inside it. A shared flag, set by the advance
 * button, the end-phase event or bot matches, cuts every remaining phase short so each snaps to
 * its end value. While a transition runs, BlockingInput reports whether the current message lets
 * input through.
 */
using System.Collections;
using System.Collections.Generic;
using CyreNor.Events;
using TMPro;
using UnityEngine;

namespace CyreNor
{

    public class BannerMessageManager : MonoBehaviour
    {
        [Header("Object Refs")]
        [SerializeField] private RectTransform _curtain;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private TextMeshProUGUI _curtainText;
        [SerializeField] private TextMeshProUGUI _buttonHoldText;

        [Header("Timings")]
        [SerializeField] private float _alphaTransitionDuration;
        [SerializeField] private float _transitionInDuration;
        [SerializeField] private float _transitionHoldDuration_default;
        [SerializeField] private float _transitionOutDuration;

        /// <summary>
        /// Off-screen rest position, captured from the curtain's layout in Awake; the live position
        /// is the anchored origin.
        /// </summary>
        private Vector2 _curtainPos_Out;
        private Vector2 _curtainPos_Live;
        /// <summary>
        /// Once true, every phase loop exits on its next check; it is reset to false at the start
        /// of each transition.
        /// </summary>
        private bool _canTransitionOut = false;

        public bool IsInTransition { get; private set; }

        [Rewired.ActionIdProperty(typeof(InputConsts.Actions))]
        public int buttonActionToAdvance;
        private BannerMessageDefinition _currentMessageDefinition;
        public bool BlockingInput
        {
            get
            {
                // Short-circuits on IsInTransition, so the message definition is not read before
                // the first banner starts.
                return IsInTransition && !_currentMessageDefinition.AllowInput;
            }
        }

        private void Awake()
        {
            _curtainPos_Out = _curtain.anchoredPosition;
            _curtainPos_Live = new Vector2(0, 0);

            EventAggregator.Listen(this, EventDef.EndPhaseButtonTrigger, () =>
            {
                TransitionOutCurtain();
            });
        }

        private void Update()
        {
            // In bot matches this fires every frame, so each banner's phases snap straight to
            // their end states.
            if (BrInput.Player.GetButtonDown(buttonActionToAdvance) || ScrambleEngineManager.RunMatchesAsBotMatches)
            {
                TransitionOutCurtain();
            }
        }

        private void TransitionOutCurtain()
        {
            _canTransitionOut = true;
        }

        public bool ShowTransition(BannerMessageDefinition messageDef)
        {
            bool canExecute = false;

            // A request made while a transition is running is refused with false, not queued.
            if (!IsInTransition)
            {
                StartCoroutine(Transition(messageDef));
                canExecute = true;
            }

            return canExecute;
        }

        IEnumerator Transition(BannerMessageDefinition messageDefinition)
        {
            _currentMessageDefinition = messageDefinition;
            _curtainText.text = _currentMessageDefinition.Message;
            _buttonHoldText.gameObject.SetActive(_currentMessageDefinition.WaitForButtonInteraction);
            // The previous transition leaves the flag true, so it must be cleared here or every
            // phase of this banner would be skipped.
            _canTransitionOut = false;

            IsInTransition = true;

            yield return AlphaTransitionIn(_alphaTransitionDuration);
            yield return PositionTransitionIn(_transitionInDuration);

            float holdDuration = messageDefinition.MessageShowTime;
            // A MessageShowTime of zero or less falls back to the inspector default hold.
            if(holdDuration <= 0)
            {
                holdDuration = _transitionHoldDuration_default;
            }

            if (_currentMessageDefinition.WaitForButtonInteraction)
            {
                _buttonHoldText.gameObject.SetActive(true);

                // Waits with no timeout; only the advance button, the end-phase event or bot mode
                // ends this wait.
                while (!_canTransitionOut)
                {
                    yield return null;
                }
            }
            else
            {
                _buttonHoldText.gameObject.SetActive(false);
                yield return PositionTransitionHold(holdDuration);
            }

            yield return PositionTransitionOut(_transitionOutDuration);
            yield return AlphaTransitionOut(_alphaTransitionDuration);

            _canTransitionOut = true;
            IsInTransition = false;
        }

        IEnumerator AlphaTransitionIn(float transitionDuration)
        {
            float timer = 0.0f;
            // Example: with a duration of 0.5 and 0.1-second frames, alpha rises 0.2, 0.4 and so
            // on until the timer reaches about 0.5; a zero duration skips the loop, so no division
            // happens and alpha snaps to 1.
            while (timer < transitionDuration && !_canTransitionOut)
            {
                timer += Time.deltaTime;
                _canvasGroup.alpha = timer / transitionDuration;
                yield return null;
            }
            _canvasGroup.alpha = 1f;
        }

        IEnumerator PositionTransitionIn(float duration)
        {
            float timer = 0.0f;
            while (timer < duration && !_canTransitionOut)
            {
                timer += Time.deltaTime;
                _curtain.anchoredPosition = Vector2.Lerp(_curtainPos_Out, _curtainPos_Live, timer / duration);
                yield return null;
            }
            // Snapping to the live position means a skipped or overshooting slide still ends
            // exactly in place.
            _curtain.anchoredPosition = _curtainPos_Live;
        }

        IEnumerator PositionTransitionHold(float duration)
        {
            float timer = 0.0f;
            // Moves nothing; it only passes time, and a skip ends it early.
            while (timer < duration && !_canTransitionOut)
            {
                timer += Time.deltaTime;
                yield return null;
            }
        }

        IEnumerator PositionTransitionOut(float duration)
        {
            float timer = 0.0f;
            while (timer < duration && !_canTransitionOut)
            {
                timer += Time.deltaTime;
                _curtain.anchoredPosition = Vector2.Lerp(_curtainPos_Live, _curtainPos_Out, timer / duration);
                yield return null;
            }
            _curtain.anchoredPosition = _curtainPos_Out;
        }

        IEnumerator AlphaTransitionOut(float transitionDuration)
        {
            float timer = 0.0f;
            while (timer < transitionDuration && !_canTransitionOut)
            {
                timer += Time.deltaTime;
                _canvasGroup.alpha = 1f - timer / transitionDuration;
                yield return null;
            }
            _canvasGroup.alpha = 0f;
            _curtain.anchoredPosition = _curtainPos_Out;
        }
    }

}
