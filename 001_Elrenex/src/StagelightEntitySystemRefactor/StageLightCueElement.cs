/*
 * Plain cue data meant to be stored in dynamic buffers. Each effect area comes in an unscoped, a
 * group-scoped and a light-scoped variant. The systems that read these values decide which variant
 * applies.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// One timed beam cue: which layer/group/light it targets (id and FNV-1a hash, 0 = any), when it runs, and the group- and light-scoped motion, pattern, colour and intensity effects. Flags are 0 or 1.
    /// </summary>
    public struct StageLightCueElement : IBufferElementData
    {
        public FixedString64Bytes targetLayerId;
        public FixedString64Bytes targetGroupId;
        public FixedString64Bytes targetLightId;
        public int targetLayerIdHash;
        public int targetGroupIdHash;
        public int targetLightIdHash;
        public StageLightBeamShape targetShape;
        /// <summary>
        /// The three times are floats in seconds. The catalog element keeps its own playback start
        /// separately as a double.
        /// </summary>
        public float startTimeSec;
        public float durationSec;
        public float timeOffsetSec;
        public byte loop;
        /// <summary>
        /// Priority is an unsigned 16-bit value, so it runs from 0 to 65535.
        /// </summary>
        public ushort priority;
        public byte enabled;
        public StageLightMotionEffect groupMotionEffect;
        public StageLightMotionEffect lightMotionEffect;
        public byte motionUsesAbsoluteWorldRotation;
        public StageLightPatternEffect lightPatternEffect;
        public StageLightColorEffect groupColorEffect;
        public StageLightColorEffect lightColorEffect;
        public StageLightIntensityEffect groupIntensityEffect;
        public StageLightIntensityEffect lightIntensityEffect;
        /// <summary>
        /// The unprefixed angle pair sits beside the group and light pairs. The same three-way
        /// split repeats for the radii, the colour pairs, the intensity pairs and the seeds below.
        /// </summary>
        public float3 angleA;
        public float3 angleB;
        public float3 groupAngleA;
        public float3 groupAngleB;
        public float3 lightAngleA;
        public float3 lightAngleB;
        /// <summary>
        /// Pattern angles come as three scalars rather than an A/B pair of vectors like the motion
        /// angles.
        /// </summary>
        public float patternAngleA;
        public float patternAngleB;
        public float patternAngleC;
        public float motionRadius;
        public float groupMotionRadius;
        public float lightMotionRadius;
        public float patternRadius;
        /// <summary>
        /// The colours are four-component values stored as float4.
        /// </summary>
        public float4 groupColorA;
        public float4 groupColorB;
        public float4 lightColorA;
        public float4 lightColorB;
        public float4 colorA;
        public float4 colorB;
        public float groupMinIntensity;
        public float groupMaxIntensity;
        /// <summary>
        /// Light intensity is given as a start and end pair, while the group and unscoped
        /// intensities use a min and max pair.
        /// </summary>
        public float lightIntensityStart;
        public float lightIntensityEnd;
        public float minIntensity;
        public float maxIntensity;
        /// <summary>
        /// Each scope has its own unsigned seed, so group, light and unscoped randomness can differ
        /// independently.
        /// </summary>
        public uint groupRandomSeed;
        public uint lightRandomSeed;
        public uint randomSeed;
    }
}
