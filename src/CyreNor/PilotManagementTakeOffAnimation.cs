/*
 * Plays a take-off animation on three slot RectTransforms over _duration seconds and then invokes
 * a callback. Only slots whose PilotManagementMenuSectionSlot holds a pilot move. Their
 * SlantedListEntry is turned off first, and each frame their anchored position and scale follow
 * per-slot curves sampled at elapsed time divided by duration.
 */
using System;
using System.Collections;
using UnityEngine;

namespace CyreNor
{
    public class PilotManagementTakeOffAnimation : MonoBehaviour
    {
        [SerializeField] private float _duration;
        [SerializeField] private float _xTotalOffset;
        [SerializeField] private float _yTotalOffset;
        [SerializeField] private float _scaleIncrease;

        [SerializeField] private AnimationCurve _slot1MovementXCurve;
        [SerializeField] private AnimationCurve _slot1MovementYCurve;
        [SerializeField] private AnimationCurve _slot1ScaleCurve;
        [SerializeField] private AnimationCurve _slot2MovementXCurve;
        [SerializeField] private AnimationCurve _slot2MovementYCurve;
        [SerializeField] private AnimationCurve _slot2ScaleCurve;
        [SerializeField] private AnimationCurve _slot3MovementXCurve;
        [SerializeField] private AnimationCurve _slot3MovementYCurve;
        [SerializeField] private AnimationCurve _slot3ScaleCurve;

        [SerializeField] private RectTransform _slot1;
        [SerializeField] private RectTransform _slot2;
        [SerializeField] private RectTransform _slot3;



        public void Animate(Action animationFinishedCallback)
        {
            StartCoroutine(RunAnimation(_duration, animationFinishedCallback));
        }

        private IEnumerator RunAnimation(float duration, Action callback)
        {
            float timer = 0;

            // Offsets are added to these starting positions rather than to the previous frame's,
            // so the curves describe displacement from the start.
            Vector2 slot1InitialPosition = _slot1.anchoredPosition;
            Vector2 slot2InitialPosition = _slot2.anchoredPosition;
            Vector2 slot3InitialPosition = _slot3.anchoredPosition;

            bool animateSlot1 = _slot1.GetComponent<PilotManagementMenuSectionSlot>().PilotToken != null;
            bool animateSlot2 = _slot2.GetComponent<PilotManagementMenuSectionSlot>().PilotToken != null;
            bool animateSlot3 = _slot3.GetComponent<PilotManagementMenuSectionSlot>().PilotToken != null;

            // Slanted layouts turned off here stay off, and moved slots keep their final pose;
            // this method restores neither.
            if (animateSlot1)
                _slot1.GetComponent<SlantedListEntry>().enabled = false;
            if (animateSlot2)
                _slot2.GetComponent<SlantedListEntry>().enabled = false;
            if (animateSlot3)
                _slot3.GetComponent<SlantedListEntry>().enabled = false;

            // A duration of zero or less skips the loop and calls back at once. Since timer
            // advances before sampling, the last frame can sample slightly past 1.
            while (timer < duration)
            {
                timer += Time.deltaTime;
                float normalisedTime = timer / duration;
                if(animateSlot1)
                {
                    // Each curve value scales a shared total: with _xTotalOffset 200 and an X
                    // curve value of 0.3, the slot sits 60 units right of its start.
                    _slot1.anchoredPosition = slot1InitialPosition + new Vector2(_slot1MovementXCurve.Evaluate(normalisedTime) * _xTotalOffset, _slot1MovementYCurve.Evaluate(normalisedTime) * _yTotalOffset);
                    // Scale is 1 plus _scaleIncrease times the curve, so an increase of 0.5 at a
                    // curve value of 1 gives 1.5, and a curve value of 0 keeps normal size.
                    _slot1.localScale = Vector2.one + Vector2.one * _scaleIncrease * _slot1ScaleCurve.Evaluate(normalisedTime);
                }
                if (animateSlot2)
                {
                    _slot2.anchoredPosition = slot2InitialPosition + new Vector2(_slot2MovementXCurve.Evaluate(normalisedTime) * _xTotalOffset, _slot2MovementYCurve.Evaluate(normalisedTime) * _yTotalOffset);
                    _slot2.localScale = Vector2.one + Vector2.one * _scaleIncrease * _slot2ScaleCurve.Evaluate(normalisedTime);
                }
                if (animateSlot3)
                {
                    _slot3.anchoredPosition = slot3InitialPosition + new Vector2(_slot3MovementXCurve.Evaluate(normalisedTime) * _xTotalOffset, _slot3MovementYCurve.Evaluate(normalisedTime) * _yTotalOffset);
                    _slot3.localScale = Vector2.one + Vector2.one * _scaleIncrease * _slot3ScaleCurve.Evaluate(normalisedTime);
                }

                yield return null;
            }

            // Runs once, after the last frame has been applied.
            callback();
        }
    }
}
