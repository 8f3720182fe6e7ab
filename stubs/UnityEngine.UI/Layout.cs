// Stand-in for Unity's uGUI layout components (GridLayoutGroup, AspectRatioFitter, CanvasScaler, RectMask2D,
// ScrollRect, LayoutRebuilder): hold their settings; no layout is computed, nothing scrolls and nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1f;
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public class ScrollRect : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
