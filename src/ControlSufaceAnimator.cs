/*
 * Each frame, while the aircraft's visible state reports it as controlled, copies that state's
 * pitch, roll and yaw inputs onto up to four ControlSurface deflections. Any surface left
 * unassigned is skipped. Awake sets up a shouldAnimate flag: with animateInPlanPhase on it starts
 * true, otherwise it starts false and flips on turn playback start and finish events.
 */
using UnityEngine;
using CyreNor;
using CyreNor.Events;
using CyreNor.Actions;

public class ControlSufaceAnimator : MonoBehaviour
{
    public ControlSurface leftAileron;
    public ControlSurface rightAileron;
    public ControlSurface rudder;
    public ControlSurface elevators;

    public Aircraft plane;

    public bool animateInPlanPhase;
    private bool shouldAnimate;

    void Awake()
    {
        if (!animateInPlanPhase)
        {
            EventAggregator.Listen(this, EventDef.TurnPlaybackStarted, ToggleAnimate);
            EventAggregator.Listen(this, EventDef.TurnPlaybackFinished, ToggleAnimate);
        }
        else
        {
            shouldAnimate = true;
        }
    }
    
    /// <summary>
    /// This flips the flag instead of setting it, so it matches playback only while start and
    /// finish events alternate, beginning from false.
    /// </summary>
    private void ToggleAnimate()
    {
        shouldAnimate = !shouldAnimate;
    }

    void Start()
    {
        // A missing surface only logs a warning, and Update null-checks each one.
        if (elevators == null)
        {
            Debug.LogWarning(name + ": Airplane missing elevator!");
        }

        if (leftAileron == null)
        {
            Debug.LogWarning(name + ": Airplane missing left aileron!");
        }
        
        if (rightAileron == null)
        {
            Debug.LogWarning(name + ": Airplane missing right aileron!");
        }

        if (rudder == null)
        {
            Debug.LogWarning(name + ": Airplane missing rudder!");
        }
    }

    void Update()
    {
        if (plane._visibleStates.IsControlled)
        {
            var physicsStates = plane._visibleStates.PhysicsStates;

            if (elevators != null)
            {
                // Elevators and rudder take the negated input.
                elevators.Deflection = -physicsStates.ControlInputStates.Pitch;
            }

            if (leftAileron != null)
            {
                // The ailerons take opposite signs of the same roll input, so one rises as the
                // other falls. For example, a roll of 0.5 gives the left aileron -0.5 and the
                // right +0.5.
                leftAileron.Deflection = -physicsStates.ControlInputStates.Roll;
            }

            if (rightAileron != null)
            {
                rightAileron.Deflection = physicsStates.ControlInputStates.Roll;
            }

            if (rudder != null)
            {
                rudder.Deflection = -physicsStates.ControlInputStates.Yaw;
            }
        }
    }
}
