/*
 * Turns the effect authoring component into a BeamEffectData at bake time, but only when a beam
 * authoring target is assigned or can be found on the same GameObject. Frequencies and hue speed
 * are clamped to zero or more here as well, matching OnValidate.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    public sealed class VolumeLightBeamEffectBaker : Baker<VolumeLightBeamEffectAuthoring>
    {
        public override void Bake(VolumeLightBeamEffectAuthoring authoring)
        {
            VolumeLightBeamAuthoring resolvedTarget = authoring.target != null
                ? authoring.target
                : authoring.GetComponent<VolumeLightBeamAuthoring>();

            if (resolvedTarget == null)
                return;

            // The entity comes from this baker's own GameObject, not from resolvedTarget, which
            // only decides whether baking happens.
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, new BeamEffectData
            {
                enabled = authoring.enableEffect,
                initialized = false,
                affectIntensity = authoring.affectIntensity,
                affectColor = authoring.affectColor,
                flickerAmplitude = authoring.flickerAmplitude,
                flickerFrequency = math.max(0f, authoring.flickerFrequency),
                pulseAmplitude = authoring.pulseAmplitude,
                pulseFrequency = math.max(0f, authoring.pulseFrequency),
                hueShiftSpeed = math.max(0f, authoring.hueShiftSpeed),
                phaseOffset = authoring.phaseOffset
            });
        }
    }
}
