// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: keys evaluated by cubic Hermite with each key's tangents,
// clamped to the first/last key outside their range; an infinite tangent holds the left key's value (stepped).
// JSON form (public fields, as the JsonUtility stand-in reads them):
//   {"keys":[{"time":0,"value":0,"inTangent":0,"outTangent":1},{"time":1,"value":1,"inTangent":1,"outTangent":0}]}
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// A public field here, so editing an element of keys changes the curve directly; Unity's
        /// keys property returns a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public int length => keys.Length;

        public Keyframe this[int index] => keys[index];

        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index > 0 && index < keys.Length - 1)
            {
                Keyframe prev = keys[index - 1], next = keys[index + 1];
                float slope = (next.value - prev.value) / (next.time - prev.time);
                keys[index].inTangent = slope;
                keys[index].outTangent = slope;
            }
            return index;
        }

        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < keys.Length && keys[index].time < key.time)
            {
                index++;
            }
            if (index < keys.Length && keys[index].time == key.time)
            {
                return -1;
            }
            Keyframe[] grown = new Keyframe[keys.Length + 1];
            Array.Copy(keys, 0, grown, 0, index);
            grown[index] = key;
            Array.Copy(keys, index, grown, index + 1, keys.Length - index);
            keys = grown;
            return index;
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = keys;
            if (k == null || k.Length == 0)
            {
                return 0f;
            }
            if (time <= k[0].time)
            {
                return k[0].value;
            }
            if (time >= k[k.Length - 1].time)
            {
                return k[k.Length - 1].value;
            }
            int i = 1;
            while (k[i].time < time)
            {
                i++;
            }
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent) || dt <= 0f)
            {
                return a.value;
            }
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }
}
