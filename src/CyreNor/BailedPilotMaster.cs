/*
 * Runs all bailed pilots as one singleton pool system. SpawnBailedPilot builds a pilot's starting
 * state from its aircraft, takes one from the pool and records it under the aircraft's AirspaceID.
 * SimulateFrame advances each live pilot. Until bailed, a pilot is snapped to its aircraft; after
 * bailing, it flies on its own through FlightModel. The bail timer runs first and the chute timer
 * only after it. A pilot falling below height 0 before the chute deploys is marked dead, and its
 * aircraft and the simulation are told once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace CyreNor
{
    public class BailedPilotMaster : PoolingSimulationSystem<BailedPilot, BailedPilotState, BailedPilotDefinition, BailedPilotSchema, BailedPilotSpawnDetails>
    {
        private static BailedPilotMaster _instance;
        /// <summary>
        /// Maps each aircraft's AirspaceID to its pilot. Dictionary.Add throws if the same aircraft
        /// spawns a second pilot before ResetStates clears the map.
        /// </summary>
        private Dictionary<int, BailedPilot> _state_AircraftIDtoPilotDictionary = new Dictionary<int, BailedPilot>();

        private void Awake()
        {
            // The first instance stays; any later one destroys its own GameObject.
            if (_instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
            }

            ResetStates();
        }

        /// <summary>
        /// Creates a new GameObject holding the master if none exists. The static methods below
        /// read _instance directly, so an instance must already exist before they are called.
        /// </summary>
        public static BailedPilotMaster Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject newObject = new GameObject("Bailed Pilot Master");
                    _instance = newObject.AddComponent<BailedPilotMaster>();
                }

                return _instance;
            }
        }

        public override void ResetStates()
        {
            base.ResetStates();
            _state_AircraftIDtoPilotDictionary.Clear();
        }

        public static BailedPilot GetPilotForAircraftID(int aircraftID)
        {
            BailedPilot val = null;
            // Returns null when no pilot has been spawned for that aircraft ID.
            if (_instance._state_AircraftIDtoPilotDictionary.ContainsKey(aircraftID))
            {
                val = _instance._state_AircraftIDtoPilotDictionary[aircraftID];
            }

            return val;
        }

        public static BailedPilot SpawnBailedPilot(Aircraft referenceAircraft)
        {
            BailedPilotSchema schema = PrefabLibrary.GetBailedPilotSchema();

            AircraftPhysicsStates groundStates = referenceAircraft._simStates.PhysicsStates;

            // The pilot starts at the aircraft's position and velocity, facing along its
            // aerodynamic quaternion, with both countdowns taken from the schema.
            BailedPilotState initialState = new BailedPilotState
            {
                Position = groundStates.Position,
                Velocity = groundStates.Velocity,
                Orientation = groundStates.AerodynamicQuaternion,
                IsActive = true,
                RemainingBailTime = schema.BailTime,
                RemainingChuteTime = schema.ChuteDeployTime,
                IsDead = false
            };

            BailedPilotSpawnDetails spawnDetails = new BailedPilotSpawnDetails
            {
                RefPlaneID = referenceAircraft.info.AirspaceID,
                InitialState = initialState,
                SpawnTime = SimulationMaster.CurrentSimTime,
                ChuteAnimationStartTime = schema.ChuteAnimationStartTime
            };

            // Get a pilot on the pile.
            BailedPilot referencePilot = _instance.SpawnNewObject(schema, spawnDetails);

            _instance._state_AircraftIDtoPilotDictionary.Add(referenceAircraft.info.AirspaceID, referencePilot);

            return referencePilot;
        }

        public override BailedPilotDefinition GenerateDefinition(BailedPilotSchema schema, BailedPilotSpawnDetails spawnDetails)
        {
            BailedPilotDefinition definitionToReturn = new BailedPilotDefinition
            {
                Schema = schema,
                SpawnDetails = spawnDetails
            };

            // Each definition takes a fresh pool ID from GetNextID.
            int id = GetNextID();

            definitionToReturn._ID = id;

            return definitionToReturn;
        }

        public override void SimulateFrame(float timestep)
        {
            // Apply to all pilots
            for (int i = 0; i < _liveObjects.Count; i++)
            {
                BailedPilot pilotToUpdate = _liveObjects[i];
                BailedPilotAeroDefinition aeroDef = pilotToUpdate.AeroDefinition;
                BailedPilotState initialState = pilotToUpdate.SimulationState;

                if (initialState.IsActive)
                {
                    // Before bailing, the pilot's position, velocity and orientation are
                    // overwritten with the aircraft's, so the integration below starts from the
                    // aircraft each frame.
                    if (!initialState.IsBailed)
                    {
                        // Position follow aircraft until bailed.

                        AircraftPhysicsStates referenceStates =
                            Airspace.GetPlaneByID(pilotToUpdate.Definition.SpawnDetails.RefPlaneID)._simStates.PhysicsStates;

                        initialState.Position = referenceStates.Position;
                        initialState.Velocity = referenceStates.Velocity;
                        initialState.Orientation = referenceStates.AerodynamicQuaternion;
                    }
                }

                BailedPilotState updatedState = FlightModel.IntegrateBailedPilotState(initialState, aeroDef, timestep);

                if (updatedState.IsBailed)
                {
                    // The chute countdown only runs after bailing and while the pilot is alive,
                    // and it stops at 0. Because the check reads IsDead from the incoming state,
                    // the death report below fires only on the frame the pilot first goes below 0.
                    if (!updatedState.IsChuted && !initialState.IsDead)
                    {
                        float newChuteRemainingTime = Mathf.Max(initialState.RemainingChuteTime - timestep, 0);
                        updatedState.RemainingChuteTime = newChuteRemainingTime;


                        // Height 0 is the ground. Crossing it before the chute deploys kills the
                        // pilot, notifies the aircraft and reports a PilotDeath event for the
                        // current turn frame.
                        if (updatedState.Position.y < 0)
                        {
                            updatedState.IsDead = true;

                            int turnNo = SimulationMaster.CurrentTurn_FrameIndex;

                            Aircraft referenceAircraft = Airspace.GetPlaneByID(pilotToUpdate.Definition.SpawnDetails.RefPlaneID);
                            AircraftData referenceData = referenceAircraft.info;

                            referenceAircraft.NotifyBailedPilotHasDied();

                            // Get a death report for the aircraft

                            string killedPilotString = referenceAircraft._pilot.ShortName_Colored(referenceData.airForce);

                            SimEvent simEvent = new SimEvent
                            {
                                Description = $"{killedPilotString} died",
                                ReportingPlaneID = referenceData.AirspaceID,
                                ReportingPlaneAirforce = referenceData.airForce,
                                FrameID = turnNo,
                                Type = SimEventType.PilotDeath
                            };

                            SimulationMaster.ReportSimEvent(simEvent);
                        }
                    }
                }

                else
                {
                    // Counts down the bail delay and holds the chute timer at its previous value.
                    // For example, a BailTime of 2 with a timestep of 0.5 bails after four frames.
                    float newRemainingBailTimer = Mathf.Max(initialState.RemainingBailTime - timestep, 0);

                    updatedState.RemainingBailTime = newRemainingBailTimer;
                    updatedState.RemainingChuteTime = initialState.RemainingChuteTime;
                }

                // Measured against the visible sim time, which is the clock the animation setter
                // scrubs by.
                updatedState.TimeFromSpawn = SimulationMaster.VisibleSimTime - pilotToUpdate.Definition.SpawnDetails.SpawnTime;
                pilotToUpdate.SetSimulationState(updatedState);
            }
        }

        public static bool ArePilotsInPlay
        {
            get
            {
                // Returns true as soon as any live pilot is in play, and false when there are
                // none.
                bool val = false;
                for (int i = 0; i < _instance.LiveObjects.Count; i++)
                {
                    if (_instance.LiveObjects[i].SimulationState.IsInPlay)
                    {
                        val = true;
                        break;
                    }
                }
                return val;
            }
        }
    }
}
