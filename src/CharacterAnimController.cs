/*
 * Drives a character Animator by giving full weight to one layer and scrubbing that layer's
 * Default state to the current frame on every Update. A random layer is picked on Start and on
 * each TurnIncremented event and recorded in order. Whole-history playback uses that record to
 * restore each turn's layer when the frame reaches the turn's first frame. In live play, a new
 * layer is picked once the current frame's turn is past the last full turn. SetBailAnimation locks
 * onto the last layer, and an optional parachute Animator plays an opening phase and then a
 * floating phase.
 */
using System.Collections.Generic;
using UnityEngine;

using CyreNor.Events;
using CyreNor;

public class CharacterAnimController : MonoBehaviour
{
    private Animator animator;
    [SerializeField] private Animator _parachuteAnimator;
    private int layerIndex = 0;
    private int currentFrame = 0;

    /// <summary>
    /// Holds one entry per random pick; whole-history playback reads it by turn index.
    /// </summary>
    private List<int> _animIndexUsedForTurnIndex;
    private int _lastTurn;

    private int _lastFrame = 0;
    private bool scrubbingForwards;
    private bool bailing = false;

    private int _parachuteLayer = 0;
    private int _parachuteStartFrame;
    private int _parachuteOpeningFrameDuration;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        _animIndexUsedForTurnIndex = new List<int>();

        CyreNor.Events.EventAggregator.Listen(this, CyreNor.Events.EventDef.TurnIncremented, NewAnim);
        NewAnim();

        _parachuteStartFrame = SimulationMaster.CurrentTurn_FrameIndex;
    }

    void NewAnim()
    {
        if (!bailing) { 
            // The int overload of Random.Range excludes its upper bound, so layers 1 to layerCount
            // - 3 are chosen and the last layer stays free for SetBailAnimation.
            layerIndex = Random.Range(1, animator.layerCount - 2);
            _animIndexUsedForTurnIndex.Add(layerIndex);
        }
    }
    // Update is called once per frame
    void Update()
    {
        switch (Airspace.GetMode())
        {
            case AirspaceMode.Live:
                currentFrame = SimulationMaster.CurrentTurn_FrameIndex;
                break;
            case AirspaceMode.Review:
                currentFrame = HistoryScrubber.GetCurrentFrame();
                break;
        }

        _lastTurn = SimulationMaster.LastFullTurnInfo().TurnIndex;

        int totalFrames = ScrambleEngineManager.Get_SimFramesPerTurn();
        int simMultiplier = 1;

        if (SimulationMaster.Instance().DeliveringWholeHistory)
        {
            totalFrames = SimulationMaster.WholeMatchTurnInfo().TurnLength();
            // Number of turns delivered: a last full turn index of 2 gives 3.
            simMultiplier = SimulationMaster.LastFullTurnInfo().TurnIndex + 1;

            List<int> _dividersForLayerSwap = new List<int>();
            // calculate the frame divisions based on the totalFrames;
            for (int i = 0; i < _animIndexUsedForTurnIndex.Count; i++)
            {
                // First frame of turn i, using integer division: 300 frames over 3 turns gives 1,
                // 101 and 201.
                int dividerValue = (totalFrames / simMultiplier) * i + 1;
                _dividersForLayerSwap.Add(dividerValue);
            }

            if (currentFrame > _lastFrame)
                scrubbingForwards = true;
            else
                scrubbingForwards = false;

            for (int i = 0; i < _dividersForLayerSwap.Count; i++)
            {
                // The layer changes only on an exact divider frame, so the chosen layer stays
                // until playback lands on one.
                if (_dividersForLayerSwap[i] == currentFrame)
                {
                    // Scrubbing forwards uses the divider's own turn; scrubbing backwards uses the
                    // turn that owns the current frame.
                    if (scrubbingForwards)
                        layerIndex = _animIndexUsedForTurnIndex[i];
                    else
                        layerIndex = _animIndexUsedForTurnIndex[SimulationMaster.TurnInfoViaMasterFrame(currentFrame).TurnIndex];
                }
            }
            _lastFrame = currentFrame;
        }
        else
        {
            if (SimulationMaster.TurnInfoViaMasterFrame(currentFrame).TurnIndex > _lastTurn)
                NewAnim();
        }

        float t = Mathf.InverseLerp(0, totalFrames, currentFrame);
        // ... set that layer to 1
        for (int i = 0; i < animator.layerCount; i++)
        {
            float weight = 0;
            if (i == layerIndex) { weight = 1; }
            animator.SetLayerWeight(i, weight);
        }

        if (_parachuteAnimator != null)
        {
            if (SimulationMaster.CurrentTurn_FrameIndex > _parachuteStartFrame)
            {
                if (SimulationMaster.CurrentTurn_FrameIndex < _parachuteOpeningFrameDuration + _parachuteStartFrame)
                {
                    // this is the opening part of the parachute animation
                    _parachuteLayer = 0;

                    float fractionalFrame = SimulationMaster.CurrentTurn_FrameIndex - _parachuteStartFrame;
                    float fractionalAnimLength = fractionalFrame / _parachuteOpeningFrameDuration;

                    _parachuteAnimator.Play("Default", _parachuteLayer, fractionalAnimLength);

                    // if we're done opening (normalizedTime == 1), then set _parachuteLayer = 1, and change the layer weight on the animator.
                    if (_parachuteAnimator.GetCurrentAnimatorStateInfo(_parachuteLayer).normalizedTime >= 1.0f)
                    {
                        // After the opening clip ends, layer 1 of the character Animator is given
                        // full weight.
                        _parachuteLayer = 1;
                        animator.SetLayerWeight(_parachuteLayer, 1.0f);
                    }
                }
                else
                {
                    // this is the floating part of the parachute animation
                    _parachuteLayer = 1;

                    var length = _parachuteAnimator.GetCurrentAnimatorClipInfo(_parachuteLayer)[0].clip.length;

                    var normalisedTime = (SimulationMaster.CurrentTurn_FrameIndex - (_parachuteStartFrame + _parachuteOpeningFrameDuration)) / (float)length;

                    _parachuteAnimator.Play("Default", _parachuteLayer, normalisedTime);
                }
            }
        }



        animator.SetFloat("SpeedMultiplier", (float)simMultiplier);
        // With 3 turns in whole-history playback, a frame one third of the way in gives t of one
        // third times 3, so the clip plays once through per turn.
        animator.Play("Default", layerIndex, t * simMultiplier);
    }

    internal void SetBailAnimation()
    {
        bailing = true;
        // SetBailAnimation can run before Start has fetched the Animator, so the Animator is
        // fetched here if missing.
        if (!(bool)animator)
        {
            animator = GetComponent<Animator>();
        }
        layerIndex = animator.layerCount - 1;

    }
}
