// Stand-in for TextMesh Pro's TMP_Text: holds the text and its style values; nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get; set; } = 99999;
        /// <summary>
        /// The preferred size is a fixed estimate in this stub: 10 characters at size 36 give a
        /// width of 180 and a height of 36, with no glyph or line measuring as in TextMesh Pro.
        /// </summary>
        public virtual float preferredWidth => m_text.Length * fontSize * 0.5f;
        public virtual float preferredHeight => fontSize;

        public void SetText(string sourceText) => text = sourceText;
        /// <summary>
        /// Nothing is regenerated in this stub.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public Vector4 margin { get; set; }
    }
}
