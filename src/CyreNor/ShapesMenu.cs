/*
 * A radial menu drawn each frame with the Shapes immediate-mode API. SetupMenu copies a list of
 * labels and callbacks and marks the menu open. While the menu is open, Update turns the stick
 * direction into a segment index, runs that segment's callback on Select and closes the menu on
 * Cancel. DrawShapes runs for each rendering camera and reads the same button list and active
 * index to draw one arc and one label per button, with the active arc in the selected colour.
 * Opening and closing are reported to ScrambleEngineManager.
 */
using Rewired;
using Shapes;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class ShapesMenu : ImmediateModeShapeDrawer
    {
        /// <summary>
        /// One menu entry: the label drawn on its arc and the action run when the entry is
        /// selected.
        /// </summary>
        public struct ShapesMenuButtonInfo
        {
            public string TextContent;
            public Action<string> Callback;
        }

        public struct ShapesMenuInputs
        {
            public Vector2 InputAxes;
            public bool SelectButton;
            public bool CancelButton;
        }

        [Header("Button Size")]
        [SerializeField]
        private float _param_arcOuterRadius = 1f;
        [SerializeField]
        private float _param_arcThickness = 1f;
        [SerializeField]
        private float _param_buttonTrim_deg = 2f;

        [Header("Font")]
        [SerializeField]
        private float _param_textRadius = 1f;
        [SerializeField]
        private float _param_fontSize = 30f;
        [SerializeField]
        private FontStyles _param_fontStyle = FontStyles.Bold;

        [Header("Colors")]
        [SerializeField]
        private Color _param_NeutralColor = Color.white;
        [SerializeField]
        private Color _param_SelectedColor = Color.red;

        /// <summary>
        /// The stick deadzone; below this magnitude, no segment is active.
        /// </summary>
        [SerializeField]
        [Range(.2f, 1f)]
        private float _param_axisMagToSelect;

        [Header("References")]
        [SerializeField]
        private Camera _ref_UIFXCamera = null;
        [SerializeField]
        private GameObject _ref_SampleGraphics = null;

        private bool _state_menuActive = false;
        private List<ShapesMenuButtonInfo> _state_buttonInfos = new List<ShapesMenuButtonInfo>();
        private ShapesMenuInputs _state_frameMenuInputs = default;
        /// <summary>
        /// -1 means no segment is under the stick; any other value is an index into
        /// _state_buttonInfos.
        /// </summary>
        private int _state_activeIdx = -1;

        public bool MenuIsActive => _state_menuActive;

        /// <summary>
        /// Destroys the sample graphics at runtime and, if no camera was assigned, falls back to
        /// ScrambleEngineManager.UIFXCamera; without a camera, DrawShapes never draws.
        /// </summary>
        private void Start()
        {
            if (_ref_SampleGraphics != null)
            {
                Destroy(_ref_SampleGraphics);
            }

            if (_ref_UIFXCamera == null)
            {
                _ref_UIFXCamera = ScrambleEngineManager.UIFXCamera;
            }

            if (_ref_UIFXCamera == null)
            {
                Debug.LogError("UIFX render camera is null!! " + name + " will not render!!");
            }
        }

        /// <summary>
        /// The entries are copied, so later changes to the caller's list do not reach the menu;
        /// _state_activeIdx is recomputed on the next Update.
        /// </summary>
        public void SetupMenu(List<ShapesMenuButtonInfo> buttonInfos)
        {
            _state_buttonInfos.Clear();
            _state_buttonInfos.AddRange(buttonInfos);

            _state_menuActive = true;
            ScrambleEngineManager.ReportRadialMenuActive(true);
        }

        public void CloseMenu()
        {
            _state_menuActive = false;
            _state_activeIdx = -1;

            ScrambleEngineManager.ReportRadialMenuActive(false);
        }

        public void ModifyMenuItem(int buttonIdx, ShapesMenuButtonInfo updatedButtonInfo)
        {
            // Only indices below Count are replaced; higher indices are ignored, and this never
            // changes the number of buttons.
            if (buttonIdx < _state_buttonInfos.Count)
            {
                _state_buttonInfos[buttonIdx] = updatedButtonInfo;
            }
        }

        private void Update()
        {
            if (_state_menuActive)
            {
                var menuHoriAxis = BrInput.Player.GetAxis(47);
                var menuVertAxis = BrInput.Player.GetAxis(48);
                Vector2 axes = new Vector2(menuHoriAxis, menuVertAxis);

                var pSelect = BrInput.Player.GetButtonDown(InputConsts.Actions.Select);
                var pCancel = BrInput.Player.GetButtonDown(InputConsts.Actions.Cancel);

                _state_frameMenuInputs = new ShapesMenuInputs
                {
                    InputAxes = axes,
                    SelectButton = pSelect,
                    CancelButton = pCancel
                };

                // Segments are centred on multiples of arcSpan, counted counterclockwise from up.
                // Adding half a segment turns these centred ranges into ranges that start at 0.
                // With 4 buttons, arcSpan is 90: pushing the stick left gives a SignedAngle of 90,
                // plus 45 is 135, and floor(135/90) is index 1, the segment that DrawShapes places
                // on the left.
                if (axes.magnitude > _param_axisMagToSelect)
                {
                    float arcSpan = 360f / _state_buttonInfos.Count;
                    float trim = arcSpan / 2f;

                    float shapesAngle = Vector2.SignedAngle(Vector2.up, axes) + trim;
                    shapesAngle = shapesAngle.Wrap360();

                    int selectedIdx = Mathf.FloorToInt(shapesAngle / arcSpan);

                    _state_activeIdx = selectedIdx;
                }
                else
                {
                    _state_activeIdx = -1;
                }

                // Select runs the callback with a null argument and leaves the menu open, so
                // closing is up to the callback. Cancel is checked only when Select was not
                // pressed in the same frame.
                if (pSelect)
                {
                    if (_state_activeIdx > -1)
                    {
                        _state_buttonInfos[_state_activeIdx].Callback.Invoke(null);
                    }
                }

                else if (pCancel)
                {
                    CloseMenu();
                }
            }
        }

        /// <summary>
        /// Converts an angle measured from up into one measured from the +x axis by adding 90
        /// degrees.
        /// </summary>
        private float AngleToShapesArcAngle(float angle)
        {
            return angle + 90;
        }

        public override void DrawShapes(Camera preRenderCam)
        {
            // Called for every camera, but only the UIFX camera draws; Draw.Matrix places the
            // radii and text positions in this object's local space.
            if (preRenderCam == _ref_UIFXCamera)
            {
                using (Draw.Command(preRenderCam, UnityEngine.Rendering.CameraEvent.BeforeImageEffects))
                {
                    Draw.ResetAllDrawStates();
                    Draw.Matrix = transform.localToWorldMatrix;
                    Draw.DiscGeometry = DiscGeometry.Flat2D;
                    Draw.ScaleMode = Shapes.ScaleMode.Uniform;

                    if (_state_menuActive)
                    {
                        int buttonCount = _state_buttonInfos.Count;
                        float arcSpan = 360f / buttonCount;
                        // Each arc is shortened by _param_buttonTrim_deg on both sides to leave a
                        // gap. With 4 buttons and 2 degrees, trim is 43, so button 1 spans 47 to
                        // 133 degrees from up.
                        float trim = (arcSpan / 2f) - _param_buttonTrim_deg;

                        Draw.Radius = _param_arcOuterRadius;
                        Draw.Thickness = _param_arcThickness;
                        Draw.ThicknessSpace = ThicknessSpace.Meters;

                        for (int idx = 0; idx < buttonCount; idx++)
                        {
                            float arcCenter = idx * arcSpan;

                            float arcStart = (arcCenter - trim);
                            float arcEnd = (arcCenter + trim);

                            Draw.Color = _param_NeutralColor;
                            if (idx == _state_activeIdx)
                            {
                                Draw.Color = _param_SelectedColor;
                            }

                            // After conversion, button 1 of 4 is drawn as an arc from 223 to 137
                            // degrees.
                            float arcStartAngle = AngleToShapesArcAngle(arcEnd);
                            float arcEndAngle = AngleToShapesArcAngle(arcStart);

                            Draw.Arc(arcStartAngle * Mathf.Deg2Rad, arcEndAngle * Mathf.Deg2Rad);
                        }

                        Draw.Color = Color.black;
                        Draw.FontSize = _param_fontSize;
                        Draw.FontStyle = _param_fontStyle;
                        for (int idx = 0; idx < buttonCount; idx++)
                        {
                            var arcCenter = idx * arcSpan;

                            ShapesMenuButtonInfo button = _state_buttonInfos[idx];

                            // Rotating up by arcCenter about z places each label at the centre of
                            // its segment, at _param_textRadius from the origin; for example, 90
                            // degrees points left.
                            var directionToButton = Quaternion.Euler(0, 0, arcCenter) * Vector3.up;
                            Draw.Text(directionToButton * _param_textRadius, button.TextContent);
                        }
                    }
                }
            }
        }
    }
}
