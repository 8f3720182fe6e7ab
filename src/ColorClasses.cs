/*
 * Declares serializable colour groups for the inspector. Each colour field accepts alpha and HDR
 * values. The ghost outline struct holds only an integer effect ID and no colour.
 */
using System;
using UnityEngine;

[Serializable]
public struct GroupBadgeColors
{
    /// <summary>
    /// ColorUsage(true, true) makes the inspector picker show alpha and allow HDR values above 1.
    /// </summary>
    [ColorUsage(true, true)]
    public Color ImageColor;
    [ColorUsage(true, true)]
    public Color ImageColor2;
}

[Serializable]
public struct HUDTextColor
{
    [ColorUsage(true, true)]
    public Color TextColor;
}

[Serializable]
public struct HeightStickColors
{
    [ColorUsage(true, true)]
    public Color LowerThanColor;
    [ColorUsage(true, true)]
    public Color HigherThanColor;
    [ColorUsage(true, true)]
    public Color GhostLowerThanColor;
    [ColorUsage(true, true)]
    public Color GhostHigherThanColor;
}

[Serializable]
public struct GhostOutlineColors
{
    public int outlineEffectID;
}
