/*
 * Builds a new GameObject with a MeshFilter and MeshRenderer holding a flat unit square in the XY
 * plane, centred on the origin and split into segments-by-segments cells. Vertices, UVs and one
 * constant tangent are laid out row by row; then each cell gets two triangles, and normals and
 * bounds are recalculated.
 */
using UnityEngine;

public class generate_plane : MonoBehaviour
{
	public static GameObject generate_square_plane (int segments) {
		GameObject mesh_holder = new GameObject();
		mesh_holder.name = "plane";
		MeshFilter mf = mesh_holder.AddComponent<MeshFilter>();
		mesh_holder.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh ();
		float w = 1.0f;
		float h = 1.0f;
		int rows = segments;
		int columns = segments;
		int row_verts = rows+1;
		int column_verts = columns+1;
		// This counts indices, not triangles: six per cell. With segments 2 there are 4 cells, 24
		// indices and 9 vertices.
		int n_triangles = rows*columns*6;
		int n_verts = row_verts*column_verts;
		Vector3[] vertices = new Vector3[n_verts];
		Vector2[] uv = new Vector2[n_verts];
		int[] tri = new int[n_triangles];
		Vector4[] tangents = new Vector4[n_verts];
		Vector4 t = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
		int index = 0;
		float u_per_r = 1.0f/(float)rows;
		float v_per_c = 1.0f/(float)columns;
		float dr = w/(float)rows;
		float dc = h/(float)columns;
		for (float r = 0.0f; r < column_verts; r += 1.0f) {
			for (float c = 0.0f; c < row_verts; c += 1.0f) {
				// x runs from -0.5 to 0.5 along a row and y from -0.5 to 0.5 across rows. With
				// segments 2, a row holds x values -0.5, 0 and 0.5, and UVs go from 0 to 1 in the
				// same steps.
				vertices[index] = new Vector3((float)c*dr-w/2.0f, (float)r*dc-h/2.0f, 0.0f);
				tangents[index] = t;
				uv[index++] = new Vector2 ((float)c * u_per_r, (float)r * v_per_c);
			}
		}
		index = 0;
		for (int r = 0; r < columns; r++) {
			for (int c = 0; c < rows; c++) {
				// Vertex (r, c) sits at index r*row_verts+c. The cell's two triangles share the
				// diagonal from (r+1, c) to (r, c+1) and use the same winding.
				tri[index] = ((r) * row_verts) + c;
				tri[index+1] = ((r+1) * row_verts) + c;
				tri[index+2] = ((r) * row_verts) + c + 1;

				tri[index+3] = ((r+1) * row_verts) + c;
				tri[index+4] = ((r+1) * row_verts) + c + 1;
				tri[index+5] = ((r) * row_verts) + c + 1;
				index += 6;
			}
		}
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = tri;
		mesh.tangents = tangents;
		mesh.RecalculateNormals ();
		mf.sharedMesh = mesh;
		mesh.RecalculateBounds();
		return mesh_holder;
	}
}
