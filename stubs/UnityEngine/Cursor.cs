// Stand-in for UnityEngine.Cursor: lock state and visibility as values.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
