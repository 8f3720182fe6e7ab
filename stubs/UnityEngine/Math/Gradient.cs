// Stand-in for Unity's UnityEngine.Gradient (blend mode): colour and alpha keys interpolated separately,
// clamped to the end keys. JSON form (public fields): {"colorKeys":[{"color":{"r":1,"g":1,"b":1,"a":1},"time":0}],"alphaKeys":[{"alpha":1,"time":0}]}
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            GradientColorKey[] ck = colorKeys;
            if (ck != null && ck.Length > 0)
            {
                int i = 0;
                while (i < ck.Length && ck[i].time < time)
                {
                    i++;
                }
                c = i == 0 ? ck[0].color : i == ck.Length ? ck[i - 1].color
                    : Color.Lerp(ck[i - 1].color, ck[i].color, Mathf.InverseLerp(ck[i - 1].time, ck[i].time, time));
            }
            GradientAlphaKey[] ak = alphaKeys;
            c.a = 1f;
            if (ak != null && ak.Length > 0)
            {
                int i = 0;
                while (i < ak.Length && ak[i].time < time)
                {
                    i++;
                }
                c.a = i == 0 ? ak[0].alpha : i == ak.Length ? ak[i - 1].alpha
                    : Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, Mathf.InverseLerp(ak[i - 1].time, ak[i].time, time));
            }
            return c;
        }
    }
}
