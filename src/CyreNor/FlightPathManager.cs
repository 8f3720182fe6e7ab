/*
 * Draws and maintains flight path ribbons for aircraft and debris, with projections forward and
 * histories back, plus movement ghosts for aircraft. Each UpdateRenderers pass first prunes
 * entries whose aircraft or debris has been destroyed. It then picks one settings profile for
 * every aircraft by role and decides whether the true move is shown. It then creates or reuses
 * FlightPath objects held in nested entry classes, which live in dictionaries keyed by aircraft or
 * debris. Update refreshes only the selected aircraft's projection between passes. Inspector
 * values can be overridden by a text config file that writes shared visuals onto the path prefabs
 * and replaces per-role profiles; RefreshConfig re-reads the file and rebuilds every path, and
 * ClearFlightPathManager, also run on gameplay-manager unload, destroys everything created.
 */
using System.Collections.Generic;
using UnityEngine;
using ParserFile;

namespace CyreNor
{
  public class FlightPathManager : UIBaseObject
  {
    [Header("Parameters")]
    [SerializeField] private bool _automaticallyLoadConfigFromFile = true;
    /// <summary>
    /// Forwarded to every SetAircraftHistory and SetDebrisHistory call. The DeathRibbonExtraFrames
    /// key in the config file overwrites it with an unsigned value cast to int.
    /// </summary>
    [SerializeField] private int _deathRibbonOverlapFrames = 5;

    /// <summary>
    /// Within this class it is read only through the RenderFiringSolutions property.
    /// </summary>
    [SerializeField] private bool _opt_PrototypeRenderFiringSolutions = true;

    [Header("Settings per unit category")]
    [SerializeField] private FlightPathSetting _selectedUnitSettings;
    [SerializeField] private FlightPathSetting _controllableUnitSettings;
    [SerializeField] private FlightPathSetting _friendlyUnitSettings;
    [SerializeField] private FlightPathSetting _targettedEnemySettings;
    [SerializeField] private FlightPathSetting _enemySettings;
    /// <summary>
    /// Debris takes its prefabs and turn counts from _enemySettings but its ribbon widths from
    /// these two configs. The history config is passed for both the history ribbon and its death
    /// ribbon.
    /// </summary>
    [SerializeField] private RibbonWidthConfig _debrisProjectionRibbonConfig;
    [SerializeField] private RibbonWidthConfig _debrisHistoryRibbonConfig;

    [SerializeField] private bool _opt_RenderPreciseDamageLocations;
    
    private const bool PROJECT_DEAD_AIRCRAFT = true;
    /// <summary>
    /// Compile-time switch for the debris block in CollateChangesForAllAircraft; with true, debris
    /// entries are pruned and refreshed on every full pass.
    /// </summary>
    private const bool RENDER_DEBRIS_PATHS   = true;
    
    /// <summary>
    /// Filled lazily: an aircraft gets its entry on its first CollateStateChangesForAircraft call.
    /// It keeps that entry until the aircraft is destroyed and the next full pass prunes it, or
    /// until ClearFlightPathManager runs. Each entry owns the FlightPath GameObjects it created.
    /// </summary>
    Dictionary<Aircraft, AircraftFlightPathEntries>  _flightPathIndex   = new Dictionary<Aircraft, AircraftFlightPathEntries>();
    Dictionary<LiveDebris, DebrisFlightPathEntries>  _debrisPathIndex   = new Dictionary<LiveDebris, DebrisFlightPathEntries>();
    /// <summary>
    /// Ghosts are added on first need by GetGhostObject and are never removed one by one; only
    /// ClearFlightPathManager destroys them.
    /// </summary>
    Dictionary<Aircraft, Ghost>                      _ghostIndex        = new Dictionary<Aircraft, Ghost>();

    /// <summary>
    /// Builds a new array of struct copies on every access. Assigning to an element would not reach
    /// the fields. The prefab references inside still point at the same GameObjects, so the config
    /// loops that call methods on prefab components do affect the real prefabs.
    /// </summary>
    private FlightPathSetting[] _allSettings => new FlightPathSetting[] { _selectedUnitSettings, _controllableUnitSettings, _friendlyUnitSettings, _targettedEnemySettings, _enemySettings };
    
    public bool RenderPreciseDamageLocations => _opt_RenderPreciseDamageLocations;
    public bool RenderFiringSolutions => _opt_PrototypeRenderFiringSolutions;

    
    /// <summary>
    /// Holds at most one projection and one history path for a piece of debris. Each is
    /// instantiated on first use and afterwards only toggled and re-fed, so the GameObjects persist
    /// between refreshes.
    /// </summary>
    private class DebrisFlightPathEntries
    {
      public FlightPath ProjectionPath;
      public FlightPath HistoryPath;

      /// <summary>
      /// Hides the current projection first, so a turn count of zero or less, or a null debris,
      /// leaves it hidden. Otherwise widths go to any existing path, a path is created if none
      /// exists, and the path is reactivated and fed the debris and turn count.
      /// </summary>
      public void SetProjection(GameObject prefab, int turns, LiveDebris debris, GameObject parent, RibbonWidthConfig widthSettings)
      {
        ProjectionPath?.gameObject?.SetActive(false);
        
        if ( turns > 0 && debris != null )
        {
          ProjectionPath?.ApplyWidthSettingsToRibbon(widthSettings);
          if ( ProjectionPath == null )
          {
            GameObject obj = Instantiate(prefab);
            obj.name  = $"Debris PRojection Path ({debris.name}) [{obj.name}]";
            obj.SetActive(true);
            // The caller passes the manager's own GameObject, so debris paths sit under the
            // manager in the hierarchy.
            obj.transform.parent = parent.transform;

            FlightPath flightPath = obj.GetComponent<FlightPath>();
            flightPath.Init(debris);
          
            ProjectionPath = flightPath;
          }

          ProjectionPath.gameObject.SetActive(true);
          ProjectionPath.SetDebrisProjection(debris, turns);
        }
      }
      /// <summary>
      /// Uses the same hide-then-show pattern as SetProjection, with one extra rule: histories are
      /// shown only when the airspace is not in Live mode. Death ribbon widths are applied
      /// alongside the normal widths, and deathRibbonOverlapFrames is forwarded to
      /// SetDebrisHistory.
      /// </summary>
      public void SetHistory(GameObject prefab, int turns, LiveDebris debris, GameObject parent, RibbonWidthConfig widthSettings, RibbonWidthConfig deathWidthSettings, int deathRibbonOverlapFrames)
      {
        HistoryPath?.gameObject?.SetActive(false);
        
        if ( turns > 0 && Airspace.GetMode() != AirspaceMode.Live )
        {
          HistoryPath?.ApplyWidthSettingsToRibbon(widthSettings);
          HistoryPath?.ApplyWidthSettingsToDeathRibbon(deathWidthSettings);
          
          if ( HistoryPath == null )
          {
            GameObject obj = Instantiate(prefab);
            obj.name  = $"Debris History Path ({debris.name}) [{obj.name}]";
            obj.SetActive(true);
            obj.transform.parent = parent.transform;

            FlightPath flightPath = obj.GetComponent<FlightPath>();
            flightPath.Init(debris);
          
            HistoryPath = flightPath;
          }

          HistoryPath.gameObject.SetActive(true);
          HistoryPath.SetDebrisHistory(debris, deathRibbonOverlapFrames, turns);
        }
      }
      

