/*
 * Enumerations shared across the game: factions and airframes, airspace, camera and control modes,
 * damage and failure categories, pilot and campaign states, trait types, and menu, replay and UI
 * visibility choices. No member has an explicit value, so each one's integer is its position
 * counted from zero. Unity stores serialized enums as integers, so inserting or reordering members
 * changes the meaning of values already saved.
 */
using System;

namespace CyreNor
{
    public enum AirForceType
    {
        RoyalAirForce,
        Luftwaffe,
        /// <summary>
        /// Unknown is 2, and the default value 0 is RoyalAirForce, so a field never set reads as
        /// that faction rather than Unknown.
        /// </summary>
        Unknown
    }

    public enum AirframeType
    {
        Me109,
        Me110,
        Spitfire,
        Hurricane,
        Defiant,
        Gladiator,
        Stuka,
        Bomber_110,
        He111,
        Do17,
        Ju88,
        Blenheim
    }

    [Serializable]
    public enum AirspaceMode
    {
        /// <summary>
        /// Preview is 0 and so is the default for an unset field.
        /// </summary>
        Preview,
        Live,
        Review,
        Observe,
        Inactive,
        Edit,
        MultiplayerDeployment
    }

    public enum AutopilotManeuver
    {
        LevelWings,
        TurnLeft,
        TurnRight,
        PointAtTarget
    }

    public enum CameraMode
    {
        /// <summary>
        /// None is 0, so an unset CameraMode reads as None.
        /// </summary>
        None,
        Free,
        Iso,
        Fixed,
        Hardpoint,
        Dolly,
        PreMatch
    }

    [Serializable]
    public enum ColorObjectType
    {
        MovingGhost,
        StaticGhost,
        GhostOutlineColor,
        PlanningTrail,
        ReviewTrail,
        HeightStick,
        GroupBadge,
        Reticle
    }

    public enum ControlMode
    {
        Aircraft,
        Tactical,
        Cinematic,
        Editor,
        Menu,
        PreMatch,
        ModelViewer,
        Menu_ActiveAirspace
    }

    public enum DamageEventType
    {
        Bullet,
        Collision,
        Explosion,
        Stress
    }

    [Serializable]
    public enum DamagePartType
    {
        /// <summary>
        /// These are not grouped by kind. Rudder_Center is 13, away from Rudder_Left at 5 and
        /// Rudder_Right at 6, and the wing roots come last at 29 and 30, so a numeric range does
        /// not select one kind of part.
        /// </summary>
        Engine_Center,
        Engine_Left,
        Engine_Right,
        Elevator_Left,
        Elevator_Right,
        Rudder_Left,
        Rudder_Right,
        Aileron_Left,
        Aileron_Right,
        Fuselage,
        Wing_Left,
        Wing_Right,
        Tail,
        Rudder_Center,
        FuelTank_1,
        FuelTank_2,
        FuelTank_3,
        FuelTank_4,
        OilRadiator_1,
        OilRadiator_2,
        CoolantRadiator_1,
        CoolantRadiator_2,
        Pilot,
        Gunner_1,
        Gunner_2,
        Gunner_3,
        Gunner_4,
        Gunner_5,
        Gunner_6,
        Wing_Root_L,
        Wing_Root_R
    }

    public enum DamageStatus
    {
        /// <summary>
        /// Listed in order of increasing damage, so the integers 0, 1 and 2 follow that order.
        /// </summary>
        Healthy,
        Hurt,
        Destroyed
    }

    public enum DebrisAeroType
    {
        Aircraft,
        Simple
    }

    public enum DroneFlightType
    {
        /// <summary>
        /// LevelWings is 1 here but 0 in AutopilotManeuver, so converting between the two enums by
        /// integer gives the wrong member. Convert by name instead.
        /// </summary>
        NeutralControls,
        LevelWings,
        LeftTurn,
        RightTurn
    }

    [Serializable]
    public enum FailureMode
    {
        Pitch,
        Roll,
        Yaw,
        Throttle,
        Leak
    }

    public enum InPlayMode
    {
        /// <summary>
        /// InPlay is 0, the value a default PilotBattleResult holds.
        /// </summary>
        InPlay,
        Escaped,
        Bailed,
        Destroyed
    }

    public enum LessonEndType
    {
        NextLessonButton,
        ClearedRings,
        EndTurnButton
    }

    public enum MatchControlType
    {
        Normal,
        ScriptedReplay
    }

    public enum MatchState
    {
        Planning,
        Simulation,
        Postmatch
    }

    public enum MiscEventType
    {
        /// <summary>
        /// AttemptingBail is 0 here but 3 in SimEventType, and PilotDeath is 4 here but 7 there.
        /// The names overlap but the numbers do not.
        /// </summary>
        AttemptingBail,
        CanopyOpen,
        PilotBail,
        LeaveCombat,
        PilotDeath,
        ChuteOpen
    }

    [Serializable]
    public enum NationType
    {
        British,
        Polish,
        German,
        New_Zealand
    }

