/*
 * Serializable color groups, one struct per visual element, so each set of colors can be edited
 * together in the Unity inspector and saved in assets. The ColorUsage attributes only change the
 * inspector color picker; a second argument of true allows HDR intensities above 1.
 */
using System;
using UnityEngine;

[Serializable]
public struct MenuTabColor
{
    [ColorUsage(true, true)]
    public Color TabColor;
}

[Serializable]
public struct MovingGhostColors
{
    public Color materialColor;
}

[Serializable]
public struct OutlineColors
{
    [ColorUsage(true, true)]
    public Color OutlineColor1;
    [ColorUsage(true, true)]
    public Color OutlineColor2;
}

[Serializable]
public struct PlanningTrailColors
{
    /// <summary>
    /// Alpha stays editable but HDR is off, so the picker keeps channels in the 0 to 1 range,
    /// unlike the HDR fields above.
    /// </summary>
    [ColorUsage(true, false)]
    public Color ProjectionLineColor;
}

[Serializable]
public struct PlayerBarColor
{
    [ColorUsage(true, true)]
    public Color BarColor;
}

[Serializable]
public struct ReticleColors
{
    [ColorUsage(true, true)]
    public Color MarkerColor1;
    [ColorUsage(true, true)]
    public Color MarkerColor2;
}

[Serializable]
public struct ReviewTrailColors
{
    [ColorUsage(true, false)]
    public Color HistoryLineColor;
}

[Serializable]
public struct StaticGhostColors
{
    public Color materialColor;
    public Color undersideColor;
}
