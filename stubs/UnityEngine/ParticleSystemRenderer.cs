// Stand-in for UnityEngine.ParticleSystemRenderer: the renderer of a particle system.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }
}
