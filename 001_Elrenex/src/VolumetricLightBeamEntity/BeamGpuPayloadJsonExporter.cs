/*
 * Dumps each ECS entity that carries a BeamGpuPayload in the default world to an indented JSON
 * file, started from the component's context menu. ExportAllBeamGpuPayloads gets the
 * EntityManager, queries the payload entities and can drop invisible ones. It builds one row per
 * entity from the payload plus each related component that the inspector flags request and the
 * entity has. The ToJson overloads copy component fields into nested serializable classes and turn
 * float2/float4 values into x/y/z/w objects. WriteDump serializes the result with Newtonsoft.Json
 * under Application.persistentDataPath. Nothing is written when no default world exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    [DisallowMultipleComponent]
    public sealed class BeamGpuPayloadJsonExporter : MonoBehaviour
    {
        /// <summary>
        /// BuildOutputPath cleans this name, and a blank name falls back to the default. An
        /// existing file with the same name is overwritten on every export.
        /// </summary>
        [SerializeField]
        private string outputFileName = "beam_gpu_payloads.json";

        /// <summary>
        /// Filters only entities that have BeamRuntimeState. The loop shows how their visibility is
        /// resolved.
        /// </summary>
        [SerializeField]
        private bool includeOnlyVisible = false;

        /// <summary>
        /// Each include flag adds its section only when the entity also has the matching component.
        /// Otherwise that row field stays null.
        /// </summary>
        [SerializeField]
        private bool includeTransform = true;

        [SerializeField]
        private bool includeRuntimeState = true;

        [SerializeField]
        private bool includeGroupBinding = true;

        [SerializeField]
        private bool includeDirtyState = true;

        [SerializeField]
        private bool includeGpuUploadIndex = true;

        /// <summary>
        /// Works only in Play Mode, because it reads World.DefaultGameObjectInjectionWorld.
        /// </summary>
        [ContextMenu("VLBE/Export All BeamGpuPayload JSON")]
        public void ExportAllBeamGpuPayloads()
        {
            if (!TryGetEntityManager(out var entityManager))
                return;

            // The query only reads components, and the using declaration disposes the Temp array
            // when the method returns.
            using var entities = entityManager
                .CreateEntityQuery(ComponentType.ReadOnly<BeamGpuPayload>())
                .ToEntityArray(Unity.Collections.Allocator.Temp);

            // Frame and time are captured before the loop. payloadCount stays 0 until the loop
            // ends, and the list capacity is only an upper bound.
            var dump = new BeamGpuPayloadDumpJson
            {
                frame = Time.frameCount,
                timeSec = Time.timeAsDouble,
                payloadCount = 0,
                includeOnlyVisible = includeOnlyVisible,
                beams = new List<BeamGpuPayloadRowJson>(entities.Length)
            };

            for (int i = 0; i < entities.Length; i++)
            {
                Entity entity = entities[i];
                // Skips entities that no longer exist or have lost the payload, so the later
                // GetComponentData calls find the component.
                if (!entityManager.Exists(entity) || !entityManager.HasComponent<BeamGpuPayload>(entity))
                    continue;

                // The runtime state is read once and used both for the visibility filter and for
                // the runtime section of the row.
                BeamRuntimeState runtime = default;
                bool hasRuntime = entityManager.HasComponent<BeamRuntimeState>(entity);
                if (hasRuntime)
                {
                    runtime = entityManager.GetComponentData<BeamRuntimeState>(entity);
                    // A beam is visible when runtime.isVisible is true and, if the entity has
                    // BeamEffectVisibilityState, effectVisible is nonzero. Without that component,
                    // only isVisible counts.
                    bool visible = entityManager.HasComponent<BeamEffectVisibilityState>(entity)
                        ? BeamVisibilityUtility.ResolveFinalVisibility(runtime, entityManager.GetComponentData<BeamEffectVisibilityState>(entity))
                        : BeamVisibilityUtility.ResolveFinalVisibility(runtime);

                    // Entities without BeamRuntimeState never reach this check, so they are
                    // exported even when includeOnlyVisible is set.
                    if (includeOnlyVisible && !visible)
                        continue;
                }

                var payload = entityManager.GetComponentData<BeamGpuPayload>(entity);
                var row = new BeamGpuPayloadRowJson
                {
                    entityIndex = entity.Index,
                    entityVersion = entity.Version,
                    payload = ToJson(payload)
                };

                if (includeTransform && entityManager.HasComponent<LocalToWorld>(entity))
                {
                    row.transform = ToJson(entityManager.GetComponentData<LocalToWorld>(entity));
                }

                if (includeRuntimeState && hasRuntime)
                {
                    row.runtime = ToJson(runtime);
                }

                if (includeGroupBinding && entityManager.HasComponent<BeamGroupBinding>(entity))
                {
                    row.groupBinding = ToJson(entityManager.GetComponentData<BeamGroupBinding>(entity));
                }

                if (includeDirtyState && entityManager.HasComponent<BeamDirtyState>(entity))
                {
                    row.dirty = ToJson(entityManager.GetComponentData<BeamDirtyState>(entity));
                }

                // Stored as a nullable int, so an entity without an upload index writes null
                // rather than a misleading 0.
                if (includeGpuUploadIndex && entityManager.HasComponent<BeamGpuUploadIndex>(entity))
                {
                    row.gpuUploadIndex = entityManager.GetComponentData<BeamGpuUploadIndex>(entity).value;
                }

                dump.beams.Add(row);
            }

            // Counts the rows actually written after filtering, which can be fewer than the number
            // of queried entities.
            dump.payloadCount = dump.beams.Count;
            WriteDump(dump);
        }

        /// <summary>
        /// Returns false when the default world is missing or already disposed. The out value is
        /// then default and must not be used.
        /// </summary>
        private bool TryGetEntityManager(out EntityManager entityManager)
        {
            entityManager = default;
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                Debug.LogWarning("[VLBE/GpuPayloadExporter] No default ECS world. Enter Play Mode and try again.");
                return false;
            }

            entityManager = world.EntityManager;
            return true;
        }

        private void WriteDump(BeamGpuPayloadDumpJson dump)
        {
            string outputPath = BuildOutputPath(outputFileName);
            string directory = Path.GetDirectoryName(outputPath);
            // Creates the snapshot folder on the first export. Directory.CreateDirectory does
            // nothing when the folder already exists.
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);

            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
            // The settings keep Newtonsoft's default null handling, so skipped optional sections
            // appear as null properties.
            string json = JsonConvert.SerializeObject(dump, settings);
            File.WriteAllText(outputPath, json);
            Debug.Log($"[VLBE/GpuPayloadExporter] Exported {dump.payloadCount} BeamGpuPayload rows to {outputPath}");
        }

        /// <summary>
        /// Blank names fall back to the default, and other names are trimmed. Each invalid
        /// file-name character becomes an underscore, so " logs/run.json " gives "logs_run.json".
        /// Path separators are among the replaced characters, so the name cannot point into a
        /// subfolder.
        /// </summary>
        private static string BuildOutputPath(string fileName)
        {
            string safeName = string.IsNullOrWhiteSpace(fileName)
                ? "beam_gpu_payloads.json"
                : fileName.Trim();

            foreach (char invalid in Path.GetInvalidFileNameChars())
                safeName = safeName.Replace(invalid, '_');

            return Path.Combine(Application.persistentDataPath, "VolumetricLightBeamEntitySnapshots", safeName);
        }

        /// <summary>
        /// Copies all 33 float4 fields one to one. A field added to BeamGpuPayload appears in the
        /// dump only if it is also added here and in BeamGpuPayloadJson.
        /// </summary>
        private static BeamGpuPayloadJson ToJson(in BeamGpuPayload payload)
        {
            return new BeamGpuPayloadJson
            {
                colorAndIntensity = ToJson(payload.colorAndIntensity),
                gradientColor0 = ToJson(payload.gradientColor0),
                gradientColor1 = ToJson(payload.gradientColor1),
                gradientColor2 = ToJson(payload.gradientColor2),
                gradientColor3 = ToJson(payload.gradientColor3),
                coneData0 = ToJson(payload.coneData0),
                coneData1 = ToJson(payload.coneData1),
                attenuationAndNoise = ToJson(payload.attenuationAndNoise),
                noiseVelocityAndScale = ToJson(payload.noiseVelocityAndScale),
                modeAndFlags = ToJson(payload.modeAndFlags),
                misc = ToJson(payload.misc),
                tiltAndCap = ToJson(payload.tiltAndCap),
                skewingForwardWs = ToJson(payload.skewingForwardWs),
                clippingPlaneWs = ToJson(payload.clippingPlaneWs),
                occlusionPlaneWs = ToJson(payload.occlusionPlaneWs),
                occlusionData = ToJson(payload.occlusionData),
                cookieShadow = ToJson(payload.cookieShadow),
                stageLightColorAAndStartTime = ToJson(payload.stageLightColorAAndStartTime),
                stageLightColorBAndDuration = ToJson(payload.stageLightColorBAndDuration),
                stageLightColorEffectParams = ToJson(payload.stageLightColorEffectParams),
                stageLightIntensityEffectParams0 = ToJson(payload.stageLightIntensityEffectParams0),
                stageLightIntensityEffectParams1 = ToJson(payload.stageLightIntensityEffectParams1),
                stageLightLightIntensityEffectParams0 = ToJson(payload.stageLightLightIntensityEffectParams0),
                stageLightLightIntensityEffectParams1 = ToJson(payload.stageLightLightIntensityEffectParams1),
                stageLightMotionEffectParams0 = ToJson(payload.stageLightMotionEffectParams0),
                stageLightMotionEffectParams1 = ToJson(payload.stageLightMotionEffectParams1),
                stageLightMotionEffectParams2 = ToJson(payload.stageLightMotionEffectParams2),
                stageLightPatternEffectParams0 = ToJson(payload.stageLightPatternEffectParams0),
                stageLightPatternEffectParams1 = ToJson(payload.stageLightPatternEffectParams1),
                stageLightPatternEffectParams2 = ToJson(payload.stageLightPatternEffectParams2),
                stageLightShapeEffectParams0 = ToJson(payload.stageLightShapeEffectParams0),
                stageLightShapeEffectParams1 = ToJson(payload.stageLightShapeEffectParams1),
                stageLightShapeEffectParams2 = ToJson(payload.stageLightShapeEffectParams2)
            };
        }

        /// <summary>
        /// Writes the matrix column by column, as Unity.Mathematics stores it. For an ordinary
        /// transform, c3.xyz is the world position.
        /// </summary>
        private static BeamTransformJson ToJson(in LocalToWorld ltw)
        {
            float4x4 value = ltw.Value;
            return new BeamTransformJson
            {
                c0 = ToJson(value.c0),
                c1 = ToJson(value.c1),
                c2 = ToJson(value.c2),
                c3 = ToJson(value.c3)
            };
        }

        /// <summary>
        /// Copies scalar runtime fields directly, while coneSlopeCosSin becomes a Float2Json.
        /// </summary>
        private static BeamRuntimeStateJson ToJson(in BeamRuntimeState runtime)
        {
            return new BeamRuntimeStateJson
            {
                coneRadiusEnd = runtime.coneRadiusEnd,
                coneAngleRad = runtime.coneAngleRad,
                maxGeometryDistance = runtime.maxGeometryDistance,
                coneApexOffsetZ = runtime.coneApexOffsetZ,
                coneSlopeCosSin = ToJson(runtime.coneSlopeCosSin),
                attenuationLerpLinearQuad = runtime.attenuationLerpLinearQuad,
                updateInterval = runtime.updateInterval,
                nextUpdateFrame = runtime.nextUpdateFrame,
                fadeOutFactor = runtime.fadeOutFactor,
                isVisible = runtime.isVisible
            };
        }

        /// <summary>
        /// groupType and mirrorAxis are written as their ToString text rather than as numbers.
        /// </summary>
        private static BeamGroupBindingJson ToJson(in BeamGroupBinding binding)
        {
            return new BeamGroupBindingJson
            {
                beamId = binding.beamId,
                spawnerId = binding.spawnerId,
                groupId = binding.groupId,
                groupInstanceId = binding.groupInstanceId,
                beamIndexInGroup = binding.beamIndexInGroup,
                groupType = binding.groupType.ToString(),
                mirrorAxis = binding.mirrorAxis.ToString()
            };
        }

        /// <summary>
        /// Keeps both the ToString text and the integer cast of the flags, so the raw bit value
        /// sits beside the readable form.
        /// </summary>
        private static BeamDirtyStateJson ToJson(in BeamDirtyState dirty)
        {
            return new BeamDirtyStateJson
            {
                flags = dirty.flags.ToString(),
                rawValue = (int)dirty.flags
            };
        }

        private static Float2Json ToJson(float2 value)
        {
            return new Float2Json { x = value.x, y = value.y };
        }

        private static Float4Json ToJson(float4 value)
        {
            return new Float4Json { x = value.x, y = value.y, z = value.z, w = value.w };
        }

        /// <summary>
        /// Top-level JSON object. includeOnlyVisible is recorded so a reader can tell whether rows
        /// were filtered.
        /// </summary>
        [Serializable]
        private sealed class BeamGpuPayloadDumpJson
        {
            public int frame;
            public double timeSec;
            public int payloadCount;
            public bool includeOnlyVisible;
            public List<BeamGpuPayloadRowJson> beams;
        }

        /// <summary>
        /// One row per exported entity. Entity index and version together identify it within this
        /// world at export time, and skipped sections stay null.
        /// </summary>
        [Serializable]
        private sealed class BeamGpuPayloadRowJson
        {
            public int entityIndex;
            public int entityVersion;
            public BeamGroupBindingJson groupBinding;
            public int? gpuUploadIndex;
            public BeamTransformJson transform;
            public BeamRuntimeStateJson runtime;
            public BeamDirtyStateJson dirty;
            public BeamGpuPayloadJson payload;
        }

        /// <summary>
        /// Field names match BeamGpuPayload, so the JSON keys equal the component's own field
        /// names.
        /// </summary>
        [Serializable]
        private sealed class BeamGpuPayloadJson
        {
            public Float4Json colorAndIntensity;
            public Float4Json gradientColor0;
            public Float4Json gradientColor1;
            public Float4Json gradientColor2;
            public Float4Json gradientColor3;
            public Float4Json coneData0;
            public Float4Json coneData1;
            public Float4Json attenuationAndNoise;
            public Float4Json noiseVelocityAndScale;
            public Float4Json modeAndFlags;
            public Float4Json misc;
            public Float4Json tiltAndCap;
            public Float4Json skewingForwardWs;
            public Float4Json clippingPlaneWs;
            public Float4Json occlusionPlaneWs;
            public Float4Json occlusionData;
            public Float4Json cookieShadow;
            public Float4Json stageLightColorAAndStartTime;
            public Float4Json stageLightColorBAndDuration;
            public Float4Json stageLightColorEffectParams;
            public Float4Json stageLightIntensityEffectParams0;
            public Float4Json stageLightIntensityEffectParams1;
            public Float4Json stageLightLightIntensityEffectParams0;
            public Float4Json stageLightLightIntensityEffectParams1;
            public Float4Json stageLightMotionEffectParams0;
            public Float4Json stageLightMotionEffectParams1;
            public Float4Json stageLightMotionEffectParams2;
            public Float4Json stageLightPatternEffectParams0;
            public Float4Json stageLightPatternEffectParams1;
            public Float4Json stageLightPatternEffectParams2;
            public Float4Json stageLightShapeEffectParams0;
            public Float4Json stageLightShapeEffectParams1;
            public Float4Json stageLightShapeEffectParams2;
        }

        [Serializable]
        private sealed class BeamTransformJson
        {
            public Float4Json c0;
            public Float4Json c1;
            public Float4Json c2;
            public Float4Json c3;
        }

        [Serializable]
        private sealed class BeamRuntimeStateJson
        {
            public float coneRadiusEnd;
            public float coneAngleRad;
            public float maxGeometryDistance;
            public float coneApexOffsetZ;
            public Float2Json coneSlopeCosSin;
            public float attenuationLerpLinearQuad;
            public int updateInterval;
            public int nextUpdateFrame;
            public float fadeOutFactor;
            public bool isVisible;
        }

        [Serializable]
        private sealed class BeamGroupBindingJson
        {
            public int beamId;
            public int spawnerId;
            public int groupId;
            public int groupInstanceId;
            public int beamIndexInGroup;
            public string groupType;
            public string mirrorAxis;
        }

        [Serializable]
        private sealed class BeamDirtyStateJson
        {
            public string flags;
            public int rawValue;
        }

        /// <summary>
        /// Plain holders that make vectors serialize as named numeric properties instead of
        /// Unity.Mathematics structs.
        /// </summary>
        [Serializable]
        private sealed class Float2Json
        {
            public float x;
            public float y;
        }

        [Serializable]
        private sealed class Float4Json
        {
            public float x;
            public float y;
            public float z;
            public float w;
        }
    }
}
