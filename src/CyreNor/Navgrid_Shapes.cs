/*
 * Draws per-aircraft overlays for the navigation grid with the Shapes immediate-mode API. It draws
 * a heading arrow on the grid under each plane that has not escaped, a vertical heightstick with
 * altitude ticks for each controlled plane, and a dashed escape ring around the selected aircraft
 * or its nearest enemy. Navgrid_Base controls it by calling SetEnabled with its hidden state and
 * SetGridAltitude every Update, and every shape is placed at that altitude. Two handlers on the
 * selected-object event keep the selected aircraft in two fields: the ring and pilot-mode culling
 * read one, and the arrow fill reads the other.
 */
using System.Collections.Generic;
using CyreNor;
using Shapes;
using UnityEngine;

namespace CyreNor
{
    public class Navgrid_Shapes : ImmediateModeShapeDrawer
    {
        #region Parameters

        [Header("Options")]
        [SerializeField] private bool _opt_drawHeightsticks = true;
        [SerializeField] private bool _opt_drawMarkers = true;
        [SerializeField] private bool _opt_drawBoundaryAsCircle = true;
        [SerializeField] private bool _opt_renderEscapeOnNearestEnemy = true;
        [SerializeField] private bool _opt_cullInPilotMode = true;

        [Header("Parameters")]
        [SerializeField] private float _param_heightstickDropAlt = 5f;
        /// <summary>
        /// Vertical gap between altitude ticks, counted upward from the grid.
        /// </summary>
        [SerializeField] private float _param_altTickSpacing = 100f;
        /// <summary>
        /// Half-length factor for each tick; the actual half-length also depends on camera pitch,
        /// as explained in DrawHeightsticks.
        /// </summary>
        [SerializeField] private float _param_altTickRadius = 10f;
        [SerializeField] private float _param_testBoundaryRadius = 500f;
        /// <summary>
        /// In aircraft control mode with culling on, planes farther than this from the selected
        /// aircraft get no heightstick.
        /// </summary>
        [SerializeField] private float _param_pilotModeCullDistance = 600f;

        [Header("Shapes Settings")]
        [SerializeField] private float _shapes_heightstickThickness = 3f;
        /// <summary>
        /// Ticks are this many times thicker than the stick line.
        /// </summary>
        [SerializeField] private float _shapes_altTickThicknessRatio = 3f;
        [SerializeField] private float _shapes_silhouetteThickness = 1f;
        /// <summary>
        /// Radius, in the arrow's local space, at which the selected arrow's radial gradient
        /// reaches full colour.
        /// </summary>
        [SerializeField] private float _shapes_silhouetteFillRatio = .8f;
        /// <summary>
        /// Uniform scale for the arrow shapes, applied through the draw matrix.
        /// </summary>
        [SerializeField] private float _shapes_silhouetteScalar = 10f;

        #endregion

        #region State

        /// <summary>
        /// Game camera captured in Start; DrawShapes does nothing for any other camera.
        /// </summary>
        private Camera _renderCamera;
        private bool _enabled;
        /// <summary>
        /// Fill path and outline path, both built in Start from the same arrow polygon.
        /// </summary>
        private Shapes.PolygonPath _state_arrowPolygonPath = new Shapes.PolygonPath();
        private Shapes.PolylinePath _state_arrowPolylinePath = new Shapes.PolylinePath();
        /// <summary>
        /// Selected aircraft, or null when the selection is not an aircraft; read by the escape
        /// ring and by pilot-mode culling.
        /// </summary>
        private Aircraft _ref_selectedAircraft;

        /// <summary>
        /// Holds the same value as _ref_selectedAircraft but is set by the other handler; read only
        /// to decide which arrow gets the gradient fill.
        /// </summary>
        private Aircraft _state_currentlySelectedAircraft;

        /// <summary>
        /// Grid height pushed in by Navgrid_Base every Update.
        /// </summary>
        private float _state_gridAltitude;
        #endregion

        #region Unity Methods

        private void Start()
        {

            // Two handlers are subscribed to the same event. Both track the selected aircraft, and
            // both are unsubscribed in OnDestroy.
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
            _renderCamera = ScrambleEngineManager.ScrambleCam_Game._myCamera;

            // This can be done at Start() because the probably rarely update
            Polygon arrowPolygon = PrefabLibrary.Instance().GetArrowPolygon();
            _state_arrowPolygonPath = PrefabLibrary.Instance().GetPolyPath(arrowPolygon);
            _state_arrowPolylinePath = PrefabLibrary.Instance().GetPolylinePath(arrowPolygon);
            SelectionTargettingController.OnSelectedObjectChanged += SetSelectedAircraft;
        }
        private void OnDestroy()
        {
            // Both handlers are removed so the static event stops calling into a destroyed drawer.
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
            SelectionTargettingController.OnSelectedObjectChanged -= SetSelectedAircraft;
        }
        private void SetSelectedAircraft(MonoBehaviour selectedObject)
        {
            if (selectedObject is Aircraft)
            {
                _ref_selectedAircraft = selectedObject as Aircraft;
            }
            else
            {
                _ref_selectedAircraft = null;
            }
        }

