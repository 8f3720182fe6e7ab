/*
 * Fades a canvas group's alpha from its current value to a set start or end value over a fixed
 * duration.
 */
using DG.Tweening;
using UnityEngine;

public class SimpleCanvasGroupDOTweener : MonoBehaviour
{
    public CanvasGroup canvasToFade;
    public float startAlpha;
    public float endAlpha;
    public float duration;

    public void FadeToEnd()
    {
        Fade(endAlpha);
    }

    public void FadeToStart()
    {
        Fade(startAlpha);
    }

    void Fade(float value)
    {
        DOTween.To(() => canvasToFade.alpha, x => canvasToFade.alpha = x, value, duration);
    }
}
