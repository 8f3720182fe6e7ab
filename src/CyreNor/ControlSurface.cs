using UnityEngine;

namespace CyreNor.Actions
{
    /// <summary>
    /// A moving control surface (aileron, elevator, rudder). Deflection is the control input from -1
    /// to 1; it turns the surface about its local hinge axis, up to the maximum angle either way,
    /// from the rest rotation it had on Awake.
    /// </summary>
    public class ControlSurface : MonoBehaviour
    {
        [SerializeField] private Vector3 _hingeAxis = Vector3.right;
        [SerializeField] private float _maxDeflectionAngle = 25f;

        private Quaternion _restRotation;
        private float _deflection;

        public float Deflection
        {
            get { return _deflection; }
            set
            {
                _deflection = Mathf.Clamp(value, -1f, 1f);
                transform.localRotation = _restRotation * Quaternion.AngleAxis(_deflection * _maxDeflectionAngle, _hingeAxis);
            }
        }

        private void Awake()
        {
            _restRotation = transform.localRotation;
        }
    }
}
