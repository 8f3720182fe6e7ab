/*
 * One draggable ring of a rotation gizmo. Hovering enlarges it by 5 percent. Pressing records the
 * mouse start and the parent's screen centre and begins actuation on the parent. Dragging turns
 * the angle swept around that centre into a rotation about this ring's axis, and releasing ends
 * actuation.
 */
using UnityEngine;

namespace CyreNor
{
    public class RotationWidgetAxis : MonoBehaviour
    {
        private enum ActuationAxis
        {
            x,
            y,
            z
        }

        [SerializeField]
        private ActuationAxis _actuationAxis;
        [SerializeField]
        private ScenarioEditorRotateWidget _parent;

        private Camera _camera;
        private Vector3 _defaultScale;

        float objectDepth;
        Vector3 _initialMouseProjected;
        Vector3 _initialMouseScreenPosition;
        Vector3 _initialParentCentroid;
        private void Awake()
        {
            _defaultScale = transform.localScale;
        }


        private void Start()
        {
            _camera = ScrambleEngineManager.ScrambleCam_Game._myCamera;
        }

        private void OnMouseEnter()
        {
            this.transform.localScale = 1.05f * _defaultScale;
        }

        private void OnMouseExit()
        {
            this.transform.localScale = _defaultScale;
        }

        private void OnMouseDown()
        {
            ResetMouseDownData();

            _parent.BeginActuation();
        }

        /// <summary>
        /// Public so the parent can restart the drag from the current mouse position after a snap
        /// step.
        /// </summary>
        public void ResetMouseDownData()
        {
            _initialMouseScreenPosition = Input.mousePosition;
            _initialParentCentroid = _camera.WorldToScreenPoint(_parent.transform.position);
            // Mouse positions have z = 0, while WorldToScreenPoint puts depth in z; zeroing it
            // keeps the angle measured in the screen plane.
            _initialParentCentroid.z = 0f;
        }

        private void OnMouseDrag()
        {
            Vector3 curMousePos = Input.mousePosition;

            Vector3 p_lineA = _initialMouseScreenPosition - _initialParentCentroid;
            Vector3 p_lineB = (curMousePos - _initialParentCentroid);

            // The angle is measured about Vector3.back. Starting right of the centre and dragging
            // to straight above goes from (1,0,0) to (0,1,0); their cross product (0,0,1) points
            // against the axis, so the result is -90.
            float signedAngle = Vector3.SignedAngle(p_lineA, p_lineB, Vector3.back);

            Vector3 eulerAngles = Vector3.zero;
            switch (_actuationAxis)
            {
                case ActuationAxis.x:
                    eulerAngles.x = signedAngle;
                    break;
                case ActuationAxis.y:
                    eulerAngles.y = signedAngle;
                    break;
                case ActuationAxis.z:
                    eulerAngles.z = signedAngle;
                    break;
                default:
                    break;
            }

            _parent.Rotate(eulerAngles);
        }

        private void OnMouseUp()
        {
            _parent.EndActuation();
        }
    }
}
