/*
 * A byte-sized enum that selects beam noise as disabled, world-space or local-space.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;

namespace VolumetricLightBeamEntity
{
    public enum BeamNoiseMode : byte
    {
        Disabled,
        WorldSpace,
        LocalSpace,
    }
}
