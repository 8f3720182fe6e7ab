/*
 * Drag handle for one axis of the scenario editor's movement gizmo. Hovering scales it up by 1.5.
 * Pressing captures a drag depth and start point and calls the parent's BeginActuation. Each drag
 * frame sends the parent a translation limited to the chosen axis, and release calls EndActuation.
 */
using UnityEngine;

namespace CyreNor
{
    public class MovementWidgetAxis : MonoBehaviour
    {
        private enum ActuationAxis
        {
            x,
            y,
            z
        }
    
        [SerializeField] private ActuationAxis _actuationAxis;
        [SerializeField] private ScenarioEditorMovementWidget _parent;

        private Camera _camera;
        private Vector3 _defaultScale;
        private float objectDepth;
        private Vector3 _initialMouseProjected;

        private void Awake()
        {
            // Captured before any hover so that OnMouseExit can return to it.
            _defaultScale = transform.localScale;
        }

        private void Start()
        {
            _camera = ScrambleEngineManager.ScrambleCam_Game._myCamera;
        }
    
        private void OnMouseEnter()
        {
            transform.localScale = 1.5f * _defaultScale;
        }

        private void OnMouseExit()
        {
            transform.localScale = _defaultScale;
        }

        private void OnMouseDown()
        {
            ResetMouseDownData();
            _parent.BeginActuation();
        }

        public void ResetMouseDownData()
        {
            var projectedScreenpos = _camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            // Distance from the cursor's point at the camera to the handle, used as the
            // screen-to-world depth for the whole drag.
            objectDepth = (transform.position - projectedScreenpos).magnitude;
            _initialMouseProjected = _camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, objectDepth));
        }
    
        private void OnMouseDrag()
        {
            var currentPos = _camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, objectDepth));
            // Measured from the press point, so the parent gets the total offset since
            // ResetMouseDownData last ran, not a per-frame step. E.g. on the x axis, dragging 2
            // then 3 more units sends 2 then 5.
            var move = currentPos - _initialMouseProjected;
            var translate = Vector3.zero;

            switch (_actuationAxis)
            {
                case ActuationAxis.x:
                    translate.x = move.x;
                    break;
                case ActuationAxis.y:
                    translate.y = move.y;
                    break;
                case ActuationAxis.z:
                    translate.z = move.z;
                    break;
            }
        
            _parent.Translate(translate);
        }
    
        private void OnMouseUp()
        {
            _parent.EndActuation();
        }
    }
}
