/*
 * Scene-side driver. It publishes the world physics settings on Awake, and each FixedUpdate it
 * steps every plane with Unity's fixed timestep by calling SimulationMaster.AdvanceAircraftFrame
 * directly. In Update it moves a camera behind a chosen target aircraft.
 */
using UnityEngine;
using CyreNor;

namespace CyreNor{
    public class SimulationRunner : MonoBehaviour{

        //Settings
        public PhysicsCharacteristics WorldPhysics;

        //Debug
        [SerializeField] Aircraft target;
        [SerializeField] Vector3 distance;
        [SerializeField] Vector3 lookAtOffset;
        [SerializeField] float moveSpeed;
        [SerializeField] float rotSpeed;
        public GameObject mainCam;
        public bool DebugLogging;




        private void Awake(){

            // Set in Awake so the settings are in place before any FixedUpdate steps a plane.
            GameEnvironment.PhysicsCharacteristics = WorldPhysics;
        }

        float _lastUpdateTime = -1f;

        void Update(){

            MoveCamera();

        }

        void FixedUpdate(){

            var planes = Airspace.AllPlanes();
            foreach (var plane in planes)
            {
                // Bypasses the master frame loop, so these steps record no time, turn or history.
                SimulationMaster.AdvanceAircraftFrame(plane, Time.fixedDeltaTime);
            }

        }

        void MoveCamera(){
            if(target == null) return;

            // The camera sits at the target-local point -distance, so a positive z places it
            // behind the target.
            Vector3 targetPos = target.transform.TransformPoint(-distance);
            Vector3 lookAtPoint = target.transform.position + target._visibleStates.PhysicsStates.Orientation * lookAtOffset;

            mainCam.transform.position = targetPos; 

            Quaternion _initLook = mainCam.transform.rotation;

            mainCam.transform.LookAt(lookAtPoint);

            Quaternion _finalLook = mainCam.transform.rotation;
            // Rotation eases toward the look direction by rotSpeed times frame time, while
            // position snaps to the target point.
            mainCam.transform.rotation = Quaternion.Slerp(_initLook, _finalLook, rotSpeed * Time.deltaTime);

            // Input axis 1 shifts the offset's z each frame, which moves the camera nearer to or
            // farther from the target.
            distance.z += -BrInput.Player.GetAxis(1);

        }

    }
}
