/*
 * Central coordinator that keeps a list of UIBaseObject instances and pushes every mode change to
 * each of them: control mode, airspace mode, match state, match control type, selection changes
 * and pause. It also owns the global UIVisibilityMode, which it changes on airspace mode events
 * and through IncrementVisibilityMode, redrawing all registered objects at once when it changes.
 * Selected and target aircraft are read live from SelectionTargettingController. Nearly every
 * static member dereferences _instance directly, so a UIMaster must have run Awake before any of
 * them, including registration from UIBaseObject.Start, is used.
 */
using UnityEngine;
using System.Collections.Generic;
using CyreNor;
using CyreNor.Events;

namespace CyreNor
{
    /// <summary>
    /// Only the first UIMaster to wake becomes _instance; later ones destroy their GameObject.
    /// </summary>
    public class UIMaster : MonoBehaviour
    {
        /// <summary>
        /// Holds the single active instance that every static member reads.
        /// </summary>
        protected static UIMaster _instance = null;

        /// <summary>
        /// Fade timings exposed through the static getters below; they are Inspector values read
        /// from the single instance.
        /// </summary>
        [Header("Parameters")]
        [SerializeField]
        protected float _param_visibilityFadeInTime = 0.5f;
        [SerializeField]
        protected float _param_visibilityHoldTime = 1.0f;
        [SerializeField]
        protected float _param_visibilityFadeOutTime = 0.5f;

	    /// <summary>
	    /// Skips objects already in the list, so an object receives each broadcast once even if
	    /// Start ran twice; the check is a linear scan.
	    /// </summary>
	    public static void RegisterUIBaseObj(UIBaseObject componentToRegister){
            if (!_instance._registeredObjects.Contains(componentToRegister)) {
                _instance._registeredObjects.Add(componentToRegister);
            }
	    }

        /// <summary>
        /// Removing an object that is not registered does nothing.
        /// </summary>
        public static void DisposeUIBaseObj(UIBaseObject componentToRemove) {
            _instance._registeredObjects.Remove(componentToRemove);
        }


        public static float GetVisibilityFadeInTime { get { return _instance._param_visibilityFadeInTime;} }
        public static float GetVisisbilityHoldTime { get { return _instance._param_visibilityHoldTime;} }
        public static float GetVisibilityFadeOutTime { get { return _instance._param_visibilityFadeOutTime;} }

        /// <summary>
        /// This doesn't fit into our Control Mode, Match Control Type, Airspace Mode paradigm, but maybe should somewhere?
        /// Since we need it for Scripted Replay and it provides a central location for this function.
        /// </summary>

        protected MatchControlType _state_matchControlType = MatchControlType.Normal;
        /// <summary>
        /// Both notifications route through SetMatchControlType, which updates the stored type and
        /// then every registered object.
        /// </summary>
        public static void NotifyScriptedReplayHasBegun() {
            _instance.SetMatchControlType( MatchControlType.ScriptedReplay);
        }
        public static void NotifyScriptedReplayHasConcluded() {
            _instance.SetMatchControlType( MatchControlType.Normal );
        }
        /// <summary>
        /// Stores the type before broadcasting, so IsRunningScriptedReplay already reports the new
        /// value while objects update.
        /// </summary>
        protected void SetMatchControlType( MatchControlType typeToSet ) {
            _instance._state_matchControlType = typeToSet;
            foreach(UIBaseObject uiObject in _instance._registeredObjects ) {
                uiObject.SetMatchControlType( typeToSet );
            }
        }
        /// <summary>
        /// True only between NotifyScriptedReplayHasBegun and NotifyScriptedReplayHasConcluded.
        /// </summary>
        public static bool IsRunningScriptedReplay { get {return _instance._state_matchControlType == MatchControlType.ScriptedReplay; } }




