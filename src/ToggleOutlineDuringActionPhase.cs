/*
 * Turns the OutlineEffect on this object off when turn playback starts and back on when it
 * finishes, using event listeners registered in Start. Start replaces any inspector-assigned
 * outlineEffect with the component found on this object.
 */
using UnityEngine;
using CyreNor.Events;
using cakeslice;

public class ToggleOutlineDuringActionPhase : MonoBehaviour
{
    public OutlineEffect outlineEffect;

    // Start is called before the first frame update
    void Start()
    {
        outlineEffect = GetComponent<OutlineEffect>();
        EventAggregator.Listen(this, EventDef.TurnPlaybackStarted, ToggleOutlineOff);
        EventAggregator.Listen(this, EventDef.TurnPlaybackFinished, ToggleOutlineOn);
    }

    void ToggleOutlineOff()
    {
        outlineEffect.enabled = false;
    }

    void ToggleOutlineOn()
    {
        outlineEffect.enabled = true;
    }
}
