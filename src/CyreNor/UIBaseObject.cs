/*
 * Decides whether a UI object should be hidden by combining several independent hide flags, each
 * set by a method that UIMaster calls on every registered object when a control mode, airspace
 * mode, match state or match control type changes. Each setter stores its flag and calls
 * SetUIDirty, which either redraws at once or defers one UpdateRenderers call to LateUpdate, so
 * several changes in one frame cost a single redraw. Subclasses implement UpdateRenderers and read
 * _state_Hiding, which also queries UIMaster's visibility mode and the pause state live on each
 * read. Start registers the object with UIMaster, so a UIMaster instance must already exist by
 * then.
 */
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    ///     Base class for GameObjects that alter their appearance based on target/selection and other game state (e.g. Aircraft
    ///     Displays and Airspace Region Displays).
    /// </summary>
    public abstract class UIBaseObject : MonoBehaviour {

#region constructor
        /// <summary>
        /// When true, _state_Hiding is always false regardless of every other toggle, pause
        /// included.
        /// </summary>
        [Header("Toggle Master Override")]
        [SerializeField]
        protected bool _overrideVisibilityToggles = false;

        [Header("Cinematic Mode visibility toggles")]
        [SerializeField]
        protected bool _isWorldspaceUI = false;

        [SerializeField]
        protected bool _isRenderingFlightPaths = false;

        [Header("AirspaceMode visibility toggles")]
        [SerializeField]
        protected bool _displayInMode_Inactive = false;

        [SerializeField]
        protected bool _displayInMode_Edit = false;

        [SerializeField]
        protected bool _displayInMode_MultiplayerDeployment = false;

        [SerializeField]
        protected bool _displayInMode_Observe = false;

        [SerializeField]
        protected bool _displayInMode_Preview = false;

        [SerializeField]
        protected bool _displayInMode_Live = false;

        [SerializeField]
        protected bool _displayInMode_Review = false;

        [Header("Control mode visibility toggles")]
        [SerializeField]
        protected bool _displayInControlMode_Aircraft = false;

        [SerializeField]
        protected bool _displayInControlMode_Tactical = false;

        [SerializeField]
        protected bool _displayInControlMode_Cinematic = false;

        [SerializeField]
        protected bool _displayInControlMode_Editor = false;

        [SerializeField]
        protected bool _displayInControlMode_Menu = false;

        [SerializeField]
        protected bool _displayInControlMode_PreMatch = false;

        [SerializeField]
        protected bool _displayInControlMode_Menu_ActiveAirspace = false;

        /// <summary>
        /// Defaults to true, so SetMatchState never hides the object unless this is turned off in
        /// the Inspector.
        /// </summary>
        [Header("Match phase visibility toggles")]
        [SerializeField]
        protected bool _ignoreMatchPhases = true;

        [SerializeField]
        protected bool _displayInMatchPhase_Planning = false;

        [SerializeField]
        protected bool _displayInMatchPhase_Simulation = false;

        [SerializeField]
        protected bool _displayInMatchPhase_Postmatch = false;

        [SerializeField]
        protected bool _displayInMatchPhase_None = false;

        /// <summary>
        /// Normal defaults to shown and ScriptedReplay to hidden, so objects disappear during a
        /// scripted replay unless opted in.
        /// </summary>
        [Header("Match Control Type Toggles")]
        [SerializeField]
        protected bool _displayInMatchControlType_Normal = true;

        [SerializeField]
        protected bool _displayInMatchControlType_ScriptedReplay = false;

        /// <summary>
        /// These gate HandleSelectedObjectChanged and HandleTargetObjectChanged; with both off,
        /// selection changes never redraw the object.
        /// </summary>
        [Header("Selection and Targetting update toggles")]
        [SerializeField]
        protected bool _updateWhenSelectionChanges = false;

        [SerializeField]
        protected bool _updateWhenTargetChanges = false;

        /// <summary>
        /// With caching on, redraws wait for LateUpdate; with it off, every SetUIDirty call redraws
        /// immediately.
        /// </summary>
        [Header("Effeciency")]
        [SerializeField]
        bool _cacheUpdates = true;

        /// <summary>
        /// Set by SetUIDirty and cleared in LateUpdate after the redraw.
        /// </summary>
        bool _isUIDirty;

        /// <summary>
        /// Called by LateUpdate, SetUIDirty and UIMaster.BroadcastChanges; each subclass decides
        /// here how _state_Hiding affects its renderers.
        /// </summary>
        public abstract void UpdateRenderers();
#endregion

#region accessor properties
        public bool OverrideVisibilityToggles { get { return _overrideVisibilityToggles; } }
        public bool IsWorldspaceUI { get { return _isWorldspaceUI; } }
        public bool IsRenderingFlightPaths { get { return _isRenderingFlightPaths; } }

        public bool DisplayInControlModeAircraft { get { return _displayInControlMode_Aircraft; } }
        public bool DisplayInControlModeTactical { get { return _displayInControlMode_Tactical; } }
        public bool DisplayInControlModeCinematic { get { return _displayInControlMode_Cinematic; } }
        public bool DisplayInControlModeEditor { get { return _displayInControlMode_Editor; } }
        public bool DisplayInControlModeMenu { get { return _displayInControlMode_Menu; } }
        public bool DisplayInControlModePreMatch { get { return _displayInControlMode_PreMatch; } }

        public bool DisplayInControlModeMenuActiveAirspace { get { return _displayInControlMode_Menu_ActiveAirspace; } }

        public bool IgnoreMatchPhases { get { return _ignoreMatchPhases; } }
        public bool DisplayInMatchPhasePlanning { get { return _displayInMatchPhase_Planning; } }
        public bool DisplayInMatchPhaseSimulation { get { return _displayInMatchPhase_Simulation; } }
        public bool DisplayInMatchPhasePostmatch { get { return _displayInMatchPhase_Postmatch; } }

        public bool DisplayInMatchPhaseNone { get { return _displayInMatchPhase_None; } }

        public bool DisplayInNormalMatchControl { get { return _displayInMatchControlType_Normal; } }
        public bool DisplayInScriptedReplay { get { return _displayInMatchControlType_ScriptedReplay; } }
#endregion

#region virtual-able functions
        /// <summary>
        /// All state setters below end here, so a change is never shown until UpdateRenderers runs,
        /// either now or at the end of the frame.
        /// </summary>
        public void SetUIDirty() {
            if(_cacheUpdates) {
                _isUIDirty = true;
            } else {
                UpdateRenderers();
            }
        }
        /// <summary>
        /// Clears the flag only after UpdateRenderers returns; a subclass overriding LateUpdate
        /// must call the base to keep deferred redraws.
        /// </summary>
        protected virtual void LateUpdate() {
            if(_isUIDirty) {
                UpdateRenderers();
                _isUIDirty = false;
            }
        }

#region ToggleStatus Properties
        //occasionally backwards language is easier to understand state in inspector debugging, so these properties exist
        public bool HideIn_Edit { get {return !_displayInMode_Edit;} }
        public bool HideIn_Inactive { get {return !_displayInMode_Inactive;} }
        public bool HideIn_MultiplayerDeployment { get {return !_displayInMode_MultiplayerDeployment;} }
        public bool HideIn_Observe { get {return !_displayInMode_Observe;} }
        public bool HideIn_Preview { get {return !_displayInMode_Preview;} }
        public bool HideIn_Live { get {return !_displayInMode_Live;} }
        public bool HideIn_Review { get {return !_displayInMode_Review;} }
        public bool HideIn_Replay { get {return !_displayInMode_Review;} }

        /// <summary>
        /// These expose the stored flags for inspection; they are read, not recomputed.
        /// </summary>
        public bool HiddenForAirspaceMode { get { return _state_HideForAirspaceMode; } }
        public bool HiddenForControlMode { get { return _state_HideForControlMode; } }
        public bool HiddenForMatchState { get { return _state_HideForMatchState; } }
        public bool HiddenForForceHide { get { return _state_ForceHide; } }

        /// <summary>
        /// Evaluated on every read, so a change of UIMaster's visibility mode takes effect at the
        /// next redraw without any flag being stored here.
        /// </summary>
        protected bool _state_HideForUIVisibilityMode
            { get { return ShouldHideForUIMasterVisibilityMode(UIMaster.UIVisibilityMode); } }
        public bool HideForUIVisibilityMode { get { return _state_HideForUIVisibilityMode; } }

        public bool HiddenForMatchControlType { get { return _state_HideForMatchControlType; } }
#endregion

        /// <summary>
        /// With the base virtuals below all returning false, Selected, AllFriendly and AllEnemies
        /// hide the object unless a subclass overrides them.
        /// </summary>
        protected virtual bool ShouldHideForUIMasterVisibilityMode( UIVisibilityMode visibilityMode ) {
            switch(visibilityMode) {
                case UIVisibilityMode.All: return false;
                case UIVisibilityMode.None: return true;
                // Hidden only when the object is neither the selected nor the target object.
                case UIVisibilityMode.Selected: return ( !MyObjectIsSelectedObject() && !MyObjectIsTargetObject() );
                case UIVisibilityMode.WorldOnly: return !_isWorldspaceUI;
                case UIVisibilityMode.ScreenOnly: return _isWorldspaceUI;
                case UIVisibilityMode.AllFriendly: return !MyObjectIsFriendlyToSelectedObject();
                case UIVisibilityMode.AllEnemies: return !MyObjectIsEnemyToSelectedObject();
                case UIVisibilityMode.FlightPathsOnly: return !_isRenderingFlightPaths;
                // Any mode not listed leaves this object visible.
                default: return false;
            }
        }
        /// <summary>
        /// Subclasses override these four to tie the object to selection and targeting; the
        /// defaults report no relation.
        /// </summary>
        protected virtual bool MyObjectIsSelectedObject() { return false;}
        protected virtual bool MyObjectIsTargetObject() { return false;}
        protected virtual bool MyObjectIsFriendlyToSelectedObject() { return false;}
        protected virtual bool MyObjectIsEnemyToSelectedObject() { return false;}

        /// <summary>
        /// True if any single hide reason holds, including game pause read live from
        /// ScrambleEngineManager, unless the master override is set.
        /// </summary>
        public bool _state_Hiding
            { get {return !_overrideVisibilityToggles &&
                ( _state_HideForControlMode || _state_HideForAirspaceMode || _state_HideForMatchState
                    || _state_ForceHide || _state_HideForUIVisibilityMode || _state_HideForMatchControlType
                    || ScrambleEngineManager.IsPaused ); }
            }
        
        /// <summary>
        /// If a UI Object needs to be force-hidden for some reason, this is the public entry-point to do so.
        /// </summary>
        /// <param name="hideMe">If set true, this UI Object will be hidden. If set to false, the UI Object will
        /// follow whatever its other visibility states would have it follow.</param>
        public void SetForceHide( bool hideMe ) {
            // Other hide flags are kept, so clearing force-hide returns the object to whatever
            // they decide.
            _state_ForceHide = hideMe;
            SetUIDirty();
        }

        /// <summary>
        /// Example: with only _displayInControlMode_Tactical on, Tactical shows the object and
        /// every other mode hides it.
        /// </summary>
        public virtual void SetControlMode( ControlMode mode ) {
            bool hideMe = true;
            switch ( mode ) {
                case ControlMode.Aircraft: hideMe = !_displayInControlMode_Aircraft;
                    break;
                case ControlMode.Tactical: hideMe = !_displayInControlMode_Tactical;
                    break;
                case ControlMode.Cinematic: hideMe = !_displayInControlMode_Cinematic;
                    break;
                case ControlMode.Editor: hideMe = !_displayInControlMode_Editor;
                    break;
                case ControlMode.Menu: hideMe = !_displayInControlMode_Menu;
                    break;
                case ControlMode.PreMatch: hideMe = !_displayInControlMode_PreMatch;
                    break;
                case ControlMode.Menu_ActiveAirspace: hideMe = !_displayInControlMode_Menu_ActiveAirspace;
                    break;
                // Modes without a toggle hide the object.
                default: hideMe = true;
                    break;
            }

            // The mode is stored even when the object stays hidden, for use by subclasses.
            _state_HideForControlMode = hideMe;
            _state_currentControlMode = mode;
            SetUIDirty();
        }

        /// <summary>
        /// Called by UIMaster when a scripted replay starts or ends.
        /// </summary>
        public virtual void SetMatchControlType( MatchControlType typeToSet ) {
            _state_HideForMatchControlType = GetHideMeViaMatchControlMode( typeToSet );
            SetUIDirty();
        }
        /// <summary>
        /// Match control types other than Normal and ScriptedReplay hide the object.
        /// </summary>
        bool GetHideMeViaMatchControlMode( MatchControlType typeToSet ) {
            bool showMe = false;
            switch ( typeToSet ) {
                case MatchControlType.Normal: showMe = _displayInMatchControlType_Normal; break;
                case MatchControlType.ScriptedReplay: showMe = _displayInMatchControlType_ScriptedReplay; break;
            }
            // Returns true to hide, so the caller stores it directly as the hide flag.
            return !showMe;
        }

        /// <summary>
        /// Example: with _displayInMode_Live on, Live leaves the flag false and the object shown;
        /// in any mode whose toggle is off, it hides.
        /// </summary>
        public virtual void SetAirspaceMode( AirspaceMode mode ) {
            _state_HideForAirspaceMode = GetHideMeViaAirspaceMode( mode );
            SetUIDirty();
        }
        /// <summary>
        /// The local named hideMe holds the display toggle, and the return negates it, so the
        /// method returns true when the object should be hidden.
        /// </summary>
        private bool GetHideMeViaAirspaceMode( AirspaceMode mode ) {
            bool hideMe = false;
            switch(mode) {
                case AirspaceMode.Edit: {
                    hideMe = _displayInMode_Edit;
                    break;
                }
                case AirspaceMode.Inactive: {
                        hideMe = _displayInMode_Inactive;
                        break;
                    }
                case AirspaceMode.MultiplayerDeployment: {
                        hideMe = _displayInMode_MultiplayerDeployment;
                        break;
                    }
                case AirspaceMode.Observe: {
                        hideMe = _displayInMode_Observe;
                        break;
                    }
                case AirspaceMode.Preview: {
                        hideMe = _displayInMode_Preview;
                        // While the match auto-advances, Preview sets the local to false, so the
                        // method returns true and the object is hidden whatever its Preview toggle
                        // says.
                        if ( ScrambleEngineManager.Get_IsMatchAutoAdvancing() ) { hideMe = false; }
                        break;
                    }
                case AirspaceMode.Live: {
                        hideMe = _displayInMode_Live;
                        break;
                    }
                case AirspaceMode.Review: {
                        hideMe = _displayInMode_Review;
                        break;
                    }
            }

            // Modes not listed leave the local false and therefore return true, hiding the object.
            return !hideMe;
        }
        /// <summary>
        /// Called by UIMaster.SetMatchManagerState; a null manager is treated as no match.
        /// </summary>
        public virtual void SetMatchState( MatchManager matchManager ) {
            // Checked before the null test, so ignoring phases also covers the no-match case.
            if( _ignoreMatchPhases ) {
                _state_HideForMatchState = false;
            } else if ( matchManager == null ) {
                // The None toggle decides visibility when there is no match manager.
                _state_HideForMatchState = !_displayInMatchPhase_None;
            } else {
                // Any match state not listed leaves the previous flag unchanged, though a redraw
                // is still requested.
                switch(matchManager.MatchState) {
                    case MatchState.Planning:
                        _state_HideForMatchState = !_displayInMatchPhase_Planning;
                        break;
                    case MatchState.Simulation:
                        _state_HideForMatchState = !_displayInMatchPhase_Simulation;
                        break;
                    case MatchState.Postmatch:
                        _state_HideForMatchState = !_displayInMatchPhase_Postmatch;
                        break;
                }
            }
            // Requested on every call, even when no flag changed.
            SetUIDirty();
        }
        /// <summary>
        /// Both handlers only mark the object dirty; the subclass redraw reads the new selection
        /// through UIMaster.
        /// </summary>
        public virtual void HandleSelectedObjectChanged() {
            if( !_updateWhenSelectionChanges){ return; }
            SetUIDirty();
        }
        public virtual void HandleTargetObjectChanged() {
            if( !_updateWhenTargetChanges){ return; }
            SetUIDirty();
        }
        /// <summary>
        /// Subclasses overriding Start must call the base, or UIMaster never broadcasts to them.
        /// </summary>
        protected virtual void Start() {
            UIMaster.RegisterUIBaseObj(this);
        }
#endregion

#region internal state variables
        /// <summary>
        /// All flags start false, so an object is visible until its first mode setter runs.
        /// </summary>
        protected bool _state_HideForAirspaceMode = false;
        protected bool _state_HideForControlMode = false;
        protected bool _state_HideForMatchState = false;
        protected bool _state_ForceHide = false;
        protected bool _state_HideForMatchControlType = false;
        /// <summary>
        /// Starts as Aircraft until SetControlMode is first called.
        /// </summary>
        protected ControlMode _state_currentControlMode = ControlMode.Aircraft;
#endregion

#region target management
        /// <summary>
        /// These proxy UIMaster's static selection getters, so each read queries
        /// SelectionTargettingController afresh.
        /// </summary>
        protected Aircraft _selectedAircraft { get { return UIMaster._selectedAircraft; } }
        protected Aircraft _targetAircraft { get { return UIMaster._targetAircraft; } }
        protected MonoBehaviour _selectedObject { get { return UIMaster._selectedObject; } }
        protected MonoBehaviour _targetObject { get { return UIMaster._targetObject; } }
#endregion
    }
}

namespace CyreNor
{

    /// <summary>
    ///     Base class for GameObjects that alter their appearance based on target, selection and other game state (e.g.
    ///     Aircraft Displays and Airspace Region Displays).
    /// </summary>
    public abstract class UIBaseObjectAnimated : UIBaseObject
    {
        /// <summary>
        /// Shared tween duration for animated UI subclasses.
        /// </summary>
        public const float TWEEN_TIME = 0.23f;

        /// <summary>
        /// Flag subclasses can check to skip animation.
        /// </summary>
        [SerializeField]
        protected bool _doAnimation = true;
    }
}
