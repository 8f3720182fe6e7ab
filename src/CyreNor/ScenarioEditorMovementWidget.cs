/*
 * A move gizmo for the scenario editor that drags the selected object and itself together.
 * BeginActuation records both start positions. Each Translate call takes the drag offset from
 * those starts and either jumps one grid step once the drag passes a threshold, moving the starts
 * to the new point, or moves freely within the world radius and above water height. EndActuation
 * rounds to the nearest grid point when snapping is on, and both report to the active
 * ScenarioEditorManager.
 */
using Torletro.RoutingServer;
using UnityEngine;


namespace CyreNor
{
    public class ScenarioEditorMovementWidget : ScenarioEditorWidget
    {
        private enum MovementAxis
        {
            x,
            y,
            z
        }
        // local references for changes
        private Vector3 _resetPosition;
        /// <summary>
        /// Widget position at the start of the current drag or after the latest snap; Translate
        /// offsets are measured from it.
        /// </summary>
        private Vector3 _initialPosition;

        private MonoBehaviour _selectedObject;
        private Vector3 _selectedObjectInitialPosition;

        [SerializeField]
        private float _opt_gridPercentToSnap = .2f;
        [SerializeField]
        private float _opt_scalarValueToUseInts = 50;
        [SerializeField]
        private float _opt_gridSizeToIgnoreSubdivision = 111;
        public override void GrantControl(MonoBehaviour selectedObject)
        {
            base.GrantControl(selectedObject);
            _resetPosition = selectedObject.transform.position;
            this.transform.position = selectedObject.transform.position;
            _selectedObject = selectedObject;
            SelectionTargettingController.SetSelectionLock(true);
        }

        public override void RevokeControl()
        {
            base.RevokeControl();
            SelectionTargettingController.SetSelectionLock(false);
        }
        private bool _snapToGrid = true;
        public void ToggleGridSnap(bool snap)
        {
            _snapToGrid = snap;
        }

        public void Cancel()
        {
            // Only the object is restored; the widget stays where the drag left it.
            _selectedObject.transform.position = _resetPosition;
        }

        public void BeginActuation()
        {
            _initialPosition = this.transform.position;
            _selectedObjectInitialPosition = _selectedObject.transform.position;
        }
        public void Translate(Vector3 amount)
        {
            // The threshold uses the subdivision size even when GetScalar's step is the whole
            // interval: with an interval of 100 and 4 subdivisions, a drag beyond 5 units jumps
            // 100.
            if(_snapToGrid && amount.magnitude > (((float)Navgrid_Base.Instance.GridInterval / ((float)Navgrid_Base.Instance.GridSubdivisions)) * _opt_gridPercentToSnap))
            {
                Debug.Log(amount.normalized.ToString() + "   ::     " + _initialPosition.ToString());
                Vector3 newPos = GetNextNearestGridPosition(_initialPosition, amount.normalized);

                this.transform.position = newPos;
                _selectedObject.transform.position = newPos;

                // Moving the starts and resetting each axis's mouse data makes the next step
                // measure from the snapped point, so the drag must pass the threshold again.
                _initialPosition = this.transform.position;
                _selectedObjectInitialPosition = _selectedObject.transform.position;

                foreach(MovementWidgetAxis axis in this.GetComponentsInChildren<MovementWidgetAxis>())
                {
                    axis.ResetMouseDownData();
                }
            }
            else
            {
                Vector3 cumulative = _initialPosition + amount;
                // Limits horizontal distance from the world origin to the bounds radius while
                // keeping height, then raises height to the water impact level if it is below it.
                Vector3 cumulativeProjection = cumulative;
                cumulativeProjection.y = 0;
                if (cumulativeProjection.magnitude > ScrambleEngineManager.GetBoundsRadius())
                {
                    cumulativeProjection = ScrambleEngineManager.GetBoundsRadius() * cumulativeProjection.normalized;
                    cumulative.x = cumulativeProjection.x;
                    cumulative.z = cumulativeProjection.z;
                }

                if (cumulative.y < GameplayParameters.Damage_WaterImpactHeight)
                {
                    cumulative.y = GameplayParameters.Damage_WaterImpactHeight;
                }

                this.transform.position = cumulative;
                // The object follows the widget's displacement, which keeps any offset between
                // them from the drag start.
                _selectedObject.transform.position = _selectedObjectInitialPosition + (cumulative - _initialPosition);
            }

           ((ScenarioEditorManager)ScrambleEngineManager.ActiveGameplayManager).CompleteSelectionAdjustment();
        }

