// Stand-in for TextMeshPro's TMP_InputField: holds text and focus (gained on select or click, lost on deselect or
// deactivation, which sends onEndEdit); no typing is read.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [UnityEngine.SerializeField]
        protected string m_Text = string.Empty;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            string v = value ?? string.Empty;
            if (v == m_Text)
            {
                return;
            }
            m_Text = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// clearSelection is ignored here, since no text selection is kept; Unity's field uses it
        /// to clear the selected text.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (isFocused)
            {
                isFocused = false;
                onEndEdit.Invoke(m_Text);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // Focus comes at once in this stub, here and on click; Unity's TMP_InputField only
            // activates on its next update after being selected.
            isFocused = IsActive() && IsInteractable();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData == null || eventData.button == PointerEventData.InputButton.Left)
            {
                isFocused = IsActive() && IsInteractable();
            }
        }
    }
}
