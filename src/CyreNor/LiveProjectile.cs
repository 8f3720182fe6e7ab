/*
 * Holds one pooled projectile's definition, its simulation and visible states, and the cluster of
 * visual bullets drawn for it. ProjectileMaster advances the simulation state each frame and reads
 * it for hits, damage falloff and buffs. UpdateVisuals places each active visual bullet at its
 * base offset plus DistanceTraveled times its spread ratios. SetupVisuals must run before
 * UpdateVisuals, because it builds the paired _visualProjectiles and _visualDefinitions lists. A
 * "fake" bullet is one hidden visual that AlignVisualBulletToHit re-aims so it arrives at a real
 * hit point; its choice is stored in the definition so SetupVisuals can rebuild it later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// What is flitting around in the air as a projectile at runtime. Can have a mesh, particles fx, and or sfx. Can move itself along its velocity.
    /// </summary>
    public class LiveProjectile : PoolingObject<ProjectileDefinition, ProjectileState, ProjectileSchema>
    {
        /// <summary>
        /// Found with GetComponentInChildren the first time SetupVisuals runs, if it has not been
        /// assigned.
        /// </summary>
        public BulletCluster _visualCluster;
        /// <summary>
        /// Kept index-for-index with _visualDefinitions: entry i of one list is driven by entry i
        /// of the other.
        /// </summary>
        public List<Transform> _visualProjectiles { get; protected set; }
        public List<ProjectileVisualDefinition> _visualDefinitions { get; protected set; }
        
        /// <summary>
        /// Summed by GetAllDamageValues. DamagePercent and CriticalDamagePercent buffs are added
        /// into separate totals; other types are ignored.
        /// </summary>
        private List<ProjectileBuff> _buffs = new List<ProjectileBuff>();

        private void OnDrawGizmos() => DrawMeForDebug();
        public void DrawMeForDebug()
        {
            // Black marks a bullet that can still deal damage, red one that has been exhausted.
            // Only drawn for alive states and only from the main camera.
            if (_visibleState.Alive && (Camera.current == Camera.main))
            {
                Color dColor = Color.black;

                if (!_visibleState.CanDamage)
                    dColor = Color.red;

                Gizmos.color = dColor;
                Gizmos.DrawSphere(_visibleState.Position, 0.5f);
            }
        }

        private void Awake()
        {
            _visualProjectiles = new List<Transform>();
            _visualDefinitions = new List<ProjectileVisualDefinition>();
        }
        public override bool IsAliveInSimStates() => _simulationState.Alive;
        /// <summary>
        /// Restores each tracked visual to its spawn offset and zero rotation. SetupVisuals calls
        /// it first, so visuals left over from a previous pooled use do not keep their spread
        /// positions.
        /// </summary>
        public void ResetVisualsToZeroPosition()
        {
            if(_visualProjectiles != null)
            {
                for (int i = 0; i < _visualProjectiles.Count; i++)
                {
                    ProjectileVisualDefinition spreadDef = _visualDefinitions[i];
                    Transform visual = _visualProjectiles[i];

                    visual.localPosition = spreadDef.BaseOffset;
                    visual.localRotation = Quaternion.identity;
                }
            }
        }
        /// <summary>
        /// Replaces the buff list with the spawn details' buffs before building the visuals, so no
        /// buffs carry over from a previous pooled use.
        /// </summary>
        public override void SetDefinition(ProjectileDefinition definition)
        {
            _definition = definition;
            _ID = definition.ID;
            _buffs.Clear();
            _buffs.AddRange(definition.SpawnDetails.ActiveBuffs);

            SetupVisuals();
        }
        protected void SetupVisuals()
        {
            if (_visualCluster == null)
                _visualCluster = GetComponentInChildren<BulletCluster>();

            // Must run while the lists from the previous use still exist, because the fresh lists
            // built next are empty.
            ResetVisualsToZeroPosition();
            _visualProjectiles = new List<Transform>();
            var visualList = _visualCluster.IndividualBullets;
            _visualDefinitions = new List<ProjectileVisualDefinition>(_visualProjectiles.Count);

            float hAngle = _visualCluster.Schema.HorizontalSpreadAngle_deg;
            float vAngle = _visualCluster.Schema.VerticalSpreadAngle_deg;
            float spawnRatio = _visualCluster.Schema.VisualSpawnRatio;

            bool rotateVisuals = ProjectileMaster.RotateVisualsToSpreadVector;

            for (int i = 0; i < visualList.Count; i++)
            {
                var visual = visualList[i];

                // This check comes before the random roll, so a recorded fake bullet is always
                // shown and keeps its stored spread instead of getting a new random one.
                if (_definition.FakeBulletOptions.renderMe && _definition.FakeBulletOptions.clusterBulletIdx == i)
                {
                    ProjectileVisualDefinition def = _definition.FakeBulletOptions.visualDef;
                    _visualProjectiles.Add(visual);
                    _visualDefinitions.Add(def);
                    visual.gameObject.SetActive(true);

                    // UpdateVisuals and TriggerWaterImpact use this index to single out the fake
                    // visual.
                    fakeBulletVisIndex = _visualDefinitions.Count - 1; //store the index so it can be moved to the proper target location

                    if (rotateVisuals)
                    {
                        // Atan turns the stored ratio back into the angle that Tan produced below.
                        // For example, a 5° spread gives a ratio of about 0.0875, so after 100
                        // units of travel the visual has drifted about 8.75 units sideways.
                        float hAng = Mathf.Atan(def.HorizontalSpreadRatio) * Mathf.Rad2Deg;
                        float vAng = Mathf.Atan(def.VerticalSpreadRatio) * Mathf.Rad2Deg;
                        AlignTransformToSpreadAngle(visual, hAng, vAng);
                    }
                    continue;
                }

                // Each cluster bullet is shown independently with probability spawnRatio. With a
                // ratio of 0.3, about three in ten visuals are active.
                if (Random.Range(0.0f, 1.0f) < spawnRatio)
                { 
                    float hSpread_angle = Random.Range(-hAngle, hAngle);
                    float vSpread_angle = Random.Range(-vAngle, vAngle);

                    if(rotateVisuals)
                        AlignTransformToSpreadAngle(visual, hSpread_angle, vSpread_angle);

                    ProjectileVisualDefinition projDef = new ProjectileVisualDefinition
                    {
                        BaseOffset = visual.localPosition,
                        HorizontalSpreadRatio = Mathf.Tan(hSpread_angle * Mathf.Deg2Rad),
                        VerticalSpreadRatio = Mathf.Tan(vSpread_angle * Mathf.Deg2Rad)
                    };
                    
                    _visualProjectiles.Add(visual);
                    _visualDefinitions.Add(projDef);
                    visual.gameObject.SetActive(true);
                }
                else 
                    visualList[i].gameObject.SetActive(false);
            }
        }

        public override void InitializeLive(ProjectileDefinition definitionToSet)
        {
            SetDefinition(definitionToSet);
            SetSimulationState(definitionToSet.SpawnDetails.InitialState);

            _stateHistory = new ProjectileState[0];
        }
        /// <summary>
        /// Sets up a projectile from explicit gun data rather than from spawn details. The caller's
        /// buff list becomes this projectile's buff list, so AddBuff and RemoveBuff change that
        /// same list.
        /// </summary>
        public void InitializeMe(ProjectileDefinition definition, Vector3 position, Vector3 gunVelocity, Quaternion rotation, List<ProjectileBuff> buffs)
        {
            _definition = definition;
            SetupVisuals();

            _buffs.Clear();
            _buffs = buffs;
            ProjectileState state = GetInitialProjectileState(definition.Schema, position, gunVelocity, rotation);
            _stateHistory = new ProjectileState[0];
            SetSimulationState(state);
        }

        public static ProjectileState GetInitialProjectileState(ProjectileSchema schema, Vector3 position, Vector3 gunVelocity,
            Quaternion gunOrientation)
        {
            // The rotated forward vector is already unit length; the result is the gun's velocity
            // plus the muzzle speed along its forward axis.
            Vector3 normalized = (gunOrientation * Vector3.forward);
            Vector3 spawnVelocity = normalized.normalized * FlightModel.RatioToAirspeed(schema.InitialAirspeedRatio);

            Vector3 projectileVelocity = gunVelocity + spawnVelocity;

            return new ProjectileState()
            {
                Alive = true,
                CanDamage = true,
                Position = position,
                Velocity = projectileVelocity,
                Rotation = gunOrientation,
                DamageSphereScaleBoost = 0.0f,
                DistanceTraveled = 0,
                RecordedFrame = false,
                SimFrame = SimulationMaster.CurrentSimFrame_Absolute,
                SimTime = SimulationMaster.CurrentSimTime
            };
        }
        
        public void SetStateHistory(ProjectileState[] history) => _stateHistory = history;
        /// <summary>
        /// Requires a non-empty history set through SetStateHistory; both initializers leave an
        /// empty array, whose last index would be -1.
        /// </summary>
        public void AlignToFinalState()
        {
            ProjectileState finalState = _stateHistory[_stateHistory.Length - 1];
            SetVisibleState(finalState);
            UpdateVisuals();
        }
        public void AlignToSimState()
        {
            SetVisibleState(_simulationState);
            UpdateVisuals();
        }
        public override void UpdateVisuals()
        {
            transform.position = _visibleState.Position;
            transform.rotation = _visibleState.Rotation;
            // A dead visible state hides the whole object, so the per-bullet loop below only runs
            // while it is shown.
            gameObject.SetActive(_visibleState.Alive);


            if (_visibleState.Alive)
            {
                int fakebulletidx = fakeBulletVisIndex;
                bool bulletAlive = _visibleState.CanDamage;

                for (int i = 0; i < _visualProjectiles.Count; i++)
                {
                    // When fakeBulletVisIndex is -1 no index matches, and every tracked visual is
                    // forced active.
                    bool isFake = (i == fakebulletidx);
                    ProjectileVisualDefinition spreadDef = _visualDefinitions[i];
                    Transform visual = _visualProjectiles[i];

                    Vector3 travelRatios = new Vector3(spreadDef.HorizontalSpreadRatio, spreadDef.VerticalSpreadRatio, 0);

                    // Only x and y grow with distance; z stays at the base offset because the
                    // object's own transform already carries the forward motion.
                    Vector3 localOffset = spreadDef.BaseOffset + (_visibleState.DistanceTraveled * travelRatios);
                    visual.localPosition = localOffset; //set the visual positions of each bullet base off the spread behaviors.

                    bool setActiveTo = true;

                    if (isFake)
                        setActiveTo = bulletAlive; //if the fake bullet hit something, turn off the visual

                    //change active state if needed
                    if (visual.gameObject.activeSelf != setActiveTo)
                        visual.gameObject.SetActive(setActiveTo);
                }
            }
        }

        /// <summary>
        /// Picks a hidden cluster bullet and computes a base offset and spread ratios that put it
        /// at hitLocation in the projectile's local frame. Returns a default definition, with
        /// renderMe false, when every visual is already active.
        /// </summary>
        public FakeBulletDefinition AlignVisualBulletToHit(Vector3 hitLocation)
        {
            var visualList = _visualCluster.IndividualBullets;

            FakeBulletDefinition myDef = new FakeBulletDefinition();

            //Find all inactive bullets
            List<GameObject> inactiveBullets = new List<GameObject>();
            // Inactive bullets are those SetupVisuals did not pick, so adding one does not disturb
            // a visible trail.
            for(int i = 0; i < visualList.Count; i++)
            {
                if (!visualList[i].gameObject.activeSelf)
                    inactiveBullets.Add(visualList[i].gameObject);
            }

            //Pick random inavtive
            if (inactiveBullets.Count == 0)
                return myDef;
            GameObject visObj = inactiveBullets[Random.Range(0, inactiveBullets.Count)];

            //Reference inactive visual
            for (int bullet = 0; bullet < _visualCluster.IndividualBullets.Count; bullet++)
            {
                if (visualList[bullet].gameObject == visObj)
                {
                    Transform visBullet = visualList[bullet];
                    myDef.renderMe = true;
                    myDef.clusterBulletIdx = bullet;

                    Vector3 spawnPos_local = visBullet.localPosition;

                    Vector3 simPos_world = _simulationState.Position;
                    Vector3 vec_toHit_world = (hitLocation - simPos_world);
                    // Converts the hit point into the projectile's local frame so it can be
                    // compared with the bullet's local spawn offset.
                    Vector3 vec_toHit_local = Quaternion.Inverse(_simulationState.Rotation) * vec_toHit_world;

                    Vector3 travelAmount_local = (vec_toHit_local - spawnPos_local);
                    // Ratios per unit of DistanceTraveled, matching the formula in UpdateVisuals.
                    // At the current distance D, x becomes spawn.x + (hit.x − spawn.x)/D·D =
                    // hit.x, and z becomes spawn.z + distToHit = hit.z, so the visual meets the
                    // hit point.
                    Vector3 travelPerSec_local = travelAmount_local / _simulationState.DistanceTraveled;

                    float distToHit = vec_toHit_local.z - spawnPos_local.z;

                    float spreadRatioX = travelPerSec_local.x;
                    float spreadRatioY = travelPerSec_local.y;

                    
                    ProjectileVisualDefinition visDef = new ProjectileVisualDefinition();
                    visDef.BaseOffset = spawnPos_local + (Vector3.forward * distToHit);
                    visDef.HorizontalSpreadRatio = spreadRatioX;
                    visDef.VerticalSpreadRatio = spreadRatioY;

                    myDef.visualDef = visDef;

                    _visualDefinitions.Add(visDef);
                    _visualProjectiles.Add(visBullet);
                    fakeBulletVisIndex = _visualProjectiles.Count - 1;
                    break;
                }
            }

            //Do Schema adjustments

            ProjectileDefinition mydef = _definition;
            // ProjectileDefinition is a struct, so the changed copy has to be written back into
            // _definition for SetupVisuals to find the fake bullet again.
            mydef.FakeBulletOptions = myDef;
            _definition = mydef;

            return myDef;
        }
        public void AlignTransformToSpreadAngle(Transform transToRotate, float horizontalSpreadAngle, float verticalSpreadAngle)
        {
            // The vertical angle is negated because a positive Unity X rotation tips the forward
            // axis downward. A positive vertical spread therefore tilts the visual up.
            transToRotate.localRotation = Quaternion.Euler(-verticalSpreadAngle, horizontalSpreadAngle, 0);
        }
        public void ExhaustMyDamage()
        {
            // The state is copied, changed and stored through SetSimulationState. ProjectileMaster
            // checks CanDamage before testing hits, so an exhausted bullet can no longer damage
            // anything.
            ProjectileState state = _simulationState;
            state.CanDamage = false;
            SetSimulationState(state);
        }
        public float CurrentDamagePoints()
        {
            float maxDamage = _definition.Schema.Damage;
            // Damage falls linearly to half at the halflife distance and stays there. For example,
            // Damage 10 with a halflife of 500 gives 7.5 at 250 units and 5 at 500 units or more.
            float ratio = Mathf.Clamp(_simulationState.DistanceTraveled / GameplayParameters.Damage_BulletHalflifeDistance, 0.0f, 1.0f);

            return maxDamage * (1 - (0.5f * ratio));
        }
        public void TriggerWaterImpact()
        {
            Vector3 pos = _simulationState.Position;
            pos.y = ProjectileMaster.OceanImpactFxHeight;

            
            // A shown fake bullet splashes where its visual actually is, including its height.
            // Otherwise the splash sits at the ocean effect height below the simulated position.
            if (_visualProjectiles.Count > fakeBulletVisIndex && fakeBulletVisIndex >= 0) {
                pos = _visualProjectiles[fakeBulletVisIndex].position;
            }
            else
            {
                //Add some variance based on bullet ID to fake it yo
                System.Random rand = new System.Random(ID);

                // Seeding with the projectile ID gives the same ±10 unit x/z jitter every time for
                // a given bullet.
                pos.x += (((float)rand.NextDouble() - 0.5f) * 20f);
                pos.z += (((float)rand.NextDouble() - 0.5f) * 20f);
            }
            
            FxMaster.SpawnFxLive(PrefabLibrary.BulletSeaImpact(), pos, Vector3.zero, Quaternion.identity);
            KillMe();
        }
        public void KillMe()
        {
            ProjectileState newState = _simulationState;
            newState.Alive = false;
            SetSimulationState(newState);
        }
        public void AddBuff(ProjectileBuff buffToAdd) => _buffs.Add(buffToAdd);
        public void RemoveBuff(ProjectileBuff buffToRemove) => _buffs.Remove(buffToRemove);

        protected int fakeBulletVisIndex = -1;
        public ProjectileDamageValues GetAllDamageValues()
        {
            // Buff totals start at zero and are returned separately, not applied to the base
            // damage. Two DamagePercent buffs of 0.1 and 0.2 give a BuffMultiplier of 0.3.
            float baseDamage = CurrentDamagePoints();

            float multiplier = 0.0f;
            float critMultipler = 0.0f;

            for (int i = 0; i < _buffs.Count; i++)
            {
                var b = _buffs[i];
                switch (b.Type)
                {
                    case ProjectileBuffType.DamagePercent:
                        multiplier += b.Value;
                        break;

                    case ProjectileBuffType.CriticalDamagePercent:
                        critMultipler += b.Value;
                        break;
                }
            }

            return new ProjectileDamageValues
            {
                BaseDamage = baseDamage,
                BuffMultiplier = multiplier,
                CriticalMultiplier = critMultipler
            };
        }
    }//end of class
}//end of namespace
