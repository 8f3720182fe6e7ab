/*
 * Tracks a remote player's planning state from network events and applies their submitted plane
 * controls locally. Controls arriving from the network are written onto the player's live planes
 * and recorded in the base turn data, which marks the player ready to leave planning. Once the
 * player has conceded, reading SubmittedControls fills in bailout controls for each live plane in
 * the current turn and reports true.
 */
using System.Collections.Generic;
using System.Linq;
using Torletro.RoutingServer;
using UnityEngine;
using CyreNor.Events;

namespace CyreNor
{
    /// <summary>
    /// Controls the remote player via custom player properites and planning phase detection
    /// </summary>
    public class RemotePlayerManager : PlayerManager
    {
        bool _hasConceded;

        private MatchState _matchState;

        public bool HasConceded => _hasConceded;

        public MatchState MatchState
        {
            get 
            {
                return _matchState;
            }

            set
            {
                if(_matchState != value)
                {
                    // Leaving Planning for any state other than Simulation is logged as an error
                    // but still applied. Setting the same state again is ignored.
                    if(_matchState == MatchState.Planning && value != MatchState.Simulation)
                    {
                        Debug.LogError($"RemotePlayerManager :: {PlayerName}'s phase should go from Planning to Simulation, trying to go to {value} instead.");
                    }

                    _matchState = value;
                }
            }
        }

        public RemotePlayerManager(NetPlayer owner) : base(owner)
        {
            Debug.Log("RemotePlayerManager :: Created new remote player (" + owner._id + ") - " + owner.DisplayName);
        }

        /// <summary>
        /// Used when we can assume the player is ready to leave planning (Torletro disconnect)
        /// </summary>
        /// <param name="turn"></param>
        public void MarkReadyToLeavePlanning(int turn)
        {
            // Needs match turn data to exist, since GetTurnData returns null outside a match.
            PlayerTurnData pTD = GetTurnData(turn);
            pTD._readyToLeavePlanning = true;

            // Listeners receive this manager through RemoteControlsSubmitted.
            // SetControlsFromNetwork sets the same flag but emits no event.
            EventAggregator.Emit<PlayerManager>(EventDef.RemoteControlsSubmitted, this);

            Debug.Log("RemotePlayerManager :: Player " + PlayerID + " (" + PlayerName + ") is ready to leave Planning.");
        }

        /// <summary>
        /// Called from the network event handler when the player is finished with planning.
        /// </summary>
        public void SetControlsFromNetwork(ScrambleServerManager.SerializedSectionControls controls)
        {
            // Only live planes are candidates.
            List<Aircraft> myPlanes = MyLivePlanes();

            foreach (ScrambleServerManager.SerializableControls controlPair in controls._allControls)
            {
                // Single requires exactly one live plane whose AirspaceID matches the controls. No
                // match, or several matches, throws.
                Aircraft plane = myPlanes.Single((a) => a.info.AirspaceID == controlPair._planeID);
                plane.TrySetControlInputCommands(controlPair._controlInputs);

                // A tracked id of -1 or lower means no target, which clears any earlier one.
                if (controlPair._trackedPlaneID > -1)
                    plane.SetMyTarget(Airspace.GetPlaneByID(controlPair._trackedPlaneID));
                else
                    plane.SetMyTarget(null);

                Debug.Log("RemotePlayerManager :: Set controls for plane " + controlPair._planeID + " (" + plane.gameObject.name + ")");
            }

            // Stored under the turn id carried in the message, not the current turn. A repeat
            // message for the same turn overwrites the earlier list.
            PlayerTurnData turnData = GetTurnData(controls._turnID);
            if(turnData._controls != null)
            {
                Debug.Log("RemotePlayerManager :: " + PlayerName + " has already logged controls for turn " + controls._turnID + ", logging again.");
            }
            turnData._controls = controls._allControls;
            GetTurnData(controls._turnID)._readyToLeavePlanning = true;
        }

        public void MarkConceded()
        {
            // Only sets the flag. The bailout controls are produced later, when SubmittedControls
            // is read.
            _hasConceded = true;
            Debug.LogError("RemotePlayerManager :: markign conceded " + PlayerName);
        }

        public override bool SubmittedControls
        {
            get
            {
                // handle remote player disconnection or conceding during Planning
                if (HasConceded)
                {
                    // Bailout controls are built once per turn. After the flag is set below, later
                    // reads for the same turn skip this block.
                    if (!base.SubmittedControls)
                    {
                        List<Aircraft> myPlanes = MyLivePlanes();

                        ScrambleServerManager.SerializedSectionControls newControls = new ScrambleServerManager.SerializedSectionControls();
                        newControls._allControls = new List<ScrambleServerManager.SerializableControls>();

                        foreach (Aircraft plane in myPlanes)
                        {
                            // Level controls at full throttle, with guns off and Bailout set.
                            ControlInputs inputs = new ControlInputs
                            {
                                Roll = 0.0f,
                                Pitch = 0.0f,
                                Yaw = 0.0f,
                                Throttle = 1.0f,
                                FireGuns = false,
                                Bailout = true,
                            };

                            plane.TrySetControlInputCommands(inputs);

                            // Records the same inputs under each plane's id, so the stored list
                            // matches what was applied to the planes.
                            ScrambleServerManager.SerializableControls pair = new ScrambleServerManager.SerializableControls()
                            {
                                _planeID = plane.info.AirspaceID,
                                _controlInputs = inputs
                            };

                            newControls._allControls.Add(pair);
                        }

                        // Recorded against the current turn, the same turn base.SubmittedControls
                        // checked.
                        int thisTurn = SimulationMaster.CurrentTurnIndex;
                        newControls._turnID = thisTurn;
                        GetTurnData(thisTurn)._controls = newControls._allControls;
                        GetTurnData(thisTurn)._readyToLeavePlanning = true;
                    }

                    // A conceded player always reports submitted, whatever the base turn data
                    // says.
                    return true;
                }
                else
                {
                    return base.SubmittedControls;
                }
            }
        }
    }
}
