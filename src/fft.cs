using UnityEngine;
using System;

public class fft : MonoBehaviour {

	Material fft_pass_material;
	public Shader fft_pass_shader;

	Material fft_first_pass_material;
	public Shader fft_first_pass_shader;

	Material unfold_material;	// unfolds frequency space data for use by the conv pass
	public Shader unfold_shader;

	/// <summary>
	/// Throws, so any null shader or material stops Start before the transform can run.
	/// </summary>
	void bail() {
		Debug.Log("Error occurred in fft.cs.  Out of memory?");
		throw new System.InvalidOperationException("Error occurred in fft.cs.  Out of memory?");
	}

	void Start () {
		if (!fft_first_pass_shader || !fft_pass_shader || !unfold_shader)
		{
			bail();
		}

		fft_first_pass_material = new Material(fft_first_pass_shader);
		if (!fft_first_pass_material)
		{
			bail();
		}

		fft_pass_material = new Material(fft_pass_shader);
		if (!fft_pass_material)
		{
			bail();
		}
		unfold_material = new Material(unfold_shader);
		if (!unfold_material)
		{
			bail();
		}
	}

	/// <summary>
	/// Transforms tex in place along rows or columns; a null texture is ignored.
	/// </summary>
	public void forward_fft_1D(ref RenderTexture tex, orientation ornt, bool inverse) {
		if (tex==null) {
			return;
		}

		// total width of problem
		int w;
		if (ornt == orientation.ROW) {
			w = tex.width;
		}
		else {
			w = tex.height;
		}

		// temporary target
		RenderTexture t, b;

		if (ornt == orientation.ROW) {
			// quarter width (because using .rg sub-part, follow w/ conjugate symmetry) and half
			// height.  vertical half height see (***)
			t = RenderTexture.GetTemporary(tex.width >> 1, tex.height, 0, RenderTextureFormat.ARGBHalf);
			if (!t){
				bail();
			}
			b = RenderTexture.GetTemporary(tex.width>>1, tex.height, 0, RenderTextureFormat.ARGBHalf);
			if (!b){
				bail();
			}
		} else {
			// full width, half height (***)
			t = RenderTexture.GetTemporary(tex.width, tex.height>>1, 0, RenderTextureFormat.ARGBHalf);
			if (!t){
				bail();
			}
			b = RenderTexture.GetTemporary(tex.width, tex.height>>1, 0, RenderTextureFormat.ARGBHalf);
			if (!b){
				bail();
			}
		}

		// radix 2
		float p = (float)(1.0 / w);
		float pn = 2 * p;

		// per-pixel width to pass onto fft.shader
		fft_first_pass_material.SetFloat("scramble_width", w);
		fft_first_pass_material.SetFloat("two_over_scramble_width", 2.0f / w);
		fft_first_pass_material.SetFloat("one_over_scramble_width", 1.0f / w);
		// Shift is 16 minus log2(w), so w must be a power of two no larger than 65536; e.g. w =
		// 256 gives shift 8 and mask 255. Math.Log returns a double that is truncated, so an exact
		// power is assumed.
		fft_first_pass_material.SetInt("scramble_shift", 16-(int)System.Math.Log(w, 2));
		fft_first_pass_material.SetInt("scramble_mask", w - 1);
		fft_first_pass_material.SetFloat("one_over_2xtex_w", (float)(1.0 / (w * 2)));

		// orientation
		fft_first_pass_material.SetInt("orientation", (int)ornt);

		// conjugate flags
		if (inverse && pn == (2.0) / w)
			fft_first_pass_material.SetFloat("take_conjugate_pre", -1.0f);
		else
			fft_first_pass_material.SetFloat("take_conjugate_pre", 1.0f);

		if (inverse && pn == (1.0))
			fft_first_pass_material.SetFloat("take_conjugate_post", -1.0f);
		else
			fft_first_pass_material.SetFloat("take_conjugate_post", 1.0f);

		// first pass==>b readout
		Graphics.Blit(tex, b, fft_first_pass_material);

		pn *= 2.0f;
		p *= 2.0f;

		// all other passes pingponged between b and t
		bool flip = false;

		fft_pass_material.SetFloat("one_over_2xtex_w", (float)(1.0 / (w * 2)));
		fft_pass_material.SetInt("orientation", (int)ornt);
		// The exact comparison with 1.0 holds only because doubling a power-of-two fraction stays
		// exact in float.
		while (pn <= 1.0) {
			fft_pass_material.SetFloat("pitch", pn);
			fft_pass_material.SetFloat("sub_pitch", p);
			fft_pass_material.SetFloat("sub_sub_pitch", p * 0.5f);

			// conjugate flags
			if (inverse && pn == (2.0) / w)
				fft_pass_material.SetFloat("take_conjugate_pre", -1.0f);
			else
				fft_pass_material.SetFloat("take_conjugate_pre", 1.0f);

			if (inverse && pn == (1.0))
				fft_pass_material.SetFloat("take_conjugate_post", -1.0f);
			else
				fft_pass_material.SetFloat("take_conjugate_post", 1.0f);

			// flip records which temporary texture holds the latest result; the unfold pass below
			// reads from that one.
			if (flip) {
				Graphics.Blit(t, b, fft_pass_material);
			}
			else {
				Graphics.Blit(b, t, fft_pass_material);
			}
			// next iteration
			pn *= 2;
			p *= 2;
			flip = !flip;
		}

		// unfold frequency response
		unfold_material.SetInt("orientation", (int)ornt);
		unfold_material.SetFloat("one_over_2xtex_w", (float)(1.0 / (w * 2)));
		// Halving undoes the final doubling inside the loop, so the unfold sees the pitch of the
		// last pass.
		unfold_material.SetFloat("pitch", pn*0.5f);
		unfold_material.SetFloat("sub_pitch", p*0.5f);

		if (flip) {
			Graphics.Blit(t, tex, unfold_material);
		}
		else {
			Graphics.Blit(b, tex, unfold_material);
		}

		// Temporaries must be released on every call, or each transform leaks two render textures.
		RenderTexture.ReleaseTemporary(b);
		RenderTexture.ReleaseTemporary(t);
	}

	public void fft_2D(ref RenderTexture tex) {
		// forward x
		forward_fft_1D(ref tex, orientation.COL, false);
		// forward y (note symmetry will not hold, but real portion is the important part
		// for Tessendorf)
		forward_fft_1D(ref tex, orientation.ROW, false);
	}

	/// <summary>
	/// Inverse runs rows then columns, the reverse of the order in fft_2D.
	/// </summary>
	public void inv_fft_2D(ref RenderTexture tex) {
		// inv x
		forward_fft_1D(ref tex, orientation.ROW, true);
		// inv y
		forward_fft_1D(ref tex, orientation.COL, true);
	}


}
