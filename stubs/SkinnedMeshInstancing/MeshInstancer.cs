// Stand-in for the GPU skinned-mesh instancing library's MeshInstancer: the renderer's clock in ticks; nothing is drawn.
namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class MeshInstancer
    {
        public ulong Ticks { get; set; }
    }
}