        public void HandleSelectedObjectChanged(MonoBehaviour selectedObject)
        {
            if (selectedObject is Aircraft)
            {
                _state_currentlySelectedAircraft = selectedObject as Aircraft;
            }
            else
            {
                _state_currentlySelectedAircraft = null;
            }
        }
        #endregion

        #region Methods

        #region Pub

        public void SetEnabled(bool enabledInput)
        {
            _enabled = enabledInput;
        }

        public void SetGridAltitude(float gridAltitude)
        {
            _state_gridAltitude = gridAltitude;
        }
        #endregion

        public override void DrawShapes(Camera preRenderCam)
        {
            if (!_enabled)
            {
                return;
            }

            var extents = Airspace.GetAirspaceExtents();

            // ALWAYS SET THE PRE RENDER CAM
            if (preRenderCam != _renderCamera) return;
            // The command is queued before image effects, so the overlays are drawn before the
            // camera's image effects are applied.
            using (Shapes.Draw.Command(preRenderCam, UnityEngine.Rendering.CameraEvent.BeforeImageEffects))
            {
                // The same live-plane list that Navgrid_Base reads; markers skip escaped planes
                // and heightsticks skip uncontrolled ones.
                List<Aircraft> planes = Airspace.LivePlanes_Review();

                if (_opt_drawMarkers)
                {
                    DrawMarkers(planes);
                }
                if (_opt_drawHeightsticks)
                {
                    DrawHeightsticks(planes);
                }
                // The ring appears only while the selected aircraft requests an escape and the
                // match is not in Postmatch.
                if (_opt_drawBoundaryAsCircle && _ref_selectedAircraft != null && _ref_selectedAircraft.ControlInputCommands.TryEscape && MatchManager.CurrentMatchState != MatchState.Postmatch)
                {
                    // Clears the matrix and settings left by the heightstick pass before the ring
                    // sets its own.
                    Shapes.Draw.ResetAllDrawStates();
                    Vector3 playerPos = _ref_selectedAircraft._visibleStates.PhysicsStates.Position;

                    Vector3 renderCentre = playerPos;

                    Vector3 enemyPos = Airspace.GetNearestEnemyPosition(_ref_selectedAircraft);
                    if (_opt_renderEscapeOnNearestEnemy)
                    {
                        // The ring is centred on the nearest enemy when the option is on,
                        // otherwise on the selected aircraft; the colour test below uses the same
                        // two positions either way.
                        renderCentre = enemyPos;
                    }
                    Vector3 boundaryPosition = new Vector3(renderCentre.x, _state_gridAltitude, renderCentre.z);
                    // A 90° turn about X lays the ring flat on the horizontal grid plane.
                    Quaternion rotation = Quaternion.AngleAxis(90, Vector3.right);
                    Draw.Matrix = Matrix4x4.TRS(boundaryPosition, rotation, Vector3.one);
                    Draw.LineGeometry = Shapes.LineGeometry.Volumetric3D;
                    Draw.ThicknessSpace = ThicknessSpace.Pixels;

                    Draw.UseDashes = true;

                    // Three times the heightstick thickness, measured in pixels.
                    float thickness = _shapes_heightstickThickness * 3;
                    float radius = Airspace.EscapeDistance;

                    Shapes.DiscColors color = Color.red;
                    Vector2 p0 = new Vector2(playerPos.x, playerPos.z);
                    Vector2 p1 = new Vector2(enemyPos.x, enemyPos.z);

                    // Distance is measured in the horizontal plane only. Example: with an escape
                    // distance of 2000, an enemy 2500 away horizontally turns the ring green,
                    // while one 1500 away leaves it red, whatever the altitude difference.
                    if (Vector2.Distance(p0, p1) > radius)
                    {
                        color = Color.green;
                    }

                    Draw.Ring(radius, thickness, color);
                }
            }
        }

