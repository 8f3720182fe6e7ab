/*
 * Draws a pilot nameplate and a row of trait icons next to the selected aircraft, its ghost or the
 * midpoint of its predicted flight path, and draws them only for the game camera captured in
 * Start. Each frame, DrawShapes collects the pilot's traits that are not always active and
 * currently evaluate true. It then builds a drawing frame centred on the chosen location and
 * facing the camera, offsets items in screen pixels and converts them back into that frame.
 * SetEnabled gates all drawing, and ResetFadeTween restarts the alpha fade that the shapes read
 * through _state_alphaToTween.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using DG.Tweening;
using Shapes;


namespace CyreNor
{
    public class PilotTraitUI_WorldSpace_Shapes : ImmediateModeShapeDrawer
    {
        /// <summary>
        /// Chooses the anchor point that DrawShapes places the whole display around.
        /// </summary>
        public enum RenderLocation
        {
            SelectedAircraft,
            Ghost,
            FlightPath
        }
        [Header("Parameters")]
        [SerializeField] float _param_iconOffsetFromPosition = 30.0f;
        [SerializeField] float _param_iconOffsetAngle_deg = 90;
        [SerializeField] float _param_iconSize = 5;
        /// <summary>
        /// Icon pitch in screen pixels is size times ratio, e.g. 5 × 1.3 = 6.5 pixels between icon
        /// centres.
        /// </summary>
        [SerializeField] float _param_iconSpacingRatio = 1.3f;
        [SerializeField] Color _param_circleColor = Color.green;
        [SerializeField] Color _param_diamondColor = Color.red;
        [SerializeField] Color _param_triangleColor = Color.yellow;

        /// <summary>
        /// Nameplate placement in screen pixels relative to the first icon centre: with defaults,
        /// 35 up and 15 left.
        /// </summary>
        [SerializeField] float _param_verticalNameplateOffset = 35;
        [SerializeField] float _param_lateralNameplateOffset = -15;
        [SerializeField] TextStyle _param_nameplateTextStyle;
        [SerializeField] Color _param_nameplateTextColor = Color.white;
        /// <summary>
        /// Line thickness as a multiple of the rendered text height, so the bar behind the name is
        /// slightly taller than the text.
        /// </summary>
        [SerializeField] float _param_nameplateLineWidthRatio = 1.1f;
        
        [SerializeField] bool _opt_fadeGraphicsOut = true;

        [SerializeField] float _param_fadeIN_TweenTime = 0.5f;
        [SerializeField] float _param_tweenIntervalTime = 1f;
        [SerializeField] float _param_fadeOUT_TweenTime = 1f;

        [SerializeField] RenderLocation _param_renderLocation;

        /// <summary>
        /// Alpha written by the fade sequence; it starts at 1, so graphics are opaque until
        /// ResetFadeTween is first called.
        /// </summary>
        float _state_alphaToTween = 1f;
        Camera _ref_renderCamera;
        TextElement _ref_nameplateElement;
        bool _state_enabled;

        Sequence _tween_fadeSequence;

        void Start()
        {
            _ref_renderCamera = ScrambleEngineManager.ScrambleCam_Game._myCamera;
            _ref_nameplateElement = new TextElement();
        }

        public void SetEnabled(bool enabled)
        {
            this._state_enabled = enabled;
        }

        /// <summary>
        /// Kills any running sequence without completing it, so two fades never write the alpha at
        /// once, then restarts from 0. With defaults it fades in over 0.5 s, holds 1 s and fades
        /// out over 1 s, 2.5 s in total.
        /// </summary>
        public void ResetFadeTween()
        {
            _tween_fadeSequence?.Kill(false);
            _tween_fadeSequence = DOTween.Sequence();
            _state_alphaToTween = 0;
            _tween_fadeSequence.Append(	DOTween.To(x => _state_alphaToTween = x, 0,1, _param_fadeIN_TweenTime));
            _tween_fadeSequence.AppendInterval(_param_tweenIntervalTime);
            _tween_fadeSequence.Append(	DOTween.To(x => _state_alphaToTween = x, 1,0, _param_fadeOUT_TweenTime));
        }

        public override void DrawShapes(Camera preRenderCam)
        {
            // Shapes calls this for every rendering camera, so drawing happens only when enabled
            // and only for the game camera.
            if(_state_enabled == false) return;
            if(preRenderCam != _ref_renderCamera) return;

            using (Draw.Command(preRenderCam, UnityEngine.Rendering.CameraEvent.BeforeImageEffects))
            {
                Aircraft selectedAircraft = UIMaster._selectedAircraft;
                AircraftGameplayStates gp = selectedAircraft._visibleStates;
                Ghost ghost = selectedAircraft.GhostObject;
                // Counts traits that are not always active and currently evaluate true on the
                // visible states; this always equals simpleIconTypeList.Count, and one icon slot
                // is drawn per entry.
                int actualTraitListCount = 0;
                List<PilotTrait> traitsList = selectedAircraft._pilot.Traits;
                List<PilotTrait_SimpleIconType> simpleIconTypeList = new List<PilotTrait_SimpleIconType>();
                for (int i= 0; i < traitsList.Count; i++)
                {
                    var trait = traitsList[i];
                    if(trait.AlwaysActive) continue;
                    if(trait.EvaluateAgainstAircraft_VisibleStates(selectedAircraft) == true)
                    {
                        actualTraitListCount += 1;
                        simpleIconTypeList.Add(trait.LoadedDefinition.SimpleIconType);
                    }
                }

                // Clears state left by other drawers, then measures thickness and radii in pixels
                // so icons keep a constant screen size at any distance.
                Draw.ResetAllDrawStates();
                Draw.LineGeometry = LineGeometry.Billboard;
                Draw.RadiusSpace = ThicknessSpace.Pixels;
                Draw.ThicknessSpace = ThicknessSpace.Pixels;

                Vector3 iconLocation = gp.PhysicsStates.Position;
                switch(_param_renderLocation)
                {
                    case RenderLocation.SelectedAircraft:
                        iconLocation = gp.PhysicsStates.Position;
                        break;

                    case RenderLocation.Ghost:

                        iconLocation = ghost.MovingGhost.position;
                        break;

                    case RenderLocation.FlightPath:
                        // Middle predicted state: 9 states give index 4 and 10 give index 5.
                        int halfDist = ghost.GameplayStatesPredicted.Length / 2;
                        iconLocation = ghost.GameplayStatesPredicted[halfDist].PhysicsStates.Position;
                        break;
                }

                Quaternion cameraRotation = preRenderCam.transform.rotation;
                // Every shape position below is local to this frame, with its origin at the anchor
                // and its axes aligned with the camera.
                Draw.Matrix = Matrix4x4.TRS(iconLocation, cameraRotation, Vector3.one);

                // Rotating up by the negated angle about z: with 90° and 30 this gives (30,0,0),
                // i.e. 30 world units to the camera's right once the camera rotation is applied.
                Vector3 iconOffset = Quaternion.Euler(0,0,-_param_iconOffsetAngle_deg) * Vector3.up * _param_iconOffsetFromPosition; 
                Vector3 iconOffsetCenterPosition_WORLDSPACE = iconLocation + cameraRotation * iconOffset;
                // The screen point keeps its depth in z, so later ScreenToWorldPoint calls stay on
                // the same depth as the first icon.
                Vector3 iconOffsetCenterPosition_SCREENSPACE = preRenderCam.WorldToScreenPoint(iconOffsetCenterPosition_WORLDSPACE);

                Vector3 iconOffsetStep = Vector3.right * _param_iconSize * _param_iconSpacingRatio;

                float dotRadius = _param_iconSize/2.0f;

                Vector3 nameplateLocalOffset = Vector3.up * _param_verticalNameplateOffset + Vector3.right * _param_lateralNameplateOffset;
                Vector3 nameplateSceenPosition = iconOffsetCenterPosition_SCREENSPACE + nameplateLocalOffset;
                Vector3 nameplateWorldPosition = preRenderCam.ScreenToWorldPoint(nameplateSceenPosition);
                // Converts the world position back into the camera-aligned local frame set in
                // Draw.Matrix.
                Vector3 nameplateMatrixOffset = Quaternion.Inverse(cameraRotation) * (nameplateWorldPosition - iconLocation);

                Color nameplateTextColor = _param_nameplateTextColor;
                Draw.TextStyle = _param_nameplateTextStyle;
                string teamName = selectedAircraft._pilot.ShortName;
                if(_opt_fadeGraphicsOut)
                {
                    nameplateTextColor.a = _state_alphaToTween;
                }
                // This first draw fills the text element, so its rendered width and height can be
                // read for the background line.
                Draw.Text(_ref_nameplateElement, nameplateMatrixOffset, teamName, nameplateTextColor);
                float teamNameWidth = _ref_nameplateElement.Tmp.renderedWidth;
                float teamNameHeight = _ref_nameplateElement.Tmp.renderedHeight;
                Color nameplateLineColor = selectedAircraft.MyPalette._reticleColors.MarkerColor1;
                if(_opt_fadeGraphicsOut)
                {
                    nameplateLineColor.a = _state_alphaToTween;
                }

                // The line starts half the text height below the text position and runs one text
                // width to the right, thick enough to sit behind the name.
                Vector3 lineStart = nameplateMatrixOffset + Vector3.down * teamNameHeight/2f;
                Vector3 lineOffset = Vector3.right * teamNameWidth; 
                Vector3 lineEnd = lineStart + lineOffset;
                Draw.Thickness = teamNameHeight * _param_nameplateLineWidthRatio;
                Draw.LineEndCaps = LineEndCap.Square;
                Draw.Line(lineStart, lineEnd, nameplateLineColor);

                // Drawn again after the line so the name ends up on top of it.
                Draw.Text(_ref_nameplateElement, nameplateMatrixOffset, teamName, nameplateTextColor);

                for(int i = 0 ; i < actualTraitListCount; i++)
                {
                    // Icon i sits i steps right of the first icon centre in screen pixels; with
                    // defaults, the third icon is at +13 pixels.
                    nameplateSceenPosition = iconOffsetCenterPosition_SCREENSPACE + iconOffsetStep * i;
                    nameplateWorldPosition = preRenderCam.ScreenToWorldPoint(nameplateSceenPosition);
                    nameplateMatrixOffset = Quaternion.Inverse(cameraRotation) * (nameplateWorldPosition - iconLocation);

                    PilotTrait_SimpleIconType simpleIconType = simpleIconTypeList[i];
                    // 30 degrees in radians (π/6 ≈ 0.524), passed as the triangle's rotation.
                    float halfToRotateTriangle = 360f/12 /180 * Mathf.PI;
                    nameplateTextColor = Color.white;
                    float alpha = 1.0f;
                    // Icons fade only during planning and otherwise stay fully opaque, while the
                    // nameplate fades whenever the option is on.
                    if(_opt_fadeGraphicsOut && Airspace.InPlanning() == true)
                    {
                        alpha = _state_alphaToTween;
                    }

                    switch(simpleIconType)
                    {
                        case PilotTrait_SimpleIconType.Circle:
                            nameplateTextColor = _param_circleColor;
                            nameplateTextColor.a = alpha;
                            Draw.Disc(nameplateMatrixOffset, dotRadius, nameplateTextColor);
                            break;
                            
                        case PilotTrait_SimpleIconType.Diamond:
                            // The side count is a persistent draw state, so each polygon case sets
                            // it before drawing.
                            Draw.RegularPolygonSideCount = 4;
                            nameplateTextColor = _param_diamondColor;
                            nameplateTextColor.a = alpha;
                            Draw.RegularPolygon(nameplateMatrixOffset, dotRadius, 0, nameplateTextColor);
                            break;

                        case PilotTrait_SimpleIconType.Triangle:
                            Draw.RegularPolygonSideCount = 3;
                            nameplateTextColor = _param_triangleColor;
                            nameplateTextColor.a = alpha;
                            Draw.RegularPolygon(nameplateMatrixOffset, dotRadius, halfToRotateTriangle, nameplateTextColor);
                            break;

                        // An unknown icon type draws nothing but still takes its slot, leaving a
                        // gap in the row.
                        default:
                            break;
                    }
                }

            }
        }
    }
}
