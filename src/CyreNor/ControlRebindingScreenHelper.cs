/*
 * Opens the ControlRebinding scene on top of the scenes already loaded, and later removes it again
 * by the same scene name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyreNor
{
    public class ControlRebindingScreenHelper : MonoBehaviour
    {
        public static void ShowControlRebinding()
        {
            SceneManager.LoadScene("ControlRebinding", LoadSceneMode.Additive);
        }

        public void UnloadScene()
        {
            SceneManager.UnloadSceneAsync("ControlRebinding");
        }
    }
}
