/*
 * Wraps a UI Slider whose value is always clamped to its current range. SetLimit narrows that
 * range to a window around a previous input and resizes the slider's rect to match, so Awake must
 * have cached that rect first. SetAPValue places a marker along the range, and SetSkill widens a
 * rect with skill.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrottleYawSlider : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private RectTransform staminaRect;
    [SerializeField] private RectTransform skillRect;
    [SerializeField] private float sliderMax;
    [SerializeField] private float sliderMin;
    [SerializeField] private RectTransform handleSizeArea;

    private RectTransform sliderRectTransform;
    public RectTransform AP_TargetMarker;
    public bool SlideAlongYaxis = false;
    public float MarkerSlideDistance;

    private void Awake()
    {
        sliderRectTransform = slider.GetComponent<RectTransform>();
    }

    public void AdjustValue(float amount)
    {
        var newValue = slider.value + amount;

        slider.value = Mathf.Clamp(newValue, slider.minValue, slider.maxValue);
    }

    public void SetValue(float value)
    {
        slider.value = Mathf.Clamp(value, slider.minValue, slider.maxValue);
    }

    public void DisableSlider()
    {
        slider.enabled = false;
    }
    public void EnableSlider()
    {
        slider.enabled = true;
    }
    public float GetValue()
    {
        return slider.value;
    }

    public void SetAPValue(float value)
    {
        // Normalises against the slider's current range, so after SetLimit the marker spans only
        // that window; InverseLerp clamps the result to 0–1.
        float normalization = Mathf.InverseLerp(slider.minValue, slider.maxValue, value);
        float xPos = 0f;
        float yPos = 0f;
        if (SlideAlongYaxis)
        {
            yPos = Mathf.Lerp(-MarkerSlideDistance, MarkerSlideDistance, normalization);
        }
        else
        {
            xPos = Mathf.Lerp(-MarkerSlideDistance, MarkerSlideDistance, normalization);
        }
        AP_TargetMarker.localPosition = new Vector3(xPos, yPos, 0f);
    }

    public void SetLimit(float previous, float limit, float maxInput, float minInput)
    {
        // With inputs 0–100, previous 50 and limit 0.2, the window is 0.3–0.7, giving a slider
        // range of 30–70 on anchors 0.3–0.7.
        float normalisedPrevious = Mathf.InverseLerp(minInput, maxInput, previous);
        float min = Mathf.Max(normalisedPrevious - limit, 0f);
        float max = Mathf.Min(normalisedPrevious + limit, 1f);
        // The right padding of 10 is dropped when the window ends at or below 0.1, and the left
        // padding when it starts at or above 0.9.
        handleSizeArea.offsetMax = new Vector2(max <= 0.1f ? 0 : 10, 0);
        handleSizeArea.offsetMin = new Vector2(min >= 0.9f ? 0 : -10, 0);
        sliderRectTransform.anchorMin = new Vector2(min, 0);
        sliderRectTransform.anchorMax = new Vector2(max, 1);
        slider.minValue = Mathf.Lerp(minInput, maxInput, min);
        slider.maxValue = Mathf.Lerp(minInput, maxInput, max);
    }

    public void ForceLimits(float minLimit, float maxLimit)
    {
        slider.minValue = minLimit;
        slider.maxValue = maxLimit;
    }

    public void SetSkill(float skillLevel)
    {
        // Skill 0 collapses the rect to the centre line, 0.5 gives 0.25–0.75 and 1 fills it.
        skillRect.anchorMin = new Vector2(Mathf.Lerp(0.5f, 0f, skillLevel), 0f);
        skillRect.anchorMax = new Vector2(Mathf.Lerp(0.5f, 1f, skillLevel), 1f);
    }
}
