/*
 * Runs the main menu panel's show and hide animation and passes its buttons on to
 * ScrambleEngineManager. Activate fades the menu items in while each plane image in
 * _planeTransforms slides up from below, one after another. Deactivate fades the items out and
 * slides the planes off the top. Each plane's laid-out anchored position is its resting place: a
 * tween may start or end off screen, but the plane is put back there. The base activation and
 * deactivation callbacks run only once the relevant tweens finish.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace CyreNor
{
    public class MainScrambleMenu : ScrambleMenuBase
    {
        [Header("Main Menu:")]
        [SerializeField] private GameObject _instantActionButton;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private CanvasGroup _menuItemsCanvasGroup;

        [SerializeField] private List<RectTransform> _planeTransforms;
        
        public override GameObject GetCurrentSelectedUIGameObject() {
            return _instantActionButton;
        }

        public override GameObject GetFirstSelectableUIGameObject() {
            return _instantActionButton;
        }

        protected override void Start() {
            base.Start();
        }

        /// <summary>
        /// The items fade in over 0.3s after a 0.15s delay, so interactivity and base.Activate
        /// arrive at 0.45s. Planes are staggered by 0.1s: with three planes they start at 0, 0.1
        /// and 0.2s from y = -2000, and each settles on its laid-out position 0.3s later.
        /// </summary>
        public override void Activate(Action OnComplete = null) {
            _canvasGroup.alpha = 1f;
            _menuItemsCanvasGroup.alpha = 0f;
            _menuItemsCanvasGroup.DOFade(1f, 0.3f).SetDelay(0.15f).OnComplete(() => {
                _menuItemsCanvasGroup.interactable = true;
                base.Activate(OnComplete);
            });
            float delay = 0f;
            foreach (RectTransform rectTransform in _planeTransforms) {
                rectTransform.gameObject.SetActive(true);
                var currentPos = rectTransform.anchoredPosition;
                var startPos = new Vector2(currentPos.x, -2000);
                rectTransform.anchoredPosition = startPos;
                rectTransform.DOAnchorPos(currentPos, 0.3f).SetDelay(delay).SetEase(Ease.OutCirc);
                delay += 0.1f;
            }
        }

        public override void Deactivate(Action OnComplete = null) {
            _menuItemsCanvasGroup.DOFade(0f, 0.3f);
            _menuItemsCanvasGroup.interactable = false;
            float delay = 0f;
            for (var i = 0; i < _planeTransforms.Count; i++) {
               var rectTransform = _planeTransforms[i];
               var targetPos = rectTransform.anchoredPosition;
               var newPos = new Vector2(targetPos.x, 2000);
               // A loop-local copy, because the closure would otherwise share the single loop
               // variable i and see its final value.
               var index = i;

               rectTransform.DOAnchorPos(newPos, 0.3f).SetDelay(delay).SetEase(Ease.InCirc).OnComplete(() => {
                   rectTransform.gameObject.SetActive(false);
                   // Restores the layout position so the next Activate slides the plane back to
                   // the same spot.
                   rectTransform.anchoredPosition = targetPos;
                   // The last plane starts latest, so its finish means every plane has left; only
                   // then do the base deactivate and the panel hide run.
                   if (index == _planeTransforms.Count - 1) {
                       base.Deactivate(OnComplete);
                       _canvasGroup.alpha = 0f;
                   }
               });           
               delay += 0.1f;
            }
        }

        public void HandleInstantActionButton() {
            ScrambleEngineManager.LoadInstantActionMatch();
            AnalyticsManager.Event_InstantAction();
        }

        public void HandleManualButton() {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.InGameManual);
        }

        public void HandlePilotManagerButton() {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.SquadronManagement);

        }

        public void HandleScenarioEditorButton() {
            ScrambleEngineManager.TransitionToGameplayFromMenu(ScrambleEngineManager.CurrentScenario, false);

        }
        
        public void HandleModelViewerButton() {
            ScrambleEngineManager.LoadModelViewer();
        }

        public void HandleCampaignButton() {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.CampaignFileMenu);
        }
    }
}
