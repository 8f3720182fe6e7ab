/*
 * Destroys all children of this object whenever ScrambleMenu.OnMenuLoad reports the main menu,
 * with the static subscription held from Awake to OnDestroy.
 */
using CyreNor;
using UnityEngine;

public class ChildObjectDestroyOnMainMenuLoad : MonoBehaviour
{
    void Awake()
    {
        ScrambleMenu.OnMenuLoad += DestroyChildObjects;
    }
    private void OnDestroy()
    {
        ScrambleMenu.OnMenuLoad -= DestroyChildObjects;
    }

    public void DestroyChildObjects(ScrambleMenuType typeToLoad)
    {
        if(typeToLoad == ScrambleMenuType.MainMenu)
        {
            // Destroy takes effect at frame end, so childCount and the child indices hold steady
            // through the loop.
            for(int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
    }
}
