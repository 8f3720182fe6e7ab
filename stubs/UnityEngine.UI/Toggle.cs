// Stand-in for Unity's UnityEngine.UI.Toggle (uGUI): isOn with onValueChanged; a click flips it while active and
// interactable; draws nothing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            // Unlike Unity, no toggle group is consulted, so nothing switches sibling toggles off
            // or keeps one on.
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if ((eventData == null || eventData.button == PointerEventData.InputButton.Left) && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }
}
