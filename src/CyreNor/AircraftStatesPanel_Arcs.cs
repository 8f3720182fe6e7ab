/*
 * Draws the selected aircraft's flight-state gauge: speed and altitude arcs spanning a start and
 * an end state with a marker for the current state, G-load arcs, warning lights, and start and end
 * labels. UpdateRenderers, inherited from the animated UI base, slides the panel in or out and
 * copies the base's selected aircraft into ReferenceAircraft. LateUpdate then reads that
 * aircraft's states every frame. Nothing is drawn until the GameReadyToStart event has called
 * SetReady and the aircraft's ghost has predicted its first path. Which three states feed the
 * gauges depends on the airspace mode.
 */
using UnityEngine;
using Shapes;
using TMPro;
using RuntimeDebugDraw;
using Draw = RuntimeDebugDraw.Draw;

using CyreNor.Events;

using DG.Tweening;



namespace CyreNor
{
  /// <summary>
  /// Speed and altitude values become a 0 to 1 fraction of their display range, then an angle
  /// between the parent arc's start and end radians. The child arcs, markers, arrows and label
  /// rotators are all placed from those angles.
  /// </summary>
  public class AircraftStatesPanel_Arcs : UIBaseObjectAnimated
  {
    public GameObject    _RenderParent;
    public Disc          ParentSpeedArc, TurnSpeedArc;
    public Disc          ParentAltArc, TurnAltArc;
    public Disc          GsForTurnDisc, MovingGhostGsDisc;
    public Transform     SpeedArrowRotator;
    public Polygon       SpeedArrow;
    public Transform     AltArrowRotator;
    public Polygon       AltitudeArrow;
    public Disc          StallIndicator;
    public Disc          CostlyManeuverIndicator;
    public Disc          GLoadIndicator;

    [Header("-- Speed Text Points --")]
    public Transform     StartSpeedTextRotator;
    public Transform     StartSpeedStateTextPositionHolder;

    public TextMeshProUGUI StartStateSpeedText;
    public Transform     FinalSpeedTextRotator;
    public Transform     FinalSpeedTextPositionHolder;
    public TextMeshProUGUI EndStateSpeedText;

    /// <summary>
    /// Speed change in mph between the start and end states above which the costly-maneuver light
    /// turns on; for example, 250 to 215 mph is a change of 35 and lights it.
    /// </summary>
    public float         CostlyManeuverRangeLimit_mph = 30;
    /// <summary>
    /// Compared against the angular span of GsForTurnDisc in radians, not against G directly. With
    /// the default -3 to 9 G mapped onto 90 degrees, 1.2 radians is about 68.8 degrees, which is a
    /// predicted pitch-G range of roughly 9.2 G.
    /// </summary>
    public float         GLoadManeuverRangeLimit      = 1.2f;

    [Header("-- Altitude Text Points --")]
    public Transform     StartAltTextRotator;
    public Transform     StartAltTextPositionHolder;

    public TextMeshProUGUI StartStateAltitudeText;
    public Transform     FinalAltTextRotator;
    public Transform     FinalAltTextPositionHolder;
    public TextMeshProUGUI FinalStateAltitudeText;

    public Disc          CurrentSpeedIndicatorDisc;
    public Disc          CurrentAltIndicatorDisc;

    public TextMeshProUGUI StartStateHeadingText;
    public TextMeshProUGUI EndStateHeadingText;

    public TextMeshProUGUI ControlsLockedText;

    /// <summary>
    /// Upper ends of the speed (mph) and absolute altitude (ft) ranges; larger values sit at the
    /// arc end because InverseLerp clamps to 0..1.
    /// </summary>
    public float         maxSpeedForDisplay = 300;
    public float         maxAltitudeForDisplay = 1000;
    /// <summary>
    /// This G range is mapped onto a quarter circle: -3 G sits at 0 degrees and 9 G at 90, so 3 G
    /// lands at 45.
    /// </summary>
    public float         maxGLoadForDisplay = 9;
    public float         minGLoadForDisplay = -3;

    /// <summary>
    /// Local y heights for the start labels. The short value is used when the start and end label
    /// angles lie within _TextStackAngleRange degrees of each other, so that close labels get a
    /// different height.
    /// </summary>
    public float         _baseAltTextYPosition   = 190;
    public float         _shortAltTextYPosition  = 225;
    public float         _baseSpeedTextYPosition = 130;   
    public float         _shortSpeedTextYPosition= 105;
    public float         _TextStackAngleRange    = 20;

