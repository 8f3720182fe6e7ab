/*
 * Applies the configured color to the assigned Image once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemColorizer : MonoBehaviour
{
    public Image image;
    public Color color;
    public CustomisationUI customUI;

    void Start()
    {
        image.color = color;
    }
}
