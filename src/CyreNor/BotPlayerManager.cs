/*
 * Acts as the PlayerManager for a bot, identified by a negative ID, and decides the controls of
 * its live aircraft each turn. Bombers choose a target and fly a local autopilot. Planes with the
 * drone override fly a fixed DroneLogic pattern. All other planes use moves stored in
 * _setMovesForThisTurn. That dictionary is filled either by CheckAndSendAIData, which also sends
 * the AIManager's moves to the server, or by SetControlsFromNetwork. Each turn PrepForNewTurn must
 * empty it before moves arrive. InitializeTurnControls and FinalizeTurnControls then apply the
 * stored moves, and FinalizeTurnControls marks the turn ready to leave planning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNor.AISystem;
using CyreNor.Events;
using Torletro.RoutingServer;
using UnityEngine;

namespace CyreNor
{
    public class BotPlayerManager : PlayerManager
    {
        /// <summary>
        /// Holds per-turn moves keyed by aircraft. It is null until PrepForNewTurn first runs, and
        /// CheckAndSendAIData adds an entry for every live plane, bombers included.
        /// </summary>
        private Dictionary<Aircraft, ControlInputs> _setMovesForThisTurn;
        private bool _hasUpdateFromAIManager;        
        
        public string BotName { get; set; }
        public override string PlayerName => BotName;

        public int BotID { get; protected set; }
        public override int PlayerID => BotID;

        /// <summary>
        /// A non-negative ID only logs an error; the bot is still created with that ID.
        /// </summary>
        public BotPlayerManager(NetPlayer owner, string botName, int botID) : base(owner)
        {
            if (botID >= 0)
            {
                Debug.LogError("BotPlayerManager :: Please use negative IDs to denote bots.");
            }
            
            BotID = botID;
            BotName = botName;
            
            Debug.Log("BotPlayerManager :: Created new bot player (" + botID + ") - " + botName);
        }

        // Start of each turn we can set our initial turn controls for the next turn
        public void InitializeTurnControls()
        {
            // Determine targets and initial controls for all my planes
            foreach (var plane in MyLivePlanes())
            {
                if (plane.IsBomber)
                {
                    // Only bombers pick their own target here; other planes get theirs in
                    // SetControlsFromNetwork.
                    var target = ChooseTarget(plane);
                    if (plane.MyTarget != target)
                    {
                        Debug.Log(plane.info.Name + " bot now targeting " + target.info.Name);
                    }
                    plane.SetMyTarget(target);
                    var bomberControls = BomberLogic(plane);
                    plane.TrySetControlInputCommands(bomberControls);
                }
                else if (plane._botOverride_FlyAsDrone)
                {
                    var controls = DroneLogic(plane, plane._botOverride_DroneFlightType);
                    plane.TrySetControlInputCommands(controls);
                }
                else if (ScrambleEngineManager.AIManager.ShowTruth(plane))
                {
                    // For planes that show the truth, this requires an entry already stored this
                    // turn, because the dictionary indexer throws on a missing key.
                    var truthControls = _setMovesForThisTurn[plane];
                    plane.TrySetControlInputCommands(truthControls);
                }
            }
        }

        // Called at the end of turn planning, to override controls and targets if needed
        public void FinalizeTurnControls()
        {
            foreach (var plane in MyLivePlanes())
            {
                // Planes that don't show the truth will have their controls set when we receive data from AI Manager 
                if (!plane.IsBomber && !plane._botOverride_FlyAsDrone && plane != null)
                {
                    // Every non-bomber, non-drone live plane needs an entry by now, or this
                    // indexer throws.
                    var controls = _setMovesForThisTurn[plane];
                    plane.TrySetControlInputCommands(controls);
                }
            }
            
            Events.EventAggregator.Emit(EventDef.LocalControlsSubmitted, this);
            // Setting this flag after the controls are applied is what lets this bot's turn leave
            // planning.
            GetTurnData(SimulationMaster.CurrentTurnIndex)._readyToLeavePlanning = true;
        }

        // Choose closest plane with aspect to take and make it of this bot's current target
        private Aircraft ChooseTarget(Aircraft myPlane)
        {
            // If there are no enemies, the plane keeps its current target.
            var chosenTarget = myPlane.MyTarget;
            
            var myStates = myPlane._simStates.PhysicsStates;
            var bulletSpeed = myPlane.BulletSpeed;
            
            // Engagement states are computed from the simulation-frame physics states of both
            // planes, using this plane's bullet speed.
            var enemyPlanes = Airspace.GatherLiveEnemies(myPlane);
            var nEnemies = enemyPlanes.Count;
            var enemyEngagements = new List<EngagementDefinition>(nEnemies);
            
            for (var i = 0; i < nEnemies; i++)
            {
                var enemyStates = enemyPlanes[i]._simStates.PhysicsStates;
                
                // Determine engagement information
                var definition = EngagementDefinition.CalculateTargetStates(myStates.Position, myStates.Velocity, myStates.Orientation,
                    enemyStates.Position, enemyStates.Velocity, bulletSpeed);

                enemyEngagements.Add(definition);
            }
            
            // Score enemies based on engagement evaluation
            var FRONT_QUAD = 2;
            var CLOSING = 1;
            var SEPARATING = -1;
            var CLOSE_RANGE = 3;

            // The loop starts at score 0 and uses a strict greater-than, so ties keep the earlier
            // enemy. If no enemy scores above 0, the first enemy is chosen. For example, close
            // range plus separating scores 3 - 1 = 2, while front quadrant plus closing scores 2 +
            // 1 = 3, so the second enemy wins.
            var maxScore = 0;
            var maxIdx = 0;

            for (var i = 0; i < nEnemies; i++)
            {
                var evaluation = EngagementEvaluation.EvaluateDefinition(enemyEngagements[i]);

                var score = 0;
                if (evaluation.closeRange)
                {
                    score += CLOSE_RANGE;
                }
                if (evaluation.frontQuadrant)
                {
                    score += FRONT_QUAD;
                }
                if (evaluation.closing)
                {
                    score += CLOSING;
                }
                if (evaluation.separating)
                {
                    score += SEPARATING;
                }

                if (score > maxScore)
                {
                    maxIdx = i;
                    maxScore = score;
                }
            }

            // Set highest priority target
            if (maxIdx < enemyPlanes.Count)
            {
                // This is reached whenever at least one enemy exists, because maxIdx is then at
                // most the last index.
                chosenTarget = enemyPlanes[maxIdx];
            }

            return chosenTarget;
        }

        #region Local Aircraft Logic

        public ControlInputs BomberLogic(Aircraft planeToControl)
        {
            var inputs = new ControlInputs();

            // A healthy bomber flies wings level at full throttle; any other bomber turns toward
            // its safety heading.
            if ( planeToControl.HealthyEnoughToContinue())
            {
                inputs = DroneLogic(planeToControl, DroneFlightType.LevelWings);
                // This overrides whatever throttle the level-wings autopilot produced.
                inputs.Throttle = 1f;
            }
            else
            {
                inputs = TurnTowardHome(planeToControl);
            }

            return inputs;
        }

        public ControlInputs TurnTowardHome(Aircraft planeToControl)
        {
            var inputs = new ControlInputs();
            
            var headingFromBombersHome = Airspace.GetSafetyHeading(planeToControl);
            var heading = planeToControl._simStates.PhysicsStates.VelocityAngles.Heading;
            // The gap between the safety heading and the current velocity heading goes through
            // Wrap180 before its absolute value is compared with the tolerance.
            var headingError = (headingFromBombersHome - heading).Wrap180();
            
            // Outside the tolerance the bomber makes a flat turn, with the error passed as the
            // argument. Inside it, the bomber only levels, so small errors are left uncorrected.
            if (Mathf.Abs(headingError) > GameplayParameters.Aircraft_BomberHeadingTolerance)
            {
                inputs = Autopilot.FlatTurn(planeToControl, headingError);
            }
            else
            {
                inputs = Autopilot.AutoLevel(planeToControl);
            }

            return inputs;
        }
        
        /// <summary>
        /// Determine local plane's controls for this turn
        /// </summary>
        public ControlInputs DroneLogic(Aircraft planeToControl, DroneFlightType droneType)
        {
            var inputs = new ControlInputs();
            // A flight type with no case here returns default-constructed inputs.
            switch(droneType)
            {
                case DroneFlightType.NeutralControls:
                    inputs = ControlInputs.NeutralInputs();
                    break;
                case DroneFlightType.LevelWings:
                    inputs = Autopilot.AutoLevel(planeToControl);
                    break;
                case DroneFlightType.LeftTurn:
                    // The left and right turns pass the same magnitude with opposite signs, the
                    // same argument FlatTurn receives as a heading error in TurnTowardHome.
                    inputs = Autopilot.FlatTurn(planeToControl, -135f);
                    break;
                case DroneFlightType.RightTurn:
                    inputs = Autopilot.FlatTurn(planeToControl, 135f);
                    break;
            }

            return inputs;
        }
        #endregion

        #region Network Functions

        /// <summary>
        /// This is true only when the owner's ID equals the first local player's PlayerID.
        /// </summary>
        public bool ShouldProcessLocally => _owner._id == ScrambleEngineManager.PlayerModel.LocalPlayers[0].PlayerID;
        
        /// <summary>
        /// Reset collected control inputs on START_TURN event (before data collection)
        /// </summary>
        public void PrepForNewTurn()
        {
            // This allocates a new dictionary instead of clearing the old one. Until its first
            // call the dictionary is null, which HasSetControls treats as holding no moves.
            _setMovesForThisTurn = new Dictionary<Aircraft, ControlInputs>();
        }

        /// <summary>
        /// Called by AI Manager when it has received an update, checked to send data on the next simulation tick
        /// </summary>
        public void MarkTurnProcessed()
        {
            // CheckAndSendAIData consumes this flag.
            _hasUpdateFromAIManager = true;
        }

        /// <summary>
        /// Send bot moves if it's time (conditional on having received a new move from AI Manager)
        /// </summary>
        public void CheckAndSendAIData()
        {
            if (_hasUpdateFromAIManager)
            {
                Debug.Log("BotPlayerManager :: Received update from AI Manager, disaptching...");
                // The flag is cleared before sending, so each AIManager update is dispatched once.
                _hasUpdateFromAIManager = false;
                var localControls = new List<ScrambleServerManager.SerializableControls>();

                foreach (var plane in MyLivePlanes())
                {
                    var aircraftMove = ScrambleEngineManager.AIManager.GetMoveForAircraft(plane);

                    // This branch overwrites an existing entry, because Add would throw on a
                    // duplicate key.
                    if (_setMovesForThisTurn.ContainsKey(plane))
                    {
                        _setMovesForThisTurn[plane] = aircraftMove.controlInputs;
                    }
                    else
                    {
                        _setMovesForThisTurn.Add(plane, aircraftMove.controlInputs);    
                    }
                    
                    var controls = aircraftMove.controlInputs;
                    
                    int planeID = plane.info.AirspaceID;
                    // SetControlsFromNetwork reads -1 as no tracked plane and sets the target to
                    // null.
                    int enemyPlaneID = -1;
                    
                    Debug.Log("Bot " + BotID + " send turn data for plane " + planeID + "\n" + controls);
                    
                    localControls.Add(new ScrambleServerManager.SerializableControls()
                    {
                        _planeID = planeID,
                        _controlInputs = controls,
                        _trackedPlaneID = enemyPlaneID
                    });
                }
            
                // The message is tagged with the current turn index, which SetControlsFromNetwork
                // uses to find the turn data.
                ScrambleServerManager.SerializedSectionControls sectionControls = new ScrambleServerManager.SerializedSectionControls()
                {
                    _turnID = SimulationMaster.CurrentTurnIndex,
                    _allControls = localControls
                };

                ScrambleServerManager.Instance.SendBotControls(this, sectionControls);
            }
        }

        public void SetControlsFromNetwork(ScrambleServerManager.SerializedSectionControls controls)
        {
            var myplanes = MyPlanes();
            foreach (var controlPair in controls._allControls)
            {
                // Matching searches all of this bot's planes, not just live ones, and Single
                // throws unless exactly one plane has the ID.
                var plane = myplanes.Single((a) => a.info.AirspaceID == controlPair._planeID);
                Debug.LogError(plane.info.AirspaceID + " ? " + controlPair._controlInputs.TryEscape);
                plane.TrySetControlInputCommands(controlPair._controlInputs);
                // An existing entry for this plane this turn is replaced, for example when the
                // same turn's controls arrive twice.
                _setMovesForThisTurn[plane] = controlPair._controlInputs;

                if (controlPair._trackedPlaneID > -1)
                {
                    var enemyTarget = Airspace.GetPlaneByID(controlPair._trackedPlaneID);
                    plane.SetMyTarget(enemyTarget);
                }
                else
                {
                    plane.SetMyTarget(null);
                }
                
                Debug.Log("BotPlayerManager :: Set controls for plane " + controlPair._planeID + " (" + plane.gameObject.name + ")");
            }
            // If controls were already logged for this turn, they are overwritten after the log
            // message.
            var turnData = GetTurnData(controls._turnID);
            if (turnData._controls != null)
            {
                Debug.Log("BotPlayerManager :: " + PlayerName + " has already logged controls for turn " + controls._turnID + ", logging again.");
            }
            turnData._controls = controls._allControls;
            GetTurnData(controls._turnID)._readyToLeavePlanning = true;
        }

        #endregion

        /// <summary>
        /// This returns true when there are no live planes. Bombers and drone-override planes
        /// always count as set, and only another plane with no stored move makes it false. The
        /// break leaves the loop before the reset to true can undo a false.
        /// </summary>
        public bool HasSetControls()
        {
            var allPlanesHasSetControls = true;
            foreach(var plane in this.MyLivePlanes())
            {
                if(!plane.IsBomber && !plane._botOverride_FlyAsDrone && (_setMovesForThisTurn == null || !_setMovesForThisTurn.ContainsKey(plane)))
                {
                    allPlanesHasSetControls = false;
                    break;
                }

                allPlanesHasSetControls = true;
            }

            return allPlanesHasSetControls;
        }
        
        /// <summary>
        /// This is false only for a non-bomber, non-drone aircraft without a stored move this turn.
        /// </summary>
        public bool HasSetControls(Aircraft aircraft)
        {
            var allPlanesHasSetControls = false;

            if(!aircraft.IsBomber && !aircraft._botOverride_FlyAsDrone && (_setMovesForThisTurn == null || !_setMovesForThisTurn.ContainsKey(aircraft)))
            {
                allPlanesHasSetControls = false;
            }
            else
            {
                allPlanesHasSetControls = true;
            }

            return allPlanesHasSetControls;
        }
    }
}