        /// <summary>
        /// Starts at None, so objects that consult this mode are hidden until an event or call
        /// changes it.
        /// </summary>
        protected UIVisibilityMode _uiVisibilityMode = UIVisibilityMode.None;
        public static UIVisibilityMode UIVisibilityMode { get { return _instance._uiVisibilityMode; } }
        public static void SetVisibilityMode( UIVisibilityMode uiVisibilityMode ) {
            _instance.SetUIVisibilityMode( uiVisibilityMode );
        }
        /// <summary>
        /// Setting the current mode again returns early and triggers no broadcast.
        /// </summary>
        public void SetUIVisibilityMode( UIVisibilityMode uiVisibilityMode ) {
            // Avoids forcing a full redraw of every registered object when nothing changed.
            if( _uiVisibilityMode == uiVisibilityMode ) {
                return;
            }
            _uiVisibilityMode = uiVisibilityMode;
            BroadcastChanges();
        }
        /// <summary>
        /// Cycles All, None, WorldOnly, ScreenOnly and back to All.
        /// </summary>
        public static void IncrementVisibilityMode() {
            // Any mode outside the cycle, such as Selected, falls back to All.
            UIVisibilityMode nextVisibilityMode = UIVisibilityMode.All;
            switch( _instance._uiVisibilityMode ) {
                case UIVisibilityMode.All:
                    nextVisibilityMode = UIVisibilityMode.None;
                    break;
                case UIVisibilityMode.None:
                    nextVisibilityMode = UIVisibilityMode.WorldOnly;
                    break;
                case UIVisibilityMode.WorldOnly:
                    nextVisibilityMode = UIVisibilityMode.ScreenOnly;
                    break;
                case UIVisibilityMode.ScreenOnly:
                    nextVisibilityMode = UIVisibilityMode.All;
                    break;
            }
            _instance.SetUIVisibilityMode( nextVisibilityMode );
        }

