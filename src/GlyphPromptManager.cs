/*
 * Controls the on-screen input prompt groups. It re-skins every group for the active controller
 * type and lets a button toggle the base prompts. It shows or hides panels by airspace mode and
 * swaps the base prompts for a modifier group while a modifier button is held. Everything is
 * forced invisible while the UI master disallows screen UI. Visibility is changed through
 * CanvasGroup alpha tweens, except for the instant zeroing when UI is disallowed and the SetActive
 * calls for mode panels.
 */
using UnityEngine;
using CyreNor.Events;
using Rewired;
using DG.Tweening;

public class GlyphPromptManager : MonoBehaviour
{
    /// <summary>
    /// Starts as Joystick, so the groups are only re-skinned once the input reports a different
    /// controller type.
    /// </summary>
    ControllerType _currentController = ControllerType.Joystick;

    private bool _allowUI;

    bool allowPrompts;
    bool showBasePrompts;
    bool showTooltipPrompt;

    public CyreNor.ScrambleCam scramCam;

    public GameObject PAD_ControlPanelToDisableInReview;
    public GameObject PAD_TimelinePanelToEnableInReview;
    public GameObject KBM_ControlPanelToDisableInReview;
    public GameObject KBM_TimelinePanelToEnableInReview;
    public CanvasGroup _BasePromptsGroup;
    public CanvasGroup _FreeCamBasePromptsGroup;
    public CanvasGroup _ControlSurfaceModifierGroup;
    public CanvasGroup _UIRoseModifierGroup;
    public CanvasGroup _TargetSelectionModifierGroup;
    public CanvasGroup _AircraftSelectionModifierGroup;
    public CanvasGroup _TimelineModifierGroup;
    public CanvasGroup _TooltipPromptGroup;

    public bool _DisableForBuild;

    private void Start()
    {
        // Player builds destroy the manager before it subscribes to UI-master updates.
        if (_DisableForBuild && !Application.isEditor)
        {
            Destroy(gameObject);
            return;
        }

        EventAggregator.Listen(this, EventDef.UIMasterUpdate, CheckUIMaster);
    }

    private void CheckUIMaster()
    {
        if (CyreNor.UIMaster.Instance().CheckAllowScreenUI()) _allowUI = true;
        else _allowUI = false;
    }

