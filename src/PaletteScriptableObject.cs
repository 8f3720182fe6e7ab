/*
 * A palette asset that wraps one PaletteData and offers two editing helpers: one shifts the hue of
 * its colors, the other writes them out as a palette config file. The written file uses the
 * [Palette] chunk and the key names that PaletteManagerSO.PaletteDataFromFilename reads, with each
 * color written as #RRGGBBAA. A saved file can therefore be named in PaletteConfig.txt and loaded
 * back.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Scramble/Pallete", fileName = "New Palette")]
public class PaletteScriptableObject : ScriptableObject
{


    /// <summary>
    /// PaletteManagerSO returns this same object when no config palette overrides it, so edits made
    /// here are seen by its callers.
    /// </summary>
    public PaletteData _palette;

    /// <summary>
    /// Rotates the hue of each listed color by amt, where 1 is a full turn, and keeps saturation,
    /// value and alpha. It changes this asset's palette in place.
    /// </summary>
    public void AdjustPaletteHSV(float amt)
    {
        _palette._movingGhostColors.materialColor = AdjustColorHSV(_palette._movingGhostColors.materialColor, amt);
        _palette._staticGhostColors.materialColor = AdjustColorHSV(_palette._staticGhostColors.materialColor, amt);
        _palette._staticGhostColors.undersideColor = AdjustColorHSV(_palette._staticGhostColors.undersideColor, amt);
        _palette._planningTrailColors.ProjectionLineColor = AdjustColorHSV(_palette._planningTrailColors.ProjectionLineColor, amt);
        _palette._reviewTrailColors.HistoryLineColor = AdjustColorHSV(_palette._reviewTrailColors.HistoryLineColor, amt);
        _palette._heightStickColors.GhostHigherThanColor = AdjustColorHSV(_palette._heightStickColors.GhostHigherThanColor, amt);
        _palette._heightStickColors.GhostLowerThanColor = AdjustColorHSV(_palette._heightStickColors.GhostLowerThanColor, amt);
        _palette._heightStickColors.HigherThanColor = AdjustColorHSV(_palette._heightStickColors.HigherThanColor, amt);
        _palette._heightStickColors.LowerThanColor = AdjustColorHSV(_palette._heightStickColors.LowerThanColor, amt);
        _palette._groupBadgeColors.ImageColor = AdjustColorHSV(_palette._groupBadgeColors.ImageColor, amt);
        _palette._groupBadgeColors.ImageColor2 = AdjustColorHSV(_palette._groupBadgeColors.ImageColor2, amt);
        _palette._reticleColors.MarkerColor1 = AdjustColorHSV(_palette._reticleColors.MarkerColor1, amt);
        _palette._outlineColors.OutlineColor1 = AdjustColorHSV(_palette._outlineColors.OutlineColor1, amt);
        _palette._menuTabColor.TabColor = AdjustColorHSV(_palette._menuTabColor.TabColor, amt);
        _palette._playerBarColor.BarColor = AdjustColorHSV(_palette._playerBarColor.BarColor, amt);
        _palette._hudTextColor.TextColor = AdjustColorHSV(_palette._hudTextColor.TextColor, amt);
    }

    private Color AdjustColorHSV(Color input, float amt)
    {
        // Worked example: H 0.9 with amt 0.25 gives 1.15, and the first loop brings it to 0.15. H
        // 0.1 with amt -0.3 gives -0.2, and the second loop brings it to 0.8.
        Color.RGBToHSV(input, out float H, out float S, out float V);
        H += amt;
        // The loops, rather than a single step, also wrap amounts larger than a full turn.
        while (H > 1f)
        {
            H -= 1;
        }
        while (H < 0f)
        {
            H += 1;
        }
        Color returnColor = Color.HSVToRGB(H, S, V);
        // RGBToHSV ignores alpha and HSVToRGB returns an opaque color, so the input's alpha is
        // copied back.
        returnColor.a = input.a;
        return returnColor;
    }




    /// <summary>
    /// Writes Config/&lt;name&gt;.txt under streaming assets. For example, name "Blue" writes
    /// Config/Blue.txt, and PaletteConfig.txt must then name it as "Blue.txt".
    /// </summary>
    public void WritePaletteToPersistentDataPath(string name)
    {
        // This header is the chunk that PaletteDataFromFilename looks up with GetChunk("Palette").
        string newConfig = "[Palette]\n";

        // ToHtmlStringRGBA returns eight hex digits without a leading '#', so the '#' is added
        // here; opaque red is written as #FF0000FF.
        newConfig = newConfig + "MovingGhostColorsMaterialColor #" + ColorUtility.ToHtmlStringRGBA(_palette._movingGhostColors.materialColor) + "\n";
        newConfig = newConfig + "StaticGhostColorsMaterialColor #" + ColorUtility.ToHtmlStringRGBA(_palette._staticGhostColors.materialColor) + "\n";
        newConfig = newConfig + "StaticGhostColorsUndersideColor #" + ColorUtility.ToHtmlStringRGBA(_palette._staticGhostColors.undersideColor) + "\n";
        newConfig = newConfig + "PlanningTrailColorsProjectionLineColor #" + ColorUtility.ToHtmlStringRGBA(_palette._planningTrailColors.ProjectionLineColor) + "\n";
        newConfig = newConfig + "ReviewTrailColorsHistoryLineColor #" + ColorUtility.ToHtmlStringRGBA(_palette._reviewTrailColors.HistoryLineColor) + "\n";
        newConfig = newConfig + "HeightStickColorsGhostHigherThanColor #" + ColorUtility.ToHtmlStringRGBA(_palette._heightStickColors.GhostHigherThanColor) + "\n";
        newConfig = newConfig + "HeightStickColorsGhostLowerThanColor #" + ColorUtility.ToHtmlStringRGBA(_palette._heightStickColors.GhostLowerThanColor) + "\n";
        newConfig = newConfig + "HeightStickColorsHigherThanColor #" + ColorUtility.ToHtmlStringRGBA(_palette._heightStickColors.HigherThanColor) + "\n";
        newConfig = newConfig + "HeightStickColorsLowerThanColor #" + ColorUtility.ToHtmlStringRGBA(_palette._heightStickColors.LowerThanColor) + "\n";
        newConfig = newConfig + "GroupBadgeColorsImageColor #" + ColorUtility.ToHtmlStringRGBA(_palette._groupBadgeColors.ImageColor) + "\n";
        newConfig = newConfig + "GroupBadgeColorsImageColor2 #" + ColorUtility.ToHtmlStringRGBA(_palette._groupBadgeColors.ImageColor2) + "\n";
        newConfig = newConfig + "ReticleColorsMarkerColor1 #" + ColorUtility.ToHtmlStringRGBA(_palette._reticleColors.MarkerColor1) + "\n";
        newConfig = newConfig + "ReticleColorsMarkerColor2 #" + ColorUtility.ToHtmlStringRGBA(_palette._reticleColors.MarkerColor2) + "\n";
        newConfig = newConfig + "OutlineColorsOutlineColor1 #" + ColorUtility.ToHtmlStringRGBA(_palette._outlineColors.OutlineColor1) + "\n";
        newConfig = newConfig + "OutlineColorsOutlineColor2 #" + ColorUtility.ToHtmlStringRGBA(_palette._outlineColors.OutlineColor2) + "\n";
        newConfig = newConfig + "MenuTabColorTabColor #" + ColorUtility.ToHtmlStringRGBA(_palette._menuTabColor.TabColor) + "\n";
        newConfig = newConfig + "PlayerBarColorBarColor #" + ColorUtility.ToHtmlStringRGBA(_palette._playerBarColor.BarColor) + "\n";
        newConfig = newConfig + "HUDTextColorTextColor #" + ColorUtility.ToHtmlStringRGBA(_palette._hudTextColor.TextColor) + "\n";

        string _internalPath = Application.streamingAssetsPath + "/Config/" + name + ".txt";

        // WriteAllText creates or overwrites the file. The Config folder must already exist, or it
        // throws.
        System.IO.File.WriteAllText(_internalPath, newConfig);
        Debug.Log(_internalPath);
    }
}
