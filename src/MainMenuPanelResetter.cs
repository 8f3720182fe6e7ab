/*
 * Snaps a main menu panel back to its starting layout with no animation. The base class calls
 * ResetConfiguration when the parent ScrambleMenu raises OnMenuReset, and pressing R calls it too.
 * Each run first raises the static OnMainMenuReset. It then puts position tweeners at their end or
 * start and sets canvas groups interactable or not. Last, it puts canvas fade tweeners at their
 * end or start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuPanelResetter : MenuConfigurationResetter
{
    [SerializeField] private List<SimpleDOTweener> simpleTweenersToSetToEnd;
    [SerializeField] private List<SimpleDOTweener> simpleTweenersToSetToStart;
    [SerializeField] private List<SimpleCanvasGroupDOTweener> canvasTweenersToFadeToEnd;
    [SerializeField] private List<SimpleCanvasGroupDOTweener> canvasTweenersToFadeToStart;
    [SerializeField] private List<CanvasGroup> canvasToMakeInteractable;
    [SerializeField] private List<CanvasGroup> canvasToMakeUninteractable;

    public static Action OnMainMenuReset;

    public override void ResetConfiguration()
    {
        OnMainMenuReset?.Invoke();

        for(int i = 0; i < simpleTweenersToSetToEnd.Count; i++)
        {
            // Duration is zeroed around the call so the tweener reaches its end state with zero
            // duration, then restored so later animated uses keep the configured value; the other
            // tweener loops repeat this pattern.
            var lastDuration = simpleTweenersToSetToEnd[i].duration;
            simpleTweenersToSetToEnd[i].duration = 0;
            simpleTweenersToSetToEnd[i].SetToEnd();
            simpleTweenersToSetToEnd[i].duration = lastDuration;
        }
        for (int i = 0; i < simpleTweenersToSetToStart.Count; i++)
        {
            var lastDuration = simpleTweenersToSetToStart[i].duration;
            simpleTweenersToSetToStart[i].duration = 0;
            simpleTweenersToSetToStart[i].SetToStart();
            simpleTweenersToSetToStart[i].duration = lastDuration;
        }

        // Interactable and blocksRaycasts change together, so a group marked uninteractable also
        // stops catching raycasts and lets them pass through to what lies beneath.
        for (int i = 0; i < canvasToMakeInteractable.Count; i++)
        {
            canvasToMakeInteractable[i].interactable = true;
            canvasToMakeInteractable[i].blocksRaycasts = true;
        }
        for(int i = 0; i < canvasToMakeUninteractable.Count; i++)
        {
            canvasToMakeUninteractable[i].interactable = false;
            canvasToMakeUninteractable[i].blocksRaycasts = false;
        }

        for (int i = 0; i < canvasTweenersToFadeToEnd.Count; i++)
        {
            var lastDuration = canvasTweenersToFadeToEnd[i].duration;
            canvasTweenersToFadeToEnd[i].duration = 0;
            canvasTweenersToFadeToEnd[i].FadeToEnd();
            canvasTweenersToFadeToEnd[i].duration = lastDuration;
        }
        for (int i = 0; i < canvasTweenersToFadeToStart.Count; i++)
        {
            var lastDuration = canvasTweenersToFadeToStart[i].duration;
            canvasTweenersToFadeToStart[i].duration = 0;
            canvasTweenersToFadeToStart[i].FadeToStart();
            canvasTweenersToFadeToStart[i].duration = lastDuration;
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            ResetConfiguration();
        }
    }
}
