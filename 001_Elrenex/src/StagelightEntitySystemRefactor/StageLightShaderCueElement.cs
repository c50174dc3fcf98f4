using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// One timed material (shader) cue for VFX_EnvironmentController: the target, the material key, colour and intensity as text, and the effect. Flags are 0 or 1.
    /// </summary>
    public struct StageLightShaderCueElement : IBufferElementData
    {
        public FixedString64Bytes key;
        public FixedString64Bytes targetLayerId;
        public FixedString64Bytes targetComponentId;
        public FixedString64Bytes targetName;
        public FixedString64Bytes color;
        public FixedString64Bytes intensity;
        public int keyHash;
        public int targetLayerIdHash;
        public int targetComponentIdHash;
        public int targetNameHash;
        public int cueHash;
        public int mode;
        public StageLightShaderEffect shaderEffect;
        public StageLightIntensityEffect intensityEffect;
        public float speed;
        public float minIntensity;
        public float maxIntensity;
        public float startTimeSec;
        public float durationSec;
        public float timeOffsetSec;
        public byte loop;
        public byte enabled;
        public byte triggerOnEnter;
        public byte applyIntensity;
        public ushort priority;
    }
}
