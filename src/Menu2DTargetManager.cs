/*
 * Colours the target markers of one section on the 2D map. SetTargetElements must run first: it
 * finds the instantiated target ring, gathers the triangle markers and the child link lines, and
 * flips the triangles for attack targets. SectionSelected and SectionDeselected then recolour all
 * of these together. HighlightLink and UnhighlightLink recolour a single link, chosen by its
 * numeric name.
 */
using System.Collections.Generic;
using CyreNor;
using UnityEngine;
using System.Linq;
using System;

public class Menu2DTargetManager : MonoBehaviour
{
    public TargetType targetType;

    [ColorUsage(true, true)]
    [SerializeField] public Color AttackColor = Color.white;
    [ColorUsage(true, true)]
    [SerializeField] public Color DefendColor = Color.white;
    [ColorUsage(true, true)]
    [SerializeField] public Color UnselectedColor = Color.white;
    private Shapes.Disc TargetRing;
    private List<Shapes.RegularPolygon> Tris;
    private List<Shapes.Line> TargetLinks;
    /// <summary>
    /// Becomes true only once a "TargetIcon(Clone)" child is found; while it is false, selection
    /// changes recolour nothing, not even the triangles or links.
    /// </summary>
    private bool hasTargets;

    public void SetTargetElements()
    {
        hasTargets = false;
        // "(Clone)" is the suffix Unity gives to instantiated copies, so this finds a target icon
        // prefab spawned under this section.
        var targetIconInstance = transform.Find("TargetIcon(Clone)");
        if (targetIconInstance)
        {
            Debug.Log("Found TargetIcon");
            TargetRing = targetIconInstance.GetComponentInChildren<Shapes.Disc>();
            hasTargets = true;
        }
        
        Tris = new List<Shapes.RegularPolygon>();

        // Searches the object itself and all active descendants for anything named exactly "Tri".
        foreach(var child in GetComponentsInChildren<Transform>())
        {
            if (child.name == "Tri")
            {
                var triComponent = child.GetComponent<Shapes.RegularPolygon>();
                Tris.Add(triComponent);
            }
        }

        foreach(var tri in Tris)
        {
            if (targetType == TargetType.Attack)
            {
                // Adds half a turn in radians so that attack triangles point the opposite way to
                // defend ones.
                tri.Angle += (float)Math.PI;
            }
        }

        TargetLinks = new List<Shapes.Line>();

        // Only direct children are checked for lines; their names must parse as integers for
        // HighlightLink and UnhighlightLink, or int.Parse throws.
        for (int n = 0; n < transform.childCount; n++)
        {
            transform.GetChild(n).TryGetComponent(out Shapes.Line line);
            if(line)
            {
                TargetLinks.Add(line);
            }
        }
    }

    public void SectionSelected()
    {
        if (!hasTargets)
        {
            return;
        }

        TargetRing.Color = targetType == TargetType.Attack ? AttackColor : DefendColor;

        foreach(var tri in Tris)
        {
            tri.Color = targetType == TargetType.Attack ? AttackColor : DefendColor;
        }

        foreach(var link in TargetLinks)
        {
            link.Color = targetType == TargetType.Attack ? AttackColor : DefendColor;
        }
    }

    public void SectionDeselected()
    {
        if(!hasTargets)
        {
            return;
        }

        TargetRing.Color = UnselectedColor;

        foreach (var tri in Tris)
        {
            tri.Color = UnselectedColor;
        }

        foreach (var link in TargetLinks)
        {
            link.Color = UnselectedColor;
        }
    }

    public void HighlightLink(int originatingSectionNumber)
    {
        // The colour follows the originating section's target type from the scenario, not this
        // manager's own targetType field.
        var targetType = MenuScrambledSquadronsManager.Instance.Scenario.Sections[originatingSectionNumber].SectionTarget.TargetType;
        // Does nothing when no link has that index, like UnhighlightLink.
        var link = TargetLinks.Where(line => int.Parse(line.name) == originatingSectionNumber).FirstOrDefault();
        if (link != null)
        {
            link.Color = GetColorFromTargetType(targetType);
        }
    }

    public void UnhighlightLink(int originatingSectionNumber)
    {
        var link = TargetLinks.Where(line => int.Parse(line.name) == originatingSectionNumber).FirstOrDefault();
        if (link != null)
        {
            link.Color = UnselectedColor;
        }
    }

    /// <summary>
    /// Any type other than Attack falls back to DefendColor.
    /// </summary>
    public Color GetColorFromTargetType(TargetType targetType)
    {
        if (targetType == TargetType.Attack)
            return AttackColor;

        return DefendColor;
    }
}
