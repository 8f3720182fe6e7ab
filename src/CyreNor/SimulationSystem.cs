/*
 * Generic base for systems that step many simulation objects and can replay their past states.
 * Registered objects get sequential IDs, and each ID owns a state array indexed by absolute sim
 * frame. A normal step is SimulateFrame followed by RecordFrame, which stores each object's
 * current state at the frame index. Entering Review mode copies one turn's slice of every history
 * into the objects. ScrubToAbsoluteFrame then converts an absolute frame into an index within that
 * slice. ResetStates destroys the live objects and discards all IDs, definitions and histories.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class SimulationSystem < SimObjectClass, SimObjectState, SimObjectDefinition > : MonoBehaviour where SimObjectClass : SimulationObject<SimObjectState, SimObjectDefinition>
    {
        // Manage scene objects
        protected int _nextID = 0;

        /// <summary>
        /// Kept in registration order; SimulateFrame, RecordFrame and scrubbing all walk it.
        /// </summary>
        protected List < SimObjectClass > _liveSimObjects;

        // collection of simObjects
        protected Dictionary < int, SimObjectDefinition > _definitionDictionary;
        
        /// <summary>
        /// Keyed by ID. Each array starts at 1000 entries and is grown in RecordFrame when the
        /// master time history gets longer.
        /// </summary>
        protected Dictionary <int, SimObjectState[]> _stateDictionary_simObject;

        protected TurnInfo _loadedTurnInfo;

        void Awake ()
        {
            ResetStates();
        }

        public virtual void ResetStates () 
        {
            _nextID = 0;
            
            // Go through the live objects, destroying them
            if (_liveSimObjects != null)
            {
                // Walking backwards lets RemoveAt drop each entry without shifting the ones still
                // to be visited.
                for (int i = _liveSimObjects.Count - 1; i > -1; i--)
                {
                    Destroy (_liveSimObjects[i].gameObject);
                    _liveSimObjects.RemoveAt(i);
                }
            }

            _liveSimObjects = new List<SimObjectClass> ();
            _definitionDictionary = new Dictionary<int, SimObjectDefinition> ();
            _stateDictionary_simObject = new Dictionary<int, SimObjectState[]> ();
        }

        public virtual void RegisterSimObject (SimObjectClass objectToRegister)
        {
            // Every call issues a new ID, even for an object already in the list. Remove followed
            // by Add keeps a single list entry and moves it to the end.
            int id = _nextID;
            objectToRegister.SetID (id);
            _liveSimObjects.Remove (objectToRegister);
            _liveSimObjects.Add (objectToRegister);

            SimObjectState[] states = new SimObjectState[1000];
            _stateDictionary_simObject.Add (id, states);

            _definitionDictionary.Add (id, objectToRegister.Definition);
            _nextID++;
        }

        public void SetAirspaceMode (AirspaceMode modeToSet)
        {
            // Preview and Live both show the current simulated state, and only Review loads
            // recorded history. Any other mode does nothing.
            switch (modeToSet)
            {
                case AirspaceMode.Preview:
                MakeSimulationStateVisisble ();
                break;
                case AirspaceMode.Live:
                MakeSimulationStateVisisble ();
                break;
                case AirspaceMode.Review:
                LoadHistoryIntoObjects ();
                break;
            }
        }

        public void MakeSimulationStateVisisble ()
        {
            int coutAircraft = _liveSimObjects.Count;
                    
            for (int i = 0; i < coutAircraft; i++)
            {
                _liveSimObjects[i].MakeSimulationStateVisible();
            }
        }

        public virtual void SimulateFrame (float timestep)
        {
            int countSimObjects = _liveSimObjects.Count;

            for (int idx = 0; idx < countSimObjects; idx++)
            {
                _liveSimObjects [idx].SimulateFrame(timestep);
            }
        }

        public virtual void RecordFrame ()
        {
            // States are stored at the absolute frame number, so array length must cover that
            // index. If TimeHistory grows to 1200 while an array holds 1000, a 1200-entry array
            // replaces it, with the first 1000 states copied.
            int simFrame = SimulationMaster.CurrentSimFrame_Absolute;
            float simTime = SimulationMaster.CurrentSimTime;
            int historyLength = SimulationMaster.Instance().TimeHistory.Length;

            foreach (SimObjectClass simObject in _liveSimObjects)
            {
                SimObjectState objectState = simObject.SimulationState;
                int objectID = simObject.ID;

                if (historyLength > _stateDictionary_simObject[objectID].Length)
                {
                    SimObjectState[] newTransformArray = new SimObjectState [historyLength];
                    System.Array.Copy(_stateDictionary_simObject[objectID], newTransformArray, _stateDictionary_simObject[objectID].Length);
                    _stateDictionary_simObject [objectID] = newTransformArray;
                }
                
                _stateDictionary_simObject[objectID][simFrame] = objectState;
            }
        }

        /// <summary>
        /// Keeps the loaded range as the scrub reference, so ScrubToAbsoluteFrame measures offsets
        /// from the start of the frames actually loaded.
        /// </summary>
        protected virtual void LoadHistoryIntoObjects ()
        {
            TurnInfo framesToLoad = SimulationMaster.LastFullTurnInfo();

            _loadedTurnInfo = framesToLoad;

            if (SimulationMaster.Instance().DeliveringWholeHistory == true)
            {                
                framesToLoad = SimulationMaster.WholeMatchTurnInfo();
                _loadedTurnInfo = framesToLoad;
            }

            int startFrame = framesToLoad.StartFrame;
            int endFrame = framesToLoad.EndFrame;

            // The range is inclusive. With StartFrame 100 and EndFrame 149, 50 states are copied
            // starting from absolute index 100.
            int historyLength = endFrame - startFrame + 1;

            SimObjectState[] objectHistory = new SimObjectState[historyLength];

            foreach (SimObjectClass simObject in _liveSimObjects)
            {
                int objectID = simObject.ID;
                
                if (_stateDictionary_simObject.ContainsKey (objectID) == true)
                {
                    System.Array.Copy(_stateDictionary_simObject [objectID], startFrame, objectHistory, 0, historyLength);
                }

                simObject.LoadHistoryStates(objectHistory);
            }
        }

        public void ScrubToAbsoluteFrame (int scrubFrame_Absolute)
        {
            int startFrame = _loadedTurnInfo.StartFrame;
            
            // Example: with 100 as the loaded start, absolute frame 130 becomes relative frame 30.
            // _loadedTurnInfo is only set by LoadHistoryIntoObjects, so it must run first.
            int scrubFrame_TurnRelative = scrubFrame_Absolute - startFrame;
            ScrubToFrame_TurnRelative (scrubFrame_TurnRelative);
        }

        public void ScrubToFrame_TurnRelative (int scrubFrame_TurnRelative)
        {
            foreach (SimObjectClass simObject in _liveSimObjects)
            {
                simObject.ScrubToLoadedFrame(scrubFrame_TurnRelative);
            }
        }
    }
}
