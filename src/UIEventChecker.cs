using UnityEngine;
using UnityEngine.EventSystems;
public class UIEventChecker : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances and updated once per frame. Between Update calls it holds the value
    /// from the last frame.
    /// </summary>
    public static bool isOverUI { get; private set; }
    // Update is called once per frame
    void Update()
    {
        // Throws if the scene has no current EventSystem.
        isOverUI = EventSystem.current.IsPointerOverGameObject();
    }
}
