/*
 * Runs fluid trails attached to aircraft damage components as a singleton pooling simulation.
 * RequestFluid turns an aircraft-local offset into a world position. It then spawns a trail whose
 * history holds only that point. Each SimulateFrame advances every live trail: while the plane and
 * component hold up, it adds one point at the component's current world position. Once the plane
 * is fully destroyed or the component is empty, it shrinks the trail by one point. At zero points
 * the state is marked not live. Every history array is sized by the shared static
 * FluidHistoryLength.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    public class FluidFxMaster : PoolingSimulationSystem<LiveFluidFx, FluidFxState, FluidFxDefinition, FluidFxSchema, FluidFxSpawnDetails>
    {
        /// <summary>
        /// Length of every position history array and the cap on a trail's point count.
        /// </summary>
        public static int FluidHistoryLength = 200;

        private static FluidFxMaster _instance;

        private void Awake()
        {
            if (_instance != null)
            {
                // A second master destroys its own GameObject and leaves the first as the
                // instance.
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
            }

            ResetStates();
        }

        public static FluidFxMaster Instance
        {
            get
            {
                // Creates a new GameObject carrying a master on first access if none exists yet.
                if (_instance == null)
                {
                    GameObject fxMasterObject = new GameObject("Fluid Fx Master");
                    _instance = fxMasterObject.AddComponent<FluidFxMaster>();
                }

                return _instance;
            }
        }

        public override FluidFxDefinition GenerateDefinition(FluidFxSchema schema, FluidFxSpawnDetails spawnDetails)
        {
            FluidFxDefinition generatedObject = new FluidFxDefinition();
            generatedObject.Schema = schema;
            generatedObject.SpawnDetails = spawnDetails;

            // Each definition takes a fresh pool ID from the base system.
            int newID = GetNextID();
            generatedObject._ID = newID;
            return generatedObject;
        }

        public static LiveFluidFx RequestFluid(FluidFxSchema schemaToSpawn, Aircraft refPlane, int damageComponentID, Vector3 localPosOffset)
        {
            // local aircraft-relative position -> global position
            Vector3 initialPosition = FluidPosition(refPlane.info.AirspaceID, localPosOffset);

            // get states
            Vector3[] initHistory = new Vector3[FluidHistoryLength];
            // Only slot 0 is filled, matching PositionLength 1 below.
            initHistory[0] = initialPosition;

            FluidFxState initialState = new FluidFxState()
            {
                PositionHistory = initHistory,
                PositionLength = 1,
                SimTime = SimulationMaster.CurrentSimTime
            };

            FluidFxSpawnDetails spawnDetails = new FluidFxSpawnDetails()
            {
                RefPlaneID = refPlane.info.AirspaceID,
                RefDamageComponentID = damageComponentID,
                PositionOffsetFromPlane = localPosOffset,
                InitialState = initialState
            };

            // Goes through Instance, so calling this creates the master if none exists.
            return Instance.SpawnNewObject(schemaToSpawn, spawnDetails);
        }

        public static Vector3 FluidPosition(int refPlaneID, Vector3 localPosOffset)
        {
            AircraftPhysicsStates planeStates = Airspace.GetPlaneByID(refPlaneID)._simStates.PhysicsStates;

            // Rotates the offset into world orientation by the plane's aerodynamic rotation before
            // adding the plane's position.
            Vector3 localOffsetRotated = planeStates.AerodynamicQuaternion * localPosOffset;

            return (planeStates.Position + localOffsetRotated);
        }

        public override void SimulateFrame(float timestep)
        {
            // all effects need to be associated with a plane / plane component
            for (int i = _liveObjects.Count - 1; i > -1; i--)
            {
                LiveFluidFx fluid = _liveObjects[i];
                FluidFxState simState = fluid.SimulationState;
                FluidFxState nextState = new FluidFxState();

                Vector3[] history = new Vector3[FluidHistoryLength];
                int frameChange = 1;    // normally expand 1 unit at a time, -1 if we are ending the effect
                bool cascadeHistory = true; // when traveling out of range float count wise, only remove the earliest units

                // determine if we are going to make a new particle, or destroy the oldest
                Aircraft refPlane = Airspace.GetPlaneByID(fluid.ParentPlaneID);
                // Either condition switches the trail into shrinking mode.
                bool planeDestroyed = refPlane._simStates.DamageStates.FullyDestroyed;
                bool componentIsEmpty = refPlane._simStates.DamageStates.ComponentStates[fluid.RefComponentID].IsEmpty;
                if (planeDestroyed || componentIsEmpty)
                {
                    frameChange = -1;
                    cascadeHistory = false;
                }
                // For example, length 5 grows to 6, or shrinks to 4 when ending.
                int newFrameNbr = simState.PositionLength + frameChange;

                // At the cap, length 200 would become 201. It stays 200, and turning cascading off
                // makes the copy below drop the oldest point, so the trail slides instead of
                // growing.
                if (newFrameNbr > FluidHistoryLength)
                {
                    newFrameNbr = FluidHistoryLength;
                    cascadeHistory = false;
                }

                // Growing from 5 to 6 copies 5 points from index 0 and puts the new point at index
                // 5. Ending from 5 to 4 copies points 1 to 3 and puts the new point at index 3.
                // Index 0 is always the oldest point.
                int copyFrom = 1;   // skip first element in new history and allocate it to a new position
                if (cascadeHistory)
                {
                    copyFrom = 0;
                }

                // Reaches 0 when a one-point trail ends. PositionHistory is then left unset and
                // PositionLength left at 0.
                if (newFrameNbr > 0)
                {
                    // transfer history, replacing first one with the new one
                    Array.Copy(simState.PositionHistory, copyFrom, history, 0, newFrameNbr - 1);
                    
                    // Get local position offset, assign to the last one in the position history
                    Vector3 relativeOffsetPosition = FluidPosition(fluid.ParentPlaneID, fluid.LocalOffsetFromPlane);
                    history[newFrameNbr - 1] = relativeOffsetPosition;

                    // Assign position
                    nextState.PositionHistory = history;
                    nextState.PositionLength = newFrameNbr;

                    nextState.Live = true;
                }
                else
                {
                    nextState.Live = false;
                }

                // time
                nextState.SimTime = SimulationMaster.CurrentSimTime;

                // SetSimState pushes the state to the renderer straight away.
                fluid.SetSimState(nextState);
            }
        }
    }
}
