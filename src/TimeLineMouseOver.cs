/*
 * Uses DOTween to fade the CanvasGroup on Panel to alpha 1 over 0.3 seconds when the pointer
 * enters, and to 0 when it leaves. This happens only while allowFade is set. allowFade is
 * recomputed on each UIMasterUpdate event as the opposite of the UI master's CheckAllowScreenUI,
 * so hovering does nothing while screen UI is allowed. It starts false, so nothing fades before
 * the first event.
 */
using CyreNor.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class TimeLineMouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image Panel;
    private bool allowFade;

    void Start()
    {
        EventAggregator.Listen(this, EventDef.UIMasterUpdate, CheckUIMaster);
    }

    private void CheckUIMaster()
    {
        if (CyreNor.UIMaster.Instance().CheckAllowScreenUI())
        {
            allowFade = false;
            return;
        }
        else
        {
            allowFade = true;
        };
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (allowFade == false)
        {
            return;
        }

        // Panel must carry a CanvasGroup; its alpha is what the tween drives.
        CanvasGroup imgAlpha = Panel.GetComponent<CanvasGroup>();
        DOTween.To(() => imgAlpha.alpha, x => imgAlpha.alpha = x, 1, 0.3f);

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (allowFade == false)
        {
            return;
        }

        CanvasGroup imgAlpha = Panel.GetComponent<CanvasGroup>();
        DOTween.To(() => imgAlpha.alpha, x => imgAlpha.alpha = x, 0, 0.3f);
    }
}
