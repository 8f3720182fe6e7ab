/*
 * Loads scenes by name through SceneManager: each private method loads one fixed demo scene, and
 * LoadScene loads any name passed in, such as from a UI event.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    // hardcoded for loading dev scenes
    void Load1x1Demo()
    {
        SceneManager.LoadScene("1x1Demo");
    }

    void Load2x2Demo()
    {
        SceneManager.LoadScene("2x2Demo");
    }

    void Load4x4Demo()
    {
        SceneManager.LoadScene("4x4Demo");
    }

    void LoadNetworked1x1Demo()
    {
        SceneManager.LoadScene("Networked1x1Demo");
    }

    void LoadNetworked2x2Demo()
    {
        SceneManager.LoadScene("Networked2x2Demo");
    }

    void LoadNetworked4x4Demo()
    {
        SceneManager.LoadScene("Networked4x4Demo");
    }

    public void LoadScene(string sceneToLoad)
    {
        // The name must match a scene included in the build settings.
        SceneManager.LoadScene(sceneToLoad);
    }
}
