// Stand-in for UnityEngine.GUIStyleState: the text colour of one IMGUI style state.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        public Texture2D background { get; set; }
    }
}
