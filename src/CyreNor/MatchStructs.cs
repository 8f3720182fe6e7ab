/*
 * Records that describe a match from setup to result. They cover turn timing and bounds rules,
 * scenario sections with their plane slots and targets, banner messages, and the result, log and
 * replay metadata kept afterward. Scenario data nests: a section holds a list of plane slots, and
 * each slot holds pilot, livery and AI settings. Copying a section copies the list reference, not
 * the slots.
 */
using System;
using System.Collections.Generic;
using CyreNor.AISystem;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct ActivityInterruptionCost
    {
        public string ResourceType;
        public float ResourceCost;
    }

    [Serializable]
    public struct BannerMessageDefinition
    {
        public string Message;
        public bool WaitForButtonInteraction;
        public float MessageShowTime;
        public bool AllowInput;
    }

    [Serializable]
    public struct DogfightResult
    {
        public AirForceType WinningAirforce;
        /// <summary>
        /// Counts here, while DogfightResultFileData uses lists under the same names, so turning
        /// one into the other needs a rule for what each list entry holds.
        /// </summary>
        public int PlayerSideCasualties;
        public int EnemySideCasualties;
        public int MatchTurnsDuration;
        public PilotBattleResults PilotBattleResults;
    }

    /// <summary>
    /// Lacks [Serializable], so Unity's serializer will not store it as a field, unlike
    /// DogfightResult.
    /// </summary>
    public struct DogfightResultFileData
    {
        public bool playerWins;
        public List<int> PlayerSideCasualties;
        public List<int> EnemySideCasualties;
    }

    [Serializable]
    public struct MatchLog
    {
        public int TimeStep;
        public DogfightResult DogfightResult;
        public ReplayDefinition replay;
    }

    [Serializable]
    public struct MatchRules
    {
        public int TurnCount;
        /// <summary>
        /// The three phase timers are whole seconds, while TurnSimTime is a float and can hold
        /// fractions such as 2.5.
        /// </summary>
        public int PlanningSeconds;
        public int ReviewSeconds;
        public int ObserveSeconds;
        public float TurnSimTime;
        public bool IgnoreGameOverScreen;
        public float BoundsRadius;
    }

    [Serializable]
    public struct ReplayMetadata
    {
        public string ReplayName;
        /// <summary>
        /// Date and version are free strings; this type fixes no format for them.
        /// </summary>
        public string ReplayDate;
        public int TurnsPlayed;
        public bool MatchFinished;
        public ReplayOriginType OriginType;
        public string AppVersion;
    }

    [Serializable]
    public struct ScenarioAirplaneSlotDefinition
    {
        public AirframeType DefaultPlane;
        /// <summary>
        /// DefaultPlane is a single value separate from this list, and nothing here checks that it
        /// appears in the list.
        /// </summary>
        public List<AirframeType> AvailablePlaneTypes;
        public Vector3 Position;
        public Quaternion Orientation;
        public float AirspeedRatio;
        public string SerialNumber;
        public string SectionID;
        public PilotDefinition PilotDef;
        public AircraftLivery Livery;
        public bool FlyAsDrone;
        public DroneFlightType DroneFlightType;
        public AircraftGameplayStates InitialAircraftGameplayStates;
        public string AIPlayerPersonalityName;
        public AIDifficulty AIDifficulty;
        public AIShowTruth AIShowTruth;
    }

    [Serializable]
    public struct ScenarioSectionDefinition
    {
        public AirForceType Airforce;
        public List<ScenarioAirplaneSlotDefinition> PlaneSlots;
        public string SquadronID;
        public ScenarioSectionTarget SectionTarget;
        /// <summary>
        /// Separate fields, so the player controlling a section and the player owning it can
        /// differ.
        /// </summary>
        public int ControllingPlayerID;
        public int OwningPlayerID;
        public bool IsSinglePlayerSection;
        public bool IsPlayableInMultiplayer;
    }

    [Serializable]
    public struct ScenarioSectionTarget
    {
        /// <summary>
        /// Both TargetSectionIndex and TargetLocation are stored whatever the type. A default
        /// TargetType is None, value zero.
        /// </summary>
        public TargetType TargetType;
        public int TargetSectionIndex;
        public Vector3 TargetLocation;
    }
}
