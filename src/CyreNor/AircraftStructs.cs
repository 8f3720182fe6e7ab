/*
 * Plain data records for the aircraft simulation: static definitions for aerodynamics, damage
 * parts, guns, turrets and hardpoints; per-frame state for damage, ejection, weapons and turret
 * aim; derived flight quantities; and event records. These are value types, so assigning one
 * copies its scalar fields, but any array or List field still refers to the same collection.
 * AircraftKillEvent, AircraftMiscEvent and AirspaceExtents lack [Serializable], so Unity will not
 * store them as serialized fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct AircraftDamageState
    {
        /// <summary>
        /// Because this is an array, copying an AircraftDamageState does not copy the component
        /// states, and writes through one copy show up in the other.
        /// </summary>
        public DamageComponentState[] ComponentStates;
        public bool TookDamageThisFrame;
        public bool DiedThisFrame;
        public bool FullyDestroyed;
        public bool IsEscaped;
        public bool MajorDebrisFailure;
    }

    [Serializable]
    public struct AircraftDefinition
    {
        public AerodynamicsDefinition AeroDefinition;
        public List<DamageComponentDefinition> DamageableComponentDefs;
        public HardpointsProfile MyHardpointsProfile;
    }

    [Serializable]
    public struct AircraftEjectionStates
    {
        public bool EjectionInitialized;
        public float TimeToCanopyOpen;
        public bool CanopyOpened;
        public float TimeToPilotBail;
        public bool PilotBailed;
    }

    public struct AircraftKillEvent
    {
        public DamageInfo DamageEventBeingCredited;
        public int SimFrameOfKill;
        public AirForceType DeadPlaneAiforce;
    }

    public struct AircraftMiscEvent
    {
        public MiscEventType MiscType;
        public Vector3 Position;
        public int Frame;
    }

    [Serializable]
    public struct AircraftPerformanceMods
    {
        public bool DiveDragFactor;
        public bool LowSpeedThrustBoost;
        public bool HighSpeedThrustBoost;
        /// <summary>
        /// These two floats share their names with TraitEffectType entries, and the three flags
        /// above match its thrust-boost and dive entries in name. No conversion between the two is
        /// shown here.
        /// </summary>
        public float BlackoutGFloor_Delta;
        public float StaminaGFloor_Delta;
    }

    [Serializable]
    public struct AircraftSimEvent
    {
        /// <summary>
        /// In a default-constructed value all six lists are null, so each must be allocated before
        /// anything is added to it.
        /// </summary>
        public List<DamageInfo> damageDealtEvents;
        public List<DamageInfo> damageReceivedEvents;
        public List<DamageInfo> criticalDamageEvents;
        public List<DamageInfo> componentFailureEvents;
        public List<AircraftKillEvent> aircraftKillEvents;
        public List<AircraftMiscEvent> aircraftMiscEvents;
    }

    [Serializable]
    public struct AircraftStateDerivatives
    {
        public Vector3 Acceleration;
        public float RollRate;
        public float YawRate;
        public float Alpha;
        public float Beta;
        public float StallEffectCoefficient;
        public ControlInputs IntegratedInputs;
        public Vector3 liftGs;
        public Vector3 pitchDragGs;
        public Vector3 yawDragGs;
        public Vector3 yawGs;
        public Vector3 thrustGs;
        public Vector3 gravityGs;
        public Vector3 totalGs;
        public Vector3 feltGs;
        public Vector3 parasiteGs;
        public Vector3 dragSumGs;
    }

    [Serializable]
    public struct AircraftWeaponsState
    {
        public bool PullingTrigger;
        /// <summary>
        /// Null in a default-constructed value and shared between copies, like the component array
        /// in AircraftDamageState.
        /// </summary>
        public WeaponState[] Weapons;
    }

    public struct AirspaceExtents
    {
        /// <summary>
        /// Keeps both an average and a maximum radius, plus an altitude band, so callers can pick a
        /// looser or a tighter bound.
        /// </summary>
        public Vector3 Centroid;
        public float Radius_Average;
        public float Radius_Max;
        public float Altitude_Min;
        public float Altitude_Max;
    }

    [Serializable]
    public struct ComponentFailureVisuals
    {
        public DamagePartType PartType;
        public List<GameObject> HealthyVisuals;
    }

    [Serializable]
    public struct ControlSurfaceLimits
    {
        public float PitchMinimum;
        public float PitchMaximum;
        public float RollMinimum;
        public float RollMaximum;
        public float YawMinimum;
        public float YawMaximum;
        /// <summary>
        /// Turn and Climb list Maximum before Minimum, the reverse of the three pairs above. Match
        /// these fields by name, not by position. Unity's serializer also matches by name, so
        /// reordering them keeps stored values.
        /// </summary>
        public float TurnMaximum;
        public float TurnMinimum;
        public float ClimbMaximum;
        public float ClimbMinimum;
        public bool SituationalLimitActive;
    }

    [Serializable]
    public struct DamageComponentArt
    {
        public DamagePartType PartType;
        public bool DisableOnDestroyed;
        public GameObject HealthyArt;
        public GameObject HurtArt;
        public List<MeshRenderer> RenderersToMarkDamaged_DeadArt;
        public GameObject DeadHeirarchyObject;
    }

    [Serializable]
    public struct GunDefinition
    {
        public int ClipSize;
        public int TotalClips;
        /// <summary>
        /// The unit is in the suffix. At 1200 rounds per minute one round leaves every 60 / 1200 =
        /// 0.05 s, while ReloadTime_s is already in seconds.
        /// </summary>
        public int FireRate_RPM;
        public float ReloadTime_s;
        public Vector3 LocalPositionOffset;
        /// <summary>
        /// A default Quaternion is all zeros rather than the identity, so this offset is not a
        /// usable rotation until it is assigned. The same holds for TurretDefinition.
        /// </summary>
        public Quaternion LocalRotationOffset;
    }

    [Serializable]
    public struct HardpointDefinition
    {
        public string Name;
        public Vector3 PositionOffset;
        public Vector3 EulerOffset;
        public float Zoom;
        /// <summary>
        /// Paired limits on either side of the base view set by EulerOffset and Zoom: azimuth left
        /// and right, elevation negative and positive, zoom negative and positive.
        /// </summary>
        public float LeftAzDelta;
        public float RightAzDelta;
        public float NegElDelta;
        public float PosElDelta;
        public float NegZoomDelta;
        public float PosZoomDelta;
    }

    [Serializable]
    public struct TurretDefinition
    {
        public Vector3 LocalPositionOffset;
        public Quaternion LocalRotationOffset;
        public float AzMoveRate_dps;
        /// <summary>
        /// Read as a multiplier on AzMoveRate_dps; for example, 60 degrees per second with a ratio
        /// of 0.5 gives 30 while firing. ElMoveRatioWhileFiring pairs with ElMoveRate_dps in the
        /// same way.
        /// </summary>
        public float AzMoveRatioWhileFiring;
        public float MinAzAngle;
        public float MaxAzAngle;
        public float ElMoveRate_dps;
        public float ElMoveRatioWhileFiring;
        public float MinElAngle;
        public float MaxElAngle;
        public float ErrorThresholdToFire;
    }

    [Serializable]
    public struct TurretState
    {
        public Vector3 Position_World;
        public Quaternion Orientation_World;
        public int TargetAircraftID;
        public Vector2 AzEl_Local;
        public bool TriggerPulled;
    }

    [Serializable]
    public struct WeaponState
    {
        public bool Firing;
        public Vector3 Boresight;
    }
}
