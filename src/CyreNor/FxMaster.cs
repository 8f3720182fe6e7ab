/*
 * Runs short-lived particle effects as a singleton pooling simulation. On Start and on every
 * ResetStates, it fills the dormant pool with each library effect's PreloadCount instances.
 * SpawnFxLive builds a starting state and a death frame from a schema and hands them to the pool's
 * SpawnNewObject. SimulateFrame then moves each live effect by averaged, damped velocity. It marks
 * an effect dead once the current frame reaches its death frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class FxMaster : PoolingSimulationSystem<ScrambleFx, FxState, ScrambleFxDefinition, ScrambleFxSchema, ScrambleFxSpawnDetails>
    {
        private static FxMaster _instance;

        public static FxMaster Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject fxMasterObject = new GameObject("FxMaster");
                    _instance = fxMasterObject.AddComponent<FxMaster>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns before base.Awake, so a duplicate master does no base setup before it is
        /// destroyed.
        /// </summary>
        protected override void Awake()
        {
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            base.Awake();
        }

        private void Start()
        {
            PrespawnAllEffects();
        }

        /// <summary>
        /// The base reset runs first and the pool is then refilled with dormant effects.
        /// </summary>
        public override void ResetStates()
        {
            base.ResetStates();
            PrespawnAllEffects();
        }

        private void PrespawnAllEffects()
        {
            // Without a prefab library nothing is prespawned.
            if (PrefabLibrary.Instance() != null)
            {
                PrespawnEffect(PrefabLibrary.BulletHit());
                PrespawnEffect(PrefabLibrary.BulletSeaImpact());
                PrespawnEffect(PrefabLibrary.ComponentFailedWithoutImpact());
                PrespawnEffect(PrefabLibrary.ComponentHurt());
                PrespawnEffect(PrefabLibrary.EscapeGraphic());
                PrespawnEffect(PrefabLibrary.FireballExplosion());
                PrespawnEffect(PrefabLibrary.MetalCloud());
                PrespawnEffect(PrefabLibrary.SmallImpact());
                PrespawnEffect(PrefabLibrary.WaterImpact());
            }
        }

        private void PrespawnEffect(ScrambleFxSchema schema)
        {
            // PreloadCount is limited to 0 to 128 in the inspector.
            int prespawnCount = schema.PreloadCount;
            Debug.Log("FXMaster :: Prespawning " + prespawnCount.ToString() + " prefabs for schema: " + schema.name);
            for (int i = 0; i < prespawnCount; i++)
            {
                // make sim object
                GameObject prefabInstance = Instantiate(schema.GetVisualPrefab(), transform);
                // The prefab gets a ScrambleFx added at runtime.
                ScrambleFx scrambleFx = prefabInstance.AddComponent<ScrambleFx>();

                // make state
                FxState prespawnState = new FxState()
                {
                    Position = Vector3.zero,
                    Velocity = Vector3.zero,
                    Rotation = Quaternion.identity,
                    IsAlive = false,
                    ParticleTime = 0f,
                    RecordedFrame = false
                };

                // update the actual object
                ScrambleFxSpawnDetails details = new ScrambleFxSpawnDetails()
                {
                    FirstFrame = -2,
                    DeathFrame = -1,
                    InitialState = prespawnState
                };

                // Each prespawned instance uses up one pool ID.
                ScrambleFxDefinition definition = GenerateDefinition(schema, details);

                // assign those. it should not be using the spawn object method here, because the object is not spawning in any meaningful way
                scrambleFx.InitializeLive(definition);
                // InitializeLive flags the effect as spawned and gives it a not-alive state.
                // Deactivating it and adding it straight to the dormant list keeps it out of the
                // live list until SpawnNewObject reuses it.
                scrambleFx.gameObject.SetActive(false);

                _dormantObjects.Add(scrambleFx);
            }
        }

        public override void SimulateFrame(float timestep)
        {
            float currentTime = SimulationMaster.CurrentSimTime;
            int currentFrame = SimulationMaster.Instance().CurrentTimeIDX;
            List<ScrambleFx> scrambleFxs = _liveObjects;
            for (int i = 0; i < scrambleFxs.Count; i++)
            {
                ScrambleFx scrambleFx = scrambleFxs[i];

                if (scrambleFx.SimulationState.IsAlive)
                {
                    // On the first frame after spawning, only the flag is cleared, so the initial
                    // state is shown for one frame before any movement.
                    if (scrambleFx.SpawnedThisFrame)
                    {
                        scrambleFx.SpawnedThisFrame = false;
                    }
                    else
                    {
                        FxState currentState = scrambleFx.SimulationState;

                        // half-step velocity change
                        float simulatedParticleTime = currentState.ParticleTime + timestep;

                        // Velocity is multiplied by VelocityRatio every frame: 10, 7, 4.9 and so
                        // on with a ratio of 0.7.
                        Vector3 resistedVelocity = currentState.Velocity * scrambleFx.Schema.VelocityRatio;
                        // The step uses the mean of the old and damped velocity. With velocity 10,
                        // ratio 0.7 and a timestep of 0.02, the step is 8.5 × 0.02 = 0.17.
                        Vector3 simulatedVelocity = ((currentState.Velocity + resistedVelocity) / 2f) * timestep;

                        Vector3 simulatedPosition = currentState.Position + simulatedVelocity;

                        // Goes false once the current frame reaches DeathFrame. That state is
                        // still applied, which hides the effect.
                        bool shouldSimulate = currentFrame < scrambleFx.DeathFrame;

                        FxState nextState = new FxState()
                        {
                            IsAlive = shouldSimulate,
                            Position = simulatedPosition,
                            Velocity = resistedVelocity,
                            ParticleTime = simulatedParticleTime,
                            RecordedFrame = true,
                            Rotation = currentState.Rotation
                        };

                        scrambleFx.SetSimulationState(nextState);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a live effect through the pool. The incoming velocity is damped once by the
        /// schema ratio before the first frame.
        /// </summary>
        public static ScrambleFx SpawnFxLive(ScrambleFxSchema schema, Vector3 position, Vector3 velocity, Quaternion rotation)
        {
            Vector3 initialVelocity = velocity * schema.VelocityRatio;

            FxState prespawnState = new FxState()
            {
                Position = position,
                Velocity = initialVelocity,
                Rotation = rotation,
                IsAlive = true,
                ParticleTime = 0f,
                RecordedFrame = false
            };

            int thisFrame = SimulationMaster.CurrentSimFrame_Absolute;
            // Lifetime becomes a frame count. For example, spawning at frame 1000 with 50 lifetime
            // frames gives death frame 1050.
            int lifetimeFrames = FlightModel.PhysicsFramesForTime(schema.Lifetime);
            int deathFrame = thisFrame + lifetimeFrames;

            // create the definition for the new fx, call the spawn in pool system
            ScrambleFxSpawnDetails details = new ScrambleFxSpawnDetails()
            {
                FirstFrame = thisFrame,
                DeathFrame = deathFrame,
                InitialState = prespawnState
            };

            return Instance.SpawnNewObject(schema, details);
        }

        public override ScrambleFxDefinition GenerateDefinition(ScrambleFxSchema schema, ScrambleFxSpawnDetails spawnDetails)
        {
            ScrambleFxDefinition generatedObject = new ScrambleFxDefinition()
            {
                Schema = schema,
                SpawnDetails = spawnDetails
            };

            int newID = GetNextID();
            generatedObject._ID = newID;
            return generatedObject;
        }
    }
}
