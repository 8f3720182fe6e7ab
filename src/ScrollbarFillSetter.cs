/*
 * Keeps a scrollbar's handle size at zero and mirrors its value into two filled images. A value v
 * fills the bottom image to v and the top to 1 - v; for example, 0.25 gives top 0.75 and bottom
 * 0.25. Enabling resets the value to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarFillSetter : MonoBehaviour
{
    [SerializeField]
    private Image topFillImage;

    [SerializeField]
    private Image bottomFillImage;

    private Scrollbar scrollbarComponent;

    private void Awake()
    {
        scrollbarComponent = GetComponent<Scrollbar>();
        // Registered in Awake, which runs before OnEnable, so the listener exists before the value
        // is reset there.
        scrollbarComponent.onValueChanged.AddListener(UpdateFillImages);
    }

    private void OnEnable()
    {
        scrollbarComponent.value = 1.0f;
        scrollbarComponent.size = 0.0f;
    }

    private void LateUpdate()
    {
        if (scrollbarComponent.size != 0.0f)
        {
            // Force size to 0 otherwise the scrollbar will act janky
            scrollbarComponent.size = 0.0f;
        }
    }

    private void UpdateFillImages(float scrollbarValue)
    {
        topFillImage.fillAmount = 1.0f - scrollbarValue;
        bottomFillImage.fillAmount = scrollbarValue;
    }

}
