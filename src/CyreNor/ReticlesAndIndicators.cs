/*
 * Draws screen-space markers for every aircraft and every live debris piece, relative to the
 * currently selected aircraft, using Shapes immediate-mode drawing. Selection, target and player
 * events update private state: the selected aircraft, the selected player and two flash timers.
 * DrawShapes reads that state each frame, but only for the rendering camera. Each world position
 * is projected through the perspective camera and placed again in front of the rendering camera.
 * There a ring marks the aircraft as friend, foe, bomber or dead, and polygons mark targeting
 * relations. Shape settings are copied from scene components that act as style templates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using Shapes;

using CyreNor.Events;

namespace CyreNor
{
    public class ReticlesAndIndicators : ImmediateModeShapeDrawer
    {
		/// <summary>
		/// Set in Awake, so the last instance to wake is the one that PingTarget reaches.
		/// </summary>
		static ReticlesAndIndicators _instance;
        #region public
        #region components
        public Camera renderingCamera;
		public Camera perspectiveCamera;
		public CameraEvent cameraEvent;

		/// <summary>
		/// These scene shapes serve as templates. Their dash, thickness, radius and geometry
		/// settings are copied into the Draw state, and their own transforms are not read here.
		/// </summary>
		public Disc friendlyReticleDisc;
		public Disc enemyReticleDisc;
		public Disc _BomberMarker;
		public RegularPolygon hasMeTargetedReticle;
		public RegularPolygon isMyTargetReticle;
		[SerializeField]
		bool _opt_markNextTarget = true;
		[SerializeField]
		bool _opt_markDebris = true;

		public Color _nextTargetReticleColor;
		#endregion

		/// <summary>
		/// Chosen for each aircraft in CreateAircraftReticles and read by the Draw methods. They
		/// are fields rather than locals, so a polygon shape stays assigned from one aircraft to
		/// the next.
		/// </summary>
		RegularPolygon _targetStateShapeToUse;
		RegularPolygon _targetingMeStateShapeToUse;
		Disc _friendOrFoeShapeToUse;

		[ColorUsageAttribute(true, true)]
        public Color selectedFlashColor;
        [ColorUsageAttribute(true, true)]
        public Color targetFlashColor;

        public float sinModifier;
        public float cosModifier;
        public float boundsModifier;

        public float flashDuration;
        /// <summary>
        /// Flash progress runs from 0, when the flash has just started, to 1, when it has faded.
        /// Setting a timer to 0 restarts its flash, and each frame the matching aircraft is drawn
        /// the timer advances by deltaTime / flashDuration.
        /// </summary>
        private float _selectedT;
        private float _targetT;

        public float spinRotation;
        private float _originalTargetReticleSpin;
        private float _originalReticleSpin;
        
        private Aircraft _currentlySelectedAircraft;

		bool isReady;

        public bool showSelectedReticlesInTrackingMode = true;
        ScrambleCam _scrambleCam_Game;

		public float orthographicZPositionAdjustment;

		private int _selectedPlayerID;

		public bool _markThreats;
        public bool _markTarget = true;
        #endregion


        #region serialized
        [SerializeField]
        private Disc _param_DeadMarker;
        [SerializeField]
        private Color _param_DeadColor;

        [SerializeField] TargettingHelperUI _targettingHelperUI;

        #endregion
        private bool _hasUsedTargetHelp;

        public ReticlesAndIndicators()
		{
        
        }

        void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// Restarts the target flash on the registered instance. Does nothing when no instance has
		/// woken.
		/// </summary>
		public static void PingTarget ()
		{
			if (_instance != null)
			{
				_instance._targetT = 0;
			}
		}

        void Start()
		{
			EventAggregator.Listen(this, EventDef.GameReadyToStart, SetReady);
			EventAggregator.Listen(this, EventDef.UIMasterUpdate, HandleUIMaster);
			EventAggregator.Listen<PlayerManager>(this, EventDef.PlayerSelected, OnPlayerSelected);
			_scrambleCam_Game = ScrambleEngineManager.ScrambleCam_Game;
            // These starting offsets are overwritten from the chosen shape for every aircraft in
            // CreateAircraftReticles.
            _originalReticleSpin = friendlyReticleDisc.DashOffset;
            _originalTargetReticleSpin = enemyReticleDisc.DashOffset;
        

			// These are static events, so OnDestroy must remove the handlers, or a destroyed
			// component would still be called.
			SelectionTargettingController.OnTargettedObjectChanged += HandleTargetSelected;
			SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;

			// Falls back to a scene search when the reference was not assigned. If no helper
			// exists, later null checks skip every helper call.
			if (_targettingHelperUI == null)
			{
                _targettingHelperUI = FindObjectOfType<TargettingHelperUI>();
            }
		}


		void OnDestroy()
		{
			SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
			SelectionTargettingController.OnTargettedObjectChanged -= HandleTargetSelected;
		}

		/// <summary>
		/// Only aircraft and editor slots change the selection. Any other type, and null, leave the
		/// previous selected aircraft in place. A slot whose spawned aircraft is null sets the
		/// selection to null, and then CreateAircraftReticles draws nothing.
		/// </summary>
		public void HandleSelectedObjectChanged (MonoBehaviour newlySelectedObject)
		{
			if (newlySelectedObject is Aircraft)
			{
				OnAircraftSelected(newlySelectedObject as Aircraft);
			}
			else if (newlySelectedObject is ScenarioEditorAircraftSlot)
			{
				OnAircraftSelected((newlySelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft);
			}
        }

		/// <summary>
		/// Any newly targeted aircraft restarts the target flash. Targets that are not aircraft are
		/// ignored.
		/// </summary>
		void HandleTargetSelected(MonoBehaviour newTarget, MonoBehaviour selectedObject)
		{
            if (newTarget is Aircraft)
			{
				_targetT = 0;
			}
        }

		public void OnPlayerSelected(PlayerManager selectedPlayer)
		{
			_selectedPlayerID = selectedPlayer.PlayerID;
		}

		protected void HandleUIMaster()
		{
			if (!UIMaster.Instance().CheckAllowWorldUI())
			{
				this.enabled = false;
			}
			else
			{
				this.enabled = true;
			}
		}

		void SetReady()
		{
			isReady = true;
		}

        /// <summary>
        /// Restarts the selected flash at once. While the game camera is tweening, the target flash
        /// restart waits in a coroutine so it plays after the move. The coroutine starts only when
        /// this component is enabled; otherwise the target flash is not restarted.
        /// </summary>
        private void OnAircraftSelected(Aircraft aircraft)
        {
            _selectedT = 0;

			if(!_scrambleCam_Game.TweenTransitionActive)
			{
               _targetT = 0;
            }
			else
			{
				StopCoroutine(PingTargetAfterCameraTransition());

				if (this.enabled)
				{
					StartCoroutine(PingTargetAfterCameraTransition());
				}
            }

            _currentlySelectedAircraft = aircraft;


        }

		/// <summary>
		/// Polls once per frame until the camera tween ends, then restarts the target flash.
		/// </summary>
		IEnumerator PingTargetAfterCameraTransition()
		{
            while (_scrambleCam_Game.TweenTransitionActive)
            {
                yield return null;
            }

            _targetT = 0;
        }

		/// <summary>
		/// Runs only in the gameplay engine state, and only for the rendering camera. Every other
		/// camera that triggers this callback gets nothing.
		/// </summary>
		public override void DrawShapes(Camera preRenderCam)
		{
			if (ScrambleEngineManager.GetMasterEngineState() == ScrambleEngineState.Gameplay)
			{

                if (preRenderCam != renderingCamera)
				{
					return;
				}

				// Cleared before drawing and checked afterwards. If no aircraft showed the
				// next-target reticle this frame, the helper UI is hidden, so the helper only
				// follows a next target that is currently drawn.
				_hasUsedTargetHelp = false;
				// Draw calls inside this block are recorded for preRenderCam at the configured
				// camera event.
				using (Draw.Command(preRenderCam, cameraEvent))
                {

		            foreach (Aircraft item in Airspace.AllPlanes())
		            {
		                // Draw settings are global, so they are reset before each aircraft. This
		                // keeps one aircraft's dashes, color or radius from carrying over to the
		                // next.
		                Draw.ResetAllDrawStates();
						CreateAircraftReticles(item);

						if (_opt_markDebris)
						{
							CreateDebrisReticles();
						}
                    }
                }

				if (!_hasUsedTargetHelp && _targettingHelperUI != null)
				{
					_targettingHelperUI.ToggleTargettingHelper(false, Vector3.zero);
				}
            }
        }

        /// <summary>
        /// Draws a non-spinning dead-marker ring in the dead color on each active live debris
        /// piece. It uses the same projection as the aircraft markers and replaces the chosen ring
        /// shape.
        /// </summary>
        private void CreateDebrisReticles ()
		{
            foreach (LiveDebris debris in DebrisMaster.Instance.AllLiveDebris)
            {
                if (debris.VisibleState.IsActive)
                {
                    // WorldToViewportPoint gives x and y in viewport space and z as the distance
                    // in front of the perspective camera. For points in front, z becomes the near
                    // plane plus 1, so the marker sits one unit past the rendering camera's near
                    // plane. Points behind keep a negative z and fail the visibility check.
                    var viewportPosition = perspectiveCamera.WorldToViewportPoint(debris.transform.position);
                    if (viewportPosition.z > 0)
                    {
                        viewportPosition.z = renderingCamera.nearClipPlane + 1;
                    }

                    var orthoWorldPoint = renderingCamera.ViewportToWorldPoint(viewportPosition);

                    //Skip drawing marks outside the visible screen
                    if (viewportPosition.z > 0 && viewportPosition.x > 0 && viewportPosition.x < Screen.width && viewportPosition.y > 0 && viewportPosition.y < Screen.height)
                    {
						_friendOrFoeShapeToUse = _param_DeadMarker;
						DrawFriendOrFoeReticles(_param_DeadColor, 0, orthoWorldPoint, false);
                    }
                }
            }
		}

        private void CreateAircraftReticles(Aircraft thisAircraft)
		{
			if (!showSelectedReticlesInTrackingMode)
			{
                bool bShowSelectedOnTargetMode = false;
				if (_currentlySelectedAircraft == thisAircraft && bShowSelectedOnTargetMode)
				{
					return;
				}
			}

            // With nothing selected, no aircraft gets any marker, because every relation below is
            // measured from the selected aircraft.
            if (_currentlySelectedAircraft == null)
			{
				return;
			}
            
			// Default colors come from the palette of this aircraft's section: MarkerColor1 for
			// the ring and MarkerColor2 for the targeting polygons.
			PaletteData palette = PaletteManagerSO.GetPaletteViaAirSection(thisAircraft.info.section);

			Color _markerColorToUse = palette._reticleColors.MarkerColor1;
			Color _targetReticleColorToUse = palette._reticleColors.MarkerColor2;

			Aircraft _partnerTarget = _currentlySelectedAircraft.MyTarget;

			Aircraft _partnerPartnersTarget = null;
			Aircraft _nextTargetOnPriorityList = SelectionTargettingController.Instance.NextTargetToSelect;
			// True only for the aircraft that is next on the target priority list, and only while
			// the selected aircraft does not already target it.
			bool _hasNextTargetReticle = _nextTargetOnPriorityList == thisAircraft && _nextTargetOnPriorityList != _partnerTarget;

			bool _showTargetState = false;
			bool _showTargetingMeState = false;
			bool _isFriendlyState = false;

			// In edit mode every aircraft counts as friendly. Otherwise an aircraft is friendly
			// when its section's air force matches the air force of the selected player's first
			// section. With no player, or a player with no sections, every aircraft counts as an
			// enemy.
			if (Airspace.GetMode() == AirspaceMode.Edit)
			{
                _isFriendlyState = true;
			}
			else
			{
                PlayerManager playerManager = ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(_selectedPlayerID);

                if (playerManager != null && playerManager.MySections.Count > 0)
				{
					if (playerManager.MySections[0]._AirForce == thisAircraft.info.section._AirForce)
					{
                        _isFriendlyState = true;
                    }
				}

			}

			// Ring shape priority: the dead marker first, then the bomber marker, then the
			// friendly or enemy disc.
			bool _InDeadState = !thisAircraft.IsAlive_VisibleStates;
			if (_InDeadState)
			{
                _friendOrFoeShapeToUse = _param_DeadMarker;
            }
			else if (thisAircraft.IsBomber)
			{
                _friendOrFoeShapeToUse = _BomberMarker;
            }
			else
			{
				if (_isFriendlyState)
				{
                    _friendOrFoeShapeToUse = friendlyReticleDisc;
                }
				else
				{
                    _friendOrFoeShapeToUse = enemyReticleDisc;
                }
				
			}

            bool _StatefulTargetting = true;

            if (_partnerTarget != null)
			{
                _partnerPartnersTarget = _partnerTarget.MyTarget;
            }

            // Cases are tried in order. If the selected aircraft and this one target each other,
            // both polygons show. If only this aircraft targets the selected one, the targeting-me
            // polygon shows. If only the selected one targets this aircraft, the target polygon
            // shows. Any other aircraft has no targeting state.
            if (thisAircraft == _partnerTarget && _partnerPartnersTarget == _currentlySelectedAircraft)
			{
				_targetStateShapeToUse = isMyTargetReticle;
				_targetingMeStateShapeToUse = hasMeTargetedReticle;
				_showTargetState = true;
				_showTargetingMeState = true;
            }
			else if (thisAircraft.MyTarget == _currentlySelectedAircraft && _partnerTarget != thisAircraft)
			{
				_targetingMeStateShapeToUse = hasMeTargetedReticle;

				_showTargetingMeState = true;
            } else if (thisAircraft == _partnerTarget) {
				_targetStateShapeToUse = isMyTargetReticle;
				_showTargetState = true;
			} else {
				_StatefulTargetting = false;
			}

			// For aircraft of the selected aircraft's own air force, any polygons whose state is
			// set are still drawn, but with zero radius.
			if (_currentlySelectedAircraft.info.section._AirForce == thisAircraft.info.airForce)
			{
				_StatefulTargetting = false;
			}

			// The shape's own dash offset is the resting spin, and the flashes below blend from
			// spinRotation toward it.
			_originalReticleSpin = _friendOrFoeShapeToUse.DashOffset;
			_originalTargetReticleSpin = _friendOrFoeShapeToUse.DashOffset;
			float _spinRotationToUse = _originalReticleSpin;

			// The selected aircraft's ring uses selectedFlashColor. Its spin moves from
			// spinRotation at t = 0 to the resting offset at t = 1; for example, spinRotation 2,
			// resting 0 and _selectedT 0.25 give 1.5. Lerp clamps t, so letting the timer pass 1
			// changes nothing.
			if (thisAircraft == _currentlySelectedAircraft)
			{
				_markerColorToUse = selectedFlashColor;
				_spinRotationToUse = Mathf.Lerp(spinRotation, _spinRotationToUse, _selectedT);
				
				if (_selectedT < 1)
				{
					// With flashDuration 0.5 at 60 fps, each step adds about 0.033, so the flash
					// ends after about 30 frames.
					_selectedT += Time.deltaTime / flashDuration;
				}
			}

			// For the selected aircraft's target, both the ring color and the spin fade, driven by
			// _targetT. The color goes from targetFlashColor to the color chosen so far, and the
			// spin goes from spinRotation to the value chosen so far.
			if (_currentlySelectedAircraft && thisAircraft == _partnerTarget)
			{
				_markerColorToUse = Color.Lerp(targetFlashColor, _markerColorToUse, _targetT);
				_spinRotationToUse = Mathf.Lerp(spinRotation, _spinRotationToUse, _targetT);
				if (_targetT < 1)
				{
					_targetT += Time.deltaTime / flashDuration;
				}
			}

            #region draw reticles
            //Project all positions on screen and focus orthographically on the camera's normal plane/
            var viewportPosition = perspectiveCamera.WorldToViewportPoint(thisAircraft.transform.position);
			if (viewportPosition.z > 0)
			{
				viewportPosition.z = renderingCamera.nearClipPlane + 1;
			}

			var orthoWorldPoint = renderingCamera.ViewportToWorldPoint(viewportPosition);

			//Skip drawing marks outside the visible screen
			if (viewportPosition.z > 0 && viewportPosition.x > 0 && viewportPosition.x < Screen.width && viewportPosition.y > 0 && viewportPosition.y < Screen.height)
			{
				// Dead aircraft get only the non-spinning dead ring. Live ones get, in this order
				// and each only when enabled, the target polygon, the targeting-me polygon and the
				// next-target polygon, with the ring drawn last.
				if (_InDeadState)
				{
                    _markerColorToUse = _param_DeadColor;
					DrawFriendOrFoeReticles(_markerColorToUse, 0, orthoWorldPoint, false);
				}
				else
				{
					if (_showTargetState && _markTarget)
					{
	                    DrawTargetReticles(_targetReticleColorToUse, orthoWorldPoint, _StatefulTargetting);
                    }

					if (_showTargetingMeState && _markThreats)
					{
                        DrawTargetingMeReticles(_targetReticleColorToUse, orthoWorldPoint, _StatefulTargetting);
                    }

					// The dashed next-target polygon appears only in aircraft control mode. It
					// also moves the targeting helper UI to this point and records that the helper
					// was used this frame.
					if (_hasNextTargetReticle && _opt_markNextTarget && _scrambleCam_Game.AircraftControlMode)
					{
						DrawTargetReticles(_nextTargetReticleColor, orthoWorldPoint, true, true);
						if(_targettingHelperUI != null)
						{
							_targettingHelperUI.ToggleTargettingHelper(true, orthoWorldPoint);
							_hasUsedTargetHelp = true;
						}
					}

					DrawFriendOrFoeReticles(_markerColorToUse, _spinRotationToUse, orthoWorldPoint, thisAircraft.IsBomber);
				}
                
            }
            Draw.ResetAllDrawStates();
            #endregion
        }

        /// <summary>
        /// Draws a regular polygon border with the target shape's settings. When drawTarget is
        /// false the radius collapses to 0, and dashLines turns dashing on for the next-target
        /// variant. Until some aircraft has assigned the target shape, nothing is drawn, including
        /// the next-target reticle.
        /// </summary>
        void DrawTargetReticles(Color _targetColorToUse, Vector3 orthoWorldPoint, bool drawTarget, bool dashLines = false)
		{
			if (_targetStateShapeToUse == null)
			{
				return;
			}

			Draw.ZTest = _targetStateShapeToUse.ZTest;
			Draw.BlendMode = _targetStateShapeToUse.BlendMode;
			Draw.Thickness = _targetStateShapeToUse.Thickness;
			Draw.ThicknessSpace = _targetStateShapeToUse.ThicknessSpace;
			Draw.UseDashes = dashLines;
			Draw.Radius = _targetStateShapeToUse.Radius;
			Draw.Color = _targetColorToUse;
			Draw.RegularPolygonSideCount = _targetStateShapeToUse.Sides;
			Draw.RegularPolygonGeometry = _targetStateShapeToUse.Geometry;

			if (!drawTarget)
			{
				Draw.Radius = 0;
			}

			Draw.RegularPolygonBorder(orthoWorldPoint, Draw.Radius, Draw.Thickness, _targetStateShapeToUse.Angle, _targetStateShapeToUse.Roundness);
		}

		/// <summary>
		/// Works like DrawTargetReticles but with the targeting-me shape. It does not set
		/// UseDashes, so dashing follows whatever the Draw state already holds.
		/// </summary>
		void DrawTargetingMeReticles(Color _targetColorToUse, Vector3 orthoWorldPoint, bool drawTarget)
		{
			if (_targetingMeStateShapeToUse == null)
			{
				return;
			}

			Draw.ZTest = _targetingMeStateShapeToUse.ZTest;
			Draw.BlendMode = _targetingMeStateShapeToUse.BlendMode;
			Draw.Thickness = _targetingMeStateShapeToUse.Thickness;
			Draw.ThicknessSpace = _targetingMeStateShapeToUse.ThicknessSpace;
			Draw.Radius = _targetingMeStateShapeToUse.Radius;
			Draw.Color = _targetColorToUse;
			Draw.RegularPolygonSideCount = _targetingMeStateShapeToUse.Sides;
			Draw.RegularPolygonGeometry = _targetingMeStateShapeToUse.Geometry;

			if (!drawTarget)
			{
				Draw.Radius = 0;
			}

			Draw.RegularPolygonBorder(orthoWorldPoint, Draw.Radius, Draw.Thickness, _targetingMeStateShapeToUse.Angle, _targetingMeStateShapeToUse.Roundness);
        }

		/// <summary>
		/// Draws a ring from the chosen disc template, but with the dash offset replaced by
		/// _reticleSpin, so changing that value rotates the dash pattern.
		/// </summary>
		void DrawFriendOrFoeReticles(Color _colorToUse, float _reticleSpin, Vector3 orthoWorldPoint, bool isBomber)
		{
			// Guarded by the ring shape; ZTest and blend also come from it.
			if (_friendOrFoeShapeToUse == null)
			{
				return;
			}

			Draw.ZTest = _friendOrFoeShapeToUse.ZTest;
			Draw.BlendMode = _friendOrFoeShapeToUse.BlendMode;
			Draw.Thickness = _friendOrFoeShapeToUse.Thickness;
			Draw.Radius = _friendOrFoeShapeToUse.Radius;
			Draw.UseDashes = true;
			Draw.DashSize = _friendOrFoeShapeToUse.DashSize;
			Draw.DashType = _friendOrFoeShapeToUse.DashType;
			Draw.DashSpace = _friendOrFoeShapeToUse.DashSpace;
			Draw.DashOffset = _reticleSpin;
			Draw.DashSpacing = _friendOrFoeShapeToUse.DashSpacing;
			Draw.DashShapeModifier = _friendOrFoeShapeToUse.DashShapeModifier;
			Draw.DiscGeometry = _friendOrFoeShapeToUse.Geometry;
			Draw.Color = _colorToUse;
			Draw.Ring(orthoWorldPoint);
		}
    }
}
