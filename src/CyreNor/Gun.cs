/*
 * Simulates a gun mounted on a turret or an aircraft. Start records the gun's offset from its
 * parent, builds the starting ammo state and registers with GunMaster. Each SimulateFrame follows
 * the parent's simulated pose and velocity, reads the trigger, spends rounds at the fire rate and
 * swaps in clips after the reload delay. Each shot launches a projectile carrying buffs from the
 * pilot's active traits. When both parents are set, the turret supplies pose and trigger while the
 * aircraft still supplies velocity. UpdateVisuals drives the animator object and FMOD sound from
 * the visible state, not the simulation state.
 */
using FMODUnity;
using UnityEngine;

namespace CyreNor
{
    public class Gun : SimulationObject<GunState, GunDefinition>
    {
        [Header("Object References")] 
        [SerializeField] private StudioEventEmitter _fmodEmitter;
        
        [SerializeField] private GameObject _gunAnimator;
        
        [SerializeField] private ProjectileSchema _bulletDefinition;
        
        [SerializeField] private Aircraft _parentAircraft;
        [SerializeField] private Turret _parentTurret;
        public ProjectileSchema BulletDefinition => _bulletDefinition;
        
        // Position, Orientation, Velocity of the object cached for async processing.
        private Vector3 _position;
        private Quaternion _orientation;
        private Vector3 _velocity;
        protected override void UpdateVisuals()
        {
            //Set animation for firing bullets.
            ManageVisuals();
            ManageGunSounds();
        }

        /// <summary>
        /// SetActive is called only when the animator's state differs from FiringBullets.
        /// </summary>
        private void ManageVisuals()
        {
            if (_gunAnimator != null && _visibleState.FiringBullets != _gunAnimator.activeSelf)
            {
                _gunAnimator.SetActive(_visibleState.FiringBullets);
            }
        }

        /// <summary>
        /// Play or Stop is called only on a mismatch, so the event is not restarted every frame
        /// while firing.
        /// </summary>
        private void ManageGunSounds()
        {
            bool isPlaying = _visibleState.FiringBullets;
            if (_fmodEmitter != null && _fmodEmitter.IsPlaying() != isPlaying)
            {
                if (isPlaying)
                {
                    _fmodEmitter.Play();
                }
                else
                {
                    _fmodEmitter.Stop();
                }
            }
        }

        /// <summary>
        /// Offsets are stored in the parent's local space. The position uses InverseTransformPoint,
        /// which includes the parent's scale, and the rotation is taken relative to the parent's.
        /// Without a parent, the world pose itself is stored, and CalculateStatesViaParents then
        /// uses it directly.
        /// </summary>
        public void Initialize()
        {
            // Define the local offsets
            var turretPos = transform.position;
            var turretRot = transform.rotation;
            if (_parentTurret != null)
            {
                turretPos = _parentTurret.transform.InverseTransformPoint(transform.position);
                turretRot = Quaternion.Inverse(_parentTurret.transform.rotation) * transform.rotation;
            }
            else if (_parentAircraft)
            {
                turretPos = _parentAircraft.transform.InverseTransformPoint(transform.position);
                turretRot = Quaternion.Inverse(_parentAircraft.transform.rotation) * transform.rotation;
            }
            
            _definition.LocalPositionOffset = turretPos;
            _definition.LocalRotationOffset = turretRot;
            
            var startState = new GunState();
            CalculateStatesViaParents();
            startState.Position = _position;
            startState.Velocity = _velocity;
            startState.Orientation = _orientation;
            
            
            // One clip starts loaded and the rest count as spares, so TotalClips 4 gives a full
            // clip and 3 remaining. TotalClips 0 gives -1 remaining and an empty clip, and such a
            // gun never fires or reloads.
            startState.ClipAmmo = _definition.ClipSize;
            startState.ClipsRemaining = _definition.TotalClips - 1;

            if (startState.ClipsRemaining < 0)
                startState.ClipAmmo = 0;
            
            // Zero times let the gun fire on its first simulated frame.
            startState.NextShotTime = 0;
            startState.NextReloadTime = 0;
            
            SetSimulationState(startState);
        }

        /// <summary>
        /// Initialize runs before registration, so the system never sees the gun without a state.
        /// GunMaster's Awake must already have set its instance.
        /// </summary>
        private void Start()
        {
            Initialize();
            GunMaster.RegisterGun(this);
        }

        /// <summary>
        /// Works from the parents' simulation states rather than their transforms. The world
        /// position is the parent position plus the parent rotation applied to the stored offset. A
        /// turret gives pose only, so a turret gun with no aircraft gets zero velocity.
        /// </summary>
        protected void CalculateStatesViaParents()
        {
            // This tacks on whether the parent is an aircraft and uses its velocity as the base velocity for projectiles.
            var orientation = Quaternion.identity;
            var positionWorld = Vector3.zero;
            var velocityWorld = Vector3.zero;

            var hasParent = false;
            
            if (_parentTurret != null)
            {
                orientation = _parentTurret.SimulationState.Orientation_World;
                positionWorld = _parentTurret.SimulationState.Position_World;
                hasParent = true;
            }
            
            if (_parentAircraft != null)
            {
                if (!hasParent)
                {
                    orientation = _parentAircraft._simStates.PhysicsStates.AerodynamicQuaternion;
                    positionWorld = _parentAircraft._simStates.PhysicsStates.Position;
                }
                velocityWorld = _parentAircraft._simStates.PhysicsStates.Velocity;
                hasParent = true;
            }

            if (hasParent)
            {
                var localPositionRelativeToParent = orientation * _definition.LocalPositionOffset;
                _position = positionWorld + localPositionRelativeToParent;
                _orientation = orientation * _definition.LocalRotationOffset;
                _velocity = velocityWorld;
            }
            else
            {
                _position = _definition.LocalPositionOffset;
                _orientation = _definition.LocalRotationOffset;
                _velocity = Vector3.zero;
            }
        }

