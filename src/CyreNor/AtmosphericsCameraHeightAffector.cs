/*
 * Drives Enviro fog and reflection settings and ocean material properties from the tracked
 * camera's world height every frame. Each setting has an affector that maps height linearly
 * between two configured heights onto a value or color range. Start captures the current Enviro
 * settings and material values. Update then overwrites them each frame. ResetHeightAffectors
 * writes the captured values back, both on destroy and before ApplyData swaps in another preset's
 * affectors. GetData and ApplyData pass the affector objects to and from AtmosphericPreset data by
 * reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class AtmosphericsCameraHeightAffector : MonoBehaviour
    {
        /// <summary>
        /// Falls back to the game camera in Start when left unassigned; only its world Y position
        /// is read.
        /// </summary>
        [SerializeField] private Camera _cameraToTrack;
        
        [Header("Reflections")]
        [SerializeField] private CameraHeightAffectedValue _enviroReflectionAffector;
        
        [Header("Enviro Fog")]
        [SerializeField] private CameraHeightAffectedValue _marineFogDensityAffector;
        [SerializeField] private CameraHeightAffectedValue _marineFogFalloffAffector;
        [SerializeField] private CameraHeightAffectedValue _marineFogHeightAffector;
        [SerializeField] private CameraHeightAffectedValue _atmosphereFogDensityAffector;
        [SerializeField] private CameraHeightAffectedValue _atmosphereFogFalloffAffector;
        [SerializeField] private CameraHeightAffectedValue _atmosphereFogHeightAffector;
        [SerializeField] private CameraHeightAffectedValue _fogOpacityAffector;
        [SerializeField] private CameraHeightAffectedColor _fogColorAffector;
        [SerializeField] private CameraHeightAffectedValue _fogBlendAffector;
        
        [Header("Ocean Normals")]
        [SerializeField] private Material _blenderMaterial;
        [SerializeField] private CameraHeightAffectedValue _normalMapBlend;

        [SerializeField] private CameraHeightAffectedValue _normalStrengthAffector;
        /// <summary>
        /// Only the Y euler angle of its rotation is read, as the sun angle for the blender
        /// material. Start falls back to the first Light component Unity finds, of any type, when
        /// this is unassigned.
        /// </summary>
        [SerializeField] private GameObject _directionalLight;
        
        [Header("Misc Ocean")]
        [SerializeField] private Material _oceanMaterial;
        /// <summary>
        /// Each enabled entry writes to the named float property of _oceanMaterial every frame.
        /// When two entries name the same property, the later one in the list wins that frame.
        /// </summary>
        [SerializeField] private List<CameraHeightAffectedValue> _oceanMaterialAffectors = new List<CameraHeightAffectedValue>();
        [SerializeField] private List<CameraHeightAffectedColor> _oceanMaterialColorers = new List<CameraHeightAffectedColor>();
        
        /// <summary>
        /// Original values of every ocean material property named by an enabled entry, here or in
        /// any preset, keyed by property name. They are captured once in SetResetData and written
        /// back in ResetHeightAffectors.
        /// </summary>
        private Dictionary<string, float> _oceanMaterialFloats = new Dictionary<string, float>();
        private Dictionary<string, Color> _oceanMaterialColors = new Dictionary<string, Color>();

        /// <summary>
        /// Enviro values captured by SetResetData and restored by ResetHeightAffectors. The fields
        /// ending in 2 are the ones the atmosphere fog affectors write, and the others the ones the
        /// marine fog affectors write.
        /// </summary>
        private float _globalReflectionsIntensity;
        private float _fogDensity;
        private float _fogHeightFalloff;
        private float _fogHeight;
        private float _fogDensity2;
        private float _fogHeightFalloff2;
        private float _fogHeight2;
        private float _fogMaxOpacity;
        private Color _fogColorMod;
        private float _fogColorBlend;
        /// <summary>
        /// Start-time values of the two normal properties. They are captured even when their
        /// affectors are disabled, because ResetHeightAffectors restores them unconditionally.
        /// </summary>
        private float _normalMapBlendDefault;
        private float _normalStrengthAffectorDefault;

        /// <summary>
        /// Maps a camera height onto a float, linearly between the two configured heights; the two
        /// heights must differ.
        /// </summary>
        [Serializable]
        public class CameraHeightAffectedValue
        {
            /// <summary>
            /// When false, Update and SetResetData skip this entry; GetValue itself ignores the
            /// flag.
            /// </summary>
            [SerializeField] private bool _enable = true;
            [SerializeField] private float _cameraHeightMinimum;
            [SerializeField] private float _cameraHeightMaximum = 1500f;
            
            [SerializeField] private float _valueAtMaximum = 1f;
            [SerializeField] private float _valueAtMinimum;

            /// <summary>
            /// Shader property this entry writes. Only the material-bound affectors use it; the
            /// Enviro affectors ignore it.
            /// </summary>
            [SerializeField] private string _materialPropertyToAffect = "_Example";

            public bool Enabled => _enable;
            public string MaterialProperty => _materialPropertyToAffect;

            public float GetValue(float cameraHeight)
            {
                // Example: minimum 0, maximum 1500 and height 750 give t = 0.5, so values 0 and 1
                // return 0.5. Mathf.Lerp clamps t to 0..1, so heights below the minimum return the
                // minimum value and heights above the maximum return the maximum value. If the
                // value at maximum is the smaller one, the result falls as the camera rises.
                float newT = (cameraHeight - _cameraHeightMinimum) / (_cameraHeightMaximum - _cameraHeightMinimum);
                return Mathf.Lerp(_valueAtMinimum, _valueAtMaximum, newT);
            }
        }
        
        /// <summary>
        /// Same height mapping as CameraHeightAffectedValue, but Color.Lerp blends each channel,
        /// alpha included. Example: black to white at t = 0.25 gives (0.25, 0.25, 0.25, 1).
        /// </summary>
        [Serializable]
        public class CameraHeightAffectedColor
        {
            [SerializeField] private bool _enable = true;
            [SerializeField] private float _cameraHeightMinimum;
            [SerializeField] private float _cameraHeightMaximum = 1500f;
            
            [SerializeField] private Color _colorAtMinimum = Color.black;
            [SerializeField] private Color _colorAtMaximum = Color.white;
            
            [SerializeField] private string _materialPropertyToAffect = "_Example";

            public bool Enabled => _enable;
            public string MaterialProperty => _materialPropertyToAffect;
            
            public Color GetColor(float cameraHeight)
            {
                float newT = (cameraHeight - _cameraHeightMinimum) / (_cameraHeightMaximum - _cameraHeightMinimum);
                return Color.Lerp(_colorAtMinimum, _colorAtMaximum, newT);
            }
        }
        
        /// <summary>
        /// Uses the same height-to-t normalisation as the other affectors and passes it to
        /// Util.Gradient.LerpNoAlpha to blend two gradients. Unlike them, it names no material
        /// property.
        /// </summary>
        [Serializable]
        public class CameraHeightAffectedGradient
        {
            [SerializeField] private bool _enable = true;
            [SerializeField] private float _cameraHeightMinimum;
            [SerializeField] private float _cameraHeightMaximum = 1500f;
            
            [SerializeField] private Gradient _colorAtMinimum;
            [SerializeField] private Gradient _colorAtMaximum;
            
            public bool Enabled => _enable;
            
            public Gradient GetColor(float cameraHeight)
            {
                float newT = (cameraHeight - _cameraHeightMinimum) / (_cameraHeightMaximum - _cameraHeightMinimum);
                return Util.Gradient.LerpNoAlpha(_colorAtMinimum, _colorAtMaximum, newT);
            }
        }

        /// <summary>
        /// Captures the values Update will overwrite so they can be restored later. It must run
        /// before any ResetHeightAffectors call, because that method writes back whatever these
        /// fields hold. Reading the two normal properties needs both materials and both normal
        /// affectors assigned.
        /// </summary>
        private void SetResetData()
        {
            _globalReflectionsIntensity = Enviro.EnviroManager.instance.Reflections.Settings.globalReflectionsIntensity;
            _fogDensity = Enviro.EnviroManager.instance.Fog.Settings.fogDensity;
            _fogHeightFalloff = Enviro.EnviroManager.instance.Fog.Settings.fogHeightFalloff;
            _fogHeight = Enviro.EnviroManager.instance.Fog.Settings.fogHeight;
            _fogDensity2 = Enviro.EnviroManager.instance.Fog.Settings.fogDensity2;
            _fogHeightFalloff2 = Enviro.EnviroManager.instance.Fog.Settings.fogHeightFalloff2;
            _fogHeight2 = Enviro.EnviroManager.instance.Fog.Settings.fogHeight2;
            _fogMaxOpacity = Enviro.EnviroManager.instance.Fog.Settings.fogMaxOpacity;
            _fogColorMod = Enviro.EnviroManager.instance.Fog.Settings.fogColorMod;
            _fogColorBlend = Enviro.EnviroManager.instance.Fog.Settings.fogColorBlend;
            _normalMapBlendDefault = _blenderMaterial.GetFloat(_normalMapBlend.MaterialProperty);
            _normalStrengthAffectorDefault = _oceanMaterial.GetFloat(_normalStrengthAffector.MaterialProperty);


            // The ContainsKey check keeps only the first value captured per property, so several
            // entries naming the same property don't make Add throw.
            foreach (CameraHeightAffectedValue value in _oceanMaterialAffectors)
            {
                if (value.Enabled && !_oceanMaterialFloats.ContainsKey(value.MaterialProperty))
                {
                    // A failed read is logged and that property is left out of the dictionary, so
                    // it will never be restored. The loop goes on with the next entry.
                    try
                    {
                        _oceanMaterialFloats.Add(value.MaterialProperty, _oceanMaterial.GetFloat(value.MaterialProperty));
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                }
            }
            
            foreach (CameraHeightAffectedColor value in _oceanMaterialColorers)
            {
                if (value.Enabled && !_oceanMaterialColors.ContainsKey(value.MaterialProperty))
                {
                    try
                    {
                        _oceanMaterialColors.Add(value.MaterialProperty, _oceanMaterial.GetColor(value.MaterialProperty));
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                }
            }

            //We also have to keep track on any material modifications that might have occured in other presets too but that haven't been applied
            foreach (AtmosphericPreset preset in AtmosphericsManager.Instance.Presets)
            {
                // AtmosphericsManager.Instance and its presets must exist when this runs. A
                // property already captured from this component's own lists is kept, and only
                // names not yet in the dictionaries are added.
                var portValues = preset.HeightAffectorData._oceanMaterialAffectors;
                var portColors = preset.HeightAffectorData._oceanMaterialColorers;
                foreach (CameraHeightAffectedValue value in portValues)
                {
                    if (value.Enabled && !_oceanMaterialFloats.ContainsKey(value.MaterialProperty))
                    {
                        try
                        {
                            _oceanMaterialFloats.Add(value.MaterialProperty, _oceanMaterial.GetFloat(value.MaterialProperty));
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                    }
                }
                
                foreach (CameraHeightAffectedColor value in portColors)
                {
                    if (value.Enabled && !_oceanMaterialColors.ContainsKey(value.MaterialProperty))
                    {
                        try
                        {
                            _oceanMaterialColors.Add(value.MaterialProperty, _oceanMaterial.GetColor(value.MaterialProperty));
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes every captured value back: the Enviro fog and reflection settings, the two normal
        /// properties, and each ocean float and color in the dictionaries, including properties
        /// that only other presets' affectors set.
        /// </summary>
        private void ResetHeightAffectors()
        {
            // An exception from the Enviro writes is caught and logged, so the material restores
            // below still run. Any Enviro writes after the failing one are skipped.
            try
            {
                Enviro.EnviroManager.instance.Reflections.Settings.globalReflectionsIntensity = _globalReflectionsIntensity;
                Enviro.EnviroManager.instance.Fog.Settings.fogDensity = _fogDensity;
                Enviro.EnviroManager.instance.Fog.Settings.fogHeightFalloff = _fogHeightFalloff;
                Enviro.EnviroManager.instance.Fog.Settings.fogHeight = _fogHeight;
                
                Enviro.EnviroManager.instance.Fog.Settings.fogDensity2 = _fogDensity2;
                Enviro.EnviroManager.instance.Fog.Settings.fogHeightFalloff2 = _fogHeightFalloff2;
                Enviro.EnviroManager.instance.Fog.Settings.fogHeight2 = _fogHeight2;
                Enviro.EnviroManager.instance.Fog.Settings.fogMaxOpacity = _fogMaxOpacity;
                
                Enviro.EnviroManager.instance.Fog.Settings.fogColorMod = _fogColorMod;
                Enviro.EnviroManager.instance.Fog.Settings.fogColorBlend = _fogColorBlend;
            }
            catch (Exception e)
            {
                Debug.Log("AtmosphericsCameraHeightAffector :: Caught exception " + e.Message + ", this was likely predicted to happen.");
            }

            _blenderMaterial.SetFloat(_normalMapBlend.MaterialProperty, _normalMapBlendDefault);
            _oceanMaterial.SetFloat(_normalStrengthAffector.MaterialProperty, _normalStrengthAffectorDefault);
            
            // Restores every captured property, not only those in the current lists, so properties
            // a previously applied preset changed go back to their originals.
            foreach (KeyValuePair<string, float> pair in _oceanMaterialFloats)
            {
                _oceanMaterial.SetFloat(pair.Key, pair.Value);
            }
            
            foreach (KeyValuePair<string, Color> pair in _oceanMaterialColors)
            {
                _oceanMaterial.SetColor(pair.Key, pair.Value);
            }
        }
        
        /// <summary>
        /// SetResetData reads the two materials and the Enviro singleton, so both must be set up by
        /// the time Start runs.
        /// </summary>
        void Start()
        {
            SetResetData();
            
            if (_cameraToTrack == null)
            {
                _cameraToTrack = ScrambleEngineManager.ScrambleCam_Game._myCamera;
            }

            if (_directionalLight == null)
            {
                _directionalLight = FindObjectOfType<Light>().gameObject;
            }
        }

        /// <summary>
        /// Restores the captured values when this component goes away, so the materials and Enviro
        /// settings don't keep the last height-driven values.
        /// </summary>
        private void OnDestroy()
        {
            ResetHeightAffectors();
        }

        /// <summary>
        /// Each enabled affector is recomputed from the camera's current Y every frame. A disabled
        /// one leaves its target untouched, holding either the captured original or whatever value
        /// was last written to it.
        /// </summary>
        void Update()
        {
            float camHeight = _cameraToTrack.transform.position.y;
            
            if (_enviroReflectionAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Reflections.Settings.globalReflectionsIntensity = _enviroReflectionAffector.GetValue(camHeight);
            }
            if (_marineFogDensityAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogDensity = _marineFogDensityAffector.GetValue(camHeight);
            }
            if (_marineFogFalloffAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogHeightFalloff = _marineFogFalloffAffector.GetValue(camHeight);
            }
            if (_marineFogHeightAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogHeight = _marineFogHeightAffector.GetValue(camHeight);
            }
            
            if (_atmosphereFogDensityAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogDensity2 = _atmosphereFogDensityAffector.GetValue(camHeight);
            }
            if (_atmosphereFogFalloffAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogHeightFalloff2 = _atmosphereFogFalloffAffector.GetValue(camHeight);
            }
            if (_atmosphereFogHeightAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogHeight2 = _atmosphereFogHeightAffector.GetValue(camHeight);
            }

            if (_fogOpacityAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogMaxOpacity = _fogOpacityAffector.GetValue(camHeight);
            }
            if (_fogColorAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogColorMod = _fogColorAffector.GetColor(camHeight);
            }
            if (_fogBlendAffector.Enabled)
            {
                Enviro.EnviroManager.instance.Fog.Settings.fogColorBlend = _fogBlendAffector.GetValue(camHeight);
            }

            /* Misc Ocean Height Affectors */
            foreach (CameraHeightAffectedValue value in _oceanMaterialAffectors)
            {
                if (value.Enabled)
                {
                    _oceanMaterial.SetFloat(value.MaterialProperty, value.GetValue(camHeight));
                }
            }
            
            foreach (CameraHeightAffectedColor value in _oceanMaterialColorers)
            {
                if (value.Enabled)
                {
                    _oceanMaterial.SetColor(value.MaterialProperty, value.GetColor(camHeight));
                }
            }
            /* End */

            /* Ocean Normal Height Affectors */
            if (_normalMapBlend.Enabled)
            {
                _blenderMaterial.SetFloat(_normalMapBlend.MaterialProperty, _normalMapBlend.GetValue(camHeight));
            }

            // _SimTime and _SunAngle are written every frame, whatever the affectors' Enabled
            // flags.
            _blenderMaterial.SetFloat("_SimTime", SimulationMaster.CurrentSimTime);
            // Only the Y euler angle is converted to radians; for example, 90 degrees gives about
            // 1.571.
            _blenderMaterial.SetFloat("_SunAngle", _directionalLight.transform.rotation.eulerAngles.y * Mathf.Deg2Rad);
            
            
            if(_normalStrengthAffector.Enabled)
            {
                _oceanMaterial.SetFloat(_normalStrengthAffector.MaterialProperty, _normalStrengthAffector.GetValue(camHeight));
            }
            /* End */
        }

        /// <summary>
        /// The returned data shares this component's affector objects and lists by reference, so
        /// later edits on either side show up in both.
        /// </summary>
        public AtmosphericPreset.CameraHeightAffectorPresetData GetData()
        {
            return new AtmosphericPreset.CameraHeightAffectorPresetData()
            {
                _enviroReflectionAffector = _enviroReflectionAffector,
                _marineFogDensityAffector = _marineFogDensityAffector,
                _marineFogFalloffAffector = _marineFogFalloffAffector,
                _marineFogHeightAffector = _marineFogHeightAffector,
                _atmosphereFogDensityAffector = _atmosphereFogDensityAffector,
                _atmosphereFogFalloffAffector = _atmosphereFogFalloffAffector,
                _atmosphereFogHeightAffector = _atmosphereFogHeightAffector,
                _fogOpacityAffector = _fogOpacityAffector,
                _fogColorAffector = _fogColorAffector,
                _fogBlendAffector = _fogBlendAffector,

                _normalMapBlend = _normalMapBlend,
                _normalStrengthAffector = _normalStrengthAffector,
                
                _oceanMaterialAffectors = _oceanMaterialAffectors,
                _oceanMaterialColorers = _oceanMaterialColorers
            };
        }

        /// <summary>
        /// Restores the captured originals first, so properties the outgoing affectors changed,
        /// including ones the incoming lists don't name, don't keep stale height-driven values. The
        /// assignments below share the preset's objects by reference, and the next Update applies
        /// them.
        /// </summary>
        public void ApplyData(AtmosphericPreset.CameraHeightAffectorPresetData data)
        {
            ResetHeightAffectors();
            
            _enviroReflectionAffector = data._enviroReflectionAffector;
            _marineFogDensityAffector = data._marineFogDensityAffector;
            _marineFogFalloffAffector = data._marineFogFalloffAffector;
            _marineFogHeightAffector = data._marineFogHeightAffector;
            _atmosphereFogDensityAffector = data._atmosphereFogDensityAffector;
            _atmosphereFogFalloffAffector = data._atmosphereFogFalloffAffector;
            _atmosphereFogHeightAffector = data._atmosphereFogHeightAffector;
            _fogOpacityAffector = data._fogOpacityAffector;
            _fogColorAffector = data._fogColorAffector;
            _fogBlendAffector = data._fogBlendAffector;
            
            _normalMapBlend = data._normalMapBlend;
            _normalStrengthAffector = data._normalStrengthAffector;
            _oceanMaterialAffectors = data._oceanMaterialAffectors;
            _oceanMaterialColorers = data._oceanMaterialColorers;
        }
    }
}
