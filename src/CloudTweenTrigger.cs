/*
 * Moves the cloud layer on this object between its start and end positions, following main-menu
 * transitions and menu loads. Each move goes through the SimpleDOTweener on the same GameObject.
 * The transition into gameplay snaps the clouds to the end position instead of tweening them.
 */
using CyreNor;
using UnityEngine;

public class CloudTweenTrigger : MonoBehaviour
{
    private SimpleDOTweener tweenerComponent;

    private void Start()
    {
        // The tweener is fetched before any handler is attached, because every handler uses it.
        tweenerComponent = GetComponent<SimpleDOTweener>();
        
        // The static events are raised by MainMenuButtonTransitions when a menu button runs its
        // start or end transition.
        MainMenuButtonTransitions.OnMoveToStart += CloudsToStart;
        MainMenuButtonTransitions.OnMoveToEnd += CloudsToEnd;
        ScrambleMenu.OnMenuLoad += CheckReset;
        CameraTransitionTweener.OnTransitionToGameplayStarted += SnapToEnd;
    }

    /// <summary>
    /// Any menu load other than the main menu leaves the clouds where they are.
    /// </summary>
    private void CheckReset(ScrambleMenuType loadedMenuType)
    {
        if (loadedMenuType == ScrambleMenuType.MainMenu)
        {
            CloudsToStart();
        }
    }

    private void CloudsToStart()
    {
        tweenerComponent.SetToStart();
    }
    private void CloudsToEnd()
    {
        tweenerComponent.SetToEnd();
    }

    /// <summary>
    /// Writes the end position straight into the moved object's transform rather than calling
    /// SetToEnd, so the clouds jump there at once.
    /// </summary>
    void SnapToEnd()
    {
        tweenerComponent.objectToMove.transform.position = tweenerComponent.endPos;
    }

    /// <summary>
    /// Detaching here stops the static events from calling into this component while it is disabled
    /// or after it is destroyed.
    /// </summary>
    private void OnDisable()
    {
        MainMenuButtonTransitions.OnMoveToStart -= CloudsToStart;
        MainMenuButtonTransitions.OnMoveToEnd -= CloudsToEnd;
        ScrambleMenu.OnMenuLoad -= CheckReset;
        CameraTransitionTweener.OnTransitionToGameplayStarted -= SnapToEnd;
    }
}
