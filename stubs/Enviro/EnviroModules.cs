// Stand-in for the Enviro 3 sky asset's module assets (time, sky, lighting, fog, clouds, reflections):
// ScriptableObjects that hold the settings the game reads and writes; they render nothing.
using System;
using UnityEngine;

namespace Enviro
{
    /// <summary>
    /// Modules here only hold fields: LoadModuleValues and RenderGlobalReflectionProbe have empty
    /// bodies, unlike Enviro, where they load the module's preset values and render the global
    /// reflection probe.
    /// </summary>
    public class EnviroModule : ScriptableObject
    {
        public bool active = true;

        public virtual void LoadModuleValues()
        {
        }
    }

    public class EnviroTimeModule : EnviroModule
    {
        public int years = 1;
        public int months = 1;
        public int days = 1;
        public int hours;
        public int minutes;

        public string GetTimeString()
        {
            return hours.ToString("00") + ":" + minutes.ToString("00");
        }
    }

    public class EnviroSkyModule : EnviroModule
    {
    }

    public class EnviroLightingModule : EnviroModule
    {
    }

    public class EnviroVolumetricCloudsModule : EnviroModule
    {
    }

    public class EnviroFlatCloudsModule : EnviroModule
    {
    }

    [Serializable]
    public class EnviroFogSettings
    {
        public float fogDensity;
        public float fogHeightFalloff;
        public float fogHeight;
        public float fogDensity2;
        public float fogHeightFalloff2;
        public float fogHeight2;
        public float fogMaxOpacity = 1f;
        public Color fogColorMod = Color.white;
        public float fogColorBlend;
    }

    public class EnviroFogModule : EnviroModule
    {
        public EnviroFogSettings Settings = new EnviroFogSettings();
    }

    [Serializable]
    public class EnviroReflectionsSettings
    {
        public float globalReflectionsIntensity = 1f;
    }

    public class EnviroReflectionsModule : EnviroModule
    {
        public EnviroReflectionsSettings Settings = new EnviroReflectionsSettings();

        public void RenderGlobalReflectionProbe(bool forced, bool custom)
        {
        }
    }
}
