/*
 * A single Unity component owns the match's master frame clock and turn bookkeeping. Each
 * AdvanceSimulationFrame moves to the next frame index and stores that frame's time from the
 * flight model timestep. It then steps aircraft, aircraft-to-aircraft collisions and each
 * subsystem master in a fixed order, and has every subsystem record the frame; the very first call
 * only records frame 0. EndTurn closes the current turn at the previous frame, archives its events
 * and opens the next turn, and the static turn lookups let pooling systems and the scrubber map
 * frames to turns. Several static members read _instance directly, so the singleton must already
 * exist; Instance() creates one on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyreNor.Events;

namespace CyreNor{
    public class SimulationMaster : MonoBehaviour{
        /// <summary>
        /// The shared instance. Awake removes any later copy, and Instance() builds one when none
        /// exists.
        /// </summary>
        private static SimulationMaster _instance;
        /// <summary>
        /// The turn in progress. Only StartFrame and TurnIndex are set here; EndFrame is filled in
        /// when EndTurn archives a copy.
        /// </summary>
        private TurnInfo _currentTurnInfo;
        /// <summary>
        /// When true, scrub frames are read as whole-match indices from frame 0 instead of offsets
        /// into the last finished turn.
        /// </summary>
        protected bool _deliverWholeMatchHistory;

        //Settings
        public bool SimulateDebris;
        public bool _useLegacyProjectiles;

        /// <summary>
        /// Closed turns in order. Entry n has TurnIndex n, because EndTurn numbers each new turn by
        /// the count of finished turns.
        /// </summary>
        protected List<TurnInfo> _finishedTurns = new List<TurnInfo>();
        /// <summary>
        /// Makes the next advanced frame restart CurrentTurn_FrameIDX at 0.
        /// </summary>
        protected bool _firstTurnFrame = true;

        //State memory
        private List<SimEvent> _state_lastTurnSimEvents = new List<SimEvent>();
        /// <summary>
        /// Events reported this turn. EndTurn copies them into the last-turn list and then clears
        /// this one.
        /// </summary>
        private List<SimEvent> _state_currentTurnSimEvents = new List<SimEvent>();

        //Derived props / getters
        public int CurrentTimeIDX { get; protected set; }
        public int NextFrameIDX { get; protected set; }
        public int ScrubTimeIDX { get; protected set; }
        /// <summary>
        /// Frame index within the current turn, 0 on that turn's first advanced frame.
        /// </summary>
        public int CurrentTurn_FrameIDX { get; protected set; }
        /// <summary>
        /// Simulation time per master frame, indexed by frame. Allocated in blocks of 10,000 and
        /// grown before the end is reached.
        /// </summary>
        public float[] TimeHistory { get; protected set; }
        public static TurnInfo CurrentTurnInfo { get { return _instance._currentTurnInfo; } }
        public static int CurrentTurnIndex { get { return _instance._currentTurnInfo.TurnIndex; } }
        public static int CurrentTurnIndex_OneBased { get { return CurrentTurnIndex + 1; } }
        public bool DeliveringWholeHistory { get { return _deliverWholeMatchHistory; } }
        public static List<SimEvent> LastTurnEvents { get { return _instance._state_lastTurnSimEvents; } }
        public static List<SimEvent> CurrentTurnSimEvents {get{ return _instance._state_currentTurnSimEvents; }}
        public static bool UseLegacyProjectiles { get {return _instance._useLegacyProjectiles;}}

        /// <summary>
        /// Same value as CurrentTimeIDX, but it goes through Instance(), so it creates the
        /// singleton if needed.
        /// </summary>
        public static int CurrentSimFrame_Absolute {
            get {
                return Instance().CurrentTimeIDX;
            }
        }

        //

        public static SimulationMaster Instance(){
            // Unity's overloaded == also treats a destroyed component as null, so a destroyed
            // instance is replaced.
            if (_instance == null){
                var go = new GameObject("SimulationMaster Singleton");
                _instance = go.AddComponent<SimulationMaster>();
            }
            return _instance;
        }

        private void Awake(){
            // Keeps the first instance. A later one has its whole GameObject destroyed at the end
            // of the frame, though ResetStates still runs on it.
            if (_instance != null){
                Destroy(this.gameObject);
            }
            else{
                _instance = this;
                gameObject.name = "SimulationMaster Singleton";
            }
            ResetStates();
        }

        /// <summary>
        /// Returns to frame 0 at time 0 in turn 0, with a fresh 10,000-slot time array, no finished
        /// turns and no events. The subsystem masters' histories are not touched here.
        /// </summary>
        public void ResetStates(){
            CurrentTimeIDX = 0;
            NextFrameIDX = 0;
            ScrubTimeIDX = 0;
            _deliverWholeMatchHistory = false;
            TimeHistory = new float[10_000];
            float currentTime = 0f;
            _currentTurnInfo = new TurnInfo(){
                StartFrame = 0,
                TurnIndex = 0,
            };
            _finishedTurns = new List<TurnInfo>();
            // Frame 0 needs a time because the first advanced frame reads
            // TimeHistory[CurrentTimeIDX - 1].
            TimeHistory[CurrentTimeIDX] = currentTime;
            _firstTurnFrame = true;
            _state_currentTurnSimEvents.Clear();
            _state_lastTurnSimEvents.Clear();
        }


        ///>> -- UTILITIES -- <<///

        protected void LengthenTimeArray(){
            // Grows by a fixed 10,000 slots and copies the old times, so existing indices stay
            // valid.
            float[] newTimeArr = new float[TimeHistory.Length + 10_000];
            TimeHistory.CopyTo(newTimeArr, 0);
            TimeHistory = newTimeArr;
        }

        public static float CurrentSimTime{
            get{
                // Time of the frame last simulated.
                return Instance().TimeHistory[_instance.CurrentTimeIDX];
            }
        }

        public static float VisibleSimTime{
            get{
                
                // While the scrubber has control, the time shown follows the scrub frame. It is
                // read directly as a whole-match frame, or else as the last finished turn's
                // StartFrame plus the scrub frame (StartFrame 300 and scrub 12 read slot 312).
                // Without scrubber control it is CurrentSimTime.
                return HistoryScrubber.Instance.HasControl 
                ? Instance().TimeHistory[  Instance().DeliveringWholeHistory ? HistoryScrubber.GetCurrentFrame() : LastFullTurnInfo().StartFrame + HistoryScrubber.GetCurrentFrame()  ]
                : CurrentSimTime;
            }
        }

        public static int CurrentTurn_FrameIndex{
            get{
                return Instance().CurrentTurn_FrameIDX;
            }
        }

        ///>> -- PUBLIC METHODS -- <<///

        public static void RunSimulation(){
            Instance().AdvanceSimulationFrame();
        }

        /// <summary>
        /// Static entry point that closes the current turn through EndTurn.
        /// </summary>
        public static void MarkTurnEnd(){
            Instance().EndTurn();
        }

        /// <summary>
        /// Latest finished turn or, when none has finished, the turn in progress, whose EndFrame is
        /// then unset.
        /// </summary>
        public static TurnInfo LastFullTurnInfo(){
            TurnInfo tInfo = new TurnInfo();
            int checkFinishedTurnRef = _instance._finishedTurns.Count - 1;
            if(checkFinishedTurnRef > -1){
                tInfo = _instance._finishedTurns[checkFinishedTurnRef];
            } else {
                tInfo = _instance._currentTurnInfo;
            }
            return tInfo;
        }

        /// <summary>
        /// Takes a one-based turn number, so turn 1 returns the first finished turn. A number below
        /// 1 or above the finished count returns a default TurnInfo.
        /// </summary>
        public static TurnInfo TurnInfo(int turn){
            if(_instance._finishedTurns != null
            && _instance._finishedTurns.Count >= turn
            && (turn - 1) >= 0
            && (_instance._finishedTurns.Count >= turn - 1)
            ){
                return _instance._finishedTurns[turn-1];
            } else {
                return new TurnInfo();
            }
        }
        
        public static void ToggleWholeMatchRetrieval(){
            _instance._deliverWholeMatchHistory = !_instance._deliverWholeMatchHistory;
        }

        public static void SetWholeMatchRetrievel(bool wholeMatchRetrieval){
            _instance._deliverWholeMatchHistory = wholeMatchRetrieval;
        }

        /// <summary>
        /// Checks finished turns in order and returns the first whose span contains the master
        /// frame. A frame outside every finished turn falls back to LastFullTurnInfo.
        /// </summary>
        public static TurnInfo TurnInfoViaMasterFrame(int frameIdx){
            var outTurnInfo = LastFullTurnInfo();
            foreach (var turn in _instance._finishedTurns){
                if(turn.FrameWithinTurn(frameIdx)){
                    outTurnInfo = turn;
                    break;
                }
            }
            return outTurnInfo;
        }

        //

        protected void EndTurn(){
            var prevTurnInfo = CurrentTurnInfo;
            var turnInfoEmit = prevTurnInfo;
            // The turn ends at the frame before CurrentTimeIDX, and CurrentTimeIDX becomes the
            // next turn's StartFrame. Ending while CurrentTimeIDX is 300 closes the turn at 299
            // and opens the next at 300.
            turnInfoEmit.EndFrame = CurrentTimeIDX - 1;
            _finishedTurns.Add(turnInfoEmit);
            
            _state_lastTurnSimEvents.Clear();
            _state_lastTurnSimEvents.AddRange(_state_currentTurnSimEvents);

            // The new index equals the number of finished turns, so turns are numbered 0, 1, 2 in
            // order.
            _currentTurnInfo = new TurnInfo(){
                StartFrame = CurrentTimeIDX,
                TurnIndex = _finishedTurns.Count,
            };
            _firstTurnFrame = true;
            _state_currentTurnSimEvents.Clear();
            // Emitted after all turn state has moved on, so listeners already see the new turn.
            EventAggregator.Emit(EventDef.TurnIncremented);
        }

        //

        public static float[] RetrieveMatchTimeHistory(){
            // Copies times from frame 0 through the last finished turn's EndFrame inclusive;
            // EndFrame 299 gives 300 values.
            var turnInfo = LastFullTurnInfo();
            int fullTurnIdxLength = turnInfo.EndFrame + 1;
            float[] matchTIdxHist = new float[fullTurnIdxLength];
            Array.Copy(_instance.TimeHistory, matchTIdxHist, fullTurnIdxLength);
            return matchTIdxHist;
        }

        /// <summary>
        /// A pseudo turn spanning frame 0 to the last finished EndFrame. TurnIndex -1 keeps it
        /// distinct from every real turn.
        /// </summary>
        public static TurnInfo WholeMatchTurnInfo(){
            return new TurnInfo(){
                TurnIndex = -1,
                StartFrame = 0,
                EndFrame = LastFullTurnInfo().EndFrame
            };
        }

        

        public static float[] RetrieveTurnTimeHistory(){
            return _instance.GetTurnTimeHistory();
        }

        /// <summary>
        /// Copies the last finished turn's slice of TimeHistory. With no finished turn, indexing at
        /// -1 throws ArgumentOutOfRangeException.
        /// </summary>
        protected float[] GetTurnTimeHistory(){

            int finTurnInfoRef = _finishedTurns.Count - 1;

            var turnInfo = _finishedTurns[finTurnInfoRef];

            float[] turnIdxHist = new float[turnInfo.TurnLength()];

            Array.Copy(
                sourceArray: TimeHistory,
                sourceIndex: turnInfo.StartFrame,
                destinationArray: turnIdxHist,
                destinationIndex: 0,
                length: turnInfo.TurnLength()
            );
            
            return turnIdxHist;
        }


        ///>> -- MAIN SIM LOOP -- <<///

        //This should:
            //Update CurrentTime
            //Advance Airspace
            //Record Time In History
            //Ready Frame To Record (Record After Model)
        //Any visuals are updated by consuming states (via readonly public propery) after sim advance in gameplay/input flow
        public void AdvanceSimulationFrame(){
            // The first call after a reset skips simulation and only records frame 0. Every later
            // call first moves CurrentTimeIDX to the next frame.
            if(NextFrameIDX != 0){
                CurrentTimeIDX = NextFrameIDX; //Advance
                
                //Internal Turn Frame Idx Ref
                if(_firstTurnFrame){
                    CurrentTurn_FrameIDX = 0;
                    _firstTurnFrame = false;
                } else {
                    CurrentTurn_FrameIDX++;
                }

                //Time Ref
                float timeIntervalToUse = FlightModel.Instance().PhysicsTimestep;
                // Each frame's time is the previous frame's time plus the physics timestep: 1.00
                // followed by a 0.02 step records 1.02.
                float timeMinusOneFrame = TimeHistory[CurrentTimeIDX - 1];
                float timeToRecord = timeMinusOneFrame + timeIntervalToUse;
                TimeHistory[CurrentTimeIDX] = timeToRecord;
                // Grows the array once fewer than 10 slots remain past the current frame, before
                // anything writes further ahead.
                if((TimeHistory.Length - CurrentTimeIDX) < 10){ LengthenTimeArray(); }

                //Sim
                SimulateAllPlanes(timeIntervalToUse);
                // Collisions are tested on positions after all planes have moved. The subsystem
                // masters then run in this order with the same timestep.
                SimulateCollisionsBetweenAircraft(timeIntervalToUse);
                    //turrets
                TurretMaster.Instance.SimulateFrame(timeIntervalToUse);
                    //guns
                GunMaster.Instance.SimulateFrame(timeIntervalToUse);
                    //projectiles
                ProjectileMaster.Instance.SimulateFrame(timeIntervalToUse);
                    //debris
                DebrisMaster.Instance.SimulateFrame(timeIntervalToUse);
                    //bails
                BailedPilotMaster.Instance.SimulateFrame(timeIntervalToUse);
                    //fx
                FxMaster.Instance.SimulateFrame(timeIntervalToUse);
                //Fluid Fx (Contrails)
                FluidFxMaster.Instance.SimulateFrame(timeIntervalToUse);
            }
            // Recording happens on every call, including the first, so initial states are stored
            // as frame 0.
            RecordFrame();
            NextFrameIDX++; //PrepareNext
        }


        /// <summary>
        /// Works in two passes over active planes (neither fully destroyed nor escaped). All buff
        /// and pilot-trait modifiers are set first, and only then does any plane move.
        /// </summary>
        protected void SimulateAllPlanes(float frameTimestep){
            var planes = Airspace.AllPlanes();

            //Applies spatial, non-destruction related effects to perform constraint when assessing flight, readying for simulation
            foreach (var plane in planes){
                if(!plane._fullyDestroyed && !plane._isEscaped){
                    plane.AssessBuffConstraints();
                    plane.EvaluatePerformanceModsViaPilotTraits();
                }
            }

            //Simulates planes
            foreach (var plane in planes)
            {
                if(!plane._fullyDestroyed && !plane._isEscaped){
                    AdvanceAircraftFrame(plane, frameTimestep);
                    // Debris spawns only when the plane has flagged it and SimulateDebris is on.
                    if(plane._markForDebrisSpawn && SimulateDebris){
                        plane.SpawnDebris();
                    }
                }
            }
        }

        /// <summary>
        /// Tests each unordered pair of unescaped, undestroyed planes once, since the inner loop
        /// starts after the outer index. For pairs closer than 20 units, it picks the closest pair
        /// of alive damage bits within either bit's damage distance. Each plane then takes damage
        /// equal to the other bit's total HP.
        /// </summary>
        protected void SimulateCollisionsBetweenAircraft(float frameTimestep){
            var aircraftAll = Airspace.AllPlanes();
            for (int planeAidx = 0; planeAidx < aircraftAll.Count; planeAidx++){
                var planeA = aircraftAll[planeAidx];
                if(planeA._simStates.DamageStates.IsEscaped || planeA._simStates.DamageStates.FullyDestroyed) continue;
                var planeAStates = planeA._simStates.PhysicsStates;
                var planeAPos = planeAStates.Position;
                var planeABits = planeA._damageBody._DamageBits;
                var planeABitPoints = planeA.GetDamageBitLocations_World();

                for (int planeBidx = planeAidx + 1; planeBidx < aircraftAll.Count; planeBidx++){
                    var planeB = aircraftAll[planeBidx];
                    if(planeB._simStates.DamageStates.IsEscaped ||planeB._simStates.DamageStates.FullyDestroyed) continue;
                    var planeBStates = planeB._simStates.PhysicsStates;
                    var planeBPos = planeBStates.Position;

                    // Compared with squared distance to avoid a square root: 400 means centres
                    // within 20 units.
                    float minDistGate = 20f * 20f;
                    if((planeBPos - planeAPos).sqrMagnitude < minDistGate){
                        
                        var planeBBits = planeB._damageBody._DamageBits;
                        var planeBBitPoints = planeB.GetDamageBitLocations_World();
                        
                        // Starting bound for the closest-pair search; only pairs already inside a
                        // bit's damage distance reach this comparison.
                        float idxDistSqCheck = 10_000_000f;
                        int planeAHitIdx = -1;
                        int planeBHitIdx = -1;

                        for (int bbA = 0; bbA < planeABitPoints.Count; bbA++)
                        {
                            if(planeABits[bbA].Alive == false) continue;
                            float aBitDistance = planeABits[bbA]._distanceToDamage;
                            float aBitDistanceSq = aBitDistance * aBitDistance;

                            for (int bbB = 0; bbB < planeBBitPoints.Count; bbB++){
                                var planeBDamageBit = planeBBits[bbB];
                                if(planeBDamageBit.Alive == false) continue;

                                float bBitDistance = planeBBits[bbB]._distanceToDamage;
                                float bBitDistanceSq = bBitDistance * bBitDistance;

                                var colliderDiff = planeABitPoints[bbA] - planeBBitPoints[bbB];
                                float sqDiff = colliderDiff.sqrMagnitude;

                                // Bits touch when their separation is inside either bit's
                                // distance: distances 2 and 5 catch a separation of 4, since 16 <
                                // 25.
                                if(sqDiff < bBitDistanceSq || sqDiff < aBitDistanceSq){
                                    if(sqDiff < idxDistSqCheck){
                                        //record bits hit;
                                        idxDistSqCheck = sqDiff;
                                        planeAHitIdx = bbA;
                                        planeBHitIdx = bbB;
                                    }
                                }
                            }
                        }

                        //Hit Found, Damage!
                        if(planeAHitIdx > -1) {
                            float stamp = CurrentSimTime;

                            var planeBBit = planeBBits[planeBHitIdx];
                            var planeABit = planeABits[planeAHitIdx];
                            // Each side's damage is the full HP of the bit it struck, so A's
                            // damage is sized by B's bit and B's by A's.
                            float planeBBitMaxHP = planeBBit.ReferenceComponent._definition.TotalHP;
                            float planeABitMaxHP = planeABit.ReferenceComponent._definition.TotalHP;
                            
                            DamageInfo damageToA 
                            = new DamageInfo{
                                PartType = planeABit.PartType,
                                DamagePoints = planeBBitMaxHP,
                                SimTime = stamp,
                                AttackingPlaneID = planeB.info.AirspaceID,
                                ProjectileID = -1
                            };
                            planeA._damageBody.BitDamagedEvent.Invoke(damageToA);
                            DamageInfo damageToB
                            = new DamageInfo{
                                PartType = planeBBit.PartType,
                                DamagePoints = planeABitMaxHP,
                                SimTime = stamp,
                                AttackingPlaneID = planeA.info.AirspaceID,
                                ProjectileID = -1
                            };
                            planeB._damageBody.BitDamagedEvent.Invoke(damageToB);
                            Debug.Log($"-Collision Recorded-\n{damageToB.ToString()}\n{damageToA.ToString()}");
                        }


                    }
                }
            }
        }


        //

        protected void RecordFrame(){
            //planes = airspace
            Airspace.Instance().RecordSimulationFrame();
            //turrets
            TurretMaster.Instance.RecordFrame();
            //guns
            GunMaster.Instance.RecordFrame();
            //projectiles
            ProjectileMaster.Instance.RecordFrame();
            //fx
            FxMaster.Instance.RecordFrame();
            //debris
            DebrisMaster.Instance.RecordFrame();
            //bails
            BailedPilotMaster.Instance.RecordFrame();
            //fluid sim
            FluidFxMaster.Instance.RecordFrame();
        }

        //-Low level framework to be consumed to simulate local controls of various planes! 
        public static void AdvanceAircraftFrame(Aircraft planeToSimulate, float frameTimestep){
            // Steps one aircraft. It resolves inputs (autopilot, pilot death or blackout), decides
            // on ejection, then computes and integrates flight derivatives and stores the new
            // physics state. Afterwards it runs stress, pilot, ejection and bounds checks.
            // SimulationRunner also calls this directly.
            var stateToSim = planeToSimulate._simStates.PhysicsStates;
            ControlInputs flightInputs = planeToSimulate.ControlInputCommands;
            
            //Pilot Assertions
            //AI LOCK BYPASS
            if(flightInputs.AllowAutopilotControl || planeToSimulate.ForceTargetLock){
                // Autopilot or a forced lock replaces pitch, roll, yaw and throttle with chase
                // inputs; other inputs such as FireGuns are kept.
                var chaseInputs = planeToSimulate.ChaseTarget();
                flightInputs.Pitch = chaseInputs.Pitch;
                flightInputs.Roll = chaseInputs.Roll;
                flightInputs.Yaw = chaseInputs.Yaw;
                flightInputs.Throttle = chaseInputs.Throttle;
            }
            AircraftPilotStates pilotStates = planeToSimulate._simStates.PilotStates;
            // Checked after the autopilot override, so a dead pilot always ends with zeroed stick
            // inputs and no guns, bailout or autopilot. Throttle is left as it was.
            if(pilotStates.Alive == false){
                flightInputs.Pitch = 0f;
                flightInputs.Roll = 0f;
                flightInputs.Yaw = 0f;
                flightInputs.FireGuns = false;
                flightInputs.Bailout = false;
                flightInputs.AllowAutopilotControl = false;
            } else if(pilotStates.IsPassedOut){
                flightInputs = flightInputs.PilotPassedOut(); //N.B. No longer mutating reference param
            }
            // Stored in the state passed to CalculateDerivatives, so the adjusted inputs travel
            // with that state.
            stateToSim.ControlInputCommands = flightInputs; //Passes mutated field forward

            DamageModification cumulativeDamageModification = planeToSimulate.CumulativeDamageModification();
            AircraftPerformanceMods performanceMods = planeToSimulate.MyPerformanceMods();
            bool damageStressForcedBail = planeToSimulate.ShouldBail();

            // Ejection, whether requested or forced by damage stress, starts only for a plane that
            // is still controlled.
            if(flightInputs.Bailout || damageStressForcedBail){
                if(planeToSimulate._simStates.IsControlled) {
                    planeToSimulate.InitiateEjection();
                }
            }

            //Plane's sub-cmpts update current state as today's starting point
            AircraftStateDerivatives calculatedDerivatives = FlightModel.CalculateDerivatives(
                planeToSimulate.AircraftDefinition().AeroDefinition,
                stateToSim,
                flightInputs,
                frameTimestep,
                cumulativeDamageModification,
                performanceMods
            );

            //Integrate full flight physics
            AircraftPhysicsStates newState = FlightModel.IntegrateAircraftStates(
                stateToSim,
                calculatedDerivatives,
                frameTimestep
            );
            
            // Set before the stress, pilot, ejection and bounds checks, which all act on the new
            // state.
            planeToSimulate.SetSimPhysicsState(newState);

            //After new state is locked in, evaluate this plane vs new BS
            //If there's a way to move this outside plan level (N.B. Think it's a whole-airspace job), then two aircraft could exceed bounding box
            planeToSimulate.ExplosionsAndStressComponents(newState, frameTimestep);

            //Applies pilot condition bins (and later, man_performance mods)
            planeToSimulate.RunPilotSimulation(newState, performanceMods);

            //Advance Plane World/Phys/Flight Bound and Independent States (e.g. Pitch, Bitstate/Modstate, Damagestate, etc.)
            planeToSimulate.IntegrateEjection(frameTimestep);
            //Ejected pilots integrated at high level framework (see past three lines also)

            //Checks to see if plane can escape bounds now and evals bool
            CheckAircraftOutOfBounds(planeToSimulate);
        }

        /// <summary>
        /// Marks the plane escaped only when all three hold: the airspace allows escape, the
        /// plane's current input states ask for it, and the plane is controlled by a conscious
        /// pilot.
        /// </summary>
        private static void CheckAircraftOutOfBounds(Aircraft planeToSimulate){
            bool canEscape = Airspace.AircraftCanEscape(planeToSimulate);
            bool attemptEscape = planeToSimulate._simStates.PhysicsStates.ControlInputStates.TryEscape;
            bool isControlledFixed = planeToSimulate._simStates.IsControlled
            && planeToSimulate._simStates.PilotStates.IsConscious;
            
            if (isControlledFixed && canEscape && attemptEscape){
                planeToSimulate.MarkEscaped();
            }
        }


        /// <summary>
        /// Events accumulate for the current turn until EndTurn moves them to LastTurnEvents. Uses
        /// _instance directly, so the singleton must already exist.
        /// </summary>
        public static void ReportSimEvent(SimEvent eventReported){
            _instance._state_currentTurnSimEvents.Add(eventReported);
        }


    }
}
