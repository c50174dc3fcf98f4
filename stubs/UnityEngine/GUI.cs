// Stand-in for UnityEngine.GUI: immediate-mode GUI with no screen; windows run their draw function, controls draw nothing.
namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) => false;
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }

        /// <summary>Runs the window's draw function once and returns the rect unchanged (nothing is dragged).</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            func?.Invoke(id);
            return clientRect;
        }
    }
}
