/*
 * Base for components that restore part of a menu when its ScrambleMenu raises OnMenuReset;
 * ParentMenu falls back to the ScrambleMenu on the root object if none is assigned.
 */
using CyreNor;
using UnityEngine;

public abstract class MenuConfigurationResetter : MonoBehaviour
{
    [SerializeField] private ScrambleMenu sceneScrambleMenu;

    public abstract void ResetConfiguration();

    protected ScrambleMenu ParentMenu
    {
        get
        {
            if (sceneScrambleMenu == null)
                sceneScrambleMenu = transform.root.GetComponent<ScrambleMenu>();
            return sceneScrambleMenu;
        }
    }

    /// <summary>
    /// A subclass that declares its own Awake hides this one and loses the subscription.
    /// </summary>
    protected void Awake()
    {
        ParentMenu.OnMenuReset += ResetConfiguration;
    }

    private void OnDestroy()
    {
        ParentMenu.OnMenuReset -= ResetConfiguration;
    }
}
