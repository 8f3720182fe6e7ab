// Stand-in for Unity's ParticleSystem: keeps play state, time and main-module settings; emits and
// simulates no particles, so particle and collision queries find none.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ParticleCollisionEvent { }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public float startSize;
            /// <summary>
            /// The system argument is ignored and the start size is returned unchanged. Unity's
            /// GetCurrentSize applies the system's size-over-lifetime modules.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => startSize;
        }

        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) => _ps = ps;
            public bool playOnAwake { get => _ps._playOnAwake; set => _ps._playOnAwake = value; }
            public float simulationSpeed { get => _ps._simulationSpeed; set => _ps._simulationSpeed = value; }
            public float startSizeMultiplier { get => _ps._startSizeMultiplier; set => _ps._startSizeMultiplier = value; }
            public float startSpeedMultiplier { get => _ps._startSpeedMultiplier; set => _ps._startSpeedMultiplier = value; }
            public float startLifetimeMultiplier { get => _ps._startLifetimeMultiplier; set => _ps._startLifetimeMultiplier = value; }
        }

        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private float _simulationSpeed = 1f, _startSizeMultiplier = 1f, _startSpeedMultiplier = 1f, _startLifetimeMultiplier = 1f;
        public bool useAutoRandomSeed = true;
        public float time;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public MainModule main => new MainModule(this);

        private IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.isPlaying = true;
                ps.isPaused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.isPaused = true;
                ps.isPlaying = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.isPlaying = ps.isPaused = false;
                ps.time = 0f;
            }
        }

        /// <summary>
        /// Unity removes all live particles; this body is empty.
        /// </summary>
        public void Clear(bool withChildren = true) { }

        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.time = restart ? t : ps.time + t;
                ps.isPaused = true;
                ps.isPlaying = false;
            }
        }

        public int GetParticles(Particle[] particles, int size) => 0;
    }
}
