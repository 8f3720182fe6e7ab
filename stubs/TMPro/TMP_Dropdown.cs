// Stand-in for TextMeshPro's TMP_Dropdown: options list and value (clamped to the options) with onValueChanged; a click
// or Show() marks it expanded, Hide() closes it; no caption or list is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private int m_Value;
        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        public DropdownEvent onValueChanged = new DropdownEvent();

        public bool IsExpanded { get; private set; }

        public List<OptionData> options => m_Options;

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int input, bool sendCallback)
        {
            int newValue = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Options.Count == 0 || m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>
        /// Empty in this stub, so the caption never shows the selected option; Unity's TMP_Dropdown
        /// copies that option's text and image into its caption here.
        /// </summary>
        public void RefreshShownValue()
        {
        }

        public void Show()
        {
            IsExpanded = IsActive() && IsInteractable();
        }

        public void Hide()
        {
            IsExpanded = false;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
        }

        public void AddOptions(List<string> options)
        {
            options.ForEach(s => m_Options.Add(new OptionData(s)));
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }
    }
}