        public void EndActuation()
        {
            if (_snapToGrid)
            {
                // Rounds the object's position and puts both the object and the widget on that
                // point.
                Vector3 snappedGridPos = GetNearestGridPosition(_selectedObject.transform.position);
                this.transform.position = snappedGridPos;
                _selectedObject.transform.position = snappedGridPos;
            }

            ((ScenarioEditorManager)ScrambleEngineManager.ActiveGameplayManager).CompleteSelectionAdjustment();
        }
        #region Grid snapping handling

        /// <summary>
        /// Rounds each axis to the nearest multiple of the grid step. A remainder above half rounds
        /// up. For example, 137 with step 25 has remainder 12, giving 125. Remainders are taken as
        /// non-negative, so negative values also round to the nearest multiple.
        /// </summary>
        public Vector3 GetNearestGridPosition(Vector3 currentPoint)
        {
            float useValue = GetScalar();
            Vector3 returnPos = Vector3.zero;
            if (useValue >= _opt_scalarValueToUseInts)
            {
                // Mathf.Repeat gives a remainder in [0, step) even for negative values: with step
                // 50, -20 has remainder 30, which exceeds 25, so -20 rounds to 0.
                Vector3 curPosMods = new Vector3(Mathf.Repeat(currentPoint.x, useValue), Mathf.Repeat(currentPoint.y, useValue), Mathf.Repeat(currentPoint.z, useValue));

                returnPos = new Vector3(currentPoint.x - curPosMods.x + (curPosMods.x > useValue / 2 ? useValue : 0),
                                        currentPoint.y - curPosMods.y + (curPosMods.y > useValue / 2 ? useValue : 0),
                                        currentPoint.z - curPosMods.z + (curPosMods.z > useValue / 2 ? useValue : 0));
            }
            else
            {
                // Casting truncates toward zero, so fractions are dropped before rounding: 12.9
                // becomes 12.
                int x = (int)currentPoint.x;
                int y = (int)currentPoint.y;
                int z = (int)currentPoint.z;
                int useVal = (int)useValue;

                // Adding the step before the second modulo turns C#'s negative remainders
                // non-negative: -7 with step 10 gives -7, then 3.
                int curPosModX = ((x % useVal) + useVal) % useVal;
                int curPosModY = ((y % useVal) + useVal) % useVal;
                int curPosModZ = ((z % useVal) + useVal) % useVal;

                // Integer halving makes odd steps round up sooner: with step 5 the half is 2, so a
                // remainder of 3 rounds up.
                int remX = x - curPosModX + (curPosModX > useVal / 2 ? useVal : 0);
                int remY = y - curPosModY + (curPosModY > useVal / 2 ? useVal : 0);
                int remZ = z - curPosModZ + (curPosModZ > useVal / 2 ? useVal : 0);

                returnPos = new Vector3(remX, remY, remZ);
            }

            return returnPos;
        }

        public Vector3 GetNextNearestGridPosition(Vector3 currentPoint, Vector3 direction)
        {
            Vector3 nearestPos = GetNearestGridPosition(currentPoint);

            float useValue = GetScalar();
            Vector3 returnPos = nearestPos + (direction * useValue);

            Vector3 projected = returnPos;
            projected.y = 0;
            // A step that would leave the horizontal bounds is dropped, and the object stays on
            // its nearest grid point.
            if (projected.magnitude > ScrambleEngineManager.GetBoundsRadius())
            {
                returnPos = nearestPos;
            }

            if (returnPos.y < GameplayParameters.Damage_WaterImpactHeight)
            {
                returnPos.y = GameplayParameters.Damage_WaterImpactHeight;
            }

            return returnPos;
        }

        private float GetScalar()
        {
            // For example, an interval of 200 with 4 subdivisions gives 50, and an interval of 100
            // gives 100.
            float useValue = (Navgrid_Base.Instance.GridInterval > _opt_gridSizeToIgnoreSubdivision) ? (float)Navgrid_Base.Instance.GridInterval / ((float)Navgrid_Base.Instance.GridSubdivisions) :
                    Navgrid_Base.Instance.GridInterval;

            return useValue;
        }

        #endregion
    }
}
