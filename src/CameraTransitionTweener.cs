/*
 * Moves the camera along a serialized list of waypoints with DOTween move and rotate tweens, while
 * a coroutine blends the camera's field of view. Waypoint 0 is the menu pose and the last waypoint
 * is the gameplay pose. The forward pass targets indexes 1 to Count-1 and the reverse pass targets
 * Count-2 down to 0, one step each, with each step paced by the FOV coroutine. Before a forward
 * pass the last waypoint is rewritten to the scenario's first plane slot, and before a reverse
 * pass it is rewritten to the camera's current pose; the list needs at least two waypoints for the
 * index arithmetic to stay in range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CyreNor;
using UnityEngine;

public class CameraTransitionTweener : MonoBehaviour
{
    [System.Serializable]
    public struct CameraWaypoint
    {
        [Tooltip("The transform that the camera will transition to if specified. Can be left null if not needed. Takes precedence over 'Position' Vector3 field")]
        public Transform objectToTransitionTo;
        public Vector3 position;
        public float translationDuration;
        public Vector3 eulerAngles;
        public float rotationDuration;
        public float waitTimeOnArrival;
        public float cameraFOV;
        public RotateMode rotateMode;
        public float distanceToObject;

        /// <summary>
        /// A set transform overrides the stored position; rotation follows the same rule, using the
        /// transform's local Euler angles.
        /// </summary>
        public Vector3 GetWaypointPosition()
        {
            if(objectToTransitionTo != null)
            {
                return objectToTransitionTo.position;
            }
            return position;
        }

        public Vector3 GetWaypointRotation()
        {
            if(objectToTransitionTo != null)
            {
                return objectToTransitionTo.localEulerAngles;
            }
            return eulerAngles;
        }
    }

    public float TotalDuration
    {
        get
        {
            float totalDuration = 0.0f;
            for(int i = 0; i < cameraWaypoints.Count; i++)
            {
                // Example: waypoints with (translation 2, rotation 3) and (4, 1) give 3 + 4 = 7;
                // arrival wait times are not included.
                totalDuration += Mathf.Max(cameraWaypoints[i].translationDuration, cameraWaypoints[i].rotationDuration);
            }
            return totalDuration;
        }
    }

    [SerializeField] private List<CameraWaypoint> cameraWaypoints = default;

    public static Action OnTransitionToGameplayStarted;

    public Action OnTransitionCompleted;

    private int currentTargetTransitionIndex = 0;

    private bool rotating;
    private bool translating;

    public void StartToEndTransitionIntoCurrentScenario(Action action = null)
    {
        OnTransitionToGameplayStarted?.Invoke();

        Vector3 targetPosition, targetEuler;

        if(ScrambleEngineManager.CurrentScenario != null)
        {
            // Requires the current scenario to have at least one section holding at least one
            // plane slot.
            targetPosition = ScrambleEngineManager.CurrentScenario.Sections[0].PlaneSlots[0].Position;
            var targetOrientation = ScrambleEngineManager.CurrentScenario.Sections[0].PlaneSlots[0].Orientation;
            targetEuler = targetOrientation.eulerAngles;
        }
        else
        {
            // Without a scenario, the end pose is 500 units above the origin with zero rotation.
            targetPosition = Vector3.up * 500.0f;
            targetEuler = Vector3.zero;
        }

        SetEndPositionAndRotation(targetPosition, targetEuler);
        // Snapping first makes the forward pass begin from waypoint 0's pose, wherever the camera
        // was.
        SnapToStartPositionAndRotation();
        StartCoroutine(TransitionCoroutine(true, action));
    }

    public void SetEndPositionAndRotation(Vector3 position, Vector3 eulerAngles)
    {
        // The rebuilt waypoint keeps the old timing, FOV and rotate mode but leaves
        // objectToTransitionTo null and distanceToObject zero, so GetWaypointPosition now returns
        // the given position.
        cameraWaypoints[cameraWaypoints.Count - 1] = new CameraWaypoint() 
        { 
            position = position,
            eulerAngles = eulerAngles,
            waitTimeOnArrival = cameraWaypoints[cameraWaypoints.Count - 1].waitTimeOnArrival,
            cameraFOV = cameraWaypoints[cameraWaypoints.Count - 1].cameraFOV,
            rotateMode = cameraWaypoints[cameraWaypoints.Count - 1].rotateMode,
            rotationDuration = cameraWaypoints[cameraWaypoints.Count - 1].rotationDuration,
            translationDuration = cameraWaypoints[cameraWaypoints.Count - 1].translationDuration,
        };
    }
    public void CameraTransition(Action action)
    {
        action?.Invoke();
    }
    public void SetStartPositionAndRotation(Vector3 position, Vector3 eulerAngles)
    {
        // This is the same rebuild as SetEndPositionAndRotation, applied to waypoint 0.
        cameraWaypoints[0] = new CameraWaypoint()
        {
            position = position,
            eulerAngles = eulerAngles,
            waitTimeOnArrival = cameraWaypoints[0].waitTimeOnArrival,
            cameraFOV = cameraWaypoints[0].cameraFOV,
            rotateMode = cameraWaypoints[0].rotateMode,
            rotationDuration = cameraWaypoints[0].rotationDuration,
            translationDuration = cameraWaypoints[0].translationDuration,
        };
    }

    public IEnumerator TransitionCoroutine(bool isStartToEnd, Action action = null)
    {
        // Keep track of how many transitions have occurred
        int numberOfTransitions = 0;

        // From start or end to the destination position, depending on if we are starting or ending a transition
        if (isStartToEnd)
        {
            currentTargetTransitionIndex = 1;
        }
        else
        {
            // Example with four waypoints: the forward pass targets 1, 2, 3 and the reverse pass
            // targets 2, 1, 0, both in Count-1 = 3 steps.
            currentTargetTransitionIndex = cameraWaypoints.Count - 2;
        }
        // While there are still more transitions to complete
        while (numberOfTransitions < cameraWaypoints.Count-1)
        {
            var target = cameraWaypoints[currentTargetTransitionIndex];

            // Calculate an offset distance based on the object we are transitioning to
            float offset = 50;
            // Vector3.forward is the world z axis, so the camera stops 50 units short along world
            // z, not along any facing direction.
            Vector3 toPosition = target.GetWaypointPosition() - (Vector3.forward * offset);

            // These tweens run on their own; the coroutine waits for the FOV blend below, not for
            // them.
            transform.DORotate(Vector3.zero, target.rotationDuration, target.rotateMode);
            transform.DOMove(toPosition, target.translationDuration);

            rotating = true;
            translating = true;

            numberOfTransitions++;

            // A step lasts the longer tween plus the arrival wait. FOV starts from the previous
            // waypoint in the direction of travel: for example, a forward step to index 2 blends
            // from waypoint 1's FOV to waypoint 2's.
            yield return StartCoroutine(FOVCoroutine(
                Mathf.Max(target.translationDuration, target.rotationDuration) + target.waitTimeOnArrival,
                cameraWaypoints[isStartToEnd ? currentTargetTransitionIndex - 1 : currentTargetTransitionIndex + 1].cameraFOV, 
                target.cameraFOV));

            currentTargetTransitionIndex += isStartToEnd ? 1 : -1;
        }

        // Both callbacks fire once after the last step, the instance callback before the passed
        // action.
        OnTransitionCompleted?.Invoke();

        action?.Invoke();
    }

    public void ReturnToMainMenu(Action action)
    {
        // Tweens straight to waypoint 0 without visiting the waypoints in between; the action runs
        // when the FOV blend ends, not when the tweens end.
        transform.DORotate(cameraWaypoints[0].GetWaypointRotation(), cameraWaypoints[0].rotationDuration, cameraWaypoints[0].rotateMode);
        transform.DOMove(cameraWaypoints[0].GetWaypointPosition(), cameraWaypoints[0].translationDuration);

        var totalDuration = Mathf.Max(cameraWaypoints[0].translationDuration, cameraWaypoints[0].rotationDuration) + cameraWaypoints[0].waitTimeOnArrival;
        // The blend starts at the last waypoint's FOV, which is the value the forward pass ends
        // on.
        StartCoroutine(FOVCoroutine(totalDuration, cameraWaypoints[cameraWaypoints.Count - 1].cameraFOV, cameraWaypoints[0].cameraFOV, action));
    }

    private void OnTranslationCompleted()
    {
        rotating = false;
        CheckFinalized();
    }

    private void OnRotationCompleted()
    {
        translating = false;
        CheckFinalized();
    }

    private void CheckFinalized()
    {
        // True when the index sits at either end of the list.
        var isLastTarget = currentTargetTransitionIndex == 0 || currentTargetTransitionIndex == cameraWaypoints.Count - 1;
        if (isLastTarget && !rotating && !translating)
        {
            OnTransitionCompleted?.Invoke();
        }
    }

    private IEnumerator FOVCoroutine(float transitionTime, float initialFOV, float endFOV, Action action = null)
    {
        Camera cam = GetComponent<Camera>();

        float currentTime = 0f;
        // The step is fixed from the first frame's deltaTime; for example, transitionTime 2 and
        // deltaTime 0.02 give 0.01 per frame, about 100 frames.
        float transitionDelta = Time.deltaTime / transitionTime;

        cam.fieldOfView = initialFOV;
        while (currentTime < 1)
        {
            currentTime += transitionDelta;
            // Lerping from the current FOV with a growing t covers most of the change early, then
            // eases in and reaches endFOV once t hits 1.
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, endFOV, currentTime);
            yield return null;
        }

        action?.Invoke();
    }

    public void SnapToStartPositionAndRotation()
    {
        // The waypoint's Euler angles (local ones when a transform is set) are applied as a world
        // rotation.
        transform.SetPositionAndRotation(cameraWaypoints[0].GetWaypointPosition(), Quaternion.Euler(cameraWaypoints[0].GetWaypointRotation()));
    }

    public void EndToStartTransition(Action action = null)
    {
        // Storing the current pose in the last waypoint makes its FOV the starting value of the
        // first reverse step; the reverse pass never moves to it.
        SetEndPositionAndRotation(transform.position, transform.localEulerAngles);
        StartCoroutine(TransitionCoroutine(false, action));
    }

    public void SnapToEndPositionAndRotation()
    {
        transform.SetPositionAndRotation(cameraWaypoints[cameraWaypoints.Count - 1].GetWaypointPosition(), Quaternion.Euler(cameraWaypoints[cameraWaypoints.Count - 1].GetWaypointRotation()));
    }
}
