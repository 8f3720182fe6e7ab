/*
 * Sets an input panel's CanvasGroup alpha to 0 while control surfaces are being modified, and to 1
 * otherwise, but only if UIMaster allows screen UI. The panel starts hidden. A UIMasterUpdate that
 * disallows screen UI hides it at once.
 */
using CyreNor;
using CyreNor.Events;
using UnityEngine;

public class FadeCanvasGroupAlphaOnInput : MonoBehaviour
{
    public CanvasGroup inputPanelCanvasGroup;

    private bool _isFaded = false;
    protected bool _tryRenderThisFrame = false;

    private void Start()
    {
        EventAggregator.Listen(this, EventDef.UIMasterUpdate, CheckUIMaster);

        FadeOut();
    }

    private void CheckUIMaster()
    {
        if(!UIMaster.Instance().CheckAllowScreenUI())
        {
            _tryRenderThisFrame = true;
            FadeOut();
        }
    }

    void Update ()
    {
        bool controlSurfacesModifying = ScrambleEngineManager.GetInputBlockers().ControlSurfacesModifying;
        // Acts only when the wanted state differs from the current one; a show that UIMaster
        // refuses leaves _isFaded true, so it is retried every frame.
        if(controlSurfacesModifying != _isFaded)
        {
            RenderMe(controlSurfacesModifying);
        }
    }

    void LateUpdate()
    {
        if(_tryRenderThisFrame)
        {
            RenderMe(_isFaded);
        }
    }

    private void RenderMe(bool fadeMe)
    {
        if (fadeMe)
        {
            FadeOut();
        }
        else if (UIMaster.Instance().CheckAllowScreenUI())
        {
            FadeIn();
        }
    }

    private void FadeIn()
    {
        inputPanelCanvasGroup.alpha = 1;
        _isFaded = false;
    }

    private void FadeOut()
    {
        inputPanelCanvasGroup.alpha = 0; 
        _isFaded = true;
    }
}
