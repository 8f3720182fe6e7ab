// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro: hold the text and its style settings; nothing
// is drawn. The rendered size is an estimate: half an em per visible character of the longest line, one em per line.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public float renderedWidth => VisibleLines().Select(l => l.Length).DefaultIfEmpty(0).Max() * fontSize * 0.5f;
        public float renderedHeight => VisibleLines().Length * fontSize;

        private string[] VisibleLines()
        {
            string visible = Regex.Replace(m_text, "<[^>]*>", "");
            return visible.Length == 0 ? Array.Empty<string>() : visible.Split('\n');
        }

        public void ComputeMarginSize()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }
}
