using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamValidateSystem))]
    public partial struct BeamDerivedSystem : ISystem
    {
        const BeamDirtyFlags DerivedInputMask = BeamDirtyFlags.Cone | BeamDirtyFlags.Attenuation;

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var (cone, attenuation, runtime, dirty) in SystemAPI
                                                                  .Query<RefRO<BeamCone>, RefRO<BeamAttenuationData>, RefRW<BeamRuntimeState>, RefRW<BeamDirtyState>>())
            {
                // The half-angle is used because the stored angle spans the full cone; 60 degrees
                // gives cos(30°) ≈ 0.866.
                runtime.ValueRW.spotCosOuter = math.cos(math.radians(0.5f * cone.ValueRO.spotAngleDeg));
                // The inner angle is not clamped by the validate system, so this cosine uses
                // whatever value is stored.
                runtime.ValueRW.spotCosInner = math.cos(math.radians(0.5f * cone.ValueRO.spotAngleInner));
                runtime.ValueRW.attenuationFunctionRadiusBlend = math.saturate(attenuation.ValueRO.attenuationRadiusBlend);
                // Only the cone and attenuation bits are cleared; other dirty flags stay set for
                // whatever consumes them.
                dirty.ValueRW.flags &= ~DerivedInputMask;
            }
        }
    }
}
