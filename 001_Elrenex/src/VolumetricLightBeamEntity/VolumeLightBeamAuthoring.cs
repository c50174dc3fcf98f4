/*
 * Mirrors a volumetric light beam's authoring settings into a single ECS entity in the default
 * injection world while the game is playing, and keeps that entity in step with the GameObject.
 * EnsureRuntimeEntity builds the entity with its full component set once a mesh, material and
 * world are available. ApplyRuntimeEntityData later overwrites those components from data, sets
 * every dirty flag and refreshes the managed render reference. Update follows two paths: a
 * throttled live-apply that compares current settings against a snapshot of what was last pushed,
 * and a transform sync that copies localToWorldMatrix only when the Transform reports a change.
 * OnDisable destroys the entity and clears the created flag, so OnEnable builds a new one.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    public sealed partial class VolumeLightBeamAuthoring : MonoBehaviour
    {
        /// <summary>
        /// When true, the generator overwrites the mesh field in OnValidate, OnEnable,
        /// EnsureRuntimeEntity and the live-apply path, so a mesh assigned by hand is replaced.
        /// </summary>
        [Header("Procedural Mesh")] public bool generateMeshFromConfig = true;
        /// <summary>
        /// With this set, meshes come from the generator's GetOrCreateShared. With it cleared,
        /// Create is called on each regeneration.
        /// </summary>
        public bool useSharedGeneratedMesh = true;
        public Mesh mesh;
        public Material material;
        /// <summary>
        /// Copied with mesh, material and layer into the entity's BeamRenderReference. Live-apply
        /// picks up a change through the snapshot comparison.
        /// </summary>
        public int subMeshIndex;
        public int layer;
        /// <summary>
        /// Gates only the per-frame LocalToWorld copy in Update. Creation and full applies write
        /// LocalToWorld whatever this is set to.
        /// </summary>
        public bool syncTransformToEntity = true;

        [Header("Beam")] public BeamAuthoringData data = BeamAuthoringData.Default();

        /// <summary>
        /// Live-apply runs only when this is set. In a player build liveApplyInPlayerBuild must
        /// also be set; in the editor that second flag is ignored.
        /// </summary>
        [Header("Runtime Live Tuning")] public bool liveApplyInPlayMode = true;
        public bool liveApplyInPlayerBuild = false;

        /// <summary>
        /// The attribute limits only the inspector. TryLiveApplyRuntimeEdits clamps the value again
        /// to at least 1 before using it as a modulus.
        /// </summary>
        [Min(1)] public int liveApplyEveryNFrames = 1;

        /// <summary>
        /// Lets live-apply rebuild the mesh when the geometry config built from data differs from
        /// the one built from the snapshot. It has no effect unless generateMeshFromConfig is also
        /// set.
        /// </summary>
        public bool regenerateMeshWhenGeometryChanges = true;

        /// <summary>
        /// Handle into the default world. It is used only while m_RuntimeEntityCreated is true, and
        /// each access also checks that the world and the entity still exist.
        /// </summary>
        private Entity m_RuntimeEntity;
        private bool m_RuntimeEntityCreated;
        /// <summary>
        /// Snapshot of the values last pushed, written by CacheRuntimeAppliedSnapshot and compared
        /// in TryLiveApplyRuntimeEdits to decide whether a reapply is needed.
        /// </summary>
        private Mesh m_LastAppliedMesh;
        private Material m_LastAppliedMaterial;
        private int m_LastAppliedSubMeshIndex;
        private int m_LastAppliedLayer;
        private bool m_LastAppliedGenerateMeshFromConfig;
        private bool m_LastAppliedUseSharedGeneratedMesh;
        private BeamAuthoringData m_LastAppliedData;

        /// <summary>
        /// Runs on inspector edits, so the mesh and the material's blending mode update even
        /// outside play mode. The ECS side is touched only while playing.
        /// </summary>
        private void OnValidate()
        {
            if (generateMeshFromConfig) RegenerateMeshFromConfig();
            // The blending mode is pushed here as well as at creation and on each full apply, so
            // the material follows data even before any entity exists.
            if (material != null) VolumeLightBeamMaterialUtils.ApplyBlendingMode(material, data.blendingMode);

            if (!Application.isPlaying) return;

            if (!m_RuntimeEntityCreated)
                EnsureRuntimeEntity();
            else
                ApplyRuntimeEntityData();

            // Recording the snapshot after the push stops the next live-apply pass from seeing
            // this same edit as a change and applying it a second time.
            CacheRuntimeAppliedSnapshot();
        }

        private void OnEnable()
        {
            if (generateMeshFromConfig) RegenerateMeshFromConfig();
            // Creation here can still return early if mesh, material or world is missing. In that
            // case later callers try again.
            if (Application.isPlaying) EnsureRuntimeEntity();
        }

        private void Update()
        {
            if (!Application.isPlaying) return;

            // Live-apply runs first, so a full apply in this frame has already written
            // LocalToWorld. The sync below still runs if hasChanged is set.
            TryLiveApplyRuntimeEdits();

            if (!m_RuntimeEntityCreated || !syncTransformToEntity) return;

            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return;
            var entityManager = world.EntityManager;
            if (!entityManager.Exists(m_RuntimeEntity)) return;

            // Clearing hasChanged after each copy means the matrix is sent only on frames where
            // Unity flagged a move, rotation or scale since the previous copy. The flag is shared
            // with any other script that reads it.
            if (!transform.hasChanged) return;
            transform.hasChanged = false;

            entityManager.SetComponentData(m_RuntimeEntity, new LocalToWorld
            {
                Value = ToFloat4x4(transform.localToWorldMatrix)
            });

            // Transform and GpuPayload are OR-ed in, so flags already pending from an earlier
            // apply are kept. The guard skips the flag update on an entity without BeamDirtyState.
            if (entityManager.HasComponent<BeamDirtyState>(m_RuntimeEntity))
            {
                var dirty = entityManager.GetComponentData<BeamDirtyState>(m_RuntimeEntity);
                dirty.flags |= BeamDirtyFlags.Transform | BeamDirtyFlags.GpuPayload;
                entityManager.SetComponentData(m_RuntimeEntity, dirty);
            }
        }

        private void OnDisable()
        {
            // Destroying instead of hiding means that a re-enable rebuilds the entity from current
            // data with all dirty flags set.
            DestroyRuntimeEntity();
        }

        [ContextMenu("Regenerate Mesh From Config")]
        public void RegenerateMeshFromConfig()
        {
            // With sharing on, the mesh is whatever GetOrCreateShared returns for this config.
            // With it off, each call assigns the mesh from a new Create call.
            var cfg = VolumeLightBeamMeshGenerator.BuildConfig(data);
            mesh = useSharedGeneratedMesh
                ? VolumeLightBeamMeshGenerator.GetOrCreateShared(cfg)
                : VolumeLightBeamMeshGenerator.Create(cfg);
        }

        /// <summary>
        /// Fixed values replace most settings, while the Max calls only raise four of them. For
        /// example, geomSides 32 becomes 48 but 64 stays 64, and fallOffEnd 10 becomes 16 while 25
        /// is kept.
        /// </summary>
        [ContextMenu("Apply Legacy Look Preset")]
        public void ApplyLegacyLookPreset()
        {
            data.blendingMode = BeamBlendingMode.SoftAdditive;
            data.shaderAccuracy = BeamShaderAccuracy.High;

            data.spotAngleFromAttachedLight = false;
            data.spotAngleDeg = 12f;
            data.fallOffStart = 0f;
            data.fallOffEnd = Mathf.Max(data.fallOffEnd, 16f);

            data.intensityFromAttachedLight = false;
            data.intensityInside = 0.85f;
            data.intensityOutside = 0.6f;
            data.intensityMultiplier = 1f;

            data.attenuation = BeamAttenuation.Blend;
            data.attenuationBlend = 0.2f;
            data.fresnelPow = 2.4f;
            data.depthBlendDistance = Mathf.Max(0.35f, data.depthBlendDistance);

            data.noiseMode = BeamNoiseMode.LocalSpace;
            data.noiseIntensity = 0.1f;
            data.noiseScaleUseGlobal = false;
            data.noiseScaleLocal = 0.35f;
            data.noiseVelocityUseGlobal = false;
            data.noiseVelocityLocal = new Vector3(0f, 0f, 0.02f);

            data.geomSides = Mathf.Max(data.geomSides, 48);
            data.geomSegments = Mathf.Max(data.geomSegments, 16);
            data.geomCap = false;

            // Forcing generation and sharing on makes the regeneration below take effect and
            // replaces any hand-assigned mesh.
            generateMeshFromConfig = true;
            useSharedGeneratedMesh = true;
            RegenerateMeshFromConfig();

            if (material != null)
            {
                VolumeLightBeamMaterialUtils.ApplyBlendingMode(material, data.blendingMode);
                VolumeLightBeamMaterialUtils.ApplyQualityTier(material, BeamShaderQualityTier.High);
                // The quality tier and instancing are set on the material object itself, so every
                // renderer using this material sees them.
                material.enableInstancing = true;
            }

            // Outside play mode the preset changes only data, the mesh and the material. In play
            // mode, passing true regenerates again before the push.
            if (Application.isPlaying) ForceApplyRuntimeData(true);
        }

        /// <summary>
        /// Follows the same sequence as the play-mode branch of OnValidate, for callers that change
        /// data from code. Without an entity it attempts creation, which writes every component at
        /// once.
        /// </summary>
        public void ForceApplyRuntimeData(bool regenerateMeshIfNeeded = false)
        {
            if (!Application.isPlaying) return;
            if (regenerateMeshIfNeeded && generateMeshFromConfig) RegenerateMeshFromConfig();

            if (!m_RuntimeEntityCreated)
                EnsureRuntimeEntity();
            else
                ApplyRuntimeEntityData();

            CacheRuntimeAppliedSnapshot();
        }

        /// <summary>
        /// Returns false, leaving entity as default, when creation never succeeded, when the
        /// default world is missing, or when the entity was destroyed elsewhere.
        /// </summary>
        public bool TryGetRuntimeEntity(out Entity entity)
        {
            entity = default;
            if (!m_RuntimeEntityCreated) return false;

            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return false;
            if (!world.EntityManager.Exists(m_RuntimeEntity)) return false;

            entity = m_RuntimeEntity;
            return true;
        }

        /// <summary>
        ///     This updates only typed runtime components and marks the runtime entity dirty.
        /// </summary>
        public void ForceApplyRuntimeDynamicData(bool updateConeShape = true)
        {
            if (!Application.isPlaying) return;
            // Creation already writes every component and sets all flags, so returning afterwards
            // avoids writing them a second time.
            if (!m_RuntimeEntityCreated)
            {
                EnsureRuntimeEntity();
                return;
            }

            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return;
            var entityManager = world.EntityManager;
            if (!entityManager.Exists(m_RuntimeEntity)) return;

            // BeamStaticVariant, BeamFadeAndCulling, BeamLodPolicy, LocalToWorld, the render
            // reference and nextUpdateFrame are left as they are. ForceApplyRuntimeData covers
            // those.
            entityManager.SetComponentData(m_RuntimeEntity, new BeamPhotometry
            {
                colorFlatLinear = ToFloat4Linear(data.flatColor),
                gradientColor0 = ToFloat4Linear(data.gradient4.color0),
                gradientColor1 = ToFloat4Linear(data.gradient4.color1),
                gradientColor2 = ToFloat4Linear(data.gradient4.color2),
                gradientColor3 = ToFloat4Linear(data.gradient4.color3),
                intensityInside = data.intensityInside,
                intensityOutside = data.intensityOutside,
                intensityMultiplier = data.intensityMultiplier,
                intensityFromAttachedLight = data.intensityFromAttachedLight,
                colorFromAttachedLight = data.colorFromAttachedLight,
                intensityAdvanced = data.intensityAdvanced
            });

            // Passing false leaves the entity's BeamCone untouched, although the Cone dirty flag
            // below is still set.
            if (updateConeShape)
                entityManager.SetComponentData(m_RuntimeEntity, new BeamCone
                {
                    spotAngleFromAttachedLight = data.spotAngleFromAttachedLight,
                    spotAngleDeg = data.spotAngleDeg,
                    coneRadiusStart = data.coneRadiusStart,
                    fallOffStart = data.fallOffStart,
                    fallOffEnd = data.fallOffEnd,
                    cameraClippingDistance = data.cameraClippingDistance,
                    tiltFactor = (float2)data.tiltFactor,
                    skewingForward = math.normalizesafe((float3)data.skewingLocalForwardDirection, new float3(0f, 0f, 1f))
                });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamAttenuationData
            {
                attenuation = data.attenuation,
                attenuationBlend = data.attenuationBlend,
                fresnelPow = data.fresnelPow,
                glareFrontal = data.glareFrontal,
                glareBehind = data.glareBehind,
                depthBlendDistance = data.depthBlendDistance
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamNoiseData
            {
                noiseMode = data.noiseMode,
                noiseIntensity = data.noiseIntensity,
                noiseScaleUseGlobal = data.noiseScaleUseGlobal,
                noiseScaleLocal = data.noiseScaleLocal,
                noiseVelocityUseGlobal = data.noiseVelocityUseGlobal,
                noiseVelocityLocal = (float3)data.noiseVelocityLocal
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamCookieShadowData
            {
                enableCookie = data.enableCookie,
                cookieTiling = data.cookieTiling,
                cookieStrength = data.cookieStrength,
                shadowFactor = data.shadowFactor
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamClippingData
            {
                enableAdditionalClippingPlane = data.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = new float4(
                    data.additionalClippingPlaneWs.x,
                    data.additionalClippingPlaneWs.y,
                    data.additionalClippingPlaneWs.z,
                    data.additionalClippingPlaneWs.w)
            });

            // Negative fade distances are stored as 0 and intervals below 1 as 1; for example,
            // occlusionUpdateEveryNFrames 0 is stored as 1.
            entityManager.SetComponentData(m_RuntimeEntity, new BeamOcclusionData
            {
                enabled = data.enableRaycastOcclusion,
                layerMask = data.occlusionLayerMask,
                considerTriggers = data.occlusionConsiderTriggers,
                planeAlignment = data.occlusionPlaneAlignment,
                planeOffset = data.occlusionPlaneOffset,
                fadeDistanceToSurface = math.max(0f, data.occlusionFadeDistanceToSurface),
                updateEveryNFrames = math.max(1, data.occlusionUpdateEveryNFrames)
            });

            // The flags are assigned rather than OR-ed, so a pending flag outside this set, such
            // as Transform, is cleared. The snapshot is not updated here. If data changed before
            // this call and live-apply is enabled, its next qualifying frame sees a difference and
            // runs a full apply.
            var dirty = entityManager.GetComponentData<BeamDirtyState>(m_RuntimeEntity);
            dirty.flags = BeamDirtyFlags.Intensity | BeamDirtyFlags.Color | BeamDirtyFlags.Cone |
                          BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload;
            entityManager.SetComponentData(m_RuntimeEntity, dirty);
        }

        /// <summary>
        /// Returns without setting m_RuntimeEntityCreated when mesh, material or the world is
        /// missing, so OnEnable, OnValidate, live-apply and the Force methods each try creation
        /// again.
        /// </summary>
        private void EnsureRuntimeEntity()
        {
            if (m_RuntimeEntityCreated) return;
            if (generateMeshFromConfig) RegenerateMeshFromConfig();
            if (mesh == null || material == null) return;
            VolumeLightBeamMaterialUtils.ApplyBlendingMode(material, data.blendingMode);

            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return;
            var entityManager = world.EntityManager;

            // Components are added one by one to an empty entity. The apply methods later call
            // SetComponentData on these same types and rely on each being present.
            m_RuntimeEntity = entityManager.CreateEntity();

            entityManager.AddComponentData(m_RuntimeEntity, new BeamTag());

            entityManager.AddComponentData(m_RuntimeEntity, new BeamStaticVariant
            {
                dimensions = data.dimensions,
                meshType = data.meshType,
                shaderAccuracy = data.shaderAccuracy,
                blendingMode = data.blendingMode,
                colorMode = data.colorMode,
                noiseMode = data.noiseMode,
                geomCap = data.geomCap,
                geomSides = data.geomSides,
                geomSegments = data.geomSegments
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamPhotometry
            {
                colorFlatLinear = ToFloat4Linear(data.flatColor),
                gradientColor0 = ToFloat4Linear(data.gradient4.color0),
                gradientColor1 = ToFloat4Linear(data.gradient4.color1),
                gradientColor2 = ToFloat4Linear(data.gradient4.color2),
                gradientColor3 = ToFloat4Linear(data.gradient4.color3),
                intensityInside = data.intensityInside,
                intensityOutside = data.intensityOutside,
                intensityMultiplier = data.intensityMultiplier,
                intensityFromAttachedLight = data.intensityFromAttachedLight,
                colorFromAttachedLight = data.colorFromAttachedLight,
                intensityAdvanced = data.intensityAdvanced
            });

            // normalizesafe falls back to +Z when the skewing direction is too short to normalize,
            // so a zero vector gives (0, 0, 1) instead of NaN.
            entityManager.AddComponentData(m_RuntimeEntity, new BeamCone
            {
                spotAngleFromAttachedLight = data.spotAngleFromAttachedLight,
                spotAngleDeg = data.spotAngleDeg,
                coneRadiusStart = data.coneRadiusStart,
                fallOffStart = data.fallOffStart,
                fallOffEnd = data.fallOffEnd,
                cameraClippingDistance = data.cameraClippingDistance,
                tiltFactor = (float2)data.tiltFactor,
                skewingForward = math.normalizesafe((float3)data.skewingLocalForwardDirection,
                    new float3(0f, 0f, 1f))
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamAttenuationData
            {
                attenuation = data.attenuation,
                attenuationBlend = data.attenuationBlend,
                fresnelPow = data.fresnelPow,
                glareFrontal = data.glareFrontal,
                glareBehind = data.glareBehind,
                depthBlendDistance = data.depthBlendDistance
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamNoiseData
            {
                noiseMode = data.noiseMode,
                noiseIntensity = data.noiseIntensity,
                noiseScaleUseGlobal = data.noiseScaleUseGlobal,
                noiseScaleLocal = data.noiseScaleLocal,
                noiseVelocityUseGlobal = data.noiseVelocityUseGlobal,
                noiseVelocityLocal = (float3)data.noiseVelocityLocal
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamCookieShadowData
            {
                enableCookie = data.enableCookie,
                cookieTiling = data.cookieTiling,
                cookieStrength = data.cookieStrength,
                shadowFactor = data.shadowFactor
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamFadeAndCulling
            {
                enableFrustumCulling = data.enableFrustumCulling,
                fadeOutBegin = data.fadeOutBegin,
                fadeOutEnd = data.fadeOutEnd
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamClippingData
            {
                enableAdditionalClippingPlane = data.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = new float4(
                    data.additionalClippingPlaneWs.x,
                    data.additionalClippingPlaneWs.y,
                    data.additionalClippingPlaneWs.z,
                    data.additionalClippingPlaneWs.w)
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamOcclusionData
            {
                enabled = data.enableRaycastOcclusion,
                layerMask = data.occlusionLayerMask,
                considerTriggers = data.occlusionConsiderTriggers,
                planeAlignment = data.occlusionPlaneAlignment,
                planeOffset = data.occlusionPlaneOffset,
                fadeDistanceToSurface = math.max(0f, data.occlusionFadeDistanceToSurface),
                updateEveryNFrames = math.max(1, data.occlusionUpdateEveryNFrames)
            });

            // Starts with no occlusion plane. This class never writes BeamOcclusionRuntimeData
            // again.
            entityManager.AddComponentData(m_RuntimeEntity, new BeamOcclusionRuntimeData
            {
                hasPlane = false,
                planeWs = float4.zero
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamLodPolicy
            {
                nearUpdateInterval = data.nearUpdateInterval,
                midUpdateInterval = data.midUpdateInterval,
                farUpdateInterval = data.farUpdateInterval,
                nearDistance = data.nearDistance,
                midDistance = data.midDistance,
                farDistance = data.farDistance
            });

            // Cone geometry starts at zero, with slope pair (1, 0), which is the cosine and sine
            // of a zero angle. maxGeometryDistance starts at fallOffEnd, and updateInterval at
            // nearUpdateInterval clamped to at least 1, so 0 becomes 1.
            entityManager.AddComponentData(m_RuntimeEntity, new BeamRuntimeState
            {
                coneRadiusEnd = 0f,
                coneAngleRad = 0f,
                maxGeometryDistance = data.fallOffEnd,
                coneApexOffsetZ = 0f,
                coneSlopeCosSin = new float2(1f, 0f),
                attenuationLerpLinearQuad = 1f,
                updateInterval = math.max(1, data.nearUpdateInterval),
                nextUpdateFrame = 0,
                fadeOutFactor = 1f,
                isVisible = true
            });

            // All flags are set, so every category starts out marked as changed.
            entityManager.AddComponentData(m_RuntimeEntity, new BeamDirtyState
            {
                flags = BeamDirtyFlags.All
            });

            entityManager.AddComponentData(m_RuntimeEntity, new BeamGpuPayload());
            // The property command buffer starts empty. This class never writes to it.
            entityManager.AddBuffer<BeamPropertyCommand>(m_RuntimeEntity);

            entityManager.AddComponentData(m_RuntimeEntity, new LocalToWorld
            {
                Value = ToFloat4x4(transform.localToWorldMatrix)
            });

            // BeamRenderReference holds managed Mesh and Material references, so it is added as a
            // component object. ApplyRuntimeEntityData later mutates this same instance.
            entityManager.AddComponentObject(m_RuntimeEntity, new BeamRenderReference
            {
                mesh = mesh,
                material = material,
                subMeshIndex = subMeshIndex,
                layer = layer
            });

            // The flag must be true before ApplyRuntimeEntityData runs, because that method
            // returns early otherwise. The apply then rewrites the just-added values and records
            // the snapshot.
            m_RuntimeEntityCreated = true;

            ApplyRuntimeEntityData();
        }

        /// <summary>
        /// Writes every authoring-driven component, including the ones ForceApplyRuntimeDynamicData
        /// skips, and records the snapshot at the end. It returns quietly if the world or entity is
        /// gone.
        /// </summary>
        private void ApplyRuntimeEntityData()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated) return;
            var entityManager = world.EntityManager;
            if (!m_RuntimeEntityCreated || !entityManager.Exists(m_RuntimeEntity)) return;
            if (material != null) VolumeLightBeamMaterialUtils.ApplyBlendingMode(material, data.blendingMode);

            entityManager.SetComponentData(m_RuntimeEntity, new BeamStaticVariant
            {
                dimensions = data.dimensions,
                meshType = data.meshType,
                shaderAccuracy = data.shaderAccuracy,
                blendingMode = data.blendingMode,
                colorMode = data.colorMode,
                noiseMode = data.noiseMode,
                geomCap = data.geomCap,
                geomSides = data.geomSides,
                geomSegments = data.geomSegments
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamPhotometry
            {
                colorFlatLinear = ToFloat4Linear(data.flatColor),
                gradientColor0 = ToFloat4Linear(data.gradient4.color0),
                gradientColor1 = ToFloat4Linear(data.gradient4.color1),
                gradientColor2 = ToFloat4Linear(data.gradient4.color2),
                gradientColor3 = ToFloat4Linear(data.gradient4.color3),
                intensityInside = data.intensityInside,
                intensityOutside = data.intensityOutside,
                intensityMultiplier = data.intensityMultiplier,
                intensityFromAttachedLight = data.intensityFromAttachedLight,
                colorFromAttachedLight = data.colorFromAttachedLight,
                intensityAdvanced = data.intensityAdvanced
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamCone
            {
                spotAngleFromAttachedLight = data.spotAngleFromAttachedLight,
                spotAngleDeg = data.spotAngleDeg,
                coneRadiusStart = data.coneRadiusStart,
                fallOffStart = data.fallOffStart,
                fallOffEnd = data.fallOffEnd,
                cameraClippingDistance = data.cameraClippingDistance,
                tiltFactor = (float2)data.tiltFactor,
                skewingForward = math.normalizesafe((float3)data.skewingLocalForwardDirection,
                    new float3(0f, 0f, 1f))
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamAttenuationData
            {
                attenuation = data.attenuation,
                attenuationBlend = data.attenuationBlend,
                fresnelPow = data.fresnelPow,
                glareFrontal = data.glareFrontal,
                glareBehind = data.glareBehind,
                depthBlendDistance = data.depthBlendDistance
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamNoiseData
            {
                noiseMode = data.noiseMode,
                noiseIntensity = data.noiseIntensity,
                noiseScaleUseGlobal = data.noiseScaleUseGlobal,
                noiseScaleLocal = data.noiseScaleLocal,
                noiseVelocityUseGlobal = data.noiseVelocityUseGlobal,
                noiseVelocityLocal = (float3)data.noiseVelocityLocal
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamCookieShadowData
            {
                enableCookie = data.enableCookie,
                cookieTiling = data.cookieTiling,
                cookieStrength = data.cookieStrength,
                shadowFactor = data.shadowFactor
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamFadeAndCulling
            {
                enableFrustumCulling = data.enableFrustumCulling,
                fadeOutBegin = data.fadeOutBegin,
                fadeOutEnd = data.fadeOutEnd
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamClippingData
            {
                enableAdditionalClippingPlane = data.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = new float4(
                    data.additionalClippingPlaneWs.x,
                    data.additionalClippingPlaneWs.y,
                    data.additionalClippingPlaneWs.z,
                    data.additionalClippingPlaneWs.w)
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamOcclusionData
            {
                enabled = data.enableRaycastOcclusion,
                layerMask = data.occlusionLayerMask,
                considerTriggers = data.occlusionConsiderTriggers,
                planeAlignment = data.occlusionPlaneAlignment,
                planeOffset = data.occlusionPlaneOffset,
                fadeDistanceToSurface = math.max(0f, data.occlusionFadeDistanceToSurface),
                updateEveryNFrames = math.max(1, data.occlusionUpdateEveryNFrames)
            });

            entityManager.SetComponentData(m_RuntimeEntity, new BeamLodPolicy
            {
                nearUpdateInterval = data.nearUpdateInterval,
                midUpdateInterval = data.midUpdateInterval,
                farUpdateInterval = data.farUpdateInterval,
                nearDistance = data.nearDistance,
                midDistance = data.midDistance,
                farDistance = data.farDistance
            });

            // The read-modify-write keeps the computed cone fields and visibility in
            // BeamRuntimeState and resets only the scheduling field.
            var runtimeState = entityManager.GetComponentData<BeamRuntimeState>(m_RuntimeEntity);
            // Force immediate processing on the next update tick to avoid stale frame waits.
            runtimeState.nextUpdateFrame = 0;
            entityManager.SetComponentData(m_RuntimeEntity, runtimeState);

            entityManager.SetComponentData(m_RuntimeEntity, new LocalToWorld
            {
                Value = ToFloat4x4(transform.localToWorldMatrix)
            });

            // Unlike Update, which ORs flags in, a full apply overwrites them with All.
            var dirty = entityManager.GetComponentData<BeamDirtyState>(m_RuntimeEntity);
            dirty.flags = BeamDirtyFlags.All;
            entityManager.SetComponentData(m_RuntimeEntity, dirty);

            // GetComponentObject returns the stored instance, so assigning its fields updates the
            // entity without a further Set call.
            if (entityManager.HasComponent<BeamRenderReference>(m_RuntimeEntity))
            {
                var renderRef = entityManager.GetComponentObject<BeamRenderReference>(m_RuntimeEntity);
                renderRef.mesh = mesh;
                renderRef.material = material;
                renderRef.subMeshIndex = subMeshIndex;
                renderRef.layer = layer;
            }

            CacheRuntimeAppliedSnapshot();
        }

        /// <summary>
        /// The created flag is cleared even when the world is already gone, so a later OnEnable
        /// starts over instead of reusing a stale handle.
        /// </summary>
        private void DestroyRuntimeEntity()
        {
            if (!m_RuntimeEntityCreated) return;

            var world = World.DefaultGameObjectInjectionWorld;
            if (world != null && world.IsCreated)
            {
                var entityManager = world.EntityManager;
                if (entityManager.Exists(m_RuntimeEntity)) entityManager.DestroyEntity(m_RuntimeEntity);
            }

            m_RuntimeEntityCreated = false;
        }

        /// <summary>
        /// Color.linear converts RGB from gamma to linear space and leaves alpha unchanged, so
        /// alpha passes through as authored.
        /// </summary>
        private static float4 ToFloat4Linear(Color c)
        {
            var linear = c.linear;
            return new float4(linear.r, linear.g, linear.b, linear.a);
        }

        /// <summary>
        /// Matrix4x4 fields are named by row then column, and each float4 given to this float4x4
        /// constructor is a column. Column j is therefore built from m0j to m3j, and the
        /// translation m03, m13, m23 lands in the fourth column.
        /// </summary>
        private static float4x4 ToFloat4x4(Matrix4x4 m)
        {
            return new float4x4(
                new float4(m.m00, m.m10, m.m20, m.m30),
                new float4(m.m01, m.m11, m.m21, m.m31),
                new float4(m.m02, m.m12, m.m22, m.m32),
                new float4(m.m03, m.m13, m.m23, m.m33));
        }

        /// <summary>
        /// Catches play-mode changes that did not go through OnValidate, such as fields set from
        /// code. It compares them against the snapshot and runs a full apply only when something
        /// differs.
        /// </summary>
        private void TryLiveApplyRuntimeEdits()
        {
            if (!liveApplyInPlayMode) return;
            if (!Application.isEditor && !liveApplyInPlayerBuild) return;

            // With everyN 3, the check runs on frames whose Time.frameCount is 0, 3, 6 and so on.
            // Values below 1 are treated as 1, meaning every frame.
            var everyN = Mathf.Max(1, liveApplyEveryNFrames);
            if (Time.frameCount % everyN != 0) return;

            // Equals compares the whole settings value, so a change to any field counts, not only
            // to geometry fields.
            var structuralChanged = !m_LastAppliedData.Equals(data);
            var renderRefChanged = mesh != m_LastAppliedMesh ||
                                   material != m_LastAppliedMaterial ||
                                   subMeshIndex != m_LastAppliedSubMeshIndex ||
                                   layer != m_LastAppliedLayer ||
                                   generateMeshFromConfig != m_LastAppliedGenerateMeshFromConfig ||
                                   useSharedGeneratedMesh != m_LastAppliedUseSharedGeneratedMesh;

            if (!structuralChanged && !renderRefChanged) return;

            // A data change whose old and new mesh configs compare equal leaves the mesh alone.
            // Only a config difference can trigger regeneration.
            var geometryChanged = false;
            if (structuralChanged)
            {
                var prevCfg = VolumeLightBeamMeshGenerator.BuildConfig(m_LastAppliedData);
                var currCfg = VolumeLightBeamMeshGenerator.BuildConfig(data);
                geometryChanged = !prevCfg.Equals(currCfg);
            }

            if (generateMeshFromConfig && regenerateMeshWhenGeometryChanges && geometryChanged)
                RegenerateMeshFromConfig();

            // If creation fails here, for example with no material, no snapshot is recorded. The
            // same difference is then detected on the next qualifying frame and creation is tried
            // again.
            if (!m_RuntimeEntityCreated)
            {
                EnsureRuntimeEntity();
                return;
            }

            // ApplyRuntimeEntityData records the snapshot itself, and that is what ends the
            // detected difference.
            ApplyRuntimeEntityData();
        }

        /// <summary>
        /// OnValidate and ForceApplyRuntimeData also reach this when creation returned early. The
        /// snapshot then matches data even though no entity holds those values.
        /// </summary>
        private void CacheRuntimeAppliedSnapshot()
        {
            m_LastAppliedData = data;
            m_LastAppliedMesh = mesh;
            m_LastAppliedMaterial = material;
            m_LastAppliedSubMeshIndex = subMeshIndex;
            m_LastAppliedLayer = layer;
            m_LastAppliedGenerateMeshFromConfig = generateMeshFromConfig;
            m_LastAppliedUseSharedGeneratedMesh = useSharedGeneratedMesh;
        }
    }
}
