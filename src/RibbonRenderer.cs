/*
 * Builds a closed box-section ribbon mesh along a list of points. SetPositions stores the point
 * and orientation arrays and then rebuilds the mesh. Each point gets a ring of five vertices: four
 * corners of a rectangle in the point's local frame, plus a copy of the first corner so the V
 * texture coordinate can run from 0 to 1 around the loop. The width varies along the length
 * through a curve that blends between the start and end widths, and the vertex colour comes from a
 * gradient. The mesh is created in Awake, and the class runs in edit mode as well.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class RibbonRenderer : MonoBehaviour
{
    /// <summary>
    /// The curve is evaluated at t from 0 to 1, and its output is the blend factor between
    /// _startWidth and _endWidth.
    /// </summary>
    [SerializeField] protected AnimationCurve _widthCurve;
    public float _startWidth = 1f;
    public float _endWidth = 2f;
    public float _thickness = 0.5f;
    [SerializeField] private Gradient _alphaGradient;
    public Gradient AlphaGradient
    {
        get { return _alphaGradient; }
        set { _alphaGradient = value; }
    }

    protected Vector3[] _positions;
    protected Quaternion[] _orientations;

    protected Mesh _mesh;
    protected MeshFilter _meshFilter;
    protected MeshRenderer _meshRenderer;
    /// <summary>
    /// Fetches the MeshRenderer on first use, and adds one if it is missing.
    /// </summary>
    private MeshRenderer MeshRenderer
    {
        get
        {
            if (_meshRenderer == null)
            {
                _meshRenderer = GetComponent<MeshRenderer>();
                
                if (_meshRenderer == null)
                {
                    _meshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
            }

            return _meshRenderer;
        }
    }

    public Material material
    {
        get
        {
            return MeshRenderer.material;
        }
        set
        {
            MeshRenderer.material = value;
        }
    }

    public int positionCount
    {
        get
        {
            // Before the first call to SetPositions, the count is 0.
            if (_positions == null)
            {
                return 0;
            }
            else
            {
                return _positions.Length;
            }
        }

    }

    /// <summary>
    /// No bounds check is made, so an index outside 0 to positionCount-1 throws.
    /// </summary>
    public Vector3 GetPosition(int position) {
        return _positions[position];
    }

    private void Awake()
    {
        _meshFilter = GetComponent<MeshFilter>();
        if (_meshFilter == null)
        {
            _meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        _mesh = new Mesh();
        _meshFilter.mesh = _mesh;
    }

    /// <summary>
    /// Both arrays are kept by reference. orientations must be at least as long as positions.
    /// </summary>
    public void SetPositions(Vector3[] positions, Quaternion[] orientations)
    {
        _positions = positions;
        _orientations = orientations;
        GenerateMesh();
    }

    protected virtual void GenerateMesh()
    {
        // Clearing first means that fewer than two positions leave an empty mesh instead of the
        // previous ribbon.
        if (_mesh != null)
        {
            _mesh.Clear();
        }

        if (_mesh == null)
        {
            _mesh = new Mesh();
        }

        // A single point cannot form a segment, so nothing is built for one point or none.
        if (_positions.Length > 1)
        {
            int pointsPerPosition = 5;
            int numVertices = pointsPerPosition * _positions.Length;

            Vector3[] vertices = new Vector3[numVertices];
            Vector2[] uvs = new Vector2[numVertices];
            Color[] colors = new Color[numVertices];

            for (int i = 0; i < _positions.Length; i++)
            {
                Vector3 position = _positions[i];
                Quaternion orientation = _orientations[i];
                // For example, with 5 points, i = 2 gives t = 0.5, the first point gives 0 and the
                // last gives 1.
                float t = i / ((float)_positions.Length - 1);
                // For example, with widths 1 and 2 and a curve value of 0.5 at that t, the width
                // is 1.5 and halfWidth is 0.75.
                float halfWidth = 0.5f * Mathf.Lerp(_startWidth, _endWidth, _widthCurve.Evaluate(t));
                float halfThickness = 0.5f * _thickness;

                Color color = _alphaGradient.Evaluate(t);
                colors[pointsPerPosition * i + 0] = color;
                colors[pointsPerPosition * i + 1] = color;
                colors[pointsPerPosition * i + 2] = color;
                colors[pointsPerPosition * i + 3] = color;
                colors[pointsPerPosition * i + 4] = color;

                // The corners go up-left, up-right, down-right, down-left, then up-left again,
                // with V rising 0, 0.25, 0.5, 0.75, 1.
                vertices[pointsPerPosition * i + 0] = position + orientation * (halfThickness * Vector3.up + halfWidth * Vector3.left);
                // U advances by 0.2 per point, so one texture repeat covers five segments.
                uvs[pointsPerPosition * i + 0] = new Vector2(i / 5f, 0f);
                vertices[pointsPerPosition * i + 1] = position + orientation * (halfThickness * Vector3.up + halfWidth * Vector3.right);
                uvs[pointsPerPosition * i + 1] = new Vector2(i / 5f, 0.25f);
                vertices[pointsPerPosition * i + 2] = position + orientation * (halfThickness * Vector3.down + halfWidth * Vector3.right);
                uvs[pointsPerPosition * i + 2] = new Vector2(i / 5f, 0.5f);
                vertices[pointsPerPosition * i + 3] = position + orientation * (halfThickness * Vector3.down + halfWidth * Vector3.left);
                uvs[pointsPerPosition * i + 3] = new Vector2(i / 5f, 0.75f);
                vertices[pointsPerPosition * i + 4] = position + orientation * (halfThickness * Vector3.up + halfWidth * Vector3.left);
                uvs[pointsPerPosition * i + 4] = new Vector2(i / 5f, 1f);
            }

            // Each segment has 4 faces, each made of 2 triangles of 3 indices. For example, 3
            // points give 2 segments and 48 indices.
            int[] triangles = new int[(_positions.Length - 1) * 2 * 3 * 4];
            for (int i = 0; i < _positions.Length - 1; i++)
            {
                int baseIndex = i * pointsPerPosition;
                int baseTriangleIndex = i * 4 * 2 * 3;
                // Adding 5 moves to the same corner on the next point's ring. Each face links
                // corners k and k+1 on this ring with corners k+5 and k+6 on the next.
                triangles[baseTriangleIndex + 0] = baseIndex;
                triangles[baseTriangleIndex + 1] = baseIndex + 5;
                triangles[baseTriangleIndex + 2] = baseIndex + 1;
                triangles[baseTriangleIndex + 3] = baseIndex + 1;
                triangles[baseTriangleIndex + 4] = baseIndex + 5;
                triangles[baseTriangleIndex + 5] = baseIndex + 6;
                triangles[baseTriangleIndex + 6] = baseIndex + 1;
                triangles[baseTriangleIndex + 7] = baseIndex + 6;
                triangles[baseTriangleIndex + 8] = baseIndex + 2;
                triangles[baseTriangleIndex + 9] = baseIndex + 2;
                triangles[baseTriangleIndex + 10] = baseIndex + 6;
                triangles[baseTriangleIndex + 11] = baseIndex + 7;
                triangles[baseTriangleIndex + 12] = baseIndex + 2;
                triangles[baseTriangleIndex + 13] = baseIndex + 7;
                triangles[baseTriangleIndex + 14] = baseIndex + 3;
                triangles[baseTriangleIndex + 15] = baseIndex + 3;
                triangles[baseTriangleIndex + 16] = baseIndex + 7;
                triangles[baseTriangleIndex + 17] = baseIndex + 8;
                triangles[baseTriangleIndex + 18] = baseIndex + 3;
                triangles[baseTriangleIndex + 19] = baseIndex + 8;
                // The fourth face uses the duplicated corner 4 and its next-ring copy 9, which
                // closes the loop without sharing vertices across the V seam.
                triangles[baseTriangleIndex + 20] = baseIndex + 4;
                triangles[baseTriangleIndex + 21] = baseIndex + 4;
                triangles[baseTriangleIndex + 22] = baseIndex + 8;
                triangles[baseTriangleIndex + 23] = baseIndex + 9;
            }

            _mesh.vertices = vertices;
            _mesh.uv = uvs;
            _mesh.triangles = triangles;
            _mesh.colors = colors;

            _mesh.RecalculateNormals();
            // The bounds must follow the new vertices, or the renderer may cull the ribbon
            // incorrectly.
            _mesh.RecalculateBounds();

            // Assigns the mesh back to the filter in case _mesh was recreated above.
            _meshFilter.mesh = _mesh;
        }
    }
}
