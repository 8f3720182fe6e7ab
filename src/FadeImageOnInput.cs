/*
 * Fades a set of UI images toward one colour and hides companion objects, or tweens the images
 * back to their recorded colours and shows the objects again. Start collects every Image under the
 * listed objects, records their colours in matching order and begins faded. Update compares the
 * requested fade state with the current one and calls RenderMe when they differ, and a UI-master
 * update can ask LateUpdate to re-apply the current state. Restoring only happens while the UI
 * master allows screen UI.
 */
using DG.Tweening;
using CyreNor.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeImageOnInput : MonoBehaviour
{
    /// <summary>
    /// When true, Update resets the fade command to false every frame, so SetFadeCommand has no
    /// lasting effect.
    /// </summary>
    [SerializeField] bool _showMeViaInputAction = true;

    public Color colorToFadeTo;
    public GameObject[] thingsToToggle;
    public GameObject[] gameObjectsWithImagesToFade;
    List<Color> _originalImageColors;
    List<Image> _imagesToFade;
    List<Color> _originalShapesColors;

    bool _fadeCommand;
    bool _isFaded;
    protected bool _tryRenderThisFrame;

    void Start()
    {
        _imagesToFade = new List<Image>();
        _originalImageColors = new List<Color>();
        _originalShapesColors = new List<Color>();

        EventAggregator.Listen(this, EventDef.UIMasterUpdate, CheckUIMaster);

        foreach (GameObject g in gameObjectsWithImagesToFade)
            foreach (var img in g.GetComponentsInChildren<Image>())
                _imagesToFade.Add(img);

        // Colours are stored by index, so _originalImageColors[i] belongs to _imagesToFade[i].
        foreach (Image img in _imagesToFade)
            _originalImageColors.Add(img.color);

        // Starting faded leaves _isFaded true, so the first Update with a false command restores
        // the images once screen UI is allowed.
        FadeImages();
    }

    private void CheckUIMaster()
    {
        // If screen UI is disallowed the toggled objects are hidden at once; otherwise rendering
        // is left to LateUpdate.
        if (CyreNor.UIMaster.Instance().CheckAllowScreenUI())
        {
            _tryRenderThisFrame = true;
            return;
        }
        else
            ToggleThings(false);
    }

    void Update()
    {
        if (_showMeViaInputAction)
        {
            _fadeCommand = false;
        }

        if (_fadeCommand != _isFaded)
            RenderMe(_fadeCommand);
    }

    void LateUpdate()
    {
        if (_tryRenderThisFrame)
            RenderMe(_isFaded);
    }

    void RenderMe(bool fadeMe)
    {
        if (fadeMe)
        {
            FadeImages();
            ToggleThings(false);
        }
        else
        {
            // Without this check, un-fading would show the objects while the UI master is hiding
            // screen UI.
            if (CyreNor.UIMaster.Instance().CheckAllowScreenUI())
            {
                RestoreImages();
                ToggleThings(true);
            }
        }

    }

    void ToggleThings(bool state)
    {
        for (int i = 0; i < thingsToToggle.Length; i++)
        {
            thingsToToggle[i].SetActive(state);
        }
    }

    void RestoreImages()
    {
        for (int i = 0; i < _imagesToFade.Count; i++)
        {
            Image img = _imagesToFade[i];
            // Each tween runs 0.2 seconds from the current colour; img is declared inside the
            // loop, so each lambda keeps its own image.
            DOTween.To(() => img.color, x => img.color = x, _originalImageColors[i], .2f);
            img.material.SetInt("_FadeOut", 0);
        }

        _isFaded = false;
    }

    void FadeImages()
    {
        for (int i = 0; i < _imagesToFade.Count; i++)
        {
            Image img = _imagesToFade[i];
            DOTween.To(() => img.color, x => img.color = x, colorToFadeTo, .2f);
            img.material.SetInt("_FadeOut", 1);
        }

        _isFaded = true;
    }

    public void SetFadeCommand(bool fadeCommand)
    {
        _fadeCommand = fadeCommand;
    }
}
