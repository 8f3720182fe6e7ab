/*
 * Keeps one persistent full-screen curtain that fades a CanvasGroup in on ShowCurtain events and
 * out on HideCurtain events. When the fade ends it calls the callback that came with the event. A
 * static flag destroys any later copy, so only the first instance listens. Each request stops the
 * running fade and continues from the current alpha, so a hide can reverse a half-finished show.
 */
using CyreNor.Events;
using System;
using System.Collections;
using UnityEngine;

public class CurtainManager : MonoBehaviour
{
    public float FadeTimeInSeconds = 2f;
    public CanvasGroup CanvasGroup;

    private static bool _created = false;
    private float _currentAlpha = 0;

    void Awake()
    {
        if (_created)
        {
            Destroy(gameObject);
            return;
        }

        _created = true;
        DontDestroyOnLoad(gameObject);

        EventAggregator.Listen<Action>(this, EventDef.ShowCurtain, ShowCurtain);
        EventAggregator.Listen<Action>(this, EventDef.HideCurtain, HideCurtain);

        _currentAlpha = 0f;
        CanvasGroup.alpha = _currentAlpha;
        CanvasGroup.gameObject.SetActive(false);
    }

    void ShowCurtain(Action callback)
    {
        StopAllCoroutines();
        StartCoroutine(FadeIn(callback));
    }

    void HideCurtain(Action callback)
    {
        StopAllCoroutines();
        StartCoroutine(FadeOut(callback));
    }

    IEnumerator FadeIn(Action callback)
    {
        CanvasGroup.gameObject.SetActive(true);

        while (_currentAlpha < 1f)
        {
            CanvasGroup.alpha = _currentAlpha;

            // Unscaled time keeps the fade moving while the game is paused; with FadeTimeInSeconds
            // 2 and a 0.02 s frame, alpha rises by 0.01 per frame.
            _currentAlpha += Time.unscaledDeltaTime / FadeTimeInSeconds;

            yield return null;
        }

        // The last step can pass 1, so alpha is pinned here before the callback runs.
        _currentAlpha = 1f;
        CanvasGroup.alpha = _currentAlpha;

        callback?.Invoke();
    }

    IEnumerator FadeOut(Action callback)
    {
        while (_currentAlpha > 0f)
        {
            CanvasGroup.alpha = _currentAlpha;

            _currentAlpha -= Time.unscaledDeltaTime / FadeTimeInSeconds;

            yield return null;
        }

        _currentAlpha = 0f;
        CanvasGroup.alpha = _currentAlpha;
        CanvasGroup.gameObject.SetActive(false);

        callback?.Invoke();
    }
}
