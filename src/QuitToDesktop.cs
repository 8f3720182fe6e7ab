/*
 * Closes the running application when Quit is called, e.g. from a button.
 */
using UnityEngine;

public class QuitToDesktop : MonoBehaviour
{
    public void Quit()
    {
        Application.Quit();
    }
}
