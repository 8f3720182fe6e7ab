/*
 * Holds ten shader references set in the inspector and reports whether all of them are present.
 */
using UnityEngine;

public class flames_shaders : MonoBehaviour
{
	public Shader reactants_shader;
	public Shader v_shader;
	public Shader advect_shader;
	public Shader project_shader;
	public Shader flames_shader;
	public Shader density_shader;
	public Shader copy_shader;
	public Shader copy_v_shader;
	public Shader sample_flames_shader;
	public Shader sample_sum_shader;

	/// <summary>
	/// Returns false as soon as any shader field is unassigned, so true means all ten references
	/// are set.
	/// </summary>
	public bool ok_to_run() {
		if (! reactants_shader) return false;
		if (! v_shader) return false;
		if (! advect_shader) return false;
		if (! project_shader) return false;
		if (! flames_shader) return false;
		if (! density_shader) return false;
		if (! copy_shader) return false;
		if (! copy_v_shader) return false;
		if (! sample_flames_shader) return false;
		if (! sample_sum_shader) return false;
		return true;
	}
}
