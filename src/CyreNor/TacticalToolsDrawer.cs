/*
 * Draws the world-space tactical overlay for the game camera with the Shapes immediate-mode API.
 * In tactical and pre-match modes it draws per-section nameplates, then a compass: centre disc,
 * arc with heading ticks, range rings, cardinal lines and letters, and dashed sticks linking
 * camera height, grid height and sea level. Start binds the game camera, or destroys the object
 * when there is none. Update computes a fade scalar from the time since the last camera action,
 * and DrawShapes combines it with the camera's control mode to pick centre, radius and colours
 * each frame. Helper methods turn compass headings into arcs, ticks and triangle markers.
 */
using Shapes;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CyreNor {

    public class TacticalToolsDrawer : ImmediateModeShapeDrawer {
        /// <summary>
        /// This is the camera of the game ScrambleCam; DrawShapes ignores every other camera.
        /// </summary>
        Camera _renderCam;
        ScrambleCam _gameCam;

        #region Rendering Options
        [Header("Options")]
        [SerializeField] bool _opt_drawCompass = true;
        [SerializeField] bool _opt_drawCompassHeadings = true;
        [SerializeField] bool _opt_drawRangeRings = true;
        [SerializeField] bool _opt_drawCompassLines = true;
        [SerializeField] bool _opt_lockCompassToGrid = true;
        [SerializeField] bool _opt_extendCompassStickToSea = true;
        [SerializeField] float _compassAlpha2 = .5f; //These are just ref alphas for now
        [SerializeField] float _compassAlpha3 = .1f;
        [SerializeField] Color _param_compassRoseColor = Color.white;
        [SerializeField] float _compassRoseScale = 3.15f; // ratio of compass centroid to diameter
        [SerializeField] float _compassRoseTextPosScale = 3.5f; // ratio of compass centroid to diameter
        [SerializeField] float _compassTextSize = 30f;
        [SerializeField] float _camAltDiffThreshold = 50f;
        [SerializeField] float _refGraphicsAlpha = .3f;
        [SerializeField] float _param_extendedLineThicknessRatio = .5f;
        [SerializeField] float _param_aircraftControlMode_AltOffset = 20f;
        /// <summary>
        /// Multiplies both the compass radius and the heading text size in aircraft control mode;
        /// 0.3 shrinks them to 30 percent.
        /// </summary>
        [SerializeField][Range(.1f, 1f)] float _param_aircraftControlMode_compassScale = .3f;

        #endregion
        #region Section Labels
        [Header("Section Labels")]
        [SerializeField] bool _opt_renderSectionLabels = true;
        [SerializeField] float _param_iconOffsetPixels = 30f;
        [SerializeField] float _param_iconOffsetAngle_deg = 90f;
        /// <summary>
        /// Nameplate text size per 100 m of camera distance, so labels keep a similar screen size.
        /// At 500 m the style size is multiplied by 5 × 1.1 = 5.5.
        /// </summary>
        [SerializeField] float _param_nameplateScalePer100m = 1.1f;
        /// <summary>
        /// One TextElement per airspace section, index-aligned with Airspace.GetAllSections.
        /// </summary>
        List<TextElement> _ref_sectionTextElements = new List<TextElement>();
        #endregion

        #region Expanded Compass
        [Header("Expanded Compass Parameters")]
        [SerializeField] bool _opt_lockCompassToCentroid = true;
        [SerializeField] float _param_centroidCompassScale = 1.1f;
        [SerializeField] float _param_compassMinRadius_m = 600f;
        [SerializeField] float _param_tickRadiusRatio = .05f;
        [SerializeField] float _param_compassDashSize = 1f;
        [SerializeField] float _param_compassDashSpacing = 1f;
        [SerializeField] float _param_regionArcWidth = 40f;
        [SerializeField] float _param_arcBufferSize = 5f;
        /// <summary>
        /// Carrot sizes are fractions of the compass radius. With radius 600 and the defaults, the
        /// chevron base sits 660 out, its tip reaches 120 further, and it is 60 wide.
        /// </summary>
        [SerializeField] float _param_carrotLength_RadiusRatio = .2f;
        [SerializeField] float _param_carrotWidthRatio = .5f;
        [SerializeField] float _param_carrotOffsetRatio = 1.1f;
        [SerializeField] float _param_planeMarker_RadiusRatio = .1f;
        [SerializeField] float _param_incomingPlanesHeading = 270f;
        [SerializeField] Color _param_EnglandColor = Color.cyan;
        [SerializeField] Color _param_CompassColor = Color.white;
        [SerializeField] Color _param_FranceColor = Color.red;
        #endregion
        #region Visibility Control
        /// <summary>
        /// Fade multiplier in 0..1, written by Update and read by DrawShapes only in aircraft
        /// control mode with fading enabled.
        /// </summary>
        float _state_visibilityScalar = 1f;
        [SerializeField] bool _opt_fadeCompassOnMovement = true;
        [SerializeField] float _param_visibilityHoldTime = 1f;
        [SerializeField] float _param_visibilityFadeTime = 1f;
        #endregion

        [Header("Parameters")]
        [SerializeField] Vector3 _discEulers;
        [SerializeField] float _centroidDiscRadius;
        [SerializeField] float _compassDiscRadius;
        [SerializeField] float _compassThickness;
        [SerializeField] float _textFlattenAngle;
        [SerializeField] TextStyle _param_nameplateTextStyle;

        [SerializeField] bool _opt_RenderEscapeRegionColors = false;

        /// <summary>
        /// Resolves the game camera once. Without one nothing can be drawn, so the object destroys
        /// itself before _renderCam is set.
        /// </summary>
        void Start() {
            if (_gameCam == null) {
                _gameCam = ScrambleEngineManager.ScrambleCam_Game;
                if (_gameCam == null) {
                    Destroy(gameObject);
                    return;
                }
            }
            _renderCam = _gameCam._myCamera;
        }

        /// <summary>
        /// Keeps the compass fully visible for the hold time after the last camera action, then
        /// fades it linearly to zero. With hold 1 s and fade 1 s, 1.5 s after movement gives 0.5,
        /// and Lerp's clamping holds it at 0 from 2 s on.
        /// </summary>
        void Update() {
            float now = Time.time;
            float lastMovement = _gameCam.LastCameraActionTime;
            float timeFromMovement = now - lastMovement;
            if (timeFromMovement < _param_visibilityHoldTime) {
                _state_visibilityScalar = 1f;
            } else {
                float durationIntoFade = timeFromMovement - _param_visibilityHoldTime;

                _state_visibilityScalar = Mathf.Lerp(1f, 0f, durationIntoFade / _param_visibilityFadeTime);
            }
        }

        public override void DrawShapes(Camera preRenderCam) {
            // Shapes calls this for every rendering camera. Only the game camera gets the overlay,
            // queued at the BeforeImageEffects camera event.
            if (_renderCam == preRenderCam) {
                using (Draw.Command(preRenderCam, UnityEngine.Rendering.CameraEvent.BeforeImageEffects)) {
                    // Labels appear in tactical and pre-match modes, while the compass below
                    // treats only tactical mode as strategic.
                    bool isTacticalMode = _gameCam.TacticalControlMode || _gameCam.PreMatchControlMode;
                    if (_opt_renderSectionLabels && isTacticalMode) {
                        Draw.ResetAllDrawStates();
                        List<AirSection> sections = Airspace.GetAllSections;

                        //Create section TextElements
                        if (sections.Count != _ref_sectionTextElements.Count) {
                            //purge existing
                            for (int i = _ref_sectionTextElements.Count - 1; i >= 0; i--) {
                                // The list is rebuilt whenever the section count differs, so index
                                // i always pairs with section i. Existing elements are disposed
                                // before new ones are created.
                                _ref_sectionTextElements[i].Dispose();
                            }
                            _ref_sectionTextElements.Clear();
                            for (int i = 0; i < sections.Count; i++) {
                                _ref_sectionTextElements.Add(new TextElement());
                            }
                        }

                        for (int i = 0; i < sections.Count; i++) {
                            // Sections without live planes get no label. Otherwise the label sits
                            // at the first plane and reads as the plane count, an "x", and that
                            // plane's airframe type.
                            List<Aircraft> planes = sections[i].LivePlanes();
                            if (planes.Count > 0) {
                                Aircraft ac = planes[0];
                                TextElement te = _ref_sectionTextElements[i];
                                string textString = String.Format("{0}x {1}", planes.Count, ac.info.airframeType.ToString());
                                Vector3 acPos = ac._visibleStates.PhysicsStates.Position;
                                Vector3 screenIconPos = preRenderCam.WorldToScreenPoint(acPos);

                                Quaternion _shapesCamRotation = preRenderCam.transform.rotation;
                                // Draw.Matrix puts the origin at the aircraft and aligns the axes
                                // with the camera, so text drawn at a local offset faces the
                                // camera.
                                Draw.Matrix = Matrix4x4.TRS(acPos, _shapesCamRotation, Vector3.one); //correct drawing start

                                
                                // Rotating screen-up by -90 degrees about Z gives screen-right, so
                                // the defaults place the label 30 pixels right of the aircraft.
                                // The screen z from WorldToScreenPoint carries the aircraft's
                                // depth into ScreenToWorldPoint.
                                Vector3 screenOffsetVector = Quaternion.Euler(0, 0, -_param_iconOffsetAngle_deg) * Vector3.up * _param_iconOffsetPixels;
                                Vector3 screenTextPos = screenIconPos + screenOffsetVector;
                                Vector3 textPosWorld = preRenderCam.ScreenToWorldPoint(screenTextPos);
                                // Converts the world offset into the camera-aligned frame set on
                                // Draw.Matrix.
                                Vector3 offsetPlacement = Quaternion.Inverse(_shapesCamRotation) * (textPosWorld - acPos);

                                //determine scale
                                float dist = (textPosWorld - preRenderCam.transform.position).magnitude;
                                float iconScale = dist / 100f; // makes it per 100m basically.
                                float scalar = _param_nameplateScalePer100m * iconScale;
                                Color col = ac.MyPalette._reticleColors.MarkerColor1;

                                TextStyle subtextStyle = _param_nameplateTextStyle;
                                subtextStyle.size *= scalar;
                                Draw.TextStyle = subtextStyle;

                                Draw.Text(te, offsetPlacement, textString, col);
                            }
                        }
                    }

                    // Clears the nameplate matrix and text style before the compass is drawn in
                    // plain world space.
                    Draw.ResetAllDrawStates();
                    Color b = Color.white;
                    Color normalCompass = b;
                    Color altitudeScaleStick = normalCompass;
                    // Reference alpha for the altitude stick and the sea-level marker.
                    altitudeScaleStick.a = _refGraphicsAlpha;

                    bool isStrategicMode = _gameCam.TacticalControlMode;
                    bool isAircraftMode = _gameCam.AircraftControlMode;
                    float compRad = _compassDiscRadius;
                    float textSize = _compassTextSize;
                    // Stays 1 outside aircraft mode, so fading only affects the aircraft-control
                    // compass.
                    float visibilityCoef = 1f;
                    if (isAircraftMode && _opt_fadeCompassOnMovement) {
                        visibilityCoef = _state_visibilityScalar;
                    }
                    Color col_compassRose = _param_CompassColor.ScaleAlpha(visibilityCoef);
                    Color col_regionArcPrimary = _param_EnglandColor.ScaleAlpha(visibilityCoef);
                    Color col_regionArcSecondary = _param_EnglandColor.ScaleAlpha(visibilityCoef);
                    Color col_carrot = _param_compassRoseColor.ScaleAlpha(visibilityCoef);

                    //Camera position target
                    AirspaceExtents extents = Airspace.GetAirspaceExtents();
                    // The camera's movement parent anchors the altitude stick. definiteCenter
                    // keeps its x and z even after the compass moves to the airspace centroid.
                    Vector3 altScaleCenter = _gameCam.MovementParent.position;
                    Vector3 definiteCenter = altScaleCenter;
                    Vector3 compassCenterPos = altScaleCenter;
                    if (_opt_lockCompassToCentroid && isStrategicMode) {
                        compassCenterPos = extents.Centroid;
                        // The radius grows with the airspace but never drops below the minimum.
                        // Radius_Max 400 gives max(440, 600) = 600, while 1000 gives 1100.
                        compRad = Mathf.Max(extents.Radius_Max * _param_centroidCompassScale, _param_compassMinRadius_m); //once around = outer radius
                    }
                    if (_opt_lockCompassToGrid) {
                        // Grid locking puts the compass on the navgrid plane, whichever centre was
                        // chosen above.
                        compassCenterPos.y = Navgrid_Base.Instance.GetAltitude;
                    }



                    Vector3 compassStickBase = new Vector3(definiteCenter.x, compassCenterPos.y, definiteCenter.z);
                    // Camera height above the compass plane, taken before aircraft mode may lift
                    // the compass below.
                    float camAlt = altScaleCenter.y - compassCenterPos.y;

                    if (isAircraftMode) {
                        compRad = _param_aircraftControlMode_compassScale * _compassDiscRadius;
                        textSize = _param_aircraftControlMode_compassScale * _compassTextSize;

                        // Above twice the offset (40 m by default), the compass follows the camera
                        // at a fixed 20 m below it. Closer in, it stays on the plane chosen above.
                        if (camAlt > 2 * _param_aircraftControlMode_AltOffset) { //render at constant height to avoid line collision
                            compassCenterPos.y = _gameCam.MovementParent.position.y - _param_aircraftControlMode_AltOffset;
                        }
                    }
                    // The camera-height disc and dashed stick appear only in tactical mode, and
                    // only when the camera is more than the threshold (50 m by default) above the
                    // compass plane.
                    bool displayAltitudeMarker = camAlt > _camAltDiffThreshold && isStrategicMode;

                    Quaternion discDir = Quaternion.Euler(_discEulers); //bleargh the . - i wanted to keep it relatice to the y axis but i need to do maths, 
                    // The centre discs are skipped in aircraft mode, where the compass may float
                    // just below the camera.
                    if (!isAircraftMode) {
                        Draw.Disc(compassStickBase, discDir, _centroidDiscRadius, normalCompass.ScaleAlpha(visibilityCoef));
                        if (displayAltitudeMarker) {
                            Draw.Disc(altScaleCenter, discDir, _centroidDiscRadius, altitudeScaleStick.ScaleAlpha(visibilityCoef));
                        }
                    }
                    if (_opt_extendCompassStickToSea) {
                        // Marks the point straight below the camera at sea level (y = 0).
                        Draw.Disc(new Vector3(definiteCenter.x, 0f, definiteCenter.z), discDir, _centroidDiscRadius, altitudeScaleStick.ScaleAlpha(visibilityCoef));
                    }
                    if (_opt_drawCompass) {
                        // From here on normalCompass carries the faintest alpha, which the outer
                        // range ring and the cardinal lines reuse.
                        normalCompass.a = _compassAlpha3;

                        // Region mode draws two solid arcs of the region width centred on headings
                        // A and B, with dashed compass arcs filling the gaps on either side, set
                        // apart by the buffer. With widths 40 and buffer 5, the solid arcs cover
                        // -20..20 and 140..180, and the dashed arcs cover 25..135 and 185..335.
                        if (_opt_RenderEscapeRegionColors) {
                            float A = 0f;// left minut edge of region
                            float halfArc = _param_regionArcWidth / 2f;
                            float lla = A - halfArc;
                            float lhea = A + halfArc;

                            DrawCompassArc(compassCenterPos, compRad, lla, lhea, col_regionArcSecondary);

                            DrawCompassCarrot(compassCenterPos, A, compRad, col_regionArcSecondary);

                            float B = 180f - 20f;
                            float rla = B - halfArc;
                            float rhea = B + halfArc;
                            DrawCompassArc(compassCenterPos, compRad, rla, rhea, col_regionArcPrimary);

                            lhea = lhea + _param_arcBufferSize;
                            rla = rla - _param_arcBufferSize;
                            DrawCompassArc(compassCenterPos, compRad, lhea, rla, col_compassRose, true);
                            rhea = rhea + _param_arcBufferSize;
                            // Adding 360 keeps the end heading above the start, so the last dashed
                            // arc runs forward from 185 to 335 instead of wrapping backwards.
                            lla = lla - _param_arcBufferSize + 360;
                            DrawCompassArc(compassCenterPos, compRad, rhea, lla, col_compassRose, true);

                        } else {
                            // Without regions, a single dashed circle runs the full 360 degrees
                            // with no end ticks.
                            DrawCompassArc(compassCenterPos, compRad, 0, 360, col_compassRose, true, false);
                        }

                    }
                    if (_opt_drawRangeRings) {
                        // Rings sit at two thirds and one third of the radius. The outer ring uses
                        // the faintest alpha only when the compass block above ran; otherwise it
                        // is opaque white.
                        Draw.Ring(compassCenterPos, discDir, compRad * 2 / 3f, _compassThickness, normalCompass.ScaleAlpha(visibilityCoef));
                        normalCompass.a = _compassAlpha2;
                        Draw.Ring(compassCenterPos, discDir, compRad * 1 / 3f, _compassThickness, normalCompass.ScaleAlpha(visibilityCoef));
                    }

                    if (_opt_drawCompass) { //Mark the Extents
                        // Cardinal line ends lie at compRad times the rose scale along world +Z,
                        // +X, -Z and -X, so north is world forward.
                        Vector3 N = compassCenterPos + Vector3.forward * compRad * _compassRoseScale;
                        Vector3 E = compassCenterPos + Vector3.right * compRad * _compassRoseScale;
                        Vector3 S = compassCenterPos + Vector3.back * compRad * _compassRoseScale;
                        Vector3 W = compassCenterPos + Vector3.left * compRad * _compassRoseScale;
                        if (_opt_drawCompassLines) {
                            Draw.Line(compassCenterPos, N, _compassThickness, normalCompass);
                            Draw.Line(compassCenterPos, E, _compassThickness, normalCompass);
                            Draw.Line(compassCenterPos, S, _compassThickness, normalCompass);
                            Draw.Line(compassCenterPos, W, _compassThickness, normalCompass);
                        }
                        Vector3 lineStart = altScaleCenter;
                        Vector3 lineEnd = compassStickBase;
                        // Dashes are switched on for both sticks and off again afterwards, so
                        // later Draw calls stay solid.
                        Draw.UseDashes = true;
                        if (displayAltitudeMarker && !isAircraftMode) {
                            Draw.Line(lineStart, lineEnd, _compassThickness, altitudeScaleStick.ScaleAlpha(visibilityCoef));
                        }
                        if (_opt_extendCompassStickToSea) {
                            // The sea-level stick continues down from the compass plane. In
                            // aircraft mode it starts at the navgrid altitude instead, because the
                            // compass may have been raised toward the camera.
                            lineStart = lineEnd;
                            if (isAircraftMode) {
                                lineStart.y = Navgrid_Base.Instance.GetAltitude;
                            }
                            lineEnd = new Vector3(definiteCenter.x, 0, definiteCenter.z);
                            // With the default ratio the sea-level stick is half the compass
                            // thickness.
                            float lineThickness = _compassThickness * _param_extendedLineThicknessRatio;
                            Draw.Line(lineStart, lineEnd, lineThickness, altitudeScaleStick.ScaleAlpha(visibilityCoef));
                        }
                        Draw.UseDashes = false;
                    }

                    if (_opt_drawCompassHeadings && _opt_drawCompass) {
                        Draw.Color = col_carrot;
                        // Letters sit just beyond the cardinal lines: 3.5 against 3.15 times the
                        // radius with the defaults.
                        float scale1 = compRad * _compassRoseTextPosScale;
                        Vector3 N = compassCenterPos + Vector3.forward * scale1;
                        Vector3 E = compassCenterPos + Vector3.right * scale1;
                        Vector3 S = compassCenterPos + Vector3.back * scale1;
                        Vector3 W = compassCenterPos + Vector3.left * scale1;

                        // Each letter is tipped by the flatten angle about X, then turned about Y
                        // by its own heading of 0, 90, 180 or 270.
                        Quaternion _flatten_rotation = Quaternion.AngleAxis(_textFlattenAngle, Vector3.right); //set -90 to fix image
                        Quaternion outRot = Quaternion.AngleAxis(0, Vector3.up) * _flatten_rotation;
                        Draw.Text(N, outRot, "N", textSize);
                        outRot = Quaternion.AngleAxis(90, Vector3.up) * _flatten_rotation;
                        Draw.Text(E, outRot, "E", textSize);
                        outRot = Quaternion.AngleAxis(180, Vector3.up) * _flatten_rotation;
                        Draw.Text(S, outRot, "S", textSize);
                        outRot = Quaternion.AngleAxis(270, Vector3.up) * _flatten_rotation;
                        Draw.Text(W, outRot, "W", textSize);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a compass arc between two headings, given in degrees clockwise from world forward,
        /// the way DrawCompassTick measures them. Both ends get ticks unless drawTicks is false.
        /// The disc rotation lays the arc flat so that arc angles match those headings after the 90
        /// degree shift. For example, heading 90 becomes arc angle 180 degrees and lands on world
        /// +X, exactly where its tick is drawn.
        /// </summary>
        void DrawCompassArc(Vector3 position, float arcRadius, float headingStart_deg, float headingEnd_deg, Color colorToDraw, bool dashArc = false, bool drawTicks = true) {
            //remap pos to angle
            Quaternion discDir = Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(180f, Vector3.up);
            float arcAngleStart_deg = headingStart_deg + 90;
            float arcAngleEnd_deg = headingEnd_deg + 90;
            float arcAngleStart_radians = arcAngleStart_deg * Mathf.Deg2Rad;
            float arcAngleEnd_radians = arcAngleEnd_deg * Mathf.Deg2Rad;

            //Shapes.Draw.configs
            Draw.Thickness = _compassThickness;
            // Thickness is left set after the arc, so the tick lines drawn below use it as well.
            Draw.UseDashes = dashArc;
            Draw.DashSize = _param_compassDashSize;
            Draw.DashSpacing = _param_compassDashSpacing;
            Draw.Arc(position, discDir, arcRadius, arcAngleStart_radians, arcAngleEnd_radians, colorToDraw);
            // Resets dashes so the ticks and any later lines are solid.
            Draw.UseDashes = false;

            if (drawTicks) {
                DrawCompassTick(position, headingStart_deg, arcRadius, colorToDraw);
                DrawCompassTick(position, headingEnd_deg, arcRadius, colorToDraw);
            }
        }

        /// <summary>
        /// A tick runs radially outward from the circle by the tick ratio. Radius 600 and ratio
        /// 0.05 give a 30-unit tick from 600 to 630.
        /// </summary>
        void DrawCompassTick(Vector3 centerPosition, float heading, float compassRadius, Color colorToDraw) {
            Vector3 innerOffset = Vector3.forward * compassRadius;
            Vector3 outerOffset = Vector3.forward * compassRadius * (1f + _param_tickRadiusRatio);
            Quaternion headingRot = Quaternion.Euler(0f, heading, 0f);
            Vector3 tickStart = centerPosition + headingRot * innerOffset;
            Vector3 tickEnd = centerPosition + headingRot * outerOffset;
            Draw.Line(tickStart, tickEnd, colorToDraw);
        }

        /// <summary>
        /// Draws an open chevron: two lines from the base corners to the tip, with the base left
        /// undrawn.
        /// </summary>
        void DrawCompassCarrot(Vector3 centerPosition, float heading, float compassRadius, Color colorToDraw) {
            Vector3[] centerPointAndHeadingVector = GenerateOutgoingTriangle_PosHeading(centerPosition, heading, compassRadius);
            Draw.Line(centerPointAndHeadingVector[0], centerPointAndHeadingVector[1], colorToDraw);
            Draw.Line(centerPointAndHeadingVector[2], centerPointAndHeadingVector[1], colorToDraw);
        }

        /// <summary>
        /// Draws three inward-pointing triangles for a group: one at the heading and two copies
        /// shifted outward and to either side by the marker scale, measured in the heading's frame.
        /// </summary>
        void DrawPlaneMarkers(Vector3 centerPosition, float heading, float compassRadius, Color colorToDraw, int planeCount) {
            Vector3[] centerPointAndHeadingVector = GenerateIncomingPlaneMarker_PosHeading(centerPosition, heading, compassRadius);

            //additional two planes
            Quaternion q1Rot = Quaternion.Euler(0f, heading, 0f);
            float planeQuadScale = PlaneMarkerScale(compassRadius);
            Vector3 p1 = q1Rot * (Vector3.forward * planeQuadScale + Vector3.right * planeQuadScale);
            Vector3 p2 = q1Rot * (Vector3.forward * planeQuadScale + Vector3.left * planeQuadScale);
            Vector3[] otherPlaneOne = new Vector3[] { centerPointAndHeadingVector[0] + p1, centerPointAndHeadingVector[1] + p1, centerPointAndHeadingVector[2] + p1 };
            Vector3[] otherPlaneTwo = new Vector3[] { centerPointAndHeadingVector[0] + p2, centerPointAndHeadingVector[1] + p2, centerPointAndHeadingVector[2] + p2 };


            DrawLineTriangleFromArray(centerPointAndHeadingVector, colorToDraw);
            DrawLineTriangleFromArray(otherPlaneOne, colorToDraw);
            DrawLineTriangleFromArray(otherPlaneTwo, colorToDraw);
        }

        /// <summary>
        /// Closes the outline by drawing all three edges, unlike the carrot.
        /// </summary>
        void DrawLineTriangleFromArray(Vector3[] triangle, Color colorToDraw) {
            Shapes.Draw.Line(triangle[0], triangle[1], colorToDraw);
            Shapes.Draw.Line(triangle[1], triangle[2], colorToDraw);
            Shapes.Draw.Line(triangle[2], triangle[0], colorToDraw);
        }

        /// <summary>
        /// Builds the outgoing carrot as [left base, tip, right base]. The base centre sits at the
        /// carrot offset beyond the radius, and the tip extends further outward along the heading,
        /// so the chevron points away from the compass.
        /// </summary>
        Vector3[] GenerateOutgoingTriangle_PosHeading(Vector3 centerPosition, float heading, float radiusScalar) {
            Quaternion headingRot = Quaternion.Euler(0f, heading, 0);
            Vector3 centerPoint = centerPosition + headingRot * Vector3.forward * radiusScalar * _param_carrotOffsetRatio;
            float centroidDistance = radiusScalar * _param_carrotLength_RadiusRatio;
            float halfArrowWidth = centroidDistance * _param_carrotWidthRatio / 2f;
            Vector3 tipOffset = Vector3.forward * centroidDistance;
            Vector3 leftOffset = Vector3.left * halfArrowWidth;
            Vector3 rightOffset = Vector3.right * halfArrowWidth;
            Vector3 outPos = headingRot * tipOffset;
            Vector3 otherOne = headingRot * leftOffset;
            Vector3 otherTwo = headingRot * rightOffset;
            Vector3 pointA = outPos + centerPoint;
            Vector3 pointB = otherOne + centerPoint;
            Vector3 pointC = otherTwo + centerPoint;

            return new Vector3[] { pointB, pointA, pointC };
        }

        float PlaneMarkerScale(float radiusScalar) {
            return radiusScalar * _param_planeMarker_RadiusRatio;
        }

        /// <summary>
        /// Uses the same point order as the carrot, but the tip sits at the base-centre position
        /// and the base lies one marker length further out, so the marker points toward the centre.
        /// Radius 600 gives a triangle 60 long and 30 wide with its tip at 660.
        /// </summary>
        Vector3[] GenerateIncomingPlaneMarker_PosHeading(Vector3 centerPosition, float heading, float radiusScalar) {
            Quaternion headingRot = Quaternion.Euler(0f, heading, 0);
            Vector3 centerPoint = centerPosition + headingRot * Vector3.forward * radiusScalar * _param_carrotOffsetRatio;
            float centroidDistance = PlaneMarkerScale(radiusScalar);
            float halfArrowWidth = centroidDistance * _param_carrotWidthRatio / 2f;
            Vector3 baseCentreOffset = Vector3.forward * centroidDistance;
            Vector3 tipOffset = Vector3.zero;
            Vector3 leftOffset = baseCentreOffset + Vector3.left * halfArrowWidth;
            Vector3 rightOffset = baseCentreOffset + Vector3.right * halfArrowWidth;
            Vector3 outPos = headingRot * tipOffset;
            Vector3 otherOne = headingRot * leftOffset;
            Vector3 otherTwo = headingRot * rightOffset;
            Vector3 pointA = outPos + centerPoint;
            Vector3 pointB = otherOne + centerPoint;
            Vector3 pointC = otherTwo + centerPoint;

            return new Vector3[] { pointB, pointA, pointC };
        }
    }
}
