// Stand-in for Unity's UnityEngine.RectTransformUtility: screen/world conversions computed from the transforms (no
// camera means an overlay canvas, where world units are screen pixels).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Mathf.Approximately(denom, 0f))
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (distance < 0f)
            {
                return false;
            }
            worldPoint = ray.GetPoint(distance);
            return true;
        }
    }
}
