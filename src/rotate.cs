using UnityEngine;

/// <summary>
/// Spins the object about its own vertical axis at 40 degrees per second.
/// </summary>
public class rotate : MonoBehaviour {
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        transform.RotateAround(transform.position, Vector3.up, 40 * Time.deltaTime);
    }
}
