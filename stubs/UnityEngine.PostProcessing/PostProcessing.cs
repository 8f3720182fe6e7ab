// Stand-in for Unity's legacy Post Processing Stack (UnityEngine.PostProcessing): the behaviour, its profile and the
// colour-grading and vignette models, holding what is set; no image effect runs.
using System;

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public VignetteModel vignette = new VignetteModel();
    }

    [Serializable]
    public class ColorGradingModel
    {
        [Serializable]
        public struct BasicSettings
        {
            public float saturation;
        }

        [Serializable]
        public struct Settings
        {
            public BasicSettings basic;
        }

        public Settings settings = new Settings { basic = new BasicSettings { saturation = 1f } };
    }

    [Serializable]
    public class VignetteModel
    {
        [Serializable]
        public struct Settings
        {
            public float opacity;
        }

        public Settings settings = new Settings { opacity = 1f };
    }
}
