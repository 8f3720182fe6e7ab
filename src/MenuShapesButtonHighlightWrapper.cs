/*
 * Tints a list of Shapes fills on hover and click. Start stores the first element's start fill
 * colour as the resting colour for all elements. Hovering applies the highlight tint and leaving
 * applies the resting colour, each keeping every element's current alpha. A click applies the
 * pressed tint, alpha included, then restores the resting colour half a second later.
 */
using Shapes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuShapesButtonHighlightWrapper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private UnityEngine.UI.Button button;

    [SerializeField]
    private List<IFillable> shapesElements;

    [SerializeField]
    [ColorUsage(true, true)]
    private Color highlightedColorTint;

    [SerializeField]
    [ColorUsage(true, true)]
    private Color pressedColorTint;

    Color unHighlightedColor;

    void Start()
    {
        button.onClick.AddListener(OnClick);
        // At least one element is required, and the first element's colour becomes the resting
        // colour for every element.
        unHighlightedColor = shapesElements[0].FillColorStart;
    }

    public void OnClick()
    {
        for (int i = 0; i < shapesElements.Count; i++)
        {
            shapesElements[i].FillColorStart = pressedColorTint;
        }

        // Invoke finds UnHighlight by its name string, so renaming that method breaks this delayed
        // reset. The reset keeps the pressed tint's alpha because UnHighlight copies the current
        // alpha.
        Invoke("UnHighlight", .5f); 
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UnHighlight();
    }

    private void Highlight()
    {
        for (int i = 0; i < shapesElements.Count; i++)
        {
            var color = highlightedColorTint;
            // Only the RGB of the tint is applied; each element keeps its own alpha.
            color.a = shapesElements[i].FillColorStart.a;
            shapesElements[i].FillColorStart = color;
        }
    }

    private void UnHighlight()
    {
        for (int i = 0; i < shapesElements.Count; i++)
        {
            var color = unHighlightedColor;
            color.a = shapesElements[i].FillColorStart.a;
            shapesElements[i].FillColorStart = color;
        }
    }
}
