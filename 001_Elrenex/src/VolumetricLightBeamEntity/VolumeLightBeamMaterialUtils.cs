using System.Collections.Generic;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Material set-up shared by the beam authoring, builders and renderers: blend state per
    /// blending mode, the shader quality tier and the fill-rate guard. ConfigureRuntimeQuality sets
    /// the values that ApplyRuntimeQuality later writes to each beam material.
    /// </summary>
    public static class VolumeLightBeamMaterialUtils
    {
        private const string BeamShaderName = "Elrenex/VolumetricLightBeamEntity/URP";
        private const string DesktopSoftKeyword = "_VLBE_DESKTOPSOFT";

        private static readonly int IdSrcBlend = Shader.PropertyToID("_SrcBlend");
        private static readonly int IdDstBlend = Shader.PropertyToID("_DstBlend");
        private static readonly int IdZWrite = Shader.PropertyToID("_ZWrite");
        private static readonly int IdQualityTier = Shader.PropertyToID("_VLBE_QualityTier");
        private static readonly int IdFragmentClipThreshold = Shader.PropertyToID("_VLBE_FragmentClipThreshold");
        private static readonly int IdGeometryRadiusScale = Shader.PropertyToID("_VLBE_GeometryRadiusScale");
        private static readonly int IdDesktopSoft = Shader.PropertyToID("_VLBE_DesktopSoft");

        // UnityEngine.Rendering.BlendMode values.
        private const int BlendOne = 1;
        private const int BlendOneMinusDstColor = 4;
        private const int BlendSrcAlpha = 5;
        private const int BlendOneMinusSrcAlpha = 10;

        private static readonly Dictionary<string, Material> s_AutoMaterials = new Dictionary<string, Material>();

        private static BeamShaderQualityTier s_RuntimeQualityTier = BeamShaderQualityTier.High;
        private static float s_RuntimeFragmentClipThreshold;
        private static float s_RuntimeGeometryRadiusScale = 1f;

        /// <summary>1 when the soft desktop variant is on (the High tier), 0 on the mobile tiers.</summary>
        public static float CurrentDesktopSoft { get; private set; } = 1f;

        public static void ApplyBlendingMode(Material material, BeamBlendingMode mode)
        {
            if (material == null)
                return;

            switch (mode)
            {
                case BeamBlendingMode.SoftAdditive:
                    material.SetFloat(IdSrcBlend, BlendOneMinusDstColor);
                    material.SetFloat(IdDstBlend, BlendOne);
                    break;
                case BeamBlendingMode.TraditionalTransparency:
                    material.SetFloat(IdSrcBlend, BlendSrcAlpha);
                    material.SetFloat(IdDstBlend, BlendOneMinusSrcAlpha);
                    break;
                default:
                    material.SetFloat(IdSrcBlend, BlendOne);
                    material.SetFloat(IdDstBlend, BlendOne);
                    break;
            }

            // Beams are see-through volumes and never write depth.
            material.SetFloat(IdZWrite, 0f);
        }

        public static void ApplyQualityTier(Material material, BeamShaderQualityTier tier)
        {
            if (material == null)
                return;

            material.SetFloat(IdQualityTier, (float)tier);
            float desktopSoft = tier == BeamShaderQualityTier.High ? 1f : 0f;
            material.SetFloat(IdDesktopSoft, desktopSoft);
            if (desktopSoft > 0.5f)
                material.EnableKeyword(DesktopSoftKeyword);
            else
                material.DisableKeyword(DesktopSoftKeyword);
        }

        /// <summary>
        /// Fragments dimmer than the threshold are clipped and the beam geometry is shrunk to the
        /// radius scale (0.35..1), both to save fill rate on mobile GPUs.
        /// </summary>
        public static void ApplyFillRateGuard(Material material, float fragmentClipThreshold, float geometryRadiusScale)
        {
            if (material == null)
                return;

            material.SetFloat(IdFragmentClipThreshold, Mathf.Max(0f, fragmentClipThreshold));
            material.SetFloat(IdGeometryRadiusScale, Mathf.Clamp(geometryRadiusScale, 0.35f, 1f));
        }

        public static void ConfigureRuntimeQuality(BeamShaderQualityTier tier, float fragmentClipThreshold, float geometryRadiusScale)
        {
            s_RuntimeQualityTier = tier;
            s_RuntimeFragmentClipThreshold = Mathf.Max(0f, fragmentClipThreshold);
            s_RuntimeGeometryRadiusScale = Mathf.Clamp(geometryRadiusScale, 0.35f, 1f);
            CurrentDesktopSoft = tier == BeamShaderQualityTier.High ? 1f : 0f;
        }

        public static void ApplyRuntimeQuality(Material material)
        {
            ApplyQualityTier(material, s_RuntimeQualityTier);
            ApplyFillRateGuard(material, s_RuntimeFragmentClipThreshold, s_RuntimeGeometryRadiusScale);
        }

        /// <summary>The clip threshold a tier uses when no guard value is given: 0 on High, higher on denser mobile tiers.</summary>
        public static float GetDefaultFragmentClipThreshold(BeamShaderQualityTier tier)
        {
            switch (tier)
            {
                case BeamShaderQualityTier.MobileVr: return 0.01f;
                case BeamShaderQualityTier.QuestBenchmark: return 0.02f;
                case BeamShaderQualityTier.MobileVrDense: return 0.03f;
                default: return 0f;
            }
        }

        /// <summary>
        /// One shared material per name, made from the beam shader when no material was assigned;
        /// null when the shader is not available.
        /// </summary>
        public static Material GetOrCreateRuntimeAutoMaterial(string name, BeamBlendingMode blendingMode)
        {
            if (s_AutoMaterials.TryGetValue(name, out Material material) && material != null)
            {
                ApplyBlendingMode(material, blendingMode);
                return material;
            }

            Shader shader = Shader.Find(BeamShaderName);
            if (shader == null)
            {
                Debug.LogError($"[VLBE] Shader '{BeamShaderName}' not found; cannot create material '{name}'.");
                return null;
            }

            material = new Material(shader) { name = name, enableInstancing = true };
            ApplyBlendingMode(material, blendingMode);
            ApplyRuntimeQuality(material);
            s_AutoMaterials[name] = material;
            return material;
        }
    }
}
