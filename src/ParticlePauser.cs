/*
 * Pauses the listed particle systems when turn playback finishes and resumes them when it starts,
 * subscribing on the event aggregator in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

using CyreNor.Events;

public class ParticlePauser : MonoBehaviour
{
    public List<ParticleSystem> particleSystems;

    private void Awake()
    {
        EventAggregator.Listen(this, EventDef.TurnPlaybackStarted, ToggleParticleSimOn);
        EventAggregator.Listen(this, EventDef.TurnPlaybackFinished, ToggleParticleSimOff);
    }

    void ToggleParticleSimOn()
    {
        foreach(ParticleSystem p in particleSystems)
        {
            // Only paused systems resume, so a stopped system is not started.
            if (p.isPaused)
                p.Play();
        }
    }

    void ToggleParticleSimOff()
    {
        foreach(ParticleSystem p in particleSystems)
        {
            if (p.isPlaying)
            {
                p.Pause();
            }
        }
    }
}
