/*
 * Turns one beam authoring component into an ECS entity at bake time. If asked, it first rebuilds
 * the mesh from the authoring config. It then copies the authoring data into unmanaged components
 * grouped by concern: variant, photometry, cone, attenuation, noise, cookie/shadow, fade,
 * clipping, occlusion and LOD. Runtime-facing state is seeded with neutral values, and every dirty
 * flag is raised. Finally it attaches an empty property-command buffer and a managed render
 * reference that carries the mesh, material, submesh and layer.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Bakes one VLBE authoring component into ECS singleton components + managed render reference.
    /// </summary>
    public sealed class VolumeLightBeamBaker : Baker<VolumeLightBeamAuthoring>
    {
        public override void Bake(VolumeLightBeamAuthoring authoring)
        {
            // The mesh is regenerated before the render reference is built below, so that
            // reference reads the freshly generated authoring.mesh rather than the previous one.
            if (authoring.generateMeshFromConfig)
            {
                authoring.RegenerateMeshFromConfig();
            }

            // Dynamic usage keeps the transform components needed for an entity whose position and
            // rotation can change at runtime.
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            BeamAuthoringData d = authoring.data;

            AddComponent(entity, new BeamTag());

            // noiseMode is stored both here and in BeamNoiseData, so both copies must be kept in
            // step if either is changed later.
            AddComponent(entity, new BeamStaticVariant
            {
                dimensions = d.dimensions,
                meshType = d.meshType,
                shaderAccuracy = d.shaderAccuracy,
                blendingMode = d.blendingMode,
                colorMode = d.colorMode,
                noiseMode = d.noiseMode,
                geomCap = d.geomCap,
                geomSides = d.geomSides,
                geomSegments = d.geomSegments
            });

            // Every colour goes through ToFloat4Linear, so these components hold linear values,
            // not the gamma-space colours shown in the inspector.
            AddComponent(entity, new BeamPhotometry
            {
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
                intensityAdvanced = d.intensityAdvanced
            });

            // normalizesafe falls back to +Z when the skew vector cannot be normalised. A zero
            // vector becomes (0,0,1), while (0,3,4) becomes (0,0.6,0.8).
            AddComponent(entity, new BeamCone
            {
                spotAngleFromAttachedLight = d.spotAngleFromAttachedLight,
                spotAngleDeg = d.spotAngleDeg,
                coneRadiusStart = d.coneRadiusStart,
                fallOffStart = d.fallOffStart,
                fallOffEnd = d.fallOffEnd,
                cameraClippingDistance = d.cameraClippingDistance,
                tiltFactor = d.tiltFactor,
                skewingForward = math.normalizesafe(d.skewingLocalForwardDirection, new float3(0, 0, 1))
            });

            AddComponent(entity, new BeamAttenuationData
            {
                attenuation = d.attenuation,
                attenuationBlend = d.attenuationBlend,
                fresnelPow = d.fresnelPow,
                glareFrontal = d.glareFrontal,
                glareBehind = d.glareBehind,
                depthBlendDistance = d.depthBlendDistance
            });

            AddComponent(entity, new BeamNoiseData
            {
                noiseMode = d.noiseMode,
                noiseIntensity = d.noiseIntensity,
                noiseScaleUseGlobal = d.noiseScaleUseGlobal,
                noiseScaleLocal = d.noiseScaleLocal,
                noiseVelocityUseGlobal = d.noiseVelocityUseGlobal,
                noiseVelocityLocal = d.noiseVelocityLocal
            });

            AddComponent(entity, new BeamCookieShadowData
            {
                enableCookie = d.enableCookie,
                cookieTiling = d.cookieTiling,
                cookieStrength = d.cookieStrength,
                shadowFactor = d.shadowFactor
            });

            AddComponent(entity, new BeamFadeAndCulling
            {
                enableFrustumCulling = d.enableFrustumCulling,
                fadeOutBegin = d.fadeOutBegin,
                fadeOutEnd = d.fadeOutEnd
            });

            // The world-space plane is copied component by component into a float4 holding xyz and
            // w.
            AddComponent(entity, new BeamClippingData
            {
                enableAdditionalClippingPlane = d.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = new float4(
                    d.additionalClippingPlaneWs.x,
                    d.additionalClippingPlaneWs.y,
                    d.additionalClippingPlaneWs.z,
                    d.additionalClippingPlaneWs.w)
            });

            // Negative fade distances are clamped to 0, and update periods below 1 become 1, which
            // means an update every frame.
            AddComponent(entity, new BeamOcclusionData
            {
                enabled = d.enableRaycastOcclusion,
                layerMask = d.occlusionLayerMask,
                considerTriggers = d.occlusionConsiderTriggers,
                planeAlignment = d.occlusionPlaneAlignment,
                planeOffset = d.occlusionPlaneOffset,
                fadeDistanceToSurface = math.max(0f, d.occlusionFadeDistanceToSurface),
                updateEveryNFrames = math.max(1, d.occlusionUpdateEveryNFrames)
            });

            // No occlusion plane exists until one is computed at runtime, so hasPlane starts false
            // with a zero plane.
            AddComponent(entity, new BeamOcclusionRuntimeData
            {
                hasPlane = false,
                planeWs = float4.zero
            });

            AddComponent(entity, new BeamLodPolicy
            {
                nearUpdateInterval = d.nearUpdateInterval,
                midUpdateInterval = d.midUpdateInterval,
                farUpdateInterval = d.farUpdateInterval,
                nearDistance = d.nearDistance,
                midDistance = d.midDistance,
                farDistance = d.farDistance
            });

            // The cone values start at zero and the slope (cos,sin) = (1,0) is a zero angle.
            // Geometry length starts at fallOffEnd and the interval at least 1, so nothing is
            // valid until the runtime shape pass fills it in.
            AddComponent(entity, new BeamRuntimeState
            {
                coneRadiusEnd = 0f,
                coneAngleRad = 0f,
                maxGeometryDistance = d.fallOffEnd,
                coneApexOffsetZ = 0f,
                coneSlopeCosSin = new float2(1f, 0f),
                attenuationLerpLinearQuad = 1f,
                updateInterval = math.max(1, d.nearUpdateInterval),
                nextUpdateFrame = 0,
                fadeOutFactor = 1f,
                isVisible = true
            });

            // Raising every dirty flag makes the first runtime pass treat all properties as
            // changed.
            AddComponent(entity, new BeamDirtyState { flags = BeamDirtyFlags.All });
            AddComponent(entity, new BeamGpuPayload());
            // The buffer starts empty; commands such as those queued by the effect-manager bridge
            // are appended to it.
            AddBuffer<BeamPropertyCommand>(entity);

            // Mesh and Material are managed objects, so they go into a class component rather than
            // an unmanaged one.
            AddComponentObject(entity, new BeamRenderReference
            {
                mesh = authoring.mesh,
                material = authoring.material,
                subMeshIndex = authoring.subMeshIndex,
                layer = authoring.layer
            });
        }

        /// <summary>
        /// Color.linear converts the RGB channels from gamma to linear space and leaves alpha
        /// unchanged.
        /// </summary>
        private static float4 ToFloat4Linear(Color c)
        {
            Color lin = c.linear;
            return new float4(lin.r, lin.g, lin.b, lin.a);
        }
    }
}
