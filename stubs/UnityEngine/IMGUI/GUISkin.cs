// Stand-in for UnityEngine.GUISkin: the styles of the immediate-mode GUI as values.
namespace UnityEngine
{
    /// <summary>
    /// Unity's GUISkin also has a font and more styles.
    /// </summary>
    public sealed class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
    }
}
