using UnityEngine;

/// <summary>
/// Quits the application while escape is held.
/// </summary>
public class listen_quit : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        if(Input.GetKey("escape"))
        {
            Application.Quit();
        }
	}
}
