/*
 * Generic base for simulated objects that keeps a definition, an ID, the latest simulated state,
 * the state being shown and a loaded state history. Subclasses advance the simulation in
 * SimulateFrame and draw the visible state in UpdateVisuals, which Update calls every frame.
 * Setting a simulation state also makes it visible, while ScrubToLoadedFrame shows a past state
 * without touching the simulation state.
 */
using System;
using UnityEngine;

public abstract class SimulationObject<SimObjectState, SimObjectDefinition> : MonoBehaviour
{
    public SimObjectDefinition Definition => _definition;
    [SerializeField] protected SimObjectDefinition _definition;

    public int ID => _ID;
    /// <summary>
    /// Stays -1 until SetID is called.
    /// </summary>
    protected int _ID = -1;


    public SimObjectState SimulationState => _simulationState;
    protected SimObjectState _simulationState;

    public SimObjectState VisibleState => _visibleState;
    protected SimObjectState _visibleState;

    public SimObjectState[] StateHistory { get => _stateHistory; }
    /// <summary>
    /// Starts empty, so scrubbing logs an error until LoadHistoryStates has run.
    /// </summary>
    protected SimObjectState[] _stateHistory = new SimObjectState[0];

    public void SetDefinition(SimObjectDefinition definition)
    {
        _definition = definition;
    }

    public void SetID(int id)
    {
        _ID = id;
        
    }
    private void Update()
    {
        UpdateVisuals();
    }
    protected abstract void UpdateVisuals();
    public abstract void SimulateFrame(float timestep);
    public void SetSimulationState(SimObjectState stateToSetSimulation)
    {
        _simulationState = stateToSetSimulation;
        MakeSimulationStateVisible();
    }
    public void MakeSimulationStateVisible()
    {
        SetVisibleState(_simulationState);
    }

    public void SetVisibleState(SimObjectState stateToSetVisible)
    {
        _visibleState = stateToSetVisible;
    }

    public void LoadHistoryStates(SimObjectState[] statesToLoad)
    {
        _stateHistory = new SimObjectState[statesToLoad.Length];
        // Copies the array, so later changes to the caller's array leave the history unchanged.
        Array.Copy(statesToLoad, _stateHistory, statesToLoad.Length);
    }
    public void ScrubToLoadedFrame(int scrubFrameIndex)
    {
        if (scrubFrameIndex < _stateHistory.Length)
        {
            SetVisibleState(_stateHistory[scrubFrameIndex]);
        }
        else
        {
            Debug.LogError("Attempt to scrub " + gameObject.name + " to unloaded frame index: " + $"ID[{_ID}]   FRAME[{scrubFrameIndex}]\n" + $"Total Frame Count: {_stateHistory.Length}");
        }
    }

}
