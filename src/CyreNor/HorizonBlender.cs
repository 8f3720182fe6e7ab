/*
 * Image effect on its camera that blends the rendered image toward a fog color over a distance
 * band, using a material built from the assigned shader. Distances reach the shader as fractions
 * of the camera's far clip plane. The settings can be swapped at runtime through ActiveSettings,
 * as AtmosphericsManager does for each preset.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class HorizonBlender : MonoBehaviour
    {
        [Serializable]
        public struct HorizonBlenderSettings
        {
            public float _startDistance;
            public float _fadeDistance;
            [Range(0f, 1f)] public float _effectStrength;
            public Color _fogColor;
        }
        
        [SerializeField] private HorizonBlenderSettings _activeSettings = new HorizonBlenderSettings()
        {
            _startDistance = 20000.0f,
            _fadeDistance = 30000.0f,
            _effectStrength = 1.0f,
            _fogColor = new Color(0.5f, 0.5f, 0.5f, 1.0f)
        };

        public HorizonBlenderSettings ActiveSettings
        {
            get => _activeSettings;
            set => _activeSettings = value;
        }

        [SerializeField] private Shader _shader;

        private Material _material;
        private Camera _camera;
        
        /// <summary>
        /// ImageEffectOpaque makes Unity run this effect after opaque geometry and before
        /// transparent objects.
        /// </summary>
        [ImageEffectOpaque]
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if(_material == null)
            {
                _material = new Material(_shader);
                // DontSave keeps the material created at runtime out of saved scenes, which
                // matters because the component also runs in edit mode.
                _material.hideFlags = HideFlags.DontSave;
            }

            HorizonBlenderSettings settings = _activeSettings;
            
            _material.SetFloat("_EffectStrength", settings._effectStrength);
            _material.SetColor("_FadeToColor", settings._fogColor);
            
            if(_camera == null)
            {
                _camera = gameObject.GetComponent<Camera>();
            }
            else
            {
                float clipWindow = _camera.farClipPlane;
                // Example: far clip 40000, start 20000 and fade 30000 give start 0.5 and max 0.75.
                // Start is clamped to at least 0, and max to at least start.
                float start = Mathf.Max(settings._startDistance, 0.0f) / clipWindow;
                float fade = Mathf.Max(settings._startDistance, settings._fadeDistance) / clipWindow;
                
                _material.SetFloat("_StartDistance", start);
                _material.SetFloat("_MaxDistance", fade);
            }
            
            Graphics.Blit(source, destination, _material);
        }
        
    }
}
