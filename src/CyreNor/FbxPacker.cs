/*
 * Turns a recorded sequence of aircraft physics states into an AnimationClip that replays position
 * and rotation on a Transform. Each state adds one key per channel at its own Time, and the seven
 * curves are then bound to the localPosition and localRotation properties of the object the clip
 * plays on.
 */
using UnityEngine;

namespace CyreNor
{
    public class FbxPacker
    {
        public static AnimationClip ClipFromPhysicsStates(AircraftPhysicsStates[] physicsStatesArray)
        {
            AnimationClip recordingOutput = new AnimationClip();

            // create animation curves 
            AnimationCurve curveLocationX = new AnimationCurve();
            AnimationCurve curveLocationY = new AnimationCurve();
            AnimationCurve curveLocationZ = new AnimationCurve();

            AnimationCurve curveRotationX = new AnimationCurve();
            AnimationCurve curveRotationY = new AnimationCurve();
            AnimationCurve curveRotationZ = new AnimationCurve();
            AnimationCurve curveRotationW = new AnimationCurve();


            // An empty array yields a clip whose curves have no keys.
            for (int i = 0; i < physicsStatesArray.Length; i++)
            {
                AircraftPhysicsStates stateTimestep = physicsStatesArray[i];

                curveLocationX.AddKey(stateTimestep.Time, stateTimestep.Position.x);
                curveLocationY.AddKey(stateTimestep.Time, stateTimestep.Position.y);
                curveLocationZ.AddKey(stateTimestep.Time, stateTimestep.Position.z);

                // Rotation keys come from the aerodynamic quaternion rather than the orientation;
                // each component is its own curve, so components interpolate independently between
                // keys.
                curveRotationX.AddKey(stateTimestep.Time, stateTimestep.AerodynamicQuaternion.x);
                curveRotationY.AddKey(stateTimestep.Time, stateTimestep.AerodynamicQuaternion.y);
                curveRotationZ.AddKey(stateTimestep.Time, stateTimestep.AerodynamicQuaternion.z);
                curveRotationW.AddKey(stateTimestep.Time, stateTimestep.AerodynamicQuaternion.w);
            }

            // An empty path binds the curves to the object playing the clip, not a child.
            recordingOutput.SetCurve("", typeof(Transform), "localPosition.x", curveLocationX);
            recordingOutput.SetCurve("", typeof(Transform), "localPosition.y", curveLocationY);
            recordingOutput.SetCurve("", typeof(Transform), "localPosition.z", curveLocationZ);

            recordingOutput.SetCurve("", typeof(Transform), "localRotation.x", curveRotationX);
            recordingOutput.SetCurve("", typeof(Transform), "localRotation.y", curveRotationY);
            recordingOutput.SetCurve("", typeof(Transform), "localRotation.z", curveRotationZ);
            recordingOutput.SetCurve("", typeof(Transform), "localRotation.w", curveRotationW);

            return recordingOutput;
        }
    }
}
