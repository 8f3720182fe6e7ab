using UnityEngine;

/// <summary>
/// Scrubs a particle effect backwards or forwards while an arrow key is held; the shown time is
/// kept between 0 and startTime, which is also where the effect sits when enabled.
/// </summary>
public class ParticleSystemRewinding : MonoBehaviour
{
    public float startTime = 2.0f;
    public float simulationSpeedScale = 1.0f;

    private ParticleSystem[] particleSystems;
    private float[] simulationTimes;

    private void Initialize()
    {
        // Get all particle systems in the game object and its children
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        // One offset per system, indexed like particleSystems; the shown time is startTime plus
        // this offset.
        simulationTimes = new float[particleSystems.Length];
    }

    private void OnEnable()
    {
        // Initialize the particle systems and necessary variables
        if (particleSystems == null)
        {
            Initialize();
        }

        // Offsets are reset on every enable so that each one starts at startTime again.
        for (int i = 0; i < simulationTimes.Length; i++)
        {
            simulationTimes[i] = 0.0f;
        }

        // Simulate the first particle system up to the start time
        particleSystems[0].Simulate(startTime, true, false);
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            particleSystems[0].Stop(true);
            // Reverse rewind all child particle systems
            for (int i = particleSystems.Length - 1; i >= 0; i--)
            {
                // Adjust the simulation time using the original deltaTime and simulationSpeed
                bool isAutoRandomSeed = particleSystems[i].useAutoRandomSeed;
                // Auto seeding is turned off during the resimulation so the same particles are
                // rebuilt each frame, then restored right after.
                particleSystems[i].useAutoRandomSeed = false;
                particleSystems[i].Play();
                float deltaTime = Time.deltaTime;
                // The offset can keep shrinking past the clamp, so holding left for long builds up
                // time that must be played forward again before the effect moves.
                simulationTimes[i] -= deltaTime * particleSystems[i].main.simulationSpeed * simulationSpeedScale;

                // Update the time of the particle system
                float simulationTime = startTime + simulationTimes[i];
                // Clamped to the range from 0 to startTime, so the effect is never simulated past
                // its starting time. With startTime 2 and an offset of -0.5 it shows 1.5 seconds.
                simulationTime = Mathf.Clamp(simulationTime, 0, startTime);

                particleSystems[i].Simulate(simulationTime, false, false);
                particleSystems[i].useAutoRandomSeed = isAutoRandomSeed;

                // Because of the clamp above, this branch never runs.
                if (simulationTime < 0)
                {
                    particleSystems[i].Play();
                    particleSystems[i].Stop(false);
                }
            }
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            particleSystems[0].Stop(true);
            // Play back particle systems with gain in time
            for (int i = particleSystems.Length - 1; i >= 0; i--)
            {
                // Adjust the simulation time using the original deltaTime and simulationSpeed
                bool isAutoRandomSeed = particleSystems[i].useAutoRandomSeed;
                particleSystems[i].useAutoRandomSeed = false;
                particleSystems[i].Play();
                float deltaTime = Time.deltaTime;
                simulationTimes[i] += deltaTime * particleSystems[i].main.simulationSpeed * simulationSpeedScale;

                // Update the time of the particle system
                float simulationTime = startTime + simulationTimes[i];
                simulationTime = Mathf.Clamp(simulationTime, 0, startTime);

                particleSystems[i].Simulate(simulationTime, false, false);
                particleSystems[i].useAutoRandomSeed = isAutoRandomSeed;

                // Because of the clamp above, this branch never runs.
                if (simulationTime > startTime)
                {
                    particleSystems[i].Play();
                    particleSystems[i].Stop(false);
                }
            }
        }
    }
}
