// Stand-in for the Shapes vector-drawing asset's components: ImmediateModeShapeDrawer (a plain base whose
// DrawShapes is never called, as nothing renders) and the shape renderers, which hold their properties and
// report world bounds from their own geometry; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Shapes
{
    /// <summary>
    /// Each concrete shape overrides GetLocalBounds with a box built from its own fields. Disc and
    /// RegularPolygon give a flat square twice Radius wide, Rectangle gives Width by Height, and
    /// Line, Polygon and Polyline give the box around their points (a zero box at the origin when
    /// empty); the base gives a zero box. GetWorldBounds maps that box's eight corners through the
    /// transform and fits one axis-aligned box around them. For example, a 2 by 1 Rectangle at the
    /// origin with unit scale, turned 90 degrees about z, reports a 1 by 2 world box.
    /// </summary>
    public class ImmediateModeShapeDrawer : MonoBehaviour
    {
        public virtual void DrawShapes(Camera cam)
        {
        }
    }

    public interface IFillable
    {
        FillType FillType { get; set; }
        FillSpace FillSpace { get; set; }
        Color FillColorStart { get; set; }
        Color FillColorEnd { get; set; }
        Vector3 FillLinearStart { get; set; }
        Vector3 FillLinearEnd { get; set; }
    }

    public class ShapeRenderer : MonoBehaviour
    {
        public Color Color = Color.white;
        public ShapesBlendMode BlendMode = ShapesBlendMode.Transparent;
        public CompareFunction ZTest = CompareFunction.LessEqual;

        public Bounds GetWorldBounds()
        {
            Bounds local = GetLocalBounds();
            Vector3 min = local.min;
            Vector3 max = local.max;
            Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            }
            return world;
        }

        protected virtual Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        protected static Bounds BoundsOf(IEnumerable<Vector3> points)
        {
            bool first = true;
            Bounds b = new Bounds(Vector3.zero, Vector3.zero);
            foreach (Vector3 p in points)
            {
                if (first)
                {
                    b = new Bounds(p, Vector3.zero);
                    first = false;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
            return b;
        }
    }

    public class FillableShapeRenderer : ShapeRenderer, IFillable
    {
        [SerializeField] private FillType _fillType = FillType.LinearGradient;
        [SerializeField] private FillSpace _fillSpace = FillSpace.Local;
        [SerializeField] private Color _fillColorStart = Color.black;
        [SerializeField] private Color _fillColorEnd = Color.white;
        [SerializeField] private Vector3 _fillLinearStart;
        [SerializeField] private Vector3 _fillLinearEnd = Vector3.up;

        public Vector3 FillRadialOrigin;
        public float FillRadialRadius = 1f;

        public FillType FillType { get => _fillType; set => _fillType = value; }
        public FillSpace FillSpace { get => _fillSpace; set => _fillSpace = value; }
        public Color FillColorStart { get => _fillColorStart; set => _fillColorStart = value; }
        public Color FillColorEnd { get => _fillColorEnd; set => _fillColorEnd = value; }
        public Vector3 FillLinearStart { get => _fillLinearStart; set => _fillLinearStart = value; }
        public Vector3 FillLinearEnd { get => _fillLinearEnd; set => _fillLinearEnd = value; }
    }

    public class Disc : ShapeRenderer
    {
        public DiscGeometry Geometry = DiscGeometry.Flat2D;
        public float Radius = 1f;
        public float Thickness = 0.1f;
        public float AngRadiansStart;
        public float AngRadiansEnd = Mathf.PI * 2f;
        public Color ColorInner = Color.white;
        public Color ColorOuter = Color.white;
        public bool Dashed;
        public DashType DashType = DashType.Basic;
        public DashSpace DashSpace = DashSpace.Meters;
        public float DashSize = 1f;
        public float DashSpacing = 1f;
        public float DashOffset;
        public float DashShapeModifier;

        protected override Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, new Vector3(Radius * 2f, Radius * 2f, 0f));
        }
    }

    public class Line : ShapeRenderer
    {
        public Vector3 Start;
        public Vector3 End = Vector3.right;
        public float Thickness = 0.1f;
        public float DashOffset;

        protected override Bounds GetLocalBounds()
        {
            return BoundsOf(new[] { Start, End });
        }
    }

    public class RegularPolygon : ShapeRenderer
    {
        public RegularPolygonGeometry Geometry = RegularPolygonGeometry.Flat2D;
        public int Sides = 6;
        public float Radius = 1f;
        public float Angle;
        public float Roundness;
        public float Thickness = 0.1f;
        public ThicknessSpace ThicknessSpace = ThicknessSpace.Meters;

        protected override Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, new Vector3(Radius * 2f, Radius * 2f, 0f));
        }
    }

    public class Rectangle : FillableShapeRenderer
    {
        public float Width = 1f;
        public float Height = 1f;
        public Vector4 CornerRadii;

        public float CornerRadius
        {
            get => CornerRadii.x;
            set => CornerRadii = new Vector4(value, value, value, value);
        }

        protected override Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, new Vector3(Width, Height, 0f));
        }
    }

    public class Polygon : FillableShapeRenderer
    {
        public List<Vector2> points = new List<Vector2>();

        public void SetPoints(IEnumerable<Vector2> newPoints)
        {
            points = new List<Vector2>(newPoints);
        }

        protected override Bounds GetLocalBounds()
        {
            return BoundsOf(points.ConvertAll(p => (Vector3)p));
        }
    }

    [System.Serializable]
    public struct PolylinePoint
    {
        public Vector3 point;
        public Color color;
    }

    public class Polyline : ShapeRenderer
    {
        public List<PolylinePoint> points = new List<PolylinePoint>();
        public float Thickness = 0.1f;

        public void AddPoint(Vector3 point)
        {
            points.Add(new PolylinePoint { point = point, color = Color.white });
        }

        public void SetPoints(IEnumerable<PolylinePoint> newPoints)
        {
            points = new List<PolylinePoint>(newPoints);
        }

        public void SetPoints(IEnumerable<Vector2> newPoints, IList<Color> colors = null)
        {
            List<PolylinePoint> list = new List<PolylinePoint>();
            foreach (Vector2 p in newPoints)
            {
                list.Add(new PolylinePoint { point = p, color = colors != null && list.Count < colors.Count ? colors[list.Count] : Color.white });
            }
            points = list;
        }

        protected override Bounds GetLocalBounds()
        {
            return BoundsOf(points.ConvertAll(p => p.point));
        }
    }
}
