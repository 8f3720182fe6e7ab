// Stand-in for Unity's Mesh and MeshFilter: vertex data held as given, normals and bounds computed.
namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        /// <summary>
        /// These arrays are plain fields, so reading one gives the stored array itself and any
        /// write to it changes the mesh. Unity's mesh arrays return copies.
        /// </summary>
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int vertexCount => _vertices.Length;

        internal Mesh Copy()
        {
            return new Mesh
            {
                _vertices = (Vector3[])_vertices.Clone(),
                normals = (Vector3[])normals.Clone(),
                tangents = (Vector4[])tangents.Clone(),
                uv = (Vector2[])uv.Clone(),
                colors = (Color[])colors.Clone(),
                triangles = (int[])triangles.Clone(),
                bounds = bounds,
                name = name + " Instance"
            };
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = _vertices[triangles[i]], b = _vertices[triangles[i + 1]], c = _vertices[triangles[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                n[triangles[i]] += face;
                n[triangles[i + 1]] += face;
                n[triangles[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        private Mesh _instance;

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || !ReferenceEquals(sharedMesh, _instance))
                {
                    _instance = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
                    sharedMesh = _instance;
                }
                return _instance;
            }
            set => sharedMesh = value;
        }
    }
}
