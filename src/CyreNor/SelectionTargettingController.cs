/*
 * Keeps one shared selection and one shared target for the player's view of the airspace. Update
 * reads controller, keyboard and mouse input each frame and turns it into calls to
 * SetSelectedObject and SetTargettedObject. The selection may be an Aircraft or, in Edit mode, a
 * scenario-editor section or slot. SetTargettedObject checks the camera control mode and, in
 * Aircraft mode, also writes the target onto the selected plane. Tactical mode can move an
 * on-screen highlight with a stick, while other modes track the enemy nearest the camera's
 * boresight. Static events and UIMaster notifications report each change, and the Increment
 * methods cycle selection or target through wrapping lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using CyreNor.Events;

namespace CyreNor
{
    /// <summary>
    /// Singleton MonoBehaviour. The static accessors read through _instance, so they need an
    /// instance that has already run Awake.
    /// </summary>
    public class SelectionTargettingController : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake. Later instances destroy their own GameObject, so this
        /// keeps pointing at the first.
        /// </summary>
        private static SelectionTargettingController _instance;
        public static SelectionTargettingController Instance { get { return _instance; } }
        private const bool CYCLE_ALL_AIRCRAFT_IN_CINEMATIC_MODE = true;
        /// <summary>
        /// When true, the full-list cycling in IncrementPlane passes over aircraft whose visible
        /// damage state reports them as escaped.
        /// </summary>
        private const bool DONT_CYCLE_TO_ESCAPED_AIRCRAFT = true;

        /// <summary>
        /// Current selection: an Aircraft in play, or a ScenarioEditorSection or
        /// ScenarioEditorAircraftSlot in Edit mode. Changes go through SetSelectedObject so that
        /// listeners are notified.
        /// </summary>
        private MonoBehaviour _selectedObject;

        /// <summary>
        /// Current target. SetSelectedObject copies it from the selected aircraft's MyTarget,
        /// IncrementTarget does the same before stepping, and SetTargettedObject sets it directly.
        /// </summary>
        private MonoBehaviour _targettedObject;

        [SerializeField] private SelectionTargettingControllerUI _selectionUI;
        /// <summary>
        /// Enemy nearest the camera boresight. It is published on each non-Tactical frame only
        /// while AllowedToManipulateTarget holds and target selection is not blocked; otherwise it
        /// is null.
        /// </summary>
        private Aircraft _nextTargetToSelect;
        /// <summary>
        /// Stick reading remapped from -1..1 to 0..1 each time the Tactical highlight stick
        /// latches.
        /// </summary>
        private Vector2 _stickcoords;

        private bool _isTargetting;

        /// <summary>
        /// One candidate for Tactical highlighting. coord is the plane's position in viewport space
        /// (0..1 while on screen), filled in by UpdateListOfPotentialTargets.
        /// </summary>
        struct TargetInfo
        {
            public Vector2 coord;
            public Aircraft aircraft;
        }
        
        /// <summary>
        /// Rebuilt from scratch by UpdateListOfPotentialTargets on each Tactical frame that uses
        /// axis highlighting.
        /// </summary>
        private List<TargetInfo> _potentialTargetInfos = new List<TargetInfo>();

        /// <summary>
        /// Aircraft currently highlighted by the stick. The default value, whose aircraft is null,
        /// means there is no highlight; WipeHighlightedInfo restores it.
        /// </summary>
        private TargetInfo _currentHighlightedAircraftInfo;
        private bool _changeSelectedAircraft = false;
        private bool _waitForNewReticleSelectionPress;

        public bool DisableSelectionReticleOnTargetSet = true;

        public bool SimpleSelectionAndTargetting = false;
        /// <summary>
        /// Turns on stick-driven highlighting of aircraft in Tactical mode. When false, Tactical
        /// mode handles only the Dpad and the plane-number buttons.
        /// </summary>
        [SerializeField] private bool _opt_useAxesForTacticalHighlighting = false;
        /// <summary>
        /// Read by IncrementPlane. Outside Cinematic mode, true makes the Dpad cycle only the
        /// player's alive planes even after planning, unless it is a bot match.
        /// </summary>
        public bool DpadAlwaysSelectsPlayerPlanes = true;
        public bool SelectAircraftWithButtonPress = true;
        public bool ReticleForHighlighting = true;
        /// <summary>
        /// Hysteresis flag for the highlight stick. It is set when the stick passes 0.9 and cleared
        /// once it drops under 0.1, so one flick moves the highlight one step.
        /// </summary>
        private bool _reticleInputLatched;
        /// <summary>
        /// Cached in Start. Its ControlMode decides which branch Update takes and how
        /// SetTargettedObject behaves.
        /// </summary>
        private ScrambleCam _ref_ScrambleCam;
        /// <summary>
        /// Registers the singleton. A second controller destroys its whole GameObject, not just
        /// this component.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // Awake() happens before Start().
        void Start()
        {
            // Each time planning starts, the selection is checked and moved if needed to an alive
            // plane of the main player.
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted,
            () =>
            {
                SelectControllableAircraft();
            });
            _ref_ScrambleCam = ScrambleEngineManager.ScrambleCam_Game;
            // This is a static event, so OnDestroy must remove the handler or the event would keep
            // calling into a destroyed controller.
            Airspace.OnAirspaceModeChanged += HandleAirspaceModeChange;
            
        }

        void OnDestroy()
        {
            Airspace.OnAirspaceModeChanged -= HandleAirspaceModeChange;
        }

        /// <summary>
        /// Static, so the lock is shared by the whole scene. While it is set, Update returns before
        /// reading any input.
        /// </summary>
        private static bool _selectionLocked = false;
        public static event System.Action<MonoBehaviour> OnSelectedObjectChanged;
        /// <summary>
        /// Reads through _instance, so it throws if no controller has woken yet.
        /// </summary>
        public static MonoBehaviour GetSelectedObject() { return _instance.SelectedObject; }
        public MonoBehaviour SelectedObject { get { return _selectedObject; } }
        /// <summary>
        /// Null when nothing is selected or when the selection is an editor section or slot.
        /// </summary>
        public static Aircraft GetSelectedAircraft
        {
            get 
            {
                Aircraft selectedAircraft = null;
                if (_instance._selectedObject is Aircraft) {
                    selectedAircraft = (Aircraft)_instance._selectedObject;
                }
                return selectedAircraft; 
            }
            
        }
        /// <summary>
        /// Raised with the new target as the first argument and the current selection as the
        /// second.
        /// </summary>
        public static event System.Action<MonoBehaviour, MonoBehaviour> OnTargettedObjectChanged;
        public MonoBehaviour TargettedObject { get { return _targettedObject; } }
        /// <summary>
        /// Falls back to a scene search when the serialized reference is empty and caches what it
        /// finds. Callers still use ?. because the search can come back empty.
        /// </summary>
        public SelectionTargettingControllerUI SelectionUI {
            get { 
                if (_selectionUI == null) {
                    _selectionUI =  FindObjectOfType<SelectionTargettingControllerUI>();
                }

                return _selectionUI;}
        }
        public Aircraft NextTargetToSelect { get { return _nextTargetToSelect; } }

        public static void SetSelectionLock(bool lockSelection)
        {
            _selectionLocked = lockSelection;
        }

        /// <summary>
        /// On entering Preview, if the selection is not one of the main player's live planes, moves
        /// it to the next alive plane in that player's first section.
        /// </summary>
        private void HandleAirspaceModeChange (AirspaceMode currentMode)
        {
            if (currentMode == AirspaceMode.Preview && !PlayerOwnsSelectedPlane()) {
                IncrementPlaneAliveAndPlayerControlled();
            }
        }

        #region update

        /// <summary>
        /// Enemy nearest the boresight from the last non-Tactical frame, used by
        /// SelectBoresightTarget. It is cleared at the start of every unlocked Update, so it stays
        /// null in Tactical mode.
        /// </summary>
        private Aircraft _lastBoresightAircraft = null;
        /// <summary>
        /// Per-frame input handling. After the lock and blocker checks, a mouse click is handled
        /// first and may return early. Tactical mode and all other modes then take separate
        /// branches. Blocked selection skips both branches, while blocked target selection only
        /// stops target changes.
        /// </summary>
        void Update()
        {
            if (_selectionLocked) {
                return;
            }
            _lastBoresightAircraft = null;
            InputBlockers blockers = ScrambleEngineManager.GetInputBlockers();
            // TextBoxOpen blocks both flags, so typing in a text box never changes the selection
            // or the target.
            bool blockSelection = blockers.AircraftSelectionBlockers || blockers.TextBoxOpen;
            bool blockTargetSelection = blockers.TargetSelectionBlockers || blockers.TextBoxOpen;
            
            bool reticleActive = false;
            bool targetSelectionActive = false;
            
            #region Querying buttons
            //Left alt
            bool modifierIsPressed = BrInput.Player.GetButton(49); 
            bool modifierWasPressed = BrInput.Player.GetButtonDown(49);
            // 43 = left energy button
            // 18 = right energy button
            #region left energy button input (43)

            bool targettingButtonPressed = BrInput.Player.GetButtonDown(43);
            bool targettingButtonIsPressed = BrInput.Player.GetButton(43);
            bool targettingButtonWasReleased = BrInput.Player.GetButtonUp(43);
            // Short-press variants. A release that also counts as a short-press release does not
            // commit a target below.
            bool targettingButtonPressedForMinTime = BrInput.Player.GetButtonShortPress(43);
            bool targettingButtonShorPressWasReleased = BrInput.Player.GetButtonShortPressUp(43);
            #endregion
            //Dpad
            bool decrementSelectedAircraftButtonPressed = BrInput.Player.GetButtonDown(19);
            bool incrementSelectedAircraftButtonPressed = BrInput.Player.GetButtonDown(20);
            //Left bumper
            bool deselectTargetButtonWasPressed = BrInput.Player.GetButtonDown(42);
            //Y
            bool switchToLastPlaneButtonWasPressed = BrInput.Player.GetButtonDown(38);
            //Right trigger.
            bool selectReticlePlane = BrInput.Player.GetButton(18);
            //Cycle through the player's planes 1..4.
            bool switchToPlane1ButtonWasPressed = BrInput.Player.GetButtonDown(138);
            bool switchToPlane2ButtonWasPressed = BrInput.Player.GetButtonDown(139);
            bool switchToPlane3ButtonWasPressed = BrInput.Player.GetButtonDown(140);
            bool switchToPlane4ButtonWasPressed = BrInput.Player.GetButtonDown(141);

            #endregion

            if (!blockSelection) {
                // Raw two-axis input for the highlight stick. Raw input has no dead zone, so the
                // latch thresholds below supply one.
                Vector2 reticlePosition = BrInput.Player.GetAxis2DRaw(4, 5);

                // Both thresholds are squared so they compare directly with sqrMagnitude: 0.01 is
                // a stick length of 0.1 and 0.81 is a length of 0.9.
                float latchLow = 0.1f * 0.1f;
                float latchHigh = 0.9f * 0.9f;
                #region SELECT VIA MOUSE CLICK IN PLAY
                if (BrInput.Player.GetButtonDown(21))
                {
                    // Returning here also skips the reporting calls at the end of Update for this
                    // frame.
                    if (UIEventChecker.isOverUI)
                    {
                        Debug.Log("SelectionTargettingController :: Can't click, mouse over UI");
                        return;
                    }



                    // An aircraft outlined under the mouse wins over the raycast, so clicking an
                    // outlined plane selects it even when another collider is nearer.
                    if (CyreNor.UI.OutlineToggler.MouseOutlinedAircraft!= null && CyreNor.UI.OutlineToggler.MouseOutlinedAircraft.Count > 0 && CyreNor.UI.OutlineToggler.MouseOutlinedAircraft[0] != null) {
                            MonoBehaviour mouseTarget = GetAirspaceComponentFromCollider(CyreNor.UI.OutlineToggler.MouseOutlinedAircraft[0].gameObject);

                            // The second test uses Unity's bool conversion, which rejects an
                            // object that has been destroyed but whose reference is still
                            // non-null.
                            if (mouseTarget != null && mouseTarget)
                            {
                                Debug.Log("SelectionTargettingController :: Click and select highlighted aircraft.");
                                SetSelectedObject(mouseTarget);
                                return;
                            }
                    }

                    
                    // Falls back to the first collider under the cursor.
                    // GetAirspaceComponentFromCollider then climbs to a parent aircraft or, in
                    // Edit mode, to a section or slot.
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.MaxValue))
                    {
                        MonoBehaviour mouseTarget = GetAirspaceComponentFromCollider(hit.collider.gameObject);
                        if (mouseTarget != null && mouseTarget)
                        {
                            Debug.Log("SelectionTargettingController :: Raycast and hit a collider, select that.");
                            SetSelectedObject(mouseTarget);
                            return;
                        }
                    }

                    // In Edit mode a click on empty space clears the selection. In play modes a
                    // miss leaves the selection as it was.
                    if (Airspace.GetMode() == AirspaceMode.Edit) {
                        Debug.Log("SelectionTargettingController :; Selecting null in edit mode");
                        SetSelectedObject(null);
                    }
                }
                #endregion

                
                #region Tactical mode targetting selection

                // Tactical branch: the Dpad cycles planes, the number buttons jump to the player's
                // planes, and the stick can optionally move a highlight marker.
                if (_ref_ScrambleCam.ControlMode == ControlMode.Tactical) {

                    if (decrementSelectedAircraftButtonPressed) {
                        IncrementPlane();
                        // The highlight is cleared after cycling so the marker does not stay
                        // measured against the old selection.
                        WipeHighlightedInfo();
                    } else if (incrementSelectedAircraftButtonPressed) {
                        IncrementPlane(true);
                        WipeHighlightedInfo();
                    }

                    // Indices follow the order of Airspace.PlayerAircraft. A button whose number
                    // is past the list's count does nothing.
                    if (switchToPlane1ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 0) {
                            SetSelectedObject(planes[0]);
                        }
                    }
                    else if (switchToPlane2ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 1) {
                            SetSelectedObject(planes[1]);
                        }
                    }
                    else if (switchToPlane3ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 2) {
                            SetSelectedObject(planes[2]);
                        }
                    }
                    else if (switchToPlane4ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 3) {
                            SetSelectedObject(planes[3]);
                        }
                    }
                    if (_opt_useAxesForTacticalHighlighting) {

                        // Refreshes each candidate's viewport coordinate, because both planes and
                        // camera move every frame.
                        UpdateListOfPotentialTargets();
                            
                        // Without a highlight, stick directions are measured from the centre of
                        // the screen.
                        Vector2 highlightedAircraftCoordinate = Vector2.one * 0.5f;
                        bool haveHighlightedAircraft = _currentHighlightedAircraftInfo.aircraft != null;
                        

                        if (haveHighlightedAircraft) {
                            //Find the new position of the aircraft onscreen.
                            TargetInfo newTargetInfo = _potentialTargetInfos.Find(x => x.aircraft == _currentHighlightedAircraftInfo.aircraft);
                            // List.Find returns a default TargetInfo when the aircraft is no
                            // longer listed, so in that case the highlight clears itself here.
                            highlightedAircraftCoordinate = newTargetInfo.coord;
                            _currentHighlightedAircraftInfo = newTargetInfo;
                        }
                        // Allows one jump per stick push: a new highlight is chosen only on the
                        // frame the stick crosses the high threshold.
                        if (!_reticleInputLatched) {
                            if (reticlePosition.sqrMagnitude > latchHigh) {
                                _reticleInputLatched = true;
                                _stickcoords = reticlePosition;
                                // Maps each axis from -1..1 into the 0..1 viewport range; for
                                // example x = 0.8 becomes 0.9.
                                _stickcoords.x = (_stickcoords.x + 1) / 2 ;
                                _stickcoords.y = (_stickcoords.y + 1) / 2 ;
                                // Squared viewport distances between two on-screen points are at
                                // most 2, so a starting value of 100 accepts any candidate.
                                float closestDist = 100;
                                int newHighlightInt = -1;
                                for (int i = 0; i < _potentialTargetInfos.Count; i++)
                                {
                                    TargetInfo candidateInfo = _potentialTargetInfos[i];

                                    //Don't select the highlighted aircraft again or the currently selected aircraft.
                                    if (haveHighlightedAircraft && _currentHighlightedAircraftInfo.aircraft == candidateInfo.aircraft || candidateInfo.aircraft == _selectedObject) {
                                        continue;
                                    }
                                    Vector2 dirToCandidate = candidateInfo.coord - highlightedAircraftCoordinate;
                                    //Angle between reticle and candidate.
                                    float angleBetweenReticleAndCandidate = Vector2.Angle(reticlePosition, dirToCandidate);
                                    //How far away is the candidate?
                                    float distance = dirToCandidate.sqrMagnitude;

                                    float acceptableAngle = 90;

                                    // A candidate qualifies if it lies within 90 degrees of the
                                    // stick direction, and the nearest qualifying one wins.
                                    // Example: highlight at (0.5, 0.5), stick pushed right (1, 0).
                                    // A plane at (0.7, 0.5) is at 0 degrees with squared distance
                                    // 0.04 and beats one at (0.9, 0.6) with 0.17. A plane at (0.3,
                                    // 0.5) is at 180 degrees and is ignored.
                                    if (angleBetweenReticleAndCandidate < acceptableAngle && distance < closestDist) {
                                        newHighlightInt = i;
                                        closestDist = distance;
                                    }
                                }
                                
                                // If no candidate lies on that side of the highlight, the
                                // highlight stays where it was.
                                if (newHighlightInt > -1) {
                                    _currentHighlightedAircraftInfo = _potentialTargetInfos[newHighlightInt];
                                }
                            }
                        } else {
                            if (reticlePosition.sqrMagnitude < latchLow) {
                                _reticleInputLatched = false;
                            }
                        }

                        // Uses the highlight state read before this frame's stick handling, so a
                        // first highlight made this frame shows its marker only on the next frame.
                        if (haveHighlightedAircraft && _selectedObject != null) {
                            Aircraft highlightedAircraft = _currentHighlightedAircraftInfo.aircraft;
                            Vector3 pos = (_selectedObject as MonoBehaviour).transform.position;

                            // Only the z component, the range, is used below.
                            Vector3 targetInfo = pos.AzElRangeToTgt(highlightedAircraft.transform.position);
                            
                            float altDiff = (highlightedAircraft.transform.position - (_selectedObject as MonoBehaviour).transform.position).y;
                            
                            float speedIAS;
                            string text;
                            List<Vector3> lines;
                            bool display;
                            bool targetable;
                            SelectionTargettingControllerUI.SelectionMarkerInfo newInfo;

                            AircraftGameplayStates visibleStates = highlightedAircraft._visibleStates;
                            
                            // Indicated airspeed from the plane's visible state, converted from
                            // metres per second using Constants.MpsToMph.
                            speedIAS = FlightModel.IndicatedAirspeed(visibleStates.PhysicsStates.Airspeed)*Constants.MpsToMph;
                            text = highlightedAircraft.NameForDisplay() + " \n" + highlightedAircraft.info.airForce.ToString() + "\nSpeed: " + speedIAS.ToString("0.") + "\nRange: " + targetInfo.z.ToString("0.") + " m\nAlt Diff: " + altDiff.ToString("0.") + " m";
                            
                                
                            // Four points: the selected plane, the highlighted plane, a point
                            // level with the selected plane below or above the highlighted one,
                            // and back to the selected plane. They draw a triangle whose vertical
                            // side shows the altitude difference.
                            lines = new List<Vector3>(4) {(_selectedObject as MonoBehaviour).transform.position, highlightedAircraft.transform.position, new Vector3(highlightedAircraft.transform.position.x, (_selectedObject as MonoBehaviour).transform.position.y, highlightedAircraft.transform.position.z), (_selectedObject as MonoBehaviour).transform.position};
                            display = true;
                            // The marker shows whether the highlighted plane could be targeted.
                            // CanSelectObject is always true here.
                            targetable = CanSetObjectAsTarget(highlightedAircraft);
                            newInfo = new SelectionTargettingControllerUI.SelectionMarkerInfo() {
                                DisplayAsTargettingMarker = false,
                                Coordinate = _currentHighlightedAircraftInfo.coord,
                                CanSelectObject = display, 
                                CanTargetObject = targetable,
                                TextInfo = text,
                                LinePoints = lines,
                            };

                            SelectionUI?.SetMarker(newInfo);
                            
                            // A release not reported as a short-press release passes the
                            // highlighted plane to SetTargettedObject, whose control-mode rules
                            // decide the outcome.
                            if (targettingButtonWasReleased && !targettingButtonShorPressWasReleased) {
                                SetTargettedObject(highlightedAircraft);
                            }

                            // The trigger is read with GetButton, so holding it reselects the
                            // highlighted plane on every frame.
                            if (selectReticlePlane && display) {
                                SetSelectedObject(highlightedAircraft);
                            }
                        } 
                    
                    }
                } else {
                    #endregion
                    //Cinematic + everything but Tactical.

                    if (_currentHighlightedAircraftInfo.aircraft != null) {
                        // Leaving Tactical mode drops any stick highlight and hides its marker.
                        WipeHighlightedInfo();
                    }

                    // The smallest totalAngle is the enemy nearest the centre of the camera's
                    // view. With no selected aircraft or no live enemies the list is empty and
                    // closestPlane stays null.
                    List<TargetAngles> angleList = GetEnemyAnglesList();
                    Aircraft closestPlane = null;
                    if (angleList.Count > 0) {

                        float closestAngle = angleList[0].totalAngle;
                        closestPlane = angleList[0].plane;
                        
                        for (int i = 1; i < angleList.Count; i++) {
                            TargetAngles candidate = angleList[i];
                            if (candidate.totalAngle < closestAngle) {
                                closestAngle = candidate.totalAngle;
                                closestPlane = candidate.plane;
                            }
                        }
                    }

                    // The boresight candidate is published only while targeting is allowed, but
                    // _lastBoresightAircraft below is set either way.
                    if (AllowedToManipulateTarget && !blockTargetSelection) {
                        _nextTargetToSelect = closestPlane;
                    } else {
                        _nextTargetToSelect = null;
                    }   
                    _lastBoresightAircraft = closestPlane;
                    #region When the pilot releases the target-select button, the closest aircraft becomes the target.
                    // A null closestPlane is passed on as is; only modes that accept a null target
                    // clear the target with it.
                    if (targettingButtonWasReleased && !targettingButtonShorPressWasReleased && !blockTargetSelection)
                    {
                        SetTargettedObject(closestPlane);
                    }
                    else if (targettingButtonPressedForMinTime) {
                        // Holding the button past the short-press time turns the camera toward the
                        // target instead.
                        ScrambleEngineManager.ScrambleCam_Game.Tween_LookAtTarget();
                    }
                    #endregion
                    
                    #region Dpad
                    // While the target button is held past the short press, the Dpad cycles
                    // targets; otherwise it cycles the selected plane.
                    if (incrementSelectedAircraftButtonPressed)
                    {
                        if (targettingButtonPressedForMinTime && !blockTargetSelection)
                        {
                            IncrementTarget();
                        }
                        else
                        {
                            IncrementPlane();
                        }
                    }
                    //Toggle between highlighted and nonhighlighted.
                    else if (decrementSelectedAircraftButtonPressed)
                    {
                        if (targettingButtonPressedForMinTime && !blockTargetSelection)
                        {
                            IncrementTarget(true);
                        }
                        else
                        {
                            IncrementPlane(true);
                        }
                    }
                    #endregion
                    else if (targettingButtonIsPressed)
                    {
                        #region Holding the target button and pressing the left bumper untargets the target.
                        // Clearing goes through SetTargettedObject, so it only takes effect in
                        // control modes that accept a null target.
                        if (deselectTargetButtonWasPressed && !blockTargetSelection)
                        {
                            SetTargettedObject(null);
                        }
                        #endregion

                    }
                    #region switch to the player's planes
                    // Same plane-number handling as the Tactical branch, in
                    // Airspace.PlayerAircraft order.
                    if (switchToPlane1ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 0) {
                            SetSelectedObject(planes[0]);
                        }
                    }
                    else if (switchToPlane2ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 1) {
                            SetSelectedObject(planes[1]);
                        }
                    }
                    else if (switchToPlane3ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 2) {
                            SetSelectedObject(planes[2]);
                        }
                    }
                    else if (switchToPlane4ButtonWasPressed)
                    {
                        List<Aircraft> planes = Airspace.PlayerAircraft();
                        if (planes.Count > 3) {
                            SetSelectedObject(planes[3]);
                        }
                    }
                    #endregion

                }
            }

            // Reported at the end of each frame that gets this far. The early returns above skip
            // the report.
            ScrambleEngineManager.ReportSelectionReticleActive(reticleActive);
            ScrambleEngineManager.ReportTargetSelectionActive(targetSelectionActive);
        }
        #endregion

        /// <summary>
        /// Commits the boresight enemy from the last unlocked Update. Does nothing when there was
        /// none, which is always the case in Tactical mode.
        /// </summary>
        public void SelectBoresightTarget() {
            if (_lastBoresightAircraft != null) {
                SetTargettedObject(_lastBoresightAircraft);
            }
        }

        /// <summary>
        /// Hides the marker and resets the highlight to the default TargetInfo, whose null aircraft
        /// means no highlight.
        /// </summary>
        private void WipeHighlightedInfo() {
            SelectionUI?.HideMarker();
            _currentHighlightedAircraftInfo = default(TargetInfo);
        }

        /// <summary>
        /// totalAngle is the length of the (azimuth, elevation) pair and ranks how far an enemy
        /// sits from the camera's view axis.
        /// </summary>
        struct TargetAngles {
            public Vector3 AzElRange;
            public float totalAngle;
            public Aircraft plane;
        }

        private List<TargetAngles> GetTargetAngles() {
            return new List<TargetAngles>();
        }

        /// <summary>
        /// Builds angle entries for the live enemies of the selected aircraft. The angles are
        /// measured from the game camera, not from the plane.
        /// </summary>
        private List<TargetAngles>GetEnemyAnglesList()
        {
            List<TargetAngles> anglesList = new List<TargetAngles>();
            Transform cinCamTransform = ScrambleEngineManager.ScrambleCam_Game.transform;

            if (_selectedObject is Aircraft) {
                var livePlanes = Airspace.GatherLiveEnemies(_selectedObject as Aircraft);
                for (int i = 0; i < livePlanes.Count; ++i){
                    Aircraft plane = livePlanes[i];
                    // Body-relative, so azimuth and elevation are taken against the camera's own
                    // forward axis.
                    Vector3 GL_azElRange = cinCamTransform.AzElRangeToTgt_BodyRelative(plane.transform.position);

                    TargetAngles angles;

                    
                    Vector2 flatAngle = new Vector2(GL_azElRange.x, GL_azElRange.y);
                    // Combines both angles; for example azimuth 3 and elevation 4 give 5.
                    float magnitude = flatAngle.magnitude;
                    
                    angles.plane = plane; 
                    angles.AzElRange = GL_azElRange;
                    angles.totalAngle = magnitude;

                    anglesList.Add(angles);
                } 
            }


            return anglesList;

        }

        /// <summary>
        /// Sets the wait flag, clears the pending change request and hides the marker.
        /// </summary>
        void LockReticleUntilNextModifierPress()
        {
            _waitForNewReticleSelectionPress = true; 
            _changeSelectedAircraft = false;
            SelectionUI?.HideMarker();
        }

        /// <summary>
        /// Maps a clicked GameObject to the object that should be selected, checking the object
        /// itself before its parents. In Edit mode it prefers editor sections and slots. Otherwise,
        /// or when those rules return nothing, it looks for an Aircraft. Returns null when nothing
        /// fits.
        /// </summary>
        MonoBehaviour GetAirspaceComponentFromCollider(GameObject colliderObject) {
            if (colliderObject == null) {
                return null;
            }
            if (Airspace.GetMode() == AirspaceMode.Edit) {
                ScenarioEditorSection secComp = colliderObject.GetComponent<ScenarioEditorSection>();
                if (secComp == null) {
                    secComp = colliderObject.GetComponentInParent<ScenarioEditorSection>();
                }

                ScenarioEditorAircraftSlot slot = colliderObject.GetComponent<ScenarioEditorAircraftSlot>();
                if (slot == null) {
                    slot = colliderObject.GetComponentInParent<ScenarioEditorAircraftSlot>();
                }
                // With a section selected, a click on one of that section's own slots drills down
                // to the slot. Any other click in that case falls through to the aircraft lookup
                // below.
                if (_selectedObject != null) {
                    if (_selectedObject is ScenarioEditorSection)
                    {
                        if (slot != null && (_selectedObject as ScenarioEditorSection).ScenarioEditorAircraftSlots.Contains(slot))
                        {
                            return slot;
                        }
                    } else if (_selectedObject is ScenarioEditorAircraftSlot) {
                        // With a slot selected, a slot from the same section is returned directly.
                        // Otherwise a section hit is preferred over a slot from elsewhere.
                        if ((_selectedObject as ScenarioEditorAircraftSlot)._section.ScenarioEditorAircraftSlots.Contains(slot)) {
                            return slot;
                        } else if (secComp != null) {
                            return secComp;
                        } else if (slot != null) {
                            return slot;
                        }
                    } else {
                        // With a non-editor object selected, a section hit is preferred over a
                        // slot hit.
                        if (secComp != null) {
                            return secComp;
                        } else if (slot != null) {
                            return slot;
                        }
                    }
                } else {
                    if (secComp != null) {
                            return secComp;
                        } else if (slot != null) {
                            return slot;
                        }
                }
            }
            Aircraft airCom = colliderObject.GetComponent<Aircraft>();
            if (airCom == null) {
                airCom = colliderObject.GetComponentInParent<Aircraft>();
            }
            if (airCom != null) {
                return airCom;
            }
            return null;

        }

        /// <summary>
        /// Rebuilds _potentialTargetInfos with one viewport coordinate per plane. With the default
        /// argument every plane is included. With selectEnemiesOnly true, only the air force
        /// opposing the selected object's own is included.
        /// </summary>
        void UpdateListOfPotentialTargets(bool selectEnemiesOnly = false)
        {

            _potentialTargetInfos.Clear();
            bool selectOpposingAf = !selectEnemiesOnly;
            AirForceType airForceWhitelisted;
            if (!selectEnemiesOnly) {
                airForceWhitelisted = PlayerModel.GetEnemyAirforce();
            } else {
                // A selection on the enemy side whitelists the friendly air force; anything else,
                // including Unknown, whitelists the enemy.
                if (GetSelectedObjectAirforce() == PlayerModel.GetEnemyAirforce()) {
                    airForceWhitelisted = PlayerModel.GetFriendlyAirforce();
                } else {
                    airForceWhitelisted = PlayerModel.GetEnemyAirforce();
                }
            }
            

            // Built in arrowPool order, so an aircraft's index here is also the index of its edge
            // arrow.
            List<Aircraft> outOfViewAircraft = new List<Aircraft>();
            if (SelectionUI != null) {
                foreach (var pooledArrow in SelectionUI.EdgeIndicatorPanel.arrowPool) {
                    outOfViewAircraft.Add(pooledArrow.aircraft);
                }
            }
            foreach (Aircraft plane in Airspace.AllPlanes())
            {

                if (plane.info.airForce == airForceWhitelisted || selectOpposingAf) {

                    TargetInfo newTargetInfo = new TargetInfo();
                    Vector2 plottedPosition = new Vector2(0f,0f);

                    Vector3 viewportPoint = Camera.main.WorldToViewportPoint(plane.transform.position);
                    // Is the aircraft in front of the camera and is it in view?
                    bool isInView = viewportPoint.z > 0f
                        && viewportPoint.x > 0f && viewportPoint.x < 1f
                        && viewportPoint.y > 0f && viewportPoint.y < 1f;

                    // On-screen planes use their viewport point. Off-screen planes with an edge
                    // arrow use the arrow icon's position converted to viewport space. All others
                    // keep (0, 0).
                    if (isInView) {
                        plottedPosition = viewportPoint;
                    } else if (outOfViewAircraft.Contains(plane)) {
                        plottedPosition = Camera.main.ScreenToViewportPoint(SelectionUI.EdgeIndicatorPanel.arrowPool[outOfViewAircraft.IndexOf(plane)].FactionIcon.rectTransform.position);
                    }
                    newTargetInfo.coord = plottedPosition;
                    newTargetInfo.aircraft = plane;
                    _potentialTargetInfos.Add(newTargetInfo);
                }
            }
        }

        

        /// <summary>
        /// Air force of the selection: an aircraft's own, or the owning section's for editor slots
        /// and sections. Null or any other type gives Unknown.
        /// </summary>
        AirForceType GetSelectedObjectAirforce() {
            if (SelectedObject == null) {
                return AirForceType.Unknown;
            }

            if (SelectedObject is Aircraft) {
                return (SelectedObject as Aircraft).info.airForce;
            }

            if (SelectedObject is ScenarioEditorAircraftSlot) {
                return (SelectedObject as ScenarioEditorAircraftSlot)._section.AirForceType;
            }

            if (SelectedObject is ScenarioEditorSection) {
                return (SelectedObject as ScenarioEditorSection).AirForceType;
            }

            return AirForceType.Unknown;
        }

        /// <summary>
        /// Central selection setter. It normalises the object, stores it, raises
        /// OnSelectedObjectChanged and then notifies UIMaster. For an aircraft, the stored target
        /// is replaced by that plane's MyTarget without raising OnTargettedObjectChanged.
        /// </summary>
        public void SetSelectedObject(MonoBehaviour selectedObject)
        {

            // In Edit mode a plain object is mapped through GetAirspaceComponentFromCollider, so
            // it becomes an editor section or slot, an aircraft, or null.
            if (Airspace.GetMode() == AirspaceMode.Edit && selectedObject != null && !(selectedObject is ScenarioEditorSection) && !(selectedObject is ScenarioEditorAircraftSlot)) {
                selectedObject = GetAirspaceComponentFromCollider(selectedObject.gameObject);
            } 

            _selectedObject = selectedObject;
            
            OnSelectedObjectChanged?.Invoke(_selectedObject);

            if (SelectedObject is Aircraft) {
                // Selecting a plane makes the stored target that plane's own MyTarget, which may
                // be null.
                _targettedObject = (selectedObject as Aircraft).MyTarget;   
            
                // The target notification is sent before the selection notification.
                UIMaster.NotifyTargetObjectChanged();
            }

            UIMaster.NotifySelectedObjectChanged();
        }
        /// <summary>
        /// True only during planning and only while the selection is one of the main player's live
        /// planes.
        /// </summary>
        public bool AllowedToManipulateTarget {
            get {
                return (Airspace.InPlanning() 
                    && PlayerOwnsSelectedPlane());
            }
        }
        /// <summary>
        /// True when the player owns the selected plane, both objects are aircraft, they belong to
        /// different air forces, and the candidate is alive by its sim states. Null or non-aircraft
        /// candidates give false.
        /// </summary>
        bool CanSetObjectAsTarget(MonoBehaviour potentialTarget) {
            bool setAsTarget = false;
            if (PlayerOwnsSelectedPlane() && 
                potentialTarget is Aircraft && _selectedObject is Aircraft) {
                bool differentSides = (potentialTarget as Aircraft).info.airForce != (_selectedObject as Aircraft).info.airForce;
                bool targetIsMilitary = (potentialTarget as Aircraft).IsAlive_SimStates;
                setAsTarget = differentSides && targetIsMilitary;
            }
            return setAsTarget;
        }
        /// <summary>
        /// Acceptance depends on the camera control mode. In Aircraft mode the target must pass
        /// CanSetObjectAsTarget during planning, and it is also written to the selected plane with
        /// SetMyTarget; a null target fails that check. In Cinematic mode any object, including
        /// null, is accepted and only stored here. Other modes change nothing.
        /// </summary>
        public void SetTargettedObject(MonoBehaviour targettedObject)
        {
            bool setAsTarget = false;

            switch (_ref_ScrambleCam.ControlMode) {
                    case ControlMode.Aircraft:
                        if (Airspace.InPlanning() && CanSetObjectAsTarget(targettedObject)) {
                            (_selectedObject as Aircraft).SetMyTarget(targettedObject as Aircraft);
                            setAsTarget = true;
                        }
                        break;
                    case ControlMode.Cinematic:
                        setAsTarget = true;
                        break;
                    default:
                        break;
            }

            // Once accepted, the stored target is updated, OnTargettedObjectChanged fires and
            // UIMaster is notified.
            if (setAsTarget) {
                _targettedObject = targettedObject;

                if (targettedObject == null) {
                    _targettedObject = null;
                    OnTargettedObjectChanged?.Invoke(_targettedObject, _selectedObject);
                    UIMaster.NotifyTargetObjectChanged();
                } else {
                    _targettedObject = targettedObject;
                
                    OnTargettedObjectChanged?.Invoke(_targettedObject, _selectedObject);
                    UIMaster.NotifyTargetObjectChanged();
                }
            }
        }
        

        /// <summary>
        /// Keeps the selection if it is an alive aircraft belonging to the player. Otherwise
        /// selects that player's first alive plane in Airspace.AllPlanes order. Uses the main
        /// player by default, and does nothing when there is no player or no plane qualifies.
        /// </summary>
        public void SelectControllableAircraft(PlayerManager player = null) {
            if (player == null) {
                player = ScrambleEngineManager.PlayerModel.MainPlayer();
            }

            if (player != null) {
                bool objSelected = _selectedObject != null;
                bool objIsAircraft = objSelected && _selectedObject is Aircraft;
                // True when the selected aircraft's player has the same PlayerID as the given
                // player.
                bool cantControlAircraft = objSelected && objIsAircraft && (_selectedObject as Aircraft).MyPlayer != null && (_selectedObject as Aircraft).MyPlayer.PlayerID == player.PlayerID;
                bool aircraftIsAlive = objSelected && objIsAircraft && cantControlAircraft && (_selectedObject as Aircraft).IsAlive_SimStates;

                if (!objSelected || !objIsAircraft || !cantControlAircraft || !aircraftIsAlive) {
                    foreach (Aircraft plane in Airspace.AllPlanes()) {
                        if (plane.MyPlayer != null && plane.MyPlayer.PlayerID == player.PlayerID && plane.IsAlive_SimStates) {
                            SetSelectedObject(plane);
                            return;
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Cycles through the editor manager's spawned sections, wrapping at both ends, and does
        /// nothing unless a section is selected. With 3 sections, stepping forward from index 2
        /// gives 0 and stepping backwards from 0 gives 2.
        /// </summary>
        public void IncrementSection(bool incrementBackwards = false) {
            //If the selected object is a staging area, select the next staging area.
            if (SelectedObject is ScenarioEditorSection) {
                ScenarioEditorSection oldSection = SelectedObject as ScenarioEditorSection;
                List<ScenarioEditorSection> sections = (ScrambleEngineManager.ActiveGameplayManager as ScenarioEditorManager).SpawnedSections;
                int index = sections.IndexOf(oldSection);

                if (incrementBackwards) {
                    index -= 1;
                } else {
                    index += 1;
                }

                if (index >= sections.Count) {
                    index = 0;
                }

                if (index < 0) {
                    index = sections.Count - 1;
                }

                SetSelectedObject(sections[index]);
            }
        }

        /// <summary>
        /// Ownership means being among the main player's live planes, so a dead plane of the player
        /// counts as not owned.
        /// </summary>
        public bool PlayerOwnsThisPlane(Aircraft planeOfInterest) {
            return ScrambleEngineManager.PlayerModel.MainPlayer().MyLivePlanes().Contains(planeOfInterest);
        } 

        public bool PlayerOwnsSelectedPlane() {
            bool playerOwnsPlane = false;

            if (_selectedObject is Aircraft) {
                playerOwnsPlane = PlayerOwnsThisPlane(_selectedObject as Aircraft);
            }

            return playerOwnsPlane;
        }
    
        /// <summary>
        /// Steps the target through unresolved aircraft of the side opposing the selection,
        /// wrapping at both ends. The stored target is first resynced from the selected plane's
        /// MyTarget. With 4 candidates and no target, index 0 is chosen in either direction. A
        /// target not in the list gives IndexOf -1, so forward lands on 0 and backwards on -2,
        /// which wraps to 3.
        /// </summary>
        public void IncrementTarget(bool incrementBackwards = false) {
            int increment = incrementBackwards ? -1 : 1;
            AirForceType targettableAirforce = GetSelectedObjectAirforce() == PlayerModel.GetEnemyAirforce() ? PlayerModel.GetFriendlyAirforce() : PlayerModel.GetEnemyAirforce();
            var targettableAircrafts = Airspace.AllPlanes().Where(plane => plane._simStates.IsUnresolved && plane.info.airForce == targettableAirforce).ToList();

            

            if (SelectedObject is Aircraft) {
                _targettedObject = (SelectedObject as Aircraft).MyTarget;
            }

            if (targettableAircrafts.Count == 0) {
                return;
            }

            int index = 0;
            if (TargettedObject != null) {
                index = targettableAircrafts.IndexOf(TargettedObject as Aircraft);

                index += increment;

            }

            if (index >= targettableAircrafts.Count) {
                index = 0;
            }

            if (index < 0) {
                index = targettableAircrafts.Count - 1;
            }

            // Goes through SetTargettedObject, so the camera-mode rules there decide whether the
            // step takes effect.
            SetTargettedObject(targettableAircrafts[index]);
        }

        #region ⦿⦿⦿⦿Helper function - SelectNextAircraft()⦿⦿⦿⦿
        /// <summary>
        /// Moves the selection one step. In multiplayer deployment it jumps between the sections'
        /// first planes. Outside Cinematic mode it may limit cycling to the player's alive planes;
        /// otherwise it walks every plane. Editor slots and sections cycle through their own lists,
        /// and with nothing selected the first section's first plane is chosen.
        /// </summary>
        public void IncrementPlane(bool incrementBackwards = false)
        {
            if (SelectedObject is Aircraft) {
                int increment = incrementBackwards ? -1 : 1;
                
                // With sections A, B and C and a plane of C selected, stepping forward selects A's
                // first plane.
                if (Airspace.GetMode() == AirspaceMode.MultiplayerDeployment) {
                    var currentSection = (SelectedObject as Aircraft).info.section;
                    var sections = Airspace.AllSections();
                    int newIndex = sections.IndexOf(currentSection);

                    newIndex += increment;

                    //Wrap the index.
                    if (newIndex >= sections.Count) {
                        newIndex = 0;
                    }
                    if (newIndex < 0) {
                        newIndex = sections.Count - 1;
                    }
                    SetSelectedObject(sections[newIndex]._Planes[0]);
                    return;   
                }
                // Player-only cycling applies during planning, or at any time while
                // DpadAlwaysSelectsPlayerPlanes is set, unless it is a bot match. Cinematic mode
                // always uses the full list below.
                if (ScrambleEngineManager.ScrambleCam_Game.ControlMode != ControlMode.Cinematic)
                {
                    if (Airspace.InPlanning() || DpadAlwaysSelectsPlayerPlanes) {
                        //Do not allow cycling during battle in a bot match.
                        if (!ScrambleEngineManager.IsBotMatch()) {
                            IncrementPlaneAliveAndPlayerControlled(incrementBackwards);
                            return;
                        }
                    }
                }
                
                List<Aircraft> allPlanes = Airspace.AllPlanes();
                int newIndexX = allPlanes.IndexOf(SelectedObject as Aircraft);
                int oldIndex = newIndexX;

        

                bool foundNew = false;
                // Steps with wraparound until it finds a plane that has not escaped. Landing back
                // on the starting index ends the search even if that plane has escaped. With 4
                // planes, starting at 1 and plane 2 escaped, stepping forward visits 2, skips it
                // and selects 3.
                while (!foundNew) {
                    newIndexX += increment;

                    //Wrap the index.
                    if (newIndexX >= allPlanes.Count) {
                        newIndexX = 0;
                    }
                    if (newIndexX < 0) {
                        newIndexX = allPlanes.Count - 1;
                    }

                    Aircraft nextAircraft = allPlanes[newIndexX];

                    //Skip escaped aircraft unless we are back at the starting aircraft.
                    if (DONT_CYCLE_TO_ESCAPED_AIRCRAFT && nextAircraft._visibleStates.DamageStates.IsEscaped && oldIndex != newIndexX) {
                        continue;
                    }
                    foundNew = true;
                    SetSelectedObject(nextAircraft);
                }

                
                return;
            } else if (_selectedObject is ScenarioEditorAircraftSlot) {
                //If the selected object is an aircraft slot, select another slot.
                if (ScrambleEngineManager.ActiveGameplayManager is ScenarioEditorManager) {

                    ScenarioEditorManager currentManager = ScrambleEngineManager.ActiveGameplayManager as ScenarioEditorManager;
                    int increment = incrementBackwards ? -1 : 1;
                    var allSlots = currentManager.AllSlots;
                    // Holds slots from every section in manager order, so cycling crosses section
                    // boundaries, wrapping at both ends.
                    int index = allSlots.IndexOf(SelectedObject as ScenarioEditorAircraftSlot);

                    index += increment;

                    if (index >= allSlots.Count) {
                        index = 0;
                    }
                    if (index < 0) {
                        index = allSlots.Count - 1;
                    }

                    SetSelectedObject(allSlots[index]);
                    return;
                }
            } else if (_selectedObject is ScenarioEditorSection) {
                IncrementSection(incrementBackwards);
                return;
            } else if (_selectedObject == null && Airspace.AllSections().Count > 0) {
                SetSelectedObject(Airspace.AllSections()[0]._Planes[0]);
            }

        }

        /// <summary>
        /// Cycles within the main player's first section, selecting the next plane that is alive
        /// under the current airspace mode: sim states in Preview, review state in Review, visible
        /// states otherwise. The search stops on returning to the current index or after 25
        /// attempts. If no plane qualifies, the selection is left unchanged.
        /// </summary>
        public void IncrementPlaneAliveAndPlayerControlled(bool incrementBackwards = false) {
            int increment = incrementBackwards ? -1 : 1;

            AirSection section = ScrambleEngineManager.PlayerModel.MainPlayer().MySections[0];
            // -1 when the selection is not a plane of this section.
            int currentPlaneIndex = section._Planes.IndexOf(SelectedObject as Aircraft);
            int planesInSection = section._Planes.Count;

            int newIndex = (currentPlaneIndex+increment).WrapLoopIndex(planesInSection);

            bool foundNew = false;

            int attempts = 0;
            while (!(newIndex == currentPlaneIndex || attempts >= 25)) {

                ++attempts;
                // Wrapped again on every pass, because the step at the bottom of the loop can
                // leave the range.
                newIndex = newIndex.WrapLoopIndex(planesInSection);

                var plane = section._Planes[newIndex];

                switch (Airspace.GetMode())
                {
                    case AirspaceMode.Preview:
                        foundNew = plane.IsAlive_SimStates;
                    break;
                    case AirspaceMode.Review:
                        foundNew = plane.IsAlive_InReview;
                    break;
                    default:
                        foundNew = plane.IsAlive_VisibleStates;
                    break;
                }

                if (foundNew) {

                    SetSelectedObject(section._Planes[newIndex]);
                    return;
                }

                newIndex += increment;

            }
        
        }
        #endregion ⦿⦿⦿⦿Helper function - SelectNextAircraft()⦿⦿⦿⦿

        #region Helper function - SwitchToNthPlane()
        /// <summary>
        /// Selects the n-th (zero-based) plane or slot of the selection's own section; a selected
        /// section picks among its own slots. An n at or past the count, or a null or other
        /// selection, does nothing.
        /// </summary>
        public void SwitchToNthPlane( int n )
        {
            if (SelectedObject == null)
            {
                return;
            }

            if (SelectedObject is Aircraft) {
                AirSection section = (SelectedObject as Aircraft).info.section;

                //Bounds check: only switch if the index is within this section's aircraft list.
                if (section._Planes.Count > n)
                {
                    SetSelectedObject(section._Planes[n]);
                }
            } else if (SelectedObject is ScenarioEditorAircraftSlot)
            { 
                ScenarioEditorSection section = (SelectedObject as ScenarioEditorAircraftSlot)._section;
                if (section.ScenarioEditorAircraftSlots.Count > n)
                {
                    SetSelectedObject(section.ScenarioEditorAircraftSlots[n]); 
                }
            }
            else if (SelectedObject is ScenarioEditorSection)
            {
                ScenarioEditorSection section = SelectedObject as ScenarioEditorSection;
                
                if (section.ScenarioEditorAircraftSlots.Count > n)
                {
                    SetSelectedObject(section.ScenarioEditorAircraftSlots[n]);
                }
            }
        }
        #endregion

    }
    
    
}
