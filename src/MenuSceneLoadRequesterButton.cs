/*
 * Loads the scene named in the inspector additively and asynchronously when the Button on this
 * object is clicked, keeping the scenes already loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuSceneLoadRequesterButton : MonoBehaviour
{
    [SerializeField]
    private string sceneName;

    private void Start()
    {
        GetComponent<UnityEngine.UI.Button>().onClick.AddListener(RequestLoadCustomisationScene);
    }

    private void RequestLoadCustomisationScene()
    {
        SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
    }
}
