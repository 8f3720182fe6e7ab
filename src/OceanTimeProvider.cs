/*
 * Feeds the Crest ocean its time from the simulation's visible time. For the first 300 frames
 * after start, or after an atmospheric preset loads, DeltaTime passes Unity's delta straight
 * through. After that it reports 0 in frames where the simulation time did not move since the
 * previous Update, and Unity's delta otherwise.
 */
using Crest;
using UnityEngine;

public class OceanTimeProvider : TimeProviderBase
{
    private const bool USE_COMPLICATED_TIME = true;
    private const int FRAME_COUNT_FOR_PRE_COOK = 300;
    private int _elapsedFrames = 0;
    private float _calculatedDeltaTime = 0;
    private float _timeLastFrame = 0;
    
    public override float CurrentTime => CyreNor.SimulationMaster.VisibleSimTime;
    public override float DeltaTime => GetComplicatedDeltaTime();

    private float GetComplicatedDeltaTime()
    {
        //Unity is bad at deltaTime on the init frames, so return deltas we can trust for a while.
        if (_elapsedFrames < FRAME_COUNT_FOR_PRE_COOK)
        {
            return Time.deltaTime;
        }

        // Zero means the visible simulation time did not change between the last two Updates.
        if (_calculatedDeltaTime == 0)
        {
            return 0;
        }

        return Time.deltaTime;
    }

    private void Awake()
    {
        // Each preset load restarts the 300-frame window; OnDestroy removes this handler.
        CyreNor.AtmosphericsManager.OnPresetLoaded += ResetPreCooker;
    }

    private void OnDestroy()
    {
        CyreNor.AtmosphericsManager.OnPresetLoaded -= ResetPreCooker;
    }

    /// <summary>
    /// The preset argument is not used; it defaults to null so the method can also be called with
    /// no argument.
    /// </summary>
    public void ResetPreCooker(CyreNor.AtmosphericPreset preset = null)
    {
        _elapsedFrames = 0;
    }
    
    public void Update()
    {
        _calculatedDeltaTime = CurrentTime - _timeLastFrame;
        _timeLastFrame = CurrentTime;

        if(_elapsedFrames < FRAME_COUNT_FOR_PRE_COOK)
        {
            // Counting stops at 300, so the counter cannot overflow.
            _elapsedFrames++;
        }
    }
}