      /// <summary>
      /// Destroys the GameObjects but leaves the fields pointing at them. Both callers drop the
      /// entry from its dictionary right afterwards, so the entry is never reused.
      /// </summary>
      public void DestroyAllFlightPaths()
      {
        if ( ProjectionPath  != null ) Destroy(ProjectionPath.gameObject);
        if ( HistoryPath     != null ) Destroy(HistoryPath.gameObject);
      }
      /// <summary>
      /// Deactivates without destroying, so the next SetProjection or SetHistory can reuse the same
      /// objects.
      /// </summary>
      public void HideFlightpaths()
      {
        ProjectionPath?.gameObject?.SetActive(false);
        HistoryPath?.gameObject?.SetActive(false);
      }
    }
    /// <summary>
    /// Six slots, one projection and one history path for each role: selected, targeted and
    /// default. A role's path is created the first time the aircraft is drawn in that role and is
    /// kept afterwards. An aircraft that has been both selected and unselected therefore owns two
    /// projection objects, of which at most one is active.
    /// </summary>
    private class AircraftFlightPathEntries
    {
      public FlightPath SelectedProjectionPath;
      public FlightPath TargettedProjectionPath;
      public FlightPath DefaultProjectionPath;

      public FlightPath SelectedHistoryPath;
      public FlightPath TargettedHistoryPath;
      public FlightPath DefaultHistoryPath;

      /// <summary>
      /// All three projections are hidden first, then at most one is shown, with selected beating
      /// targeted and targeted beating default. Nothing is shown when turns is zero or less, when
      /// the aircraft has escaped, or when its altitude is at or below
      /// GameplayParameters.Damage_WaterImpactHeight. The caller has already chosen the prefab and
      /// widths from showTruth.
      /// </summary>
      public void SetProjection(bool isSelected, bool isTargetted, GameObject prefab, int turns, Aircraft aircraft, GameObject parent, bool showTruth, RibbonWidthConfig widthSettings)
      {
        SelectedProjectionPath?.gameObject?.SetActive(false);
        TargettedProjectionPath?.gameObject?.SetActive(false);
        DefaultProjectionPath?.gameObject?.SetActive(false);
        
        if ( turns > 0 && aircraft._isEscaped == false )
        {
          if ( aircraft._simStates.PhysicsStates.Altitude > GameplayParameters.Damage_WaterImpactHeight )
          {
            if ( isSelected )
            {
              SelectedProjectionPath?.ApplyWidthSettingsToRibbon(widthSettings);
              SetSelectedProjection(prefab, turns, aircraft, parent, showTruth);
            }
            else if ( isTargetted )
            {
              TargettedProjectionPath?.ApplyWidthSettingsToRibbon(widthSettings);
              SetTargettedProjection(prefab, turns, aircraft, parent, showTruth);
            }
            else
            {
              DefaultProjectionPath?.ApplyWidthSettingsToRibbon(widthSettings);
              SetDefaultProjection(prefab, turns, aircraft, parent, showTruth);
            }
          }
        }
      }
      /// <summary>
      /// Mirrors SetProjection for histories but has no escape or altitude check, so an escaped or
      /// low aircraft can still show its history. In Live mode, or with turns at zero or less, all
      /// three stay hidden and a log line names the aircraft.
      /// </summary>
      public void SetHistory(bool isSelected, bool isTargetted, GameObject prefab, int turns, Aircraft aircraft, GameObject parent, RibbonWidthConfig widthSettings, RibbonWidthConfig deathWidthSettings, int deathRibbonOverlapFrames)
      {
        SelectedHistoryPath?.gameObject?.SetActive(false);
        TargettedHistoryPath?.gameObject?.SetActive(false);
        DefaultHistoryPath?.gameObject?.SetActive(false);

        if ( turns > 0 && Airspace.GetMode() != AirspaceMode.Live )
        {
          if ( isSelected )
          {
            SelectedHistoryPath?.ApplyWidthSettingsToRibbon(widthSettings);
            SelectedHistoryPath?.ApplyWidthSettingsToDeathRibbon(deathWidthSettings);
            SetSelectedHistory(prefab, turns, aircraft, parent, deathRibbonOverlapFrames);
          }
          else if ( isTargetted )
          {
            TargettedHistoryPath?.ApplyWidthSettingsToRibbon(widthSettings);
            TargettedHistoryPath?.ApplyWidthSettingsToDeathRibbon(deathWidthSettings);
            SetTargettedHistory(prefab, turns, aircraft, parent, deathRibbonOverlapFrames);
          }
          else
          {
            DefaultHistoryPath?.ApplyWidthSettingsToRibbon(widthSettings);
            DefaultHistoryPath?.ApplyWidthSettingsToDeathRibbon(deathWidthSettings);
            SetDefaultHistory(prefab, turns, aircraft, parent, deathRibbonOverlapFrames);
          }
        }
        else
        {
          // This branch is reached on every call that includes histories, so in Live mode it logs
          // once per aircraft per full pass; Update never reaches it because it passes
          // updateHistory false.
          Debug.Log($"FlightPathManager :: Hiding histories for {aircraft.name}");
        }
      }
      /// <summary>
      /// Returns the selected path if it exists and is active in the hierarchy, otherwise the
      /// targeted path under the same test. Failing both, it returns the default slot without
      /// checking whether that slot is active or even exists, so callers can receive null or a
      /// hidden path.
      /// </summary>
      public FlightPath ActiveProjection()
      {
        if ( SelectedProjectionPath != null && SelectedProjectionPath.gameObject.activeInHierarchy ) return SelectedProjectionPath;
        if ( TargettedProjectionPath != null && TargettedProjectionPath.gameObject.activeInHierarchy ) return TargettedProjectionPath;
        return DefaultProjectionPath;
      }
      /// <summary>
      /// Only history paths are resized here; projection paths are left as they are.
      /// </summary>
      public void UpdateEventIconSizes()
      {
        SelectedHistoryPath?.UpdateEventIconSizes();
        TargettedHistoryPath?.UpdateEventIconSizes();
        DefaultHistoryPath?.UpdateEventIconSizes();
      }


      /// <summary>
      /// The three Set*Projection methods differ only in slot and name prefix. On the first call
      /// for a slot the prefab is instantiated, named after the aircraft, parented and initialised
      /// with the aircraft. Later calls skip straight to activating the path and passing the
      /// current showTruth and turn count.
      /// </summary>
      private void SetSelectedProjection(GameObject prefab, int turns, Aircraft aircraft, GameObject parent, bool showTruth)
      {
        if (SelectedProjectionPath == null)
        {
          GameObject obj = Instantiate(prefab);
          obj.name  = $"Selected Projection Flight Path ({aircraft.gameObject.name}) [{obj.name}]";
          obj.SetActive(true);
          // Because the caller passes the manager's GameObject as parent, activeInHierarchy in
          // ActiveProjection also reads false whenever the manager itself is inactive.
          obj.transform.parent = parent.transform;

          FlightPath flightPath = obj.GetComponent<FlightPath>();
          flightPath.Init(aircraft);

          SelectedProjectionPath = flightPath;
        }
        
        SelectedProjectionPath.gameObject.SetActive(true);
        // The prefab argument matters only when the slot is first filled. After that the slot
        // keeps the object built from whichever prefab came first, and only showTruth and turns
        // are refreshed.
        SelectedProjectionPath.SetAircraftProjection(aircraft, showTruth, turns);
      }
      private void SetTargettedProjection(GameObject prefab, int turns, Aircraft aircraft, GameObject parent, bool showTruth)
      {
        if (TargettedProjectionPath == null)
        {
          GameObject obj = Instantiate(prefab);
          obj.name  = $"Targetted Projection Flight Path ({aircraft.gameObject.name}) [{obj.name}]";
          obj.SetActive(true);
          obj.transform.parent = parent.transform;

          FlightPath flightPath = obj.GetComponent<FlightPath>();
          flightPath.Init(aircraft);

          TargettedProjectionPath = flightPath;
        }
        
        TargettedProjectionPath.gameObject.SetActive(true);
        TargettedProjectionPath.SetAircraftProjection(aircraft, showTruth, turns);
      }
      
