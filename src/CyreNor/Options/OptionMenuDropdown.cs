/*
 * Lets a focused dropdown be stepped with the horizontal axis: each step only previews the index
 * without notifying listeners, and the next button press commits it by invoking onValueChanged,
 * provided it differs from the index held when focus began.
 */
using DarkTonic.MasterAudio;
using Rewired.UI.ControlMapper;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyreNor.Options
{
    public class OptionMenuDropdown : FocusableOptionMenuEntry
    {
        [SerializeField] protected TMP_Dropdown _dropdown;
        [SerializeField] protected TextMeshProUGUI _dropdownCurrentValueText;

        protected int _indexOnFocus;
        protected int _keyToggledIndex;

        public override void HandleButtonPress()
        {
            // Checked before base.HandleButtonPress, which clears _hasFocus; an unchanged index
            // skips the invoke so nothing is re-applied.
            if (_hasFocus && UIFocusManager.IsNotUsingMouse() && _indexOnFocus != _keyToggledIndex)
            {
                _dropdown.onValueChanged.Invoke(_dropdown.value);
            }


            base.HandleButtonPress();
        }

        protected override void GainFocus()
        {
            _indexOnFocus = _dropdown.value;
            _keyToggledIndex = _indexOnFocus;

            base.GainFocus();
        }

        protected override void HandleAxisPositive()
        {
            if (_hasFocus)
            {
                _keyToggledIndex++;

                // Wraps around: with 3 options, stepping up from index 2 gives 3, which becomes 0;
                // stepping down from 0 gives -1, which becomes 2.
                if (_keyToggledIndex >= _dropdown.options.Count)
                {
                    _keyToggledIndex = 0;
                }

                _dropdown.SetValueWithoutNotify(_keyToggledIndex);
            }

            base.HandleAxisPositive();
        }

        protected override void HandleAxisNegative()
        {
            if (_hasFocus)
            {
                _keyToggledIndex--;

                if (_keyToggledIndex < 0)
                {
                    _keyToggledIndex = _dropdown.options.Count - 1;
                }

                _dropdown.SetValueWithoutNotify(_keyToggledIndex);
            }

            base.HandleAxisNegative();
        }
    }
}
