/*
 * Spawn details, per-frame state and definitions for simulated objects other than aircraft: bailed
 * pilots, debris, fluid trails, generic effects, projectiles and one-shot sounds. Most
 * spawn-detail structs pair a reference plane ID, and for some a damage component ID and an offset
 * from the plane, with an initial state value. SimEvent and OneshotSoundDefinition lack
 * [Serializable], so Unity will not store them as fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct BailedPilotAeroDefinition
    {
        /// <summary>
        /// Separate ratios for free fall and under canopy, so one bailed pilot can be given two
        /// different limits.
        /// </summary>
        public float TerminalSpeedRatio_Pilot;
        public float TerminalSpeedRatio_Chute;
    }

    [Serializable]
    public struct BailedPilotSpawnDetails
    {
        public int RefPlaneID;
        public BailedPilotState InitialState;
        public float SpawnTime;
        public float ChuteAnimationStartTime;
    }

    [Serializable]
    public struct DebrisAeroDefinition
    {
        public float DragGsPerSpeedRatio;
        /// <summary>
        /// AnimationCurve is a class, so copying this struct shares all three curves, and editing a
        /// key through one copy changes the others.
        /// </summary>
        public AnimationCurve YawRateVsSpeedRatio;
        public AnimationCurve PitchRateVsSpeedRatio;
        public AnimationCurve RollRateVsSpeedRatio;
        public float RotationTimeConst;
    }

    [Serializable]
    public struct DebrisSpawnDetails
    {
        public int RefPlaneID;
        public DebrisState InitialState;
    }

    [Serializable]
    public struct DebrisState
    {
        /// <summary>
        /// False in a default value, and Rotation then is an all-zero quaternion rather than the
        /// identity, so a new DebrisState needs its rotation set.
        /// </summary>
        public bool IsActive;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Velocity;
        public Vector3 AngularVelocity;
    }

    [Serializable]
    public struct FailureDebrisDefinition
    {
        public DamagePartType PartType;
        public GameObject ObjectToDuplicate;
        public DebrisSchema Schema;
        public ScrambleFxSchema FXtoSpawn;
        public Vector3 LocalPosOffset;
        public Vector3 LocalEulerOffset;
    }

    [Serializable]
    public struct FakeBulletDefinition
    {
        public bool renderMe;
        public int clusterBulletIdx;
        public ProjectileVisualDefinition visualDef;
    }

    [Serializable]
    public struct FluidFxSpawnDetails
    {
        public int RefPlaneID;
        public int RefDamageComponentID;
        public Vector3 PositionOffsetFromPlane;
        public FluidFxState InitialState;
    }

    [Serializable]
    public struct FluidFxState
    {
        public bool Live;
        /// <summary>
        /// Array with a separate count. Copying FluidFxState shares the array, so two copies write
        /// into the same storage while keeping their own PositionLength.
        /// </summary>
        public Vector3[] PositionHistory;
        public int PositionLength;
        public float SimTime;
    }

    [Serializable]
    public struct FxState
    {
        public bool IsAlive;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Velocity;
        public bool RecordedFrame;
        public float ParticleTime;
    }

    public struct OneshotSoundDefinition
    {
        public float StartTimeInSim;
        public int StartFrameInSim;
        public float EndTimeInSim;
        public int EndFrameInSim;
        public Vector3 Position;
        public OneshotSoundSchema Schema;
        /// <summary>
        /// Stored on every definition whatever the sound type, with OneShotSoundType choosing among
        /// Explosion, Impact and Failure.
        /// </summary>
        public float ExplosionIntensity;
        public float ExplosionSize;
    }

    [Serializable]
    public struct OneshotSoundSchema
    {
        public string SoundPath;
        public string BackwardsSoundPath;
        public OneShotSoundType SoundType;
    }

    [Serializable]
    public struct ProjectileBuff
    {
        /// <summary>
        /// Uses ProjectileBuffType, not the BulletDamagePercent entries of TraitEffectType, though
        /// the names are close.
        /// </summary>
        public ProjectileBuffType Type;
        public float Value;
    }

    [Serializable]
    public struct ProjectileDamageValues
    {
        public float BaseDamage;
        public float BuffMultiplier;
        public float CriticalMultiplier;
    }

    [Serializable]
    public struct ProjectileSpawnDetails
    {
        public int RefPlaneID;
        public AirForceType RefAirforce;
        public int RefDamageComponentID;
        public Vector3 PositionOffsetFromPlane;
        public ProjectileState InitialState;
        /// <summary>
        /// Null in a default value and shared between copies of the spawn details.
        /// </summary>
        public List<ProjectileBuff> ActiveBuffs;
    }

    [Serializable]
    public struct ProjectileState
    {
        /// <summary>
        /// Two flags, so a projectile can stay alive while CanDamage is false.
        /// </summary>
        public bool Alive;
        public bool CanDamage;
        /// <summary>
        /// The frame number and the time are kept side by side; nothing here keeps them consistent.
        /// </summary>
        public int SimFrame;
        public float SimTime;
        public Vector3 Position;
        public Vector3 Velocity;
        public Quaternion Rotation;
        public float DistanceTraveled;
        public bool RecordedFrame;
        public float DamageSphereScaleBoost;
    }

    [Serializable]
    public struct ProjectileVisualDefinition
    {
        public Vector3 BaseOffset;
        public float HorizontalSpreadRatio;
        public float VerticalSpreadRatio;
    }

    [Serializable]
    public struct ScrambleFxSpawnDetails
    {
        public int FirstFrame;
        /// <summary>
        /// Lifetime in frames is DeathFrame minus FirstFrame; for example, 120 - 100 = 20 frames.
        /// </summary>
        public int DeathFrame;
        public FxState InitialState;
    }

    public struct SimEvent
    {
        /// <summary>
        /// Free text next to structured fields; Type carries the event kind.
        /// </summary>
        public string Description;
        public int FrameID;
        public int ReportingPlaneID;
        public AirForceType ReportingPlaneAirforce;
        public SimEventType Type;
    }
}
