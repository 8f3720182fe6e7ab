/*
 * Runs a singleton simulation for every pooled projectile and tests it against aircraft damage
 * regions. FireProjectile builds an initial state plus spawn details and hands them to the base
 * pool's SpawnNewObject, which uses GenerateDefinition for the ID and lifetime. Each SimulateFrame
 * first integrates drag and gravity for every live projectile and applies the ocean check. It then
 * tests each registered DamageBody against every live bullet, raising the body's BitDamagedEvent
 * for the closest qualifying TalvebexDamageBit. PredictBulletPositions repeats the same
 * integration offline, and EnableFakeBulletViaID stores a re-aimed visual in the definition
 * library.
 */
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Simulates physics and maintains states for all projectiles. Visuals are handled separately via the Live Projectile class - renders at most once per frame of gameplay.
    /// </summary>
    public class ProjectileMaster : PoolingSimulationSystem<LiveProjectile, ProjectileState, ProjectileDefinition, ProjectileSchema, ProjectileSpawnDetails>
    {
        /// <summary>
        /// Read by LiveProjectile.SetupVisuals to decide whether visual bullets are rotated to
        /// match their spread angle.
        /// </summary>
        public static bool RotateVisualsToSpreadVector = true;

        /// <summary>
        /// When set, any alive bit inside a body's outer sphere can be hit regardless of its own
        /// radius. DamageBody also draws its gizmo at the scaled damage radius while this is on.
        /// </summary>
        public bool _ForceDamageOnBigSphereEnter;
        public bool _allowFriendlyFire;

        protected System.Collections.Generic.List<DamageBody> _registeredDamageBodies = new System.Collections.Generic.List<DamageBody>();

        [SerializeField]
        private float _param_OceanImpactFxHeight = 1.0f;
        /// <summary>
        /// Reads _instance directly, so unlike Instance it never creates a master.
        /// </summary>
        public static float OceanImpactFxHeight => _instance._param_OceanImpactFxHeight;

        private static ProjectileMaster _instance;
        public static ProjectileMaster Instance
        {
            get
            {
                // Creates a master on demand only in play mode; in the editor it can return null.
                if (_instance == null && Application.isPlaying)
                {
                    var obj = new GameObject("ProjectileMaster");
                    _instance = obj.AddComponent<ProjectileMaster>();
                }
                return _instance;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // A second master destroys its own GameObject, so only the first one keeps simulating.
            // base.Awake still runs on the duplicate before this check.
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            gameObject.name = "ProjectileMaster";

            ResetStates();
        }
        public override void ResetStates()
        {
            base.ResetStates();

            // Bodies registered before a reset are forgotten and must register again through
            // DamageBody.Start.
            _registeredDamageBodies = new System.Collections.Generic.List<DamageBody>();
        }
        public static void RegisterDamageBody(DamageBody body)
        {
            if (Application.isPlaying)
            {
                // Removing before adding keeps each body in the list only once, even if it
                // registers twice.
                Instance._registeredDamageBodies.Remove(body);
                Instance._registeredDamageBodies.Add(body);
            }
        }

        public override ProjectileDefinition GenerateDefinition(ProjectileSchema schema, ProjectileSpawnDetails spawnDetails)
        {
            ProjectileDefinition def = new ProjectileDefinition();
            def.Schema = schema;
            def.SpawnDetails = spawnDetails;

            //Get New ID
            int id = GetNextID();
            def._ID = id;

            float spawnTime = spawnDetails.InitialState.SimTime;
            // For example, a projectile spawned at sim time 12.0 with a Lifetime of 3 dies once
            // the sim time reaches 15.0.
            float deathTime = spawnTime + schema.Lifetime;

            def.SpawnTime = spawnTime;
            def.DeathTime = deathTime;
            return def;
        }
        public static void FireProjectile(Vector3 position, Vector3 gunVelocity, Quaternion gunRotation, ProjectileSchema schema, Aircraft parentAircraft, System.Collections.Generic.List<ProjectileBuff> buffsToApply)
        {
            //Set Initial State
            float speed = FlightModel.RatioToAirspeed(schema.InitialAirspeedRatio);
            Vector3 normalized = gunRotation.Forward();

            Vector3 spawnVelocity = normalized * speed;

            Vector3 projectileVelocity = (gunVelocity + spawnVelocity);

            // The same fields as LiveProjectile.GetInitialProjectileState; a change to one state
            // layout should be made in both.
            ProjectileState initialState = new ProjectileState
            {
                Alive = true,
                CanDamage = true,
                Position = position,
                Velocity = projectileVelocity,
                Rotation = gunRotation,
                DamageSphereScaleBoost = 0.0f,
                DistanceTraveled = 0,
                RecordedFrame = false,
                SimFrame = SimulationMaster.CurrentSimFrame_Absolute,
                SimTime = SimulationMaster.CurrentSimTime
            };

            ProjectileSpawnDetails spawnDetails = new ProjectileSpawnDetails()
            {
                InitialState = initialState,

                RefPlaneID = parentAircraft.info.AirspaceID,
                RefAirforce = parentAircraft.info.airForce,

                ActiveBuffs = buffsToApply
            };

            Instance.SpawnNewObject(schema, spawnDetails);
        }

        public override void SimulateFrame(float timestep)
        {
            float currentSimTime = SimulationMaster.CurrentSimTime;
            int currentTimeIdx = SimulationMaster.Instance().CurrentTimeIDX;
            
            //Cache Parameters
            float damageSphereScale = GameplayParameters.Damage_ComponentSphereScale;
            float fullScaleDistance = GameplayParameters.Damage_DistanceForMaxSphereScale;

            AnimationCurve sphereScaleVsDist = GameplayParameters.Damage_SphereScaleBuffVsDistance;
            bool useCurveForSphereScale = GameplayParameters.Damage_UseCurveForSphereBuffs;

            //Projectile Sim
            for (int i = 0; i < _liveObjects.Count; i++)
            {
                LiveProjectile myLive = _liveObjects[i];

                if (myLive.SimulationState.Alive)
                {
                    ProjectileState curState = myLive.SimulationState;
                    // Drag acts opposite the velocity, scaled by the airspeed coefficient and the
                    // schema's drag ratio, and one g pulls straight down. For example, with
                    // damping 0.5 and velocity along +z, the acceleration is Gravity·(0, −1,
                    // −0.5).
                    Vector3 veln = -curState.Velocity.normalized;
                    
                    float damping = FlightModel.AirspeedCoefficient(curState.Velocity.magnitude) *
                        myLive.Definition.Schema.DragGsPerSpdRatio;
                    Vector3 normalPlaneGs = Vector3.down;

                    Vector3 normalGs = veln * damping + normalPlaneGs;
                    Vector3 gravity = normalGs * FlightModel.Instance().Gravity;

                    Vector3 velocityOfObject = curState.Velocity;
                    Vector3 deltaVelocity = gravity * timestep;

                    Vector3 newVelocity = velocityOfObject + deltaVelocity;

                    // Position moves by the velocity from before this step, while the new velocity
                    // is stored for the next step.
                    Vector3 deltaPosition = velocityOfObject * timestep;
                    Vector3 newPosition = curState.Position + (deltaPosition);

                    // Turns the stored rotation by the change in flight direction, so the
                    // projectile pitches down as gravity bends its path.
                    Quaternion newRot = Quaternion.FromToRotation(curState.Velocity, newVelocity);
                    Quaternion adjustRot = curState.Rotation * newRot;

                    ProjectileState nextState = new ProjectileState();

                    float distTraveled = curState.DistanceTraveled + deltaPosition.magnitude;

                    // Lifetime expiry is applied here, so a projectile past its DeathTime still
                    // gets one last recorded state with Alive set to false.
                    nextState.Alive = currentSimTime < myLive.Definition.DeathTime;
                    nextState.CanDamage = curState.CanDamage;
                    nextState.Position = newPosition;
                    nextState.Velocity = newVelocity;
                    nextState.Rotation = adjustRot;
                    nextState.RecordedFrame = true;
                    nextState.SimFrame = currentTimeIdx;
                    nextState.SimTime = currentSimTime;
                    nextState.DistanceTraveled = distTraveled;


                    float sphereScaleBuff = 0.0f;
                    if (useCurveForSphereScale)
                    {
                        sphereScaleBuff = sphereScaleVsDist.Evaluate(distTraveled) * damageSphereScale;
                    }
                    else
                        sphereScaleBuff = (damageSphereScale - 1f) * Mathf.Clamp(distTraveled / fullScaleDistance, 0.0f, 1.0f);

                    nextState.DamageSphereScaleBoost = sphereScaleBuff;

                    myLive.SetSimulationState(nextState);

                    //check ocean impact
                    if (nextState.Position.y < 0.0f)
                    {
                        // Falling below y 0 spawns a splash and kills the projectile, so it is
                        // skipped in the hit tests below.
                        myLive.TriggerWaterImpact();
                    }
                }
            }


            for (int i = _registeredDamageBodies.Count - 1; i > -1; i--)
            {
                DamageBody body = _registeredDamageBodies[i];

                if (body.Alive)
                {
                    int planeID = body._parentAircraftID;

                    Aircraft aircraft = Airspace.GetPlaneByID(planeID);

                    // A body whose parent ID Airspace cannot resolve is skipped, and this is
                    // logged every frame it happens.
                    if(aircraft == null)
                    {
                        Debug.Log("ProjectileMaster :: Airspace returned null plane for id: " + planeID.ToString());
                        continue;
                    }

                    AirForceType bodyTeam = aircraft.info.airForce;

                    Vector3 bodyWorldPos = body.transform.position;
                    // The outer sphere uses only the global component scale; a bullet's own
                    // distance boost applies only to the per-bit radii below.
                    float bodyRadius = body._size * damageSphereScale;

                    //Loops through each live bullet 
                    for (int b = _liveObjects.Count - 1; b > -1; b--)
                    {
                        LiveProjectile myBullet = _liveObjects[b];
                        
                        float bulletDamageSphereBoost = 1.0f + myBullet.SimulationState.DamageSphereScaleBoost;

                        var bulletFiredFromSameTeam = myBullet.Definition.AirforceFiredMe == bodyTeam;
                        var willDamage = _instance._allowFriendlyFire || !bulletFiredFromSameTeam;

                        // A bullet never hits a body of the aircraft that fired it, even with
                        // friendly fire allowed. With friendly fire off, bullets from the body's
                        // own air force are also ignored.
                        bool bulletCheckToDamage = myBullet.SimulationState.Alive && myBullet.SimulationState.CanDamage &&
                            !(myBullet.Definition.AircraftID == planeID) && willDamage;

                        if (bulletCheckToDamage)
                        {
                            Vector3 bulletLocation = myBullet.SimulationState.Position;
                            float dist = (bodyWorldPos - bulletLocation).magnitude;

                            //test outer sphere
                            if (dist < bodyRadius)
                            {
                                aircraft.MarkUnderFire();

                                // Bullet and bit positions are compared in the body's local space,
                                // using the localPosition values cached in DamageBody.Start.
                                Vector3 localBulletPosition = body.transform.InverseTransformPoint(bulletLocation);

                                var bitLocations = body._BitLocations_local;
                                var damageBits = body._DamageBits;

                                int closestBitIndex = -1;
                                // A large sentinel, so the first alive bit that qualifies always
                                // counts as closer.
                                float closestDist = 1000000f;

                                //Loop through all my Damage Bits to find the closest bit to bullet
                                for (int db = body._BitLocations_local.Count - 1; db > -1; db--)
                                {
                                    TalvebexDamageBit bit = damageBits[db];

                                    if (bit.Alive)
                                    {
                                        float d = (bitLocations[db] - localBulletPosition).magnitude;

                                        bool dClosest = d < closestDist;
                                        // A bit is reachable within its own radius times the
                                        // bullet's boost; for example, a radius of 1 with a boost
                                        // of 2 reaches 2 units.
                                        bool dSmall = d <= bit._distanceToDamage * bulletDamageSphereBoost;

                                        if (dClosest && (_ForceDamageOnBigSphereEnter || dSmall))
                                        {
                                            //Deal Damage
                                            closestBitIndex = db;
                                            closestDist = d;
                                        }
                                    }
                                } //end of loop through damage bits

                                //Hit any Bits with this Component?
                                if (closestBitIndex > -1)
                                {
                                    // Only one bit per body is damaged per bullet per frame. The
                                    // base damage goes in DamagePoints, and the buff totals are
                                    // passed along for the receiver to apply.
                                    ProjectileDamageValues bulletDamagePoints = myBullet.GetAllDamageValues();

                                    TalvebexDamageBit bit = damageBits[closestBitIndex];

                                    DamageInfo info = new DamageInfo()
                                    {
                                        PartType = bit.PartType,
                                        DamagePoints = bulletDamagePoints.BaseDamage,
                                        SimTime = currentSimTime,
                                        AttackingPlaneID = myBullet.Definition.AircraftID,
                                        HurtPlaneID = planeID,
                                        ProjectileID = myBullet.Definition.ID,
                                        BaseDamageMultiplier = bulletDamagePoints.BuffMultiplier,
                                        CriticalDamageMultiplier = bulletDamagePoints.CriticalMultiplier,

                                        EventType = DamageEventType.Bullet
                                    };

                                    body.BitDamagedEvent?.Invoke(info);

                                    if (!bit.AllowPenetration)
                                    {
                                        // A non-penetrating bit clears the bullet's CanDamage
                                        // flag, so later bodies fail the check above. A bullet
                                        // that penetrates stays able to hit the same body again on
                                        // the next frame.
                                        myBullet.ExhaustMyDamage();
                                    }
                                }
                            }
                        }
                    }//end of loop through bullets
                }//end of if alive
            }//end of loop through damage bodies
        }//end of sim frame

        /// <summary>
        /// Repeats SimulateFrame's integration using the physics timestep, ignoring lifetime, the
        /// ocean and hits. Entry i holds the position after i+1 steps, so the starting position is
        /// not included, and a frameCount of 0 returns an empty array.
        /// </summary>
        public static Vector3[] PredictBulletPositions(ProjectileState initialState_0, ProjectileSchema schema, int frameCount)
        {
            Vector3[] o = new Vector3[frameCount];

            ProjectileState curState = initialState_0;
            float timestep = FlightModel.Instance().PhysicsTimestep;
            float gravForce = FlightModel.Instance().Gravity;
            ProjectileState nextState = new ProjectileState();

            for (int i = 0; i < frameCount; i++)
            {
                float currentSimTime = curState.SimTime + timestep;
                int currentTimeIdx = curState.SimFrame + 1;

                Vector3 veln = -curState.Velocity.normalized;

                float damping = FlightModel.AirspeedCoefficient(curState.Velocity.magnitude) *
                    schema.DragGsPerSpdRatio;
                Vector3 normalPlaneGs = Vector3.down;

                Vector3 normalGs = veln * damping + normalPlaneGs;
                // The timestep is already folded in here, so deltaVelocity below is used without
                // multiplying it again.
                Vector3 gravity = normalGs * gravForce * timestep;

                Vector3 velocityOfObject = curState.Velocity;
                Vector3 deltaVelocity = gravity;

                Vector3 newVelocity = velocityOfObject + deltaVelocity;

                Vector3 deltaPosition = velocityOfObject * timestep;
                Vector3 newPosition = curState.Position + (deltaPosition);

                Quaternion newRot = Quaternion.FromToRotation(curState.Velocity, newVelocity);
                Quaternion adjustRot = curState.Rotation * newRot; ;


                float distTraveled = curState.DistanceTraveled + deltaPosition.magnitude;
                nextState.Alive = true;
                nextState.CanDamage = curState.CanDamage;
                nextState.Position = newPosition;
                nextState.Velocity = newVelocity;
                nextState.Rotation = adjustRot;
                nextState.RecordedFrame = true;
                nextState.SimFrame = currentTimeIdx;
                nextState.SimTime = currentSimTime;
                nextState.DistanceTraveled = distTraveled;

                o[i] = nextState.Position;

                curState = nextState;
            }
            return o;
        }
        public static void SetToLiveStates()
        {
            int idx = SimulationMaster.Instance().CurrentTimeIDX;
            if (idx > 0)
            {
                foreach (var o in _instance._liveObjects)
                {
                    ProjectileState state = _instance._stateLibrary[o.Definition.ID][idx];
                }
            }
        }

        /// <summary>
        /// Only the first live projectile with this ID that is not yet showing a fake bullet is
        /// changed. The updated definition struct is copied into the definition library so later
        /// reads of that ID see the fake bullet options.
        /// </summary>
        public static void EnableFakeBulletViaID(int bulletID, Vector3 worldPosition)
        {
            var live = _instance._liveObjects;

            for (int live_i = 0; live_i < live.Count; live_i++)
            {
                var shell = live[live_i];

                if (shell.Definition.ID == bulletID && !shell.Definition.FakeBulletOptions.renderMe)
                {
                    shell.AlignVisualBulletToHit(worldPosition);
                    _instance._definitionLibrary[bulletID] = shell.Definition;

                    return;
                }
            }
        }
    }//end of class
}//end of namespace
