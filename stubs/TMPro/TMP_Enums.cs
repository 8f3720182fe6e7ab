// Stand-in for TextMeshPro's style enums (FontStyles, TextAlignmentOptions), with TextMeshPro's values.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514,
        Right = 516,
        MidlineLeft = 4097,
        MidlineRight = 4100
    }
}
