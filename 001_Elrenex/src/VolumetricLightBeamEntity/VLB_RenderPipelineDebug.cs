/*
 * A serializable, authoring-side description of one beam. It uses Unity types such as Color,
 * Vector2, Vector3 and Vector4, and Default builds a complete starting value. An internal enum
 * names two mesh profiles. The field set matches BuilderGroupLightTemplateData, except that this
 * struct keeps a Color and a four-key gradient instead of float4 colors.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// An int-backed enum with two explicit values, 0 and 1.
    /// </summary>
    internal enum BeamMeshProfile : int
    {
        Cone = 0,
        ScannerSheet = 1
    }

    [Serializable]
    public partial struct BeamAuthoringData
    {
        /// <summary>
        /// The first nine fields match BeamStaticVariant, except that the serialized color and
        /// gradient use Unity types.
        /// </summary>
        public BeamDimensions dimensions;
        public BeamMeshType meshType;
        public BeamShaderAccuracy shaderAccuracy;
        public BeamBlendingMode blendingMode;
        public BeamColorMode colorMode;
        /// <summary>
        /// A Unity Color here. The ECS-side structs hold colors as float4.
        /// </summary>
        public Color flatColor;
        public BeamGradient4Keys gradient4;
        public bool colorFromAttachedLight;
        public bool intensityFromAttachedLight;
        public bool intensityAdvanced;
        public float intensityInside;
        public float intensityOutside;
        public float intensityMultiplier;
        public bool spotAngleFromAttachedLight;
        public float spotAngleDeg;
        public float coneRadiusStart;
        public float fallOffStart;
        public float fallOffEnd;
        public float cameraClippingDistance;
        public Vector2 tiltFactor;
        public Vector3 skewingLocalForwardDirection;
        public bool geomCap;
        public int geomSides;
        public int geomSegments;
        public BeamAttenuation attenuation;
        public float attenuationBlend;
        public float fresnelPow;
        public float glareFrontal;
        public float glareBehind;
        public float depthBlendDistance;
        public BeamNoiseMode noiseMode;
        public float noiseIntensity;
        public bool noiseScaleUseGlobal;
        public float noiseScaleLocal;
        public bool noiseVelocityUseGlobal;
        public Vector3 noiseVelocityLocal;
        public bool enableCookie;
        public float cookieTiling;
        public float cookieStrength;
        public float shadowFactor;
        public bool enableFrustumCulling;
        /// <summary>
        /// Default sets both fade-out fields to -1.
        /// </summary>
        public float fadeOutBegin;
        public float fadeOutEnd;
        public bool enableAdditionalClippingPlane;
        /// <summary>
        /// The clipping plane is kept as a Vector4. BuilderGroupLightTemplateData holds it as a
        /// float4 named additionalClippingPlaneWs.
        /// </summary>
        public Vector4 additionalClippingPlaneWs;
        public bool enableRaycastOcclusion;
        /// <summary>
        /// Default uses ~0, which is -1 as an int with all 32 bits set, so every layer is included.
        /// </summary>
        public int occlusionLayerMask;
        public bool occlusionConsiderTriggers;
        public BeamOcclusionPlaneAlignment occlusionPlaneAlignment;
        public float occlusionPlaneOffset;
        public float occlusionFadeDistanceToSurface;
        public int occlusionUpdateEveryNFrames;
        /// <summary>
        /// The update-interval and distance fields match the BeamLodPolicy fields one-for-one.
        /// </summary>
        public int nearUpdateInterval;
        public int midUpdateInterval;
        public int farUpdateInterval;
        public float nearDistance;
        public float midDistance;
        public float farDistance;

        /// <summary>
        /// Sets every field explicitly, so nothing depends on C# zero defaults. Color, intensity
        /// and spot angle are read from the attached light, yet white, 1 and 35 degrees are still
        /// set.
        /// </summary>
        public static BeamAuthoringData Default()
        {
            // Noise is Disabled, but its intensity, scale and velocity still get values: 0.5, 0.5
            // and (0, 0, 0.03). The LOD pairs are intervals 1, 2 and 4 with distances 12, 30 and
            // 80. The mesh uses 18 sides and 5 segments with no cap.
            return new BeamAuthoringData
            {
                dimensions = BeamDimensions.Dim3D,
                meshType = BeamMeshType.Shared,
                shaderAccuracy = BeamShaderAccuracy.Fast,
                blendingMode = BeamBlendingMode.Additive,
                colorMode = BeamColorMode.Flat,
                flatColor = Color.white,
                gradient4 = new BeamGradient4Keys
                {
                    color0 = Color.white,
                    color1 = Color.white,
                    color2 = Color.white,
                    color3 = Color.white
                },
                colorFromAttachedLight = true,
                intensityFromAttachedLight = true,
                intensityAdvanced = false,
                intensityInside = 1f,
                intensityOutside = 1f,
                intensityMultiplier = 1f,
                spotAngleFromAttachedLight = true,
                spotAngleDeg = 35f,
                coneRadiusStart = 0f,
                fallOffStart = 0f,
                fallOffEnd = 3f,
                cameraClippingDistance = 0f,
                tiltFactor = new Vector2(0f, 0f),
                skewingLocalForwardDirection = Vector3.forward,
                geomCap = false,
                geomSides = 18,
                geomSegments = 5,
                attenuation = BeamAttenuation.Quadratic,
                attenuationBlend = 0.5f,
                fresnelPow = 8f,
                glareFrontal = 0f,
                glareBehind = 0f,
                depthBlendDistance = 0f,
                noiseMode = BeamNoiseMode.Disabled,
                noiseIntensity = 0.5f,
                noiseScaleUseGlobal = true,
                noiseScaleLocal = 0.5f,
                noiseVelocityUseGlobal = true,
                noiseVelocityLocal = new Vector3(0f, 0f, 0.03f),
                enableCookie = false,
                cookieTiling = 1f,
                cookieStrength = 0f,
                shadowFactor = 0f,
                enableFrustumCulling = true,
                fadeOutBegin = -1f,
                fadeOutEnd = -1f,
                enableAdditionalClippingPlane = false,
                additionalClippingPlaneWs = Vector4.zero,
                enableRaycastOcclusion = false,
                occlusionLayerMask = ~0,
                occlusionConsiderTriggers = false,
                occlusionPlaneAlignment = BeamOcclusionPlaneAlignment.Surface,
                occlusionPlaneOffset = 0f,
                occlusionFadeDistanceToSurface = 0f,
                occlusionUpdateEveryNFrames = 1,
                nearUpdateInterval = 1,
                midUpdateInterval = 2,
                farUpdateInterval = 4,
                nearDistance = 12f,
                midDistance = 30f,
                farDistance = 80f
            };
        }
    }
}
