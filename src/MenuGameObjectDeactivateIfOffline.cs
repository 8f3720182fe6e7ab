/*
 * Each time it is enabled, hides its own game object if no online room is active.
 */
using UnityEngine;
using CyreNor;

public class MenuGameObjectDeactivateIfOffline : MonoBehaviour
{
    private void OnEnable()
    {
        if (ScrambleServerManager.Instance.ActiveRoom == null)
            gameObject.SetActive(false);
    }
}
