// Stand-in for UnityEngine.ScaleMode: how GUI.DrawTexture fits a texture (labels only).
namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }
}
