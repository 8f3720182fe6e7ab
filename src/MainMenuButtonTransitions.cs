/*
 * Handles a menu button click that swaps the current menu panel for a new one. Both panels fade
 * and move their anchors together in one direction, start or end, chosen per button. The matching
 * static event lets other components follow the move, such as the cloud trigger. Input is then
 * handed to the new panel. Keyboard and joystick users also get focus placed on its first usable
 * button.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MainMenuButtonTransitions : MonoBehaviour
{

    [SerializeField] private RecyclingDOTweener recyclingDOTweener;

    [SerializeField] private GameObject currentActiveMenu;
    [SerializeField] private GameObject newActiveMenu;

    /// <summary>
    /// Picks the direction for the whole click: true sends both panels and the listeners to their
    /// start states; false sends them to their end states.
    /// </summary>
    [SerializeField] bool movesToStart = false;

    private Button buttonComponent;

    /// <summary>
    /// These events are static, so they are shared by every button instance; any listener hears
    /// every button's transition.
    /// </summary>
    public static System.Action OnMoveToStart;
    public static System.Action OnMoveToEnd;

    private void Start()
    {
        buttonComponent = GetComponent<Button>();
        // The listener is attached in Start, so a click before Start has run does nothing here.
        buttonComponent.onClick.AddListener(AddOnClickEvents);
    }

  

    void AddOnClickEvents()
    {
        // Both panels are expected to carry a SimpleCanvasGroupDOTweener, a SimpleDOTweener and a
        // CanvasGroup; the lookups are repeated on every click.
        SimpleCanvasGroupDOTweener newCanvas = newActiveMenu.GetComponent<SimpleCanvasGroupDOTweener>();
        SimpleDOTweener newAnchorsTweener = newActiveMenu.GetComponent<SimpleDOTweener>();
        CanvasGroup newCanvasGroup = newActiveMenu.GetComponent<CanvasGroup>();
        
        SimpleCanvasGroupDOTweener currentCanvas= currentActiveMenu.GetComponent<SimpleCanvasGroupDOTweener>();
        SimpleDOTweener oldAnchorsTweener = currentActiveMenu.GetComponent<SimpleDOTweener>();
        CanvasGroup currentCanvasGroup = currentActiveMenu.GetComponent<CanvasGroup>();
        
        
        
        
     
        // The recycling tweener moves on every click, whichever direction is chosen.
        recyclingDOTweener.Move();
        
        if (movesToStart)
        {
            newCanvas.FadeToStart();
            newAnchorsTweener.SetToStart();
            oldAnchorsTweener.SetToStart();
            currentCanvas.FadeToStart();
            // Listeners are notified only after both panels' tweens have been started.
            OnMoveToStart?.Invoke();
        }
        else
        {
            newCanvas.FadeToEnd();
            newAnchorsTweener.SetToEnd();
            currentCanvas.FadeToEnd();
            oldAnchorsTweener.SetToEnd();
            OnMoveToEnd?.Invoke();
        }

        // Interaction and raycasts are switched at once, not when the tweens finish, so the
        // outgoing panel stops taking clicks straight away.
        newCanvasGroup.interactable = true;
        currentCanvasGroup.interactable = false;
        newCanvasGroup.blocksRaycasts = true;
        currentCanvasGroup.blocksRaycasts = false;
        
        
        // Focus is placed only when Rewired player 0's most recent input came from a joystick or
        // keyboard. A null result, or any other controller type such as a mouse, leaves the
        // selection alone.
        var player = ReInput.players.GetPlayer(0);
        var lastControllerGeneral = player.controllers.GetLastActiveController();
        if (lastControllerGeneral != null)
        {
            if (lastControllerGeneral.type == ControllerType.Joystick || lastControllerGeneral.type == ControllerType.Keyboard)
            {
                // Buttons come back in hierarchy order, so the first active and interactable one
                // becomes the focused element.
                Button[] selectables = newCanvasGroup.GetComponentsInChildren<Button>();
                for (int i = 0; i < selectables.Length; i++)
                {
                    if (selectables[i].gameObject.activeInHierarchy && selectables[i].interactable)
                    {
                        CyreNor.UIFocusManager.SetSelectedUIObject(selectables[i].gameObject);
                        break;
                    }
                }
            }
        }
        
    }
    
}
