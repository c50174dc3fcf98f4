/*
 * Each update, recomputes derived beam runtime values for every entity with cone, attenuation,
 * runtime and dirty-state components. It runs after BeamValidateSystem has clamped those inputs,
 * then clears the cone and attenuation dirty bits.
 */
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
        /// <summary>
        /// Both inputs that feed the derived runtime values share one mask, so a single AND-NOT
        /// clears them together.
        /// </summary>
        const BeamDirtyFlags DerivedInputMask = BeamDirtyFlags.Cone | BeamDirtyFlags.Attenuation;

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var (cone, attenuation, runtime, dirty) in SystemAPI
                                                                  .Query<RefRO<BeamCone>, RefRO<BeamAttenuationData>, RefRW<BeamRuntimeState>, RefRW<BeamDirtyState>>())
            {
                // Fills the cone geometry (end radius, angle, apex, slope) and the attenuation lerp
                // from the cone and attenuation data.
                StagelightEntitySystemRefactor.StageLightEffectMath.ApplyDerivedRuntime(in cone.ValueRO, in attenuation.ValueRO, ref runtime.ValueRW);
                // Only these two bits are cleared; any other dirty flags on the entity stay set.
                dirty.ValueRW.flags &= ~DerivedInputMask;
            }
        }
    }
}
