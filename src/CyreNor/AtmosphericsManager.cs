/*
 * Holds the list of atmospheric presets and applies one at a time, picking a random preset at
 * Start. Applying a preset hands its height-affector data to the camera height affector and
 * replaces Enviro's modules with copies of the preset's modules. It then sets the post-processing
 * color grading and the horizon blender settings, records the preset as active, and raises
 * OnPresetLoaded. Scenario loading looks presets up by display name or asset name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Enviro;
using UnityEngine;

namespace CyreNor
{
    public class AtmosphericsManager : PersistentSingleton<AtmosphericsManager>
    {
        /// <summary>
        /// Raised at the end of ApplyPreset, when ActivePreset already returns the new preset.
        /// </summary>
        public static Action<AtmosphericPreset> OnPresetLoaded;
        
        [SerializeField] private AtmosphericsCameraHeightAffector _heightAffector;
        [SerializeField] private List<AtmosphericPreset> _presets;
        
        private AtmosphericPreset _activePreset;
        
        public AtmosphericsCameraHeightAffector AtmosphericsCameraHeightAffector => _heightAffector;
        public List<AtmosphericPreset> Presets => _presets;
        public AtmosphericPreset ActivePreset => _activePreset;
        public string ActivePresetName => _activePreset != null ? _activePreset.PresetName : "";
        
        protected override void Awake()
        {
            base.Awake();
        }

        private void Start()
        {
            // Random.Range with int arguments excludes the maximum, so any index from 0 to Count -
            // 1 can be picked. The list must hold at least one preset.
            ApplyPreset(_presets[UnityEngine.Random.Range(0, _presets.Count)]);
        }

        public void ApplyPreset(AtmosphericPreset preset)
        {
            // This runs first, so the height affector restores its captured originals into the
            // Enviro modules still in place, before they are replaced below.
            _heightAffector.ApplyData(preset.HeightAffectorData);
            // Instantiate copies each module, so runtime changes, including the height affector's
            // per-frame writes, go to the copies and leave the preset's own modules unchanged.
            EnviroManager.instance.Time = Instantiate(preset.Time);
            EnviroManager.instance.VolumetricClouds = Instantiate(preset.VolumetricClouds);
            EnviroManager.instance.FlatClouds = Instantiate(preset.FlatClouds);
            EnviroManager.instance.Fog = Instantiate(preset.Fog);
            EnviroManager.instance.Lighting = Instantiate(preset.Lighting);
            EnviroManager.instance.Sky = Instantiate(preset.Sky);
            EnviroManager.instance.Reflections = Instantiate(preset.Reflections);
            
            
            EnviroManager.instance.Time.LoadModuleValues();
            EnviroManager.instance.VolumetricClouds.LoadModuleValues();
            EnviroManager.instance.FlatClouds.LoadModuleValues();
            EnviroManager.instance.Fog.LoadModuleValues();
            EnviroManager.instance.Lighting.LoadModuleValues();
            EnviroManager.instance.Sky.LoadModuleValues();
            EnviroManager.instance.Reflections.LoadModuleValues();
            
            // Each copy's active flag is set from the preset's own module after its values are
            // loaded.
            EnviroManager.instance.Time.active = preset.Time.active;
            EnviroManager.instance.VolumetricClouds.active = preset.VolumetricClouds.active;
            EnviroManager.instance.FlatClouds.active = preset.FlatClouds.active;
            EnviroManager.instance.Fog.active = preset.Fog.active;
            EnviroManager.instance.Lighting.active = preset.Lighting.active;
            EnviroManager.instance.Sky.active = preset.Sky.active;
            EnviroManager.instance.Reflections.active = preset.Reflections.active;

            // Because of the coroutine's one-frame wait, the probe renders after this method has
            // finished and the new modules are in place.
            StartCoroutine(WaitAndRenderReflectionProbe());
            
            //Override post processing profile
            UnityEngine.PostProcessing.PostProcessingBehaviour pppb = Application.isPlaying ? ScrambleEngineManager.ScrambleCam_Game.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>() : FindObjectOfType<UnityEngine.PostProcessing.PostProcessingBehaviour>();
            // In play mode the component comes from the game camera, otherwise it is the first one
            // found in the scene; either way one must be found here.
            pppb.profile.colorGrading = preset.ColorGradeSettings;

            // The horizon blender is optional; without one in the scene, its settings are not
            // applied.
            HorizonBlender blender = FindObjectOfType<HorizonBlender>();
            if (blender != null)
            {
                blender.ActiveSettings = preset.HorizonBlenderSettings;
            }

            _activePreset = preset;
            OnPresetLoaded?.Invoke(_activePreset);
        }

        IEnumerator WaitAndRenderReflectionProbe()
        {
            yield return null; //it needs one frame to load settings despite having it in the function call
            EnviroManager.instance.Reflections.RenderGlobalReflectionProbe(true, false);
        }

        /// <summary>
        /// Matches the scenario's name against each preset's PresetName or asset name and applies
        /// only the first match. A missing or null name is logged, and the current preset stays.
        /// </summary>
        public void LoadAtmosphereFromScenarioDefinition(ScenarioDefinition scenarioDefinition)
        {
            bool found = false;
            foreach (AtmosphericPreset preset in _presets)
            {
                if (preset.PresetName == scenarioDefinition.AtmosphericsPresetName || preset.name == scenarioDefinition.AtmosphericsPresetName)
                {
                    ApplyPreset(preset);
                    found = true;
                    
                    break;
                }
            }

            if (!found)
            {
                Debug.Log(scenarioDefinition.AtmosphericsPresetName != null
                    ? "AtmosphericsManager :: Could not find preset: " + scenarioDefinition.AtmosphericsPresetName
                    : "AtmosphericsManager :: Null preset identifier");
            }
        }

        /// <summary>
        /// Matches the asset name only, not PresetName, and returns null when no preset matches.
        /// </summary>
        public AtmosphericPreset PresetFromName(string name)
        {
            foreach (AtmosphericPreset preset in _presets)
            {
                if (preset.name == name)
                {
                    return preset;
                }
            }

            return null;
        }
    }
}
