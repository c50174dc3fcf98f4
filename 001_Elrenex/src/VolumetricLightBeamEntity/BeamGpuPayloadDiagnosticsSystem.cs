/*
 * Runs in the presentation group after BeamGpuPayloadSystem, but OnCreate disables the system, so
 * its empty OnUpdate does nothing unless something re-enables it.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace VolumetricLightBeamEntity {
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    [UpdateAfter(typeof(BeamGpuPayloadSystem))]
    public partial struct BeamGpuPayloadDiagnosticsSystem : ISystem {
        public void OnCreate(ref SystemState state) {
            state.Enabled = false;
        }

        public void OnUpdate(ref SystemState state) {
        }
    }
}
