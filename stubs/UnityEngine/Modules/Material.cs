// Stand-in for Unity's Shader, Material and MaterialPropertyBlock: property values are kept by
// property id so what is set is read back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();
        private static readonly MaterialPropertyBlock _globals = new MaterialPropertyBlock();

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id))
                {
                    _ids[name] = id = _ids.Count + 1;
                }
                return id;
            }
        }

        /// <summary>
        /// Unity returns null for a name with no matching shader. Here any name yields a shader,
        /// created once per name and then reused.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (_found)
            {
                if (!_found.TryGetValue(name, out Shader s))
                {
                    _found[name] = s = new Shader { name = name };
                }
                return s;
            }
        }

        public static void SetGlobalInt(string name, int value) => _globals.SetInt(name, value);
        public static void SetGlobalVectorArray(string name, Vector4[] values) => _globals.Set(name, values.Clone());
    }

    public class MaterialPropertyBlock : ISerializationCallbackReceiver
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() => values = new Dictionary<int, object>(values);

        internal void Set(string name, object value) => values[Shader.PropertyToID(name)] = value;
        internal T Get<T>(string name) => values.TryGetValue(Shader.PropertyToID(name), out object v) && v is T t ? t : default;

        public void Clear() => values.Clear();
        public void SetFloat(string name, float value) => Set(name, value);
        public void SetInt(string name, int value) => Set(name, (float)value);
        public void SetColor(string name, Color value) => Set(name, value);
        public void SetVector(string name, Vector4 value) => Set(name, value);
        public void SetTexture(string name, Texture value) => Set(name, value);
    }

    public class Material : Object
    {
        internal MaterialPropertyBlock props = new MaterialPropertyBlock();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            shader = source.shader;
            foreach (var kv in source.props.values)
            {
                props.values[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// This is true only once the property has been set on this material or copied into it.
        /// Unity instead asks whether the shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => props.values.ContainsKey(Shader.PropertyToID(name));
        public void SetFloat(string name, float value) => props.SetFloat(name, value);
        public float GetFloat(string name) => props.Get<float>(name);
        public void SetInt(string name, int value) => props.SetInt(name, value);
        public void SetColor(string name, Color value) => props.SetColor(name, value);
        public Color GetColor(string name) => props.Get<Color>(name);
        public void SetVector(string name, Vector4 value) => props.SetVector(name, value);
        public void SetTexture(string name, Texture value) => props.SetTexture(name, value);
        public void SetFloatArray(string name, float[] values) => props.Set(name, values.Clone());

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = ST(name);
            props.SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y));
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = ST(name);
            props.SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w));
        }

        private Vector4 ST(string name) => HasProperty(name + "_ST") ? props.Get<Vector4>(name + "_ST") : new Vector4(1f, 1f, 0f, 0f);

        /// <summary>
        /// Unity activates the pass for rendering and can return false. Here nothing is activated
        /// and the result is always true.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}
