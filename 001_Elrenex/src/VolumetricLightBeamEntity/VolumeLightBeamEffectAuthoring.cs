/*
 * Copies the inspector's flicker, pulse and hue-shift settings onto a volumetric light beam's ECS
 * entity while the game is running. On enable, or from the context menu, ApplyToRuntimeEntity
 * finds the beam authoring component and asks it for its runtime entity. It then writes a fresh
 * BeamEffectData through the default world's EntityManager and marks the beam dirty so it gets
 * updated.
 */
using Unity.Entities;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    [DisallowMultipleComponent]
    public sealed class VolumeLightBeamEffectAuthoring : MonoBehaviour
    {
        public VolumeLightBeamAuthoring target;
        public bool autoFindTarget = true;

        [Header("Effect")]
        public bool enableEffect = true;
        public bool affectIntensity = true;
        public bool affectColor = true;

        [Range(0f, 1f)] public float flickerAmplitude = 0.2f;
        public float flickerFrequency = 12f;

        [Range(0f, 1f)] public float pulseAmplitude = 0.35f;
        public float pulseFrequency = 2f;

        public float hueShiftSpeed = 0.05f;
        public float phaseOffset;

        /// <summary>
        /// Outside play mode there is no runtime entity to write to, so enabling in the editor does
        /// nothing.
        /// </summary>
        void OnEnable()
        {
            if (Application.isPlaying)
                ApplyToRuntimeEntity();
        }

        void OnValidate()
        {
            // Frequencies and hue speed are kept at zero or more, while the amplitudes are bounded
            // by their Range sliders instead.
            flickerFrequency = Mathf.Max(0f, flickerFrequency);
            pulseFrequency = Mathf.Max(0f, pulseFrequency);
            hueShiftSpeed = Mathf.Max(0f, hueShiftSpeed);
        }

        [ContextMenu("Apply Effect To Runtime Entity")]
        public void ApplyToRuntimeEntity()
        {
            if (!Application.isPlaying)
                return;

            // An assigned target always wins, and the lookup only searches this same GameObject.
            if (autoFindTarget && target == null)
                target = GetComponent<VolumeLightBeamAuthoring>();

            if (target == null)
                return;

            // If the beam reports no runtime entity, nothing changes, and the apply can be run
            // again later.
            if (!target.TryGetRuntimeEntity(out Entity runtimeEntity))
                return;

            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
                return;

            EntityManager entityManager = world.EntityManager;

            var effectData = new BeamEffectData
            {
                enabled = enableEffect,
                initialized = false,
                affectIntensity = affectIntensity,
                affectColor = affectColor,
                flickerAmplitude = flickerAmplitude,
                flickerFrequency = flickerFrequency,
                pulseAmplitude = pulseAmplitude,
                pulseFrequency = pulseFrequency,
                hueShiftSpeed = hueShiftSpeed,
                phaseOffset = phaseOffset
            };

            // Sets the component when it is present and adds it otherwise, so repeated applies
            // overwrite one component on the entity.
            if (entityManager.HasComponent<BeamEffectData>(runtimeEntity))
                entityManager.SetComponentData(runtimeEntity, effectData);
            else
                entityManager.AddComponentData(runtimeEntity, effectData);

            if (entityManager.HasComponent<BeamDirtyState>(runtimeEntity))
            {
                BeamDirtyState dirty = entityManager.GetComponentData<BeamDirtyState>(runtimeEntity);
                // The flags are ORed in, so any already-pending flags are kept; entities without
                // BeamDirtyState get the new data but no dirty mark.
                dirty.flags |= BeamDirtyFlags.Intensity | BeamDirtyFlags.Color | BeamDirtyFlags.GpuPayload;
                entityManager.SetComponentData(runtimeEntity, dirty);
            }
        }
    }
}
