/*
 * An on/off option: Init shows the starting state without a callback, and each press flips the
 * Toggle silently, then reports the new state to the stored callback if one is set.
 */
using DarkTonic.MasterAudio;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor.Options
{
    public class OptionMenuToggle : OptionMenuEntry
    {
        [SerializeField] private Toggle _toggle;

        private Action<bool> _onValueChanged;

        public void Init(bool isOn, Action<bool> onValueChanged)
        {
            _onValueChanged = onValueChanged;
            _toggle.SetIsOnWithoutNotify(isOn);
        }

        public override void HandleButtonPress()
        {
            base.HandleButtonPress();

            _toggle.SetIsOnWithoutNotify(!_toggle.isOn);

            if(_onValueChanged != null)
            {
                _onValueChanged(_toggle.isOn);
            }
        }
    }
}
