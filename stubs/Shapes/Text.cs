// Stand-in for the Shapes vector-drawing asset's text types: TextAlign, TextStyle and TextElement, whose
// TextMeshPro holds the text, size and colour last drawn through it.
using System;
using TMPro;
using UnityEngine;

namespace Shapes
{
    public enum TextAlign
    {
        Left,
        Center,
        Right
    }

    public static class TextAlignExtensions
    {
        public static TextAlignmentOptions GetTMPAlignment(this TextAlign align)
        {
            return align == TextAlign.Left ? TextAlignmentOptions.Left : align == TextAlign.Right ? TextAlignmentOptions.Right : TextAlignmentOptions.Center;
        }
    }

    [Serializable]
    public struct TextStyle
    {
        public float size;
    }

    public class TextElement : IDisposable
    {
        public TextMeshPro Tmp { get; private set; } = new TextMeshPro();

        public void Dispose()
        {
            Tmp = null;
        }
    }
}