        /// <summary>
        /// Filters aircraft with the same visibility modes that UIBaseObject uses; AllFriendly and
        /// AllEnemies return false for every aircraft while nothing is selected.
        /// </summary>
        public bool AllowMyAircraft( Aircraft planeInQuestion ) {
            // A null aircraft is never allowed, in any mode.
            if( planeInQuestion == null ) { return false; }
            switch( _uiVisibilityMode ) {
                case UIVisibilityMode.All: return true;
                case UIVisibilityMode.None: return false;
                case UIVisibilityMode.Selected: return ( planeInQuestion == _selectedAircraft || planeInQuestion == _targetAircraft );
                case UIVisibilityMode.WorldOnly: return true;
                case UIVisibilityMode.ScreenOnly: return true;
                // Friendliness compares only the airForce of the two aircraft's info; the selected
                // aircraft itself counts as friendly.
                case UIVisibilityMode.AllFriendly: return _selectedAircraft == null ? false : _selectedAircraft.info.airForce == planeInQuestion.info.airForce;
                case UIVisibilityMode.AllEnemies: return _selectedAircraft == null ? false : !(_selectedAircraft.info.airForce == planeInQuestion.info.airForce);
                default: return true; // no deny aircraft display outside our remit
            }
        }
        /// <summary>
        /// A scenario editor slot counts as selecting the aircraft it spawned.
        /// </summary>
        public static Aircraft _selectedAircraft {
            get {
                if ( SelectionTargettingController.Instance.SelectedObject is Aircraft ) {
                    return SelectionTargettingController.Instance.SelectedObject as Aircraft;
                } else if( SelectionTargettingController.Instance.SelectedObject is ScenarioEditorAircraftSlot ) {
                    //kinda sucks here, but ensures compatability if needed
                    return ( SelectionTargettingController.Instance.SelectedObject as ScenarioEditorAircraftSlot ).SpawnedAircraft;
                }
                // Null when nothing is selected or the selection is some other object.
                return null;
            }
        }
        /// <summary>
        /// Only a targeted Aircraft is returned; other targeted objects give null.
        /// </summary>
        public static Aircraft _targetAircraft {
            get {
                if( SelectionTargettingController.Instance.TargettedObject is Aircraft) {
                    return SelectionTargettingController.Instance.TargettedObject as Aircraft;
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the raw selection of any MonoBehaviour type, unlike the aircraft getters.
        /// </summary>
        public static MonoBehaviour _selectedObject {
            get {
                return  SelectionTargettingController.Instance.SelectedObject;
            }
        }
        public static MonoBehaviour _targetObject {
            get {
                return SelectionTargettingController.Instance.TargettedObject;
            }
        }

        /// <summary>
        /// Sets _instance first so the static helpers work for everything registered afterwards.
        /// </summary>
        void Awake() {
            if( _instance == null ) {
                _instance = this;
            } else {
                // A second UIMaster destroys its own GameObject.
                if( _instance != this ) {
                    Debug.LogWarning( "UIMaster :: Duplicate UIMasters in scene, destroying this one." );
                    Destroy( this.gameObject);
                }
            }

            //refresh UI visibility at level load
            EventAggregator.Listen(this, EventDef.InactiveModeStarted, () => { SetVisibilityMode( UIVisibilityMode.None ); });
            // Entering an airspace mode resets the global visibility mode, which redraws all
            // registered objects if it differs.
            EventAggregator.Listen(this, EventDef.ObserveModeStarted, () => { SetVisibilityMode( UIVisibilityMode.All ); });
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, () => { SetVisibilityMode( UIVisibilityMode.All ); });

            //Listen for pause
            ScrambleEngineManager.OnGamePaused += HandlePause;
            // Pause and unpause share one handler, since hiding reads the pause state live and
            // only needs a redraw.
            ScrambleEngineManager.OnGameUnpaused += HandlePause;
        }

        /// <summary>
        /// Unsubscribes from the static pause events so they hold no reference to a destroyed
        /// UIMaster.
        /// </summary>
        void OnDestroy() {
            ScrambleEngineManager.OnGamePaused -= HandlePause;
            ScrambleEngineManager.OnGameUnpaused -= HandlePause;
        }
        /// <summary>
        /// Creates a UIMaster on demand; AddComponent runs Awake immediately on the new active
        /// GameObject, which already sets _instance.
        /// </summary>
        public static UIMaster Instance() {
            if (_instance == null) {
                GameObject newGO = new GameObject("UI Master");
                _instance = newGO.AddComponent<UIMaster>();
            }
            return _instance;
        }

        /// <summary>
        /// Filled by RegisterUIBaseObj from each object's Start; order of registration is broadcast
        /// order.
        /// </summary>
        protected List<UIBaseObject> _registeredObjects = new List<UIBaseObject>();

        /// <summary>
        /// Marks every object dirty rather than redrawing, so with caching on they redraw together
        /// in LateUpdate.
        /// </summary>
        void HandlePause() {
            //active UI state hasn't changed, but we need to refresh everything
            foreach ( UIBaseObject uiObject in _instance._registeredObjects ) {
                uiObject.SetUIDirty();
            }
        }
        /// <summary>
        /// These broadcasts pass the new state on and keep no copy of it here, so objects
        /// registering later start with their default flags.
        /// </summary>
        public static void SetControlMode( ControlMode mode ) {
            foreach(UIBaseObject uiObject in _instance._registeredObjects ) {
                uiObject.SetControlMode( mode );
            }
        }
        public static void SetAirspaceMode(AirspaceMode mode) {
            foreach(UIBaseObject uiObject in _instance._registeredObjects ) {
                uiObject.SetAirspaceMode( mode );
            }
        }
        /// <summary>
        /// A null manager is passed through; each object then applies its None toggle.
        /// </summary>
        public static void SetMatchManagerState( MatchManager matchManager ) {
            foreach( UIBaseObject uiObject in _instance._registeredObjects ) {
                uiObject.SetMatchState( matchManager );
            }
        }

        /// <summary>
        /// Objects whose selection toggle is off ignore this call.
        /// </summary>
        public static void NotifySelectedObjectChanged() {
            foreach( UIBaseObject uiObject in _instance._registeredObjects ) {
                uiObject.HandleSelectedObjectChanged();
            }
        }
        public static void NotifyTargetObjectChanged() {
            foreach( UIBaseObject uiObject in _instance._registeredObjects ) {
                uiObject.HandleSelectedObjectChanged(); //yeah, weird, but target ref
                //is no longer relevant but selected object still is.
            }
        }
        /// <summary>
        /// Emits UIMasterUpdate first, then calls UpdateRenderers directly on each object,
        /// bypassing the dirty flag and LateUpdate caching.
        /// </summary>
        public static void BroadcastChanges() {
            // Listeners receive the event before any registered object has redrawn.
            EventAggregator.Emit( EventDef.UIMasterUpdate );
            foreach (UIBaseObject uiObject in _instance._registeredObjects) {
                uiObject.UpdateRenderers();
            }
        }
        /// <summary>
        /// World UI is allowed in every mode except None and ScreenOnly, and screen UI in every
        /// mode except None and WorldOnly, so Selected allows both.
        /// </summary>
        public bool CheckAllowWorldUI() {
            return ( _uiVisibilityMode != UIVisibilityMode.None && _uiVisibilityMode != UIVisibilityMode.ScreenOnly );
        }
        public bool CheckAllowScreenUI() {
	        return ( _uiVisibilityMode != UIVisibilityMode.None && _uiVisibilityMode != UIVisibilityMode.WorldOnly );
        }
    }
}
