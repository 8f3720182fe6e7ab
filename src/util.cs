/*
 * Static helpers for exponential decay, power-of-two rounding, drawing a textured quad into a
 * render texture, finding the nearest point on a line, and time-weighted filtering of
 * signal_buffer contents. The average, lowpass, highpass and bandpass functions walk buf.data()
 * from oldest to newest and integrate the piecewise linear signal between samples. lowpass weights
 * each interval by an exponential that decays with age, measured back from the newest sample, and
 * highpass and bandpass are differences of lowpass results.
 */
using UnityEngine;

public class util
{
	public static float exp_decay(float current, float rate, float target, float dt) {
		// rate is the fraction of the gap to target that remains after one unit of dt. With
		// current 10, target 0, rate 0.5 and dt 2, the result is 2.5; a rate outside 0 to 1 leaves
		// current unchanged.
		if (rate < 0f || rate > 1f) return current;
		return target + (current - target) * Mathf.Pow(rate, dt);
	}

	/// <summary>
	/// Gives the weight of an event at t0 seen at time t, halving every t_one_half, so dt equal to
	/// t_one_half returns 0.5. Future events, and events eight or more half-lives old (weight at
	/// most 1/256), return 0.
	/// </summary>
	public static float exp_decay(float t0, float t, float t_one_half) {
		float dt = t-t0;
		if (dt < 0 || dt >= (t_one_half*8f)) return 0f;
		return Mathf.Exp(-dt * decay_constant(t_one_half));
	}

	/// <summary>
	/// Subtracting one first makes exact powers map to themselves: q 8 gives worker(7), which is 8,
	/// and q 9 gives worker(8), which is 16.
	/// </summary>
	public static uint least_pow2_ge (uint q) {return least_pow2_ge_worker(q-1);}
	/// <summary>
	/// Returns the smallest power of two greater than q, and at least 2. It shifts off 8, 4 or 1
	/// bits, recurses, and shifts the result back; worker(3) goes through worker(1), which is 2,
	/// and doubles it to 4.
	/// </summary>
	public static uint least_pow2_ge_worker (uint q) {
		if (q < 2) return 2;
		if ((q>>8) != 0) return least_pow2_ge_worker(q>>8) << 8;
		if ((q>>4) != 0) return least_pow2_ge_worker(q>>4) << 4;
		return least_pow2_ge_worker(q>>1) << 1;
	}

