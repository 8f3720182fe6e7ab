/*
 * Fades the post-processing profile's colour grading saturation and vignette opacity toward faded
 * values while the history scrubber loops backwards in review mode, or while the override is set.
 * Otherwise it eases them back to the values captured from the profile. Refresh captures those
 * originals at Start and on each atmospheric preset load. Each frame compares the scrubber's frame
 * with the previous one to detect backwards scrubbing. On the first frame after looping stops, the
 * values are set straight back.
 */
using UnityEngine.PostProcessing;
using UnityEngine;
using CyreNor;

public class ScrubVignette : MonoBehaviour
{
    [SerializeField]
    private PostProcessingBehaviour _postProcessingBehaviour;

    [SerializeField]
    public bool _allowScrubFade = true;

    [SerializeField]
    private float _fadedVignetteOpacity = 1.0f;

    [SerializeField]
    private float _fadedColorGradingSaturation = 0.25f;

    [SerializeField][Range(0.01f, 10.0f)]
    private float _fadeSpeed = 3.0f;

    /// <summary>
    /// These settings are struct copies of the profile's values; changes reach the profile only
    /// when assigned back.
    /// </summary>
    private ColorGradingModel.Settings _colorGradingSettings;
    private VignetteModel.Settings _vignetteSettings;

    private float _origVignetteOpacity;
    private float _origColorGradingSaturation;

    private int _currentFrame;
    private int _lastFrame;

    private bool _scrubbingBackwards;

    private bool _loopingLastFrame;

    private bool _triggerEffectOverride;
    /// <summary>
    /// Write-only; while true it forces the faded target even outside review looping.
    /// </summary>
    public bool TriggerEffectOverride { set => _triggerEffectOverride = value; }

    private void Awake()
    {
        AtmosphericsManager.OnPresetLoaded += Refresh;
    }

    void OnDestroy()
    {
        AtmosphericsManager.OnPresetLoaded -= Refresh;
    }
    
    void Start()
    {
        Refresh(null);
    }

    public void Refresh(AtmosphericPreset preset)
    {
        // Whatever the profile holds at this moment becomes the originals, including a partly
        // faded value if a preset loads mid-fade.
        _colorGradingSettings = _postProcessingBehaviour.profile.colorGrading.settings;
        _vignetteSettings = _postProcessingBehaviour.profile.vignette.settings;

        _origColorGradingSaturation = _colorGradingSettings.basic.saturation;
        _origVignetteOpacity = _vignetteSettings.opacity;
    }

    void Update()
    {
        if (!_allowScrubFade)
        {
            return;
        }

        // && binds tighter than ||, so this reads as (looping and in review) or override.
        if (HistoryScrubber.IsLooping && Airspace.GetMode() == AirspaceMode.Review || _triggerEffectOverride)
        {
            _currentFrame = HistoryScrubber.GetCurrentFrame();

            // For example, a previous frame of 40 and a current frame of 38 gives -2, which counts
            // as scrubbing backwards.
            if (_currentFrame - _lastFrame < 0)
            {
                _scrubbingBackwards = true;
            }
            else
                _scrubbingBackwards = false;

            // Frame 0 is excluded, so a loop wrapping from, say, frame 120 to 0 doesn't count as
            // backwards and eases toward the originals.
            if (_scrubbingBackwards && _currentFrame != 0 || _triggerEffectOverride)
            {
                // Lerp moves a fraction of the remaining gap each frame. A speed of 3 at 60 fps
                // gives 0.05, closing 5% per frame; Lerp clamps its fraction at 1.
                ChangePostProcessingValuesAtRuntime(_fadedColorGradingSaturation, _fadedVignetteOpacity, _fadeSpeed * Time.deltaTime);
            }
            else
            {
                ChangePostProcessingValuesAtRuntime(_origColorGradingSaturation, _origVignetteOpacity, _fadeSpeed * Time.deltaTime);
            }

            _lastFrame = _currentFrame;

            _loopingLastFrame = true;
        }
        else if (_loopingLastFrame)
        {
            _loopingLastFrame = false;
            // A fraction of 1 restores both originals exactly in one step.
            ChangePostProcessingValuesAtRuntime(_origColorGradingSaturation, _origVignetteOpacity, 1.0f);
        }
    }

    void ChangePostProcessingValuesAtRuntime(float saturation, float vignetteOpacity, float delta)
    {
        _colorGradingSettings.basic.saturation = Mathf.Lerp(_colorGradingSettings.basic.saturation, saturation, delta);
        _vignetteSettings.opacity = Mathf.Lerp(_vignetteSettings.opacity, vignetteOpacity, delta);

        // Assigning the structs back is what applies the new values to the profile.
        _postProcessingBehaviour.profile.colorGrading.settings = _colorGradingSettings;
        _postProcessingBehaviour.profile.vignette.settings = _vignetteSettings;
    }
}
