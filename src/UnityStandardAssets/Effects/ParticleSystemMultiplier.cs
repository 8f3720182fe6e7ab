using UnityEngine;

namespace UnityStandardAssets.Effects
{
    public class ParticleSystemMultiplier : MonoBehaviour
    {
        // the main function of this script is to multiply the 
        // size, speed & lifetime of a particle system by a given value
        public float multiplier = 1;
        // Use this for initialization
        void Start()
        {
            // multiply the main values..
            var systems = GetComponentsInChildren<ParticleSystem>();
            foreach (var system in systems)
            {
                var main = system.main;
                main.startSizeMultiplier *= multiplier;
                main.startSpeedMultiplier *= multiplier;
                // Lifetime scales by the halfway point between multiplier and 1. For example, 2
                // gives 1.5 and 0.5 gives 0.75.
                main.startLifetimeMultiplier *= Mathf.Lerp(multiplier, 1, 0.5f);

                // Clearing and replaying restarts each system with the scaled values.
                system.Clear();
                system.Play();
            }
        }
    }

}
