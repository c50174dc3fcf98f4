// Stand-in for UnityEngine.Renderer: a component that draws with materials; drawing itself is left out.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// True when enabled and active here; Unity instead reports whether any camera currently
        /// sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public Bounds bounds { get; set; }
        public int sortingOrder { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = value != null ? new[] { value } : new Material[0];
        }
        /// <summary>
        /// Gives the shared material itself here; Unity's material and materials make per-renderer
        /// copies on first access.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value ?? new Material[0]; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        public bool HasPropertyBlock() => m_Block != null;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block = properties;
        /// <summary>
        /// The material index is ignored, so one block serves every material, unlike Unity's
        /// per-material blocks.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => m_Block = properties;
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_Block != null) foreach (var kv in m_Block.m_Values) dest.m_Values[kv.Key] = kv.Value;
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);

        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public Transform probeAnchor { get; set; }
        public Bounds localBounds { get; set; }
        public void GetSharedMaterials(System.Collections.Generic.List<Material> m) { m.Clear(); m.AddRange(sharedMaterials); }
        public void GetMaterials(System.Collections.Generic.List<Material> m) { m.Clear(); m.AddRange(materials); }

        public GameObject lightProbeProxyVolumeOverride { get; set; }
        public Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
        public Rendering.RayTracingMode rayTracingMode { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public int realtimeLightmapIndex { get; set; } = -1;
        public Vector4 realtimeLightmapScaleOffset { get; set; }
        public int rendererPriority { get; set; }
        public bool staticShadowCaster { get; set; }
    }
}