    public enum OneShotSoundType
    {
        Explosion,
        Impact,
        Failure
    }

    [Serializable]
    public enum PilotCampaignState
    {
        /// <summary>
        /// Available is 0, so a state left unset reads as Available.
        /// </summary>
        Available,
        Dead,
        Resting,
        Training,
        Hospitalized,
        OnLeave
    }

    public enum PilotTraitType
    {
        Personality,
        Learned,
        WellBeing,
        Career,
        Coordination
    }

    [Serializable]
    public enum PilotTrait_SimpleIconType
    {
        Circle,
        Diamond,
        Triangle
    }

    public enum PlanesRenderMode
    {
        All,
        Selected,
        None
    }

    [Serializable]
    public enum ProjectileBuffType
    {
        DamagePercent,
        CriticalDamagePercent
    }

    public enum Rank
    {
        PilotOfficer,
        FlightOfficer,
        SergeantPilot,
        FlightSergeant
    }

    public enum ReplayMode
    {
        TurnByTurn,
        FullMatch
    }

    public enum ReplayOriginType
    {
        InstantAction,
        SinglePlayerMission
    }

    [Serializable]
    public enum ScheduleTaskType
    {
        StandDown,
        ChannelPatrol,
        Standby,
        Raid
    }

    public enum ScrambleEngineState
    {
        Unloaded,
        SetUpScreens,
        Gameplay
    }

    [Serializable]
    public enum ScrambleMenuType
    {
        MainMenu,
        ScrambleSquadrons,
        CustomizeAircraft,
        MultiplayerServerBrowser,
        SquadronManagement,
        MultiplayerLobbyRoom,
        CampaignMenu,
        SinglePlayerMatchSetUp,
        Options,
        InGameManual,
        ReplayMenu,
        RandomMatchMenu,
        CampaignFileMenu
    }

    public enum SimEventType
    {
        /// <summary>
        /// Thirteen members, from DealtDamage at 0 to Wakeup at 12.
        /// </summary>
        DealtDamage,
        HurtComponent,
        FailedComponent,
        AttemptingBail,
        CanopyOpened,
        Bailed,
        Escaped,
        PilotDeath,
        ScoredKill,
        KilledRAFPlane,
        KilledLWPlane,
        Blackout,
        Wakeup
    }

    public enum TargetType
    {
        None,
        Attack,
        Defend,
        Move
    }

    public enum TraitCampaignConstraintType
    {
        /// <summary>
        /// AlwaysActive is 0, so a default TraitCampaignConstraint has this type with Value 0.
        /// </summary>
        AlwaysActive,
        LowStamina,
        LowMorale,
        LowHealth,
        MorningMission
    }

    public enum TraitCampaignEffectType
    {
        LowerFatigue,
        LowerMorale,
        RapidFatigueRecovery,
        RapidHealthRecovery,
        RapidMoraleRecovery,
        RapidExperienceGain
    }

    [Serializable]
    public enum TraitConstraintType
    {
        /// <summary>
        /// AlwaysActive is 0 here as well, so default(TraitConstraint) reads as AlwaysActive with
        /// Value 0.
        /// </summary>
        AlwaysActive,
        HighSpeed,
        LowSpeed,
        UnderFire,
        CloseRangeTargeting,
        LongRangeTargeting,
        NearWingman,
        DeadWingman,
        NearWingmanCount,
        MoreThanNearbyFriendlyCount,
        LessThanNearbyFriendlyCount,
        NearbyEnemyCount,
        Outnumbered,
        AllFriendliesDead,
        AllSectionDead,
        WingmanSharingTarget,
        HealthBelowValue,
        HealthAboveValue,
        NearFriendlyBombers,
        NearEnemyBombers,
        SameTargetAsLastTurn,
        KilledEnemy,
        HasDealtDamageToTarget,
        CriticalComponentDestroyed,
        DamageDealt
    }

    [Serializable]
    public enum TraitEffectType
    {
        /// <summary>
        /// LowspeedThrustBoost is 0, so a default TraitEffect carries it with Value 0.
        /// </summary>
        LowspeedThrustBoost,
        HighspeedThrustBoost,
        FastDive,
        BulletDamagePercent,
        BulletCriticalDamagePercent,
        LimitControlDelta,
        ControlAuthorityReduction,
        DamageDefensePercent,
        CriticalDefensePercent,
        StaminaGFloor_Delta,
        BlackoutGFloor_Delta,
        DefensiveManeuver_Evade,
        DefensiveManeuver_DescendingBreak
    }

    public enum UIVisibilityMode
    {
        /// <summary>
        /// All is 0 in both this enum and PlanesRenderMode, but None is 1 here and 2 there, so
        /// their integers are not interchangeable.
        /// </summary>
        All,
        None,
        Selected,
        WorldOnly,
        ScreenOnly,
        AllFriendly,
        AllEnemies,
        FlightPathsOnly
    }

    public enum WeatherType
    {
        /// <summary>
        /// Clear is 0, the default.
        /// </summary>
        Clear,
        Cloudy,
        Storm
    }
}
