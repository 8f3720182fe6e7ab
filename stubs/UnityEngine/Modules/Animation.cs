// Stand-in for Unity's Animator and AnimationClip: parameters, per-layer state (name, normalized
// time, weight) and clip curves are held; nothing is evaluated onto the transforms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        private readonly List<(string path, Type type, string property, AnimationCurve curve)> _curves = new List<(string, Type, string, AnimationCurve)>();
        [SerializeField] private float _length;

        public float length
        {
            get => _curves.Count == 0 ? _length : _curves.Max(c => c.curve.keys.Length == 0 ? 0f : c.curve.keys[c.curve.keys.Length - 1].time);
            set => _length = value;
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            _curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null)
            {
                _curves.Add((relativePath, type, propertyName, curve));
            }
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    public class Animator : Behaviour, ISerializationCallbackReceiver
    {
        private class Layer
        {
            public string state = "";
            public float time, weight;
        }

        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private readonly List<Layer> _layers = new List<Layer>();
        public List<AnimationClip> clips = new List<AnimationClip>();
        public float speed = 1f;
        public bool writeDefaultValuesOnDisable;

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() => _parameters = new Dictionary<string, object>(_parameters);

        public int layerCount
        {
            get => Math.Max(1, _layers.Count);
            // Unity's Animator.layerCount is read-only; here the setter only ever adds layers. The
            // first layer added gets weight 1 and later ones weight 0.
            set
            {
                while (_layers.Count < value)
                {
                    _layers.Add(new Layer { weight = _layers.Count == 0 ? 1f : 0f });
                }
            }
        }

        /// <summary>
        /// Reading or setting any layer index here creates every missing layer up to that index, so
        /// no index is ever rejected as out of range.
        /// </summary>
        private Layer L(int i)
        {
            layerCount = i + 1;
            return _layers[i];
        }

        public void SetBool(string name, bool value) => _parameters[name] = value;
        public void SetFloat(string name, float value) => _parameters[name] = value;

        public void SetLayerWeight(int layerIndex, float weight) => L(layerIndex).weight = weight;

        /// <summary>
        /// Unity treats layer -1 as a search for the first layer holding the state; here it always
        /// means layer 0. The stored time never advances, so normalizedTime stays at whatever Play
        /// last set.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Layer l = L(Math.Max(0, layer));
            if (l.state != stateName || !float.IsNegativeInfinity(normalizedTime))
            {
                l.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            }
            l.state = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = L(layerIndex);
            return new AnimatorStateInfo { normalizedTime = l.time };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            Layer l = L(layerIndex);
            return clips.Where(c => c != null && c.name == l.state).Select(c => new AnimatorClipInfo { clip = c }).ToArray();
        }
    }
}
