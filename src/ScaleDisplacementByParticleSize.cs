/*
 * Scales the foam ring each frame to the current size of the system's first particle, times the
 * multiplier.
 */
using UnityEngine;

public class ScaleDisplacementByParticleSize : MonoBehaviour
{
    public ParticleSystem particleSystem;
    public GameObject foamRing;
    public float multiplier = 1.0f;


    /// <summary>
    /// Only one particle is read, so the buffer is allocated once and reused.
    /// </summary>
    private const int MaxParticles = 1;
    ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[MaxParticles];

    private void Update()
    {
        particleSystem.GetParticles(_particles, MaxParticles);
        float t = _particles[0].GetCurrentSize(particleSystem);
        foamRing.transform.localScale = new Vector3(t, t, t) * multiplier;
    }
}
