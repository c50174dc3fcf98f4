/*
 * Validates a stage-light layout JSON string, records summary statistics, and hands the JSON to a
 * BuilderGroupLightAuthoring on the same GameObject so it rebuilds the beams. BuildRuntimeLayout
 * parses the JSON into a scratch list only to count spawn items and beams and to get the layout
 * hash. It then resolves and configures the builder: it copies settings once from another builder
 * in the scene, applies overrides, and falls back to a hidden template and material created at
 * runtime. Finally it wraps the JSON in a TextAsset for the builder. CleanupRuntime undoes the
 * builder's runtime output and releases the TextAsset and the runtime material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VolumetricLightBeamEntity;
using StagelightEntitySystemRefactor;
using BuilderGroupLightAuthoring = StagelightEntitySystemRefactor.BuilderGroupLightAuthoring;
using BuilderGroupLightSpawnItem = StagelightEntitySystemRefactor.BuilderGroupLightSpawnItem;

namespace BuilderGroupLightRuntime
{
    /// <summary>
    /// Flow 1.5 Authoring-only bridge.
    ///
    /// BuildRuntimeLayout(...) feeds the existing BuilderGroupLightAuthoring JSON builder,
    /// which converts JSON -> VLBE spawn items.
    ///
    /// If layoutJson is empty, this returns false.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Authoring : MonoBehaviour
    {
        /// <summary>
        /// Resolved lazily from this GameObject by EnsureBuilder, which adds the component if none
        /// exists; CleanupRuntime only looks it up and never adds one.
        /// </summary>
        public StagelightEntitySystemRefactor.BuilderGroupLightAuthoring builder;
        /// <summary>
        /// When set, replaces the builder's sourcePrefab on every build, including after prototype
        /// settings have been copied in.
        /// </summary>
        public GameObject sourcePrefabOverride;

        /// <summary>
        /// Copied onto the builder each time ConfigureBuilder runs.
        /// </summary>
        public bool IsActiveAllLightAfterBuilder = false;

        /// <summary>
        /// When false, a builder still lacking a sourcePrefab or overrideMaterial after
        /// configuration makes BuildRuntimeLayout fail, instead of receiving the template or
        /// material created here.
        /// </summary>
        public bool allowRuntimeTemplateFallback = true;

        /// <summary>
        /// These statistics are reset at the start of every build, so after a failed build they
        /// show zero or only the values gathered before the failure.
        /// </summary>
        public int LastSpawnItemCount { get; private set; }
        public int LastBeamCount { get; private set; }
        public int LastLayoutHash { get; private set; }
        public string LastLayoutSourceId { get; private set; }

        /// <summary>
        /// Reused between builds and cleared before each parse; it is read only for counting and is
        /// not passed to the builder.
        /// </summary>
        private readonly List<BuilderGroupLightSpawnItem> m_ParseScratch = new List<BuilderGroupLightSpawnItem>(1024);
        private TextAsset m_RuntimeLayoutAsset;
        private GameObject m_RuntimeTemplate;
        private Material m_RuntimeMaterial;
        /// <summary>
        /// Becomes true only once a prototype is found; while no other builder with a sourcePrefab
        /// exists, every build repeats the scene search.
        /// </summary>
        private bool m_CopiedPrototypeSettings;

        public bool BuildRuntimeLayout(string layoutJson, string sourceId)
        {
            LastSpawnItemCount = 0;
            LastBeamCount = 0;
            LastLayoutHash = 0;
            // Assigned before any early return so that failure warnings can name the source; blank
            // ids fall back to the same default name the TextAsset receives.
            LastLayoutSourceId = string.IsNullOrWhiteSpace(sourceId) ? "stage_light_layout_runtime" : sourceId.Trim();

            if (string.IsNullOrWhiteSpace(layoutJson))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLightRuntime] Missing runtime layout json.");
                return false;
            }

            m_ParseScratch.Clear();
            // This parse runs before the builder is touched, so invalid JSON leaves the builder's
            // previous runtime output in place.
            if (!BuilderGroupLightJsonModel.TryParseLayout(layoutJson, m_ParseScratch, out _, out int layoutHash))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLightRuntime] Failed to parse runtime layout. source=" + LastLayoutSourceId);
                return false;
            }

            LastSpawnItemCount = m_ParseScratch.Count;
            LastLayoutHash = layoutHash;
            for (int i = 0; i < m_ParseScratch.Count; i++)
            {
                // Each item counts as at least one beam; for example, items with beamCount 0, 3
                // and 1 give LastBeamCount 1 + 3 + 1 = 5.
                LastBeamCount += Math.Max(1, m_ParseScratch[i].beamCount);
            }

            BuilderGroupLightAuthoring resolvedBuilder = EnsureBuilder();
            // Configuration is checked before cleanup, so a missing template or material also
            // leaves the previous output intact.
            if (!ConfigureBuilder(resolvedBuilder))
            {
                Debug.LogError("[VLBE/BuilderGroupLightRuntime] Runtime builder missing Flow1 template/material config. source=" + LastLayoutSourceId + " object=" + name);
                return false;
            }

            // Cleanup happens before the layout asset is replaced, so the old output is cleared
            // while the builder still holds the old asset.
            resolvedBuilder.CleanupRuntime();

            ReplaceRuntimeLayoutAsset(layoutJson, LastLayoutSourceId);
            // rebuildNow builds immediately; buildOnStart is turned off in ConfigureBuilder, so
            // this call is what triggers the build.
            if (!resolvedBuilder.SetLayoutJson(m_RuntimeLayoutAsset, rebuildNow: true))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLightRuntime] Builder rejected runtime layout. source=" + LastLayoutSourceId);
                return false;
            }

            Debug.Log("[VLBE/BuilderGroupLightRuntime] Runtime layout built. " +
                      $"source={LastLayoutSourceId} spawnItems={LastSpawnItemCount} beams={LastBeamCount} hash={LastLayoutHash}");
            return true;
        }

        /// <summary>
        /// Clears the builder's output, the layout TextAsset and the runtime material, and resets
        /// the statistics. The runtime beam template is kept, so later builds reuse it.
        /// </summary>
        public void CleanupRuntime()
        {
            if (builder == null)
            {
                builder = GetComponent<BuilderGroupLightAuthoring>();
            }

            if (builder != null)
            {
                builder.CleanupRuntime();
            }

            // Passing null destroys the current TextAsset and creates none.
            ReplaceRuntimeLayoutAsset(null, null);
            // The builder's material is cleared only when it is the one this component created; a
            // material copied from a prototype or assigned elsewhere is left assigned.
            if (builder != null && m_RuntimeMaterial != null && builder.overrideMaterial == m_RuntimeMaterial)
            {
                builder.overrideMaterial = null;
            }
            DestroyUnityObject(m_RuntimeMaterial);
            m_RuntimeMaterial = null;
            LastSpawnItemCount = 0;
            LastBeamCount = 0;
            LastLayoutHash = 0;
            LastLayoutSourceId = null;
        }

        private BuilderGroupLightAuthoring EnsureBuilder()
        {
            if (builder == null)
            {
                builder = GetComponent<BuilderGroupLightAuthoring>();
            }

            if (builder == null)
            {
                builder = gameObject.AddComponent<BuilderGroupLightAuthoring>();
            }

            return builder;
        }

        /// <summary>
        /// Applies settings in a fixed order: copy from a prototype, apply the prefab override,
        /// supply the template and material fallbacks, then force the build and sync flags. It
        /// returns false when the material fallback yields null because its shader was not found.
        /// </summary>
        private bool ConfigureBuilder(BuilderGroupLightAuthoring resolvedBuilder)
        {
            if (!m_CopiedPrototypeSettings)
            {
                m_CopiedPrototypeSettings = TryCopyPrototypeSettings(resolvedBuilder);
            }

            if (sourcePrefabOverride != null)
            {
                resolvedBuilder.sourcePrefab = sourcePrefabOverride;
            }

            if (resolvedBuilder.sourcePrefab == null)
            {
                if (!allowRuntimeTemplateFallback)
                {
                    return false;
                }

                resolvedBuilder.sourcePrefab = GetOrCreateRuntimeTemplate();
            }

            if (resolvedBuilder.overrideMaterial == null)
            {
                if (!allowRuntimeTemplateFallback)
                {
                    return false;
                }

                resolvedBuilder.overrideMaterial = GetOrCreateRuntimeMaterial();
            }

            // These writes overwrite the values just copied from a prototype, so the builder
            // builds only when SetLayoutJson asks it to.
            resolvedBuilder.buildOnStart = false;
            resolvedBuilder.syncInEditorPlayMode = false;
            resolvedBuilder.syncInPlayerBuild = false;
            resolvedBuilder.IsActiveAllLightAfterBuilder = IsActiveAllLightAfterBuilder;
            // A copied or serialized value of 0 or below becomes 1.
            resolvedBuilder.syncEveryNFrames = Math.Max(1, resolvedBuilder.syncEveryNFrames);

            return resolvedBuilder.sourcePrefab != null && resolvedBuilder.overrideMaterial != null;
        }

        private bool TryCopyPrototypeSettings(BuilderGroupLightAuthoring target)
        {
            // The true argument includes inactive objects. The first array entry other than the
            // target that has a sourcePrefab wins.
            BuilderGroupLightAuthoring[] candidates = FindObjectsOfType<BuilderGroupLightAuthoring>(true);
            for (int i = 0; i < candidates.Length; i++)
            {
                BuilderGroupLightAuthoring candidate = candidates[i];
                if (candidate == null || candidate == target || candidate.sourcePrefab == null)
                {
                    continue;
                }

                target.sourcePrefab = candidate.sourcePrefab;
                // The material is copied even when it is null, so the material fallback in
                // ConfigureBuilder can still apply.
                target.overrideMaterial = candidate.overrideMaterial;
                target.autoCreateMaterialIfMissing = candidate.autoCreateMaterialIfMissing;
                target.syncFromSourcePrefab = candidate.syncFromSourcePrefab;
                target.syncInEditorPlayMode = candidate.syncInEditorPlayMode;
                target.syncInPlayerBuild = candidate.syncInPlayerBuild;
                target.syncEveryNFrames = candidate.syncEveryNFrames;
                target.bindShaderComponents = candidate.bindShaderComponents;
                target.autoFindShaderEnvironmentController = candidate.autoFindShaderEnvironmentController;
                target.includeInactiveShaderTargets = candidate.includeInactiveShaderTargets;
                target.shaderEnvironmentController = candidate.shaderEnvironmentController;
                target.shaderTargetRoot = candidate.shaderTargetRoot;
                target.bypassCpuVisibilityForStageLights = candidate.bypassCpuVisibilityForStageLights;
                target.clampTemplateForVr = candidate.clampTemplateForVr;
                target.maxGeomSides = candidate.maxGeomSides;
                target.maxGeomSegments = candidate.maxGeomSegments;
                target.forceNoGeomCap = candidate.forceNoGeomCap;
                target.forceFastShaderAccuracy = candidate.forceFastShaderAccuracy;
                target.disableTemplateNoise = candidate.disableTemplateNoise;
                target.disableTemplateCookieAndShadow = candidate.disableTemplateCookieAndShadow;
                target.disableTemplateRaycastOcclusion = candidate.disableTemplateRaycastOcclusion;
                target.debugLogConeRadius = candidate.debugLogConeRadius;
                Debug.Log("[VLBE/BuilderGroupLightRuntime] Reused builder template settings from '" + candidate.name + "'.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Created once and cached. It is hidden, is not saved with the scene, and is parented
        /// under this object. It is kept inactive so it acts only as a template, and its mesh is
        /// regenerated from the data built below.
        /// </summary>
        private GameObject GetOrCreateRuntimeTemplate()
        {
            if (m_RuntimeTemplate != null)
            {
                return m_RuntimeTemplate;
            }

            m_RuntimeTemplate = new GameObject("VLBE Runtime Beam Template");
            m_RuntimeTemplate.hideFlags = HideFlags.HideAndDontSave;
            m_RuntimeTemplate.transform.SetParent(transform, false);
            m_RuntimeTemplate.SetActive(false);
            VolumeLightBeamAuthoring template = m_RuntimeTemplate.AddComponent<VolumeLightBeamAuthoring>();
            template.syncTransformToEntity = false;
            template.data = CreateFlow1CompatibleTemplateData();
            template.RegenerateMeshFromConfig();
            Debug.LogWarning("[VLBE/BuilderGroupLightRuntime] Created Flow1-compatible runtime beam template fallback.");
            return m_RuntimeTemplate;
        }

        /// <summary>
        /// The shader is looked up by name. When it is missing, nothing is cached and null is
        /// returned, so the next build retries the lookup.
        /// </summary>
        private Material GetOrCreateRuntimeMaterial()
        {
            if (m_RuntimeMaterial != null)
            {
                return m_RuntimeMaterial;
            }

            Shader shader = Shader.Find("Elrenex/VolumetricLightBeamEntity/URP");
            if (shader == null)
            {
                Debug.LogError("[VLBE/BuilderGroupLightRuntime] Missing shader Elrenex/VolumetricLightBeamEntity/URP.");
                return null;
            }

            m_RuntimeMaterial = new Material(shader)
            {
                name = "Elrenex_VolumetricLightBeamEntity_URP_Runtime"
            };
            m_RuntimeMaterial.enableInstancing = true;
            // Each property is set only if the shader declares it, so a shader variant missing
            // some of these properties is still accepted.
            if (m_RuntimeMaterial.HasProperty("_FallbackColor")) m_RuntimeMaterial.SetColor("_FallbackColor", new Color(0.60138756f, 0.6698113f, 0f, 1f));
            if (m_RuntimeMaterial.HasProperty("_SrcBlend")) m_RuntimeMaterial.SetFloat("_SrcBlend", 4f);
            if (m_RuntimeMaterial.HasProperty("_DstBlend")) m_RuntimeMaterial.SetFloat("_DstBlend", 1f);
            if (m_RuntimeMaterial.HasProperty("_ZWrite")) m_RuntimeMaterial.SetFloat("_ZWrite", 0f);
            if (m_RuntimeMaterial.HasProperty("_Cull")) m_RuntimeMaterial.SetFloat("_Cull", 2f);
            if (m_RuntimeMaterial.HasProperty("_VLBE_QualityTier")) m_RuntimeMaterial.SetFloat("_VLBE_QualityTier", 3f);
            if (m_RuntimeMaterial.HasProperty("_VLBE_FragmentClipThreshold")) m_RuntimeMaterial.SetFloat("_VLBE_FragmentClipThreshold", 0f);
            if (m_RuntimeMaterial.HasProperty("_VLBE_GeometryRadiusScale")) m_RuntimeMaterial.SetFloat("_VLBE_GeometryRadiusScale", 0.74f);
            Debug.LogWarning("[VLBE/BuilderGroupLightRuntime] Created Flow1-compatible runtime material fallback.");
            return m_RuntimeMaterial;
        }

        /// <summary>
        /// Starts from BeamAuthoringData.Default() and overrides fields with fixed values for the
        /// fallback template.
        /// </summary>
        private static BeamAuthoringData CreateFlow1CompatibleTemplateData()
        {
            BeamAuthoringData data = BeamAuthoringData.Default();
            data.shaderAccuracy = BeamShaderAccuracy.High;
            data.blendingMode = BeamBlendingMode.SoftAdditive;
            data.colorMode = BeamColorMode.Flat;
            data.flatColor = new Color(0.6603774f, 0.33513644f, 0.12771448f, 1f);
            data.colorFromAttachedLight = true;
            data.intensityFromAttachedLight = false;
            data.intensityAdvanced = false;
            data.intensityInside = 0.85f;
            data.intensityOutside = 0.6f;
            data.intensityMultiplier = 1f;
            data.spotAngleFromAttachedLight = false;
            data.spotAngleDeg = 15f;
            data.coneRadiusStart = 0.1f;
            data.fallOffStart = 0f;
            data.fallOffEnd = 70f;
            data.cameraClippingDistance = 0f;
            data.tiltFactor = Vector2.zero;
            data.skewingLocalForwardDirection = Vector3.forward;
            data.geomCap = false;
            data.geomSides = 12;
            data.geomSegments = 16;
            data.attenuation = BeamAttenuation.Blend;
            data.attenuationBlend = 0.2f;
            data.fresnelPow = 2.4f;
            data.glareFrontal = 0f;
            data.glareBehind = 0f;
            data.depthBlendDistance = 0.35f;
            data.noiseMode = BeamNoiseMode.LocalSpace;
            data.noiseIntensity = 0.1f;
            data.noiseScaleUseGlobal = false;
            data.noiseScaleLocal = 0.35f;
            data.noiseVelocityUseGlobal = false;
            data.noiseVelocityLocal = new Vector3(0f, 0f, 0.02f);
            data.enableCookie = false;
            data.cookieTiling = 1f;
            data.cookieStrength = 0f;
            data.shadowFactor = 0f;
            data.enableFrustumCulling = true;
            data.fadeOutBegin = -1f;
            data.fadeOutEnd = -1f;
            data.enableAdditionalClippingPlane = false;
            data.additionalClippingPlaneWs = Vector4.zero;
            data.enableRaycastOcclusion = false;
            data.occlusionLayerMask = -1;
            data.occlusionConsiderTriggers = false;
            data.occlusionPlaneAlignment = BeamOcclusionPlaneAlignment.Surface;
            data.occlusionPlaneOffset = 0f;
            data.occlusionFadeDistanceToSurface = 0f;
            data.occlusionUpdateEveryNFrames = 1;
            data.nearUpdateInterval = 1;
            data.midUpdateInterval = 2;
            data.farUpdateInterval = 4;
            data.nearDistance = 12f;
            data.midDistance = 30f;
            data.farDistance = 80f;
            return data;
        }

        /// <summary>
        /// Always destroys the previous TextAsset before making a new one, so at most one runtime
        /// layout asset exists per component.
        /// </summary>
        private void ReplaceRuntimeLayoutAsset(string layoutJson, string sourceId)
        {
            if (m_RuntimeLayoutAsset != null)
            {
                DestroyUnityObject(m_RuntimeLayoutAsset);
                m_RuntimeLayoutAsset = null;
            }

            if (!string.IsNullOrWhiteSpace(layoutJson))
            {
                m_RuntimeLayoutAsset = new TextAsset(layoutJson)
                {
                    name = string.IsNullOrWhiteSpace(sourceId) ? "stage_light_layout_runtime" : sourceId.Trim()
                };
            }
        }

        /// <summary>
        /// Destroy is deferred and may only be used in play mode; in edit mode the object has to be
        /// removed with DestroyImmediate.
        /// </summary>
        private static void DestroyUnityObject(UnityEngine.Object target)
        {
            if (target == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(target);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(target);
            }
        }
    }
}
