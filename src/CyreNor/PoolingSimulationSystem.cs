/*
 * Manages a pool of Unity components that share one definition, state and schema family. Objects
 * spawn live, reusing a dormant object with an equal schema when one exists. RecordFrame stores
 * each live object's simulation state per ID, along with a frame-span summary, its definition and
 * a per-turn list of live IDs. In review, LoadTurnManifest matches the live list against one
 * turn's IDs: unlisted objects are retired and missing ones are rebuilt from the libraries.
 * ScrubToFrame then moves every live object to one frame. Subclasses supply definition generation
 * and per-frame simulation, and Update pushes visible state to visuals each Unity frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor{

    /// <summary>
    /// Frame span of one pooled object in master-frame indices. RecordFrame sets FirstFrame to the
    /// start of the turn in which the object was first recorded, and moves LastFrame forward on
    /// each recorded frame.
    /// </summary>
    [Serializable]
    public struct PoolObjectSummary
    {
        public int FirstFrame;
        public int LastFrame;
        
        /// <summary>
        /// This is the difference of the bounds, not an inclusive count: FirstFrame 100 and
        /// LastFrame 104 give 4, although five frames are covered.
        /// </summary>
        public int Length
        {
            get { return LastFrame - FirstFrame; }
        }
    }

    public abstract class PoolingSimulationSystem<
        PoolObjectClass,                    //PoolingObject-type descendant (e.g. HitSpark, Projectile, etc.)
        PoolObjectState,                    //Struct containing cmpt's definition enum and any states to save/restore for rewind (e.g. Position, Rotation, LifeState)
        PoolObjectDefinition,               //Struc defining core type (e.g. SparkType, ProjectileType, etc.) + extends IDefinitionConstraint
        PoolObjectSchema,                   //Stores specific stateful details about this category of pool obj (e.g. ErrorSpark <: HitSpark) + extends ISchemaConstraint 
        PoolObjectSpawnDetails              //Temp data struct to retain details about object before instantiation that are relevant to its spawn conditions (e.g. the wing in question that drove a HitSpark. Differs from object INSTANTIATION), NOT serialized
    > : MonoBehaviour
    where PoolObjectClass : PoolingObject<PoolObjectDefinition, PoolObjectState, PoolObjectSchema>
    where PoolObjectDefinition : struct, IPoolObjDefConstraints<PoolObjectSchema>
    where PoolObjectSchema : IPoolObjSchemaConstraints
    where PoolObjectSpawnDetails : struct
    {
        //  -- RUNTIME STATES -- //

        //Getters/Setters
        public List<PoolObjectClass> LiveObjects {get{ return _liveObjects;} }
        /// <summary>
        /// Objects currently driven by this system; Update calls UpdateVisuals on each entry every
        /// Unity frame.
        /// </summary>
        protected List<PoolObjectClass> _liveObjects = new List<PoolObjectClass>();
        /// <summary>
        /// Retired instances kept for reuse; both spawn paths search them from the end for a
        /// matching schema before instantiating a new prefab.
        /// </summary>
        protected List<PoolObjectClass> _dormantObjects = new List<PoolObjectClass>();

        //Utilities
        protected int _nextSpawnID;
        /// <summary>
        /// Guards the read-then-increment in GetNextID so two threads cannot receive the same ID.
        /// </summary>
        private object _LOCK_nextID = new object();
        /// <summary>
        /// Last frame index passed to ScrubToFrame, relative to _historyScrubTurnInfo.
        /// </summary>
        protected int _lastScrubIndex;
        /// <summary>
        /// Turn whose manifest was last loaded; ScrubToFrame reloads only when the scrubbed frame
        /// falls in a different turn.
        /// </summary>
        protected int _lastTurnManifestLoadIndex;
        /// <summary>
        /// Per object ID: recorded states, where index 0 is that object's summary FirstFrame.
        /// RecordFrame grows the array while the object stays live.
        /// </summary>
        public Dictionary<int, PoolObjectState[]> _stateLibrary { get; protected set; }
        public Dictionary<int, PoolObjectDefinition> _definitionLibrary { get; protected set; }
        public Dictionary<int, PoolObjectSummary> _summaryLibrary { get; protected set; }
        /// <summary>
        /// Per turn index: the IDs that were live at that turn's most recent RecordFrame. Each
        /// recording replaces the whole list for the current turn.
        /// </summary>
        public Dictionary<int, List<int>> _objectManifestPerTurn { get; protected set; }

        /// <summary>
        /// Span that scrub frame indices are relative to: either the last finished turn or the
        /// whole match, chosen when entering Review mode.
        /// </summary>
        protected TurnInfo _historyScrubTurnInfo;

        //  -- REQUIRED METHODS TO SET SPECIFIC DES FOR PLANE/TURRET/ETC. POOL -- //

        public abstract PoolObjectDefinition GenerateDefinition(PoolObjectSchema schema, PoolObjectSpawnDetails spawnDetails);

        //  -- CORE SIM LOOP METHODS & REFS -- //

        //Called by Master Runner for entire class pool
        //Call on validation frames (setting definition) OR on live, directly after parent class advances from schema
        public abstract void SimulateFrame(float timestep);


        //  -- CORE CLASS FUNCS -- //

        protected virtual void Awake(){
            // Runs on creation so the libraries exist before any spawn or RecordFrame call.
            ResetStates();
        }

        /// <summary>
        /// Clears all recorded history, destroys every pooled GameObject (live and dormant), and
        /// restarts ID allocation at 0. It is virtual so subclasses can clear their own state as
        /// well.
        /// </summary>
        public virtual void ResetStates(){
            _stateLibrary = new Dictionary<int, PoolObjectState[]>();
            _definitionLibrary = new Dictionary<int, PoolObjectDefinition>();
            _summaryLibrary = new Dictionary<int, PoolObjectSummary>();

            _objectManifestPerTurn = new Dictionary<int, List<int>>();

            // Walks backwards so each RemoveAt leaves the entries still to be visited in place.
            if(_liveObjects != null)
            for (int i = _liveObjects.Count-1; i > -1; i--)
            {
                Destroy(_liveObjects[i].gameObject);
                _liveObjects.RemoveAt(i);
            }
            _liveObjects = new List<PoolObjectClass>();

            if(_dormantObjects != null)
            for (int i = _dormantObjects.Count-1; i > -1; i--)
            {
                Destroy(_dormantObjects[i].gameObject);
                _dormantObjects.RemoveAt(i);
            }
            _dormantObjects = new List<PoolObjectClass>();

            _nextSpawnID = 0;
        }


        //  -- Unity World-State Sync Wrapper (e.g. Rotation, Velocity for Flat Body, Transform Pos/Rot, etc. as Relevant --

        void Update(){
            for (int i = 0; i < _liveObjects.Count; i++)
            {
                _liveObjects[i].UpdateVisuals();
            }        
        }

        //  -- AIRSPACE INTERFACE --  //

        //Called to sync .LiveObjects and their .VisibleState with the airspace mode
        public void SetAirspaceMode(AirspaceMode modeToSet){
            // Preview and Observe show simulation state and retire dead objects to the dormant
            // pool. Live only shows simulation state. Review switches to recorded history.
            switch (modeToSet)
            {
                case AirspaceMode.Preview:
                case AirspaceMode.Observe:
                    //Set vis state, clean up livedays
                    for (int i = (_liveObjects.Count-1); i > -1 ; i--){
                        var objInstance = _liveObjects[i];
                        objInstance.MakeSimulationStateVisible();
                        // An object that is no longer alive in its sim states leaves the live
                        // list, so Update stops driving it and a later spawn can reuse it.
                        if(!objInstance.IsAliveInSimStates()) {
                            _liveObjects.Remove(objInstance);
                            _dormantObjects.Add(objInstance);
                        }
                    }
                    break;
                // Live mode resyncs visible state but keeps dead objects in the list.
                case AirspaceMode.Live:
                    for (int i = (_liveObjects.Count-1); i > -1 ; i--){
                        _liveObjects[i].MakeSimulationStateVisible();
                    }
                    break;
                case AirspaceMode.Review:
                    // The manifest loaded is always the last finished turn's, or the current
                    // turn's if none has finished. The scrub span, however, becomes the whole
                    // match when whole-history delivery is on.
                    var turnInfo = SimulationMaster.LastFullTurnInfo();
                    if(SimulationMaster.Instance().DeliveringWholeHistory){
                        _historyScrubTurnInfo = SimulationMaster.WholeMatchTurnInfo();
                    } else {
                        _historyScrubTurnInfo = turnInfo;
                    }
                    LoadTurnManifest(turnInfo.TurnIndex);
                    break;
            }
        }

        /// <summary>
        /// Returns the counter and then increments it, so after a reset the first three calls give
        /// 0, 1 and 2.
        /// </summary>
        protected int GetNextID(){
            lock (_LOCK_nextID)
            {
                int outID = _nextSpawnID;
                _nextSpawnID ++;
                return outID;
            }
        }

        /// <summary>
        /// Takes the most recently retired dormant object whose Schema equals the requested one;
        /// otherwise it instantiates the schema's prefab under this transform. In both cases the
        /// subclass builds a fresh definition, and InitializeLive applies it before the object
        /// joins the live list.
        /// </summary>
        public PoolObjectClass SpawnNewObject(PoolObjectSchema schema, PoolObjectSpawnDetails spawnDetails){
            PoolObjectClass newObj = default(PoolObjectClass);
            int dormObjCountLessOne = _dormantObjects.Count -1;
            bool foundExistingDormant = false;
            // The backward scan stops at the first match, so RemoveAt never disturbs entries still
            // to be checked.
            for (int i = dormObjCountLessOne; i > -1; i--)
            {
                if(_dormantObjects[i].Schema.Equals(schema)){
                    newObj = _dormantObjects[i];
                    _dormantObjects.RemoveAt(i);
                    foundExistingDormant = true;
                    break;
                }
            }
            if(!foundExistingDormant)
            newObj = Instantiate(schema.GetVisualPrefab(), transform).AddComponent<PoolObjectClass>();
            var newDef = GenerateDefinition(schema, spawnDetails);
            newObj.InitializeLive(newDef);
            _liveObjects.Add(newObj);

            return newObj;
        }


        /// <summary>
        /// Recreates a recorded object for review. It reuses a dormant object with the stored
        /// definition's schema or instantiates the prefab, applies the stored definition with
        /// SetDefinition rather than InitializeLive, and then loads the object's recorded history.
        /// </summary>
        protected void SpawnFromHistory(int objectKey){

            var objDef = _definitionLibrary[objectKey];
            var objSchema = objDef.GetSchema();
       
            PoolObjectClass newObj = default(PoolObjectClass);
            bool foundExistingDormant = false;
            for (int i = _dormantObjects.Count-1; i > -1; i--)
            {
                // Compares through the dormant object's definition, which is the same value its
                // Schema property returns.
                if(_dormantObjects[i].Definition.GetSchema().Equals(objSchema)){
                    newObj = _dormantObjects[i];
                    _dormantObjects.RemoveAt(i);
                    foundExistingDormant = true;
                    break;
                }
            }
            if(!foundExistingDormant)
            newObj = Instantiate(objSchema.GetVisualPrefab()).AddComponent<PoolObjectClass>();

            // LoadHistoryIntoSingleObject looks up the libraries by the object's ID, so that ID
            // must equal objectKey by this point or the lookup throws.
            newObj.SetDefinition(objDef);
            LoadHistoryIntoSingleObject(newObj);

            _liveObjects.Add(newObj);
        }

        //  -- HISTORY REVIEW/SCRUB INTERFACE -- //

        //Frame idx = relative to TurnInfo
        //Always keyed from HistorySystemScrubber
        public void ScrubToFrame(int frameIdx){

            // Converts the turn-relative index to a master frame: StartFrame 300 and frameIdx 12
            // give 312, which then picks the turn containing that frame.
            int currentTurnFrame = _historyScrubTurnInfo.StartFrame + frameIdx;

            var currentFrameTurnInfo = SimulationMaster.TurnInfoViaMasterFrame(currentTurnFrame);
            int currentTurnIndex = currentFrameTurnInfo.TurnIndex;

            // Only a change of turn triggers a manifest reload, which rebuilds the live set.
            if(currentTurnIndex  != _lastTurnManifestLoadIndex){ // -- Does runtime manifest match current turn state?
                LoadTurnManifest(currentTurnIndex);
            }

            // Objects move to the frame only in Review mode; the manifest may still reload in
            // other modes.
            if(Airspace.GetMode() == AirspaceMode.Review)
            foreach(var obj in _liveObjects){
                // Passes the same turn-relative index; each object clamps it into its loaded
                // history.
                obj.ScrubToFrame(frameIdx);
            }

            _lastScrubIndex = frameIdx;
        }

        protected void LoadTurnManifest(int turnIndex){
            //Fetch manifest for currentTurnIndex      
            var manifestCopy = new List<int>();
            // Copying lets matched IDs be crossed off without altering the stored manifest. The
            // dictionary indexer throws KeyNotFoundException if nothing was recorded for
            // turnIndex.
            manifestCopy.AddRange(_objectManifestPerTurn[turnIndex]);

            //Check Manifest List / Live Obj ID Match
            for (int i = _liveObjects.Count-1; i>-1; i--){
                var obj = _liveObjects[i];
                int objId = obj.ID;
                // A live object listed in the manifest gets its history reloaded for the current
                // scrub span; any other object is reset and retired.
                if(manifestCopy.Contains(objId)){
                    LoadHistoryIntoSingleObject(obj);
                    manifestCopy.Remove(objId);
                } else {
                    // Pushes a default state through one visual update before Update stops driving
                    // the object.
                    obj.SetVisibleState(default(PoolObjectState));
                    obj.UpdateVisuals();
                    _liveObjects.RemoveAt(i);
                    _dormantObjects.Add(obj);
                }
            }

            //Remaining objects in list need to be spawned
            foreach (var unMatched in manifestCopy)
            {
                // IDs left over have no live object yet, so each is rebuilt from the libraries.
                SpawnFromHistory(unMatched);
            }

            //Sync ref
            _lastTurnManifestLoadIndex = turnIndex;
        }


        /// <summary>
        /// Builds an array as long as the scrub turn's TurnLength, aligned so index 0 is the turn's
        /// StartFrame, and hands it to the object, which then shows its last entry. Slots where the
        /// object has no recorded state stay default.
        /// </summary>
        protected virtual void LoadHistoryIntoSingleObject(PoolObjectClass objectInstance){

            int adjustedFrameEnd = _historyScrubTurnInfo.TurnLength();
            int globalTurnStart = _historyScrubTurnInfo.StartFrame; //Objects can start at -1, which is lower than this 
            int objId = objectInstance.ID;

            var obj_summary = _summaryLibrary[objId];

            var adjHistScenario = new PoolObjectState[adjustedFrameEnd];
            var objHistLib = _stateLibrary[objId];
            
            // catchupOffset is how far into the object's history the turn begins. Example:
            // FirstFrame 100 with 80 stored states, turn StartFrame 150 and length 60 give offset
            // 50 and length min(60, 30) = 30, so states 50..79 fill slots 0..29 and slots 30..59
            // stay default.
            int catchupOffset = globalTurnStart - obj_summary.FirstFrame;
            int catchupLength = Math.Min(adjustedFrameEnd, objHistLib.Length - catchupOffset);
            if(catchupOffset > -1) {
                if(catchupLength > 0) Array.Copy(objHistLib, catchupOffset, adjHistScenario, 0, catchupLength);
            }
            else {
                // The object begins after the turn start. With turn StartFrame 0 and FirstFrame
                // 40, secondaryOffset is 40, and summary Length states are copied starting at slot
                // 40.
                int secondaryOffset = obj_summary.FirstFrame - globalTurnStart;
                Array.Copy(objHistLib, 0, adjHistScenario, secondaryOffset, obj_summary.Length); // -- if it should start earlier, then high.
            }

            objectInstance.LoadHistoryStates(adjHistScenario);
        }

        /// <summary>
        /// Runs once per master frame, after simulation. Stores each live object's SimulationState
        /// at an index relative to its FirstFrame, then sets the current turn's manifest to every
        /// live ID.
        /// </summary>
        public void RecordFrame(){
            int currentSimIdxM = SimulationMaster.Instance().CurrentTimeIDX;
            int currentTotalSimIdxM = SimulationMaster.Instance().TimeHistory.Length;
            var currentTurnInfo = SimulationMaster.CurrentTurnInfo;
            // currentTotalSimIdxM is the time array's allocated length, not the current frame. New
            // histories are therefore sized up to that capacity: 10,000 slots with StartFrame 300
            // gives 9,700.
            int activeFrame = currentTotalSimIdxM - currentTurnInfo.StartFrame;

            int currTurnIndex = currentTurnInfo.TurnIndex;

            var onLiveManifest = new List<int>();
            foreach (var obj in _liveObjects){
                int _ID = obj.ID;
                onLiveManifest.Add(_ID);
                var _def = obj.Definition;
                // FirstFrame is the turn start, not the frame the object appeared, so an object
                // spawned mid-turn has default states in its leading slots.
                var newSummary = new PoolObjectSummary(){
                    FirstFrame = currentTurnInfo.StartFrame,
                    LastFrame = currentSimIdxM,
                };
                
                // The first sighting of an ID registers its history, summary and definition; later
                // frames only move LastFrame forward.
                if(!_stateLibrary.ContainsKey(_ID)){
                    var startPoint = new PoolObjectState[activeFrame];
                    _stateLibrary.Add(_ID, startPoint);
                    _summaryLibrary.Add(_ID, newSummary);
                    _definitionLibrary.Add(_ID, _def);
                } else {
                    newSummary = _summaryLibrary[_ID]; //Struct copy, written back below
                    newSummary.LastFrame = currentSimIdxM;
                }

                //Lengthen history as necessary
                int activeFrameGlobal = currentTotalSimIdxM - _summaryLibrary[_ID].FirstFrame;

                // Grows the history when the time array has outgrown it, copying old states so
                // existing indices keep their frames.
                if(activeFrameGlobal > _stateLibrary[_ID].Length){
                    var hist_ref = new PoolObjectState[activeFrameGlobal];
                    Array.Copy(_stateLibrary[_ID], hist_ref, _stateLibrary[_ID].Length);
                    _stateLibrary[_ID] = hist_ref;
                }

                // Slot for this frame: current frame 312 with FirstFrame 300 writes slot 12.
                int libFrameRefLocal = currentSimIdxM - _summaryLibrary[_ID].FirstFrame;

                //Record
                var objState = obj.SimulationState;
                _stateLibrary[_ID][libFrameRefLocal] = objState;
                _summaryLibrary[_ID] = newSummary; //Writes back the edited struct, per above
            }

            // The list is replaced wholesale, so a turn's manifest ends up as the live set at the
            // last frame recorded in that turn.
            if(_objectManifestPerTurn.ContainsKey(currTurnIndex)){
                _objectManifestPerTurn[currTurnIndex] = onLiveManifest;
            } else {
                _objectManifestPerTurn.Add(currTurnIndex, onLiveManifest);
            }

        }
    }
}
