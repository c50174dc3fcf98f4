/*
 * Byte-backed enums for beam mesh sharing, shader accuracy, quality tier, occlusion plane
 * alignment and property-command kinds. The explicit numbers fix each name's stored byte.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace VolumetricLightBeamEntity
{
    public enum BeamMeshType : byte
    {
        Shared = 0,
        Custom = 1
    }

    public enum BeamShaderAccuracy : byte
    {
        Fast = 0,
        High = 1
    }

    public enum BeamShaderQualityTier : byte
    {
        High = 0,
        MobileVr = 1,
        QuestBenchmark = 2,
        MobileVrDense = 3
    }

    public enum BeamOcclusionPlaneAlignment : byte
    {
        Surface = 0,
        Beam = 1
    }

    /// <summary>
    /// Each value is paired with one float4 payload inside a BeamPropertyCommand buffer element.
    /// </summary>
    public enum BeamPropertyCommandType : byte
    {
        SetIntensity = 0,
        SetColor = 1,
        SetSpotAngle = 2,
        SetFalloffEnd = 3
    }
}
