/*
 * Records per-aircraft combat and flight statistics during a match and answers summary queries
 * about them. Awake subscribes handlers to aggregator events: GameReadyToStart rebuilds one
 * TrackedStats record per aircraft in Airspace, DamageDealt logs hits, destroyed components and
 * kills, ReviewStarted appends distance and peak-speed samples, and PlanningPhaseEnded appends
 * peak predicted g samples. Every sample carries a frame number, so most queries come in a
 * whole-match form and an UpToFrame form that keeps only samples at or before a given frame.
 * Records are matched to aircraft by airspace ID with linear scans, and queries for an unknown ID
 * return zero, or null for the component text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNor;
using CyreNor.Events;
using UnityEngine;

namespace CyreNor
{
public class StatTracker : MonoBehaviour
{
    /// <summary>
    /// Holds one record per aircraft once InitialiseTracking has run; every handler and query reads
    /// or writes it.
    /// </summary>
    private List<TrackedStats> _trackedStatsList;

    /// <summary>
    /// Exposes the live list rather than a copy, so callers see and can change the same records.
    /// </summary>
    public List<TrackedStats> TrackedStatsList => _trackedStatsList;

    private void Awake()
    {
        EventAggregator.Listen<DamageStatItem>(this, EventDef.DamageDealt, TrackDamage);
        // Two handlers share ReviewStarted; both read the aircraft state history relative to the
        // last full turn.
        EventAggregator.Listen(this, EventDef.ReviewStarted, TrackDistance);
        EventAggregator.Listen(this, EventDef.ReviewStarted, TrackSpeed);
        EventAggregator.Listen(this, EventDef.PlanningPhaseEnded, TrackMaxGs);
        EventAggregator.Listen(this, EventDef.GameReadyToStart, InitialiseTracking);

        _trackedStatsList = new List<TrackedStats>();
    }

    /// <summary>
    /// Clears old records and adds one fresh TrackedStats per aircraft now in Airspace, in the
    /// order AllPlanes returns them; TrackDistance relies on that order because it indexes the list
    /// by plane position.
    /// </summary>
    private void InitialiseTracking()
    {
        if (_trackedStatsList != null)
        {
            _trackedStatsList.Clear();
        }
        List<Aircraft> planes = Airspace.AllPlanes();
        for (int i = 0; i < planes.Count; i++)
        {
            _trackedStatsList.Add(new TrackedStats(planes[i].info.AirspaceID));
        } 
    }

    /// <summary>
    /// For each tracked aircraft, walks the states simulated since the last full turn started and
    /// keeps a running record of speed peaks. A sample is added only when its indicated airspeed,
    /// converted from m/s to mph, beats the last recorded sample, so the list only rises and its
    /// last entry is the peak so far. Example: speeds 100, 120, 110, 130 give entries 100, 120,
    /// 130.
    /// </summary>
    private void TrackSpeed()
    {
        List<Aircraft> planes = Airspace.AllPlanes();
        for(int i = 0; i < planes.Count; i++)
        {
            for(int j = 0; j < _trackedStatsList.Count; j++)
            {
                if(planes[i].info.AirspaceID == _trackedStatsList[j].AircraftAirspaceID)
                {
                    // The window runs from the last full turn's start to the current turn's start;
                    // with starts 100 and 160, 60 states are copied from the front of the history
                    // and stamped frames 100 to 159.
                    int currentFrame = SimulationMaster.CurrentTurnInfo.StartFrame;
                    int lastTurnFrame = SimulationMaster.LastFullTurnInfo().StartFrame;
                    AircraftGameplayStates[] simFrames=new AircraftGameplayStates[(currentFrame - lastTurnFrame)];
                    Array.Copy(planes[i]._gameplayStateHistory, 0, simFrames, 0, currentFrame - lastTurnFrame);
                    for(int k = 0; k < simFrames.Length; k++)
                    {
                        if(_trackedStatsList[j].maxSpeed.Count == 0 || FlightModel.IndicatedAirspeed(simFrames[k].PhysicsStates.Airspeed) * Constants.MpsToMph > _trackedStatsList[j].maxSpeed[_trackedStatsList[j].maxSpeed.Count - 1].MaxSpeed)
                        {
                            MaxSpeedTrack speedTrack = new MaxSpeedTrack()
                            {
                                Frame = lastTurnFrame + k,
                                MaxSpeed = FlightModel.IndicatedAirspeed(simFrames[k].PhysicsStates.Airspeed) * Constants.MpsToMph
                            };
                            _trackedStatsList[j].maxSpeed.Add(speedTrack);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs when a planning phase ends and, like TrackSpeed, appends the predicted maximum pitch g
    /// only when it beats the last recorded value, stamped with the ghost object's MostRecentIndex.
    /// </summary>
    private void TrackMaxGs()
    {
        List<Aircraft> planes = Airspace.AllPlanes();
        for(int i = 0; i < planes.Count; i++)
        {
            for(int j = 0; j < _trackedStatsList.Count; j++)
            {
                if(planes[i].info.AirspaceID == _trackedStatsList[j].AircraftAirspaceID)
                {
                    if(_trackedStatsList[j].maxGSupported.Count == 0 || planes[i].GhostObject._maxPitchGsPredicted > _trackedStatsList[j].maxGSupported[_trackedStatsList[j].maxGSupported.Count - 1].MaxGsSupported)
                    {
                        MaxGsSupportedTrack gTrack = new MaxGsSupportedTrack()
                        {
                            Frame = planes[i].GhostObject.MostRecentIndex,
                            MaxGsSupported = planes[i].GhostObject._maxPitchGsPredicted
                        };
                        _trackedStatsList[j].maxGSupported.Add(gTrack);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Appends one sample per consecutive pair of stored states: the straight-line distance between
    /// their positions, stamped j frames after the last full turn's start. A history of 4 states
    /// gives 3 samples at start+1, start+2 and start+3. The whole step is skipped when the first
    /// aircraft's history holds fewer than two states.
    /// </summary>
    private void TrackDistance()
    {
        List<Aircraft> planes = Airspace.AllPlanes();
        if(planes[0]._gameplayStateHistory.Length >= 2)
        {
            for(int i = 0; i < planes.Count; i++)
            {
                for (int j = 1; j < planes[i]._gameplayStateHistory.Length; j++)
                {
                    float distance = Vector3.Distance(planes[i]._gameplayStateHistory[j].PhysicsStates.Position, planes[i]._gameplayStateHistory[j - 1].PhysicsStates.Position);
                    DistanceTrack distanceTrack = new DistanceTrack
                    {
                        Frame = j + SimulationMaster.LastFullTurnInfo().StartFrame,
                        TotalDistanceFlown = distance
                    };
                    // Records are picked by the plane's position in AllPlanes, not by ID, so this
                    // needs the list order set by InitialiseTracking.
                    _trackedStatsList[i].totalDistanceTrack.Add(distanceTrack);
                }
            }
        }
       
    }
    
    /// <summary>
    /// Logs one damage event for both attacker and defender, records each destroyed component once,
    /// and counts a kill only between different air forces.
    /// </summary>
    private void TrackDamage(DamageStatItem damage)
    {
        Aircraft damagedPlane = Airspace.GetPlaneByID(damage.DamagedPlaneID);
        var damagedState = damagedPlane.CurrentDamageState();

        DamageComponentState[] components = damagedState.ComponentStates;
        
        // One absolute simulation frame stamps every record made for this event.
        int frame = SimulationMaster.CurrentSimFrame_Absolute;
        
        TrackedStats attackingPlane = null;
        TrackedStats defendingPlane = null;
        // A single scan finds both records; because of the else-if, an entry matching the damaged
        // ID is never also taken as the attacker.
        for(int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == damage.DamagedPlaneID)
            {
                defendingPlane = _trackedStatsList[i];
            }
            else if (_trackedStatsList[i].AircraftAirspaceID == damage.AttackingPlaneID)
            {
                attackingPlane = _trackedStatsList[i];
            }
        }

        // Component states and the aircraft's damageable components are paired by index, so both
        // arrays must list components in the same order.
        for(int i = 0; i < components.Length; i++)
        {
             // Each destroyed component is recorded once, at the first hit that finds it
             // destroyed, under its own part type.
             DamagePartType partType = damagedPlane._damageableComponents[i]._definition.PartType;
             // The match is by part type, so two components sharing a part type yield a single
             // record between them.
             if(components[i].Status == DamageStatus.Destroyed && !defendingPlane.destroyedComponents.Exists(track => track.partType == partType))
             {
                DestroyedComponentTrack destroyedComponent = new DestroyedComponentTrack
                {
                    Frame = frame,
                    partType = partType
                };
                defendingPlane.destroyedComponents.Add(destroyedComponent);
             }
        }

        // The same damage item is logged on both sides, so the attacker's dealt list and the
        // defender's received list agree hit for hit.
        DamageTrack dealtTrack = new DamageTrack()
        {
            DamageStats = damage,
            Frame = frame
        };
        DamageTrack receivedTrack = new DamageTrack()
        {
            DamageStats = damage,
            Frame = frame
        };
        attackingPlane.damageDealtInstances.Add(dealtTrack);
        defendingPlane.damageReceivedInstances.Add(receivedTrack);
        
        // The kill flag alone is not enough: a kill enters the attacker's list only when the two
        // aircraft belong to different air forces.
        if (damage.KilledPlane)
        {
            var attackingAircraft = Airspace.GetPlaneByID(damage.AttackingPlaneID);
            var defendingAircraft = Airspace.GetPlaneByID(defendingPlane.AircraftAirspaceID);

            if (attackingAircraft.info.airForce != defendingAircraft.info.airForce)
            {
                DeathTrack killedTrack = new DeathTrack()
                {
                    DeadAircraftAirspaceID = defendingPlane.AircraftAirspaceID,
                    Frame = frame
                };
                attackingPlane.killedAircraft.Add(killedTrack);    
            }
        }
    }
    #region PublicStatisticsCalculations
    /// <summary>
    /// Per-aircraft store of frame-stamped samples; each list is filled by one handler above and
    /// summed, counted or searched for a maximum by the queries below.
    /// </summary>
    [Serializable]
    public class TrackedStats
    {
        public int AircraftAirspaceID;
        public List<MaxSpeedTrack> maxSpeed;
        public List<MaxGsSupportedTrack> maxGSupported;
        public List<DestroyedComponentTrack> destroyedComponents;
        public List<DamageTrack> damageDealtInstances;
        public List<DamageTrack> damageReceivedInstances;
        public List<DeathTrack> killedAircraft;
        public List<DistanceTrack> totalDistanceTrack;

        /// <summary>
        /// Starts every list empty so handlers and queries can add to and read them at once.
        /// </summary>
        public TrackedStats(int aircraftAirspaceID)
        {
            this.AircraftAirspaceID = aircraftAirspaceID;
            destroyedComponents = new List<DestroyedComponentTrack>();
            damageDealtInstances = new List<DamageTrack>();
            damageReceivedInstances = new List<DamageTrack>();
            killedAircraft = new List<DeathTrack>();
            maxGSupported = new List<MaxGsSupportedTrack>();
            maxSpeed = new List<MaxSpeedTrack>();
            totalDistanceTrack = new List<DistanceTrack>();
        }

        /// <summary>
        /// Recreates the list if it has been set to null before adding.
        /// </summary>
        public void AddDamagedComponent(DestroyedComponentTrack damagedComponent)
        {
            if (destroyedComponents == null)
            {
                destroyedComponents = new List<DestroyedComponentTrack>();
            }
            destroyedComponents.Add(damagedComponent);
        }
        
        /// <summary>
        /// Returns "None" when nothing is destroyed, otherwise each part type name followed by a
        /// newline, so two parts give two lines with a trailing newline.
        /// </summary>
        public string ComponentListToText()
        {
            string listedText = "None";

            if (destroyedComponents.Count > 0)
            {
                listedText = "";
                
                for(int i = 0; i < destroyedComponents.Count; i++)
                {
                    listedText += destroyedComponents[i].partType + "\n";
                }
            }

            return listedText;
        }
    }

    /// <summary>
    /// Each sample struct pairs a frame with one value, and the UpToFrame queries filter on that
    /// frame.
    /// </summary>
    [Serializable]
    public struct MaxSpeedTrack
    {
        public int Frame;
        public float MaxSpeed;
    }
    [Serializable]
    public struct MaxGsSupportedTrack
    {
        public int Frame;
        public float MaxGsSupported;
    }
    [Serializable]
    public struct DestroyedComponentTrack
    {
        public int Frame;
        public DamagePartType partType;
    }
    [Serializable]
    public struct DamageTrack
    {
        public int Frame;
        public DamageStatItem DamageStats;
    }
    [Serializable]    
    public struct DeathTrack
    {
        public int Frame;
        public int DeadAircraftAirspaceID;
    }
    [Serializable]
    public struct DistanceTrack
    {
        public int Frame;
        public float TotalDistanceFlown;
    }

    /// <summary>
    /// Groups the attacker's dealt hits by damaged plane ID and sums their amounts: hits of 5 and 3
    /// on plane 7 give {7: 8}. If several records share the attacker's ID, the last one in the list
    /// is used.
    /// </summary>
    public Dictionary<int, float> GetDamageDealtDictionary(int attackerAircraftAirspaceID)
    {
        Dictionary<int, float> aircraftDamageDealtDictionary = new Dictionary<int, float>();

        TrackedStats trackedStats = null;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == attackerAircraftAirspaceID)
            {
                trackedStats = _trackedStatsList[i];
            }
        }

        for (int i = 0; i < trackedStats.damageDealtInstances.Count; i++)
        {
            if (!aircraftDamageDealtDictionary.ContainsKey(trackedStats.damageDealtInstances[i].DamageStats.DamagedPlaneID))
            {
                aircraftDamageDealtDictionary.Add(
                    trackedStats.damageDealtInstances[i].DamageStats.DamagedPlaneID,
                    trackedStats.damageDealtInstances[i].DamageStats.DamageAmount);
            }
            else
            {
                aircraftDamageDealtDictionary[trackedStats.damageDealtInstances[i].DamageStats.DamagedPlaneID] +=
                    trackedStats.damageDealtInstances[i].DamageStats.DamageAmount;
            }
        }

        return aircraftDamageDealtDictionary;
    }

    /// <summary>
    /// Sums every distance sample of the first matching record into a total path length.
    /// </summary>
    public float GetTotalDistanceFlownByAircraft(int aircraftAirspaceID)
    {
        for(int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                return _trackedStatsList[i].totalDistanceTrack.Sum(track => track.TotalDistanceFlown);
            }
        }

        return 0;
    }

    /// <summary>
    /// Same sum, limited to samples stamped at or before the frame.
    /// </summary>
    public float GetTotalDistanceFlownByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        for(int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                return _trackedStatsList[i].totalDistanceTrack.Where(track => track.Frame <= frame).Sum(track => track.TotalDistanceFlown);
            }
        }
        return 0;
    }

    /// <summary>
    /// Takes the highest recorded predicted g; because samples are only added when rising, this
    /// equals the last one.
    /// </summary>
    public float GetMaxGsPulledByAircraft(int aircraftAirspaceID)
    {
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                // Returns zero when no g sample is recorded.
                return _trackedStatsList[i].maxGSupported.Select(track => track.MaxGsSupported).DefaultIfEmpty(0).Max();
            }
        }

        return 0;
    }

    public float GetMaxGsPulledByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                // Returns zero if no sample falls at or before the given frame.
                return _trackedStatsList[i].maxGSupported.Where(track => track.Frame <= frame).Select(track => track.MaxGsSupported).DefaultIfEmpty(0).Max();
            }
        }

        return 0;
    }

    /// <summary>
    /// True if any dealt hit is stamped at or after the last full turn's start frame; with a start
    /// of 100, a hit at frame 99 does not count and one at frame 100 does.
    /// </summary>
    public bool HasDealtDamageLastTurn(int aircraftAirspaceID)
    {
        TurnInfo lastTurnInfo = SimulationMaster.LastFullTurnInfo();
        int firstFrameLastTurn = lastTurnInfo.StartFrame;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                if (_trackedStatsList[i].damageDealtInstances.Where(damageInstance => damageInstance.Frame >= firstFrameLastTurn).Count() > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Mirror of HasDealtDamageLastTurn over the received hits.
    /// </summary>
    public bool HasReceivedDamageLastTurn(int aircraftAirspaceID)
    {
        TurnInfo lastTurnInfo = SimulationMaster.LastFullTurnInfo();
        int firstFrameLastTurn = lastTurnInfo.StartFrame;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                if(_trackedStatsList[i].damageReceivedInstances.Where(damageInstance => damageInstance.Frame >= firstFrameLastTurn).Count() > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the highest recorded speed in mph, and zero when no sample exists.
    /// </summary>
    public float GetMaxSpeedAchievedByAircraft(int aircraftAirspaceID)
    {
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                if (_trackedStatsList[i].maxSpeed.Count == 0)
                {
                    return 0;
                }
                return _trackedStatsList[i].maxSpeed.Max(track => track.MaxSpeed);
            }
        }

        return 0;
    }

    public float GetMaxSpeedAchievedByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        // The cut keeps only samples stamped at or before the frame, so a higher later peak is
        // ignored.
        for(int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (aircraftAirspaceID == _trackedStatsList[i].AircraftAirspaceID)
            {
                if (_trackedStatsList[i].maxSpeed.Count == 0)
                {
                    return 0;
                }
                // Returns zero when every sample is later than the frame.
                return _trackedStatsList[i].maxSpeed.Where(track => track.Frame <= frame).Select(track => track.MaxSpeed).DefaultIfEmpty(0).Max();
            }
        }

        return 0;
    }

    /// <summary>
    /// Counts kill records of the first matching entry; only kills against another air force are
    /// ever recorded.
    /// </summary>
    public int GetTotalKillsDoneByAircraft(int aircraftAirspaceID)
    {
        int totalKillsDealt = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                return _trackedStatsList[i].killedAircraft.Count;
            }
        }

        return totalKillsDealt;
    }

    public int GetTotalKillsDoneByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        int totalKillsDealt = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                return _trackedStatsList[i].killedAircraft.Where(track => track.Frame <= frame).ToList().Count;
            }
        }

        return totalKillsDealt;
    }

    /// <summary>
    /// Unlike the count queries, the damage sums do not stop at the first match and add up every
    /// entry with this ID.
    /// </summary>
    public float GetTotalDamageDoneByAircraft(int aircraftAirspaceID)
    {
        float totalDamageDealt = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                for (int j = 0; j < _trackedStatsList[i].damageDealtInstances.Count; j++)
                {
                    totalDamageDealt += _trackedStatsList[i].damageDealtInstances[j].DamageStats.DamageAmount;
                }
            }
        }

        return totalDamageDealt;
    }

    /// <summary>
    /// Adds only hits stamped at or before the frame; a frame before the first hit gives zero.
    /// </summary>
    public float GetTotalDamageDoneByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        float totalDamageDealt = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                for (int j = 0; j < _trackedStatsList[i].damageDealtInstances.Count; j++)
                {
                    if (_trackedStatsList[i].damageDealtInstances[j].Frame <= frame)
                    {
                        totalDamageDealt += _trackedStatsList[i].damageDealtInstances[j].DamageStats.DamageAmount;
                    }
                }
            }
        }

        return totalDamageDealt;
    }

    /// <summary>
    /// Sums the attacker's dealt hits whose damaged plane ID equals the target; zero when none
    /// match.
    /// </summary>
    public float GetDamageDoneToTargetByAircraft(int aircraftAirspaceID, int targetAircraftAirspaceID)
    {
        float damageDealtToTarget = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                for (int j = 0; j < _trackedStatsList[i].damageDealtInstances.Count; j++)
                {
                    if (_trackedStatsList[i].damageDealtInstances[j].DamageStats.DamagedPlaneID == targetAircraftAirspaceID)
                    {
                        damageDealtToTarget += _trackedStatsList[i].damageDealtInstances[j].DamageStats.DamageAmount;
                    }
                }
            }
        }

        return damageDealtToTarget;
    }

    /// <summary>
    /// Counts dealt hits, one per DamageDealt event, whatever their amount.
    /// </summary>
    public int GetTotalHitCountDealtByAircraft(int aircraftAirspaceID)
    {
        int totalDamageDealt = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                return _trackedStatsList[i].damageDealtInstances.Count;
            }
        }

        return totalDamageDealt;
    }

    /// <summary>
    /// Same count, limited to hits stamped at or before the frame.
    /// </summary>
    public int GetTotalHitCountDealtByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        int totalDamageDealt = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                return _trackedStatsList[i].damageDealtInstances.Where(track => track.Frame <= frame).ToList().Count;
            }
        }

        return totalDamageDealt;
    }

    /// <summary>
    /// Sums amounts from the defender's received list, which holds the same items as the attackers'
    /// dealt lists.
    /// </summary>
    public float GetTotalDamageReceivedByAircraft(int aircraftAirspaceID)
    {
        float totalDamageReceived = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                for (int j = 0; j < _trackedStatsList[i].damageReceivedInstances.Count; j++)
                {
                    totalDamageReceived += _trackedStatsList[i].damageReceivedInstances[j].DamageStats.DamageAmount;
                }
            }
        }

        return totalDamageReceived;
    }

    /// <summary>
    /// Adds only received hits stamped at or before the frame.
    /// </summary>
    public float GetTotalDamageReceivedByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        float totalDamageReceived = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                for (int j = 0; j < _trackedStatsList[i].damageReceivedInstances.Count; j++)
                {
                    if (_trackedStatsList[i].damageReceivedInstances[j].Frame <= frame)
                    {
                        totalDamageReceived += _trackedStatsList[i].damageReceivedInstances[j].DamageStats.DamageAmount;
                    }
                }
            }
        }

        return totalDamageReceived;
    }

    /// <summary>
    /// Counts received hits, one per DamageDealt event aimed at this aircraft.
    /// </summary>
    public int GetTotalHitCountReceivedByAircraft(int aircraftAirspaceID)
    {
        int totalDamageReceived = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                return _trackedStatsList[i].damageReceivedInstances.Count;
            }
        }

        return totalDamageReceived;
    }

    /// <summary>
    /// Same count, limited to hits stamped at or before the frame.
    /// </summary>
    public int GetTotalHitCountReceivedByAircraftUpToFrame(int aircraftAirspaceID, int frame)
    {
        int totalDamageReceived = 0;
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                return _trackedStatsList[i].damageReceivedInstances.Where(track => track.Frame <= frame).ToList().Count;
            }
        }

        return totalDamageReceived;
    }

    /// <summary>
    /// Returns the newline-separated part list or "None" for a known aircraft, and null for an
    /// unknown ID.
    /// </summary>
    public string GetNameOfComponentsLostByAircraft(int aircraftAirspaceID)
    {
        for (int i = 0; i < _trackedStatsList.Count; i++)
        {
            if (_trackedStatsList[i].AircraftAirspaceID == aircraftAirspaceID)
            {
                return _trackedStatsList[i].ComponentListToText();
            }
        }

        return null;
    }

    #endregion
}
}
