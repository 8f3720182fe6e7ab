/*
 * Draws debug lines for aircraft aerodynamics with the Shapes immediate-mode library, only on the
 * game camera and only while engine debug drawing is on. For the selected plane, or every plane
 * when the option is set, it draws the nose and aerodynamic directions, angle-of-attack and
 * sideslip rays, then each force component in g from the plane's visible state. Start looks up the
 * game camera and destroys this object when none is found.
 */
using UnityEngine;
using Shapes;

namespace CyreNor
{
	public class Debug_Aerodynamics : ImmediateModeShapeDrawer
	{
		// Add a title header in the inspector
		[Header("Shapes Parameters")]

		[SerializeField] private float _param_lineThickness = 1f;
		[SerializeField] Shapes.ThicknessSpace _param_thicknessSpace = Shapes.ThicknessSpace.Pixels;

		[SerializeField] Color _param_liftColor = Color.yellow;
		[SerializeField] Color _param_yawColor = Color.green;
		[SerializeField] Color _param_dragColor = Color.red;
		[SerializeField] Color _param_thrustColor = Color.blue;
		[SerializeField] Color _param_totalColor = Color.white;
		[SerializeField] Color _param_gravityColor = Color.black;

		[Header("Options")]
		[SerializeField] bool _opt_drawAeroForAllPlanes;

		// Add a title header for the second section
		[Header("Aero Graphics")]

		[SerializeField] bool _opt_offsetInWorldSpace;
		[SerializeField] Vector3 _param_aeroGraphicsOffset;

		private ScrambleCam _ref_gameCam;
		private Camera _ref_renderCam;

		void Start()
		{
			if (_ref_gameCam == null)
			{
				_ref_gameCam = ScrambleEngineManager.ScrambleCam_Game;
				if (_ref_gameCam == null)
				{
					Destroy(gameObject);
				}
			}

			_ref_renderCam = _ref_gameCam._myCamera;
		}

		private void Update()
		{

		}

		public override void DrawShapes(Camera preRenderCam)
		{
			// DrawShapes is called for each rendering camera, so this check keeps the lines off
			// every view but the game camera's.
			if (_ref_renderCam == preRenderCam)
			{
				using (Draw.Command(preRenderCam, UnityEngine.Rendering.CameraEvent.BeforeImageEffects))
				{
					if (ScrambleEngineManager.DrawDebugging)
					{
						DrawAerodynamics();
					}
				}
			}
		}

		private void DrawAerodynamics()
		{
			Aircraft appropPlane = SelectionTargettingController.GetSelectedAircraft;

			bool useSelectedPlane = false;

			// In single-plane mode only the plane matching the selection is drawn, so nothing is
			// drawn when no aircraft is selected.
			if (!_opt_drawAeroForAllPlanes)
			{
				useSelectedPlane = true;
			}

			System.Collections.Generic.List<Aircraft> allPlanes = Airspace.AllPlanes();
			for (int i = 0; i < allPlanes.Count; i++)
			{

				if (!useSelectedPlane || allPlanes[i] == appropPlane)
				{
					appropPlane = allPlanes[i];

					AircraftPhysicsStates states = appropPlane._visibleStates.PhysicsStates;

					AircraftStateDerivatives derivatives = states.StateDerivatives;

					float scale = ScrambleEngineManager.AeroGraphicsScalar;
					Vector3 inPos = states.Position;

					Vector3 fwdMove = Vector3.forward * scale;

					Quaternion rot = states.Orientation;
					Quaternion rotaero = states.AerodynamicQuaternion;

					Draw.ResetAllDrawStates();
					Draw.Thickness = _param_lineThickness;
					Draw.ThicknessSpace = _param_thicknessSpace;

					Vector3 fwdShort = rot * fwdMove; // scaled forward vector
					Vector3 fwdEnd = inPos + fwdShort;

					Vector3 fwdAero = rotaero * fwdMove;
					Vector3 fwdAeroEnd = inPos + fwdAero;       // velocity vector

					// Rotates the scaled forward vector by sideslip about local up and by negative
					// angle of attack about local right, so 5 degrees of alpha puts the green ray
					// 5 degrees above the nose line.
					Vector3 left_beta = rot * Quaternion.Euler(0f, states.AngleOfSideslip, 0f) * fwdMove;
					Vector3 left_alpha = rot * Quaternion.Euler(-states.AngleOfAttack, 0f, 0f) * fwdMove;

					Vector3 alphaEnd = inPos + left_alpha;

					Vector3 betaEnd = inPos + left_beta;
					// Red is the nose, blue the aerodynamic direction, green the alpha and beta
					// rays, and gray lines join their tips into a frame.
					Draw.Line(inPos, fwdEnd, Color.red);
					Draw.Line(inPos, betaEnd, Color.green);
					Draw.Line(fwdEnd, betaEnd, Color.gray);
					Draw.Line(inPos, alphaEnd, Color.green);
					Draw.Line(fwdEnd, alphaEnd, Color.gray);
					Draw.Line(inPos, fwdAeroEnd, Color.blue);
					Draw.Line(fwdAeroEnd, alphaEnd, Color.gray);
					Draw.Line(fwdAeroEnd, betaEnd, Color.gray);

					Vector3 aeroReferencePoint = inPos;
					Quaternion myRot = rot;
					if (_opt_offsetInWorldSpace)
					{
						myRot = Quaternion.identity;
					}

					// The offset follows the plane's frame unless world space is chosen, but the
					// force vectors are always rotated by the plane's orientation.
					aeroReferencePoint = aeroReferencePoint + (myRot * _param_aeroGraphicsOffset);

					// Forces are drawn at AeroGraphicsScalar units per g, so with a scalar of 2 a
					// 3 g lift line is 6 units long.
					Vector3 thrust = aeroReferencePoint + rot * derivatives.thrustGs * scale;

					Vector3 lift = aeroReferencePoint + rot * derivatives.liftGs * scale;

					Vector3 drag = aeroReferencePoint + rot * derivatives.dragSumGs * scale;
					Vector3 yaw = aeroReferencePoint + rot * derivatives.yawGs * scale;
					Vector3 gravity = aeroReferencePoint + rot * derivatives.gravityGs * scale;
					Vector3 total = aeroReferencePoint + rot * derivatives.totalGs * scale;

					Draw.Line(aeroReferencePoint, lift, _param_liftColor);
					Draw.Line(aeroReferencePoint, thrust, _param_thrustColor);
					Draw.Line(aeroReferencePoint, drag, _param_dragColor);
					Draw.Line(aeroReferencePoint, yaw, _param_yawColor);
					Draw.Line(aeroReferencePoint, gravity, _param_gravityColor);
					Draw.Line(aeroReferencePoint, total, _param_totalColor);
				}
			}
		}
	}
}
