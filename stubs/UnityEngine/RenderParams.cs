// Stand-in for UnityEngine.RenderParams: the settings of one RenderMeshInstanced call.
namespace UnityEngine
{
    /// <summary>
    /// Holds fewer settings than Unity's RenderParams, which also carries probe, motion-vector and
    /// rendering-layer settings.
    /// </summary>
    public struct RenderParams
    {
        public RenderParams(Material mat)
        {
            material = mat;
            worldBounds = default;
            layer = 0;
            matProps = null;
            camera = null;
            receiveShadows = true;
            shadowCastingMode = Rendering.ShadowCastingMode.On;
        }

        public Material material { get; set; }
        public Bounds worldBounds { get; set; }
        public int layer { get; set; }
        public MaterialPropertyBlock matProps { get; set; }
        public Camera camera { get; set; }
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
    }
}
