/*
 * Runs during play to feed the default ECS world one configuration entity per component instance.
 * It parses the assigned layout text into spawn items and turns a prefab's beam authoring data
 * into template data plus a mesh and material, writing both onto that entity for ECS systems to
 * consume. SyncRuntime compares cached hashes of the layout text and of the template inputs, so
 * buffers are rewritten only on change; otherwise just the boolean flags are refreshed. Each push
 * bumps a version counter and sets a dirty byte. Disabling destroys the config entity and every
 * beam entity whose owner id matches this instance.
 */
using System;
using System.Collections.Generic;
using Elrenex.GPUInstancing;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using VolumetricLightBeamEntity;
using StagelightEntitySystemRefactor;
using Debug = UnityEngine.Debug;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Applies stage light layout changes at runtime.
    /// - Layout: loads stage_light_layout.json and pushes spawn rules into ECS.
    /// - Template: reads a prefab with VolumeLightBeamAuthoring and pushes mesh/material/data into ECS.
    /// - Does not create one GameObject per beam.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BuilderGroupLightAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Its text hash is cached against this asset's instance id, so assigning a different asset
        /// triggers a rehash, while SetLayoutJson clears the cache explicitly.
        /// </summary>
        [Header("Layout")]
        public TextAsset layoutJson;

        /// <summary>
        /// Searched for a VolumeLightBeamAuthoring on its root first, then in children including
        /// inactive ones; without one, template resolution logs an error and fails.
        /// </summary>
        [Header("Template")]
        public GameObject sourcePrefab;
        /// <summary>
        /// Takes precedence over the authoring's material; its instance id is part of the template
        /// hash, so swapping it changes the hash and a push follows once the template is resolved.
        /// </summary>
        public Material overrideMaterial;
        /// <summary>
        /// Consulted only when neither the override nor the authoring material exists; the runtime
        /// material is requested under a fixed name with the beam's blending mode.
        /// </summary>
        public bool autoCreateMaterialIfMissing = true;

        [Header("Runtime")]
        public bool buildOnStart = true;
        /// <summary>
        /// When true, every sync recomputes the template hash, so edits to the prefab's beam data
        /// are picked up; when false, the template is resolved only when forced or never yet
        /// pushed.
        /// </summary>
        public bool syncFromSourcePrefab = true;
        /// <summary>
        /// Gates Update's periodic polling when running in the editor; the initial sync is not
        /// affected.
        /// </summary>
        public bool syncInEditorPlayMode = true;
        /// <summary>
        /// Gates Update's periodic polling in a player build; the initial sync is not affected.
        /// </summary>
        public bool syncInPlayerBuild = false;
        /// <summary>
        /// Copied into the config as a byte flag; it is part of the template hash, and a change
        /// seen by PushConfigFlagsOnly also marks the template dirty.
        /// </summary>
        public bool IsActiveAllLightAfterBuilder = true;
        /// <summary>
        /// Update syncs only on frames whose Time.frameCount is a multiple of this value; with 3,
        /// frames 3, 6 and 9 sync.
        /// </summary>
        [Min(1)]
        public int syncEveryNFrames = 1;

        [Header("Shader Components")]
        public bool bindShaderComponents = true;
        /// <summary>
        /// Filled in lazily by ResolveShaderEnvironmentController when left empty, first from this
        /// GameObject, then by a scene-wide search.
        /// </summary>
        public VFX_EnvironmentController shaderEnvironmentController;
        /// <summary>
        /// Permits the scene-wide search, which also looks at inactive objects.
        /// </summary>
        public bool autoFindShaderEnvironmentController = true;
        /// <summary>
        /// When set, target names are searched only under this transform; when null, under every
        /// root object of this GameObject's scene.
        /// </summary>
        public Transform shaderTargetRoot;
        /// <summary>
        /// Controls both whether inactive transforms can match a target name and whether inactive
        /// renderers under a matched target are collected.
        /// </summary>
        public bool includeInactiveShaderTargets = true;

        [Header("Performance")]
        public bool bypassCpuVisibilityForStageLights = true;
        /// <summary>
        /// Master switch for ApplyPerformanceTemplateOverrides; when false, none of the settings
        /// from maxGeomSides through disableTemplateRaycastOcclusion alter the beam data.
        /// </summary>
        public bool clampTemplateForVr = true;
        /// <summary>
        /// Upper clamp for the template's side count; sides below 3 are raised to 3 regardless.
        /// </summary>
        [Min(3)]
        public int maxGeomSides = 10;
        /// <summary>
        /// Upper clamp for the template's segment count; segments below 1 are raised to 1.
        /// </summary>
        [Min(1)]
        public int maxGeomSegments = 3;
        /// <summary>
        /// Turns the geometry cap off; once the cap is off, from here or from the prefab itself, a
        /// side count of 8 or fewer also zeroes coneRadiusStart.
        /// </summary>
        public bool forceNoGeomCap;
        public bool forceFastShaderAccuracy = true;
        public bool disableTemplateNoise = true;
        public bool disableTemplateCookieAndShadow = true;
        public bool disableTemplateRaycastOcclusion = true;

        [Header("Debug")]
        public bool debugLogConeRadius;

        /// <summary>
        /// The one entity holding config, template data, template references and the spawn buffer;
        /// EnsureConfigEntity recreates it when it is null or no longer exists.
        /// </summary>
        private Entity m_ConfigEntity = Entity.Null;
        /// <summary>
        /// Incremented on each layout push and written into the config so consumers can tell a new
        /// layout arrived; reset to 0 when the config is destroyed.
        /// </summary>
        private int m_LayoutVersion;
        /// <summary>
        /// Incremented on each template push; SetLayoutJson treats 0 as "no template pushed yet"
        /// and forces one along with the layout.
        /// </summary>
        private int m_TemplateVersion;
        /// <summary>
        /// int.MinValue marks "nothing pushed", so the first comparison against a computed hash
        /// differs and a push follows.
        /// </summary>
        private int m_LastLayoutHash = int.MinValue;
        /// <summary>
        /// Same sentinel for the template; SyncRuntime also resolves the template whenever this
        /// still holds int.MinValue.
        /// </summary>
        private int m_LastTemplateHash = int.MinValue;
        /// <summary>
        /// Snapshot of the flags last written to ECS; PushConfigFlagsOnly compares against these
        /// fields to skip redundant writes.
        /// </summary>
        private bool m_HasConfigFlagSnapshot;
        private bool m_LastSyncFromSourcePrefab;
        private bool m_LastBypassCpuVisibility;
        private bool m_LastIsActiveAllLightAfterBuilder;
        private bool m_LastDebugLogConeRadius;
        /// <summary>
        /// Guards the single forced initial sync; cleared on disable and by CleanupRuntime so the
        /// next enable or Update rebuilds.
        /// </summary>
        private bool m_HasStartedRuntimeSync;

        /// <summary>
        /// Scratch list reused across parses; TryBuildSpawnItems fills it and PushLayoutToEcs
        /// copies it into the ECS buffer, so within a sync the first must run before the second.
        /// </summary>
        private readonly List<BuilderGroupLightSpawnItem> m_SpawnItems = new List<BuilderGroupLightSpawnItem>(1024);
        /// <summary>
        /// Name-to-transform lookups, misses included as null, cleared at the start of each binding
        /// pass so scene changes between layout pushes are seen.
        /// </summary>
        private readonly Dictionary<string, Transform> m_ShaderTargetCache = new Dictionary<string, Transform>(128);
        /// <summary>
        /// Layout text hash cached against the asset's instance id, so unchanged assets are not
        /// rehashed each poll.
        /// </summary>
        private int m_CachedLayoutTextAssetId;
        private int m_CachedLayoutTextHash;
        /// <summary>
        /// Authoring lookup cached against the prefab's instance id.
        /// </summary>
        private int m_CachedTemplatePrefabId;
        private VolumetricLightBeamEntity.VolumeLightBeamAuthoring m_CachedTemplateAuthoring;
        /// <summary>
        /// Limits the missing-controller warning to one until a controller is found again.
        /// </summary>
        private bool m_LoggedMissingShaderEnvironmentController;

        /// <summary>
        /// Both Start and OnEnable try the initial sync because the default world may not exist yet
        /// at either point; the flag lets only the first success run, and Update keeps retrying.
        /// </summary>
        private void Start()
        {
            TryInitialRuntimeSync();
        }

        /// <summary>
        /// Reapplies the same minimums as the Min attributes: sides at least 3, segments and sync
        /// interval at least 1.
        /// </summary>
        private void OnValidate()
        {
            syncEveryNFrames = math.max(1, syncEveryNFrames);
            maxGeomSides = math.max(3, maxGeomSides);
            maxGeomSegments = math.max(1, maxGeomSegments);
        }

        private void OnEnable()
        {
            TryInitialRuntimeSync();
        }

        /// <summary>
        /// The start flag is cleared even outside play mode; ECS entities are torn down only while
        /// playing.
        /// </summary>
        private void OnDisable()
        {
            m_HasStartedRuntimeSync = false;
            if (!Application.isPlaying) return;
            DestroyRuntimeConfigAndOwnedBeams();
        }

        private void Update()
        {
            // Until a world exists, each frame retries the initial sync; after that, ordinary
            // syncs are throttled below.
            if (!Application.isPlaying) return;
            if (buildOnStart && !m_HasStartedRuntimeSync) TryInitialRuntimeSync();

            // Polling is gated separately for the editor and for player builds; the initial sync
            // above runs either way.
            if (Application.isEditor && !syncInEditorPlayMode) return;
            if (!Application.isEditor && !syncInPlayerBuild) return;

            // Clamped again in case the field was set below 1 at runtime; with interval 4, frames
            // 4, 8 and 12 sync.
            int interval = math.max(1, syncEveryNFrames);
            if ((Time.frameCount % interval) != 0) return;
            SyncRuntime(false, false);
        }

        /// <summary>
        /// The flag is set before syncing, so a sync that fails to parse or resolve is not retried
        /// by this path; the periodic syncs still retry because the hashes keep their sentinel
        /// values.
        /// </summary>
        private void TryInitialRuntimeSync()
        {
            if (!Application.isPlaying || !buildOnStart || m_HasStartedRuntimeSync) return;
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return;
            m_HasStartedRuntimeSync = true;
            SyncRuntime(true, true);
        }

        /// <summary>
        /// Forces a layout reparse and push even when the hash matches; the template is pushed only
        /// if its hash changed and it is eligible to resolve.
        /// </summary>
        [ContextMenu("BuilderGroupLight/Rebuild Layout")]
        public void RebuildLayout()
        {
            if (!Application.isPlaying) return;
            SyncRuntime(true, false);
        }

        /// <summary>
        /// Forces both layout and template to be rebuilt and pushed, whatever the hashes say.
        /// </summary>
        [ContextMenu("BuilderGroupLight/Rebuild All")]
        public void RebuildAll()
        {
            if (!Application.isPlaying) return;
            SyncRuntime(true, true);
        }

        /// <summary>
        /// Clears the start flag after destroying, so a later Update with buildOnStart set performs
        /// a fresh forced build.
        /// </summary>
        public void CleanupRuntime()
        {
            if (!Application.isPlaying) return;
            DestroyRuntimeConfigAndOwnedBeams();
            m_HasStartedRuntimeSync = false;
        }

        /// <summary>
        /// Forces only the template; the layout is still pushed if its text hash changed.
        /// </summary>
        [ContextMenu("BuilderGroupLight/Sync Template")]
        public void SyncTemplate()
        {
            if (!Application.isPlaying) return;
            SyncRuntime(false, true);
        }

        /// <summary>
        /// Parses into the caller's list without touching m_SpawnItems, the hashes or the ECS
        /// world; the parser's hash output is discarded.
        /// </summary>
        public bool TryBuildSpawnSnapshot(List<BuilderGroupLightSpawnItem> result, out StageLightLayoutData layout)
        {
            result.Clear();
            layout = null;
            // The caller's list is cleared first, so on failure it is empty and layout is null.
            if (layoutJson == null || string.IsNullOrWhiteSpace(layoutJson.text)) return false;
            return BuilderGroupLightJsonModel.TryParseLayout(layoutJson.text, result, out layout, out _);
        }

        /// <summary>
        /// Rejects a null or blank asset and keeps the current layout in place.
        /// </summary>
        public bool SetLayoutJson(TextAsset layout, bool rebuildNow = true)
        {
            if (layout == null || string.IsNullOrWhiteSpace(layout.text))
                return false;

            layoutJson = layout;
            // Clearing the cache makes the next sync reparse even when the same asset is
            // reassigned.
            InvalidateLayoutCache();
            if (Application.isPlaying && rebuildNow)
                SyncRuntime(true, m_TemplateVersion <= 0);
            return true;
        }

        /// <summary>
        /// Central sync step behind every entry point. Layout and template each push only when
        /// forced or when their hash differs from the last pushed one; when neither pushes, only
        /// the flags are written, since each push already writes the flags itself.
        /// </summary>
        private void SyncRuntime(bool forceLayout, bool forceTemplate)
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return;

            EntityManager em = world.EntityManager;
            // Creating the entity up front lets the push methods find it; a new entity starts with
            // both dirty bytes set.
            EnsureConfigEntity(em);

            bool layoutUpdated = false;
            bool templateUpdated = false;

            int currentLayoutHash = ComputeLayoutHash();
            if (forceLayout || currentLayoutHash != m_LastLayoutHash)
            {
                // On failure nothing is pushed, the ECS buffer keeps its previous items, and
                // m_LastLayoutHash keeps its old value, so a still-mismatching hash retries on the
                // next sync.
                if (TryBuildSpawnItems(out int spawnCount, out int layoutHash, out StageLightLayoutData parsedLayout))
                {
                    PushLayoutToEcs(em, layoutHash, spawnCount);
                    // Renderer binding follows successful layout pushes only, never template
                    // pushes.
                    BindShaderComponentsFromLayout(parsedLayout);
                    m_LastLayoutHash = layoutHash;
                    layoutUpdated = true;
                }
            }

            // Resolves when forced, when live prefab sync is on, or when no template was ever
            // pushed; otherwise the template hash is not even computed.
            bool templateShouldResolve = forceTemplate || syncFromSourcePrefab || m_LastTemplateHash == int.MinValue;
            if (templateShouldResolve)
            {
                int currentTemplateHash = ComputeTemplateHash();
                if (forceTemplate || currentTemplateHash != m_LastTemplateHash)
                {
                    // On failure the last hash is kept, so the next eligible sync tries again.
                    if (TryResolveTemplate(out BuilderGroupLightTemplateData templateData, out Mesh templateMesh, out Material templateMaterial, out int subMeshIndex, out int layer))
                    {
                        PushTemplateToEcs(em, currentTemplateHash, templateData, templateMesh, templateMaterial, subMeshIndex, layer);
                        m_LastTemplateHash = currentTemplateHash;
                        templateUpdated = true;
                    }
                }
            }

            if (!layoutUpdated && !templateUpdated)
            {
                PushConfigFlagsOnly(em);
            }
        }

        /// <summary>
        /// Reuses the entity while it exists; otherwise creates one with zeroed versions and
        /// hashes, both dirty bytes set, empty template components and an empty spawn buffer, and
        /// records the flags it wrote as the snapshot.
        /// </summary>
        private void EnsureConfigEntity(EntityManager em)
        {
            if (m_ConfigEntity != Entity.Null && em.Exists(m_ConfigEntity)) return;

            // builderId is this instance id, the same value DestroyRuntimeConfigAndOwnedBeams
            // matches against beam owners.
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
                bypassCpuVisibility = bypassCpuVisibilityForStageLights ? (byte)1 : (byte)0,
                activeAllLightsAfterBuilder = IsActiveAllLightAfterBuilder ? (byte)1 : (byte)0,
                debugLogConeRadius = debugLogConeRadius ? (byte)1 : (byte)0
            });
            em.AddComponentData(m_ConfigEntity, new BuilderGroupLightTemplateData());
            em.AddComponentObject(m_ConfigEntity, new BuilderGroupLightTemplateRef());
            em.AddBuffer<BuilderGroupLightSpawnItem>(m_ConfigEntity);
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            m_LastBypassCpuVisibility = bypassCpuVisibilityForStageLights;
            m_LastIsActiveAllLightAfterBuilder = IsActiveAllLightAfterBuilder;
            m_LastDebugLogConeRadius = debugLogConeRadius;
        }

        /// <summary>
        /// Replaces the whole spawn buffer with m_SpawnItems rather than diffing, then bumps the
        /// layout version and rewrites the flags. spawnCount is the beam total from
        /// TryBuildSpawnItems, not the item count.
        /// </summary>
        private void PushLayoutToEcs(EntityManager em, int layoutHash, int spawnCount)
        {
            if (m_ConfigEntity == Entity.Null || !em.Exists(m_ConfigEntity)) return;

            DynamicBuffer<BuilderGroupLightSpawnItem> buffer = em.GetBuffer<BuilderGroupLightSpawnItem>(m_ConfigEntity);
            // Clearing first means a shorter layout leaves no stale items behind.
            buffer.Clear();

            for (int i = 0; i < m_SpawnItems.Count; i++)
            {
                buffer.Add(m_SpawnItems[i]);
            }

            m_LayoutVersion++;

            // Read-modify-write keeps the template fields of the config intact.
            BuilderGroupLightConfig config = em.GetComponentData<BuilderGroupLightConfig>(m_ConfigEntity);
            config.builderId = GetInstanceID();
            config.layoutVersion = m_LayoutVersion;
            config.layoutHash = layoutHash;
            config.spawnCount = spawnCount;
            config.layoutDirty = 1;
            config.syncFromSourcePrefab = syncFromSourcePrefab ? (byte)1 : (byte)0;
            config.bypassCpuVisibility = bypassCpuVisibilityForStageLights ? (byte)1 : (byte)0;
            config.activeAllLightsAfterBuilder = IsActiveAllLightAfterBuilder ? (byte)1 : (byte)0;
            config.debugLogConeRadius = debugLogConeRadius ? (byte)1 : (byte)0;
            em.SetComponentData(m_ConfigEntity, config);
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            m_LastBypassCpuVisibility = bypassCpuVisibilityForStageLights;
            m_LastIsActiveAllLightAfterBuilder = IsActiveAllLightAfterBuilder;
            m_LastDebugLogConeRadius = debugLogConeRadius;
        }

        /// <summary>
        /// Writes the struct template data and the managed mesh and material reference onto the
        /// config, adding each component if it is missing, then bumps the template version and
        /// marks it dirty.
        /// </summary>
        private void PushTemplateToEcs(EntityManager em,
            int templateHash,
            in BuilderGroupLightTemplateData templateData,
            Mesh templateMesh,
            Material templateMaterial,
            int subMeshIndex,
            int layer)
        {
            if (m_ConfigEntity == Entity.Null || !em.Exists(m_ConfigEntity)) return;

            if (!em.HasComponent<BuilderGroupLightTemplateData>(m_ConfigEntity))
                em.AddComponentData(m_ConfigEntity, templateData);
            else
                em.SetComponentData(m_ConfigEntity, templateData);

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
                // The existing managed reference object is updated field by field rather than
                // replaced.
                BuilderGroupLightTemplateRef templateRef = em.GetComponentObject<BuilderGroupLightTemplateRef>(m_ConfigEntity);
                templateRef.mesh = templateMesh;
                templateRef.material = templateMaterial;
                templateRef.subMeshIndex = subMeshIndex;
                templateRef.layer = layer;
            }

            m_TemplateVersion++;

            BuilderGroupLightConfig config = em.GetComponentData<BuilderGroupLightConfig>(m_ConfigEntity);
            config.builderId = GetInstanceID();
            config.templateVersion = m_TemplateVersion;
            config.templateHash = templateHash;
            config.templateDirty = 1;
            config.syncFromSourcePrefab = syncFromSourcePrefab ? (byte)1 : (byte)0;
            config.bypassCpuVisibility = bypassCpuVisibilityForStageLights ? (byte)1 : (byte)0;
            config.activeAllLightsAfterBuilder = IsActiveAllLightAfterBuilder ? (byte)1 : (byte)0;
            config.debugLogConeRadius = debugLogConeRadius ? (byte)1 : (byte)0;
            em.SetComponentData(m_ConfigEntity, config);
            DebugLogConeRadius("pushed template to ecs", templateData, templateMesh, templateMaterial);
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            m_LastBypassCpuVisibility = bypassCpuVisibilityForStageLights;
            m_LastIsActiveAllLightAfterBuilder = IsActiveAllLightAfterBuilder;
            m_LastDebugLogConeRadius = debugLogConeRadius;
        }

        /// <summary>
        /// Skips the write when all four flags match the snapshot. A change in visibility bypass or
        /// activate-all also sets templateDirty without changing any version; changes to
        /// syncFromSourcePrefab or debugLogConeRadius only update the flags.
        /// </summary>
        private void PushConfigFlagsOnly(EntityManager em)
        {
            if (m_ConfigEntity == Entity.Null || !em.Exists(m_ConfigEntity)) return;
            if (m_HasConfigFlagSnapshot &&
                m_LastSyncFromSourcePrefab == syncFromSourcePrefab &&
                m_LastBypassCpuVisibility == bypassCpuVisibilityForStageLights &&
                m_LastIsActiveAllLightAfterBuilder == IsActiveAllLightAfterBuilder &&
                m_LastDebugLogConeRadius == debugLogConeRadius)
                return;

            BuilderGroupLightConfig config = em.GetComponentData<BuilderGroupLightConfig>(m_ConfigEntity);
            config.syncFromSourcePrefab = syncFromSourcePrefab ? (byte)1 : (byte)0;
            config.bypassCpuVisibility = bypassCpuVisibilityForStageLights ? (byte)1 : (byte)0;
            config.activeAllLightsAfterBuilder = IsActiveAllLightAfterBuilder ? (byte)1 : (byte)0;
            config.debugLogConeRadius = debugLogConeRadius ? (byte)1 : (byte)0;
            // This reads the old snapshot, so it must run before the snapshot fields are
            // overwritten below.
            if (m_LastBypassCpuVisibility != bypassCpuVisibilityForStageLights ||
                m_LastIsActiveAllLightAfterBuilder != IsActiveAllLightAfterBuilder)
                config.templateDirty = 1;
            em.SetComponentData(m_ConfigEntity, config);
            m_HasConfigFlagSnapshot = true;
            m_LastSyncFromSourcePrefab = syncFromSourcePrefab;
            m_LastBypassCpuVisibility = bypassCpuVisibilityForStageLights;
            m_LastIsActiveAllLightAfterBuilder = IsActiveAllLightAfterBuilder;
            m_LastDebugLogConeRadius = debugLogConeRadius;
        }

        /// <summary>
        /// Clears the scratch list first, so after any failure m_SpawnItems is empty while the ECS
        /// buffer keeps its previous contents.
        /// </summary>
        private bool TryBuildSpawnItems(out int spawnCount, out int layoutHash, out StageLightLayoutData layout)
        {
            spawnCount = 0;
            layoutHash = 0;
            layout = null;
            m_SpawnItems.Clear();

            if (layoutJson == null || string.IsNullOrWhiteSpace(layoutJson.text))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] layoutJson is empty.");
                return false;
            }

            if (!BuilderGroupLightJsonModel.TryParseLayout(layoutJson.text, m_SpawnItems, out layout, out layoutHash))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] Failed to parse stage_light_layout.json.");
                return false;
            }

            for (int i = 0; i < m_SpawnItems.Count; i++)
            {
                // Each item counts for at least one beam: items with beamCount 2, 0 and 5 give 2 +
                // 1 + 5 = 8.
                spawnCount += math.max(1, m_SpawnItems[i].beamCount);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the controller's renderer registrations from scratch: it clears the target
        /// cache and the controller's targets, gathers renderers per material key by one of two
        /// paths, then registers each key's list. Layouts with both data and sceneObjects take the
        /// scene-object path; all others take the per-layer component path.
        /// </summary>
        private void BindShaderComponentsFromLayout(StageLightLayoutData layout)
        {
            // A null layers list skips binding, even when the scene-object path would otherwise
            // apply.
            if (!bindShaderComponents || layout == null || layout.layers == null)
                return;

            VFX_EnvironmentController controller = ResolveShaderEnvironmentController();
            if (controller == null)
            {
                if (!m_LoggedMissingShaderEnvironmentController)
                {
                    m_LoggedMissingShaderEnvironmentController = true;
                    Debug.LogWarning("[VLBE/BuilderGroupLight] Shader components parsed but no VFX_EnvironmentController was found.");
                }
                return;
            }

            // Resetting the flag lets the warning appear again if the controller later goes
            // missing.
            m_LoggedMissingShaderEnvironmentController = false;
            m_ShaderTargetCache.Clear();
            // Registrations are cleared before gathering, so a layout with no shader entries
            // leaves the controller with none.
            controller.ClearRegisteredRendererTargets();
            Dictionary<string, List<Renderer>> renderersByMaterial = new Dictionary<string, List<Renderer>>();
            int shaderComponentCount = 0;
            int shaderTargetCount = 0;

            if (layout.data != null && layout.sceneObjects != null)
            {
                BindShaderSceneObjectsFromLayout(layout, renderersByMaterial, ref shaderComponentCount, ref shaderTargetCount);
            }
            else
            {
                BindShaderComponentsFromComponentLayout(layout, renderersByMaterial, ref shaderComponentCount, ref shaderTargetCount);
            }

            int rendererTargetMaterialCount = 0;
            // Keys with empty renderer lists are registered too, for example when a target name
            // matched no scene object.
            foreach (KeyValuePair<string, List<Renderer>> kv in renderersByMaterial)
            {
                rendererTargetMaterialCount += controller.RegisterRendererTargets(kv.Key, kv.Value);
            }

        }

        /// <summary>
        /// First collects the child ids of every group named by any layer, matching group ids after
        /// trimming; then registers each scene object whose type is "shader", ignoring case. If no
        /// child ids were collected, no filter applies and every shader object is bound.
        /// </summary>
        private void BindShaderSceneObjectsFromLayout(StageLightLayoutData layout,
            Dictionary<string, List<Renderer>> renderersByMaterial,
            ref int shaderComponentCount,
            ref int shaderTargetCount)
        {
            HashSet<string> boundIds = new HashSet<string>(StringComparer.Ordinal);
            if (layout.groups != null && layout.layers != null)
            {
                Dictionary<string, StageLightSceneGroupData> groupsById = new Dictionary<string, StageLightSceneGroupData>(StringComparer.Ordinal);
                for (int i = 0; i < layout.groups.Count; i++)
                {
                    StageLightSceneGroupData group = layout.groups[i];
                    if (group == null || string.IsNullOrWhiteSpace(group.id)) continue;
                    // A later group with the same trimmed id replaces an earlier one.
                    groupsById[group.id.Trim()] = group;
                }

                for (int layerIndex = 0; layerIndex < layout.layers.Count; layerIndex++)
                {
                    StageLightLayerData layer = layout.layers[layerIndex];
                    if (layer?.groups == null) continue;
                    for (int groupIndex = 0; groupIndex < layer.groups.Count; groupIndex++)
                    {
                        string groupId = layer.groups[groupIndex]?.Trim();
                        if (string.IsNullOrWhiteSpace(groupId)) continue;
                        if (!groupsById.TryGetValue(groupId, out StageLightSceneGroupData group)) continue;
                        if (group.children == null) continue;
                        for (int childIndex = 0; childIndex < group.children.Count; childIndex++)
                        {
                            string childId = group.children[childIndex]?.Trim();
                            if (string.IsNullOrWhiteSpace(childId)) continue;
                            boundIds.Add(childId);
                        }
                    }
                }
            }

            for (int i = 0; i < layout.sceneObjects.Count; i++)
            {
                StageLightSceneObjectData sceneObject = layout.sceneObjects[i];
                if (sceneObject == null || !string.Equals(sceneObject.type, "shader", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Membership is an ordinal match of the untrimmed scene object id against the
                // trimmed child ids.
                if (boundIds.Count > 0 && !boundIds.Contains(sceneObject.id))
                    continue;

                // Counted before the name check, so shader objects lacking a material key or id
                // still count as components.
                shaderComponentCount++;
                // key wins over materialName; FirstNonEmpty returns an empty string rather than
                // null, so Trim always has a string to work on.
                string materialName = FirstNonEmpty(sceneObject.key, sceneObject.materialName).Trim();
                if (string.IsNullOrWhiteSpace(materialName) || string.IsNullOrWhiteSpace(sceneObject.id))
                    continue;

                // The untrimmed id is the name looked up in the scene.
                RegisterShaderTargetRenderer(renderersByMaterial, materialName, sceneObject.id, ref shaderTargetCount);
            }

        }

        /// <summary>
        /// Walks every layer's components, takes those whose integer type equals
        /// StageLightComponentType.Shader, and registers each named target under the trimmed
        /// material key.
        /// </summary>
        private void BindShaderComponentsFromComponentLayout(StageLightLayoutData layout,
            Dictionary<string, List<Renderer>> renderersByMaterial,
            ref int shaderComponentCount,
            ref int shaderTargetCount)
        {
            for (int layerIndex = 0; layerIndex < layout.layers.Count; layerIndex++)
            {
                StageLightLayerData layer = layout.layers[layerIndex];
                if (layer?.components == null) continue;

                for (int componentIndex = 0; componentIndex < layer.components.Count; componentIndex++)
                {
                    StageLightComponentData comp = layer.components[componentIndex];
                    if (comp == null || comp.type != (int)StageLightComponentType.Shader) continue;

                    shaderComponentCount++;
                    string materialName = FirstNonEmpty(comp.key, comp.materialName);
                    if (string.IsNullOrWhiteSpace(materialName) || comp.targets == null) continue;

                    // The key's list is created before targets are checked, so a shader component
                    // whose targets are all blank still leaves an empty entry.
                    string materialKey = materialName.Trim();
                    if (!renderersByMaterial.TryGetValue(materialKey, out List<Renderer> renderers))
                    {
                        renderers = new List<Renderer>();
                        renderersByMaterial.Add(materialKey, renderers);
                    }

                    for (int targetIndex = 0; targetIndex < comp.targets.Count; targetIndex++)
                    {
                        StageLightShaderTargetData target = comp.targets[targetIndex];
                        if (target == null || string.IsNullOrWhiteSpace(target.name)) continue;

                        // Target names are trimmed here, unlike the scene-object path.
                        RegisterShaderTargetRenderer(renderersByMaterial, materialKey, target.name.Trim(), ref shaderTargetCount);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every Renderer under the named transform, the transform itself included, to the
        /// key's list while skipping duplicates, so a renderer reached from two targets under one
        /// key appears once. shaderTargetCount counts only targets that yielded at least one
        /// renderer.
        /// </summary>
        private void RegisterShaderTargetRenderer(Dictionary<string, List<Renderer>> renderersByMaterial,
            string materialName,
            string targetName,
            ref int shaderTargetCount)
        {
            // The key is added before the lookup, so a failed lookup still leaves the key with an
            // empty list.
            if (!renderersByMaterial.TryGetValue(materialName, out List<Renderer> renderers))
            {
                renderers = new List<Renderer>();
                renderersByMaterial.Add(materialName, renderers);
            }

            Transform target = FindShaderTarget(targetName);
            if (target == null)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader target not found in scene. materialName={materialName} target={targetName}");
                return;
            }

            Renderer[] found = target.GetComponentsInChildren<Renderer>(includeInactiveShaderTargets);
            if (found == null || found.Length == 0)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader target has no Renderer. materialName={materialName} target={targetName}");
                return;
            }

            for (int i = 0; i < found.Length; i++)
            {
                Renderer renderer = found[i];
                if (renderer != null && !renderers.Contains(renderer))
                    renderers.Add(renderer);
            }
            shaderTargetCount++;
        }

        /// <summary>
        /// Lookup order: the assigned field, a controller on this GameObject, then, if auto-find is
        /// on, the first one found anywhere including inactive objects. Any hit is stored back in
        /// the field, so later calls return it directly.
        /// </summary>
        private VFX_EnvironmentController ResolveShaderEnvironmentController()
        {
            if (shaderEnvironmentController != null)
                return shaderEnvironmentController;

            shaderEnvironmentController = GetComponent<VFX_EnvironmentController>();
            if (shaderEnvironmentController != null || !autoFindShaderEnvironmentController)
                return shaderEnvironmentController;

            shaderEnvironmentController = FindObjectOfType<VFX_EnvironmentController>(true);
            return shaderEnvironmentController;
        }

        /// <summary>
        /// Memoizes results by exact name, misses included, until the next binding pass clears the
        /// cache. If the full name fails and starts with "go_" in any case, the rest is tried:
        /// "go_Truss" falls back to "Truss".
        /// </summary>
        private Transform FindShaderTarget(string targetName)
        {
            if (string.IsNullOrWhiteSpace(targetName)) return null;
            if (m_ShaderTargetCache.TryGetValue(targetName, out Transform cached))
                return cached;

            Transform found = FindShaderTargetBySceneName(targetName);
            if (found == null && targetName.StartsWith("go_", StringComparison.OrdinalIgnoreCase))
                found = FindShaderTargetBySceneName(targetName.Substring("go_".Length));

            // A cached null means a repeated missing name is searched once per pass, yet each
            // registration for it still logs a warning.
            m_ShaderTargetCache[targetName] = found;
            return found;
        }

        /// <summary>
        /// Without a root, only this GameObject's own scene is searched, root objects in order,
        /// stopping at the first match; objects in other loaded scenes are not found.
        /// </summary>
        private Transform FindShaderTargetBySceneName(string targetName)
        {
            Transform found = null;
            if (shaderTargetRoot != null)
            {
                found = FindChildTransformByName(shaderTargetRoot, targetName, includeInactiveShaderTargets);
            }
            else
            {
                Scene scene = gameObject.scene;
                if (scene.IsValid())
                {
                    GameObject[] roots = scene.GetRootGameObjects();
                    for (int i = 0; i < roots.Length && found == null; i++)
                    {
                        GameObject root = roots[i];
                        if (root == null) continue;
                        found = FindChildTransformByName(root.transform, targetName, includeInactiveShaderTargets);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the first argument that is not null or whitespace, untrimmed; when all are blank
        /// it returns an empty string, never null.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            if (values == null) return string.Empty;
            for (int i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(values[i])) return values[i];
            }
            return string.Empty;
        }

        /// <summary>
        /// Ordinal, case-sensitive name match: the root is checked first, then its descendants in
        /// the order GetComponentsInChildren returns them, and the first hit wins when names
        /// repeat.
        /// </summary>
        private static Transform FindChildTransformByName(Transform root, string targetName, bool includeInactive)
        {
            if (root == null) return null;
            if (string.Equals(root.name, targetName, StringComparison.Ordinal)) return root;

            Transform[] all = root.GetComponentsInChildren<Transform>(includeInactive);
            for (int i = 0; i < all.Length; i++)
            {
                Transform t = all[i];
                if (t != null && string.Equals(t.name, targetName, StringComparison.Ordinal))
                    return t;
            }

            return null;
        }

        /// <summary>
        /// Builds the template in stages: copy the authoring data, apply performance overrides,
        /// pick mesh and material, adjust the material, then convert. The overridden data drives
        /// both the mesh config and the converted template, so a generated mesh matches the clamped
        /// sides and segments.
        /// </summary>
        private bool TryResolveTemplate(out BuilderGroupLightTemplateData templateData,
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

            if (sourcePrefab == null) return false;

            VolumetricLightBeamEntity.VolumeLightBeamAuthoring authoring = GetTemplateAuthoringCached();
            if (authoring == null)
            {
                Debug.LogError("[VLBE/BuilderGroupLight] sourcePrefab must contain VolumeLightBeamAuthoring.");
                return false;
            }

            VolumetricLightBeamEntity.BeamAuthoringData beamData = authoring.data;
            DebugLogConeRadius("source prefab", beamData);
            ApplyPerformanceTemplateOverrides(ref beamData);
            DebugLogConeRadius("after performance overrides", beamData);

            VolumetricLightBeamEntity.BeamMeshConfig meshConfig = VolumetricLightBeamEntity.VolumeLightBeamMeshGenerator.BuildConfig(beamData);
            // The authoring's own mesh is used only when it is set and generation is off;
            // otherwise a shared mesh is fetched for the config.
            mesh = authoring.generateMeshFromConfig || authoring.mesh == null
                ? VolumetricLightBeamEntity.VolumeLightBeamMeshGenerator.GetOrCreateShared(meshConfig)
                : authoring.mesh;
            material = overrideMaterial != null ? overrideMaterial : authoring.material;
            if (material == null && autoCreateMaterialIfMissing)
                material = VolumetricLightBeamEntity.VolumeLightBeamMaterialUtils.GetOrCreateRuntimeAutoMaterial("VLBE_BuilderGroupLight_AutoMat", beamData.blendingMode);

            if (mesh == null || material == null)
            {
                Debug.LogError("[VLBE/BuilderGroupLight] template mesh/material is missing.");
                return false;
            }

            // Submesh index and layer come straight from the authoring component, unaffected by
            // the overrides.
            subMeshIndex = authoring.subMeshIndex;
            layer = authoring.layer;

            // These calls change the chosen material object itself, so an override or authoring
            // material is altered for everything else that uses it.
            VolumetricLightBeamEntity.VolumeLightBeamMaterialUtils.ApplyBlendingMode(material, beamData.blendingMode);
            material.enableInstancing = true;
            VolumetricLightBeamEntity.VolumeLightBeamMaterialUtils.ApplyRuntimeQuality(material);

            templateData = ConvertTemplateData(beamData);
            DebugLogConeRadius("converted template", templateData, mesh, material);
            return true;
        }

        /// <summary>
        /// The layout hash is just the cached text hash.
        /// </summary>
        private int ComputeLayoutHash()
        {
            return GetCachedLayoutTextHash();
        }

        /// <summary>
        /// Hashes the text only when the asset instance id changes; polling the same asset returns
        /// the cached value without reading its text.
        /// </summary>
        private int GetCachedLayoutTextHash()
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
                // A null text hashes the same as an empty one.
                m_CachedLayoutTextHash = BuilderGroupLightJsonModel.Fnv1a(layoutJson.text ?? string.Empty);
            }
            return m_CachedLayoutTextHash;
        }

        /// <summary>
        /// Combines component settings and the authoring's references with a 17/31 multiply-add,
        /// unchecked so overflow wraps, then folds in the beam data hash. With only the first term,
        /// 17 * 31 + 5 for prefab id 5 gives 532. Returns 0 with no prefab or no authoring.
        /// </summary>
        private int ComputeTemplateHash()
        {
            if (sourcePrefab == null) return 0;

            VolumetricLightBeamEntity.VolumeLightBeamAuthoring authoring = GetTemplateAuthoringCached();
            if (authoring == null) return 0;

            int hash = 17;
            unchecked
            {
                hash = hash * 31 + sourcePrefab.GetInstanceID();
                hash = hash * 31 + (overrideMaterial != null ? overrideMaterial.GetInstanceID() : 0);
                hash = hash * 31 + (bypassCpuVisibilityForStageLights ? 1 : 0);
                hash = hash * 31 + (IsActiveAllLightAfterBuilder ? 1 : 0);
                hash = hash * 31 + (clampTemplateForVr ? 1 : 0);
                hash = hash * 31 + maxGeomSides;
                hash = hash * 31 + maxGeomSegments;
                hash = hash * 31 + (forceNoGeomCap ? 1 : 0);
                hash = hash * 31 + (forceFastShaderAccuracy ? 1 : 0);
                hash = hash * 31 + (disableTemplateNoise ? 1 : 0);
                hash = hash * 31 + (disableTemplateCookieAndShadow ? 1 : 0);
                hash = hash * 31 + (disableTemplateRaycastOcclusion ? 1 : 0);
                hash = hash * 31 + (authoring.mesh != null ? authoring.mesh.GetInstanceID() : 0);
                hash = hash * 31 + (authoring.material != null ? authoring.material.GetInstanceID() : 0);
                hash = hash * 31 + authoring.subMeshIndex;
                hash = hash * 31 + authoring.layer;
                hash = hash * 31 + (authoring.generateMeshFromConfig ? 1 : 0);
                hash = hash * 31 + (authoring.useSharedGeneratedMesh ? 1 : 0);
            }

            // Overrides are applied before hashing, as TryResolveTemplate does, so beam fields the
            // overrides force to fixed values no longer affect the hash.
            VolumetricLightBeamEntity.BeamAuthoringData d = authoring.data;
            ApplyPerformanceTemplateOverrides(ref d);
            return hash * 31 + ComputeBeamDataHash(d);
        }

        /// <summary>
        /// Mutates the passed copy only when clampTemplateForVr is on: the mesh type becomes
        /// shared, geometry is clamped, and optional features are switched off.
        /// </summary>
        private void ApplyPerformanceTemplateOverrides(ref VolumetricLightBeamEntity.BeamAuthoringData data)
        {
            if (!clampTemplateForVr) return;

            data.meshType = VolumetricLightBeamEntity.BeamMeshType.Shared;
            if (forceFastShaderAccuracy)
                data.shaderAccuracy = VolumetricLightBeamEntity.BeamShaderAccuracy.Fast;

            // With maxGeomSides 10, 24 sides become 10 and 2 sides become 3.
            data.geomSides = math.clamp(data.geomSides, 3, math.max(3, maxGeomSides));
            data.geomSegments = math.clamp(data.geomSegments, 1, math.max(1, maxGeomSegments));
            if (forceNoGeomCap) data.geomCap = false;
            // Runs after the cap override, so forcing the cap off with 8 or fewer sides also
            // zeroes the start radius.
            if (!data.geomCap && data.geomSides <= 8) data.coneRadiusStart = 0f;

            if (disableTemplateNoise)
            {
                data.noiseMode = VolumetricLightBeamEntity.BeamNoiseMode.Disabled;
                data.noiseIntensity = 0f;
            }

            if (disableTemplateCookieAndShadow)
            {
                data.enableCookie = false;
                data.cookieStrength = 0f;
                data.shadowFactor = 0f;
            }

            if (disableTemplateRaycastOcclusion)
            {
                data.enableRaycastOcclusion = false;
                // Occlusion stays off and its interval rises to at least 8 frames: 2 becomes 8, 20
                // stays 20.
                data.occlusionUpdateEveryNFrames = math.max(8, data.occlusionUpdateEveryNFrames);
            }
        }

        /// <summary>
        /// Both overloads return at once unless debugLogConeRadius is set; the call sites pass the
        /// data at each stage of template resolution.
        /// </summary>
        private void DebugLogConeRadius(string stage, in VolumetricLightBeamEntity.BeamAuthoringData data)
        {
            if (!debugLogConeRadius) return;
        }

        private void DebugLogConeRadius(string stage, in BuilderGroupLightTemplateData data, Mesh mesh, Material material)
        {
            if (!debugLogConeRadius) return;
        }

        /// <summary>
        /// Re-queries when the prefab id changes or the cached component compares equal to null;
        /// while no authoring exists, both GetComponent searches therefore run on every call.
        /// </summary>
        private VolumetricLightBeamEntity.VolumeLightBeamAuthoring GetTemplateAuthoringCached()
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
                m_CachedTemplateAuthoring = sourcePrefab.GetComponent<VolumetricLightBeamEntity.VolumeLightBeamAuthoring>();
                if (m_CachedTemplateAuthoring == null)
                    m_CachedTemplateAuthoring = sourcePrefab.GetComponentInChildren<VolumetricLightBeamEntity.VolumeLightBeamAuthoring>(true);
                m_CachedTemplatePrefabId = prefabId;
            }
            return m_CachedTemplateAuthoring;
        }

        /// <summary>
        /// Destroys every entity with a BuilderGroupLightBeamOwner whose builderId equals this
        /// instance id, then the config entity, and resets versions, hashes, part of the flag
        /// snapshot and both caches so the next sync rebuilds.
        /// </summary>
        private void DestroyRuntimeConfigAndOwnedBeams()
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return;

            EntityManager em = world.EntityManager;
            int builderId = GetInstanceID();

            EntityQuery ownerQuery = em.CreateEntityQuery(ComponentType.ReadOnly<BuilderGroupLightBeamOwner>());
            // The matching entities are copied into a temporary array before any are destroyed;
            // the finally block releases the array even if a lookup throws.
            NativeArray<Entity> owners = ownerQuery.ToEntityArray(Allocator.Temp);
            try
            {
                for (int i = 0; i < owners.Length; i++)
                {
                    Entity owner = owners[i];
                    if (!em.Exists(owner)) continue;
                    BuilderGroupLightBeamOwner data = em.GetComponentData<BuilderGroupLightBeamOwner>(owner);
                    if (data.builderId == builderId)
                        em.DestroyEntity(owner);
                }
            }
            finally
            {
                owners.Dispose();
            }

            if (m_ConfigEntity != Entity.Null && em.Exists(m_ConfigEntity))
                em.DestroyEntity(m_ConfigEntity);

            // The sentinel hashes and zero versions make the next SyncRuntime push both layout and
            // template again.
            m_ConfigEntity = Entity.Null;
            m_LayoutVersion = 0;
            m_TemplateVersion = 0;
            m_LastLayoutHash = int.MinValue;
            m_LastTemplateHash = int.MinValue;
            m_HasConfigFlagSnapshot = false;
            m_LastBypassCpuVisibility = false;
            m_LastIsActiveAllLightAfterBuilder = false;
            m_CachedLayoutTextAssetId = 0;
            m_CachedLayoutTextHash = 0;
            m_CachedTemplatePrefabId = 0;
            m_CachedTemplateAuthoring = null;
        }

        /// <summary>
        /// Resets both the last pushed hash and the text cache, forcing a rehash and a push on the
        /// next sync even if the same asset is reassigned.
        /// </summary>
        private void InvalidateLayoutCache()
        {
            m_LastLayoutHash = int.MinValue;
            m_CachedLayoutTextAssetId = 0;
            m_CachedLayoutTextHash = 0;
        }

        /// <summary>
        /// Mostly a field-for-field copy into the ECS struct, with these conversions: colors become
        /// linear float4, the skew direction is normalized with +Z as the fallback for a zero
        /// vector, the clipping plane is copied into a float4, the fade distance is floored at 0,
        /// and the occlusion interval at 1.
        /// </summary>
        private static BuilderGroupLightTemplateData ConvertTemplateData(in VolumetricLightBeamEntity.BeamAuthoringData d)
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
                tiltFactor = d.tiltFactor,
                skewingForward = math.normalizesafe(d.skewingLocalForwardDirection, new float3(0f, 0f, 1f)),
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
                noiseVelocityLocal = d.noiseVelocityLocal,
                enableCookie = d.enableCookie,
                cookieTiling = d.cookieTiling,
                cookieStrength = d.cookieStrength,
                shadowFactor = d.shadowFactor,
                enableFrustumCulling = d.enableFrustumCulling,
                fadeOutBegin = d.fadeOutBegin,
                fadeOutEnd = d.fadeOutEnd,
                enableAdditionalClippingPlane = d.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = new float4(d.additionalClippingPlaneWs.x, d.additionalClippingPlaneWs.y, d.additionalClippingPlaneWs.z, d.additionalClippingPlaneWs.w),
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
        /// Color.linear converts RGB from gamma space, so a channel of 0.5 becomes about 0.214;
        /// alpha passes through unchanged.
        /// </summary>
        private static float4 ToFloat4Linear(Color color)
        {
            Color linear = color.linear;
            return new float4(linear.r, linear.g, linear.b, linear.a);
        }

        /// <summary>
        /// Folds the beam fields in a fixed order with multiply-then-XOR, enums as their integer
        /// values; the order is part of the result, so reordering calls changes every hash.
        /// </summary>
        private static int ComputeBeamDataHash(VolumetricLightBeamEntity.BeamAuthoringData d)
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
        /// Multiplication binds before XOR: with h = 17 and value 1, 17 * 31 = 527, and 527 ^ 1 =
        /// 526.
        /// </summary>
        private static void AddHash(ref int h, int value) { unchecked { h = h * 31 ^ value; } }
        private static void AddHash(ref int h, bool value) { unchecked { h = h * 31 ^ (value ? 1 : 0); } }
        /// <summary>
        /// Uses the float's bit pattern, so 0f and -0f hash differently and any change in bits
        /// counts as a change.
        /// </summary>
        private static void AddHash(ref int h, float value) { unchecked { h = h * 31 ^ (int)math.asuint(value); } }
        /// <summary>
        /// Composite values fold their components one by one in x, y, z, w or r, g, b, a order.
        /// </summary>
        private static void AddHash(ref int h, Vector2 value) { AddHash(ref h, value.x); AddHash(ref h, value.y); }
        private static void AddHash(ref int h, Vector3 value) { AddHash(ref h, value.x); AddHash(ref h, value.y); AddHash(ref h, value.z); }
        private static void AddHash(ref int h, Vector4 value) { AddHash(ref h, value.x); AddHash(ref h, value.y); AddHash(ref h, value.z); AddHash(ref h, value.w); }
        private static void AddHash(ref int h, Color value) { AddHash(ref h, value.r); AddHash(ref h, value.g); AddHash(ref h, value.b); AddHash(ref h, value.a); }
    }
}
