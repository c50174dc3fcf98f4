// Stand-in for URP's CameraRenderType.
namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base, Overlay }
}
