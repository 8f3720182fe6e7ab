/*
 * A rotate gizmo that turns the selected object as its axis rings are dragged. GrantControl
 * records the object's rotation for Cancel and places the widget on the object. BeginActuation
 * stores the starting rotations, Rotate applies each drag angle on top of them or jumps one snap
 * step, and EndActuation rounds the object's angles and resets the widget to identity.
 */
using UnityEngine;


namespace CyreNor
{
    public class ScenarioEditorRotateWidget : ScenarioEditorWidget
    {
        [SerializeField]
        private float _degreesToSnapTo = 15;
        [SerializeField]
        private float _rotationAmountToSnap = .4f;
        // local references for changes
        private Quaternion _initialRotation;

        private bool _snapToGrid = true;
        private MonoBehaviour _selectedObject;
        private Quaternion _selectedObjectResetRotation;
        private Quaternion _selectedObjectInitialRotation;


        public override void GrantControl(MonoBehaviour selectedObject)
        {
            base.GrantControl(selectedObject);
            _selectedObjectResetRotation = selectedObject.transform.rotation;
            this.transform.position = selectedObject.transform.position;
            _selectedObject = selectedObject;
            SelectionTargettingController.SetSelectionLock(true);
        }
        public override void RevokeControl()
        {
            base.RevokeControl();
            SelectionTargettingController.SetSelectionLock(false);
        }

        public void Cancel()
        {
            _selectedObject.transform.rotation = _selectedObjectResetRotation;
        }
        public void Reset()
        {
            // Unlike Cancel, this ignores the grant-time rotation and sets the world-aligned
            // identity.
            _selectedObject.transform.rotation = Quaternion.identity;
        }

        public void ToggleGridSnap(bool snap)
        {
            _snapToGrid = snap;
        }


        public void BeginActuation()
        {
            _initialRotation = this.transform.rotation;
            _selectedObjectInitialRotation = _selectedObject.transform.rotation;
        }

        public void Rotate(Vector3 eulers)
        {
            Debug.Log(Quaternion.Angle(_selectedObjectInitialRotation, _selectedObjectInitialRotation * Quaternion.Euler(eulers)));

            if (_snapToGrid && (Quaternion.Angle(_selectedObjectInitialRotation, _selectedObjectInitialRotation * Quaternion.Euler(eulers)) > (_degreesToSnapTo * _rotationAmountToSnap)))
            {
                Debug.Log("SNAP!");
                Vector3 nextEulers = GetNearestSnapAngles(_selectedObjectInitialRotation.eulerAngles);
                // Each axis ring sends one non-zero Euler component, so eulers.normalized is ±1 on
                // that axis, and the step adds ±15 degrees there to the rounded start angles.
                nextEulers += _degreesToSnapTo * eulers.normalized;

                this.transform.rotation = Quaternion.Euler(nextEulers);
                _selectedObject.transform.rotation = Quaternion.Euler(nextEulers);

                // Moving the starts and resetting each ring's mouse data restarts the drag angle
                // from here, so the next step needs another 6 degrees.
                _initialRotation = this.transform.rotation;
                _selectedObjectInitialRotation = _selectedObject.transform.rotation;

                foreach (RotationWidgetAxis axis in this.GetComponentsInChildren<RotationWidgetAxis>())
                {
                    axis.ResetMouseDownData();
                }
            }
            else
            {
                // Both rotations apply the drag angle on top of their starts, each in its own
                // local frame.
                this.transform.rotation = _initialRotation * Quaternion.Euler(eulers);
                _selectedObject.transform.rotation = _selectedObjectInitialRotation * Quaternion.Euler(eulers);

            }
        }

        public void EndActuation()
        {
            if (_snapToGrid)
            {
                Vector3 snappedGridRot = GetNearestSnapAngles(_selectedObject.transform.rotation.eulerAngles);

                _selectedObject.transform.rotation = Quaternion.Euler(snappedGridRot);
            }

            // Resetting to identity realigns the rings with the world axes for the next drag.
            this.transform.rotation = Quaternion.identity;
            _initialRotation = this.transform.rotation;
        }

        #region Grid snapping handling

        public Vector3 GetNearestSnapAngles(Vector3 currentPoint)
        {
            float useValue = _degreesToSnapTo;
            Vector3 returnPos = Vector3.zero;
            // C#'s % keeps the dividend's sign, but both callers pass eulerAngles, which lie in
            // [0, 360), so the remainders here are non-negative. With step 15, 37 has remainder 7
            // and rounds to 30; 38 has remainder 8, above 7.5, and rounds to 45.
            Vector3 curPosMods = new Vector3(currentPoint.x % useValue, currentPoint.y % useValue, currentPoint.z % useValue);

            returnPos = new Vector3(currentPoint.x - curPosMods.x + (curPosMods.x > useValue / 2 ? useValue : 0),
                                    currentPoint.y - curPosMods.y + (curPosMods.y > useValue / 2 ? useValue : 0),
                                    currentPoint.z - curPosMods.z + (curPosMods.z > useValue / 2 ? useValue : 0));

            return returnPos;
        }

        #endregion
    }
}
