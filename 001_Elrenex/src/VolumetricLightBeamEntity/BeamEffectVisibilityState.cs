using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Visibility a stage-light effect gives a beam (1 visible, 0 hidden), its default, and whether CPU visibility is bypassed.
    /// </summary>
    public struct BeamEffectVisibilityState : IComponentData
    {
        public byte effectVisible;
        public byte defaultEffectVisible;
        public byte cpuVisibilityBypassed;
    }
}
