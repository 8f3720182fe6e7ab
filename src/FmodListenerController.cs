/*
 * Each frame, sends this object's position, forward and up vectors and the _velocity field to the
 * FMOD Studio listener slot of the attached StudioListener. _velocity is not changed here, so it
 * stays zero unless set from outside.
 */
using FMODUnity;
using CyreNor;
using UnityEngine;

[RequireComponent(typeof(StudioListener))]
public class FmodListenerController : MonoBehaviour
{
    protected StudioListener _fmodListener = null;
    public bool SetVelocityWithAirspeed;
    public Vector3 _velocity = new Vector3();

    private void Awake()
    {
        _fmodListener = GetComponent<StudioListener>();
        // Destroys this component when the listener is missing, so Update never runs against a
        // null listener.
        if (_fmodListener == null)
        {
            Debug.LogError("Fmod Studio Lisener on " + this.gameObject.name + " not found. Listener controller destroying itself.");
            GameObject.Destroy(this);
        }
    }

    private void Update()
    {
        FMOD.ATTRIBUTES_3D fmodAttributes = transform.position.CreateFmodAttributes_3D(_velocity, transform.forward, transform.up);
        FMODUnity.RuntimeManager.StudioSystem.setListenerAttributes(_fmodListener.ListenerNumber, fmodAttributes);
    }
}
