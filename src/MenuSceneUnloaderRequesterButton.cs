/*
 * Asynchronously unloads the scene this object belongs to when the Button on the same object is
 * clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuSceneUnloaderRequesterButton : MonoBehaviour
{
    private void Start()
    {
        GetComponent<UnityEngine.UI.Button>().onClick.AddListener(RequestLoadCustomisationScene);
    }

    private void RequestLoadCustomisationScene()
    {
        SceneManager.UnloadSceneAsync(gameObject.scene);
    }
}