      private void SetDefaultProjection(GameObject prefab, int turns, Aircraft aircraft, GameObject parent, bool showTruth)
      {
        if (DefaultProjectionPath == null)
        {
          GameObject obj = Instantiate(prefab);
          obj.name  = $"Projection Flight Path ({aircraft.gameObject.name}) [{obj.name}]";
          obj.SetActive(true);
          obj.transform.parent = parent.transform;

          FlightPath flightPath = obj.GetComponent<FlightPath>();
          flightPath.Init(aircraft);
          
          DefaultProjectionPath = flightPath;
        }
        
        DefaultProjectionPath.gameObject.SetActive(true);
        DefaultProjectionPath.SetAircraftProjection(aircraft, showTruth, turns);
      }

      /// <summary>
      /// History counterparts of the projection setters: each creates its slot once, then on every
      /// call reactivates it and hands over deathRibbonOverlapFrames and the turn count.
      /// </summary>
      private void SetSelectedHistory(GameObject prefab, int turns, Aircraft aircraft, GameObject parent, int deathRibbonOverlapFrames)
      {
        if (SelectedHistoryPath == null)
        {
          GameObject obj = Instantiate(prefab);
          obj.name  = $"Selected History Flight Path ({aircraft.gameObject.name}) [{obj.name}]";
          obj.SetActive(true);
          obj.transform.parent = parent.transform;

          FlightPath flightPath = obj.GetComponent<FlightPath>();
          flightPath.Init(aircraft);

          SelectedHistoryPath = flightPath;
        }
        
        SelectedHistoryPath.gameObject.SetActive(true);
        SelectedHistoryPath.SetAircraftHistory(aircraft, deathRibbonOverlapFrames, turns);
          
      }

      private void SetTargettedHistory(GameObject prefab, int turns, Aircraft aircraft, GameObject parent, int deathRibbonOverlapFrames)
      {
        if (TargettedHistoryPath == null)
        {
          GameObject obj = Instantiate(prefab);
          obj.name  = $"Targetted History Flight Path ({aircraft.gameObject.name}) [{obj.name}]";
          obj.SetActive(true);
          obj.transform.parent = parent.transform;

          FlightPath flightPath = obj.GetComponent<FlightPath>();
          flightPath.Init(aircraft);

          TargettedHistoryPath = flightPath;
        }
        
        TargettedHistoryPath.gameObject.SetActive(true);
        TargettedHistoryPath.SetAircraftHistory(aircraft, deathRibbonOverlapFrames, turns);
      }

      private void SetDefaultHistory(GameObject prefab, int turns, Aircraft aircraft, GameObject parent, int deathRibbonOverlapFrames)
      {
        if (DefaultHistoryPath == null)
        {
          GameObject obj = Instantiate(prefab);
          obj.name  = $"History Flight Path ({aircraft.gameObject.name}) [{obj.name}]";
          obj.SetActive(true);
          obj.transform.parent = parent.transform;

          FlightPath flightPath = obj.GetComponent<FlightPath>();
          flightPath.Init(aircraft);

          DefaultHistoryPath = flightPath;
        }
        
        DefaultHistoryPath.gameObject.SetActive(true);
        DefaultHistoryPath.SetAircraftHistory(aircraft, deathRibbonOverlapFrames, turns);
      }

      /// <summary>
      /// Used by HideFlightPaths while the manager is hiding; all six objects stay alive for reuse
      /// when showing resumes.
      /// </summary>
      public void HideFlightpaths()
      {
        SelectedProjectionPath?.gameObject?.SetActive(false);
        TargettedProjectionPath?.gameObject?.SetActive(false);
        DefaultProjectionPath?.gameObject?.SetActive(false);

        SelectedHistoryPath?.gameObject?.SetActive(false);
        TargettedHistoryPath?.gameObject?.SetActive(false);
        DefaultHistoryPath?.gameObject?.SetActive(false);
      }
      /// <summary>
      /// Runs only when the whole entry is being discarded, either during pruning or in
      /// ClearFlightPathManager.
      /// </summary>
      public void DestroyAllFlightPaths()
      {
        if ( SelectedProjectionPath  != null ) Destroy(SelectedProjectionPath.gameObject);
        if ( TargettedProjectionPath != null ) Destroy(TargettedProjectionPath.gameObject);
        if ( DefaultProjectionPath   != null ) Destroy(DefaultProjectionPath.gameObject);

        if ( SelectedHistoryPath     != null ) Destroy(SelectedHistoryPath.gameObject);
        if ( TargettedHistoryPath    != null ) Destroy(TargettedHistoryPath.gameObject);
        if ( DefaultHistoryPath      != null ) Destroy(DefaultHistoryPath.gameObject);
      }
    }

    /// <summary>
    /// Serializable so Unity shows it in the inspector and stores it with the component. The three
    /// prefab fields are carried unchanged into profiles rebuilt by ParseSettingFromChunk. The
    /// ribbon configs, turn counts, ghost flags and ghost gradients can be replaced per role from
    /// the config file.
    /// </summary>
    [System.Serializable]
    public struct FlightPathSetting
    {
      public GameObject _historyPathPrefab;
      public RibbonWidthConfig _historyPathSettings;
      public RibbonWidthConfig _deathPathSettings;
      public GameObject _knownMoveProjectionPathPrefab;
      public RibbonWidthConfig _knownPathSettings;
      public GameObject _unknownMoveProjectionPathPrefab;
      public RibbonWidthConfig _unknownPathSettings;
      /// <summary>
      /// The mode picks the count: Review uses the ...InReview values and every other mode the
      /// ...InPlanning values. A value of zero or less keeps that path hidden.
      /// </summary>
      public int _historyTurnsInPlanning;
      public int _historyTurnsInReview;
      public int _projectionTurnsInPlanning;
      public int _projectionTurnsInReview;
      /// <summary>
      /// Together the two flags pick the ghost visibility: both set gives All, moving only gives
      /// MovingOnly, static only gives StaticOnly, and neither gives None.
      /// </summary>
      public bool _enableStaticGhost;
      public bool _enableMovingGhost;
      public Gradient _knownMoveGhostAlphaGradient;
      public Gradient _unknownMoveGhostAlphaGradient;
    }
    