    void Update()
    {
        // A controller change also raises showTooltipPrompt, so the tooltip fades in below.
        if (BrInput._currentControllerType != _currentController)
        {
            UpdatePromptsWithNewControllerType();
        }

        if (BrInput.Player.GetButtonDown((int)CyreNor.InputConsts.Actions.IncreaseZoom)) // display/hide prompts
        {
            // Refreshes _allowUI before the toggle, so the early return below uses the current
            // UI-master state.
            CheckUIMaster();
            allowPrompts = !allowPrompts;
            showBasePrompts = allowPrompts;
        }

        #region Check if All Off
        // Alphas are set directly instead of tweened, and the return skips the mode panels and
        // modifiers. Prompts stay off until the toggle button is pressed again.
        if (!_allowUI)
        {
            _BasePromptsGroup.alpha = 0;
            _FreeCamBasePromptsGroup.alpha = 0;
            _ControlSurfaceModifierGroup.alpha = 0;
            _UIRoseModifierGroup.alpha = 0;
            _TargetSelectionModifierGroup.alpha = 0;
            _AircraftSelectionModifierGroup.alpha = 0;
            _TimelineModifierGroup.alpha = 0;
            _TooltipPromptGroup.alpha = 0;

            showBasePrompts = false;
            allowPrompts = false;
            return;
        }
        #endregion

        #region Show the BasePrompts if appropriate
        if (showTooltipPrompt)
        {
            FadePrompt(_TooltipPromptGroup, 1);
        }
        else
        {
            FadePrompt(_TooltipPromptGroup, 0);
        }

        // Showing the base prompts clears the tooltip flag. Because the tooltip is handled above,
        // its fade-out starts on the next frame.
        if (showBasePrompts)
        {
            showTooltipPrompt = false;

            // A new fade-in starts only while the group is not yet fully opaque.
            if (_BasePromptsGroup.alpha < 1)
            {
                   FadePrompt(_BasePromptsGroup, 1);
            }

            FadePrompt(_FreeCamBasePromptsGroup, 0);
        }
        else
        {
            FadePrompt(_BasePromptsGroup, 0);
            FadePrompt(_FreeCamBasePromptsGroup, 0);
        }

        // Only the panels for the current controller scheme are switched; the other scheme's
        // panels keep their state.
        switch (CyreNor.Airspace.GetMode())
        {
            // Observe hides both the timeline and control panels and leaves the modifier groups as
            // they were.
            case CyreNor.AirspaceMode.Observe:
                if (_currentController == ControllerType.Joystick)
                {
                    PAD_TimelinePanelToEnableInReview.SetActive(false);
                    PAD_ControlPanelToDisableInReview.SetActive(false);
                }
                else
                {
                    KBM_TimelinePanelToEnableInReview.SetActive(false);
                    KBM_ControlPanelToDisableInReview.SetActive(false);
                }

                
                break;
            // Review shows the timeline panel and timeline modifiers in place of the control panel
            // and control-surface modifiers; Preview does the reverse.
            case CyreNor.AirspaceMode.Review:
                if (_currentController == ControllerType.Joystick)
                {
                    PAD_TimelinePanelToEnableInReview.SetActive(true);
                    PAD_ControlPanelToDisableInReview.SetActive(false);
                
                }
                else
                {
                    KBM_TimelinePanelToEnableInReview.SetActive(true);
                    KBM_ControlPanelToDisableInReview.SetActive(false);
                }

                _ControlSurfaceModifierGroup.gameObject.SetActive(false);
                _TimelineModifierGroup.gameObject.SetActive(true);
                break;
            case CyreNor.AirspaceMode.Preview:
                if (_currentController == ControllerType.Joystick)
                {
                    PAD_TimelinePanelToEnableInReview.SetActive(false);
                    PAD_ControlPanelToDisableInReview.SetActive(true);
                }
                else
                {
                    KBM_TimelinePanelToEnableInReview.SetActive(false);
                    KBM_ControlPanelToDisableInReview.SetActive(true);
                }

                _ControlSurfaceModifierGroup.gameObject.SetActive(true);
                _TimelineModifierGroup.gameObject.SetActive(false);
                break;
        }

        // Modifier buttons are only read while prompts are toggled on.
        if (!allowPrompts) { return; }
        #endregion

        #region Modifiers

        // Pressing a modifier hides the base prompts and fades in its group. Releasing it brings
        // the base prompts back.
        if (BrInput.Player.GetButtonDown((int)CyreNor.InputConsts.Actions.UIRoseModifier)) // UI Rose Modifier
        {
            showBasePrompts = false;
            FadePrompt(_UIRoseModifierGroup, 1);
        }
        else if (BrInput.Player.GetButtonUp((int)CyreNor.InputConsts.Actions.UIRoseModifier))
        {
            showBasePrompts = true;
            FadePrompt(_UIRoseModifierGroup, 0);
        }

        if (BrInput.Player.GetButtonDown((int)CyreNor.InputConsts.Actions.TargetSwitchModifier)) // Target Selection Modifier
        {
            showBasePrompts = false;
            FadePrompt(_TargetSelectionModifierGroup, 1);
        }
        else if (BrInput.Player.GetButtonUp((int)CyreNor.InputConsts.Actions.TargetSwitchModifier))
        {
            showBasePrompts = true;
            FadePrompt(_TargetSelectionModifierGroup, 0);
        }

        if (BrInput.Player.GetButtonDown((int)CyreNor.InputConsts.Actions.ChangeAircraftModifier)) // Aircraft Selection Modifier
        {
            showBasePrompts = false;
            FadePrompt(_AircraftSelectionModifierGroup, 1);
        }
        else if (BrInput.Player.GetButtonUp((int)CyreNor.InputConsts.Actions.ChangeAircraftModifier))
        {
            showBasePrompts = true;
            FadePrompt(_AircraftSelectionModifierGroup, 0);
        }
        #endregion
    }

    private void UpdatePromptsWithNewControllerType()
    {
        _currentController = BrInput._currentControllerType;
        showTooltipPrompt = true;
        // Every group is expected to carry a GlyphGroup component.
        if (_currentController == ControllerType.Joystick)
        {
            _BasePromptsGroup.GetComponent<GlyphGroup>().UpdateElements(true);
            _FreeCamBasePromptsGroup.GetComponent<GlyphGroup>().UpdateElements(true);
            _ControlSurfaceModifierGroup.GetComponent<GlyphGroup>().UpdateElements(true);
            _UIRoseModifierGroup.GetComponent<GlyphGroup>().UpdateElements(true);
            _TargetSelectionModifierGroup.GetComponent<GlyphGroup>().UpdateElements(true);
            _AircraftSelectionModifierGroup.GetComponent<GlyphGroup>().UpdateElements(true);
            _TimelineModifierGroup.GetComponent<GlyphGroup>().UpdateElements(true);
            _TooltipPromptGroup.GetComponent<GlyphGroup>().UpdateElements(true);
        }
        else
        {
            _BasePromptsGroup.GetComponent<GlyphGroup>().UpdateElements(false);
            _FreeCamBasePromptsGroup.GetComponent<GlyphGroup>().UpdateElements(false);
            _ControlSurfaceModifierGroup.GetComponent<GlyphGroup>().UpdateElements(false);
            _UIRoseModifierGroup.GetComponent<GlyphGroup>().UpdateElements(false);
            _TargetSelectionModifierGroup.GetComponent<GlyphGroup>().UpdateElements(false);
            _AircraftSelectionModifierGroup.GetComponent<GlyphGroup>().UpdateElements(false);
            _TimelineModifierGroup.GetComponent<GlyphGroup>().UpdateElements(false);
            _TooltipPromptGroup.GetComponent<GlyphGroup>().UpdateElements(false);
        }
    }

    private void FadePrompt(CanvasGroup group, int fadeTo)
    {
        // Tweens alpha from its current value to fadeTo (0 or 1) over 0.3 seconds.
        DOTween.To(() => group.alpha, x => group.alpha = x, fadeTo, .3f);
    }
}