	public static void Blit_Quad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Matrix4x4 V, Matrix4x4 P, Texture src, RenderTexture dest, Material mat) {
		Blit_Quad(p0, p1, p2, p3, V, P, src, dest, mat, false, new Color(0, 0, 0, 0));
	}

	public static void Blit_Quad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Matrix4x4 V, Matrix4x4 P, Texture src, RenderTexture dest, Material mat, Color clear_color) {
		Blit_Quad(p0, p1, p2, p3, V, P, src, dest, mat, true, clear_color);
	}

	/// <summary>
	/// Saves the GL matrix stack and the active render texture, draws the four points as one quad
	/// with UV corners (0,0), (0,1), (1,1) and (1,0) in that order, then restores both. The public
	/// overloads differ only in whether dest's colour is cleared first; depth is never cleared.
	/// </summary>
	private static void Blit_Quad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Matrix4x4 V, Matrix4x4 P, Texture src, RenderTexture dest, Material mat, bool clear_dest, Color clear_color) {
		mat.SetTexture("_MainTex", src);

		GL.PushMatrix();
		RenderTexture old_rt = RenderTexture.active;
		RenderTexture.active = dest;

		GL.LoadIdentity();
		GL.MultMatrix (V);
		// Passing true adapts P for drawing into a render texture on the current graphics API.
		GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(P, true));
		if (clear_dest) {
			GL.Clear (false, true, clear_color);
		}

		mat.SetPass(0);
		GL.Begin(GL.QUADS);
			GL.TexCoord2(0.0f, 0.0f);
			GL.Vertex(p0);
			GL.TexCoord2(0.0f, 1.0f);
			GL.Vertex(p1);
			GL.TexCoord2(1.0f, 1.0f);
			GL.Vertex(p2);
			GL.TexCoord2(1.0f, 0.0f);
			GL.Vertex(p3);
		GL.End();
		GL.Flush();

		RenderTexture.active = old_rt;
		GL.PopMatrix();
	}

	// v0 is the start of the line, v is the direction vector of the line.  Not necessarily
	// normalized.
	public static Vector3 point_line_nearest(Vector3 p, Vector3 v0, Vector3 v) {
		// Projects p onto the infinite line through v0; the result lies before v0 when p is behind
		// it.
		v = v.normalized;
		Vector3 d = p - v0;
		return v0 + v * Vector3.Dot(d, v);
	}

	public static float decay_constant(float t_one_half) {
		// This is ln 2 divided by the half-life, so exp(-k*t_one_half) is 0.5. A half-life of 2
		// gives k of about 0.347.
		return -Mathf.Log(0.5f)/t_one_half;
	}

	/// <summary>
	/// Trapezoid-rule mean over the buffered time span: samples 0 at t 0 and 2 at t 1 enclose area
	/// 1 over a span of 1, so the mean is 1. When the first and last times match, the last sample
	/// seen is returned.
	/// </summary>
	public static Vector3 average(signal_buffer<Vector3> buf) {
		// https://mathworld.wolfram.com/TrapezoidalRule.html
		Vector3 acc = default(Vector3);
		Vector3 prev = default(Vector3);
		// A prev_t of -1 marks that no earlier sample exists yet, so the first sample only seeds
		// prev.
		float prev_t = -1f;
		float earliest_t = buf.t_start();
		float latest_t = buf.t_end();
		foreach(signal_dat<Vector3> dat in buf.data()) {
			if (prev_t != -1f) acc += 0.5f * (dat.sample + prev)  * (dat.t - prev_t);
			prev = dat.sample;
			prev_t = dat.t;
		}
		if (earliest_t == latest_t) return prev;
		return acc/(latest_t-earliest_t);
	}

	/// <summary>
	/// The same trapezoid mean as the Vector3 overload, for scalar samples.
	/// </summary>
	public static float average(signal_buffer<float> buf) {
		// https://mathworld.wolfram.com/TrapezoidalRule.html
		float prev = 0;
		float prev_t = -1f;
		float earliest_t = buf.t_start();
		float latest_t = buf.t_end();
		float acc = 0;
		foreach(signal_dat<float> dat in buf.data()) {
			if (prev_t != -1f) acc += 0.5f * (dat.sample + prev)  * (dat.t - prev_t);
			prev = dat.sample;
			prev_t = dat.t;
		}
		if (earliest_t == latest_t) return prev;
		return acc/(latest_t-earliest_t);
	}

	//integrate, from t0 to t1, of A+(B-A)*(t-t0)/(t1-t0)*exp(-t*k)
	private static Vector3 exp_integral(Vector3 A, Vector3 B, float t0, float t1, float k) {
		if (t1 == t0) return default(Vector3);

		// m is the segment's slope. The closed form comes from integrating by parts and needs a
		// nonzero k.
		Vector3 m = (B-A)/(t1-t0);
		return (1f/(k*k)) *
			(Mathf.Exp(-k*t0) * (A*k+m) -
			 Mathf.Exp(-k*t1) * (B*k+m));
	}

	private static float exp_integral(float A, float B, float t0, float t1, float k) {
		if (t1 == t0) return 0f;

		float m = (B-A)/(t1-t0);
		return (1f/(k*k)) *
			(Mathf.Exp(-k*t0) * (A*k+m) -
			 Mathf.Exp(-k*t1) * (B*k+m));
	}

	//integrate, from 0 to t, of 1f*exp(-t*k)
	private static float exp_integral(float t, float k) {
		// The total kernel weight over an age span t, used as the divisor so that a constant
		// signal filters to itself. With t equal to one half-life, it is 0.5/k.
		return (1f/k) * (1 - Mathf.Exp(-k*t));
	}

	/// <summary>
	/// Computes an exponentially weighted mean of the piecewise linear signal, whose weight halves
	/// for every t_one_half of age before the newest sample. Each interval passes its ages as
	/// latest_t - dat.t and latest_t - prev_t, so the newer sample sits at the smaller age.
	/// </summary>
	public static Vector3 lowpass(signal_buffer<Vector3> buf, float t_one_half) {
		// http://en.wikibooks.org/wiki/Digital_Signal_Processing/Averages
		Vector3 prev = default(Vector3);
		float prev_t = -99999f;
		float earliest_t = buf.t_start();
		float latest_t = buf.t_end();
		Vector3 b_avg = default(Vector3);
		float k = decay_constant(t_one_half);
		foreach(signal_dat<Vector3> dat in buf.data()) {
			if (prev_t != -99999f) {
				b_avg += exp_integral(dat.sample, prev,
					latest_t - dat.t, latest_t - prev_t, k);
			}
			prev = dat.sample;
			prev_t = dat.t;
		}
		// A buffer with one distinct time has no interval to integrate, so its last sample is
		// returned directly.
		if (earliest_t == latest_t) return prev;
		float divisor = exp_integral(latest_t - earliest_t, k);
		if (divisor == 0) return default(Vector3);
		return b_avg/divisor;
	}

	public static Vector3 highpass(signal_buffer<Vector3> buf, float t_one_half) {
		// The newest sample minus its lowpass, which leaves the part that changed faster than
		// t_one_half. A half-life of 0 returns the raw newest sample, avoiding a k computed by
		// dividing by zero.
		Vector3 b = buf.sample_end();
		// http://en.wikibooks.org/wiki/Digital_Signal_Processing/Averages
		if (t_one_half == 0) return b;
		return b - lowpass(buf, t_one_half);
	}

	public static Vector3 bandpass(signal_buffer<Vector3> buf,
		float t_half_upper, float t_half_lower)
	{
		// When t_half_upper is the shorter half-life, the result keeps variation that the shorter
		// filter follows and the longer one smooths away.
		return lowpass(buf, t_half_upper) - lowpass(buf, t_half_lower);
	}


	/// <summary>
	/// The scalar version of the Vector3 lowpass, with the same age weighting, single-time shortcut
	/// and zero result for a zero divisor.
	/// </summary>
	public static float lowpass(signal_buffer<float> buf, float t_one_half) {
		float prev = 0;
		float prev_t = -99999f;
		float earliest_t = buf.t_start();
		float latest_t = buf.t_end();
		float b_avg = 0;
		float k = decay_constant(t_one_half);
		foreach(signal_dat<float> dat in buf.data()) {
			if (prev_t != -99999f) {
				b_avg += exp_integral(dat.sample, prev,
					latest_t - dat.t, latest_t - prev_t, k);
			}
			prev = dat.sample;
			prev_t = dat.t;
		}
		if (earliest_t == latest_t) return prev;
		float divisor = exp_integral(latest_t - earliest_t, k);
		if (divisor == 0) return 0;
		return b_avg/divisor;
	}

	/// <summary>
	/// The lowpass relative to the trapezoid mean, times scale, so a steady nonzero signal gives
	/// exactly scale.
	/// </summary>
	public static float lowpass(signal_buffer<float> buf, float t_one_half, float scale) {
		return scale*lowpass(buf, t_one_half)/average(buf);
	}

	public static float highpass(signal_buffer<float> buf, float t_one_half) {
		float b = buf.sample_end();
		// http://en.wikibooks.org/wiki/Digital_Signal_Processing/Averages
		if (t_one_half == 0) return b;
		return b - lowpass(buf, t_one_half);
	}

	/// <summary>
	/// Computes the lowpass once and returns it with its complement, so highs plus lows equals the
	/// newest sample.
	/// </summary>
	public static void highpass_lowpass(signal_buffer<float> buf, float t_one_half, out float highs, out float lows) {
		float b = buf.sample_end();
		float lps = lowpass(buf, t_one_half);
		highs = b - lps;
		lows = lps;
	}

	public static float bandpass(signal_buffer<float> buf,
		float t_half_upper, float t_half_lower)
	{
		return lowpass(buf, t_half_upper) - lowpass(buf, t_half_lower);
	}

	/// <summary>
	/// Expresses the fast part as a fraction of the average level: newest 12, lowpass 10, mean 10
	/// and scale 1 give 0.2.
	/// </summary>
	public static float highpass(signal_buffer<float> buf, float t_one_half, float scale) {
		float avg = average(buf);
		return scale/avg*highpass(buf, t_one_half);
	}
}