        /// <summary>
        /// The timestep argument is not used. Shot and reload gates compare absolute sim time, and
        /// both are judged on the state from before this frame's changes.
        /// </summary>
        public override void SimulateFrame(float timestep)
        {
            //This doesn't use the actual timestep (currently) apart from being informed by the TBM.
            
            var currentTime = SimulationMaster.CurrentSimTime;
            var canShoot = currentTime >= _simulationState.NextShotTime;
            var canReload = currentTime >= _simulationState.NextReloadTime;
            GunState stateEnd = _simulationState;
            CalculateStatesViaParents();
            stateEnd.Position = _position;
            stateEnd.Orientation = _orientation;
            stateEnd.Velocity = _velocity;
            
            var pullTrigger = false;
            
            if (_parentTurret != null)
            {
                pullTrigger = _parentTurret.SimulationState.TriggerPulled;
            }
            else if (_parentAircraft != null)
            {
                pullTrigger = _parentAircraft._simStates.PullingTrigger;
            }

            stateEnd.PullingTrigger = pullTrigger;

            var fireBullet = false;

            // A loaded clip can only fire, and an empty clip can only reload, so a reload frame
            // never also shoots. With both clip and spares empty, nothing changes.
            if (_simulationState.ClipAmmo > 0)
            {
                //Fire Projectile if Pulling trigger.
                if (canShoot && pullTrigger)
                {
                    fireBullet = true;
                    var bulletsRemaining = _simulationState.ClipAmmo - 1;
                    
                    // The delay is in seconds between rounds: 600 RPM gives 60 / 600 = 0.1 s.
                    var bulletDelay = 60f / _definition.FireRate_RPM;
                    var nextShotTime = currentTime + bulletDelay;
                    
                    //Process changes to state.
                    stateEnd.ClipAmmo = bulletsRemaining;
                    stateEnd.NextShotTime = nextShotTime;

                    // Emptying the clip schedules the reload. The clip is swapped on the first
                    // later frame whose time has reached that moment.
                    if (bulletsRemaining < 1)
                    {
                        var nextReloadTime = currentTime + _definition.ReloadTime_s;
                        stateEnd.NextReloadTime = nextReloadTime;
                    }
                }
            }
            else if (_simulationState.ClipsRemaining > 0)
            {
                //Reload if there are clips remaining.
                if (canReload)
                {
                    var newClipsRemaining = _simulationState.ClipsRemaining - 1;
                    var newClipSize = _definition.ClipSize;
                    
                    //Process changes to state.
                    stateEnd.ClipsRemaining = newClipsRemaining;
                    stateEnd.ClipAmmo = newClipSize;
                    // Setting the next shot time to now lets the fresh clip fire on the next
                    // frame.
                    stateEnd.NextShotTime = currentTime;
                }
            }
            
            // State is committed before the projectile is spawned. The shot uses this frame's pose
            // and the parent's velocity.
            SetSimulationState(stateEnd);
            
            if (fireBullet)
            {
                // Lists are created per shot. Without a parent aircraft the trait list stays empty
                // and no buffs apply. Only traits active for the aircraft's sim state contribute,
                // and each damage or critical-damage effect becomes one buff with the same value;
                // other effect types add nothing.
                var buffList = new System.Collections.Generic.List<ProjectileBuff>();
                var traits = new System.Collections.Generic.List<PilotTrait>();
                if(_parentAircraft != null && _parentAircraft._pilot.Traits!=null) traits = _parentAircraft._pilot.Traits;
                for (int traitIndex = 0; traitIndex < traits.Count; traitIndex++)
                {
                    PilotTrait trait = traits[traitIndex];
                    // skip trait entirely if it's not active
                    if(!trait.EvaluateAgainstAircraft_SimStates(_parentAircraft)) continue;
                    for (int effectIndex = 0; effectIndex < trait.Effects.Count; effectIndex++)
                    {
                        TraitEffect effect = trait.Effects[effectIndex];
                        switch (effect.Type)
                        {
                            case TraitEffectType.BulletDamagePercent:
                                ProjectileBuff buff1 = new ProjectileBuff()
                                {
                                    Type = ProjectileBuffType.DamagePercent,
                                    Value = effect.Value
                                };
                                buffList.Add(buff1);
                                break;
                            case TraitEffectType.BulletCriticalDamagePercent:
                                ProjectileBuff buff2 = new ProjectileBuff()
                                {
                                    Type = ProjectileBuffType.CriticalDamagePercent,
                                    Value = effect.Value
                                };
                                buffList.Add(buff2);
                                break;
                            default: continue;
                        }
                    }
                }
                ProjectileMaster.FireProjectile(stateEnd.Position, stateEnd.Velocity, stateEnd.Orientation, _bulletDefinition, _parentAircraft, buffList);
            }
        }

        #region Public and Visual Methods.

        /// <summary>
        /// Read from the visible state: the clip is empty but spare clips remain.
        /// </summary>
        public bool IsReloading => _visibleState.ClipAmmo < 1 && _visibleState.ClipsRemaining > 0;
        
        /// <summary>
        /// Fraction of the current clip left; 15 rounds of a 60-round clip gives 0.25.
        /// </summary>
        public float AmmoPercentage => (float) _visibleState.ClipAmmo / (float) _definition.ClipSize;
        
        public int AmmoRemaining => _visibleState.ClipAmmo;

        #endregion
    }
}
