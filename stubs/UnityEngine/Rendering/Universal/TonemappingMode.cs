// Stand-in for URP's TonemappingMode: the tonemapping curves (labels only).
namespace UnityEngine.Rendering.Universal
{
    public enum TonemappingMode
    {
        None = 0,
        Neutral = 1,
        ACES = 2
    }
}
