// Stand-in for Unity's UnityEngine.UI.InputField (uGUI): holds text and onEndEdit; no typing is read.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected string m_Text = string.Empty;

        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public void SetTextWithoutNotify(string input)
        {
            text = input;
        }
    }
}
