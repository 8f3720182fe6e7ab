/*
 * Moves a first-person camera through a CharacterController, with mouse look that the R key
 * switches on and off. Keyboard axes move it across the ground at the speed set in the inspector.
 */
using UnityEngine;

public class move_camera : MonoBehaviour
{
	public float speed = 5;
	public float rotateSpeed = 2;

	bool listen_mouse = true;

	// Update is called once per frame
	void Update()
	{
		if(Input.GetKeyDown("r"))
		{
			listen_mouse = !listen_mouse;
		}

		var controller = GetComponent<CharacterController>();

		if(listen_mouse && !Camera.main.orthographic)
		{
			transform.Rotate(0f, Input.GetAxis("Mouse X") * rotateSpeed * Time.deltaTime * 100, 0f, Space.World);
			// Yaw turns around world up and pitch around the local axis, so the camera does not
			// roll.
			transform.Rotate(-Input.GetAxis("Mouse Y") * rotateSpeed * Time.deltaTime * 100, 0f, 0f, Space.Self);
		}

		Vector3 forwardMove = transform.forward;
		Vector3 sidewaysMove = transform.right;

		// Removing the vertical part and then normalising keeps full ground speed when pitched.
		// Example: a forward vector of (0,-0.87,0.5) becomes (0,0,1).
		forwardMove.y = 0f;
		sidewaysMove.y = 0f;

		float curSpeed = speed * Input.GetAxis("Vertical");
		controller.SimpleMove(forwardMove.normalized * curSpeed);

		float curSpeed2 = speed * Input.GetAxis("Horizontal");
		controller.SimpleMove(sidewaysMove.normalized * curSpeed2);
	}
	
	void OnEnable()
	{
		Cursor.visible = false;

		// In orthographic view, the controller height is set to 13.
		if(Camera.main.orthographic)
		{
			GetComponent<CharacterController>().height = 13;
		}
	}
}