    [System.Serializable]
    public struct RibbonWidthConfig
    {
      /// <summary>
      /// Passed to ApplyWidthSettingsToRibbon or ApplyWidthSettingsToDeathRibbon. Each of the three
      /// values can be overridden on its own by a matching Start, End or Thickness key in a
      /// per-role chunk.
      /// </summary>
      public float _startWidth;
      public float _endWidth;
      public float _thickness;
    }

    /// <summary>
    /// Creates at most one ghost per aircraft, placed at the aircraft's position and rotation and
    /// under the aircraft's parent, then returns the cached ghost on every later call. A null
    /// aircraft returns null and creates nothing.
    /// </summary>
    public Ghost GetGhostObject(Aircraft aircraft)
    {
      if (aircraft != null && _ghostIndex != null && _ghostIndex.ContainsKey(aircraft) == false )
      {
        Ghost ghostObject = Instantiate(aircraft.GhostPrefab, aircraft.transform.position, aircraft.transform.rotation, aircraft.transform.parent);
		ghostObject.AircraftReference = aircraft;
		ghostObject.gameObject.name = $"GHOST of " + aircraft.gameObject.name;
		ghostObject.enabled = true;
        _ghostIndex.Add(aircraft, ghostObject);
      }

      if (aircraft != null) return _ghostIndex[aircraft];
      return null;
    }
	
	/// <summary>
	/// The config is loaded before the event subscription, while no paths exist yet, so the file
	/// values only need to reach the settings and prefabs. After subscribing, any gameplay-manager
	/// unload destroys all paths and ghosts.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		if(_automaticallyLoadConfigFromFile) 
		{
			ParseConfigFile();
		}
		ScrambleEngineManager.OnActiveGameplayManagerUnloaded += ClearFlightPathManager;

	}
	
	/// <summary>
	/// The event is reached through its type name, so it outlives this component; removing the
	/// handler here stops it from calling ClearFlightPathManager on a destroyed manager.
	/// </summary>
	private void OnDestroy()
	{
		ScrambleEngineManager.OnActiveGameplayManagerUnloaded -= ClearFlightPathManager;
	}

	/// <summary>
	/// Each frame only the selected aircraft's projection is rebuilt, with histories skipped. This
	/// keeps that projection current between the full passes made by UpdateRenderers, which cover
	/// histories and every other aircraft.
	/// </summary>
	private void Update() 
    {
      if ( _selectedAircraft != null && _state_Hiding == false ) CollateStateChangesForAircraft(_selectedAircraft, true, false);
    }
    
    /// <summary>
    /// Full refresh entry point. While hiding, all paths are deactivated and all ghosts set to None
    /// without destroying anything; otherwise every aircraft and debris piece is collated.
    /// </summary>
    public override void UpdateRenderers()
    {
      if ( _state_Hiding )
      {
        HideFlightPaths();
        HideGhosts();
      }
      else
      {
        CollateChangesForAllAircraft();
      }
    }

    /// <summary>
    /// Pruning runs first so no destroyed aircraft is processed. An aircraft still in the index but
    /// no longer returned by Airspace.AllPlanes is not touched here and keeps its last paths until
    /// it is destroyed.
    /// </summary>
    private void CollateChangesForAllAircraft()
    {
      CheckAndRemoveFlightpathsForNullAircraft();

      foreach (Aircraft aircraft in Airspace.AllPlanes())
      {
        CollateStateChangesForAircraft(aircraft);
      }
      
      if ( RENDER_DEBRIS_PATHS)
      {
        CheckAndRemoveFlightpathsForNullDebris();
        foreach ( LiveDebris debris in DebrisMaster.Instance.AllLiveDebris )
        {
          CollateStateChangesForDebris(debris);
        }
      }
    }
    
    /// <summary>
    /// Debris always uses the enemy profile's known-move projection prefab and its turn counts. A
    /// null debris or a hiding manager leaves the entry exactly as it was.
    /// </summary>
    private void CollateStateChangesForDebris(LiveDebris debris)
    {
      AirspaceMode mode = Airspace.GetMode();

      // Target Hide/show
      if ( debris == null ) return;

      // No flight path editing while hiding
      if ( _state_Hiding ) return;

      // Modify flight paths
      FlightPathSetting settings = _enemySettings;
      // The first time a debris piece is seen it gets an empty entry; the two calls below build
      // its paths.
      if ( _debrisPathIndex.ContainsKey(debris) == false )
      {
        _debrisPathIndex.Add(debris, new DebrisFlightPathEntries());
      }
      
      _debrisPathIndex[debris].SetProjection(settings._knownMoveProjectionPathPrefab, 
        mode == AirspaceMode.Review ? settings._projectionTurnsInReview : settings._projectionTurnsInPlanning, 
        debris, gameObject,  
        _debrisProjectionRibbonConfig);

      // Example: in Review mode with _historyTurnsInReview at 2, the history path is fed 2 turns,
      // and _debrisHistoryRibbonConfig sizes both the ribbon and the death ribbon.
      _debrisPathIndex[debris].SetHistory(settings._historyPathPrefab, 
        mode == AirspaceMode.Review ? settings._historyTurnsInReview : settings._historyTurnsInPlanning, 
        debris, gameObject,
        _debrisHistoryRibbonConfig, _debrisHistoryRibbonConfig, 
        _deathRibbonOverlapFrames);
    }

