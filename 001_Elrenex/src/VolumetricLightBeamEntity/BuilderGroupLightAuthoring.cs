/*
 * Mirrors a scene GameObject into ECS. Each component instance keeps one config entity that holds
 * a buffer of beam spawn items, parsed from a hierarchy JSON, plus template data, mesh and
 * material taken from a source prefab's VolumeLightBeamAuthoring. SyncRuntime is the one path for
 * all updates: it makes sure the config entity exists, then rebuilds the layout when forced or
 * when the hash of the JSON text and node name changes, then pushes the template when forced or
 * when its hash changes. If neither is pushed, it only refreshes the sync flag and root transform.
 * Each push bumps a version counter and sets a dirty flag on the config component. OnEnable and
 * Start build, Update polls on a frame interval, and OnDisable destroys the config entity and
 * every beam entity tagged with this instance's ID.
 */
using System;
using System.Collections.Generic;
using VolumetricLightBeamEntity;
using Elrenex.Features.Client.StageLight;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    [DisallowMultipleComponent]
    public sealed class BuilderGroupLightAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Prefab whose VolumeLightBeamAuthoring supplies the beam template; while it is null,
        /// TryResolveTemplate fails and no template is pushed.
        /// </summary>
        [Header("Template")]
        public GameObject sourcePrefab;
        /// <summary>
        /// When set, this material wins over the prefab's own material, and it is the object that
        /// TryResolveTemplate then changes (blending mode, instancing, quality).
        /// </summary>
        public Material overrideMaterial;
        /// <summary>
        /// Only used when neither overrideMaterial nor the prefab's material is set; a shared
        /// runtime material is then fetched or created by name.
        /// </summary>
        public bool autoCreateMaterialIfMissing = true;
        /// <summary>
        /// Items whose name equals this value, or whose path ends in "/" plus this value, become
        /// beams; the comparison ignores case, and blank falls back to "LightBeam".
        /// </summary>
        public string lightBeamNodeName = "LightBeam";

        static readonly string[] DefaultLayoutAssetPaths =
        {
            "Assets/_App/Core/_Shared/STAGE_LIGHT_SYSTEM/VolumetricLightBeamEntity/Runtime/BuilderGroupLight/DataPosition.json"
        };

        /// <summary>
        /// Source of the layout; its text is hashed once per assigned asset, so a different asset
        /// triggers a rebuild on the next sync.
        /// </summary>
        [Header("Layout Json")]
        public TextAsset layoutJson;
        public bool autoAssignDefaultLayoutInEditor = true;
        /// <summary>
        /// Update polls for changes only in the editor unless this is true; builds from Start,
        /// OnEnable and the context menu still run in a player.
        /// </summary>
        public bool syncInPlayerBuild;

        /// <summary>
        /// Builds in both OnEnable and Start; on first activation both run, so the layout and
        /// template are pushed twice and each version counter ends at 2.
        /// </summary>
        [Header("Runtime")]
        public bool buildOnStart = true;
        /// <summary>
        /// When true, the template hash is recomputed on every polled sync, so edits to the
        /// prefab's authoring data reach ECS; when false, the template is checked only when forced
        /// or never pushed yet.
        /// </summary>
        public bool syncFromSourcePrefab = true;
        /// <summary>
        /// Polling interval in frames, clamped to at least 1 both here in OnValidate and again at
        /// the point of use in Update.
        /// </summary>
        [Min(1)] public int syncEveryNFrames = 1;

        /// <summary>
        /// The one config entity this component owns; it is recreated by EnsureConfigEntity if it
        /// was destroyed from outside.
        /// </summary>
        Entity m_ConfigEntity = Entity.Null;
        /// <summary>
        /// Counters written into the config as layoutVersion and templateVersion; they rise by one
        /// per push and reset to 0 in DestroyRuntimeConfigAndOwnedBeams.
        /// </summary>
        int m_LayoutVersion;
        int m_TemplateVersion;
        /// <summary>
        /// int.MinValue means nothing has been pushed yet, so the first compare differs from any
        /// normal hash and forces a push.
        /// </summary>
        int m_LastLayoutHash = int.MinValue;
        int m_LastTemplateHash = int.MinValue;
        /// <summary>
        /// Snapshots of what was last written to the config, used by PushConfigFlagsOnly to skip
        /// writes when nothing changed.
        /// </summary>
        bool m_HasConfigFlagSnapshot;
        bool m_LastSyncFromSourcePrefab;
        bool m_HasRootTransformSnapshot;
        float3 m_LastRootPositionWs;
        quaternion m_LastRootRotationWs;
        float3 m_LastRootScaleWs;

        /// <summary>
        /// Caches the FNV-1a hash of the layout text per asset instance ID, so the text is rehashed
        /// only when a different asset is assigned or the cache is cleared on disable.
        /// </summary>
        int m_CachedLayoutTextAssetId;
        int m_CachedLayoutTextHash;
        /// <summary>
        /// Caches the node-name hash; the untrimmed name is hashed, so whitespace changes also
        /// count as a layout change even though matching trims it.
        /// </summary>
        string m_CachedLightBeamNodeName;
        int m_CachedLightBeamNodeHash;

        /// <summary>
        /// GetComponent result cached per prefab instance ID so per-frame template hashing avoids
        /// repeated lookups.
        /// </summary>
        VolumeLightBeamAuthoring m_CachedTemplateAuthoring;
        int m_CachedTemplatePrefabId;

        /// <summary>
        /// Reused staging list for parsed spawn items, presized to 1024; PushLayoutToEcs copies it
        /// into the entity buffer.
        /// </summary>
        readonly List<BuilderGroupLightSpawnItem> m_SpawnItems = new List<BuilderGroupLightSpawnItem>(1024);

        /// <summary>
        /// Root of the hierarchy JSON; JsonUtility maps public field names to JSON keys, so
        /// renaming a field breaks parsing of existing files.
        /// </summary>
        [Serializable]
        sealed class HierarchyExportData
        {
            public List<HierarchyGroupData> groups;
        }

        /// <summary>
        /// One exported group; groupName is preferred over rootName for type, ID and mirror
        /// parsing, with rootName used when groupName is blank.
        /// </summary>
        [Serializable]
        sealed class HierarchyGroupData
        {
            public string groupName;
            public string rootName;
            public List<HierarchyItemData> items;
        }

        /// <summary>
        /// One exported node; path and parentPath link nodes inside the same group, and the local
        /// TRS is relative to the parent node.
        /// </summary>
        [Serializable]
        sealed class HierarchyItemData
        {
            public string name;
            public string path;
            public string parentPath;
            public Vector3Json localPosition;
            public QuaternionJson localRotation;
            public Vector3Json localScale;
        }

        [Serializable]
        sealed class Vector3Json
        {
            public float x;
            public float y;
            public float z;
        }

        /// <summary>
        /// Quaternion as read from JSON; ToQuaternion normalizes it and maps near-zero length or
        /// null to identity.
        /// </summary>
        [Serializable]
        sealed class QuaternionJson
        {
            public float x;
            public float y;
            public float z;
            public float w;
        }

        /// <summary>
        /// Skipped outside play mode or when buildOnStart is off; forces both layout and template
        /// so a fresh build ignores cached hashes.
        /// </summary>
        void Start()
        {
            if (!Application.isPlaying || !buildOnStart)
                return;

            SyncRuntime(forceLayout: true, forceTemplate: true);
        }

        /// <summary>
        /// Keeps inspector values in range: the interval at least 1 and the node name never blank.
        /// </summary>
        void OnValidate()
        {
            syncEveryNFrames = math.max(1, syncEveryNFrames);
            if (string.IsNullOrWhiteSpace(lightBeamNodeName))
                lightBeamNodeName = "LightBeam";
        }

        /// <summary>
        /// Rebuilds on re-enable; together with OnDisable clearing all state this gives a full
        /// teardown and rebuild on each disable and enable cycle.
        /// </summary>
        void OnEnable()
        {
            if (!Application.isPlaying)
                return;

            if (buildOnStart)
                SyncRuntime(forceLayout: true, forceTemplate: true);
        }

        /// <summary>
        /// Removes the config entity and every beam entity owned by this instance so nothing
        /// lingers in the world after disable.
        /// </summary>
        void OnDisable()
        {
            if (!Application.isPlaying)
                return;

            DestroyRuntimeConfigAndOwnedBeams();
        }

        /// <summary>
        /// In a player build this returns early unless syncInPlayerBuild is set; in the editor it
        /// always polls.
        /// </summary>
        void Update()
        {
            if (!Application.isPlaying)
                return;

            if (!Application.isEditor && !syncInPlayerBuild)
                return;

            // With interval 3, frames 3, 6, 9 sync and all others return; unforced syncs push only
            // what changed.
            int interval = math.max(1, syncEveryNFrames);
            if (Time.frameCount % interval != 0)
                return;

            SyncRuntime(forceLayout: false, forceTemplate: false);
        }

        /// <summary>
        /// Context-menu actions, active only in play mode; each forces the named part to be pushed
        /// even when its hash is unchanged.
        /// </summary>
        [ContextMenu("BuilderGroupLight/Rebuild Layout From Json")]
        public void RebuildLayoutFromJson()
        {
            if (!Application.isPlaying)
                return;

            SyncRuntime(forceLayout: true, forceTemplate: false);
        }

        [ContextMenu("BuilderGroupLight/Sync Template From Source")]
        public void SyncTemplateFromSource()
        {
            if (!Application.isPlaying)
                return;

            SyncRuntime(forceLayout: false, forceTemplate: true);
        }

        [ContextMenu("BuilderGroupLight/Rebuild All")]
        public void RebuildAll()
        {
            if (!Application.isPlaying)
                return;

            SyncRuntime(forceLayout: true, forceTemplate: true);
        }

        /// <summary>
        /// Layout and template are independent; a change in either one also writes the current root
        /// transform and sync flag, so the flags-only step at the end runs only when neither push
        /// happened.
        /// </summary>
        void SyncRuntime(bool forceLayout, bool forceTemplate)
        {
            // Without a created default world there is nothing to write to, so the sync is
            // silently skipped.
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
                return;

            EntityManager em = world.EntityManager;
            // Must run before the hash compares: recreating the entity resets both last hashes to
            // int.MinValue, which forces both pushes in this same call.
            EnsureConfigEntity(em);

            bool layoutPushed = false;
            bool templatePushed = false;

            int layoutHash = ComputeLayoutHash();
            if (forceLayout || layoutHash != m_LastLayoutHash)
            {
                // On a parse failure the ECS buffer keeps its previous layout and m_LastLayoutHash
                // is left unchanged, so every later sync tries again and logs again.
                if (TryBuildSpawnItems(out int spawnCount))
                {
                    PushLayoutToEcs(em, layoutHash, spawnCount);
                    m_LastLayoutHash = layoutHash;
                    layoutPushed = true;
                }
            }

            // With syncFromSourcePrefab off, the template hash is computed only when forced or
            // while no template has ever been pushed.
            if (forceTemplate || syncFromSourcePrefab || m_LastTemplateHash == int.MinValue)
            {
                // Returns 0 when the prefab or its authoring is missing; TryResolveTemplate then
                // fails, the last hash stays int.MinValue and the next sync retries.
                int templateHash = ComputeTemplateHash();
                if (forceTemplate || templateHash != m_LastTemplateHash)
                {
                    if (TryResolveTemplate(out var templateData, out var templateMesh, out var templateMaterial, out int subMeshIndex, out int layer))
                    {
                        PushTemplateToEcs(em, templateHash, templateData, templateMesh, templateMaterial, subMeshIndex, layer);
                        m_LastTemplateHash = templateHash;
                        templatePushed = true;
                    }
                }
            }

            if (!layoutPushed && !templatePushed)
                PushConfigFlagsOnly(em);
        }

        /// <summary>
        /// Creates the config entity with both dirty flags set to 1, versions 0, an empty spawn
        /// buffer and empty template components, so later pushes only need Get and Set calls.
        /// </summary>
        void EnsureConfigEntity(EntityManager em)
        {
            if (m_ConfigEntity != Entity.Null && em.Exists(m_ConfigEntity))
                return;

            // Near-zero scale axes become 1 and degenerate rotations become identity before being
            // stored in the config.
            float3 rootPos = (float3)transform.position;
            quaternion rootRot = NormalizeQuaternion(transform.rotation);
            float3 rootScale = SanitizeScale((float3)transform.lossyScale);

            m_ConfigEntity = em.CreateEntity();
            em.AddComponentData(m_ConfigEntity, new BuilderGroupLightConfig
            {
                builderId = GetInstanceID(),
                layoutVersion = 0,
                templateVersion = 0,
                layoutHash = 0,
                templateHash = 0,
                spawnCount = 0,
                layoutDirty = 1,
                templateDirty = 1,
                syncFromSourcePrefab = syncFromSourcePrefab ? (byte)1 : (byte)0,
                rootPositionWs = rootPos,
                rootRotationWs = rootRot,
                rootScaleWs = rootScale
            });
            em.AddComponentData(m_ConfigEntity, new BuilderGroupLightTemplateData());
            em.AddComponentObject(m_ConfigEntity, new BuilderGroupLightTemplateRef());
            em.AddBuffer<BuilderGroupLightSpawnItem>(m_ConfigEntity);
            // Resetting both last hashes makes the caller treat the layout and template as never
            // pushed into this new entity.
            m_LastLayoutHash = int.MinValue;
            m_LastTemplateHash = int.MinValue;
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            CacheRootTransformSnapshot(rootPos, rootRot, rootScale);
        }

        /// <summary>
        /// Replaces the whole spawn buffer with m_SpawnItems, then bumps the layout version and
        /// sets layoutDirty to 1; this class only ever sets the dirty flags to 1.
        /// </summary>
        void PushLayoutToEcs(EntityManager em, int layoutHash, int spawnCount)
        {
            if (m_ConfigEntity == Entity.Null || !em.Exists(m_ConfigEntity))
                return;

            float3 rootPos = (float3)transform.position;
            quaternion rootRot = NormalizeQuaternion(transform.rotation);
            float3 rootScale = SanitizeScale((float3)transform.lossyScale);

            var buffer = em.GetBuffer<BuilderGroupLightSpawnItem>(m_ConfigEntity);
            // Clearing first means the buffer always holds exactly the latest parsed items, never
            // a mix with the previous layout.
            buffer.Clear();
            for (int i = 0; i < m_SpawnItems.Count; i++)
                buffer.Add(m_SpawnItems[i]);

            // The version is incremented before being written, so the first real layout push after
            // a reset carries version 1.
            m_LayoutVersion++;
            var config = em.GetComponentData<BuilderGroupLightConfig>(m_ConfigEntity);
            config.builderId = GetInstanceID();
            config.layoutVersion = m_LayoutVersion;
            config.layoutHash = layoutHash;
            config.spawnCount = spawnCount;
            config.layoutDirty = 1;
            config.syncFromSourcePrefab = syncFromSourcePrefab ? (byte)1 : (byte)0;
            config.rootPositionWs = rootPos;
            config.rootRotationWs = rootRot;
            config.rootScaleWs = rootScale;
            em.SetComponentData(m_ConfigEntity, config);
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            CacheRootTransformSnapshot(rootPos, rootRot, rootScale);
        }

        /// <summary>
        /// Writes template data and the managed mesh and material reference onto the config entity,
        /// adding each component if it is missing, then bumps the template version and sets
        /// templateDirty to 1.
        /// </summary>
        void PushTemplateToEcs(
            EntityManager em,
            int templateHash,
            in BuilderGroupLightTemplateData templateData,
            Mesh templateMesh,
            Material templateMaterial,
            int subMeshIndex,
            int layer)
        {
            if (m_ConfigEntity == Entity.Null || !em.Exists(m_ConfigEntity))
                return;

            float3 rootPos = (float3)transform.position;
            quaternion rootRot = NormalizeQuaternion(transform.rotation);
            float3 rootScale = SanitizeScale((float3)transform.lossyScale);

            if (!em.HasComponent<BuilderGroupLightTemplateData>(m_ConfigEntity))
                em.AddComponentData(m_ConfigEntity, templateData);
            else
                em.SetComponentData(m_ConfigEntity, templateData);

            // BuilderGroupLightTemplateRef is a managed component object, so the existing instance
            // is updated field by field instead of being replaced.
            if (!em.HasComponent<BuilderGroupLightTemplateRef>(m_ConfigEntity))
            {
                em.AddComponentObject(m_ConfigEntity, new BuilderGroupLightTemplateRef
                {
                    mesh = templateMesh,
                    material = templateMaterial,
                    subMeshIndex = subMeshIndex,
                    layer = layer
                });
            }
            else
            {
                var tpl = em.GetComponentObject<BuilderGroupLightTemplateRef>(m_ConfigEntity);
                tpl.mesh = templateMesh;
                tpl.material = templateMaterial;
                tpl.subMeshIndex = subMeshIndex;
                tpl.layer = layer;
            }

            m_TemplateVersion++;
            var config = em.GetComponentData<BuilderGroupLightConfig>(m_ConfigEntity);
            config.builderId = GetInstanceID();
            config.templateVersion = m_TemplateVersion;
            config.templateHash = templateHash;
            config.templateDirty = 1;
            config.syncFromSourcePrefab = syncFromSourcePrefab ? (byte)1 : (byte)0;
            config.rootPositionWs = rootPos;
            config.rootRotationWs = rootRot;
            config.rootScaleWs = rootScale;
            em.SetComponentData(m_ConfigEntity, config);
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            CacheRootTransformSnapshot(rootPos, rootRot, rootScale);
        }

        /// <summary>
        /// Writes only when the sync flag or root transform moved since the last snapshot;
        /// position, rotation and scale are written only if the transform itself changed.
        /// </summary>
        void PushConfigFlagsOnly(EntityManager em)
        {
            if (m_ConfigEntity == Entity.Null || !em.Exists(m_ConfigEntity))
                return;

            float3 rootPos = (float3)transform.position;
            quaternion rootRot = NormalizeQuaternion(transform.rotation);
            float3 rootScale = SanitizeScale((float3)transform.lossyScale);

            // The flag counts as changed when no snapshot exists yet, which after a reset forces
            // one write.
            bool flagChanged = !m_HasConfigFlagSnapshot || m_LastSyncFromSourcePrefab != syncFromSourcePrefab;
            bool transformChanged = !m_HasRootTransformSnapshot ||
                                    IsRootTransformChanged(
                                        rootPos,
                                        rootRot,
                                        rootScale,
                                        m_LastRootPositionWs,
                                        m_LastRootRotationWs,
                                        m_LastRootScaleWs);
            if (!flagChanged && !transformChanged)
                return;

            var config = em.GetComponentData<BuilderGroupLightConfig>(m_ConfigEntity);
            config.syncFromSourcePrefab = syncFromSourcePrefab ? (byte)1 : (byte)0;
            if (transformChanged)
            {
                config.rootPositionWs = rootPos;
                config.rootRotationWs = rootRot;
                config.rootScaleWs = rootScale;
            }
            em.SetComponentData(m_ConfigEntity, config);
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            CacheRootTransformSnapshot(rootPos, rootRot, rootScale);
        }

        /// <summary>
        /// Picks the template mesh and material and converts the authoring data; it returns false
        /// with outputs cleared when the prefab, its authoring, the mesh or the material is
        /// missing.
        /// </summary>
        bool TryResolveTemplate(
            out BuilderGroupLightTemplateData templateData,
            out Mesh mesh,
            out Material material,
            out int subMeshIndex,
            out int layer)
        {
            templateData = default;
            mesh = null;
            material = null;
            subMeshIndex = 0;
            layer = 0;
            if (sourcePrefab == null)
                return false;

            var authoring = GetTemplateAuthoringCached();
            if (authoring == null)
            {
                Debug.LogError("[VLBE/BuilderGroupLight] sourcePrefab must have VolumeLightBeamAuthoring.");
                return false;
            }

            BeamMeshConfig cfg = VolumeLightBeamMeshGenerator.BuildConfig(authoring.data);
            // The mesh is generated from the beam config when the authoring asks for it or has no
            // mesh of its own; otherwise the authoring mesh is used unchanged.
            mesh = (authoring.generateMeshFromConfig || authoring.mesh == null)
                ? VolumeLightBeamMeshGenerator.GetOrCreateShared(cfg)
                : authoring.mesh;
            // Material priority is overrideMaterial, then the authoring's material, then an auto
            // material if allowed.
            material = overrideMaterial != null
                ? overrideMaterial
                : authoring.material;
            if (material == null && autoCreateMaterialIfMissing)
            {
                material = VolumeLightBeamMaterialUtils.GetOrCreateRuntimeAutoMaterial(
                    "VLBE_BuilderGroupLight_AutoMat",
                    authoring.data.blendingMode);
            }
            if (mesh == null || material == null)
            {
                Debug.LogError("[VLBE/BuilderGroupLight] template mesh/material is missing.");
                return false;
            }

            subMeshIndex = authoring.subMeshIndex;
            layer = authoring.layer;

            // These calls change the chosen material object itself, so any other user of the
            // override or prefab material sees the same blending, instancing and quality settings.
            VolumeLightBeamMaterialUtils.ApplyBlendingMode(material, authoring.data.blendingMode);
            material.enableInstancing = true;
            VolumeLightBeamMaterialUtils.ApplyRuntimeQuality(material);

            templateData = ConvertTemplateData(authoring.data);
            return true;
        }

        /// <summary>
        /// Parses layoutJson into m_SpawnItems; it returns false with an empty list when the text
        /// is blank or parsing yields no beams.
        /// </summary>
        bool TryBuildSpawnItems(out int spawnCount)
        {
            spawnCount = 0;
            m_SpawnItems.Clear();

            if (layoutJson == null || string.IsNullOrWhiteSpace(layoutJson.text))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] layoutJson is empty. Assign Runtime/Data/DataPosition.json or another compatible file.");
                return false;
            }

            if (!TryBuildSpawnItemsFromHierarchy(layoutJson.text, m_SpawnItems))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] Failed to parse hierarchy json.");
                return false;
            }

            spawnCount = m_SpawnItems.Count;
            return true;
        }

        /// <summary>
        /// Copies authoring data into the ECS struct: colors are converted to linear space, the
        /// skew direction is normalized with (0,0,1) as the fallback for zero length, the occlusion
        /// fade distance is clamped to at least 0, and the occlusion update interval to at least 1.
        /// </summary>
        static BuilderGroupLightTemplateData ConvertTemplateData(in BeamAuthoringData d)
        {
            return new BuilderGroupLightTemplateData
            {
                dimensions = d.dimensions,
                meshType = d.meshType,
                shaderAccuracy = d.shaderAccuracy,
                blendingMode = d.blendingMode,
                colorMode = d.colorMode,
                noiseMode = d.noiseMode,
                geomCap = d.geomCap,
                geomSides = d.geomSides,
                geomSegments = d.geomSegments,
                colorFlatLinear = ToFloat4Linear(d.flatColor),
                gradientColor0 = ToFloat4Linear(d.gradient4.color0),
                gradientColor1 = ToFloat4Linear(d.gradient4.color1),
                gradientColor2 = ToFloat4Linear(d.gradient4.color2),
                gradientColor3 = ToFloat4Linear(d.gradient4.color3),
                intensityInside = d.intensityInside,
                intensityOutside = d.intensityOutside,
                intensityMultiplier = d.intensityMultiplier,
                intensityFromAttachedLight = d.intensityFromAttachedLight,
                colorFromAttachedLight = d.colorFromAttachedLight,
                intensityAdvanced = d.intensityAdvanced,
                spotAngleFromAttachedLight = d.spotAngleFromAttachedLight,
                spotAngleDeg = d.spotAngleDeg,
                coneRadiusStart = d.coneRadiusStart,
                fallOffStart = d.fallOffStart,
                fallOffEnd = d.fallOffEnd,
                cameraClippingDistance = d.cameraClippingDistance,
                tiltFactor = (float2)d.tiltFactor,
                skewingForward = math.normalizesafe((float3)d.skewingLocalForwardDirection, new float3(0f, 0f, 1f)),
                attenuation = d.attenuation,
                attenuationBlend = d.attenuationBlend,
                fresnelPow = d.fresnelPow,
                glareFrontal = d.glareFrontal,
                glareBehind = d.glareBehind,
                depthBlendDistance = d.depthBlendDistance,
                noiseIntensity = d.noiseIntensity,
                noiseScaleUseGlobal = d.noiseScaleUseGlobal,
                noiseScaleLocal = d.noiseScaleLocal,
                noiseVelocityUseGlobal = d.noiseVelocityUseGlobal,
                noiseVelocityLocal = (float3)d.noiseVelocityLocal,
                enableCookie = d.enableCookie,
                cookieTiling = d.cookieTiling,
                cookieStrength = d.cookieStrength,
                shadowFactor = d.shadowFactor,
                enableFrustumCulling = d.enableFrustumCulling,
                fadeOutBegin = d.fadeOutBegin,
                fadeOutEnd = d.fadeOutEnd,
                enableAdditionalClippingPlane = d.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = new float4(
                    d.additionalClippingPlaneWs.x,
                    d.additionalClippingPlaneWs.y,
                    d.additionalClippingPlaneWs.z,
                    d.additionalClippingPlaneWs.w),
                enableRaycastOcclusion = d.enableRaycastOcclusion,
                occlusionLayerMask = d.occlusionLayerMask,
                occlusionConsiderTriggers = d.occlusionConsiderTriggers,
                occlusionPlaneAlignment = d.occlusionPlaneAlignment,
                occlusionPlaneOffset = d.occlusionPlaneOffset,
                occlusionFadeDistanceToSurface = math.max(0f, d.occlusionFadeDistanceToSurface),
                occlusionUpdateEveryNFrames = math.max(1, d.occlusionUpdateEveryNFrames),
                nearUpdateInterval = d.nearUpdateInterval,
                midUpdateInterval = d.midUpdateInterval,
                farUpdateInterval = d.farUpdateInterval,
                nearDistance = d.nearDistance,
                midDistance = d.midDistance,
                farDistance = d.farDistance
            };
        }

        /// <summary>
        /// Walks every group and item and emits one spawn item per beam node whose transform can be
        /// resolved. beamId counts across all groups, while beamIndexInGroup restarts at 0 per
        /// group and counts only accepted beams.
        /// </summary>
        bool TryBuildSpawnItemsFromHierarchy(string json, List<BuilderGroupLightSpawnItem> result)
        {
            result.Clear();
            if (string.IsNullOrWhiteSpace(json))
                return false;

            HierarchyExportData data;
            // JsonUtility throws on malformed JSON; the exception is logged and the layout is
            // treated as failed.
            try
            {
                data = JsonUtility.FromJson<HierarchyExportData>(json);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] Invalid hierarchy json: " + ex.Message);
                return false;
            }

            if (data?.groups == null || data.groups.Count == 0)
                return false;

            int beamId = 0;
            for (int gi = 0; gi < data.groups.Count; gi++)
            {
                HierarchyGroupData group = data.groups[gi];
                if (group == null || group.items == null || group.items.Count == 0)
                    continue;

                // Groups that resolve to None or LastLight are skipped whole, so their beams get
                // no beamId.
                CategoriesGroupLight groupType = ResolveGroupType(group.groupName, group.rootName);
                if (groupType == CategoriesGroupLight.None || groupType == CategoriesGroupLight.LastLight)
                    continue;

                // The group index gi is the fallback ID and is also stored as groupInstanceId, so
                // two groups with the same parsed ID stay distinct.
                int groupId = ResolveGroupId(group.groupName, group.rootName, gi);
                MirrorAxis mirrorAxis = ResolveMirrorAxis(group.groupName, group.rootName);
                int beamIndexInGroup = 0;
                for (int ii = 0; ii < group.items.Count; ii++)
                {
                    HierarchyItemData item = group.items[ii];
                    if (!IsLightBeamNode(item))
                        continue;

                    // The transform is relative to the group, built by folding in each parent
                    // found by parentPath.
                    if (!TryGetItemTransformInGroup(group, item, out float3 localPos, out quaternion localRot, out float3 localScale))
                        continue;

                    // The key mixes type, IDs, index and local position, so moving a beam in the
                    // JSON gives it a new key even if its index is the same.
                    int stableKey = ComputeStableKey(groupType, groupId, gi, beamIndexInGroup, localPos);
                    result.Add(new BuilderGroupLightSpawnItem
                    {
                        beamId = beamId,
                        groupId = groupId,
                        groupInstanceId = gi,
                        beamIndexInGroup = beamIndexInGroup,
                        groupType = groupType,
                        mirrorAxis = mirrorAxis,
                        stableKey = stableKey,
                        localPosition = localPos,
                        localRotation = localRot,
                        localScale = localScale
                    });

                    beamId++;
                    beamIndexInGroup++;
                }
            }

            return result.Count > 0;
        }

        /// <summary>
        /// Matches the trimmed node name against item.name or the end of item.path, ignoring case;
        /// with target "LightBeam", the path "Rig/Arm/lightbeam" matches.
        /// </summary>
        bool IsLightBeamNode(HierarchyItemData item)
        {
            if (item == null)
                return false;

            string target = string.IsNullOrWhiteSpace(lightBeamNodeName) ? "LightBeam" : lightBeamNodeName.Trim();
            if (!string.IsNullOrEmpty(item.name) &&
                string.Equals(item.name, target, StringComparison.OrdinalIgnoreCase))
                return true;

            return !string.IsNullOrEmpty(item.path) &&
                   item.path.EndsWith("/" + target, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Case-insensitive substring test; the pivot, formation and multi markers are checked
        /// before the single marker, and a name with none of them gives None and is skipped.
        /// </summary>
        static CategoriesGroupLight ResolveGroupType(string groupName, string rootName)
        {
            string source = !string.IsNullOrWhiteSpace(groupName) ? groupName : rootName;
            if (string.IsNullOrWhiteSpace(source))
                return CategoriesGroupLight.None;

            if (source.IndexOf("PIVOT_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0 ||
                source.IndexOf("FORMATION_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0 ||
                source.IndexOf("MULTI_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0)
                return CategoriesGroupLight.PivotLight;

            if (source.IndexOf("SINGLE_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0)
                return CategoriesGroupLight.SingleLight;

            return CategoriesGroupLight.None;
        }

        /// <summary>
        /// Parses the text after the last underscore as an int: "SINGLE_LIGHT_GROUP_12" gives 12,
        /// while "PIVOT_LIGHT_GROUP_2X", a trailing underscore or no underscore gives the fallback.
        /// </summary>
        static int ResolveGroupId(string groupName, string rootName, int fallback)
        {
            string source = !string.IsNullOrWhiteSpace(groupName) ? groupName : rootName;
            if (string.IsNullOrWhiteSpace(source))
                return fallback;

            int underscore = source.LastIndexOf('_');
            if (underscore < 0 || underscore >= source.Length - 1)
                return fallback;

            return int.TryParse(source.Substring(underscore + 1), out int parsed) ? parsed : fallback;
        }

        /// <summary>
        /// Needs a digit right after the last underscore and an uppercase X, Y or Z as the very
        /// last character: "MULTI_LIGHT_GROUP_2X" gives X, "..._2x" gives None, and "..._X" gives
        /// None because X is not a digit.
        /// </summary>
        static MirrorAxis ResolveMirrorAxis(string groupName, string rootName)
        {
            string source = !string.IsNullOrWhiteSpace(groupName) ? groupName : rootName;
            if (string.IsNullOrWhiteSpace(source))
                return MirrorAxis.None;

            int underscore = source.LastIndexOf('_');
            if (underscore < 0 || underscore >= source.Length - 1)
                return MirrorAxis.None;

            if (!char.IsDigit(source[underscore + 1]))
                return MirrorAxis.None;

            char suffix = source[source.Length - 1];
            switch (suffix)
            {
                case 'X': return MirrorAxis.X;
                case 'Y': return MirrorAxis.Y;
                case 'Z': return MirrorAxis.Z;
                default: return MirrorAxis.None;
            }
        }

        /// <summary>
        /// Entry point that starts the parent walk at depth 0.
        /// </summary>
        static bool TryGetItemTransformInGroup(
            HierarchyGroupData group,
            HierarchyItemData item,
            out float3 localPosition,
            out quaternion localRotation,
            out float3 localScale)
        {
            return TryGetItemTransformRecursive(group, item, 0, out localPosition, out localRotation, out localScale);
        }

        /// <summary>
        /// The outputs first get the item's own local TRS, so every early return yields a transform
        /// relative to the nearest resolved ancestor.
        /// </summary>
        static bool TryGetItemTransformRecursive(
            HierarchyGroupData group,
            HierarchyItemData item,
            int depth,
            out float3 localPosition,
            out quaternion localRotation,
            out float3 localScale)
        {
            localPosition = ToFloat3(item?.localPosition);
            localRotation = ToQuaternion(item?.localRotation);
            localScale = ToScale(item?.localScale);

            if (item == null)
                return false;

            // An item with no parentPath is a group root, and its local values are already
            // group-relative.
            if (string.IsNullOrEmpty(item.parentPath))
                return true;

            // Stops at depth 17, so at most 17 ancestor levels are folded in; this also ends
            // parent cycles longer than one step.
            if (depth > 16)
                return true;

            // A parentPath that matches no item in the same group is treated as the root, keeping
            // the item's local values.
            if (!TryFindItemByPath(group?.items, item.parentPath, out var parent))
                return true;
            // A node listing itself as parent would recurse forever, so it is treated as a root.
            if (parent == item)
                return true;

            if (!TryGetItemTransformRecursive(
                    group,
                    parent,
                    depth + 1,
                    out float3 parentPos,
                    out quaternion parentRot,
                    out float3 parentScale))
                return false;

            // Parent first, then child: the child's local TRS is carried into the parent's space.
            ComposeTransform(
                parentPos,
                parentRot,
                parentScale,
                localPosition,
                localRotation,
                localScale,
                out localPosition,
                out localRotation,
                out localScale);
            return true;
        }

        /// <summary>
        /// Linear, case-insensitive search by path that returns the first match, so duplicate paths
        /// resolve to the earliest item.
        /// </summary>
        static bool TryFindItemByPath(
            List<HierarchyItemData> items,
            string path,
            out HierarchyItemData item)
        {
            item = null;
            if (items == null || string.IsNullOrEmpty(path))
                return false;

            for (int i = 0; i < items.Count; i++)
            {
                var it = items[i];
                if (it != null && string.Equals(it.path, path, StringComparison.OrdinalIgnoreCase))
                {
                    item = it;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scales the child position per axis by the parent scale, rotates it by the parent
        /// rotation and adds the parent position. Example: parent at (1,0,0) with identity rotation
        /// and scale (2,2,2), child at (0,1,0) gives (1,2,0).
        /// </summary>
        static void ComposeTransform(
            float3 parentPos,
            quaternion parentRot,
            float3 parentScale,
            float3 childPos,
            quaternion childRot,
            float3 childScale,
            out float3 outPos,
            out quaternion outRot,
            out float3 outScale)
        {
            float3 scaledChild = new float3(childPos.x * parentScale.x, childPos.y * parentScale.y, childPos.z * parentScale.z);
            outPos = parentPos + math.mul(parentRot, scaledChild);
            outRot = math.mul(parentRot, childRot);
            // Scale is multiplied per axis and never rotated, so a rotated parent with non-uniform
            // scale combines as if the axes were aligned.
            outScale = new float3(parentScale.x * childScale.x, parentScale.y * childScale.y, parentScale.z * childScale.z);
        }

        static int ComputeStableKey(
            CategoriesGroupLight groupType,
            int groupId,
            int groupInstanceId,
            int beamIndexInGroup,
            float3 localPos)
        {
            // Uses the same multiply-by-31-then-XOR mix as the other AddHash calls; floats go in
            // through their GetHashCode.
            int h = 17;
            AddHash(ref h, (int)groupType);
            AddHash(ref h, groupId);
            AddHash(ref h, groupInstanceId);
            AddHash(ref h, beamIndexInGroup);
            AddHash(ref h, localPos.x);
            AddHash(ref h, localPos.y);
            AddHash(ref h, localPos.z);
            return h;
        }

        /// <summary>
        /// Covers only the layout text and the node name; root transform changes travel through
        /// PushConfigFlagsOnly instead.
        /// </summary>
        int ComputeLayoutHash()
        {
            int h = 17;
            AddHash(ref h, GetCachedLayoutTextHash());
            AddHash(ref h, GetCachedLightBeamNodeHash());
            return h;
        }

        /// <summary>
        /// Combines asset instance IDs, authoring switches and a hash of the beam data, so swapping
        /// any referenced asset or editing the data changes the result; unchecked lets the
        /// multiplications wrap without throwing.
        /// </summary>
        int ComputeTemplateHash()
        {
            if (sourcePrefab == null)
                return 0;

            var authoring = GetTemplateAuthoringCached();
            if (authoring == null)
                return 0;

            int h = 17;
            unchecked
            {
                h = h * 31 + sourcePrefab.GetInstanceID();
                h = h * 31 + (overrideMaterial != null ? overrideMaterial.GetInstanceID() : 0);
                h = h * 31 + (authoring.mesh != null ? authoring.mesh.GetInstanceID() : 0);
                h = h * 31 + (authoring.material != null ? authoring.material.GetInstanceID() : 0);
                h = h * 31 + authoring.subMeshIndex;
                h = h * 31 + authoring.layer;
                h = h * 31 + (authoring.generateMeshFromConfig ? 1 : 0);
                h = h * 31 + (authoring.useSharedGeneratedMesh ? 1 : 0);
                h = h * 31 + ComputeBeamDataHash(authoring.data);
            }

            return h;
        }

        /// <summary>
        /// A null asset resets the cache to 0, so assigning the same asset again later rehashes its
        /// text.
        /// </summary>
        int GetCachedLayoutTextHash()
        {
            if (layoutJson == null)
            {
                m_CachedLayoutTextAssetId = 0;
                m_CachedLayoutTextHash = 0;
                return 0;
            }

            int assetId = layoutJson.GetInstanceID();
            if (assetId != m_CachedLayoutTextAssetId)
            {
                m_CachedLayoutTextAssetId = assetId;
                m_CachedLayoutTextHash = Fnv1a(layoutJson.text ?? string.Empty);
            }

            return m_CachedLayoutTextHash;
        }

        /// <summary>
        /// Only rehashes when the effective name string differs from the cached one in an exact
        /// comparison.
        /// </summary>
        int GetCachedLightBeamNodeHash()
        {
            string target = string.IsNullOrWhiteSpace(lightBeamNodeName) ? "LightBeam" : lightBeamNodeName;
            if (!string.Equals(target, m_CachedLightBeamNodeName, StringComparison.Ordinal))
            {
                m_CachedLightBeamNodeName = target;
                m_CachedLightBeamNodeHash = Fnv1a(target);
            }

            return m_CachedLightBeamNodeHash;
        }

        /// <summary>
        /// Re-runs GetComponent when the prefab changes or the cached component reference compares
        /// equal to null in Unity's sense.
        /// </summary>
        VolumeLightBeamAuthoring GetTemplateAuthoringCached()
        {
            if (sourcePrefab == null)
            {
                m_CachedTemplateAuthoring = null;
                m_CachedTemplatePrefabId = 0;
                return null;
            }

            int prefabId = sourcePrefab.GetInstanceID();
            if (m_CachedTemplateAuthoring == null || m_CachedTemplatePrefabId != prefabId)
            {
                m_CachedTemplateAuthoring = sourcePrefab.GetComponent<VolumeLightBeamAuthoring>();
                m_CachedTemplatePrefabId = prefabId;
            }

            return m_CachedTemplateAuthoring;
        }

        /// <summary>
        /// Finds every entity with a BuilderGroupLightBeamOwner, destroys those whose builderId
        /// equals this instance ID, then the config entity, and resets all versions, hashes,
        /// snapshots and caches.
        /// </summary>
        void DestroyRuntimeConfigAndOwnedBeams()
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
                return;

            EntityManager em = world.EntityManager;
            int myId = GetInstanceID();

            var query = em.CreateEntityQuery(ComponentType.ReadOnly<BuilderGroupLightBeamOwner>());
            // The query results are copied into a temp array first, so destroying entities inside
            // the loop does not disturb the iteration, and the finally block disposes the array
            // even if a call throws.
            NativeArray<Entity> beamEntities = query.ToEntityArray(Allocator.Temp);
            try
            {
                for (int i = 0; i < beamEntities.Length; i++)
                {
                    Entity e = beamEntities[i];
                    // An entity in the copied array may already be gone by the time it is visited,
                    // so it is checked before reading its owner.
                    if (!em.Exists(e))
                        continue;
                    var owner = em.GetComponentData<BuilderGroupLightBeamOwner>(e);
                    if (owner.builderId != myId)
                        continue;
                    em.DestroyEntity(e);
                }
            }
            finally
            {
                beamEntities.Dispose();
            }

            if (m_ConfigEntity != Entity.Null && em.Exists(m_ConfigEntity))
                em.DestroyEntity(m_ConfigEntity);

            // Clearing the hashes to int.MinValue and the caches to empty makes the next
            // SyncRuntime rebuild everything from scratch.
            m_ConfigEntity = Entity.Null;
            m_LayoutVersion = 0;
            m_TemplateVersion = 0;
            m_LastLayoutHash = int.MinValue;
            m_LastTemplateHash = int.MinValue;
            m_HasConfigFlagSnapshot = false;
            m_HasRootTransformSnapshot = false;
            m_CachedLayoutTextAssetId = 0;
            m_CachedLayoutTextHash = 0;
            m_CachedLightBeamNodeName = null;
            m_CachedLightBeamNodeHash = 0;
        }

        void CacheRootTransformSnapshot(float3 pos, quaternion rot, float3 scale)
        {
            m_LastRootPositionWs = pos;
            m_LastRootRotationWs = rot;
            m_LastRootScaleWs = scale;
            m_HasRootTransformSnapshot = true;
        }

        /// <summary>
        /// Position and scale count as changed beyond a squared distance of 1e-8, that is, a move
        /// of 0.0001 units. Rotation uses the absolute dot product, so q and -q, which are the same
        /// rotation, are treated as equal.
        /// </summary>
        static bool IsRootTransformChanged(
            float3 pos,
            quaternion rot,
            float3 scale,
            float3 lastPos,
            quaternion lastRot,
            float3 lastScale)
        {
            if (math.lengthsq(pos - lastPos) > 1e-8f)
                return true;
            if (math.lengthsq(scale - lastScale) > 1e-8f)
                return true;

            return math.abs(math.dot(rot.value, lastRot.value)) < 0.9999995f;
        }

        /// <summary>
        /// Any axis with magnitude below 0.0001 becomes 1, so scale (0, 2, -0.00005) becomes (1, 2,
        /// 1); this keeps the stored root scale from collapsing geometry to zero.
        /// </summary>
        static float3 SanitizeScale(float3 scale)
        {
            if (math.abs(scale.x) < 0.0001f) scale.x = 1f;
            if (math.abs(scale.y) < 0.0001f) scale.y = 1f;
            if (math.abs(scale.z) < 0.0001f) scale.z = 1f;
            return scale;
        }

        /// <summary>
        /// Converts a Unity Quaternion component by component before normalizing.
        /// </summary>
        static quaternion NormalizeQuaternion(Quaternion rotation)
        {
            return NormalizeQuaternion(new quaternion(rotation.x, rotation.y, rotation.z, rotation.w));
        }

        /// <summary>
        /// Squared length at or below 1e-8 returns identity instead of dividing by a near-zero
        /// length.
        /// </summary>
        static quaternion NormalizeQuaternion(quaternion q)
        {
            float lenSq = math.lengthsq(q.value);
            if (lenSq <= 1e-8f)
                return quaternion.identity;
            return new quaternion(q.value / math.sqrt(lenSq));
        }

        /// <summary>
        /// Color.linear converts from gamma to linear space; the alpha is carried over as is.
        /// </summary>
        static float4 ToFloat4Linear(Color c)
        {
            var l = c.linear;
            return new float4(l.r, l.g, l.b, l.a);
        }

        /// <summary>
        /// A missing position reads as the origin.
        /// </summary>
        static float3 ToFloat3(Vector3Json data)
        {
            if (data == null)
                return float3.zero;
            return new float3(data.x, data.y, data.z);
        }

        /// <summary>
        /// A missing scale reads as (1,1,1), and near-zero axes become 1 with the same rule as
        /// SanitizeScale.
        /// </summary>
        static float3 ToScale(Vector3Json data)
        {
            if (data == null)
                return new float3(1f, 1f, 1f);

            var scale = new float3(data.x, data.y, data.z);
            if (math.abs(scale.x) < 0.0001f) scale.x = 1f;
            if (math.abs(scale.y) < 0.0001f) scale.y = 1f;
            if (math.abs(scale.z) < 0.0001f) scale.z = 1f;
            return scale;
        }

        /// <summary>
        /// Normalizes using a length threshold of 0.0001, so all-zero JSON rotations become
        /// identity.
        /// </summary>
        static quaternion ToQuaternion(QuaternionJson data)
        {
            if (data == null)
                return quaternion.identity;

            var q = new quaternion(data.x, data.y, data.z, data.w);
            float len = math.sqrt(math.lengthsq(q.value));
            if (len < 0.0001f)
                return quaternion.identity;

            float inv = 1f / len;
            return new quaternion(q.value * inv);
        }

        /// <summary>
        /// 32-bit FNV-1a over UTF-16 chars: each whole char is XORed into the hash and then
        /// multiplied by the prime. Null or empty text returns 0 instead of the offset basis.
        /// </summary>
        static int Fnv1a(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            unchecked
            {
                const uint FNV_OFFSET_BASIS_32 = 2166136261;
                const uint FNV_PRIME_32 = 16777619;
                uint hash = FNV_OFFSET_BASIS_32;
                for (int i = 0; i < text.Length; i++)
                {
                    hash ^= text[i];
                    hash *= FNV_PRIME_32;
                }

                return (int)hash;
            }
        }

        /// <summary>
        /// Folds the beam authoring fields one by one into a single hash; changing the order of
        /// these calls changes every hash value and forces a template push on the next sync.
        /// </summary>
        static int ComputeBeamDataHash(BeamAuthoringData d)
        {
            int h = 17;
            AddHash(ref h, (int)d.dimensions);
            AddHash(ref h, (int)d.meshType);
            AddHash(ref h, (int)d.shaderAccuracy);
            AddHash(ref h, (int)d.blendingMode);
            AddHash(ref h, (int)d.colorMode);
            AddHash(ref h, d.flatColor);
            AddHash(ref h, d.gradient4.color0);
            AddHash(ref h, d.gradient4.color1);
            AddHash(ref h, d.gradient4.color2);
            AddHash(ref h, d.gradient4.color3);
            AddHash(ref h, d.colorFromAttachedLight);
            AddHash(ref h, d.intensityFromAttachedLight);
            AddHash(ref h, d.intensityAdvanced);
            AddHash(ref h, d.intensityInside);
            AddHash(ref h, d.intensityOutside);
            AddHash(ref h, d.intensityMultiplier);
            AddHash(ref h, d.spotAngleFromAttachedLight);
            AddHash(ref h, d.spotAngleDeg);
            AddHash(ref h, d.coneRadiusStart);
            AddHash(ref h, d.fallOffStart);
            AddHash(ref h, d.fallOffEnd);
            AddHash(ref h, d.cameraClippingDistance);
            AddHash(ref h, d.tiltFactor);
            AddHash(ref h, d.skewingLocalForwardDirection);
            AddHash(ref h, d.geomCap);
            AddHash(ref h, d.geomSides);
            AddHash(ref h, d.geomSegments);
            AddHash(ref h, (int)d.attenuation);
            AddHash(ref h, d.attenuationBlend);
            AddHash(ref h, d.fresnelPow);
            AddHash(ref h, d.glareFrontal);
            AddHash(ref h, d.glareBehind);
            AddHash(ref h, d.depthBlendDistance);
            AddHash(ref h, (int)d.noiseMode);
            AddHash(ref h, d.noiseIntensity);
            AddHash(ref h, d.noiseScaleUseGlobal);
            AddHash(ref h, d.noiseScaleLocal);
            AddHash(ref h, d.noiseVelocityUseGlobal);
            AddHash(ref h, d.noiseVelocityLocal);
            AddHash(ref h, d.enableCookie);
            AddHash(ref h, d.cookieTiling);
            AddHash(ref h, d.cookieStrength);
            AddHash(ref h, d.shadowFactor);
            AddHash(ref h, d.enableFrustumCulling);
            AddHash(ref h, d.fadeOutBegin);
            AddHash(ref h, d.fadeOutEnd);
            AddHash(ref h, d.enableAdditionalClippingPlane);
            AddHash(ref h, d.additionalClippingPlaneWs);
            AddHash(ref h, d.enableRaycastOcclusion);
            AddHash(ref h, d.occlusionLayerMask);
            AddHash(ref h, d.occlusionConsiderTriggers);
            AddHash(ref h, (int)d.occlusionPlaneAlignment);
            AddHash(ref h, d.occlusionPlaneOffset);
            AddHash(ref h, d.occlusionFadeDistanceToSurface);
            AddHash(ref h, d.occlusionUpdateEveryNFrames);
            AddHash(ref h, d.nearUpdateInterval);
            AddHash(ref h, d.midUpdateInterval);
            AddHash(ref h, d.farUpdateInterval);
            AddHash(ref h, d.nearDistance);
            AddHash(ref h, d.midDistance);
            AddHash(ref h, d.farDistance);
            return h;
        }

        /// <summary>
        /// Each overload multiplies by 31 then XORs the value; bools count as 0 or 1, and floats go
        /// in through GetHashCode.
        /// </summary>
        static void AddHash(ref int h, int v) { h = (h * 31) ^ v; }
        static void AddHash(ref int h, bool v) { h = (h * 31) ^ (v ? 1 : 0); }
        static void AddHash(ref int h, float v) { h = (h * 31) ^ v.GetHashCode(); }
        /// <summary>
        /// Vector and color overloads feed their components in order through the float overload, so
        /// (1,2) and (2,1) hash differently.
        /// </summary>
        static void AddHash(ref int h, Vector2 v)
        {
            AddHash(ref h, v.x);
            AddHash(ref h, v.y);
        }
        static void AddHash(ref int h, Vector3 v)
        {
            AddHash(ref h, v.x);
            AddHash(ref h, v.y);
            AddHash(ref h, v.z);
        }
        static void AddHash(ref int h, Vector4 v)
        {
            AddHash(ref h, v.x);
            AddHash(ref h, v.y);
            AddHash(ref h, v.z);
            AddHash(ref h, v.w);
        }
        static void AddHash(ref int h, Color c)
        {
            AddHash(ref h, c.r);
            AddHash(ref h, c.g);
            AddHash(ref h, c.b);
            AddHash(ref h, c.a);
        }
    }
}
