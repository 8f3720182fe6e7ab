/*
 * Projects every aircraft onto a horizontal grid plane and marks it there. Each aircraft gets a
 * height stick, a ring, a silhouette or arrow icon, an ID badge, an optional pilot name and a text
 * block of speed, altitude, heading and ammo with trend arrows. LateUpdate moves the grid: it
 * either follows the camera height or sits at an altitude worked out from the airspace extents,
 * which SetAltitude caches when a planning, review or observe event fires. Each render of the main
 * camera, DrawShapes filters the aircraft by airspace mode and calls CreateHeightSticks for the
 * real pose and, in some modes, the ghost pose. CreateHeightSticks then either issues Shapes
 * immediate-mode draw calls or fills a parameter set that PlaceSilhouette applies to pooled
 * per-aircraft silhouette GameObjects. Nothing is drawn until the game-ready event sets isReady,
 * and rendering is toggled by playback events and the hide flag.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyreNor.Events;
using Shapes;
using TMPro;
using DG.Tweening;
using System;

namespace CyreNor {
    /// <summary>
    /// Singleton whose instance is assigned in Awake. As a Shapes immediate-mode drawer, it
    /// receives DrawShapes callbacks with the camera about to render, and it also acts as a UI
    /// element that can be hidden.
    /// </summary>
    public class NavGrid : ImmediateModeShapeDrawer, UI_Iface {

        /// <summary>
        /// If left unassigned, Awake takes the MeshRenderer on the same GameObject. Its material's
        /// "_GridColour" alpha is rewritten during drawing to fade the grid with camera distance.
        /// </summary>
        public MeshRenderer GridMeshRenderer = null;

        [Header("Grid")]
        public float angleMultiplier = 0.2f;


        //////////////////////
        //  SINGLETON STUFF //
        //////////////////////

        private static NavGrid _instance;
        /// <summary>
        /// Holds the first NavGrid to wake. A later one logs an error in Awake but does not replace
        /// it.
        /// </summary>
        public static NavGrid Instance { get { return _instance; } }



        [ColorUsage(true, true)][HideInInspector] public Color P1LowerThanColor = Color.red;
        [ColorUsage(true, true)][HideInInspector] public Color P1HigherThanColor = Color.green;
        [ColorUsage(true, true)][HideInInspector] public Color P1GhostLowerThanColor = Color.red;
        [ColorUsage(true, true)][HideInInspector] public Color P1GhostHigherThanColor = Color.green;
        [ColorUsage(true, true)][HideInInspector] public Color P2LowerThanColor = Color.red;
        [ColorUsage(true, true)][HideInInspector] public Color P2HigherThanColor = Color.green;
        [ColorUsage(true, true)][HideInInspector] public Color P2GhostLowerThanColor = Color.red;
        [ColorUsage(true, true)][HideInInspector] public Color P2GhostHigherThanColor = Color.green;

        [Header("Sticks N Rings")]
        public float stickThickness = 2;
        public float ringRadius = 10;
        public float ringThickness = 2;
        /// <summary>
        /// World-height spacing between altitude tick marks along a height stick.
        /// </summary>
        public float _altTickInterval = 200;
        /// <summary>
        /// Multiplier on stickThickness that gives the thickness of the tick marks.
        /// </summary>
        public float _altTickThicknessRatio = 1;
        /// <summary>
        /// Half-length of each tick mark, measured sideways from the stick on each side.
        /// </summary>
        public float _altTickRadius = 3;

        [Header("Selected Silhouettes")]
        public float _universalSilhouetteScalar = 20;
        public float silhouetteFill = 10f;
        public float silhouetteThickness = 4f;
        public Vector2 silhouetteOffset = new Vector2(0, 0);
        /// <summary>
        /// In the GameObject path this becomes the dash size of the ring around the selected
        /// aircraft's target; the immediate path uses ringDashSize for that ring.
        /// </summary>
        public float targetRingCount = 4;
        public float targetRingSpacing = .5f;
        public float ringDashSize = 16f;
        public float silhouetteFillRadius = 20f;
        public float zoffsetfactor = 1;
        public ShapesBlendMode HeightStickBlendMode = ShapesBlendMode.Transparent;
        public ShapesBlendMode BadgeBlendMode = ShapesBlendMode.Transparent;
        /// <summary>
        /// Multiplies the pose's world y before altitudeOffset is added and the result is converted
        /// to feet for the displayed altitude.
        /// </summary>
        [SerializeField] private float altitudeScale = 1f;

        /// <summary>
        /// Pooled silhouette objects per aircraft, paired with GhostSilhouettes. PlaceSilhouette
        /// adds both entries together, so the two dictionaries share keys, and the shown code
        /// removes none.
        /// </summary>
        protected Dictionary<Aircraft, AircraftSilhouette> AircraftSilhouettes = new Dictionary<Aircraft, AircraftSilhouette>();
        protected Dictionary<Aircraft, AircraftSilhouette> GhostSilhouettes = new Dictionary<Aircraft, AircraftSilhouette>();

        /// <summary>
        /// Gate checked at the top of DrawShapes. Only EnableRendering and DisableRendering change
        /// it.
        /// </summary>
        private bool _renderMe;
        /// <summary>
        /// Hide request from the UI, applied through HandleUIMaster whenever rendering state is
        /// re-evaluated.
        /// </summary>
        public bool _hiding {get; protected set;}
        /// <summary>
        /// Chooses the LateUpdate placement mode: true follows the camera, false uses the
        /// airspace-derived altitude.
        /// </summary>
        public bool _liveUpdateAltitude = true;

        public AnimationCurve navGridFadeCurve;
        /// <summary>
        /// Grid colour captured once in Awake. Fading always scales this original alpha, so
        /// repeated per-frame fades do not compound.
        /// </summary>
        private Color baseGridColor;

        [Header("Phys State Info")]
        public TMP_FontAsset idFont;
        public float idFontSize;

        public float physStateFontSize;
        public TextAlign physStateTextAlignment;
        public Vector3 physStateTextOffset;
        public Vector3 physStateAltArrowOffset;
        public Vector3 physStateSpeedArrowOffset;
        public float physStateArrowSize;
        public Polygon physArrowUpPolygon;
        public Polygon physArrowDownPolygon;
        private PolygonPath _physArrowUpPolyPath;
        private PolygonPath _physArrowDownPolyPath;

        public AnimationCurve heightstickFadeCurve;

        public float targetRingOffset = 0f;
        

        /// <summary>
        /// Point at whichever shared arrow or airframe path was chosen for the last aircraft drawn.
        /// The immediate-mode silhouette calls read them.
        /// </summary>
        private PolygonPath _polyPath;
        private PolylinePath _polyLinePath;

        // Path data
        PolygonPath _spit_silhouettePolyPath;
        PolylinePath _spit_silhouettePolyLinePath;
        PolygonPath _oneohnine_silhouettePolyPath;
        PolylinePath _oneohnine_silhouettePolyLinePath;
        PolygonPath _oneten_silhouettePolyPath;
        PolylinePath _oneten_silhouettePolyLinePath;
        PolygonPath _hurri_silhouettePolyPath;
        PolylinePath _hurri_silhouettePolyLinePath;
        PolygonPath _gladiator_silhouettePolyPath;
        PolylinePath _gladiator_silhouettePolyLinePath;
        PolygonPath _defiant_silhouettePolyPath;
        PolylinePath _defiant_silhouettePolyLinePath;
        PolygonPath _stuka_silhouettePolyPath;
        PolylinePath _stuka_silhouettePolyLinePath;

        /// <summary>
        /// Used for every aircraft when _opt_arrowsForIcons is on, replacing the airframe
        /// silhouettes.
        /// </summary>
        PolygonPath _arrowPolygonPath;
        PolylinePath _arrowPolylinePath;

        [Header("ID Badges")]
        public Vector2 badgeSize;
        public Vector3 badgeOffset;

        [Header("PilotName")]
        public Vector3 pilotNameOffset;

        [Header("Common")]
        public Vector3 startOffset;

        public UnityEngine.Rendering.CameraEvent cameraEvent;
        public UnityEngine.Rendering.CompareFunction zTest;

        // State Data
        private Camera cam;
        private ScrambleCam scramCam;
        /// <summary>
        /// Recomputed on each CreateHeightSticks call for the pose being drawn, so after a frame it
        /// reflects the last aircraft or ghost drawn.
        /// </summary>
        [HideInInspector] public bool isBelowNavGrid = false;

        /// <summary>
        /// Stays false until the GameReadyToStart event calls SetReady. Until then DrawShapes
        /// issues no draw commands.
        /// </summary>
        bool isReady = false;

        /// <summary>
        /// Changes only when the new selection is an Aircraft. Selecting another kind of object, or
        /// nothing, keeps the previous aircraft.
        /// </summary>
        Aircraft _currentlySelectAircraft;

        [Header("Options")]
        public bool UseGameObjects = false;
        [SerializeField] bool _opt_placeGridAtAirspaceCentroid = false;
        [SerializeField] bool _opt_placeGridBelowAllPlanes = false;
        [SerializeField] bool _opt_arrowsForIcons = true;
        [SerializeField] bool _opt_showGhostsInReview = false;
        [SerializeField] bool _opt_hideGhostIcons = false;
        [SerializeField] bool _opt_hideDiscs = false;
        [SerializeField] bool _opt_displayAltTickmarks = true;
        [SerializeField] bool _opt_altTicksRelativeToNavgrid = true;
        [SerializeField] bool _opt_showPilotNames = false;
        [SerializeField] bool _opt_showIDBadges = false;
        /// <summary>
        /// Added to the scaled pose height, in metres, before the feet conversion in
        /// BuildPhysStateString.
        /// </summary>
        [SerializeField] float altitudeOffset = 0;
        /// <summary>
        /// Gap kept below the lowest aircraft when _opt_placeGridBelowAllPlanes is set. For
        /// example, a lowest altitude of 500 puts the grid at 480.
        /// </summary>
        [SerializeField] float _verticalGridShift_m = 20;

        /// <summary>
        /// Filled by SetAltitude and read by LateUpdate's fixed-altitude branch, for both the
        /// centroid position and its height.
        /// </summary>
        AirspaceExtents _airspaceExtents;
        float _lowestAircraftAltitude;
        float _highestAircraftAltitude;

        float _navgridAltitude;
        /// <summary>
        /// Last altitude computed in LateUpdate's fixed branch. It is not refreshed while the grid
        /// follows the camera.
        /// </summary>
        public float Altitude => _navgridAltitude;

        // Basic unity stuff
        void Start() {
            // DrawShapes compares the rendering camera against this one, so only the main camera
            // found here gets the overlay.
            cam = Camera.main;
            scramCam = cam.GetComponent<ScrambleCam>();
            // GameReadyToStart enables drawing, playback start hides everything, playback end
            // re-applies the hide flag, and each of the three phase-start events refreshes the
            // cached airspace extents.
            EventAggregator.Listen(this, EventDef.GameReadyToStart, SetReady);
            EventAggregator.Listen(this, EventDef.TurnPlaybackStarted, DisableRendering);
            EventAggregator.Listen(this, EventDef.TurnPlaybackFinished, HandleUIMaster);
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, SetAltitude);

            EventAggregator.Listen(this, EventDef.ReviewStarted, SetAltitude);
            EventAggregator.Listen(this, EventDef.ObserveModeStarted, SetAltitude);

            // Static event, so OnDestroy must unsubscribe to avoid calls on a destroyed grid.
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
        }    

        /// <summary>
        /// Runs before Start. It sets the singleton, the renderer, the base colour and every cached
        /// path, so all of these exist before any event subscribed in Start can fire.
        /// </summary>
        private void Awake() {
            if(_instance == null) {
                _instance = this;
            } else {
                Debug.LogError("NavGrid :: A second NavGrid has been instantiated.");
            }


            if(GridMeshRenderer == null) {
                GridMeshRenderer = GetComponent<MeshRenderer>();
            }

            // Sometimes it's necessary to set the grid mat back to where it should be
            // if not, the cam props change (like ssgi)
            baseGridColor = GridMeshRenderer.material.GetColor("_GridColour");

            // Subscribed here instead of in Start, so UI master updates are handled from the
            // moment the component wakes.
            EventAggregator.Listen(this, EventDef.UIMasterUpdate, this.HandleUIMaster);

            // Builds a fill path and an outline path for each known airframe once, shifted by
            // silhouetteOffset. GetPolyPath and GetPolyLinePath later pick among these cached
            // paths by airframe type.
            _spit_silhouettePolyPath = PrefabLibrary.Instance().GetPolyPath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Spitfire), silhouetteOffset);
            _spit_silhouettePolyLinePath = PrefabLibrary.Instance().GetPolylinePath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Spitfire), silhouetteOffset);
            _oneohnine_silhouettePolyPath = PrefabLibrary.Instance().GetPolyPath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Me109), silhouetteOffset);
            _oneohnine_silhouettePolyLinePath = PrefabLibrary.Instance().GetPolylinePath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Me109), silhouetteOffset);
            _oneten_silhouettePolyPath = PrefabLibrary.Instance().GetPolyPath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Me110), silhouetteOffset);
            _oneten_silhouettePolyLinePath = PrefabLibrary.Instance().GetPolylinePath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Me110), silhouetteOffset);
            _hurri_silhouettePolyPath = PrefabLibrary.Instance().GetPolyPath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Hurricane), silhouetteOffset);
            _hurri_silhouettePolyLinePath = PrefabLibrary.Instance().GetPolylinePath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Hurricane), silhouetteOffset);
            _gladiator_silhouettePolyPath = PrefabLibrary.Instance().GetPolyPath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Gladiator), silhouetteOffset);
            _gladiator_silhouettePolyLinePath = PrefabLibrary.Instance().GetPolylinePath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Gladiator), silhouetteOffset);
            _defiant_silhouettePolyPath = PrefabLibrary.Instance().GetPolyPath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Defiant), silhouetteOffset);
            _defiant_silhouettePolyLinePath = PrefabLibrary.Instance().GetPolylinePath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Defiant), silhouetteOffset);
            _stuka_silhouettePolyPath = PrefabLibrary.Instance().GetPolyPath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Stuka), silhouetteOffset);
            _stuka_silhouettePolyLinePath = PrefabLibrary.Instance().GetPolylinePath(PrefabLibrary.Instance().GetAircraftPolygon(AirframeType.Stuka), silhouetteOffset);

            // One arrow shape serves as both fill and outline source for the arrow icon mode.
            Polygon arrowPoly = PrefabLibrary.Instance().GetArrowPolygon();
            _arrowPolygonPath = PrefabLibrary.Instance().GetPolyPath(arrowPoly);
            _arrowPolylinePath = PrefabLibrary.Instance().GetPolylinePath(arrowPoly);

            // The trend-arrow paths are copied point by point from the assigned Polygon
            // components. An unassigned polygon leaves its path null.
            if(physArrowUpPolygon) {
                _physArrowUpPolyPath = new PolygonPath();
                foreach(Vector2 pt in physArrowUpPolygon.points) {
                    _physArrowUpPolyPath.AddPoint(pt);
                }
            }
            if(physArrowDownPolygon) {
                _physArrowDownPolyPath = new PolygonPath();
                foreach(Vector2 pt in physArrowDownPolygon.points) {
                    _physArrowDownPolyPath.AddPoint(pt);
                }
            }
        }

        /// <summary>
        /// Repositions the grid every frame after Update, so it tracks the camera's final pose for
        /// the frame.
        /// </summary>
        void LateUpdate() {
            if(_liveUpdateAltitude) {
                float val = Vector3.Dot(Vector3.up, cam.transform.forward);
                // Looking down puts the grid below the camera and looking up puts it above. An
                // exactly level camera matches neither branch, so the grid keeps its last
                // position.
                if(val < 0) {
                    float p = val * -1f;
                    this.transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y - (p * angleMultiplier), cam.transform.position.z);
                } else if(val > 0) {
                    this.transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y + (val * angleMultiplier), cam.transform.position.z);
                }
            } else {
                // Place me below airspace
                _navgridAltitude = CalculateNavGridAltitude();
                Vector3 pos = cam.transform.position;
                if(_opt_placeGridAtAirspaceCentroid) {
                    pos = _airspaceExtents.Centroid;
                }
                pos.y = _navgridAltitude;
                this.transform.position = pos;
            }
        }

        /// <summary>
        /// Releases any path objects still referenced, then drops the static selection subscription
        /// taken in Start.
        /// </summary>
        void OnDestroy() {
            if(_polyPath != null) _polyPath.Dispose();
            if(_polyLinePath != null) _polyLinePath.Dispose();
            if(_physArrowUpPolyPath != null) _physArrowUpPolyPath.Dispose();
            if(_physArrowDownPolyPath != null) _physArrowDownPolyPath.Dispose();
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
        }

        /// <summary>
        /// A null selection fails the type test, so deselecting keeps the last aircraft as the
        /// reference for ring and fill styling.
        /// </summary>
        void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject) {
            if(newlySelectedObject is Aircraft) {
                _currentlySelectAircraft = (newlySelectedObject as Aircraft);
            }
        }

        /// <summary>
        /// Single place where the hide flag becomes actual visibility. It is called by UI master
        /// updates, at playback end and from SetHideMe.
        /// </summary>
        public void HandleUIMaster() {
            if(!this._hiding) {
                EnableRendering();
                return;
            }
            DisableRendering();
        }

        /// <summary>
        /// Snapshots the airspace bounds and the min/max aircraft altitudes. LateUpdate reads these
        /// until the next phase event refreshes them.
        /// </summary>
        public void SetAltitude() {
            _airspaceExtents = Airspace.GetAirspaceExtents();

            Vector2 alts = Airspace.MinMaxAirspaceAlt_m();
            _lowestAircraftAltitude = alts.x;
            _highestAircraftAltitude = alts.y;
        }

        /// <summary>
        /// Defaults to the airspace centroid height. With the below-all-planes option it is the
        /// lowest aircraft altitude minus _verticalGridShift_m.
        /// </summary>
        public float CalculateNavGridAltitude() {
            float alt = _airspaceExtents.Centroid.y;
            if(_opt_placeGridBelowAllPlanes) {
                alt = _lowestAircraftAltitude - _verticalGridShift_m;
            }
            return alt;
        }


        /// <summary>
        /// Stores the flag and applies it at once, rather than waiting for the next UI master
        /// update.
        /// </summary>
        public void SetHideMe(bool hideMe) {
            _hiding = hideMe;
            HandleUIMaster();
        }

        /// <summary>
        /// Silhouette GameObjects are reshown only in GameObject mode, and then only those whose
        /// aircraft is alive in the current mode.
        /// </summary>
        public void EnableRendering() {
            _renderMe = true;
            if(GridMeshRenderer != null) {
                GridMeshRenderer.enabled = true;
            }
            if(UseGameObjects) {
                ShowGOBs();
            }
        }

        /// <summary>
        /// Hides the grid mesh and every pooled silhouette whatever UseGameObjects says, so a mode
        /// switch cannot leave stale objects visible.
        /// </summary>
        public void DisableRendering() {
            _renderMe = false;
            if(GridMeshRenderer != null) {
                GridMeshRenderer.enabled = false;
            }
            HideGOBs();
        }

        /// <summary>
        /// Turns each pooled real and ghost silhouette on or off by the liveness of its aircraft,
        /// so destroyed or dead aircraft stay hidden.
        /// </summary>
        public void ShowGOBs() {
            foreach(Aircraft key in AircraftSilhouettes.Keys) {
                AircraftSilhouettes[key].gameObject.SetActive(IsSilhouetteAircraftAlive(key));
            }
            foreach(Aircraft key in GhostSilhouettes.Keys) {
                GhostSilhouettes[key].gameObject.SetActive(IsSilhouetteAircraftAlive(key));
            }
        }

        /// <summary>
        /// The Unity null comparison also treats destroyed aircraft as null. Review mode checks
        /// review liveness, and every other mode checks simulation liveness.
        /// </summary>
        private bool IsSilhouetteAircraftAlive(Aircraft ac) {
            if(ac == null) return false;
            return Airspace.GetMode() == AirspaceMode.Review ? ac.IsAlive_InReview : ac.IsAlive_SimStates;
        }

        public void HideGOBs() {
            foreach(Aircraft key in AircraftSilhouettes.Keys) {
                AircraftSilhouettes[key].gameObject.SetActive(false);
            }
            foreach(Aircraft key in GhostSilhouettes.Keys) {
                GhostSilhouettes[key].gameObject.SetActive(false);
            }
        }

        public void SetReady() {
            isReady = true;
        }

        /// <summary>
        /// Called for each camera about to render. The first check skips every camera except the
        /// main one cached in Start.
        /// </summary>
        public override void DrawShapes(Camera preRenderCam) {

            if(preRenderCam!= cam) return;

            if(this._renderMe) {
                List<Aircraft> planes = Airspace.AllPlanes();

                AirspaceMode mode = Airspace.GetMode();
                bool isReview = mode == AirspaceMode.Review;
                bool isObserve = mode == AirspaceMode.Observe;
                bool isLive = mode == AirspaceMode.Live;
                bool isEdit = mode == AirspaceMode.Edit;

                if(isReady) {
                    // Batches all Shapes calls in this block into one command attached to the main
                    // camera at cameraEvent.
                    using(Draw.Command(preRenderCam, cameraEvent)) {
                        foreach(Aircraft ac in planes) {
                            // Skips null aircraft, skips everything in Live mode, and skips
                            // aircraft dead under the current mode. Otherwise UIMaster has the
                            // final say.
                            bool render = true;
                            if(ac == null) {
                                render = false;
                            } else if(isLive) {
                                render = false;
                            } else if(isReview && ac.IsAlive_InReview == false) {
                                    render = false;
                            } else if(isReview == false && ac.IsAlive_SimStates == false) {
                                    render = false;
                            } else {
                                // Master UI says we can render...
                                render = UIMaster.Instance().AllowMyAircraft(ac);
                            }

                            if(render) {
                                if(isReview == false || (isReview && ac.IsAlive_InReview)) {
                                    CreateHeightSticks(preRenderCam, ac, false); // Create the Aircraft HeightStick (and indicators)
                                }

                                // Don't show when in an inappropriate mode.
                                if(!isReview && !isObserve && !isEdit && !_opt_hideGhostIcons) {
                                    CreateHeightSticks(preRenderCam, ac, true); // Create the Ghost HeightStick (and ghostPathMarker)
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws or places every marker for one pose of an aircraft: the real transform, or its
        /// static ghost when paintGhost is set. Colours, offsets and the grid-foot point are
        /// derived first, then either the GameObject path or the immediate path is taken.
        /// </summary>
        void CreateHeightSticks(Camera preRenderCam, Aircraft referenceAircraft, bool paintGhost) {
            Transform aircraftPose = referenceAircraft.transform;
            if(paintGhost) {
                // Ghost markers use the static ghost transform for position and yaw. Name, palette
                // and physics states still come from the real aircraft.
                aircraftPose = referenceAircraft.GhostObject.StaticGhost;
            }
            Ghost g = referenceAircraft.GhostObject;

            Vector3 aircraftPosition = new Vector3(aircraftPose.position.x, aircraftPose.position.y, aircraftPose.position.z);

            // Foot of the height stick: the pose's x and z at the grid's current height.
            Vector3 navgridCenter = new Vector3(aircraftPose.position.x, this.transform.position.y, aircraftPose.position.z);
            Color sectColour = Color.white;

            PaletteData palette = PaletteManagerSO.GetPaletteViaAirSection(referenceAircraft.info.section);

            HeightStickColors stickColors = palette._heightStickColors;

            // Compares against the grid position set in LateUpdate, so it changes as the grid
            // follows the camera.
            isBelowNavGrid = aircraftPosition.y < this.transform.position.y;

            // handle boolean cases for ABOVE and BELOW NAVGRID
            Vector3 badgePosOffset = badgeOffset;
            Vector3 pilotNameOffset = this.pilotNameOffset;
            Vector3 heightstickStartPos = startOffset;
            Vector3 phyStatTextOffset = physStateTextOffset;
            Vector3 phyStatAltArrowOffset = physStateAltArrowOffset;
            Vector3 phyStatSpeedArrowOffset = physStateSpeedArrowOffset;
            float phyStatArrowScale = physStateArrowSize;

            // Mirrors the badge and stick-start offsets below the grid. For example, a
            // startOffset.y of 5 starts the stick 5 units under an aircraft that is below the grid
            // instead of 5 above it.
            if(isBelowNavGrid) {
                badgePosOffset.y = -badgePosOffset.y;
                heightstickStartPos.y = -heightstickStartPos.y;
            }

            // Picks one of four palette colours by ghost versus real and below versus above the
            // grid.
            if(paintGhost && isBelowNavGrid) {
                sectColour = stickColors.GhostLowerThanColor;
            } else if(paintGhost && !isBelowNavGrid) {
                sectColour = stickColors.GhostHigherThanColor;
            } else if(!paintGhost && isBelowNavGrid) {
                sectColour = stickColors.LowerThanColor;
            } else if(!paintGhost && !isBelowNavGrid) {
                sectColour = stickColors.HigherThanColor;
            }

            // Fade out the heightsticks.
            if(!paintGhost || (Airspace.InReview() && HistoryScrubber.GetCurrentFrame() < 10)) {

                float heightStickTweenVal = Mathf.Abs(this.transform.position.y - referenceAircraft.transform.position.y);
                heightStickTweenVal = heightstickFadeCurve.Evaluate(heightStickTweenVal);

                sectColour.a *= heightStickTweenVal;
            }





            // Fades the grid by the camera's height distance from it. The same value is rewritten
            // for every aircraft drawn each frame.
            float val = Mathf.Abs(this.transform.position.y - cam.transform.position.y);
            val = heightstickFadeCurve.Evaluate(val);
            Color finalBaseGridColour = baseGridColor;
            finalBaseGridColour.a *= val;

            GridMeshRenderer.material.SetColor("_GridColour", finalBaseGridColour);





            // Per-airframe scale from PrefabLibrary, replaced by unit scale in arrow mode.
            Vector3 silhouetteScale = PrefabLibrary.Instance().GetSilhouetteScale(referenceAircraft.info.airframeType);

            // Also an old thing: maybe we can handle this better now with the GOB stuff. But is it worth it?
            if(_opt_arrowsForIcons) {
                _polyPath = _arrowPolygonPath;
                _polyLinePath = _arrowPolylinePath;
                silhouetteScale = Vector3.one; // Ignore scaling those (why?)
            } else {
                _polyPath = GetPolyPath(referenceAircraft);
                _polyLinePath = GetPolyLinePath(referenceAircraft);
            }

            AircraftPhysicsStates phyStates = referenceAircraft._visibleStates.PhysicsStates;
            // Create a silhouette scale var that allows us to globally scale the silhouettes:
            Vector3 finalSilhouetteScale = silhouetteScale * _universalSilhouetteScalar;

            // GameObject path: every visual value is gathered into one parameter set and applied
            // to pooled objects by PlaceSilhouette.
            if(UseGameObjects) {
                SilhouetteDrawParameters parameters = new SilhouetteDrawParameters();
                // Silhouette Color
                parameters.SilhouetteColor = sectColour;
                // PlaneSilhouette "Pose" / Transform
                {
                    parameters.Position = navgridCenter;
                    // Pitching 90° about X lays the silhouette flat on the grid, and the pose's
                    // yaw gives its heading.
                    parameters.Rotation = Quaternion.Euler(90f, aircraftPose.eulerAngles.y, 0.0f);
                    parameters.OverallScale = Vector3.one; // Keeping this at 1:1

                    // Height Stick
                    {
                        parameters.HeightStickThickness = stickThickness;
                        parameters.HeightStickStartPos = Vector3.zero; // << right at NavGrid
                        // The object is rotated 90° about X, so its local +Z points down in the
                        // world: positive values run the stick downward and negative values
                        // upward. For example, grid 100, aircraft 300 and startOffset.y 5 give
                        // -205, ending 5 above the aircraft; aircraft 50 gives 55, ending 5 below
                        // it.
                        float endMod = isBelowNavGrid ? Mathf.Abs(this.transform.position.y - (aircraftPose.position.y - startOffset.y)) : (-Mathf.Abs(this.transform.position.y - (aircraftPose.transform.position.y + startOffset.y)));
                        parameters.HeightStickEndPos = new Vector3(0, 0, endMod);
                    }

                    // Silhouettes
                    {
                        // Only the universal scalar is applied here, not the per-airframe scale
                        // computed above.
                        parameters.SilhouetteScale = Vector3.one * _universalSilhouetteScalar;
                        parameters.SilhouetteFillRadius = silhouetteFillRadius;
                        // Ring around Silhouette  
                        parameters.RingRadius = ringRadius;
                        parameters.RingThickness = ringThickness;
                        parameters.PolylineThickness = silhouetteThickness; // Outline around Silhouette
                    }

                }

                // ID Badge
                {

                    parameters.BadgeColor = palette._groupBadgeColors.ImageColor2;
                    // Turns the badge to face along the camera-to-badge direction so it reads as a
                    // billboard.
                    parameters.badgeBillboardRotation = Quaternion.LookRotation(aircraftPosition + badgePosOffset - cam.transform.position, Vector3.up);
                    // ID text has the form squadron-section, with the two IDs joined by a hyphen.
                    parameters.aircraftID = string.Format("{0}-{1}", referenceAircraft.info.squadronID, referenceAircraft.info.sectionID);
                    parameters.badgePosition = aircraftPosition + badgePosOffset;
                }

                // Physics State Text
                {
                    parameters.PhyStateTextString = BuildPhysStateString(referenceAircraft, paintGhost, g, aircraftPose);
                    parameters.physStateBillboardRotation = Quaternion.LookRotation(aircraftPosition + phyStatTextOffset - cam.transform.position, Vector3.up);
                    // Zeroing the x euler angle removes pitch, so the text stays upright while
                    // still turning to face the camera.
                    Vector3 euls = parameters.physStateBillboardRotation.eulerAngles;
                    euls.x = 0;
                    parameters.physStateBillboardRotation = Quaternion.Euler(euls);

                    parameters.physStateAlignment = physStateTextAlignment;
                    parameters.physStateFontSize = physStateFontSize;
                    parameters.idFont = idFont;
                    Vector3 textOffset = isBelowNavGrid ? -phyStatTextOffset : phyStatTextOffset;
                    parameters.physStateTextOffset = aircraftPosition + textOffset;

                    // Arrows

                    if(g != null && g.GameplayStatesPredicted != null && g.GameplayStatesPredicted.Length > 0) {
                        parameters.ghostStartY = g.GameplayStatesPredicted[0].PhysicsStates.Position.y;
                        parameters.ghostEndY = g.GameplayStatesPredicted[g.GameplayStatesPredicted.Length-1].PhysicsStates.Position.y;
                        parameters.ghostStartSpeed = g.GameplayStatesPredicted[0].PhysicsStates.Velocity.magnitude;
                        parameters.ghostEndSpeed = g.GameplayStatesPredicted[g.GameplayStatesPredicted.Length-1].PhysicsStates.Velocity.magnitude;
                    }
                    parameters.gameInReview = Airspace.GetMode() == AirspaceMode.Review;


                    parameters._physStateArrowSize = Vector3.one * phyStatArrowScale;
                    Vector3 altArrowOffset = isBelowNavGrid ? -phyStatAltArrowOffset : phyStatAltArrowOffset;
                    parameters._physStateAltArrowOffset = aircraftPosition + altArrowOffset;

                    Vector3 speedArrowOffset = isBelowNavGrid ? -phyStatSpeedArrowOffset : phyStatSpeedArrowOffset;
                    parameters._physStateSpeedArrowOffset = aircraftPosition + speedArrowOffset;


                    // Ghost arrows are green when altitude or speed does not drop across the
                    // prediction and red when it drops. Real aircraft get white arrows outside
                    // review; in review, speed compares the predicted start with the current
                    // speed.
                    if(paintGhost) {
                        if(parameters.gameInReview) {
                            parameters.physAltArrowCol = parameters.ghostStartY <= parameters.ghostEndY ? Color.green : Color.red;
                            parameters.physSpeedArrowCol = parameters.ghostStartSpeed <= parameters.ghostEndSpeed ? Color.green : Color.red;
                        } else {
                            parameters.physAltArrowCol = parameters.ghostStartY <= parameters.ghostEndY ? Color.green : Color.red;
                            parameters.physSpeedArrowCol = parameters.ghostStartSpeed <= parameters.ghostEndSpeed ? Color.green : Color.red;
                        }
                    } else if(!paintGhost) {
                        if(parameters.gameInReview) {
                            float currentSpeed = phyStates.Velocity.magnitude;
                            parameters.physAltArrowCol = parameters.ghostStartY <= parameters.ghostEndY ? Color.green : Color.red;
                            parameters.physSpeedArrowCol = parameters.ghostStartSpeed <= currentSpeed ? Color.green : Color.red;
                        } else { // No red/green necessary
                            parameters.physAltArrowCol = Color.white;
                            parameters.physSpeedArrowCol = Color.white;
                        }
                    }
                    // Red selects the down-arrow path, and any other colour, including white,
                    // selects the up-arrow path.
                    parameters.altPathToUse = parameters.physAltArrowCol == Color.red ? _physArrowDownPolyPath : _physArrowUpPolyPath;
                    parameters.speedPathToUse = parameters.physSpeedArrowCol == Color.red ? _physArrowDownPolyPath : _physArrowUpPolyPath;
                }



                // Add rings around the target and selected aircraft
                {
                    // The selected aircraft's target gets a dashed ring and a filled silhouette.
                    // Other unselected aircraft get a dashed outline-only ring. The selected
                    // aircraft sets only PolygonIsFilled, leaving the dash fields at their initial
                    // values.
                    if(_currentlySelectAircraft != null && referenceAircraft == _currentlySelectAircraft.MyTarget) {
                        parameters.RingIsDashed = true;
                        parameters.RingDashSize = targetRingCount;
                        parameters.RingDashSpacing = targetRingSpacing;
                        parameters.RingDashOffset = targetRingOffset;
                        parameters.PolygonIsFilled = true;
                    } else if(referenceAircraft != _currentlySelectAircraft) {
                        parameters.RingIsDashed = true;
                        parameters.RingDashSize = ringDashSize;
                        parameters.PolygonIsFilled = false;
                    } else {
                        parameters.PolygonIsFilled = true;
                    }
                }

                PlaceSilhouette(referenceAircraft, parameters, paintGhost);   // Create ac
            } else {
                // Shapes draw state is global and carries over between calls, so it is cleared
                // before each aircraft's immediate-mode drawing.
                Shapes.Draw.ResetAllDrawStates();
                Shapes.Draw.ZTest = zTest;
                Shapes.Draw.BlendMode = HeightStickBlendMode;
                Shapes.Draw.ZOffsetFactor = zoffsetfactor;
                Shapes.Draw.LineGeometry = Shapes.LineGeometry.Volumetric3D;
                Shapes.Draw.ThicknessSpace = Shapes.ThicknessSpace.Pixels;
                Shapes.Draw.Thickness = stickThickness;
                // Stick from the pose, shifted by the possibly mirrored start offset, down or up
                // to the grid foot.
                Shapes.Draw.Line(aircraftPosition + heightstickStartPos, navgridCenter, sectColour);



                if(_opt_displayAltTickmarks) {
                    Transform scamTransform = ScrambleEngineManager.ScrambleCam_Game.transform;

                    // Horizontal vector perpendicular to the game camera's forward, so tick marks
                    // cross the stick on screen. Its length shrinks as the camera pitches toward
                    // vertical.
                    Vector3 radiusPoint = Vector3.Cross(Vector3.up, scamTransform.forward);
                    Vector3 cp = aircraftPosition + (radiusPoint * _altTickRadius);
                    Vector3 cn = aircraftPosition + (-radiusPoint * _altTickRadius);

                    Shapes.Draw.Thickness = stickThickness * _altTickThicknessRatio;
                    if(_opt_altTicksRelativeToNavgrid) {
                        // Counts whole intervals above the grid. For example, 650 above the grid
                        // with an interval of 200 gives ticks at 200, 400 and 600 above it. A pose
                        // below the grid gives a negative count and no ticks.
                        int below = (int)(Mathf.Floor((aircraftPosition.y - navgridCenter.y) / _altTickInterval));
                        for(int i = 0; i < below; i++) {
                            float altAdd = navgridCenter.y + (_altTickInterval * (1 + i));
                            cp.y = altAdd;
                            cn.y = altAdd;
                            Shapes.Draw.Line(cn, cp, sectColour);
                        }

                    } else {
                        // Absolute mode puts ticks at multiples of the interval between the grid
                        // and the aircraft. For example, grid 150 and aircraft 650 give ticks at
                        // 200, 400 and 600.
                        int abovestart = (int)(Mathf.Ceil(navgridCenter.y / _altTickInterval));
                        int below = (int)(Mathf.Floor((aircraftPosition.y) / _altTickInterval));
                        for(int i = abovestart; i < below + 1; i++) {
                            float altAdd = i * _altTickInterval;
                            cp.y = altAdd;
                            cn.y = altAdd;
                            Shapes.Draw.Line(cn, cp, sectColour);
                        }
                    }

                }

                // Add rings around the target and selected aircraft
                if(_currentlySelectAircraft != null && referenceAircraft == _currentlySelectAircraft.MyTarget) {

                    Shapes.Draw.ZTest = zTest;
                    Shapes.Draw.BlendMode = HeightStickBlendMode;
                    Shapes.Draw.ZOffsetFactor = zoffsetfactor;

                    if(!_opt_hideDiscs) {
                        Shapes.Draw.UseDashes = true;
                        Shapes.Draw.DashType = DashType.Basic;
                        Shapes.Draw.DashSpacing = targetRingSpacing;
                        Shapes.Draw.DashOffset = targetRingOffset;
                        Shapes.Draw.DashSize = ringDashSize;
                        Shapes.Draw.Ring(navgridCenter, Vector3.up, ringRadius, ringThickness, sectColour);
                    }


                    // Create Silouhettes
                    Shapes.Draw.Matrix = Matrix4x4.TRS(navgridCenter, Quaternion.Euler(90f, aircraftPose.eulerAngles.y, 0f), finalSilhouetteScale);

                    Shapes.Draw.UseGradientFill = true;
                    Shapes.Draw.GradientFillSpace = FillSpace.Local;
                    Shapes.Draw.GradientFillColorStart = new Color(0f, 0f, 0f, 0f);
                    Shapes.Draw.GradientFillColorEnd = sectColour;
                    Shapes.Draw.GradientFillRadialRadius = silhouetteFill;
                    Shapes.Draw.GradientFillRadialOrigin = Vector3.zero;
                    Shapes.Draw.Polygon(_polyPath);
                    Shapes.Draw.Polyline(_polyLinePath, true, silhouetteThickness, sectColour);
                } else if(referenceAircraft != _currentlySelectAircraft) {
                    Shapes.Draw.ZTest = zTest;
                    Shapes.Draw.BlendMode = HeightStickBlendMode;
                    Shapes.Draw.ZOffsetFactor = zoffsetfactor;

                    if(!_opt_hideDiscs) {
                        Shapes.Draw.UseDashes = true;
                        Shapes.Draw.DashType = DashType.Basic;
                        Shapes.Draw.DashSpacing = targetRingSpacing;
                        Shapes.Draw.DashOffset = targetRingOffset;
                        Shapes.Draw.DashSize = ringDashSize;
                        Shapes.Draw.Ring(navgridCenter, Vector3.up, ringRadius, ringThickness, sectColour);
                    }

                    Shapes.Draw.Matrix = Matrix4x4.TRS(navgridCenter, Quaternion.Euler(90f, aircraftPose.eulerAngles.y, 0f), finalSilhouetteScale);
                    Shapes.Draw.Polyline(_polyLinePath, true, silhouetteThickness, sectColour);
                } else { // Position and scale the silhouette, draw the polygon and polyline
                    // The selected aircraft itself: state is reset first, so its ring is drawn
                    // solid, then the gradient-filled silhouette and outline follow.
                    Shapes.Draw.ResetAllDrawStates();
                    Shapes.Draw.ZTest = zTest;
                    Shapes.Draw.BlendMode = HeightStickBlendMode;
                    Shapes.Draw.ZOffsetFactor = zoffsetfactor;

                    if(!_opt_hideDiscs) {
                        Shapes.Draw.Ring(navgridCenter, Vector3.up, ringRadius, ringThickness, sectColour);
                    }
                    Shapes.Draw.Matrix = Matrix4x4.TRS(navgridCenter, Quaternion.Euler(90f, aircraftPose.eulerAngles.y, 0f), finalSilhouetteScale);

                    Shapes.Draw.UseGradientFill = true;
                    Shapes.Draw.GradientFillSpace = FillSpace.Local;
                    Shapes.Draw.GradientFillColorStart = new Color(0f, 0f, 0f, 0f);
                    Shapes.Draw.GradientFillColorEnd = sectColour;
                    Shapes.Draw.GradientFillRadialRadius = silhouetteFill;
                    Shapes.Draw.GradientFillRadialOrigin = Vector3.zero;
                    Shapes.Draw.Polygon(_polyPath);
                    Shapes.Draw.Polyline(_polyLinePath, true, silhouetteThickness, sectColour);
                }

                //  ID Badges  //
                Shapes.Draw.ResetAllDrawStates();
                Shapes.Draw.ZTest = zTest;
                Shapes.Draw.BlendMode = BadgeBlendMode;
                Shapes.Draw.ZOffsetFactor = zoffsetfactor;
                // This check fails only when drawing the ghost of the selected aircraft during
                // review at history frame 10 or earlier.
                if(paintGhost && !Airspace.InReview() || (!paintGhost || (referenceAircraft != _currentlySelectAircraft || (paintGhost && Airspace.InReview() && HistoryScrubber.GetCurrentFrame() > 10)))) {

                    Quaternion badgeBillboardRotation = Quaternion.LookRotation(aircraftPosition + badgePosOffset - cam.transform.position, Vector3.up);
                    if(_opt_showIDBadges) {


                        Color idColour = palette._groupBadgeColors.ImageColor2;
                        string idText = string.Format("{0}-{1}", referenceAircraft.info.squadronID, referenceAircraft.info.sectionID);
                        // Draw ID Badge for AI
                        Shapes.Draw.Rectangle(aircraftPosition + badgePosOffset, badgeBillboardRotation, badgeSize, 2f, idColour); // << Badge Rect
                        Shapes.Draw.Text(aircraftPosition + badgePosOffset, badgeBillboardRotation, idText, idFontSize, idFont, Color.white); // Fill Badge with characters
                    }
                    if(_opt_showPilotNames) {
                        string fullName =  referenceAircraft._pilot.Name;
                        // Abbreviates the name to its first initial plus the text after the last
                        // space, so "Alex Grey" becomes "A. Grey" and a single word "Kim" becomes
                        // "K. Kim". The name must be non-empty, since its first character is read
                        // directly.
                        char firstCharOfFirstName = fullName[0];
                        int secondNameStartIndex = fullName.LastIndexOf(" ");
                        string secondNameFirstChar = string.Format("{0}. {1}", firstCharOfFirstName, fullName.Substring(secondNameStartIndex+1, fullName.Length - secondNameStartIndex-1));

                        // Draw PilotNames for AI
                        Shapes.Draw.Text(aircraftPosition + pilotNameOffset, badgeBillboardRotation, secondNameFirstChar, idFontSize/2f, idFont, Color.white); // Fill Badge with characters
                        Shapes.Draw.Rectangle(aircraftPosition + pilotNameOffset, badgeBillboardRotation, new Vector2(4, 1), 2f, new Color(.5f,.5f,.5f,.5f)); // << Badge Rect
                    }
                }


                // ReadPhysStateMarker for AI
                if(GameplayParameters.UI_RenderStatesOnPlanesInWorld) {
                    // Physics State Text
                    {
                        string text = BuildPhysStateString(referenceAircraft, paintGhost, g, aircraftPose);
                        Quaternion physstateTextRotation = Quaternion.LookRotation(aircraftPosition + phyStatTextOffset - cam.transform.position, Vector3.up);
                        Vector3 euls = physstateTextRotation.eulerAngles;
                        euls.x = 0;
                        physstateTextRotation = Quaternion.Euler(euls);
                        Shapes.Draw.Text(aircraftPosition + phyStatTextOffset, physstateTextRotation, text, physStateTextAlignment, physStateFontSize, idFont, Color.white);

                        Color altarrowcol, spdarrowcol;

                        float ghostStartY = 0;
                        float ghostEndY = 0;
                        float ghostStartSpeed = 0;
                        float ghostEndSpeed = 0;
                        if(g != null && g.GameplayStatesPredicted != null && g.GameplayStatesPredicted.Length > 0) {
                            ghostStartY = g.GameplayStatesPredicted[0].PhysicsStates.Position.y;
                            ghostEndY = g.GameplayStatesPredicted[g.GameplayStatesPredicted.Length-1].PhysicsStates.Position.y;
                            ghostStartSpeed = g.GameplayStatesPredicted[0].PhysicsStates.Velocity.magnitude;
                            ghostEndSpeed = g.GameplayStatesPredicted[g.GameplayStatesPredicted.Length-1].PhysicsStates.Velocity.magnitude;

                        } else {
                            // With no predicted states, the rest of this call colours the arrows
                            // as for the real aircraft. The change affects only this local copy of
                            // the flag.
                            paintGhost = false;
                        }
                        bool gameInReview = Airspace.GetMode() == AirspaceMode.Review;
                        if(paintGhost) {
                            if(gameInReview) {
                                altarrowcol = ghostStartY <= ghostEndY ? Color.green : Color.red;
                                spdarrowcol = ghostStartSpeed <= ghostEndSpeed ? Color.green : Color.red;
                            } else {
                                altarrowcol = (ghostStartY <= ghostEndY ? Color.green : Color.red);
                                spdarrowcol = ghostStartSpeed <= ghostEndSpeed ? Color.green : Color.red;
                            }


                        } else {
                            if(gameInReview) {
                                float currentSpeed = phyStates.Velocity.magnitude;
                                altarrowcol = ghostStartY <= ghostEndY ? Color.green : Color.red;
                                spdarrowcol = ghostStartSpeed <= currentSpeed ? Color.green : Color.red;
                            } else { // No red/green necessary
                                altarrowcol = Color.white;
                                spdarrowcol = Color.white;
                            }

                        }


                        // Altitude Arrow
                        Shapes.Draw.Matrix = Matrix4x4.TRS(aircraftPosition + phyStatAltArrowOffset, physstateTextRotation, Vector3.one * phyStatArrowScale);
                        Shapes.Draw.Polygon(altarrowcol == Color.red ? _physArrowDownPolyPath : _physArrowUpPolyPath, altarrowcol);

                        // Speed Arrow
                        Shapes.Draw.Matrix = Matrix4x4.TRS(aircraftPosition + phyStatSpeedArrowOffset, physstateTextRotation, Vector3.one * phyStatArrowScale);
                        Shapes.Draw.Polygon(spdarrowcol == Color.red ? _physArrowDownPolyPath : _physArrowUpPolyPath, spdarrowcol);
                    }
                }

                // Leaves the global Shapes state clean for the next aircraft or other drawers in
                // the same command.
                Shapes.Draw.ResetAllDrawStates();
            }




        } // End CreateHeightSticks



        /// <summary>
        /// Applies one parameter set to the pooled real or ghost silhouette of an aircraft. Both
        /// objects are instantiated from the aircraft's prefab the first time it is seen and reused
        /// afterwards.
        /// </summary>
        void PlaceSilhouette(Aircraft refAircraft, SilhouetteDrawParameters parameters, bool placingGhost) {
            // Instantiate the PlaneSilhouette
            if(!AircraftSilhouettes.ContainsKey(refAircraft)) {
                AircraftSilhouette af = GameObject.Instantiate(refAircraft.SilouettePrefab);
                AircraftSilhouettes.Add(refAircraft, af);

                AircraftSilhouette g = GameObject.Instantiate(refAircraft.SilouettePrefab);
                GhostSilhouettes.Add(refAircraft, g);


            }

            AircraftSilhouette silhouette = AircraftSilhouettes[refAircraft];

            if(placingGhost) {
                silhouette = GhostSilhouettes[refAircraft];
            }

            // Reactivates objects that HideGOBs or DisableRendering switched off.
            if(!silhouette.gameObject.activeSelf) {
                silhouette.gameObject.SetActive(true);
            }

            // Transform
            {
                // Position
                silhouette.transform.position = parameters.Position;

                // Rotation
                silhouette.transform.rotation = parameters.Rotation;

                // Scale
                silhouette.transform.localScale = parameters.OverallScale;
            }

            // Height Stick
            {
                Line line = silhouette.Heightstick;
                line.Thickness = parameters.HeightStickThickness;
                line.Start = parameters.HeightStickStartPos;
                line.End = parameters.HeightStickEndPos;
                line.Color = parameters.SilhouetteColor;
            }

            // Ring
            {
                Disc ring = silhouette.Ring;

                // Enabling / disabling the ring by setting it's gameobject
                // is massively more efficient than setting the thickness to 0
                if(_opt_hideDiscs) {
                    if(ring.gameObject.activeSelf) {
                        ring.gameObject.SetActive(false);    // Doesn't touch the components, just flips them off.
                    }
                } else {
                    ring.Color = parameters.SilhouetteColor;
                    ring.Thickness = parameters.RingThickness;
                    ring.Radius = parameters.RingRadius;

                    // Dashes
                    ring.Dashed = parameters.RingIsDashed;
                    if(parameters.RingIsDashed) {
                        ring.DashSize = parameters.RingDashSize;
                        ring.DashSpacing = parameters.RingDashSpacing;
                        ring.DashOffset = parameters.RingDashOffset;
                    }

                    // Reenable the ring if necessary
                    if(!ring.gameObject.activeSelf) {
                        ring.gameObject.SetActive(true);
                    }
                }
            }

            
            // Filled Polygon
            {
                // Fill
                Polygon filledPoly = silhouette.FilledPolygon;
                // Unfilled rings still keep the polygon's shape updated below; only its visibility
                // turns off.
                filledPoly.enabled = parameters.PolygonIsFilled;

                // Path
                filledPoly.SetPoints(PrefabLibrary.Instance().GetAircraftPolygon(refAircraft.info.airframeType).points);

                // Scale
                filledPoly.transform.localScale = parameters.SilhouetteScale;

                // Fill End Color
                // This makes intense sense when you consider that we're fading
                // the filled polygon in from the inside of the outline.
                if(parameters.PolygonIsFilled) {
                    filledPoly.FillColorEnd = parameters.SilhouetteColor;
                    filledPoly.FillRadialRadius = parameters.SilhouetteFillRadius;
                }
            }


            // Outline
            {
                Polyline outline = silhouette.Outline;
                outline.Color = parameters.SilhouetteColor;

                // Path
                outline.SetPoints(PrefabLibrary.Instance().GetAircraftPolygon(refAircraft.info.airframeType).points, null);

                // Scale
                outline.transform.localScale = parameters.SilhouetteScale;

                // Thickness
                outline.Thickness = parameters.PolylineThickness;
            }
            



            //
            //// Set the Aircraft ID Badge stuffs
            //
            {
                Rectangle badgeRect = silhouette.BadgeRectangle;
                TextMeshPro badgeText = silhouette.BadgeText;

                badgeRect.transform.position = parameters.badgePosition;
                badgeRect.transform.rotation = parameters.badgeBillboardRotation;
                badgeRect.Width = badgeSize.x;
                badgeRect.Height = badgeSize.y;
                badgeRect.CornerRadius = 2f;
                badgeRect.Color = parameters.BadgeColor;

                badgeText.transform.position = parameters.badgePosition;
                badgeText.transform.rotation = parameters.badgeBillboardRotation;
                badgeText.text = parameters.aircraftID;
                badgeText.fontSize = idFontSize;
                badgeText.font = idFont;
            }

            //
            //// Set the Physics State data
            //
            {
                TextMeshPro physStateText = silhouette.PhysStateText;
                physStateText.text = parameters.PhyStateTextString;
                physStateText.transform.rotation = parameters.physStateBillboardRotation;
                physStateText.transform.position = parameters.physStateTextOffset;
                physStateText.alignment = physStateTextAlignment.GetTMPAlignment();
                physStateText.fontSize = parameters.physStateFontSize;
                physStateText.font = parameters.idFont;

                // Arrows
                Polygon speedArrow = silhouette.SpeedArrowPolygon;
                Polygon altArrow = silhouette.AltitudeArrowPolygon;

                // The chosen path reference decides which source polygon's points are copied, so
                // both arrow polygons must be assigned for this to work.
                speedArrow.SetPoints(parameters.speedPathToUse == _physArrowUpPolyPath ? physArrowUpPolygon.points : physArrowDownPolygon.points);
                altArrow.SetPoints(parameters.altPathToUse == _physArrowUpPolyPath ? physArrowUpPolygon.points : physArrowDownPolygon.points);


                speedArrow.Color = parameters.physSpeedArrowCol;
                altArrow.Color = parameters.physAltArrowCol;
                
                speedArrow.transform.position = parameters._physStateSpeedArrowOffset;
                altArrow.transform.position = parameters._physStateAltArrowOffset;
                speedArrow.transform.localScale = parameters._physStateArrowSize;
                altArrow.transform.localScale = parameters._physStateArrowSize;
                speedArrow.transform.rotation = parameters.physStateBillboardRotation;
                altArrow.transform.rotation = parameters.physStateBillboardRotation;
            }
        }

        /// <summary>
        /// Builds the four-line text block, each line indented three spaces: speed, altitude,
        /// heading and ammo. Speed comes from the selected physics states, while altitude and
        /// heading come from the given transform.
        /// </summary>
        string BuildPhysStateString(Aircraft aircraft, bool useFinalState, Ghost ghost, Transform t) {
            AircraftPhysicsStates phyStates = GetPhysicsStates(aircraft, useFinalState, ghost);


            // Indicated airspeed converted from m/s to mph and truncated toward zero by the int
            // cast.
            string speedString = (((int)(FlightModel.IndicatedAirspeed(phyStates.Airspeed) * Constants.MpsToMph)).ToString() + "mph");


            // Get these altitudes in game units. Multiply met to feet here...
            string alt = (((int)(((t.position.y * this.altitudeScale + altitudeOffset) * Constants.MetersToFeet))).ToString() + "ft");

            Vector3 newForward = t.forward;
            newForward.y = 0;
            newForward.Normalize(); // close enough

            // One wrap pass only: negative headings gain 360 and headings above 360 lose 360.
            float finalEnglishAngleVal = t.eulerAngles.y;
            if(finalEnglishAngleVal < 0) {
                finalEnglishAngleVal += 360;
            } else if(finalEnglishAngleVal > 360) {
                finalEnglishAngleVal -= 360;
            }
            // Rounds to whole degrees, so 359.6 shows as "360".
            string headingString = string.Format("{0:0}", finalEnglishAngleVal);
            string ammoString = string.Format("Ammo: {0}", aircraft._shotsRemaining);
            // A negative shot count blanks the ammo line, leaving the fourth line as indentation
            // only.
            if(aircraft._shotsRemaining < 0) {
                ammoString = "";
            }
            string physString = string.Format("   {0}\n   {1}\n   {2}°\n   {3}",
                speedString,
                alt,
                headingString,
                ammoString
                );

            return physString;
        }

        /// <summary>
        /// Chooses which physics snapshot feeds the speed text: the live visible states for real
        /// poses, or a predicted state for ghosts.
        /// </summary>
        AircraftPhysicsStates GetPhysicsStates(Aircraft aircraft, bool useFinalState, Ghost ghost) {
            // Start by assuming we want the actual, visible states
            // (taken while the Aircraft was running its own physics)
            AircraftPhysicsStates phyStates = aircraft._visibleStates.PhysicsStates;

            // We have a no use case for using the first of the predicted frames
            // when we show the GHOST PHYS STATE MARKER, so: check and default to the last
            if(useFinalState && ghost != null) { 
                if(ghost.GameplayStatesPredicted != null && ghost.GameplayStatesPredicted.Length > 0) { // There could be no predicted states.
                    int which = ghost.GameplayStatesPredicted.Length - 1;
                    // In review the ghost shows its first predicted state instead of its last. An
                    // empty predicted array keeps the visible states.
                    if(Airspace.GetMode() == AirspaceMode.Review) {
                        which = 0;
                    }
                    phyStates = ghost.GameplayStatesPredicted[which].PhysicsStates;

                }
            }

            return phyStates;
        }



        /// <summary>
        /// Maps the airframe type to its cached fill path from Awake. Types without a case return
        /// null.
        /// </summary>
        Shapes.PolygonPath GetPolyPath(Aircraft aircraft) {
            switch(aircraft.info.airframeType) {
                case AirframeType.Spitfire: {
                        return _spit_silhouettePolyPath;
                    }

                case AirframeType.Me109: {
                        return _oneohnine_silhouettePolyPath;
                    }
                case AirframeType.Me110: {
                        return _oneten_silhouettePolyPath;
                    }

                case AirframeType.Hurricane: {
                        return _hurri_silhouettePolyPath;
                    }
                case AirframeType.Gladiator: {
                        return _gladiator_silhouettePolyPath;
                    }
                case AirframeType.Defiant: {
                        return _defiant_silhouettePolyPath;
                    }
                case AirframeType.Stuka: {
                        return _stuka_silhouettePolyPath;
                    }
            }


            return null;
        }

        /// <summary>
        /// Same mapping as GetPolyPath but for the cached outline paths, with null for airframe
        /// types without a case.
        /// </summary>
        Shapes.PolylinePath GetPolyLinePath(Aircraft aircraft) {
            switch(aircraft.info.airframeType) {
                case AirframeType.Spitfire: {
                        return _spit_silhouettePolyLinePath;
                    }
                case AirframeType.Me109: {
                        return _oneohnine_silhouettePolyLinePath;
                    }
                case AirframeType.Me110: {
                        return _oneten_silhouettePolyLinePath;
                    }
                case AirframeType.Hurricane: {
                        return _hurri_silhouettePolyLinePath;
                    }
                case AirframeType.Gladiator: {
                        return _gladiator_silhouettePolyLinePath;
                    }
                case AirframeType.Defiant: {
                        return _defiant_silhouettePolyLinePath;
                    }
                case AirframeType.Stuka: {
                        return _stuka_silhouettePolyLinePath;
                    }
            }


            return null;
        }

    } // End NavGrid

} // End Namespace
