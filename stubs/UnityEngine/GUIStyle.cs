// Stand-in for UnityEngine.GUIStyle: font size and state colours of an IMGUI style (nothing is drawn).
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            wordWrap = other.wordWrap;
            richText = other.richText;
        }

        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
    }
}
