/*
 * Base for option rows: a Button whose selection states set the scale and background colour of one
 * child object and play UI sounds, and whose Update turns horizontal input into
 * HandleAxisPositive/HandleAxisNegative calls with auto-repeat. Subclasses override the axis and
 * button handlers; the base versions only play a click or write a log line. Every enabled entry
 * polls input in its own Update, so the handlers decide for themselves whether to act, for example
 * by checking focus.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyreNor.Options
{
    public class OptionMenuEntry : Button
    {
        [SerializeField] private GameObject _scalableBackgroud;
        [SerializeField] private Image _backgroundImage;

        private const float HIGHLIGHT_SCALE = 1.02f;
        private const float PRESSED_SCALE = 0.98f;
        /// <summary>
        /// Seconds between repeated axis steps while a direction is held.
        /// </summary>
        private const float AXIS_REPEAT = 0.1f;

        private float _repeatTimer;

        /// <summary>
        /// The selected colour is the normal colour with 0.1 added to each channel, a slightly
        /// lighter shade.
        /// </summary>
        private Color _backgroundNormalColor => new Color(0.247f, 0.2431f, 0.2352f);
        private Color _backgroundSelectedColor => new Color(0.347f, 0.3431f, 0.3352f);

        /// <summary>
        /// Falls back to the Image on _scalableBackgroud when none was assigned, and caches it in
        /// the field.
        /// </summary>
        private Image BackgroundImage
        {
            get
            {
                if(_backgroundImage == null)
                {
                    _backgroundImage = _scalableBackgroud.GetComponent<Image>();
                }

                return _backgroundImage;
            }
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    ApplyNormalGraphic(instant);
                    break;
                case SelectionState.Highlighted:
                    ApplyHighlightedGraphic(instant);
                    FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
                    break;
                case SelectionState.Pressed:
                    ApplyPressedGraphic(instant);
                    FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.ButtonClick);
                    break;
                case SelectionState.Selected:
                    ApplySelectedGraphic(instant);
                    FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.MouseOver);
                    break;
                case SelectionState.Disabled:
                    ApplyDisabledGraphic(instant);
                    break;
            }

            // The base call still runs Selectable's own configured transition after the custom
            // graphics are applied.
            base.DoStateTransition(state, instant);
        }

        #region Inputs

        protected virtual void Update()
        {
            // Input is polled only while playing, not in edit mode.
            if (Application.isPlaying)
            {
                // A fresh press steps immediately and arms the repeat delay; negative is checked
                // first, so it wins if both report a press in one frame.
                if (BrInput.Player.GetNegativeButtonDown(133))
                {
                    _repeatTimer = AXIS_REPEAT;
                    HandleAxisNegative();
                }
                else if (BrInput.Player.GetButtonDown(133))
                {
                    _repeatTimer = AXIS_REPEAT;
                    HandleAxisPositive();
                }
                else
                {
                    // Beyond ±0.7 the timer counts down by frame time and a step fires when it
                    // reaches zero; at 60 fps (about 0.0167 s a frame) a held direction steps
                    // roughly every seventh frame. Inside the dead zone the timer is zeroed, so
                    // the next push steps at once.
                    var h = BrInput.Player.GetAxis(133);
                    if (h >= 0.7f)
                    {
                        if (_repeatTimer <= 0f)
                        {
                            _repeatTimer = AXIS_REPEAT;
                            HandleAxisPositive();
                        }
                        else
                        {
                            _repeatTimer -= Time.deltaTime;
                        }
                    }
                    else if (h <= -0.7f)
                    {
                        if (_repeatTimer <= 0f)
                        {
                            _repeatTimer = AXIS_REPEAT;
                            HandleAxisNegative();
                        }
                        else
                        {
                            _repeatTimer -= Time.deltaTime;
                        }
                    }
                    else
                    {
                        _repeatTimer = 0f;
                    }
                }
            }
        }

        public virtual void HandleButtonPress()
        {
            Debug.Log("OptionMenuEntry :: " + gameObject.name + " handle button press.");
        }

        protected virtual void HandleAxisPositive()
        {
            FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.ButtonClick);
        }

        protected virtual void HandleAxisNegative()
        {
            FmodMasterController.PlayOneShotUISound(FmodMasterController.UISoundType.ButtonClick);
        }

        #endregion

        #region Graphics State

        /// <summary>
        /// Normal and Disabled share the unscaled normal look; Pressed shrinks to 0.98 with the
        /// normal colour, while Highlighted and Selected grow to 1.02 with the selected colour.
        /// </summary>
        protected virtual void ApplyNormalGraphic(bool instant)
        {
            _scalableBackgroud.transform.localScale = Vector3.one;
            BackgroundImage.color = _backgroundNormalColor;
        }
        protected virtual void ApplyHighlightedGraphic(bool instant)
        {
            _scalableBackgroud.transform.localScale = Vector3.one * HIGHLIGHT_SCALE;
            BackgroundImage.color = _backgroundSelectedColor;
        }
        protected virtual void ApplyPressedGraphic(bool instant)
        {
            _scalableBackgroud.transform.localScale = Vector3.one * PRESSED_SCALE;
            BackgroundImage.color = _backgroundNormalColor;
        }
        protected virtual void ApplySelectedGraphic(bool instant)
        {
            _scalableBackgroud.transform.localScale = Vector3.one * HIGHLIGHT_SCALE;
            BackgroundImage.color = _backgroundSelectedColor;
        }
        protected virtual void ApplyDisabledGraphic(bool instant)
        {
            _scalableBackgroud.transform.localScale = Vector3.one;
            BackgroundImage.color = _backgroundNormalColor;
        }

        #endregion

    }
}
