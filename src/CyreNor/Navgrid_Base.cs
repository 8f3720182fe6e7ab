/*
 * Draws a radial navigation grid below the aircraft and keeps its shader up to date every frame.
 * Navgrid_Base allows only one live instance. Each Update pushes spacing, thickness, subdivision
 * and visibility values into the grid material, works out a grid altitude from the airspace's
 * minimum altitude, moves the grid to that height and passes the altitude to the Navgrid_Shapes
 * drawer. In tactical mode it also publishes aircraft positions and colours as 24-entry global
 * shader arrays so the grid can mark each plane. A selection change restarts a fade-in, hold,
 * fade-out tween whose ratio can drive grid visibility in aircraft control mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Shapes;
using CyreNor;
using CyreNor.Events;
using DG.Tweening;

namespace CyreNor
{
    public class Navgrid_Base : UIBaseObject
    {
        #region Parameters

        [Header("Parameters")]
        [SerializeField] private float _param_gridAltBelowPlanes_ft = 150f;
        /// <summary>
        /// If the computed grid altitude falls below this many feet, the grid drops to
        /// _param_seaRenderAlt_ft instead of being clamped to this value.
        /// </summary>
        [SerializeField] private float _param_gridMinAlt_ft = 150f;
        [SerializeField] private float _param_seaRenderAlt_ft = 10f;
        /// <summary>
        /// Radius used by SetGridScale when _opt_overrideGridScale is set; otherwise the radius
        /// comes from the engine bounds.
        /// </summary>
        [SerializeField] private float _param_gridRadius = 5000f;
        [SerializeField] [Range(50f, 600f)] private float _param_gridInterval = 100f;
        [SerializeField] [Range(0.01f, 0.3f)] private float _param_gridThickness = 0.2f;
        [SerializeField] [Range(1f, 5f)] private int _param_gridSubdivisions = 3;
        [SerializeField] [Range(0.1f, 1f)] private float _param_gridSubdivionThicknessRatio = 0.3f;
        #endregion

        #region Settings

        #endregion

        #region Options

        [Header("Options")]
        [SerializeField] private bool _opt_hideSinglePlaneHighlighting = true;
        [SerializeField] private bool _opt_hideNavGridInAircraftControlMode = true;
        [SerializeField] protected bool _opt_tweenVisisbilityOnSelection = true;
        [SerializeField] protected bool _opt_overrideGridScale = true;
        #endregion

        #region References

        [Header("References")]
        [SerializeField] private Navgrid_Shapes _ref_shapesRenderer;
        [SerializeField] private MeshRenderer _ref_gridMeshRenderer;

        #endregion

        #region State

        /// <summary>
        /// The single live instance, set in Awake; any later instance destroys its own GameObject
        /// there.
        /// </summary>
        private static Navgrid_Base _instance;

        /// <summary>
        /// Grid height in metres, recomputed every Update and shared with Navgrid_Shapes through
        /// SetGridAltitude.
        /// </summary>
        private float _state_gridAltitude_m;

        /// <summary>
        /// Radius the transform was scaled to in SetGridScale; it is also sent to the shader as
        /// _GridRadius_m.
        /// </summary>
        private float _state_gridRadius;
        #endregion

        #region Tweens

        protected Sequence _tween_visibilitySequence;
        /// <summary>
        /// Animated between 0 and 1 by ResetVisibilityTween. It is the grid's master visibility in
        /// aircraft control mode when hiding there is off and tweening is on.
        /// </summary>
        protected float _tween_visibilityRatio = 1f;
        #endregion

        #region Static Handlers

        #endregion

        #region Properties

        public static Navgrid_Base Instance
        {
            get
            {
                return _instance;
            }
        }
        public float GridInterval
        {
            get
            {
                return _param_gridInterval;
            }
        }

        public int GridSubdivisions
        {
            get
            {
                return _param_gridSubdivisions;
            }
        }

        public float GetAltitude
        {
            get
            {
                return _state_gridAltitude_m;
            }
        }
        #endregion


        #region Events

        #endregion

        #region Unity Methods

        private void Awake()
        {
            if (_instance != null)
            {
                Destroy(this.gameObject);
                return;
            }
            _instance = this;

            // Seeds the global arrays at 24 entries, the same length Update writes, so shaders
            // have data to read before the first tactical-mode frame.
            Shader.SetGlobalVectorArray("_PlanePositions", new Vector4[24]);
            Shader.SetGlobalVectorArray("_PlaneColors", new Vector4[24]);
        }
        protected override void Start()
        {
            base.Start();

            SetGridScale();

            // Scale is applied now and again when the game reports it is ready to start, so it
            // follows the bounds reported at that point.
            EventAggregator.Listen(this, EventDef.GameReadyToStart, new Action(SetGridScale));
        }

        public void SetGridScale()
        {
            // Example: a bounds radius of 4000 gives 4400 and a local scale of 8800 by 8800; with
            // the override on, the default 5000 gives a scale of 10000 by 10000.
            float scaleRadius = ScrambleEngineManager.GetBoundsRadius() * 1.1f;
            if (_opt_overrideGridScale)
            {
                scaleRadius = _param_gridRadius;
            }
            _state_gridRadius = scaleRadius;

            // Only x and y take the diameter; z stays 1.
            Vector3 newScale = new Vector3(_state_gridRadius * 2, _state_gridRadius * 2, 1f);
            transform.localScale = newScale;
        }

        /// <summary>
        /// Called to update the grid + heightstick ticks as valuess change
        /// </summary>
        private void Update()
        {
            // While hidden nothing is updated, so shader values, altitude and position keep their
            // last values until the grid is shown again.
            if (_state_Hiding)
            {
                return;
            }

            // Renderer.material returns this renderer's own material instance, so the values below
            // affect only this grid.
            Material material = _ref_gridMeshRenderer.material;
            #region Set Shader Params
            material.SetFloat("_GridRadius_m", _state_gridRadius);
            material.SetFloat("_GridSpacing", _param_gridInterval);
            material.SetFloat("_GridThickness", _param_gridThickness);
            #region Set Shader Subdivisions

            int DrawSubdivisionsInput = 0;
            // Subdivision lines are drawn only in aircraft control mode.
            if (ScrambleEngineManager.ScrambleCam_Game.AircraftControlMode)
            {
                DrawSubdivisionsInput = 1;
            }
            material.SetInt("_DrawSubdivisions", DrawSubdivisionsInput);
            material.SetInt("_GridSubdivisions", _param_gridSubdivisions);
            material.SetFloat("_GridSubThicknessRatio", _param_gridSubdivionThicknessRatio);
            #endregion
            #region Set Visibiltiy

            // Outside aircraft control mode the grid is fully visible. Inside it, the grid is
            // hidden when the hide option is on, follows the selection tween when tweening is on,
            // and stays at 1 when both are off.
            float masterVisibilityModifier = 1f;
            if (_state_currentControlMode == ControlMode.Aircraft)
            {
                if (_opt_hideNavGridInAircraftControlMode) 
                {
                    masterVisibilityModifier = 0f;
                }
                else if (_opt_tweenVisisbilityOnSelection)
                {
                    masterVisibilityModifier = _tween_visibilityRatio;
                }
            }

            material.SetFloat("_MasterVisibilityRatio", masterVisibilityModifier);

            #endregion
            #endregion
            #region Calculate Altitude

            // Example: a minimum altitude equal to 1000 ft gives 850 ft. One equal to 250 ft gives
            // 100 ft, which is under the 150 ft floor, so the grid drops to 10 ft rather than
            // staying at 150.
            float gridAltitude_ft = Airspace.GetAirspaceExtents().Altitude_Min * Constants.MetersToFeet - _param_gridAltBelowPlanes_ft;

            if (gridAltitude_ft < _param_gridMinAlt_ft)
            {
                 gridAltitude_ft = _param_seaRenderAlt_ft;
            }

            // Stored back in metres, the unit used for the transform, the shader and
            // Navgrid_Shapes.
            _state_gridAltitude_m = gridAltitude_ft / Constants.MetersToFeet;
            #endregion
            #region Set Blurred Plane Positions and Colors

            int planeCount = 0;
            int singleAircraftIdx = -1;
            if (ScrambleEngineManager.ScrambleCam_Game.TacticalControlMode)
            {
                material.SetInt("_MarkAircraft_Master", 1);

                List<Aircraft> planes = Airspace.LivePlanes_Review();
                // Starts at the full list count and loses one per escaped plane, so it ends equal
                // to the number of filled slots.
                planeCount = planes.Count;
                Vector4[] planePositions = new Vector4[24]; // The max number of aircraft should be fixed in terms of possiblity, not player count.
                Vector4[] planeColors = new Vector4[24];

                // Escaped planes lower the count and are skipped, so live planes fill the first
                // slots without gaps.
                int slot = 0;
                // Example: with five planes and the one at index 2 escaped, planeCount is 4 and
                // slots 0 to 3 are filled. A selected plane at index 3 goes into slot 2, and that
                // slot is what _SingleAircraftIdx receives.
                for (int i = 0; i < planes.Count; i++)
                {
                    if (planes[i]._visibleStates.DamageStates.IsEscaped)
                    {
                        planeCount--;
                        continue;
                    }
                    Vector3 pos = planes[i]._visibleStates.PhysicsStates.Position;
                    // Each position is moved straight down onto the grid height before it goes to
                    // the shader.
                    pos.y = _state_gridAltitude_m;
                    planePositions[slot] = pos;

                    Color color = planes[i].MyPalette._heightStickColors.HigherThanColor;

                    planeColors[slot] = color;

                    if (SelectionTargettingController.GetSelectedObject() == planes[i])
                    {
                        singleAircraftIdx = slot;
                    }
                    slot++;
                }

                Shader.SetGlobalInt("_PlaneCount", planeCount);
                // Stays -1 when no live plane is selected.
                Shader.SetGlobalInt("_SingleAircraftIdx", singleAircraftIdx);
                Shader.SetGlobalVectorArray("_PlanePositions", planePositions);
                Shader.SetGlobalVectorArray("_PlaneColors", planeColors);
            }
            else
            {
                // The global arrays are left as they are; the shader is simply told not to mark
                // aircraft.
                material.SetInt("_MarkAircraft_Master", 0);
            }
            #endregion        
            #region Apply y position and 

            Vector3 pos2 = new Vector3(0, _state_gridAltitude_m, 0);
            // The grid stays centred on the world origin horizontally; only its height follows the
            // airspace.
            transform.position = pos2;

            if (_ref_shapesRenderer != null)
            {
                // Navgrid_Shapes places its markers and heightsticks at this value, so it receives
                // the altitude computed in this same Update.
                _ref_shapesRenderer.SetGridAltitude(_state_gridAltitude_m);
            }
            #endregion
        }
        #endregion

        #region MyRegion

        #endregion

        #region Methods

        public override void UpdateRenderers()
        {
            // The Shapes drawer and the grid mesh are switched together from the inherited hidden
            // state.
            bool enableMeshRenderers = !_state_Hiding;

            if (_ref_shapesRenderer != null)
            {
                _ref_shapesRenderer.SetEnabled(enableMeshRenderers);
            }

            if (_ref_gridMeshRenderer != null)
            {
                _ref_gridMeshRenderer.enabled = enableMeshRenderers;
            }
        }

        public override void HandleSelectedObjectChanged()
        {
            base.HandleSelectedObjectChanged();

            // With tweening off, the ratio is pinned at 1 so the grid is never left partly faded.
            if (_opt_tweenVisisbilityOnSelection)
            {
                ResetVisibilityTween();
            }
            else
            {
                _tween_visibilityRatio = 1f;
            }
        }
        /// <summary>
        /// Resets the visibility mechanism for the distance markers around a selected jet.
        /// </summary>
        public void ResetVisibilityTween()
        {
            // Set to 0 first so the grid starts invisible even before the new sequence first runs.
            _tween_visibilityRatio = 0f;

            // The previous sequence is killed so two sequences never write the ratio at the same
            // time.
            _tween_visibilitySequence?.Kill();
            _tween_visibilitySequence = DOTween.Sequence();

            // The ratio rises from 0 to 1 over the fade-in time, holds at 1, then falls back to 0
            // over the fade-out time, which leaves the grid hidden until the next selection
            // change.
            _tween_visibilitySequence.Append(DOTween.To(x => _tween_visibilityRatio = x, 0f, 1f, UIMaster.GetVisibilityFadeInTime))
                                        .AppendInterval(UIMaster.GetVisisbilityHoldTime)
                                        .Append(DOTween.To(x => _tween_visibilityRatio = x, 1f, 0f, UIMaster.GetVisibilityFadeOutTime));
        }
        #endregion
    }
}
