using System;
using UnityEngine;
using CyreNor;

namespace CyreNor{
    /// <summary>
    /// Base for pooled objects that keep a live simulation state, a visible state, and a per-frame
    /// history of states for scrubbing.
    /// </summary>
    public abstract class PoolingObject<PoolObjDefinition, PoolObjState, PoolObjSchema> : MonoBehaviour
    where PoolObjDefinition : struct, IPoolObjDefConstraints<PoolObjSchema>
    where PoolObjSchema : IPoolObjSchemaConstraints{

        [SerializeField] protected PoolObjDefinition _definition;
        public PoolObjDefinition Definition{get{return _definition;}}

        /// <summary>
        /// Stays -1 until an ID is assigned.
        /// </summary>
        protected int _ID = -1;
        public int ID { get{return _ID;} }
        public PoolObjSchema Schema { get { return _definition.GetSchema();} }

        protected PoolObjState _simulationState;
        protected PoolObjState _visibleState;
        protected PoolObjState[] _stateHistory = new PoolObjState[0];
        public PoolObjState SimulationState { get{ return _simulationState;} }
        public PoolObjState VisibleState { get { return _visibleState; } }
        public PoolObjState[] StateHistory { get { return _stateHistory; } }

        public void SetSimulationState(PoolObjState stateToSetSimulation){
            _simulationState = stateToSetSimulation;
            MakeSimulationStateVisible();
        }

        public void MakeSimulationStateVisible(){
            SetVisibleState(_simulationState);
        }

        public void SetVisibleState(PoolObjState stateToSetVisible){
            _visibleState = stateToSetVisible;
        }

        public void LoadHistoryStates(PoolObjState[] statesToLoad){
            // Precondition: statesToLoad must hold at least one state, or reading the last entry
            // below throws.
            _stateHistory = new PoolObjState[statesToLoad.Length]; //Generate new sim state (THIS MATTERS WHEN UPDATE LOOP REPLAYS INTO EXISTING OBJECTS)
            Array.Copy(statesToLoad, _stateHistory, statesToLoad.Length); //Deep copy into _stateHistory
            // After loading, the object shows the final frame of the loaded range until something
            // scrubs it.
            SetVisibleState(_stateHistory[_stateHistory.Length-1]); //Set current visible state to end state  
        }

        /// <summary>
        /// Out-of-range frames are clamped to the first or last history entry. An empty history
        /// still throws.
        /// </summary>
        public void ScrubToFrame(int frameIdx){
            if(frameIdx < 0) frameIdx = 0;
            else if(frameIdx >= _stateHistory.Length) frameIdx = _stateHistory.Length - 1;

            PoolObjState eventState = _stateHistory[frameIdx];
            SetVisibleState(eventState);
        }

        public abstract bool IsAliveInSimStates();

        public abstract void SetDefinition(PoolObjDefinition definition);

        //Called on spawn to setup on first frame (differes from constructor which sets up larger class scope on pool gen)
        public abstract void InitializeLive(PoolObjDefinition definitionToSet);

        //On each update frame, use visible state to update whatever visuals need updating
        public abstract void UpdateVisuals();

    }
}
