/*
 * An editor-created asset bundles one environment look. It holds Enviro 3 module presets,
 * camera-height affector data, colour grading and horizon blender settings. Read-only properties
 * hand these references to consumers unchanged. ApplyThisPreset passes the whole asset to the
 * AtmosphericsManager singleton, which applies it only in play mode.
 * CameraHeightAffectorPresetData groups the height-driven values so they serialise inline inside
 * the asset.
 */
using UnityEngine;
using Enviro;
using Shapes;
using static CyreNor.HorizonBlender;
using UnityEngine.PostProcessing;

namespace CyreNor
{
    /// <summary>
    /// Adds a Scramble/Environment Preset entry to the asset create menu, with a default file name
    /// for new assets.
    /// </summary>
    [CreateAssetMenu(menuName = "Scramble/Environment Preset", fileName = "NewEnviromentPreset")]
    public class AtmosphericPreset : ScriptableObject
    {
        [Header("General")]
        [SerializeField] string _presetName;

        [Header("Enviro 3 Integration")]
        [SerializeField] private EnviroFlatCloudsModule _flatCloudsPreset;
        [SerializeField] private EnviroFogModule _fogPreset;
        [SerializeField] private EnviroLightingModule _lightingPreset;
        [SerializeField] private EnviroSkyModule _skyPreset;
        [SerializeField] private EnviroTimeModule _timePreset;
        [SerializeField] private EnviroVolumetricCloudsModule _volumetricCloudsPreset;
        [SerializeField] private EnviroReflectionsModule _reflectionsPreset;
        [Header("Camera Height Affector")]
        [SerializeField] private CameraHeightAffectorPresetData _heightAffectorData;

        [Header("Color Grading")]
        [SerializeField] private ColorGradingModel _colorGradeSettings;

        [Header("Horizon Blender")]
        [SerializeField] private HorizonBlenderSettings _horizonBlendSettings;

        #region Properties

        /// <summary>
        /// Example: with _presetName empty on an asset named Dusk, this returns Dusk; with it set
        /// to Evening, it returns Evening.
        /// </summary>
        public string PresetName
        {
            get
            {
                if (!string.IsNullOrEmpty(_presetName))
                {
                    return _presetName;
                }
                else
                {
                    // base.name is the UnityEngine.Object name, which is the asset file name for a
                    // saved preset.
                    return base.name;
                }
            }
        }

        public EnviroFlatCloudsModule FlatClouds
        {
            get { return _flatCloudsPreset; }
        }

        public EnviroFogModule Fog
        {
            get { return _fogPreset; }
        }

        public EnviroLightingModule Lighting
        {
            get { return _lightingPreset; }
        }

        public EnviroSkyModule Sky
        {
            get { return _skyPreset; }
        }

        public EnviroTimeModule Time
        {
            get { return _timePreset; }
        }

        public EnviroVolumetricCloudsModule VolumetricClouds
        {
            get { return _volumetricCloudsPreset; }
        }

        public EnviroReflectionsModule Reflections
        {
            get { return _reflectionsPreset; }
        }

        public CameraHeightAffectorPresetData HeightAffectorData
        {
            get { return _heightAffectorData; }
        }

        public ColorGradingModel ColorGradeSettings
        {
            get { return _colorGradeSettings; }
        }

        public HorizonBlenderSettings HorizonBlenderSettings
        {
            get { return _horizonBlendSettings; }
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Outside play mode, for example when called from the editor, this does nothing, so the
        /// persistent singleton is not touched in edit mode.
        /// </summary>
        public void ApplyThisPreset()
        {
            if (Application.isPlaying)
            {
                PersistentSingleton<AtmosphericsManager>.Instance.ApplyPreset(this);
            }
        }

        #endregion

        #region Helper classes

        /// <summary>
        /// System.Serializable lets Unity store and show these fields inside the owning preset
        /// asset.
        /// </summary>
        [System.Serializable]
        public class CameraHeightAffectorPresetData
        {
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _enviroReflectionAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _marineFogDensityAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _marineFogFalloffAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _marineFogHeightAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _atmosphereFogDensityAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _atmosphereFogFalloffAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _atmosphereFogHeightAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _fogOpacityAffector;
            /// <summary>
            /// The only single colour affector here; the rest drive float values.
            /// </summary>
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedColor _fogColorAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _fogBlendAffector;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _normalMapBlend;
            public AtmosphericsCameraHeightAffector.CameraHeightAffectedValue _normalStrengthAffector;
            /// <summary>
            /// Both lists start empty rather than null for new instances, and Unity serialisation
            /// fills them from the asset when it loads.
            /// </summary>
            public System.Collections.Generic.List<AtmosphericsCameraHeightAffector.CameraHeightAffectedValue> _oceanMaterialAffectors = new System.Collections.Generic.List<AtmosphericsCameraHeightAffector.CameraHeightAffectedValue>();
            public System.Collections.Generic.List<AtmosphericsCameraHeightAffector.CameraHeightAffectedColor> _oceanMaterialColorers = new System.Collections.Generic.List<AtmosphericsCameraHeightAffector.CameraHeightAffectedColor>();
        }

        #endregion
    }
}