    /// <summary>
    /// Handles one aircraft in three steps: decide showTruth, pick one settings profile, then
    /// refresh its paths and ghost. updateProjection and updateHistory let Update refresh just the
    /// projection. The selection and target flags are taken before the null check, and a hiding
    /// manager leaves everything unchanged.
    /// </summary>
    private void CollateStateChangesForAircraft(Aircraft aircraft, bool updateProjection = true, bool updateHistory = true)
    {
      bool isSelected  = aircraft == _selectedAircraft;
      bool isTargetted = aircraft == _targetAircraft;
      AirspaceMode mode = Airspace.GetMode();

      // Target Hide/show
      if ( aircraft == null ) return;
      
      // No flight path editing while hiding
      if ( _state_Hiding ) return;

      // showTruth is set for a local player's aircraft, for a bot aircraft when the AI manager
      // allows it, for any aircraft while the scenario editor is the active manager, for a drone
      // override, or when the pilot has passed out. Friendly aircraft also set it below. It
      // chooses between the known and unknown prefab, ribbon widths and ghost gradient.
      bool showTruth = false;
      if ( aircraft.MyPlayer != null && aircraft.MyPlayer is LocalPlayerManager )
      {
        showTruth = true;
      }
      else if ( aircraft.MyPlayer != null && aircraft.MyPlayer is BotPlayerManager && ScrambleEngineManager.AIManager.ShowTruth(aircraft) )
      {
        showTruth = true;
      }
      // Ghost editor always shows truth for all unit types
      else if ( ScrambleEngineManager.ActiveGameplayManager is ScenarioEditorManager)
      {
        showTruth = true;
      }
      else if ( aircraft._botOverride_FlyAsDrone )
      {
        showTruth = true;
      }
      else if (aircraft._simStates.PilotStates.IsPassedOut)
      {
        showTruth = true;
      }

      // Select visual settings
      FlightPathSetting settings;
      // The first match wins, so a selected aircraft always gets the selected profile, even if it
      // is also the target or belongs to an enemy.
      if ( isSelected ) // Prevents targetting the selected unit from digesting your radio chatter
      {
        settings = _selectedUnitSettings;
      }
      else if ( isTargetted )
      {
        settings = _targettedEnemySettings;
      }
      else if ( aircraft.MyPlayer != null && aircraft.MyPlayer is LocalPlayerManager )
      {
        settings = _controllableUnitSettings;
      }
      else if ( ScrambleEngineManager.PlayerModel.LocalPlayers.Count > 0 && ScrambleEngineManager.PlayerModel.LocalPlayers[0].MySections.Count > 0 && aircraft.info.airForce == ScrambleEngineManager.PlayerModel.LocalPlayers[0].MySections[0]._AirForce ) // Check for allie against primary connected device player
      {
        settings = _friendlyUnitSettings;
        showTruth = true;
      }
      else
      {
        settings = _enemySettings;
      }

      // Modify flight paths
      if ( _flightPathIndex.ContainsKey(aircraft) == false )
      {
        _flightPathIndex.Add(aircraft, new AircraftFlightPathEntries());
      }

      // Example: in Review mode, an enemy without showTruth gets _unknownMoveProjectionPathPrefab,
      // _unknownPathSettings and _projectionTurnsInReview turns; with showTruth it gets the known
      // prefab and _knownPathSettings instead.
      if ( updateProjection ) _flightPathIndex[aircraft].SetProjection(isSelected, isTargetted, showTruth ? settings._knownMoveProjectionPathPrefab : settings._unknownMoveProjectionPathPrefab, mode == AirspaceMode.Review ? settings._projectionTurnsInReview : settings._projectionTurnsInPlanning, aircraft, gameObject, showTruth, showTruth ? settings._knownPathSettings : settings._unknownPathSettings );
      // Histories use the same prefab and widths whatever showTruth is; only the role and the mode
      // change them.
      if ( updateHistory ) _flightPathIndex[aircraft].SetHistory(isSelected, isTargetted, settings._historyPathPrefab, mode == AirspaceMode.Review ? settings._historyTurnsInReview : settings._historyTurnsInPlanning, aircraft, gameObject, settings._historyPathSettings, settings._deathPathSettings, _deathRibbonOverlapFrames);

      // Ghosts appear only in Preview mode for aircraft whose sim state is controlled. In every
      // other case an existing ghost is set to None but kept, ready for the next Preview pass.
      if ( mode == AirspaceMode.Preview && aircraft._simStates.IsControlled )
      {
        Ghost ghostObject = GetGhostObject(aircraft);     
        // The gradient is reassigned on every pass, so a change in showTruth switches the ghost's
        // alpha gradient at once.
        ghostObject.GhostAlphaGradient = showTruth ? settings._knownMoveGhostAlphaGradient : settings._unknownMoveGhostAlphaGradient;
        if ( settings._enableMovingGhost && settings._enableStaticGhost ) 
        {
          ghostObject.SetVisibilityType(Ghost.GhostVisibilityType.All);
        }
        else if ( settings._enableMovingGhost ) 
        {
          ghostObject.SetVisibilityType(Ghost.GhostVisibilityType.MovingOnly);
        }
        else if ( settings._enableStaticGhost ) 
        {
          ghostObject.SetVisibilityType(Ghost.GhostVisibilityType.StaticOnly);
        }
        else 
        {
          ghostObject.SetVisibilityType(Ghost.GhostVisibilityType.None);
        }
          
      }
      else
      {
        // Checking first avoids creating a ghost only to hide it.
        if ( _ghostIndex.ContainsKey(aircraft) )
        {
          _ghostIndex[aircraft].SetVisibilityType(Ghost.GhostVisibilityType.None);
        }
      }
    }

    /// <summary>
    /// Deactivates every aircraft and debris path without destroying any, so showing again reuses
    /// the same objects.
    /// </summary>
    private void HideFlightPaths()
    {
      foreach (var kvp in _flightPathIndex)
      {
        kvp.Value.HideFlightpaths();
      }
      foreach (var kvp in _debrisPathIndex)
      {
        kvp.Value.HideFlightpaths();
      }
    }
    
    /// <summary>
    /// Ghosts are kept as well; only their visibility is switched off.
    /// </summary>
    private void HideGhosts()
    {
      foreach (var kvp in _ghostIndex)
      {
        kvp.Value.SetVisibilityType( Ghost.GhostVisibilityType.None );
      }
    }

    /// <summary>
    /// Builds a new dictionary instead of removing keys inside the loop, because removing from a
    /// Dictionary while enumerating it throws. A destroyed Unity object compares equal to null
    /// through UnityEngine.Object's overloaded ==, so its paths are destroyed and its entry is left
    /// out.
    /// </summary>
    private void CheckAndRemoveFlightpathsForNullAircraft()
    {
      Dictionary<Aircraft, AircraftFlightPathEntries> newPathIndex = new Dictionary<Aircraft, AircraftFlightPathEntries>();
      foreach (var kvp in _flightPathIndex)
      {
        if ( kvp.Key != null )
        {
          newPathIndex.Add(kvp.Key, kvp.Value);
        }
        else
        {
          kvp.Value.DestroyAllFlightPaths();
        }
      }

      _flightPathIndex = newPathIndex;
    }

    /// <summary>
    /// Applies the same copy-and-drop scheme to debris entries.
    /// </summary>
    private void CheckAndRemoveFlightpathsForNullDebris()
    {
      Dictionary<LiveDebris, DebrisFlightPathEntries> newPathIndex = new Dictionary<LiveDebris, DebrisFlightPathEntries>();
      foreach (var kvp in _debrisPathIndex)
      {
        if ( kvp.Key != null )
        {
          newPathIndex.Add(kvp.Key, kvp.Value);
        }
        else
        {
          kvp.Value.DestroyAllFlightPaths();
        }
      }

      _debrisPathIndex = newPathIndex;
    }
    
    /// <summary>
    /// Destroys every path and every ghost, then empties all three indices, so the next full pass
    /// rebuilds everything from the current prefabs and settings. Runs on gameplay-manager unload
    /// and from RefreshConfig.
    /// </summary>
    public void ClearFlightPathManager()
    {
      foreach (AircraftFlightPathEntries entry in _flightPathIndex.Values) 
      {
        entry.DestroyAllFlightPaths();
      }
      _flightPathIndex.Clear();
      
      foreach (DebrisFlightPathEntries entry in _debrisPathIndex.Values) 
      {
        entry.DestroyAllFlightPaths();
      }
      _debrisPathIndex.Clear();

      foreach (Ghost ghost in _ghostIndex.Values)
      {
        // A ghost already destroyed elsewhere compares equal to null and is skipped rather than
        // destroyed twice.
        if (ghost != null)
        {
          Destroy(ghost.gameObject);
        }
      }
      _ghostIndex.Clear();
    }

    /// <summary>
    /// Forwards to every aircraft entry; debris entries are not included.
    /// </summary>
    public void UpdateMarkerSizes()
    {
      foreach (AircraftFlightPathEntries entry in _flightPathIndex.Values) 
      {
        entry.UpdateEventIconSizes();
      }
    }

