/*
 * While the mouse drags the object, turns it in world space by the mouse movement on each axis,
 * scaled by rotationSpeed.
 */
using UnityEngine;

public class SimpleDragRotate : MonoBehaviour
{
    public float rotationSpeed ;

    void OnMouseDrag()
    {
        float rotY = Input.GetAxis("Mouse X") * rotationSpeed;
        float rotX = Input.GetAxis("Mouse Y") * rotationSpeed;

        transform.Rotate(Vector3.up, -rotY, Space.World);
        transform.Rotate(Vector3.right, rotX, Space.World);
    }
}
