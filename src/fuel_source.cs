/*
 * Marks a mesh as a fuel source for the nearest draw_flames, holding its texture and animation
 * settings. Waking or destroying it resets that script's fuel-source cache. With
 * auto_animation_angle on, each frame recomputes the animation angle from the main camera's
 * position and lets the left arrow toggle pausing.
 */
using UnityEngine;

public class fuel_source : MonoBehaviour {	
	[SerializeField]
	public float texture_intensity_balance = 1f;
	[SerializeField]
	public float fuel_rate = 0.5f;
	[SerializeField]
	public bool invert_texture = false;
	[SerializeField]
	public Texture fuel_texture = null;
	[SerializeField]
	public bool multiply_fuel_texture_by_alpha = false;

	[SerializeField]
	public bool animate = false;
	[SerializeField]
	public float animate_speed = 1f;
	[SerializeField]
	public bool auto_animation_angle = true;
	[SerializeField]
	public float animate_angle = 45f;

	private Vector3 mesh_tangent;
	private Vector3 mesh_binormal;

	draw_flames find_flames_script() {
		Transform father = transform;
		// Walks up from this transform, checking each level's direct child named flames for
		// draw_flames, and returns null past the root.
		do {
			Transform flames_child = father.Find("flames");
			if (flames_child != null) {
				draw_flames flames_script = flames_child.GetComponent<draw_flames>();
				if (flames_script != null) {
					return flames_script;
				}
			}

			father = father.parent;
		} while (father != null);

		return null;
	}

	void update_mesh_vectors() {
		MeshFilter mf = this.GetComponent<MeshFilter>();
		if(mf == null) {
			return;
		}
		
		Mesh mesh = mf.mesh;
		if(mesh == null) {
			return;
		}

		// Only vertex 0's normal and tangent set the frame; an empty array leaves the previous
		// vectors.
		if(mesh.normals.Length < 1) {
			return;
		}

		if(mesh.tangents.Length < 1) {
			return;
		}
		
		Vector4 tangent = mesh.tangents[0];
		Vector3 normal = mesh.normals[0];

		mesh_tangent = tangent;
		// The sign in tangent.w sets the binormal's handedness.
		mesh_binormal = Vector3.Cross(normal, mesh_tangent) * tangent.w;
	}

	void Update() {
		if(auto_animation_angle) {
			// align animation with the viewing direction on a horizontal plane, with the flames' coordinate frame
			Vector3 view_pos = this.transform.InverseTransformPoint(Camera.main.transform.position);
			
			// Example: a camera straight along the binormal gives atan2(0, d) = 0, minus 90,
			// wrapped to 270.
			animate_angle = Mathf.Atan2(-Vector3.Dot(view_pos, mesh_tangent), Vector3.Dot(view_pos, mesh_binormal)) * Mathf.Rad2Deg - 90f;
			animate_angle %= 360;
			if(animate_angle < 0) {
				animate_angle += 360;
			}
			
			draw_flames find = find_flames_script();

			if (find != null && Input.GetKeyDown(KeyCode.LeftArrow))
			{
				find.pauseFlames = !find.pauseFlames;
			}
		}
	}

	void Awake() {
		draw_flames find = find_flames_script();
		if(find != null) {
			find.Reset_Fuel_Source_Cache();
		}
		update_mesh_vectors();
	}

	void OnDestroy() {
		draw_flames find = find_flames_script();
		if(find != null) {
			find.Reset_Fuel_Source_Cache();
		}
	}
}