    /// <summary>
    /// Returns null when the aircraft has no entry yet. planeOfInterest must not be a null
    /// reference, because Dictionary.ContainsKey throws ArgumentNullException for a null key.
    /// </summary>
    public FlightPath GetProjectionPath(Aircraft planeOfInterest)
    {
      FlightPath path = null;

      if ( _flightPathIndex.ContainsKey(planeOfInterest) )
      {
        path = _flightPathIndex[planeOfInterest].ActiveProjection();
      }
      
      return path;
    }

    /// <summary>
    /// Order matters. Parsing first puts the new values into prefabs and settings, and clearing
    /// then removes every path built from the old values. The rebuild runs next, and only after it
    /// are the ghosts it created started; only Preview mode creates them.
    /// </summary>
    public void RefreshConfig()
    {
      ParseConfigFile();
      
      ClearFlightPathManager();
      CollateChangesForAllAircraft();

      foreach (Ghost ghostObject in _ghostIndex.Values)
      {
        ghostObject.StartGhosts();
      }
    }

    /// <summary>
    /// Reads StreamingAssets/Config/FlightPathConfig.txt. The FlightPaths chunk holds shared
    /// visuals, written straight onto the FlightPath components of the profiles' prefabs rather
    /// than onto live paths. The per-role chunks are read only inside the same block, so they are
    /// ignored when FlightPaths is absent. A missing key leaves the current value, and an
    /// unparseable color or a missing texture file is skipped without an error.
    /// </summary>
    private void ParseConfigFile()
    {
      CParserFile parser = new CParserFile(Application.streamingAssetsPath + "/Config/FlightPathConfig.txt");
      CParserFileChunk chunk = parser.GetChunk("FlightPaths");

      if ( chunk != null )
      {
        float floatValue = 0;
        uint uintValue = 0;
        string stringValue = "";
        string stringValue2 = "";

        // Shared settings
        {
          // LosingSpeedTint related visual settings
          if (chunk.GetString("LosingSpeedTint", ref stringValue))
          {
            // TryParseHtmlString accepts forms such as #RRGGBB, #RRGGBBAA or a color name; any
            // other text leaves the prefabs unchanged.
            if (ColorUtility.TryParseHtmlString(stringValue, out Color rgb))
            {
              _selectedUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _controllableUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _friendlyUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _targettedEnemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _enemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              
              _selectedUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _controllableUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _friendlyUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _targettedEnemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
              _enemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetLosingSpeedTint(rgb);
            }
          }
          if (chunk.GetString("GainingSpeedTint", ref stringValue))
          {
            if (ColorUtility.TryParseHtmlString(stringValue, out Color rgb))
            {
              _selectedUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _controllableUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _friendlyUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _targettedEnemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _enemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              
              _selectedUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _controllableUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _friendlyUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _targettedEnemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
              _enemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetGainingSpeedTint(rgb);
            }
          }
          if (chunk.GetString("StressColor", ref stringValue))
          {
            if (ColorUtility.TryParseHtmlString(stringValue, out Color rgb))
            {
              _selectedUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _controllableUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _friendlyUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _targettedEnemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _enemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              
              _selectedUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _controllableUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _friendlyUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _targettedEnemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
              _enemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressColor(rgb);
            }
          }
        
          // History visual settings
          if (chunk.GetString("HistoryOverlayTexture", ref stringValue))
          {
            // Texture names are relative to StreamingAssets/Config. A found file is decoded once,
            // and that single Texture2D is shared by every profile's history prefab.
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              // LoadImage resizes the texture to the decoded PNG or JPG data, so the initial 2x2
              // size does not last.
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._historyPathPrefab.GetComponent<FlightPath>().SetOverlayTexture(tex);
              }
            }
          }
          if (chunk.GetString("HistoryTintTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._historyPathPrefab.GetComponent<FlightPath>().SetTintTexture(tex);
              }
            }
          }
          if (chunk.GetString("HistoryOverlayColor", ref stringValue))
          {
            if (ColorUtility.TryParseHtmlString(stringValue, out Color rgb))
            {
              _selectedUnitSettings._historyPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _controllableUnitSettings._historyPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _friendlyUnitSettings._historyPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _targettedEnemySettings._historyPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _enemySettings._historyPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
            }
          }
          // Keeps the prefab's current color keys and swaps in the parsed alpha keys; an empty
          // result from a failed parse leaves the gradient as it was.
          if (chunk.GetString("HistoryGradientAlpha", ref stringValue ))
          {
            GradientAlphaKey[] alphaKeys =  ParseAlphaKeys( stringValue );
            if ( alphaKeys != null && alphaKeys.Length > 0 )
            {
              foreach ( FlightPathSetting settings in _allSettings )
              {
                Gradient deathGradient = new Gradient();
                deathGradient.SetKeys( settings._historyPathPrefab.GetComponent<FlightPath>().GetAlphaGradient().colorKeys, alphaKeys);
                settings._historyPathPrefab.GetComponent<FlightPath>().SetAlphaGradient(deathGradient);
              }
            }
          }

