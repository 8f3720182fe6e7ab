// Stand-in for the Shapes vector-drawing asset's immediate-mode Draw API: holds the draw state the code sets
// and reads back (reset by ResetAllDrawStates); Text through a TextElement sets that element's text; nothing
// is drawn.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace Shapes
{
    /// <summary>
    /// Draw keeps every setting in one private State instance that each static property reads and
    /// writes. A value set once stays for all later calls until ResetAllDrawStates replaces the
    /// instance with one holding State's defaults, or ResetMatrix restores just the matrix. Of the
    /// drawing calls, only Text with a TextElement uses any of it: it copies the content, the color
    /// argument and TextStyle.size (not FontSize) onto the element's Tmp component.
    /// </summary>
    public class DrawCommand : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public struct DiscColors
    {
        public Color innerStart;
        public Color outerStart;
        public Color innerEnd;
        public Color outerEnd;

        public static implicit operator DiscColors(Color c)
        {
            return new DiscColors { innerStart = c, outerStart = c, innerEnd = c, outerEnd = c };
        }
    }

    public static class Draw
    {
        private sealed class State
        {
            public Matrix4x4 Matrix = Matrix4x4.identity;
            public Color Color = UnityEngine.Color.white;
            public ShapesBlendMode BlendMode = ShapesBlendMode.Transparent;
            public CompareFunction ZTest = CompareFunction.LessEqual;
            public float ZOffsetFactor;
            public float Thickness = 1f;
            public ThicknessSpace ThicknessSpace = ThicknessSpace.Meters;
            public float Radius = 1f;
            public ThicknessSpace RadiusSpace = ThicknessSpace.Meters;
            public LineGeometry LineGeometry = LineGeometry.Flat2D;
            public LineEndCap LineEndCaps = LineEndCap.None;
            public DiscGeometry DiscGeometry = DiscGeometry.Flat2D;
            public RegularPolygonGeometry RegularPolygonGeometry = RegularPolygonGeometry.Flat2D;
            public int RegularPolygonSideCount = 6;
            public bool UseDashes;
            public DashType DashType = DashType.Basic;
            public DashSpace DashSpace = DashSpace.Meters;
            public float DashSize = 1f;
            public float DashSpacing = 1f;
            public float DashOffset;
            public float DashShapeModifier;
            public bool UseGradientFill;
            public FillSpace GradientFillSpace = FillSpace.Local;
            public Vector3 GradientFillRadialOrigin;
            public float GradientFillRadialRadius = 1f;
            public Color GradientFillColorStart = UnityEngine.Color.white;
            public Color GradientFillColorEnd = UnityEngine.Color.white;
            public TextStyle TextStyle = new TextStyle { size = 1f };
            public float FontSize = 1f;
            public FontStyles FontStyle = FontStyles.Normal;
            public ScaleMode ScaleMode = ScaleMode.Uniform;
        }

        private static State s = new State();

        public static Matrix4x4 Matrix { get => s.Matrix; set => s.Matrix = value; }
        public static Color Color { get => s.Color; set => s.Color = value; }
        public static ShapesBlendMode BlendMode { get => s.BlendMode; set => s.BlendMode = value; }
        public static CompareFunction ZTest { get => s.ZTest; set => s.ZTest = value; }
        public static float ZOffsetFactor { get => s.ZOffsetFactor; set => s.ZOffsetFactor = value; }
        public static float Thickness { get => s.Thickness; set => s.Thickness = value; }
        public static ThicknessSpace ThicknessSpace { get => s.ThicknessSpace; set => s.ThicknessSpace = value; }
        public static float Radius { get => s.Radius; set => s.Radius = value; }
        public static ThicknessSpace RadiusSpace { get => s.RadiusSpace; set => s.RadiusSpace = value; }
        public static LineGeometry LineGeometry { get => s.LineGeometry; set => s.LineGeometry = value; }
        public static LineEndCap LineEndCaps { get => s.LineEndCaps; set => s.LineEndCaps = value; }
        public static DiscGeometry DiscGeometry { get => s.DiscGeometry; set => s.DiscGeometry = value; }
        public static RegularPolygonGeometry RegularPolygonGeometry { get => s.RegularPolygonGeometry; set => s.RegularPolygonGeometry = value; }
        public static int RegularPolygonSideCount { get => s.RegularPolygonSideCount; set => s.RegularPolygonSideCount = value; }
        public static bool UseDashes { get => s.UseDashes; set => s.UseDashes = value; }
        public static DashType DashType { get => s.DashType; set => s.DashType = value; }
        public static DashSpace DashSpace { get => s.DashSpace; set => s.DashSpace = value; }
        public static float DashSize { get => s.DashSize; set => s.DashSize = value; }
        public static float DashSpacing { get => s.DashSpacing; set => s.DashSpacing = value; }
        public static float DashOffset { get => s.DashOffset; set => s.DashOffset = value; }
        public static float DashShapeModifier { get => s.DashShapeModifier; set => s.DashShapeModifier = value; }
        public static bool UseGradientFill { get => s.UseGradientFill; set => s.UseGradientFill = value; }
        public static FillSpace GradientFillSpace { get => s.GradientFillSpace; set => s.GradientFillSpace = value; }
        public static Vector3 GradientFillRadialOrigin { get => s.GradientFillRadialOrigin; set => s.GradientFillRadialOrigin = value; }
        public static float GradientFillRadialRadius { get => s.GradientFillRadialRadius; set => s.GradientFillRadialRadius = value; }
        public static Color GradientFillColorStart { get => s.GradientFillColorStart; set => s.GradientFillColorStart = value; }
        public static Color GradientFillColorEnd { get => s.GradientFillColorEnd; set => s.GradientFillColorEnd = value; }
        public static TextStyle TextStyle { get => s.TextStyle; set => s.TextStyle = value; }
        public static float FontSize { get => s.FontSize; set => s.FontSize = value; }
        public static FontStyles FontStyle { get => s.FontStyle; set => s.FontStyle = value; }
        public static ScaleMode ScaleMode { get => s.ScaleMode; set => s.ScaleMode = value; }

        /// <summary>
        /// In Shapes the returned command collects the draws made until it is disposed and then
        /// renders them for the given camera. Here the camera and event are ignored and disposing
        /// does nothing, so draws inside a using block leave no trace.
        /// </summary>
        public static DrawCommand Command(Camera cam, CameraEvent cameraEvent)
        {
            return new DrawCommand();
        }

        public static void ResetAllDrawStates()
        {
            s = new State();
        }

        public static void ResetMatrix()
        {
            s.Matrix = Matrix4x4.identity;
        }

        public static void Line(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void Line(Vector3 start, Vector3 end, float thickness, Color color)
        {
        }

        public static void Disc(Vector3 pos, float radius, Color color)
        {
        }

        public static void Disc(Vector3 pos, Quaternion rot, float radius, Color color)
        {
        }

        public static void Ring(Vector3 pos)
        {
        }

        public static void Ring(float radius, float thickness, DiscColors colors)
        {
        }

        public static void Ring(Vector3 pos, Vector3 normal, Color color)
        {
        }

        public static void Ring(Vector3 pos, Vector3 normal, float radius, float thickness, Color color)
        {
        }

        public static void Ring(Vector3 pos, Quaternion rot, float radius, float thickness, Color color)
        {
        }

        public static void Arc(float angleRadStart, float angleRadEnd)
        {
        }

        public static void Arc(Vector3 pos, Quaternion rot, float radius, float angleRadStart, float angleRadEnd, Color color)
        {
        }

        public static void Rectangle(Vector3 pos, Quaternion rot, Vector2 size, float cornerRadius, Color color)
        {
        }

        public static void RegularPolygon(Vector3 pos, float radius, float angle, Color color)
        {
        }

        public static void RegularPolygonBorder(Vector3 pos, float radius, float thickness, float angle, float roundness)
        {
        }

        public static void Polyline(PolylinePath path, bool closed)
        {
        }

        public static void Polyline(PolylinePath path, bool closed, float thickness, Color color)
        {
        }

        public static void Polygon(PolygonPath path)
        {
        }

        public static void Polygon(PolygonPath path, Color color)
        {
        }

        public static void Text(Vector3 pos, string content)
        {
        }

        public static void Text(Vector3 pos, Quaternion rot, string content, float fontSize)
        {
        }

        public static void Text(Vector3 pos, Quaternion rot, string content, float fontSize, TMP_FontAsset font, Color color)
        {
        }

        public static void Text(Vector3 pos, Quaternion rot, string content, TextAlign align, float fontSize, TMP_FontAsset font, Color color)
        {
        }

        public static void Text(TextElement element, Vector3 pos, string content, Color color)
        {
            element.Tmp.text = content;
            element.Tmp.fontSize = s.TextStyle.size;
            element.Tmp.color = color;
        }
    }
}
