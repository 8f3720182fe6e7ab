/*
 * Puts `PlaneToReset` back into a known pose: on a key press in Preview mode it aligns the plane
 * to this object's transform, or `ResetAircraftToPhysicsStates` applies given physics states. Both
 * paths then call `LerpCamera`.
 */
using UnityEngine;

namespace CyreNor
{
    public class PlaneResetter : MonoBehaviour
    {

        public Aircraft PlaneToReset;

        public bool AllowKeyToResetPlane;
        public KeyCode ResetKey = KeyCode.End;

        private void Update()
        {
            if (AllowKeyToResetPlane)
            {

                // The key reset works only when it is allowed here and the airspace is in Preview
                // mode.
                if (Airspace.GetMode() == AirspaceMode.Preview)
                {
                    if (Input.GetKeyDown(ResetKey))
                    {
                        PlaneToReset.AlignToTransform(this.transform);

                        LerpCamera();
                    }
                }
            }
        }

        public void ResetAircraftToPhysicsStates(AircraftPhysicsStates states)
        {
            PlaneToReset.SetSimPhysicsState(states);
            LerpCamera();
        }

        public void LerpCamera()
        {
        }
    }
}
