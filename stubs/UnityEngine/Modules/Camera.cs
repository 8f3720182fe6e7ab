// Stand-in for Unity's UnityEngine.Camera: holds its settings and computes the world/viewport/screen
// mappings from its transform and projection (perspective or orthographic); renders nothing.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPostRender;
        public static Camera current { get; private set; }

        /// <summary>
        /// Unity returns null when no enabled camera is tagged MainCamera. This stub instead falls
        /// back to the first active and enabled camera of any tag.
        /// </summary>
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>().Where(c => c != null && c.isActiveAndEnabled).ToList();
                return all.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;
        private float _aspect = -1f;

        public float aspect
        {
            get => _aspect > 0f ? _aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        private Vector2 HalfExtentAt(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 e = HalfExtentAt(l.z);
            return new Vector3(0.5f + l.x / (2f * e.x), 0.5f + l.y / (2f * e.y), l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 e = HalfExtentAt(position.z);
            var l = new Vector3((position.x - 0.5f) * 2f * e.x, (position.y - 0.5f) * 2f * e.y, position.z);
            return transform.position + transform.rotation * l;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>
        /// Nothing is drawn here. The call only sets current for the duration of the onPostRender
        /// callbacks and then clears it again.
        /// </summary>
        public void Render()
        {
            current = this;
            onPostRender?.Invoke(this);
            current = null;
        }
    }
}