    /// <summary>
    /// Feet added below and above the airspace's altitude limits when _RenderRelativeAltitudes is
    /// set.
    /// </summary>
    public float         _relativeAltitudeBuffer_f = 500f;
    /// <summary>
    /// Full angular width in degrees of each current-state marker; half of it is added on each side
    /// of the marker's centre angle.
    /// </summary>
    public float         _currentSpeedBarWidth_deg = 1;
    public float         _currentAltBarWidth_deg = 0.75f;

    [ColorUsage(true,true)]
    public Color         StallWarningColor;
    [ColorUsage(true,true)]
    public Color         CostlyManeuverWarningColor;
    [ColorUsage(true,true)]
    public Color         GLoadWarningColor;

    [ColorUsage(true,true)]
    public Color         POSITIVEDeltaArrowColor;
    [ColorUsage(true,true)]
    public Color         NEGATIVEDeltaArrowColor;

    public Transform     ZeroGMarker;

    // Conversion params for current physics objects into panel
    public float         altitudeScale = 1;
    /// <summary>
    /// Altitude in feet is computed as (y * altitudeScale + altitudeOffset) * MetersToFeet, so both
    /// values apply to world y before the unit change.
    /// </summary>
    public float         altitudeOffset = 0;
    /// <summary>
    /// Degrees added whenever a disc angle is turned into a transform z rotation.
    /// </summary>
    public float         _discAngleRotationOffset = 0;

    float                origSpeedBarLength;
    float                origAltitudeBarLength;

    RectTransform speedArrowRectTransform;
    RectTransform altitudeArrowRectTransform;

    // Props
    public Aircraft ReferenceAircraft { get; protected set; }

    // Internal state flags
    bool         _isReady;
    /// <summary>
    /// When set, the altitude arc spans the airspace's altitude limits plus a buffer instead of 0
    /// to maxAltitudeForDisplay.
    /// </summary>
    public bool  _RenderRelativeAltitudes;
    /// <summary>
    /// Resting anchored position of _RenderParent. Slide-in tweens return here, and slide-out moves
    /// to (-100,-100).
    /// </summary>
    Vector2      _inPos;



    protected void Awake()
    {
      // LateUpdate idles until this event sets _isReady.
      EventAggregator.Listen(this, EventDef.GameReadyToStart, SetReady);
      if(SpeedArrow)
        {
          this.speedArrowRectTransform = SpeedArrow.GetComponent<RectTransform>();
        }
        if(AltitudeArrow)
        {
          this.altitudeArrowRectTransform = AltitudeArrow.GetComponent<RectTransform>();
        }

      // Captured in Awake, before any slide tween has moved the panel, so it holds the laid-out
      // position.
      _inPos = _RenderParent.transform.AsRT().anchoredPosition;
    }


    public void SetReady()
    {
      _isReady = true;
    }

    public void SetAircraft(Aircraft selected)
    {
      ReferenceAircraft = selected;
    }

    public void HandleUIMaster()
    {
      UpdateRenderers();
    }

    /// <summary>
    /// ReferenceAircraft is refreshed from the base's _selectedAircraft on each call, so LateUpdate
    /// draws whatever the base last selected.
    /// </summary>
    public override void UpdateRenderers()
    {
      SetAircraft(_selectedAircraft);
      // A hidden state or no selection hides the panel. When animated it slides to (-100,-100) and
      // deactivates once the tween completes; otherwise it deactivates at once.
      if(_state_Hiding|| _selectedAircraft==null)
      {
        if(_doAnimation)
        {
          if(_RenderParent.activeInHierarchy)
          {
            var rt = _RenderParent.transform.AsRT();
            DOTween.Kill(rt);
            // SetId(this) tags only the slide-out tween, which lets DOTween.IsTweening(this) below
            // detect a slide-out in progress; the slide-in tweens carry no id.
            rt.DOAnchorPos(new Vector2(-100,-100),TWEEN_TIME).SetId(this).OnComplete(()=>_RenderParent.SetActive(false));
          }
        }
        else
        {
          _RenderParent.SetActive(false);
        }
        return;
      }

        // Activate Panel
        if(_doAnimation)
        {
          // Coming from inactive, the panel is first placed at the slide-out end point and then
          // activated, so the slide-in starts from where a slide-out finishes.
          if(_RenderParent.activeInHierarchy==false)
          {
            var rt = _RenderParent.transform.AsRT();
            DOTween.Kill(rt);
            var targetAnch = _inPos;
            rt.anchoredPosition = new Vector2(-100,-100);
            _RenderParent.SetActive(true);
            rt.DOAnchorPos(targetAnch, TWEEN_TIME);
          }
          else if(DOTween.IsTweening(this))
          {
            // A slide-out is still running, so it is stopped and the panel slides back in.
            var rt = _RenderParent.transform.AsRT();
            DOTween.Kill(rt);
            rt.DOAnchorPos(_inPos, TWEEN_TIME);
          }
        }
        else
        {
          _RenderParent.SetActive(true);
        }
    }

