// Stand-in for Unity's physics module: box and sphere colliders answer ray casts from their
// transforms; Rigidbody and CharacterController hold state (no simulation, no gravity).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool enabled = true;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// Colliders that don't override this, CharacterController among them, report zero-size
        /// bounds at the transform position. Unity reports the shape's real extent.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// Any collider without an override, including CharacterController, is never hit by Physics
        /// ray casts. Unity's CharacterController is a capsule that rays can hit.
        /// </summary>
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = 0f, tMax = float.MaxValue;
            int axis = -1;
            distance = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float h = size[i] * 0.5f;
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (Mathf.Abs(o[i]) > h)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (axis < 0)
            {
                return false;
            }
            var n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            distance = tMin;
            normal = transform.TransformDirection(n);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius));

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius;
            Vector3 m = ray.origin - c;
            float b = Vector3.Dot(m, ray.direction), q = Vector3.Dot(m, m) - r * r;
            float disc = b * b - q;
            distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
            normal = (ray.origin + ray.direction * distance - c).normalized;
            return disc >= 0f && q > 0f && distance >= 0f;
        }
    }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;

        /// <summary>
        /// Unity applies gravity, resolves collisions and returns whether the controller is
        /// grounded. Here the y component is dropped, the position moves by speed times
        /// Time.deltaTime with no collision, and the result is always false.
        /// </summary>
        public bool SimpleMove(Vector3 speed)
        {
            transform.position += new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            return false;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c != null && c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0
                    && c.Intersect(ray, out float d, out Vector3 n) && d <= maxDistance)
                {
                    hits.Add(new RaycastHit { point = ray.origin + ray.direction * d, normal = n, distance = d, collider = c });
                }
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = Cast(ray, maxDistance, layerMask).FirstOrDefault();
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Unity leaves the order of the results undefined; this stub always fills them nearest
        /// first. When there are more hits than the array holds, only the closest ones are kept.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            int n = Mathf.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }
    }
}
