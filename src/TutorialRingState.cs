/*
 * Sets isActivated and emits RingTriggered with this ring's GameObject when the assigned aircraft
 * collider enters its trigger, then deactivates the ring; re-enabling clears the flag.
 */
using UnityEngine;
using CyreNor.Events;

public class TutorialRingState : MonoBehaviour 
{
    public bool isActivated;
    public Collider AircraftCollider;
    
    void OnEnable() 
    {
        isActivated = false; // Reset state when re-enabled
        Debug.Log("Ring Activated: " + gameObject.name); // Debugging
    }

    void OnTriggerEnter(Collider other) 
    {
        if (other == AircraftCollider) 
        {
            isActivated = true;
            EventAggregator.Emit(EventDef.RingTriggered, gameObject);
            gameObject.SetActive(false); // Deactivate ring after touch
        }
    }
}
