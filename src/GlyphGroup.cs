/*
 * Shows the gamepad prompt objects and hides the keyboard-and-mouse ones when isUsingController is
 * true, and the reverse when it is false.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GlyphGroup : MonoBehaviour
{
    public List<GameObject> PAD_Elements;
    public List<GameObject> KBM_Elements;

    public void UpdateElements(bool isUsingController)
    {
        foreach(GameObject prompt in PAD_Elements)
        {
            prompt.SetActive(isUsingController);
        }

        foreach (GameObject prompt in KBM_Elements)
        {
            prompt.SetActive(!isUsingController);
        }
    }
}
