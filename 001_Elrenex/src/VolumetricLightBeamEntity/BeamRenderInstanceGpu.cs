/*
 * Declares a compact per-instance beam record of 13 float4 fields: basis vectors paired with cone
 * sizes, flat and gradient colors, photometry, falloff, attenuation and cookie/shadow flags. It
 * also exposes the record's byte stride.
 */
using System.Runtime.InteropServices;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order, so 13 float4 of 16 bytes each give
    /// a 208-byte stride, which is already a multiple of 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BeamRenderInstanceGpu
    {
        public float4 positionAndMaxDistance;
        public float4 forwardAndConeAngle;
        public float4 rightAndRadiusStart;
        public float4 upAndRadiusEnd;
        public float4 colorFlatAndIntensity;
        public float4 gradientColor0;
        public float4 gradientColor1;
        public float4 gradientColor2;
        public float4 gradientColor3;
        public float4 photometryAndFade;
        public float4 coneAndFalloff;
        public float4 attenuationAndNoise;
        public float4 cookieShadowAndFlags;

        public static readonly int StrideInBytes =
            System.Runtime.InteropServices.Marshal.SizeOf<BeamRenderInstanceGpu>();
    }
}
