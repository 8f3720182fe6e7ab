/*
 * Holds the state every kind of player manager shares: the network owner, the air sections the
 * player controls, and planning data for each turn, keyed by turn index. The plane queries collect
 * aircraft from all assigned sections, in the order the sections were added. Turn data exists only
 * after InitializeForMatch creates its dictionary. Before that, GetTurnData returns null and
 * SubmittedControls reports false. Asking for a turn that has no entry creates an empty one, so
 * lookups also fill the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Torletro.RoutingServer;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Base class for various player managers.
    /// </summary>
    public abstract class PlayerManager
    {
        protected NetPlayer _owner;

        public NetPlayer Owner { get => _owner; set => _owner = value; }

        /// <summary>
        /// Kept in assignment order. AssignSection adds each section at most once.
        /// </summary>
        public List<AirSection> MySections { get; protected set; }

        protected Dictionary<int, PlayerTurnData> _turnData;

        public virtual int PlayerID => _owner._id;
        public virtual string PlayerName => _owner.DisplayName;

        public PlayerManager(NetPlayer owner)
        {
            _owner = owner;
            MySections = new List<AirSection>();
        }

        public void InitializeForMatch()
        {
            // This replaces any earlier dictionary, so calling it again throws away the turn data
            // of a previous match.
            _turnData = new Dictionary<int, PlayerTurnData>();
        }

        public void AssignSection(AirSection sectionToAssign)
        {
            // Contains uses the list's equality check, so assigning the same section twice still
            // leaves one entry.
            if (!MySections.Contains(sectionToAssign))
                MySections.Add(sectionToAssign);
        }

        public void UnassignSection(AirSection sectionToUnassign)
        {
            // Removing a section that was never assigned changes nothing.
            MySections.Remove(sectionToUnassign);
        }

        public List<Aircraft> MyLivePlanes()
        {
            List<Aircraft> retList = new List<Aircraft>();

            foreach(AirSection section in MySections)
            {
                // The section decides which planes count as live. The result keeps section order,
                // then each section's own order.
                retList.AddRange(section.LivePlanes());
            }

            return retList;
        }

        public List<Aircraft> MyUnresolvedPlanes()
        {
            List<Aircraft> retList = new List<Aircraft>();

            for (int sectionIndex = 0; sectionIndex < MySections.Count; sectionIndex++)
            {
                // Reads the section's full plane list directly, unlike MyLivePlanes, and keeps
                // only the planes flagged unresolved in their simulation states.
                List<Aircraft> planes = MySections[sectionIndex]._Planes;
                for (int i = 0; i < planes.Count; i++)
                {
                    if (planes[i].IsUnresolved_SimStates)
                    {
                        retList.Add(planes[i]);
                    }
                }
            }
            return retList;
        }

        public List<Aircraft> MyPlanes()
        {
            List<Aircraft> retList = new List<Aircraft>();

            foreach (AirSection section in MySections)
            {
                // Every plane of every section, live or not.
                retList.AddRange(section._Planes);
            }

            return retList;
        }

        /// <summary>
        /// Gets whether this player has submitted their commands in this turn.
        /// </summary>
        public virtual bool SubmittedControls
        {
            get
            {
                // GetTurnData creates an entry for the current turn when none exists, so reading
                // this property during a match also adds that turn to the dictionary.
                PlayerTurnData turnData = GetTurnData(SimulationMaster.CurrentTurnIndex);

                if (turnData == null)
                {
                    Debug.Log("PlayerManger :: Requested turn data (" + SimulationMaster.CurrentTurnIndex + " is null.");
                    return false;
                }

                // Only the planning-exit flag decides the result. Derived managers set it, for
                // example when controls arrive from the network.
                bool hasControls = turnData._readyToLeavePlanning;
                
                bool retVal = hasControls;

                if(retVal)
                {
                    Debug.Log($"ReadyToLeavePlanning: {hasControls}\n" +
                        $"NoLivePlanes: {retVal}");
                }

                return retVal;
            }
        }

        /// <summary>
        /// Data that is relevant to the current turn, such as whether they 
        /// have logged any after-movement actions.
        /// Key is the tun index.
        /// If null, then we aren't playing a match.
        /// </summary>
        public Dictionary<int, PlayerTurnData> TurnData { get => _turnData; }

        /// <summary>
        /// Gets player turn data for the specified turn, creates a new one if it doesn't exist
        /// </summary>
        /// <param name="turn"></param>
        /// <returns></returns>
        public PlayerTurnData GetTurnData(int turn)
        {
            // Null means InitializeForMatch has not run, so no match is active.
            if (TurnData == null)
                return null; // Not in match

            if (_turnData.ContainsKey(turn))
                return _turnData[turn];

            // A fresh entry starts not ready and with no controls.
            PlayerTurnData newTurnData = new PlayerTurnData();
            _turnData.Add(turn, newTurnData);

            return newTurnData;
        }

        /// <summary>
        /// The record for one turn: whether the player may leave planning, and the plane controls
        /// they logged for that turn, which stay null until set.
        /// </summary>
        public class PlayerTurnData
        {
            public bool _readyToLeavePlanning;
            public List<ScrambleServerManager.SerializableControls> _controls;

            public PlayerTurnData()
            {
                _readyToLeavePlanning = false;
                _controls = null;
            }
        }
    }
}
