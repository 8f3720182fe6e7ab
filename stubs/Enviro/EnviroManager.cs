// Stand-in for the Enviro 3 sky asset's EnviroManager (with the game copy's SetCloudTime addition): holds
// the active modules and the cloud time it was last given; renders nothing.
using UnityEngine;

namespace Enviro
{
    public class EnviroManager : MonoBehaviour
    {
        public static EnviroManager instance { get; private set; }

        public EnviroTimeModule Time;
        public EnviroSkyModule Sky;
        public EnviroLightingModule Lighting;
        public EnviroFogModule Fog;
        public EnviroVolumetricCloudsModule VolumetricClouds;
        public EnviroFlatCloudsModule FlatClouds;
        public EnviroReflectionsModule Reflections;

        public float CloudTime { get; private set; }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void SetCloudTime(float time)
        {
            CloudTime = time;
        }
    }
}
