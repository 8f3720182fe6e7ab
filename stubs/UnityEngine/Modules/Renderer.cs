// Stand-in for Unity's Renderer family (MeshRenderer, LineRenderer, SpriteRenderer,
// ParticleSystemRenderer): holds materials, property block and settings; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component, ISerializationCallbackReceiver
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        private MaterialPropertyBlock _block = new MaterialPropertyBlock();
        private Material[] _instances = new Material[0];

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() => _instances = new Material[0];

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set
            {
                Material[] shared = sharedMaterials.Length == 0 ? new Material[1] : (Material[])sharedMaterials.Clone();
                shared[0] = value;
                sharedMaterials = shared;
            }
        }

        public Material[] materials
        {
            get
            {
                var shared = (Material[])sharedMaterials.Clone();
                Array.Resize(ref _instances, shared.Length);
                for (int i = 0; i < shared.Length; i++)
                {
                    Material m = shared[i];
                    if (m == null || !ReferenceEquals(m, _instances[i]))
                    {
                        _instances[i] = shared[i] = m == null ? new Material((Shader)null) : new Material(m) { name = m.name + " (Instance)" };
                    }
                }
                sharedMaterials = shared;
                return (Material[])shared.Clone();
            }
            set
            {
                sharedMaterials = (Material[])value.Clone();
                _instances = (Material[])value.Clone();
            }
        }

        public Material material
        {
            get
            {
                if (sharedMaterials.Length == 0)
                {
                    sharedMaterials = new Material[1];
                }
                return materials[0];
            }
            set
            {
                sharedMaterial = value;
                Array.Resize(ref _instances, sharedMaterials.Length);
                _instances[0] = value;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = new MaterialPropertyBlock();
            _block.values = properties == null ? _block.values : new Dictionary<int, object>(properties.values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.values = new Dictionary<int, object>(_block.values);
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public bool flipY;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
    }
}
