// Stand-in for UnityEngine.GL: low-level drawing, does nothing here.
namespace UnityEngine
{
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Flush() { }
    }
}
