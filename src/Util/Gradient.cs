using System.Collections.Generic;
using UnityEngine;

namespace Util
{
    public static class Gradient
    {
        public static UnityEngine.Gradient Lerp(UnityEngine.Gradient a, UnityEngine.Gradient b, float t)
        {
            return Lerp(a, b, t, false, false);
        }

        public static UnityEngine.Gradient LerpNoAlpha(UnityEngine.Gradient a, UnityEngine.Gradient b, float t)
        {
            return Lerp(a, b, t, true, false);
        }

        public static UnityEngine.Gradient LerpNoColor(UnityEngine.Gradient a, UnityEngine.Gradient b, float t)
        {
            return Lerp(a, b, t, false, true);
        }

        /// <summary>
        /// Evaluates both gradients at every distinct key time from either input and blends them.
        /// noColor drops color key times, and noAlpha drops alpha key times. Both key arrays are
        /// always built from the same blended colours. If both flags are true, the list of times is
        /// empty. Unity gradients hold at most eight keys of each kind, so when there are more
        /// times, eight spread evenly across the sorted times are used.
        /// </summary>
        private static UnityEngine.Gradient Lerp(UnityEngine.Gradient a, UnityEngine.Gradient b, float t, bool noAlpha, bool noColor)
        {
            List<float> times = new List<float>();

            if (!noColor)
            {
                for (int i = 0; i < a.colorKeys.Length; i++)
                {
                    float time = a.colorKeys[i].time;

                    // Contains compares floats exactly, so times that differ only slightly are
                    // both kept.
                    if (!times.Contains(time))
                        times.Add(time);
                }

                for (int i = 0; i < b.colorKeys.Length; i++)
                {
                    float time = b.colorKeys[i].time;

                    if (!times.Contains(time))
                        times.Add(time);
                }
            }

            if (!noAlpha)
            {
                for (int i = 0; i < a.alphaKeys.Length; i++)
                {
                    float time = a.alphaKeys[i].time;

                    if (!times.Contains(time))
                        times.Add(time);
                }

                for (int i = 0; i < b.alphaKeys.Length; i++)
                {
                    float time = b.alphaKeys[i].time;

                    if (!times.Contains(time))
                        times.Add(time);
                }
            }

            times.Sort();
            if (times.Count > 8)
            {
                List<float> picked = new List<float>();
                for (int i = 0; i < 8; i++)
                    picked.Add(times[Mathf.RoundToInt(i * (times.Count - 1) / 7f)]);
                times = picked;
            }

            GradientColorKey[] colorKeys = new GradientColorKey[times.Count];
            GradientAlphaKey[] alphaKeys = new GradientAlphaKey[times.Count];
            for (int i = 0; i < times.Count; i++)
            {
                float time = times[i];

                // t 0 gives a and t 1 gives b. Color.Lerp clamps t. For example, red and blue at t
                // 0.25 give (0.75, 0, 0.25).
                Color color = Color.Lerp(a.Evaluate(time), b.Evaluate(time), t);

                colorKeys[i] = new GradientColorKey(color, time);
                // Alpha comes from the same blended colour at this time.
                alphaKeys[i] = new GradientAlphaKey(color.a, time);
            }

            UnityEngine.Gradient gradient = new UnityEngine.Gradient();
            gradient.SetKeys(colorKeys, alphaKeys);

            return gradient;
        }
    }
}