          // History death visual settings
          if (chunk.GetString("DeathOverlayTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._historyPathPrefab.GetComponent<FlightPath>().SetDeathOverlayTexture(tex);
              }
            }
          }
          if (chunk.GetString("DeathTintTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytesSecond = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex2 = new Texture2D(2, 2);
              tex2.LoadImage(bytesSecond);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._historyPathPrefab.GetComponent<FlightPath>().SetDeathTintTexture(tex2);
              }
            }
          }
          if (chunk.GetString("DeathOverlayColor", ref stringValue))
          {
            if (ColorUtility.TryParseHtmlString(stringValue, out Color rgb))
            {
              _selectedUnitSettings._historyPathPrefab.GetComponent<FlightPath>().SetDeathOverlayColor(rgb);
              _controllableUnitSettings._historyPathPrefab.GetComponent<FlightPath>().SetDeathOverlayColor(rgb);
              _friendlyUnitSettings._historyPathPrefab.GetComponent<FlightPath>().SetDeathOverlayColor(rgb);
              _targettedEnemySettings._historyPathPrefab.GetComponent<FlightPath>().SetDeathOverlayColor(rgb);
              _enemySettings._historyPathPrefab.GetComponent<FlightPath>().SetDeathOverlayColor(rgb);
            }
          }
          // Same scheme as HistoryGradientAlpha, applied to the death ribbon's gradient.
          if (chunk.GetString("DeathGradientAlpha", ref stringValue))
          {
            GradientAlphaKey[] alphaKeys =  ParseAlphaKeys( stringValue );
            if ( alphaKeys != null && alphaKeys.Length > 0 )
            {
              foreach ( FlightPathSetting settings in _allSettings )
              {
                Gradient deathGradient = new Gradient();
                deathGradient.SetKeys( settings._historyPathPrefab.GetComponent<FlightPath>().GetDeathRibbonAlphaGradient().colorKeys, alphaKeys);
                settings._historyPathPrefab.GetComponent<FlightPath>().SetDeathRibbonAlphaGradient(deathGradient);
              }
            }
          }

          
          // Replace the static int in instance code
          if (chunk.GetUnsigned("DeathRibbonExtraFrames", ref uintValue))
          {
            // Example: DeathRibbonExtraFrames 8 makes every later history call receive 8 overlap
            // frames.
            _deathRibbonOverlapFrames = (int)uintValue;
          }

          // Projection known visual settings
          if (chunk.GetString("KnownOverlayTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayTexture(tex);
              }
            }
          }
          if (chunk.GetString("KnownStressOverlayTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressOverlayTexture(tex);
              }
            }
          }
          if (chunk.GetString("KnownTintTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetTintTexture(tex);
              }
            }
          }
          if (chunk.GetString("KnownStressTintTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressTintTexture(tex);
              }
            }
          }
          if (chunk.GetString("KnownOverlayColor", ref stringValue))
          {
            if (ColorUtility.TryParseHtmlString(stringValue, out Color rgb))
            {
              _selectedUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _controllableUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _friendlyUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _targettedEnemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _enemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
            }
          }
          // Float values are sent to all five known prefabs as read, with no range check here.
          if (chunk.GetFloat("KnownScreenEffectStrength", ref floatValue))
          {
            _selectedUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _controllableUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _friendlyUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _targettedEnemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _enemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
          }
          if (chunk.GetFloat("KnownSpeedDeltaExaggeration", ref floatValue))
          {
            _selectedUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _controllableUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _friendlyUnitSettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _targettedEnemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _enemySettings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
          }
          // Both keys must exist, and && reads the color string only after the alpha string was
          // found. Unlike the history gradient, the color keys also come from the file, so the
          // prefab's whole gradient is replaced.
          if (chunk.GetString("KnownGradientAlpha", ref stringValue ) && chunk.GetString("KnownGradientColor", ref stringValue2 ) )
          {
            GradientAlphaKey[] alphaKeys =  ParseAlphaKeys( stringValue );
            GradientColorKey[] colorKeys =  ParseColorKeys( stringValue2 );
            if ( alphaKeys != null && alphaKeys.Length > 0 && colorKeys != null && colorKeys.Length > 0 )
            {
              foreach ( FlightPathSetting settings in _allSettings )
              {
                Gradient deathGradient = new Gradient();
                deathGradient.SetKeys( colorKeys, alphaKeys);
                settings._knownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetAlphaGradient(deathGradient);
              }
            }
          }

          // Projection unknown visual settings
          if (chunk.GetString("UnknownOverlayTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayTexture(tex);
              }
            }
          }
          if (chunk.GetString("UnknownStressOverlayTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressOverlayTexture(tex);
              }
            }
          }
          if (chunk.GetString("UnknownTintTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetTintTexture(tex);
              }
            }
          }
          if (chunk.GetString("UnknownStressTintTexture", ref stringValue))
          {
            string filePath = Application.streamingAssetsPath + "/Config/" + stringValue;
            if (System.IO.File.Exists(filePath))
            {
              byte[] bytes = System.IO.File.ReadAllBytes(filePath);
              Texture2D tex = new Texture2D(2, 2);
              tex.LoadImage(bytes);
              foreach ( FlightPathSetting settings in _allSettings )
              {
                settings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetStressTintTexture(tex);
              }
            }
          }
          if (chunk.GetString("UnknownOverlayColor", ref stringValue))
          {
            if (ColorUtility.TryParseHtmlString(stringValue, out Color rgb))
            {
              _selectedUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _controllableUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _friendlyUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _targettedEnemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
              _enemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetOverlayColor(rgb);
            }
          }
          if (chunk.GetFloat("UnknownScreenEffectStrength", ref floatValue))
          {
            _selectedUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _controllableUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _friendlyUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _targettedEnemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
            _enemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetScreenEffectStrength(floatValue);
          }
          if (chunk.GetFloat("UnknownSpeedDeltaExaggeration", ref floatValue))
          {
            _selectedUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _controllableUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _friendlyUnitSettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _targettedEnemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
            _enemySettings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetSpeedDeltaExaggeration(floatValue);
          }
          if (chunk.GetString("UnknownGradientAlpha", ref stringValue ) && chunk.GetString("UnknownGradientColor", ref stringValue2 ) )
          {
            GradientAlphaKey[] alphaKeys =  ParseAlphaKeys( stringValue );
            GradientColorKey[] colorKeys =  ParseColorKeys( stringValue2 );
            if ( alphaKeys != null && alphaKeys.Length > 0 && colorKeys != null && colorKeys.Length > 0 )
            {
              foreach ( FlightPathSetting settings in _allSettings )
              {
                Gradient deathGradient = new Gradient();
                deathGradient.SetKeys( colorKeys, alphaKeys);
                settings._unknownMoveProjectionPathPrefab.GetComponent<FlightPath>().SetAlphaGradient(deathGradient);
              }
            }
          }
        }
            
        // Per "TYPE" visuals
        {
          // Each role chunk is optional. A present chunk replaces the profile with one built on
          // top of the current values, so keys missing from the chunk keep what the profile
          // already had.
          chunk = parser.GetChunk("SelectedUnit");
          if (  chunk != null )
          {
            _selectedUnitSettings = ParseSettingFromChunk(chunk, _selectedUnitSettings);
          }
          
          chunk = parser.GetChunk("ControllableUnit");
          if (  chunk != null )
          {
            _controllableUnitSettings = ParseSettingFromChunk(chunk, _controllableUnitSettings);
          }
          
          chunk = parser.GetChunk("FriendlyUnit");
          if (  chunk != null )
          {
            _friendlyUnitSettings = ParseSettingFromChunk(chunk, _friendlyUnitSettings);
          }
          
          chunk = parser.GetChunk("TargetedUnit");
          if (  chunk != null )
          {
            _targettedEnemySettings = ParseSettingFromChunk(chunk, _targettedEnemySettings);
          }
          
          chunk = parser.GetChunk("EnemyUnit");
          if (  chunk != null )
          {
            _enemySettings = ParseSettingFromChunk(chunk, _enemySettings);
          }
        }
      }
    }

    /// <summary>
    /// Builds a new profile: the prefabs are copied from reference unchanged, and every other field
    /// comes from the chunk when present and from reference otherwise. Each lookup preloads the
    /// reference value into its ref argument, so the old value passes through unless the parser
    /// writes a new one. Example: reference _historyTurnsInReview 3 with chunk key
    /// HistoryTurnsInReview 6 gives 6; without the key it stays 3.
    /// </summary>
    private FlightPathSetting ParseSettingFromChunk(CParserFileChunk chunk, FlightPathSetting reference)
    {
      FlightPathSetting result = new FlightPathSetting();
      result._historyPathPrefab = reference._historyPathPrefab;
      result._knownMoveProjectionPathPrefab = reference._knownMoveProjectionPathPrefab;
      result._unknownMoveProjectionPathPrefab = reference._unknownMoveProjectionPathPrefab;
      
      float floatValue = 0;
      uint uintValue = 0;
      bool boolValue = false;
      string stringValue = "";

      // Gradients
      {
        // The known ghost gradient starts as the reference gradient. A parsed alpha list replaces
        // it with a new gradient that keeps the reference color keys.
        result._knownMoveGhostAlphaGradient = reference._knownMoveGhostAlphaGradient;
        Gradient knownGradient = new Gradient();
        GradientColorKey[] colorKeys = reference._knownMoveGhostAlphaGradient.colorKeys;
        if (chunk.GetString("KnownGhostGradientAlpha", ref stringValue ))
        {
          GradientAlphaKey[] alphaKeys =  ParseAlphaKeys( stringValue );
          if ( alphaKeys != null && alphaKeys.Length > 0 )
          {
            knownGradient.SetKeys(colorKeys, alphaKeys);
            result._knownMoveGhostAlphaGradient = knownGradient;
          }
        }

        Gradient unknownGradient = new Gradient();
        colorKeys = reference._unknownMoveGhostAlphaGradient.colorKeys;
        // With the key absent, the reference gradient is carried over as is.
        if (chunk.GetString("UnknownGhostGradientAlpha", ref stringValue ))
        {
          GradientAlphaKey[] alphaKeys =  ParseAlphaKeys( stringValue );
          if ( alphaKeys != null && alphaKeys.Length > 0 )
          {
            unknownGradient.SetKeys(colorKeys, alphaKeys);
            result._unknownMoveGhostAlphaGradient = unknownGradient;
          }
        }
        else
        {
          result._unknownMoveGhostAlphaGradient = reference._unknownMoveGhostAlphaGradient;
        }
      }

      // Verbatim properties
      {
        // Each RibbonWidthConfig is rebuilt field by field, so a chunk can override one width and
        // keep the other two from the reference.
        RibbonWidthConfig historySettings = new RibbonWidthConfig();
        floatValue = reference._historyPathSettings._startWidth;
        chunk.GetFloat("HistoryStartWidth", ref floatValue);
        historySettings._startWidth = floatValue;

        floatValue = reference._historyPathSettings._endWidth;
        chunk.GetFloat("HistoryEndWidth", ref floatValue);
        historySettings._endWidth = floatValue;
        
        floatValue = reference._historyPathSettings._thickness;
        chunk.GetFloat("HistoryThickness", ref floatValue);
        historySettings._thickness = floatValue;
        
        result._historyPathSettings = historySettings;

        RibbonWidthConfig deathSettings = new RibbonWidthConfig();
        floatValue = reference._deathPathSettings._startWidth;
        chunk.GetFloat("DeathStartWidth", ref floatValue);
        deathSettings._startWidth = floatValue;

        floatValue = reference._deathPathSettings._endWidth;
        chunk.GetFloat("DeathEndWidth", ref floatValue);
        deathSettings._endWidth = floatValue;
        
        floatValue = reference._deathPathSettings._thickness;
        chunk.GetFloat("DeathThickness", ref floatValue);
        deathSettings._thickness = floatValue;
        
        result._deathPathSettings = deathSettings;

        RibbonWidthConfig knownSettings = new RibbonWidthConfig();
        floatValue = reference._knownPathSettings._startWidth;
        chunk.GetFloat("KnownStartWidth", ref floatValue);
        knownSettings._startWidth = floatValue;

        floatValue = reference._knownPathSettings._endWidth;
        chunk.GetFloat("KnownEndWidth", ref floatValue);
        knownSettings._endWidth = floatValue;
        
        floatValue = reference._knownPathSettings._thickness;
        chunk.GetFloat("KnownThickness", ref floatValue);
        knownSettings._thickness = floatValue;
        
        result._knownPathSettings = knownSettings;

        RibbonWidthConfig unknownSettings = new RibbonWidthConfig();
        floatValue = reference._unknownPathSettings._startWidth;
        chunk.GetFloat("UnknownStartWidth", ref floatValue);
        unknownSettings._startWidth = floatValue;

        floatValue = reference._unknownPathSettings._endWidth;
        chunk.GetFloat("UnknownEndWidth", ref floatValue);
        unknownSettings._endWidth = floatValue;
        
        floatValue = reference._unknownPathSettings._thickness;
        chunk.GetFloat("UnknownThickness", ref floatValue);
        unknownSettings._thickness = floatValue;
        
        result._unknownPathSettings = unknownSettings;
      }

      // Independent ints
      {

        // Turn counts pass through uint because the parser reads them unsigned, and are cast back
        // to int for the profile.
        uintValue = (uint)reference._historyTurnsInPlanning;
        chunk.GetUnsigned("HistoryTurnsInPlanning", ref uintValue);
        result._historyTurnsInPlanning = (int)uintValue;

        uintValue = (uint)reference._historyTurnsInReview;
        chunk.GetUnsigned("HistoryTurnsInReview", ref uintValue);
        result._historyTurnsInReview = (int)uintValue;

        uintValue = (uint)reference._projectionTurnsInPlanning;
        chunk.GetUnsigned("ProjectionTurnsInPlanning", ref uintValue);
        result._projectionTurnsInPlanning = (int)uintValue;

        uintValue = (uint)reference._projectionTurnsInReview;
        chunk.GetUnsigned("ProjectionTurnsInReview", ref uintValue);
        result._projectionTurnsInReview = (int)uintValue;
        
        // The ghost flags use the same preload-then-override pattern with GetBool.
        boolValue = reference._enableStaticGhost;
        chunk.GetBool("EnableStaticGhost", ref boolValue);
        result._enableStaticGhost = boolValue;

        boolValue = reference._enableMovingGhost;
        chunk.GetBool("EnableMovingGhost", ref boolValue);
        result._enableMovingGhost = boolValue;
      }

      return result;
    }

    /// <summary>
    /// Parses pairs written as (alpha,time). Example: "(1.0,0.0)(0.0,1.0)" loses its closing
    /// brackets and becomes "(1.0,0.0(0.0,1.0". Splitting on ( without empty entries gives
    /// "1.0,0.0" and "0.0,1.0". Those yield two keys: alpha 1 at time 0 and alpha 0 at time 1.
    /// </summary>
    private GradientAlphaKey[] ParseAlphaKeys( string gradientText )
    {
      List<GradientAlphaKey> result = new List<GradientAlphaKey>();
      try
      {
        gradientText = gradientText.Replace(")", "");
        string[] keys = gradientText.Split('(', System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string key in keys)
        {
          string[] vals = key.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
          // en-US culture makes . the decimal separator whatever the machine locale, so 0.5 reads
          // as one half everywhere.
          System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");
          result.Add(new GradientAlphaKey( float.Parse(vals[0], cultureInfo), float.Parse(vals[1], cultureInfo) ));
        }
      }
      catch (System.Exception  ex)
      {
        // Any failure, such as a pair with one value (IndexOutOfRangeException) or text that is
        // not a number (FormatException), discards every key. The method then returns an empty
        // array, which the callers treat as no change.
        Debug.LogError(ex);
        result.Clear(); // To prevent breaking the Gradient methods
      }

      return result.ToArray();
    }

    /// <summary>
    /// Parses pairs written as (color,time), for example "(#FF0000,0.0)(#0000FF,1.0)", into red at
    /// time 0 and blue at time 1. A pair whose color fails TryParseHtmlString is dropped on its
    /// own, while a bad time value throws and empties the whole result.
    /// </summary>
    private GradientColorKey[] ParseColorKeys( string gradientText )
    {
      List<GradientColorKey> result = new List<GradientColorKey>();
      try
      {
        gradientText = gradientText.Replace(")", "");
        string[] keys = gradientText.Split('(', System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string key in keys)
        {
          string[] vals = key.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
          if ( ColorUtility.TryParseHtmlString(vals[0], out Color rgb) )
          {
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");
            result.Add(new GradientColorKey( rgb,  float.Parse(vals[1], cultureInfo) ));
          }
        }
      }
      catch (System.Exception ex)
      {
        Debug.LogError(ex);
        result.Clear(); // To prevent breaking the Gradient methods
      }

      return result.ToArray();
    }
  }
}