        /// <summary>
        /// Draws the heightstick ticks in space
        /// </summary>
        private void DrawHeightsticks(List<Aircraft> planes)
        {
            // Resets the states left by the marker pass, including its per-plane Draw.Matrix, so
            // the lines below are drawn in world space.
            Draw.ResetAllDrawStates();
            Draw.LineGeometry = Shapes.LineGeometry.Volumetric3D;
            Draw.ThicknessSpace = ThicknessSpace.Pixels;
            Draw.Thickness = _shapes_heightstickThickness;

            float altTickThickness = _shapes_heightstickThickness * _shapes_altTickThicknessRatio;
            foreach (Aircraft plane in planes)
            {
                // Heightsticks are drawn only for controlled planes.
                bool planeIsActive = plane._visibleStates.IsControlled;
                bool closeEnoughtToDraw = true;

                if (_opt_cullInPilotMode)
                {
                    if (ScrambleEngineManager.ScrambleCam_Game.AircraftControlMode) // Everything we're doing here is just for the in plane view
                    {
                        // Stop drawing things that are too far away to be relevant
                        Vector3 playerPos = _ref_selectedAircraft._simStates.PhysicsStates.Position;
                        Vector3 planePos = plane._simStates.PhysicsStates.Position;
                        // Culling compares simulation-state positions, while the drawing below
                        // uses visible-state positions.
                        if (_param_pilotModeCullDistance < (planePos - playerPos).magnitude)
                        {
                            closeEnoughtToDraw = false;
                        }
                    }
                }

                if (planeIsActive && closeEnoughtToDraw)
                {

                    // Reset for each plane because the previous plane's tick loop left the thicker
                    // tick value set.
                    Draw.Thickness = _shapes_heightstickThickness;

                    Vector3 point0 = plane._visibleStates.PhysicsStates.Position;
                    // The stick runs from the grid straight up to just below the plane, at the
                    // plane's own x and z.
                    Vector3 columnPoint0 = new Vector3(point0.x, _state_gridAltitude, point0.z);

                    float point1Y = point0.y - _param_heightstickDropAlt;
                    Vector3 columnPoint1 = new Vector3(point0.x, point1Y, point0.z);

                    Color color = plane.MyPalette._heightStickColors.HigherThanColor;
                    Draw.Line(columnPoint0, columnPoint1, color);

                    // Draw the alt ticks
                    Transform camT = ScrambleEngineManager.ScrambleCam_Game.transform;
                    // The cross product of up and the camera's forward direction is horizontal and
                    // perpendicular to the view, so ticks face the camera. It is not normalised,
                    // so tick length shrinks as the camera pitches toward straight up or straight
                    // down.
                    Vector3 crossNormal = Vector3.Cross(Vector3.up, camT.forward);

                    Vector3 tickPoint0 = columnPoint0 + crossNormal * _param_altTickRadius;
                    Vector3 tickPoint1 = columnPoint0 + -crossNormal * _param_altTickRadius;

                    Draw.Thickness = altTickThickness;

                    // Ticks start one spacing above the grid and stop strictly below the plane.
                    // Example: with the grid at 50, the plane at 370 and spacing 100, ticks are
                    // drawn at 150, 250 and 350; a plane at 140 gets none.
                    float y = _state_gridAltitude + _param_altTickSpacing;
                    while (y < point0.y)
                    {
                        tickPoint0.y = y;
                        tickPoint1.y = y;
                        Draw.Line(tickPoint1, tickPoint0, color);

                        y += _param_altTickSpacing;
                    }
                }
            }
        }

        private void DrawMarkers(List<Aircraft> planes)
        {
            Draw.ResetAllDrawStates();

            // Scale is applied to entire object.
            Vector3 pointSize = Vector3.one * _shapes_silhouetteScalar;

            foreach (Aircraft plane in planes)
            {
                // Escaped planes get no arrow, matching the slots Navgrid_Base skips.
                if (plane._visibleStates.DamageStates.IsEscaped)
                {
                    continue;
                }
                AircraftPhysicsStates simState = plane._visibleStates.PhysicsStates;
                Color color = plane.MyPalette._heightStickColors.HigherThanColor;

                Vector3 position = new Vector3(simState.Position.x, _state_gridAltitude, simState.Position.z);

                // The flatten turn, applied first in local space, lays the arrow on the grid; the
                // heading yaw then turns it about world up.
                Quaternion yawRot = Quaternion.AngleAxis(simState.VelocityAngles.Heading, Vector3.up);
                Quaternion flattenRot = Quaternion.AngleAxis(90, Vector3.right);
                Quaternion rotation = yawRot * flattenRot;
                Draw.Matrix = Matrix4x4.TRS(position, rotation, pointSize);

                // Only the selected plane gets a filled arrow, fading from transparent at the
                // centre to its colour at the fill radius; every plane gets the outline.
                if (plane == _state_currentlySelectedAircraft)
                {
                    Draw.UseGradientFill = true;
                    Draw.GradientFillColorStart = new Color(0, 0, 0, 0);
                    Draw.GradientFillColorEnd = color;
                    Draw.GradientFillRadialOrigin = Vector3.zero;
                    Draw.GradientFillRadialRadius = _shapes_silhouetteFillRatio;
                    Draw.GradientFillSpace = FillSpace.Local;
                    Draw.Polygon(_state_arrowPolygonPath);
                }

                Draw.Polyline(_state_arrowPolylinePath, closed: true, thickness: _shapes_silhouetteThickness, color: color);
            }
        }
        #endregion
    }
}
