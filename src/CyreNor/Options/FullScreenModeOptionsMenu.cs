/*
 * Fills a dropdown with every FullScreenMode value each time the menu is enabled and selects the
 * mode now in use. Choosing an entry applies and saves that mode through OptionsModel at once,
 * then opens the apply prompt; one prompt callback only restores UI selection, the other
 * reinstates the mode captured before the change and resets the dropdown without notifying.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyreNor.Options
{
    public class FullScreenModeOptionsMenu : OptionMenuDropdown
    {
        [SerializeField] OptionsMenuApplyVideo _applyPrompt;

        UnityAction<int> _onValueChanged;

        protected override void OnEnable()
        {
            base.OnEnable();

            if(_dropdown != null)
            {
                _dropdown.ClearOptions();

                var entries = new List<TMP_Dropdown.OptionData>();
                // Stays -1 if no listed mode equals Screen.fullScreenMode, in which case the
                // dropdown keeps whatever value it had.
                var resolutionEntryIndex = -1;

                var fsmValues = Enum.GetValues(typeof(FullScreenMode));
                for (int i = 0; i < fsmValues.Length; i++)
                {
                    var currentValue = fsmValues.GetValue(i);
                    entries.Add(new TMP_Dropdown.OptionData(currentValue.ToString()));

                    if (Screen.fullScreenMode == (FullScreenMode)currentValue)
                    {
                        resolutionEntryIndex = i;
                    }
                }

                _dropdown.AddOptions(entries);
                // The handler from the previous enable is removed before adding a new one, so
                // only one handler is registered at a time.
                if (_onValueChanged != null)
                {
                    _dropdown.onValueChanged.RemoveListener(_onValueChanged);
                }
                // The handler casts the chosen index straight to FullScreenMode, so entry i has to
                // be the i-th value from Enum.GetValues, which lists values in ascending order.
                _onValueChanged = (entry) =>
                {
                    // Captured before SetFullScreenMode changes the screen, so the revert callback
                    // has the earlier mode to return to.
                    var currentFSM = Screen.fullScreenMode;

                    OptionsModel.SetFullScreenMode((FullScreenMode)entry);

                    _applyPrompt.ShowApplyConfirmation(() =>
                    {
                        if(UIFocusManager.IsNotUsingMouse())
                        {
                            UIFocusManager.SetSelectedUIObject(gameObject);
                        }
                    }, () =>
                    {
                        OptionsModel.SetFullScreenMode(currentFSM);

                        _dropdown.SetValueWithoutNotify((int)currentFSM);
                        if (UIFocusManager.IsNotUsingMouse())
                        {
                            UIFocusManager.SetSelectedUIObject(gameObject);
                        }
                    }, 10f);
                };
                _dropdown.onValueChanged.AddListener(_onValueChanged);

                if (resolutionEntryIndex >= 0)
                {
                    _dropdown.SetValueWithoutNotify(resolutionEntryIndex);
                }
            }
        }
    }
}
