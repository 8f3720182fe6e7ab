/*
 * Drives a set-up menu's fade in and fade out, and the hand-off from the menus into a match.
 * Activate hides the root objects and starts TransitionIn after a delay; Deactivate fades out and
 * turns the roots off after the fade time. AlphaTransitionCoroutine steps the alpha of each
 * configured CanvasGroup once per frame, opens or closes the animated windows around the fade, and
 * raises the UnityEvents at each stage. TransitionToMatch spawns the airspace, fades out the UI,
 * runs the camera tween and then loads the match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyreNor
{
    public class ScrambleMenu : ScrambleMenuBase
    {
        [SerializeField]
        private List<GameObject> rootObjects;

        public UnityEvent OnBeginTransitionIn;
        public UnityEvent OnTransitionInComplete;
        public UnityEvent OnBeginTransitionOut;

        public Action OnMenuReset;
        public static Action<ScrambleMenuType> OnMenuLoad;
        public static Action OnStartMatch;

        [SerializeField]
        private MenuTransitionDefinition _transitionDefinition;
        public MenuTransitionDefinition TransitionDefinition => _transitionDefinition;

        public static bool IsFirstLoad = true;

        protected override void Start()
        {
            base.Start();
            TurnOffGameObjects();
        }

        public void TransitionToMatch()
        {
            // Sections without aircraft are filled with AI before the scenario data is updated and
            // the airspace is spawned from it.
            if(!MenuScrambledSquadronsManager.Instance.CheckAllSquadronsContainAircrafts())
            {
                Debug.Log("One or more sections don't contain any aircrafts. Filling empty sections with AI aircraft");
                MenuScrambledSquadronsManager.Instance.FillEmptySquadronsWithAI();
            }

            CameraTransitionTweener camTransition = ScrambleEngineManager.MainCamera.GetComponent<CameraTransitionTweener>();
            MenuScrambledSquadronsManager.Instance.UpdateScenarioData();
            ScrambleEngineManager.SpawnAirspaceFromScenarioDefinition(ScrambleEngineManager.CurrentScenario);

            CameraTransitionTweener camTween = camTransition;

            // Requires at least one section with one slot. The camera ends at the first slot's
            // position, using the negated Euler angles of that slot's orientation.
            camTween.SetEndPositionAndRotation(MenuScrambledSquadronsManager.Instance.Scenario.Sections[0].PlaneSlots[0].Position, -MenuScrambledSquadronsManager.Instance.Scenario.Sections[0].PlaneSlots[0].Orientation.eulerAngles);
            camTween.SnapToStartPositionAndRotation();

            // Example: with a 3 s camera tween and a 0.5 s fade, the tween starts at 0.5 s and the
            // match loads at 3.5 s. The airspace is already spawned, so
            // LoadMatchWithoutSpawningAirspace is used.
            float delay = camTween.TotalDuration;
            delay += TransitionDefinition.UIElementsFadeTime;
            StartCoroutine(AlphaTransitionCoroutine(false));

            // Delay to wait for UI elements to fade out before starting the camera transition
            Invoke("StartCameraTransition", TransitionDefinition.UIElementsFadeTime);

            //Start Match//
            StartCoroutine(CallStartMatch(delay));

            // Raised at once, before the delayed match load runs.
            OnStartMatch?.Invoke();
        }

        private IEnumerator CallStartMatch(float delay)
        {
            yield return new WaitForSeconds(delay);
            ScrambleEngineManager.LoadMatchWithoutSpawningAirspace();
        }

        private void StartCameraTransition()
        {
            ScrambleEngineManager.MainCamera.GetComponent<CameraTransitionTweener>().StartToEndTransitionIntoCurrentScenario();
        }

        public virtual void TransitionIn()
        {
            StartCoroutine(AlphaTransitionCoroutine(true));
        }

        private IEnumerator AlphaTransitionCoroutine(bool isFadingIn, Action action = null)
        {
            // Waits one frame, then reads unscaledDeltaTime once to set a fixed step for the whole
            // fade. At 0.02 s per frame and a 0.5 s fade time, alpha moves 0.04 per frame, which
            // takes about 25 frames.
            yield return null;

            float alphaDelta = Time.unscaledDeltaTime / TransitionDefinition.UIElementsFadeTime;
            float currentAlpha;

            if (isFadingIn)
            {
                TurnOnGameObjects();
                OnMenuLoad?.Invoke(MenuType);


                for (int i = 0; i < TransitionDefinition.animatedWindows.Count; i++)
                {
                    TransitionDefinition.animatedWindows[i].SetClosed();
                }

                OnBeginTransitionIn?.Invoke();

                SetUIElementsAlpha(0f);

                currentAlpha = 0f;
                while (currentAlpha < 1f)
                {
                    currentAlpha += alphaDelta;
                    SetCanvasGroupElementsAlpha(currentAlpha);
                    yield return null;
                }
                // The loop can overshoot 1, so alpha is set to exactly 1 afterwards; the fade-out
                // branch does the same with 0.
                SetUIElementsAlpha(1f);

                for (int i = 0; i < TransitionDefinition.animatedWindows.Count; i++)
                {
                    TransitionDefinition.animatedWindows[i].OpenFromClosed();
                }

                OnTransitionInComplete?.Invoke();
            }
            else //fading out
            {
                alphaDelta *= -1;

                currentAlpha = 1f;
                OnBeginTransitionOut?.Invoke();

                for (int i = 0; i < TransitionDefinition.animatedWindows.Count; i++)
                {
                    TransitionDefinition.animatedWindows[i].CloseFromOpen();
                }

                // The windows start closing first, and the CanvasGroups fade only after
                // DelayToFadeOutMenus of real time.
                yield return new WaitForSecondsRealtime(TransitionDefinition.DelayToFadeOutMenus);
                while (currentAlpha > 0f)
                {
                    currentAlpha += alphaDelta;
                    SetCanvasGroupElementsAlpha(currentAlpha);
                    yield return null;
                }
                SetUIElementsAlpha(0f);
            }
            // Runs after either fade finishes; TransitionOut passes its callback here.
            action?.Invoke();
        }

        public void TransitionOut(Action actionOnEnd)
        {
            SetUIElementsAlpha(1f);
            StartCoroutine(AlphaTransitionCoroutine(false, actionOnEnd));
        }

        public void TransitionOutWithTranslation()
        {
            SetUIElementsAlpha(1f);
            StartCoroutine(AlphaTransitionCoroutine(false));
        }

        private void SetUIElementsAlpha(float alpha)
        {
            SetCanvasGroupElementsAlpha(alpha);
        }

        public override void Activate(Action OnComplete = null)
        {
            TurnOffGameObjects();
            // Invoke calls methods by name, so renaming TransitionIn or TurnOffGameObjects breaks
            // these calls without a compile error. base.Activate runs OnComplete right away,
            // before the fade starts.
            Invoke("TransitionIn", TransitionDefinition.DelayToFadeIn);
            base.Activate(OnComplete);
        }

        public override void Deactivate(Action OnComplete = null)
        {
            TransitionOutWithTranslation();
            // The roots turn off after UIElementsFadeTime, and this timer does not include
            // DelayToFadeOutMenus.
            Invoke("TurnOffGameObjects", TransitionDefinition.UIElementsFadeTime);
            base.Deactivate(OnComplete);
        }

        public void TurnOffGameObjects()
        {
            // Listeners reset before the roots are hidden; this also runs from Start and from each
            // Activate.
            OnMenuReset?.Invoke();

            for (int i = 0; i < rootObjects.Count; i++)
            {
                rootObjects[i].SetActive(false);
            }
        }

        private void TurnOnGameObjects()
        {
            for (int i = 0; i < rootObjects.Count; i++)
            {
                rootObjects[i].SetActive(true);
            }
        }

        private void SetCanvasGroupElementsAlpha(float alpha)
        {
            for (int i = 0; i < TransitionDefinition.GroupsToFade.Count; i++)
            {
                TransitionDefinition.GroupsToFade[i].alpha = alpha;
            }
        }
    }
}
