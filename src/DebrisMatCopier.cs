/*
 * Gives every renderer under debrisRoot, inactive ones included, its own material copy. It copies
 * the live plane's material properties into each copy that has _IsWreckage, then sets _IsWreckage
 * to 0 on all of them.
 */
using CyreNor;
using UnityEngine;

public class DebrisMatCopier : MonoBehaviour
{
    //should be assigned in unity
    public Renderer livePlaneRenderer;
    public Transform debrisRoot;

    public void SetMats()
    {
        Material matToCopy = livePlaneRenderer.material;

        Renderer[] rends = debrisRoot.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < rends.Length; i++)
        {
            // Instantiate makes a separate material per renderer, so the edits below leave the
            // shared asset untouched.
            Material debrisMat = rends[i].material = Instantiate(rends[i].material);

            if (debrisMat.HasProperty("_IsWreckage"))
            {
                debrisMat.CopyPropertiesFromMaterial(matToCopy);
            }
            debrisMat.SetFloat("_IsWreckage", 0);
        }
    }
}
