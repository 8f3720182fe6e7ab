/*
 * Builds a vertical cylinder mesh whose radius is Airspace.EscapeDistance. BuildMesh runs when the
 * GameReadyToStart event fires and again whenever the airspace enters Edit mode. CreateMesh fills
 * vertex, normal, UV and index arrays on a grid of radial divisions by height divisions.
 * UpdateMesh loads those arrays into the mesh, then makes a doubled copy with a second set of
 * vertices whose normals are negated. Each frame, Update follows the game camera's tactical mode
 * to switch material flags or hide the renderer. It also feeds the airspace centroid altitude to
 * the material and can move the cylinder under the nearest enemy of the selected aircraft.
 */
using UnityEngine;
using CyreNor.Events;
using System;

namespace CyreNor
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class EscapeBoundsRenderer : MonoBehaviour
    {
        /// <summary>
        /// When true, Update moves the cylinder horizontally to the enemy nearest the selected
        /// aircraft. The Y position is kept at 0.
        /// </summary>
        [SerializeField] bool _opt_centerOnNearestEnemyPlane = true;

        [Header("Mesh Generation")]
        [SerializeField, Range(4, 360)] int _meshRadialDivisions = 120; // Mesh is generated with vertices in a grid that envelopes the cylinder
        [SerializeField] float _meshHeight = 2000f;
        /// <summary>
        /// At the default of 1, the cylinder is a single band that spans the whole _meshHeight.
        /// </summary>
        [SerializeField] int _meshHeightDivisions = 1;

        /// <summary>
        /// Overwritten by Airspace.EscapeDistance in each BuildMesh. The value 50 only applies
        /// before the first build.
        /// </summary>
        float _meshRadius = 50;
        [Header("Options")]
        [SerializeField]
        bool _opt_renderCylinderInTacticalView;
        [SerializeField] Material _meshRenderMaterial;

        /// <summary>
        /// The last seen TacticalControlMode, so Update changes visibility only when the mode
        /// flips.
        /// </summary>
        private bool _tacticalViewRendering = false;
     

        Mesh _mesh;
        MeshFilter _meshFilter;
        MeshRenderer _renderer;
        Vector3[] _vertices;
        int[] _triangles;
        Vector2[] _uvValues;
        Vector3[] _normals;

        /// <summary>
        /// Holds radial divisions plus one, and _rowVertexCount holds height divisions plus one.
        /// CreateMesh sets both.
        /// </summary>
        int _columnVertexCount;
        int _rowVertexCount;

        /// <summary>
        /// Replaced only when an Aircraft is selected. Selecting anything else keeps the previous
        /// aircraft.
        /// </summary>
        private Aircraft _selectedAircraft;
        private void Start()
        {
            _renderer = GetComponent<MeshRenderer>();
            // The mesh is built when the game signals it is ready, not here. Until then _mesh is
            // null.
            EventAggregator.Listen(this, EventDef.GameReadyToStart, BuildMesh);
            // ResetVisibility uses _renderer, so it must be fetched on the line above first.
            ResetVisibility();
            Airspace.OnAirspaceModeChanged += Airspace_OnAirspaceModeChanged;
            SelectionTargettingController.OnSelectedObjectChanged += SetSelectedObject;
        }

        private void OnDestroy()
        {
            Airspace.OnAirspaceModeChanged -= Airspace_OnAirspaceModeChanged;
            SelectionTargettingController.OnSelectedObjectChanged -= SetSelectedObject;
        }

        private void SetSelectedObject(MonoBehaviour selectedObject)
        {
            if (selectedObject is Aircraft)
            {
                _selectedAircraft = (Aircraft)selectedObject;
            }
        }

        private void Airspace_OnAirspaceModeChanged(AirspaceMode mode)
        {
            // Rebuilding re-reads EscapeDistance, so the radius reflects its current value.
            if (mode == AirspaceMode.Edit)
            {
                BuildMesh();
            }
        }

        public void BuildMesh()
        {
            _meshRadius = Airspace.EscapeDistance;
            _mesh = new Mesh();
            GetComponent<MeshFilter>().mesh = _mesh;


            CreateMesh(_meshRadius);
            UpdateMesh();
        }

        void CreateMesh(float radius)
        {

            _mesh = new Mesh();
            _meshFilter = GetComponent<MeshFilter>();
            _meshFilter.mesh = _mesh;

            // One extra column gives the seam its own vertices. With the defaults, there are 121
            // columns and 2 rows, so 242 vertices and 120*1*6 = 720 indices.
            _columnVertexCount = _meshRadialDivisions + 1;
            _rowVertexCount = _meshHeightDivisions + 1;
            int vertexCount = _columnVertexCount * _rowVertexCount;
            int triangleCount = _meshRadialDivisions* _meshHeightDivisions * 2 * 3; // 2 triangles per height step per radial division, each one with 3 indices.

            _vertices = new Vector3[vertexCount];
            _triangles = new int[triangleCount];
            _uvValues = new Vector2[vertexCount];
            _normals = new Vector3[vertexCount];

            float heightStep = _meshHeight / _meshHeightDivisions;
            float joltStep = (2 * Mathf.PI) / (_meshRadialDivisions); // Amount of radians to increment for each point around

            for (int heightIndex = 0; heightIndex < _rowVertexCount; heightIndex++)
            {
                // The bottom ring sits at local y = 0 and the top ring at _meshHeight.
                float currentHeight = heightIndex * heightStep; // Leave the bottom vertex at y = 0

                for (int joltIndex = 0; joltIndex < _columnVertexCount; joltIndex++)
                {
                    float radians = joltIndex * joltStep;
                    // Because u is computed from radians below, the seam column also gets u = 0,
                    // not 1.
                    if (joltIndex == _columnVertexCount-1)
                    {
                        radians = 0; // Don't want the overlap
                    }

                    // Uses row-major order. For example, with 121 columns, row 1 column 5 is
                    // vertex 126.
                    int vertexIndex = heightIndex * _columnVertexCount + joltIndex;
                    _vertices[vertexIndex] = new Vector3(radius * Mathf.Cos(radians), currentHeight, radius * Mathf.Sin(radians));

                    // Normals always facing outward for this cylinder
                    Vector3 cylindrialNormal = new Vector3(
                       Mathf.Cos(radians),   
                        0,                    
                        Mathf.Sin(radians)    );
                    _normals[vertexIndex] = cylindrialNormal;

                    // UVs go from 0 to 1 along the height and around the circumference
                    float u = radians / (2 * Mathf.PI); 
                    // v runs from 0 at the bottom to 1 at the top, and u runs from 0 to just under
                    // 1 around the circle.
                    float v = currentHeight / _meshHeight; 
                    _uvValues[vertexIndex] = new Vector2(u, v);

                    // Triangle Vertex address indexing.
                    if (heightIndex!= 0 && joltIndex < _columnVertexCount - 1)
                    {
                        // Each quad takes 6 slots, and quads are written while visiting their
                        // upper-left vertex. For example, row 1 column 2 starts at slot 12. Row 0
                        // and the last column add no quad of their own.
                        int triIndex = (heightIndex - 1) * _meshRadialDivisions * 6 + joltIndex * 6;
                        // First triangle
                        _triangles[triIndex] = (heightIndex * _columnVertexCount) + joltIndex;
                        // The first triangle is upper-left, upper-right, lower-left. The second
                        // triangle is lower-left, upper-right, lower-right.
                        _triangles[triIndex + 1] = (heightIndex * _columnVertexCount) + joltIndex +1;
                        _triangles[triIndex + 2] = ((heightIndex - 1) * _columnVertexCount) + joltIndex;

                        // Second triangle
                        _triangles[triIndex + 3] = ((heightIndex - 1) * _columnVertexCount) + joltIndex;
                        _triangles[triIndex + 4] = (heightIndex * _columnVertexCount) + joltIndex +1;
                        _triangles[triIndex + 5] = ((heightIndex - 1) * _columnVertexCount) + joltIndex +1;
                    }
                }
            }
        }

        public void UpdateMesh()
        {
            // Depends on CreateMesh having filled the arrays. Vertices are assigned before
            // triangles so that every index is within range when Unity validates them.
            _mesh.vertices = _vertices;
            _mesh.uv = _uvValues;
            _mesh.normals = _normals;
            _mesh.triangles = _triangles;

            // _mesh now refers to the doubled copy that DuplicateAndInvertMesh builds from the
            // current _mesh.
            _mesh = DuplicateAndInvertMesh(_mesh);
            GetComponent<MeshRenderer>().material = _meshRenderMaterial;
        }

        /// <summary>
        /// Copies 0..n-1 are the original vertices, and n..2n-1 are the same positions and UVs with
        /// negated normals. The index list is doubled the same way. With the defaults, 242 vertices
        /// become 484 and 720 indices become 1440.
        /// </summary>
        private Mesh DuplicateAndInvertMesh(Mesh originalMesh)
        {
            Mesh newMesh = new Mesh();

            int originalVerexCount = _mesh.vertexCount;
            int duplicateVertexCount = originalVerexCount * 2;

            Vector3[] originalVertices = _mesh.vertices;
            Vector2[] originalUVs = _mesh.uv;
            Vector3[] originalNormals = _mesh.normals;

            Vector3[] duplicateVertices = new Vector3[duplicateVertexCount];
            Vector2[] duplicateUVs = new Vector2[duplicateVertexCount];
            Vector3[] duplicateNormals = new Vector3[duplicateVertexCount];

            for (int i = 0; i < originalVerexCount; i++)
            {
                int duplicateIndex = i + originalVerexCount;

                // Data address sync
                Vector3 vertex = originalVertices[i];
                duplicateVertices[i] = vertex;
                duplicateVertices[duplicateIndex] = vertex;

                Vector2 uv = originalUVs[i];
                duplicateUVs[i] = uv;
                duplicateUVs[duplicateIndex] = uv;

                Vector3 normal = originalNormals[i];
                duplicateNormals[i] = normal;
                duplicateNormals[duplicateIndex] = -normal; // Invert the normals
            }

            int[] originalTriangles = _mesh.triangles;
            int originalTriangleCount = originalTriangles.Length;
            int[] duplicateTriangles = new int[originalTriangleCount * 2];

            for (int i = 0; i < originalTriangleCount; i += 3)
            {
                int vertex0 = originalTriangles[i];
                int vertex1 = originalTriangles[i + 1];
                int vertex2 = originalTriangles[i + 2];

                // Original triangle
                duplicateTriangles[i] = vertex0;
                duplicateTriangles[i + 1] = vertex1;
                duplicateTriangles[i + 2] = vertex2;

                // Opposing triangle
                int invertedIndex = i + originalTriangleCount;
                // Adding n points this copy of the triangle at the second vertex set. The winding
                // order is the same as the original.
                duplicateTriangles[invertedIndex] = vertex0 + originalVerexCount;
                duplicateTriangles[invertedIndex + 1] = vertex1 + originalVerexCount;
                duplicateTriangles[invertedIndex + 2] = vertex2 + originalVerexCount;
            }

            // Apply the duplicated data to the new mesh
            newMesh.vertices = duplicateVertices;
            newMesh.uv = duplicateUVs;
            newMesh.normals = duplicateNormals;
            newMesh.triangles = duplicateTriangles;

            return newMesh;
        }
        private void Update()
        {

            // Acts only on a change of camera mode, not on every frame.
            if (ScrambleEngineManager.ScrambleCam_Game.TacticalControlMode != _tacticalViewRendering)
            {
                _tacticalViewRendering = ScrambleEngineManager.ScrambleCam_Game.TacticalControlMode;
                if (_tacticalViewRendering)
                {
                    SetTacticalViewVisibility();
                }
                else
                {
                    ResetVisibility();
                }
            }

            if (_tacticalViewRendering)
            {
                AirspaceExtents airspaceExtents = Airspace.GetAirspaceExtents();

                // Updated on every frame while tactical mode is active.
                _meshRenderMaterial.SetFloat("_CentroidAltitude", airspaceExtents.Centroid.y);
            }

            if (_opt_centerOnNearestEnemyPlane)
            {
                // Stays null until an aircraft is selected. After that, the cylinder follows that
                // aircraft's nearest enemy on every frame.
                if (_selectedAircraft != null)
                {
                    Vector3 nearestEnemyPosition = Airspace.GetNearestEnemyPosition(_selectedAircraft);
                    // Y is forced to 0 because the mesh base is at local y = 0.
                    transform.position = new Vector3(nearestEnemyPosition.x, 0, nearestEnemyPosition.z);
                }
            }
          
        }

        public void SetTacticalViewVisibility()
        {
            // With the option on, the renderer stays enabled and three material floats are set to
            // 1. The option does not change the mesh itself.
            if (_opt_renderCylinderInTacticalView)
            {
                _meshRenderMaterial.SetFloat("_RenderAsRing", 1);
                _meshRenderMaterial.SetFloat("_RenderRelativeCentroid", 1);
                _meshRenderMaterial.SetFloat("_Cull", 1);
                return;
            }
            // Stays hidden until ResetVisibility enables the renderer again.
            _renderer.enabled = false;
        }

        private void ResetVisibility()
        {
            // Called from Start and whenever tactical mode ends. It enables the renderer and sets
            // the three material floats back to 0.
            _renderer.enabled = true;
            _meshRenderMaterial.SetFloat("_RenderAsRing", 0);
            _meshRenderMaterial.SetFloat("_RenderRelativeCentroid", 0);
            _meshRenderMaterial.SetFloat("_Cull", 0);
        }

    }
}