    /// <summary>
    /// The guard stops all drawing until the ghost has predicted a path, because the pitch-G limits
    /// and the Preview arrays are read from the ghost below.
    /// </summary>
    protected override void LateUpdate()
    {
      base.LateUpdate();
      // If we don't have an aircraft, or nothing has been predicted, idle out
      if(ReferenceAircraft == null
        || ReferenceAircraft.GhostObject == null
          || ReferenceAircraft.GhostObject._firstPathPredicted == false
            || _isReady == false)
      {
        return;
      }

      AircraftGameplayStates preState, finalState, movingState;
      // The defaults remain in place for any mode the switch does not handle.
      preState = default;
      movingState = default;
      finalState = default;
      // Preview uses the ghost's predicted path: the first entry, the entry at MostRecentIndex and
      // the last entry. Review uses the recorded history's first and last entries, with the
      // visible state as the moving marker. Observe uses the visible state for all three, so both
      // turn arcs shrink to zero length and the arrows keep the positive colour.
      switch(Airspace.GetMode())
      {
        case AirspaceMode.Preview:
          movingState = ReferenceAircraft.GhostObject.GameplayStatesPredicted[ReferenceAircraft.GhostObject.MostRecentIndex];
          preState   = ReferenceAircraft.GhostObject.GameplayStatesPredicted[0];
          finalState = ReferenceAircraft.GhostObject.GameplayStatesPredicted[ReferenceAircraft.GhostObject.GameplayStatesPredicted.Length-1];
          break;
        case AirspaceMode.Review:
          movingState = ReferenceAircraft._visibleStates;
          preState   = ReferenceAircraft._gameplayStateHistory[0];
          finalState = ReferenceAircraft._gameplayStateHistory[ReferenceAircraft._gameplayStateHistory.Length-1];
          break;
        case AirspaceMode.Observe:
          movingState = ReferenceAircraft._visibleStates;
          preState   = ReferenceAircraft._visibleStates;
          finalState = ReferenceAircraft._visibleStates;
          break;
      }


      // Copy current maneuverability stats
      float minPitchGs = ReferenceAircraft.GhostObject._minPitchGsPredicted;
      // The pitch-G limits come from the ghost's prediction in every mode.
      float maxPitchGs = ReferenceAircraft.GhostObject._maxPitchGsPredicted;

      // Grab less verbose reference names to the aircraft states for remapping to the arcs
      float preSpeed_mph   = FlightModel.IndicatedAirspeed(preState.PhysicsStates.Airspeed) * Constants.MpsToMph;
      // Each speed is indicated airspeed converted from m/s to mph.
      float movingSpeed_mph = FlightModel.IndicatedAirspeed(movingState.PhysicsStates.Airspeed) * Constants.MpsToMph;
      float finalSpeed_mph = FlightModel.IndicatedAirspeed(finalState.PhysicsStates.Airspeed) * Constants.MpsToMph;
      // Altitude is scaled and offset in world metres, then converted to feet.
      float preAlt_ft    = (preState.PhysicsStates.Position.y   * altitudeScale + altitudeOffset) * Constants.MetersToFeet;
      float movingAlt_ft = (movingState.PhysicsStates.Position.y*altitudeScale + altitudeOffset) * Constants.MetersToFeet;
      float finalAlt_ft  = (finalState.PhysicsStates.Position.y *altitudeScale + altitudeOffset) * Constants.MetersToFeet;


      // Update text labels about Speeds and Alts
      StartStateSpeedText.text = $"{(int)preSpeed_mph}mph";
      // The int cast truncates toward zero, so 149.9 mph is shown as 149mph.
      EndStateSpeedText.text = $"{(int)finalSpeed_mph}mph";
      StartStateAltitudeText.text = $"{((int)preAlt_ft)}ft";
      FinalStateAltitudeText.text = $"{((int)finalAlt_ft)}ft";

      // Only the start heading label is null-checked; the end label is written whenever the start
      // label exists.
      if(StartStateHeadingText != null)
      {
        StartStateHeadingText.text = $"{GetHeading(preState.PhysicsStates)}";
        EndStateHeadingText.text = $"{GetHeading(finalState.PhysicsStates)}";
      }

      // The arrow keeps rotation 0 and the positive colour unless the end value is lower than the
      // start, in which case it flips 180 degrees; equal values count as positive.
      float arrowRotation = 0;
      SpeedArrow.Color = POSITIVEDeltaArrowColor;
      if(preSpeed_mph > finalSpeed_mph)
      {
        arrowRotation = 180;
        SpeedArrow.Color = NEGATIVEDeltaArrowColor;
      }

      float arrowAltRotation = 0;
      AltitudeArrow.Color = POSITIVEDeltaArrowColor;
      if(preAlt_ft > finalAlt_ft)
      {
        arrowAltRotation = 180;
        AltitudeArrow.Color = NEGATIVEDeltaArrowColor;
      }

      // Grab actual speed arc limits in relation to physical maximums
      float preSpeedPercent = Mathf.InverseLerp(0, maxSpeedForDisplay, preSpeed_mph);
      // With maxSpeedForDisplay at 300, a speed of 150 mph gives 0.5 and 350 mph clamps to 1. The
      // Lerp below then places 0.5 halfway between the parent arc's start and end radians.
      float movingSpeedPercent = Mathf.InverseLerp(0, maxSpeedForDisplay, movingSpeed_mph);
      float finalSpeedPercent = Mathf.InverseLerp(0, maxSpeedForDisplay, finalSpeed_mph);

      float ParentSpeedArcStart_arc = ParentSpeedArc.AngRadiansStart;
      float ParentSpeedArcEnd_arc = ParentSpeedArc.AngRadiansEnd;
      float preSpeedThumbArc = Mathf.Lerp(ParentSpeedArcStart_arc, ParentSpeedArcEnd_arc, preSpeedPercent);
      float finalSpeedThumbArc = Mathf.Lerp(ParentSpeedArcStart_arc, ParentSpeedArcEnd_arc, finalSpeedPercent);
      float movingSpeedThumbArc = Mathf.Lerp(ParentSpeedArcStart_arc, ParentSpeedArcEnd_arc, movingSpeedPercent);

      // The turn arc runs from the start-state angle to the end-state angle, so its length shows
      // the speed change over the maneuver.
      TurnSpeedArc.AngRadiansStart = preSpeedThumbArc;
      TurnSpeedArc.AngRadiansEnd   = finalSpeedThumbArc;

      // The end-state label rotator and the speed arrow rotator share the same angle, which keeps
      // the arrow at the end of the turn arc.
      float finalSpeedTextAngle = DiscAngleToZRotationAngle(finalSpeedThumbArc);
      float preSpeedTextAngle = DiscAngleToZRotationAngle(preSpeedThumbArc);

      FinalSpeedTextRotator.localEulerAngles = new Vector3(0,0,finalSpeedTextAngle);
      SpeedArrowRotator.localEulerAngles = new Vector3(0,0,finalSpeedTextAngle);

      // arrow
      SpeedArrow.transform.localEulerAngles = new Vector3(0,0,arrowRotation);

      StartSpeedTextRotator.localEulerAngles = new Vector3(0,0,preSpeedTextAngle);

      // Logic to determine what height the start state should be placed at
      float finalSpeedTextOffset = _baseSpeedTextYPosition;
      // The start label gets the short height when the two angles are within _TextStackAngleRange;
      // for example, 40 and 55 degrees differ by 15, which is under the default of 20.
      if(Mathf.Abs(finalSpeedTextAngle-preSpeedTextAngle) <= _TextStackAngleRange)
      {
        finalSpeedTextOffset = _shortSpeedTextYPosition;
      }
      Vector3 localTextPosition = StartSpeedStateTextPositionHolder.localPosition;
      localTextPosition.y = finalSpeedTextOffset;
      StartSpeedStateTextPositionHolder.localPosition = localTextPosition;
      // This keeps the minus sign aligned with the rule
      StartSpeedStateTextPositionHolder.localEulerAngles = new Vector3(0,0,-preSpeedTextAngle);
      FinalSpeedTextPositionHolder.localEulerAngles = new Vector3(0,0,-finalSpeedTextAngle);

      // Current speed indicator, it's a tiny piece of the arc that covers 1-ish deg
      CurrentSpeedIndicatorDisc.AngRadiansStart = (movingSpeedThumbArc) + ((_currentSpeedBarWidth_deg/2) * Mathf.Deg2Rad);
      CurrentSpeedIndicatorDisc.AngRadiansEnd = (movingSpeedThumbArc) - ((_currentSpeedBarWidth_deg/2) * Mathf.Deg2Rad);

          // Altitute
        float minAltitudeForDisplay_f = 0;
        float maxAltitudeForDisplay_f = maxAltitudeForDisplay;
        // Airspace limits are converted to feet. The lower bound is lowered by the buffer but kept
        // at or above 0, and the upper bound is raised by it. For example, limits of 1000 and 3000
        // ft with a 500 ft buffer give 500 to 3500 ft, and a 300 ft lower limit gives 0.
        if(_RenderRelativeAltitudes)
        {
          var currAirspaceMins = Airspace.MinMaxAirspaceAlt_m() * Constants.MetersToFeet;
          minAltitudeForDisplay_f = Mathf.Clamp(currAirspaceMins.x - _relativeAltitudeBuffer_f, 0, float.PositiveInfinity);
          maxAltitudeForDisplay_f = currAirspaceMins.y + _relativeAltitudeBuffer_f;
        }

        // This uses the same clamped 0 to 1 mapping as speed, over the chosen altitude range.
        float altitudePercent = Mathf.InverseLerp(minAltitudeForDisplay_f, maxAltitudeForDisplay_f, preAlt_ft);
        float moveAltitudePercent = Mathf.InverseLerp(minAltitudeForDisplay_f, maxAltitudeForDisplay_f, movingAlt_ft);
        float finalAltitudePercent = Mathf.InverseLerp(minAltitudeForDisplay_f, maxAltitudeForDisplay_f, finalAlt_ft);

        float ParentAltArcStart_arc = ParentAltArc.AngRadiansStart;
        float ParentAltArcEnd_arc = ParentAltArc.AngRadiansEnd;
        float preAltThumbArc = Mathf.Lerp(ParentAltArcStart_arc, ParentAltArcEnd_arc, altitudePercent);
        float finalAltThumbArc = Mathf.Lerp(ParentAltArcStart_arc, ParentAltArcEnd_arc, finalAltitudePercent);
        float moveAltThumbArc = Mathf.Lerp(ParentAltArcStart_arc, ParentAltArcEnd_arc, moveAltitudePercent);

        TurnAltArc.AngRadiansStart   = preAltThumbArc;
        TurnAltArc.AngRadiansEnd     = finalAltThumbArc;

        float finalAltTextAngle = DiscAngleToZRotationAngle(finalAltThumbArc);
        float preAltTextAngle = DiscAngleToZRotationAngle(preAltThumbArc);
        FinalAltTextRotator.localEulerAngles = new Vector3(0,0,finalAltTextAngle);
        AltArrowRotator.localEulerAngles = new Vector3(0,0,finalAltTextAngle);

        //arrow
        AltitudeArrow.transform.localEulerAngles = new Vector3(0,0,arrowAltRotation);

        StartAltTextRotator.localEulerAngles = new Vector3(0,0,preAltTextAngle);


        // Logic to determine what height the start state should be placed at
        finalSpeedTextOffset = _baseAltTextYPosition;
        // The speed offset variable is reused here to hold the height of the altitude start label.
        if(Mathf.Abs(finalAltTextAngle-preAltTextAngle) <= _TextStackAngleRange)
        {
          finalSpeedTextOffset = _shortAltTextYPosition;
        }
        localTextPosition = StartAltTextPositionHolder.localPosition;
        localTextPosition.y = finalSpeedTextOffset;
        StartAltTextPositionHolder.localPosition = localTextPosition;
        // This keeps the minus sign aligned with the rule
        StartAltTextPositionHolder.localEulerAngles = new Vector3(0,0,-preAltTextAngle);
        FinalAltTextPositionHolder.localEulerAngles = new Vector3(0,0,-finalAltTextAngle);

        // Current altitude indicator, it's a tiny piece of the arc that covers under 1 deg
        CurrentAltIndicatorDisc.AngRadiansStart = (moveAltThumbArc) + ((_currentAltBarWidth_deg/2) * Mathf.Deg2Rad);
        CurrentAltIndicatorDisc.AngRadiansEnd = (moveAltThumbArc) - ((_currentAltBarWidth_deg/2) * Mathf.Deg2Rad);

      // Handle G-load indicator updates
      GsForTurnDisc.AngRadiansStart = Mathf.InverseLerp(minGLoadForDisplay, maxGLoadForDisplay, minPitchGs) * 90f * Mathf.Deg2Rad;
      // Both G arcs map the display G range onto 0 to 90 degrees; with -3 to 9 G, a predicted span
      // of -1 to 5 G covers 15 to 60 degrees.
      GsForTurnDisc.AngRadiansEnd   = Mathf.InverseLerp(minGLoadForDisplay, maxGLoadForDisplay, maxPitchGs) * 90f * Mathf.Deg2Rad;

      // The moving-state marker is a 2-degree slice centred on the current pitch G; for example, 3
      // G gives 45 degrees and a slice from 46 down to 44.
      float currGsPercent = Mathf.InverseLerp(minGLoadForDisplay, maxGLoadForDisplay, movingState.StressLoads.PitchGs);
      float gsAtImmidiateState_deg = currGsPercent*90;
      MovingGhostGsDisc.AngRadiansStart = (gsAtImmidiateState_deg+1)*Mathf.Deg2Rad;
      MovingGhostGsDisc.AngRadiansEnd = (gsAtImmidiateState_deg-1)*Mathf.Deg2Rad;

      // Each warning light sets alpha to 1 or 0 on its serialized colour field itself, then
      // assigns that colour to the disc's inner colour. The stall light shows when the ghost
      // recorded any stall value above 0.
      if(ReferenceAircraft.GhostObject._maxStallAchieved > 0f)
      {
        StallWarningColor.a = 1f;
        StallIndicator.ColorInner = StallWarningColor;
      }
      else
      {
        StallWarningColor.a = 0f;
        StallIndicator.ColorInner = StallWarningColor;
      }

      // This compares the absolute speed change between the start and end states, in mph.
      if(Mathf.Abs(preSpeed_mph-finalSpeed_mph)>CostlyManeuverRangeLimit_mph)
      {
        CostlyManeuverWarningColor.a = 1f;
        CostlyManeuverIndicator.ColorInner = CostlyManeuverWarningColor;
      }
      else
      {
        CostlyManeuverWarningColor.a = 0f;
        CostlyManeuverIndicator.ColorInner = CostlyManeuverWarningColor;
      }

      // The span is measured in radians; see GLoadManeuverRangeLimit for the worked threshold.
      if(Mathf.Abs(GsForTurnDisc.AngRadiansStart-GsForTurnDisc.AngRadiansEnd)>GLoadManeuverRangeLimit)
      {
        GLoadWarningColor.a = 1f;
        GLoadIndicator.ColorInner = GLoadWarningColor;
      }
      else
      {
        GLoadWarningColor.a = 0f;
        GLoadIndicator.ColorInner = GLoadWarningColor;
      }

      // Draws the world-space debug view at the visible state in every mode: a red body axis, a
      // blue aerodynamic axis, green lines rotated by sideslip and angle of attack, and gray lines
      // joining their tips.
      if(ScrambleEngineManager.DrawDebugging)
      {
        var ps = ReferenceAircraft._visibleStates.PhysicsStates;

        // Draw viewer
        float lineLength = 15f;
        Vector3 bodyAxisDirection = (ps.Orientation*Vector3.forward)*lineLength;
        Vector3 bodyAxisExtent = ps.Position+bodyAxisDirection;
        Vector3 aeroAxisDirection = (ps.AerodynamicQuaternion*Vector3.forward)*lineLength;
        Vector3 aeroAxisExtent = ps.Position+aeroAxisDirection;
        Vector3 lateralShim = ps.Orientation*Quaternion.Euler(0,ps.AngleOfSideslip,0)*Vector3.forward*lineLength;
        Vector3 alphaShimExtent
          = ps.Orientation*Quaternion.Euler(-ps.AngleOfAttack,0,0)*Vector3.forward*lineLength;
        Vector3 AlphaShimOrigin = ps.Position+alphaShimExtent;
        Vector3 BetaShimOrigin = ps.Position+lateralShim;
        Draw.DrawLine(ps.Position,bodyAxisExtent,Color.red);
        Draw.DrawLine(ps.Position,BetaShimOrigin,Color.green);
        Draw.DrawLine(bodyAxisExtent,BetaShimOrigin,Color.gray);
        Draw.DrawLine(ps.Position,AlphaShimOrigin,Color.green);
        Draw.DrawLine(bodyAxisExtent,AlphaShimOrigin,Color.gray);
        Draw.DrawLine(ps.Position,aeroAxisExtent,Color.blue);
        Draw.DrawLine(aeroAxisExtent,AlphaShimOrigin,Color.gray);
        Draw.DrawLine(aeroAxisExtent,BetaShimOrigin,Color.gray);

        // A square is drawn 10 units above the aircraft along the aerodynamic up axis. Crosses
        // mark roll and pitch scaled by half of controlBoxDistance, so an input of 1 lands 2 units
        // from the centre; green shows the commanded input and red the current input state.
        float controlBoxDistance = 4;
        float controlCrossWidth = controlBoxDistance/6;
        Quaternion controlBoxGlyphOrientation = ps.AerodynamicQuaternion;
        Vector3 controlBoxOrigin = ps.Position+(controlBoxGlyphOrientation*Vector3.up*10);
        Draw.DrawSquare(controlBoxOrigin,controlBoxDistance,controlBoxGlyphOrientation,Color.black);
        Vector2 targetDeltaRPY = ps.ControlInputCommands.Roll*controlBoxDistance/2*Vector3.right
          +ps.ControlInputCommands.Pitch*controlBoxDistance/2*Vector3.up;
        Vector3 targetControlInputs = new Vector3(targetDeltaRPY.x,targetDeltaRPY.y,0);
        Draw.DrawCross(controlBoxOrigin+controlBoxGlyphOrientation*targetControlInputs,controlCrossWidth,controlBoxGlyphOrientation,Color.green);

        Vector2 deltaRPY = ps.ControlInputStates.Roll*controlBoxDistance/2*Vector3.right
          +ps.ControlInputStates.Pitch*controlBoxDistance/2*Vector3.up;
        Vector3 controlInputs = new Vector3(deltaRPY.x,deltaRPY.y,0);
        Draw.DrawCross(controlBoxOrigin+controlBoxGlyphOrientation*controlInputs,controlCrossWidth,controlBoxGlyphOrientation,Color.red);
      }
    }

    /// <summary>
    /// Converts a Shapes disc angle in radians into a z rotation in degrees plus
    /// _discAngleRotationOffset; π/2 with a zero offset gives 90.
    /// </summary>
    protected float DiscAngleToZRotationAngle(float discAngleRadians)
    {
      float rotationDegrees = ((discAngleRadians * Mathf.Rad2Deg)) + _discAngleRotationOffset;
      return rotationDegrees;
    }

    // Create compass heading from planar orientation
    string GetHeading(AircraftPhysicsStates state)
    { 
        // Find heading (z-vector rotation about y-axis)
        var heading = state.Orientation.eulerAngles.y;
        // The yaw Euler angle is wrapped into the 0 to 360 range before it is formatted.
        if(heading < 0)
        {
            heading += 360;
        }
        else if(heading > 360)
        {
            heading -= 360;
        }

        // The format rounds to no decimals, so 359.6 becomes "360".
        return string.Format("{0:0}", heading);
    }

  }
}
