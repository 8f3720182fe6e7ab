// Stand-in for Unity's UnityEngine.UI.Dropdown (uGUI): options and a value clamped to them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
        }

        [SerializeField]
        private int m_Value;

        public List<OptionData> options = new List<OptionData>();

        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count > 0)
                {
                    m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                }
            }
        }
    }
}
