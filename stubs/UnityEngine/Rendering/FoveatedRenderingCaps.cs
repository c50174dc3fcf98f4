// Stand-in for UnityEngine.Rendering.FoveatedRenderingCaps: no foveated rendering here.
namespace UnityEngine.Rendering
{
    [System.Flags]
    public enum FoveatedRenderingCaps { None = 0, FoveationImage = 1, NonUniformRaster = 2, ModeChangeOnlyBeforeRenderTargetSet = 4 }
}
