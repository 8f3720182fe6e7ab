/*
 * Spins its transform around the local Y axis at a set speed in degrees per second; the speed
 * starts at 0, so the model holds still until SetRotationSpeed is called.
 */
using UnityEngine;

namespace CyreNor.ModelViewer
{

    public class ModelAnchor : MonoBehaviour
    {
        #region FIELDS

        float _rotateSpeed = 0f;

        #endregion FIELDS


        #region PUBLIC METHODS

        public void SetRotationSpeed(float speed) {
            _rotateSpeed = speed;
        }
        #endregion PUBLIC METHODS

        #region PRIVATE METHODS

        void Update() {
            // Reads the angles back from the current rotation and adds this frame's step, e.g. 90
            // deg/s at 0.02 s adds 1.8 degrees.
            Vector3 eulars = transform.localRotation.eulerAngles;
            eulars.y += Time.deltaTime * _rotateSpeed;
            transform.localRotation = Quaternion.Euler(eulars);
        }
        #endregion PRIVATE METHODS
    }
}
