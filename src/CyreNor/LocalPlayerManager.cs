/*
 * Extends `PlayerManager` for the player on this machine. It marks the current turn's planning as
 * finished, announces that locally and to the server manager, and packs each live plane's control
 * inputs and target into serializable records for the network. Both the readiness flag and the
 * packed controls are stored in the turn data for `SimulationMaster.CurrentTurnIndex`.
 */
using Rewired.Utils.Classes.Utility;
using CyreNor.Events;
using Torletro.RoutingServer;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class LocalPlayerManager : PlayerManager
    {
        public LocalPlayerManager(NetPlayer owner) : base(owner) { }
        // Set this to true whenever all planes assigned to the local player have control inputs entered.
        public void MarkReadyToLeavePlanning()
        {
            // The flag is set before the event and the server call, so listeners and the server
            // manager already see `ReadyToLeavePlanning()` return true.
            GetTurnData(SimulationMaster.CurrentTurnIndex)._readyToLeavePlanning = true;

            EventAggregator.Emit<PlayerManager>(EventDef.LocalControlsSubmitted, this);

            ScrambleServerManager.Instance.MarkControlsSubmission(this);
        }

        public bool ReadyToLeavePlanning()
        {
            return GetTurnData(SimulationMaster.CurrentTurnIndex)._readyToLeavePlanning;
        }

        /// <summary>
        /// Makes one record per non-null live plane. A tracked ID of -1 means the plane has no
        /// target. Example: a plane with `AirspaceID` 3 aiming at plane 7 yields `_planeID` 3 and
        /// `_trackedPlaneID` 7.
        /// </summary>
        public List<ScrambleServerManager.SerializableControls> GetControlsToSendOverNetwork()
        {
            List<Aircraft> planes = MyLivePlanes();

            List<ScrambleServerManager.SerializableControls> controls = new List<ScrambleServerManager.SerializableControls>();

            for (int i = 0; i < planes.Count; i++)
            {
                Aircraft currentPlane = planes[i];
                if(currentPlane != null)
                {
                    ControlInputs currentInput = currentPlane.ControlInputCommands;
                    int airspaceID = currentPlane.info.AirspaceID;
                    int trackingID = -1;

                    if(currentPlane.MyTarget != null)
                    {
                        trackingID = currentPlane.MyTarget.info.AirspaceID;
                    }

                    controls.Add(new ScrambleServerManager.SerializableControls { _planeID = airspaceID, _controlInputs = currentInput, _trackedPlaneID = trackingID });
                }
            }

            // Store copy of submitted orders for local record keeping
            GetTurnData(SimulationMaster.CurrentTurnIndex)._controls = controls;

            return controls;
        }
    }
}
