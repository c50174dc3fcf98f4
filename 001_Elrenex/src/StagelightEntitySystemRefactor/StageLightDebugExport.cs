/*
 * Exports the stage light catalog built in the default ECS world to a pretty-printed JSON file
 * under persistentDataPath, either from the context menu or on a timer during Play. The catalog
 * entity's flat layer, group, light and beam buffers are walked as nested first-index-plus-count
 * ranges and copied into serializable classes. Cue playbacks are gathered from a separate query,
 * and each beam gets its resolved state when its entity still has one. Entities and ids are turned
 * into ints or strings so JsonUtility can write them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace StagelightEntitySystemRefactor
{
    public sealed partial class StageLightDebugExport : MonoBehaviour
    {
        /// <summary>
        /// Output file name under persistentDataPath/StagelightEntitySystemRefactor; a blank name
        /// falls back to the default.
        /// </summary>
        public string fileName = "stage_light_refactor_snapshot.json";
        /// <summary>
        /// When false, lights are exported without beams, and each light's beams list is left null.
        /// </summary>
        public bool includeBeams = true;

        [Header("Auto Export (diagnostics)")]
        [Tooltip("Automatically writes the resolved beam snapshot to persistentDataPath a few seconds after Play, then periodically. Used to diagnose beam visibility from the exported resolved state.")]
        public bool autoExportSnapshotOnPlay = true;
        /// <summary>
        /// The first export waits at least 0.5 s whatever this says; an interval of zero or less
        /// makes it a single export.
        /// </summary>
        public float autoExportDelaySeconds = 4f;
        public float autoExportIntervalSeconds = 3f;
        /// <summary>
        /// -1 means the timer is not armed yet; Update arms it on the first Play frame with auto
        /// export on.
        /// </summary>
        private float m_NextAutoExportTime = -1f;

        /// <summary>
        /// Example: delay 4 with the first frame at Time.time 1.2 exports at 5.2, then at 8.2, 11.2
        /// and so on with interval 3. Turning auto export off leaves the timer as it is, so turning
        /// it back on continues the schedule and exports at once if the time has passed.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying || !autoExportSnapshotOnPlay)
            {
                return;
            }

            if (m_NextAutoExportTime < 0f)
            {
                m_NextAutoExportTime = Time.time + Mathf.Max(0.5f, autoExportDelaySeconds);
                return;
            }

            if (Time.time < m_NextAutoExportTime)
            {
                return;
            }

            ExportCatalogSnapshot();
            // float.MaxValue stops further exports for the rest of the session.
            m_NextAutoExportTime = autoExportIntervalSeconds > 0f
                ? Time.time + autoExportIntervalSeconds
                : float.MaxValue;
        }

        /// <summary>
        /// Can also be run from the component's context menu. Reads the first entity that has the
        /// catalog and all four buffers, and overwrites the output file each time; when there is no
        /// world or no catalog yet, it logs a warning and writes nothing.
        /// </summary>
        [ContextMenu("StagelightEntitySystemRefactor/Export Catalog Snapshot")]
        public void ExportCatalogSnapshot()
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                Debug.LogWarning("[StagelightEntitySystemRefactor] No default ECS world is available.");
                return;
            }

            EntityManager em = world.EntityManager;
            // Disposed in finally, which also covers the early return when no catalog exists.
            EntityQuery query = em.CreateEntityQuery(
                typeof(StageLightCatalog),
                typeof(StageLightLayerElement),
                typeof(StageLightGroupElement),
                typeof(StageLightLightElement),
                typeof(StageLightBeamElement));

            try
            {
                // The Temp array is disposed by the using block before the finally block disposes
                // the query.
                using (NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp))
                {
                    if (entities.Length == 0)
                    {
                        Debug.LogWarning("[StagelightEntitySystemRefactor] Catalog has not been built yet.");
                        return;
                    }

                    // If several catalog entities exist, only the first is exported.
                    Entity entity = entities[0];
                    StageLightCatalog catalog = em.GetComponentData<StageLightCatalog>(entity);
                    DynamicBuffer<StageLightLayerElement> layers = em.GetBuffer<StageLightLayerElement>(entity, false);
                    DynamicBuffer<StageLightGroupElement> groups = em.GetBuffer<StageLightGroupElement>(entity, false);
                    DynamicBuffer<StageLightLightElement> lights = em.GetBuffer<StageLightLightElement>(entity, false);
                    DynamicBuffer<StageLightBeamElement> beams = em.GetBuffer<StageLightBeamElement>(entity, false);

                    string json = JsonUtility.ToJson(BuildSnapshot(em, catalog, layers, groups, lights, beams), true);
                    string directory = Path.Combine(Application.persistentDataPath, "StagelightEntitySystemRefactor");
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(directory);
                    // The name is trimmed; if it is a rooted path, Path.Combine returns it alone
                    // and the folder above is not used.
                    string path = Path.Combine(directory, string.IsNullOrWhiteSpace(fileName) ? "stage_light_refactor_snapshot.json" : fileName.Trim());
                    File.WriteAllText(path, json);

                    Debug.Log("[StagelightEntitySystemRefactor] Exported catalog snapshot to " + path);
                }
            }
            finally
            {
                query.Dispose();
            }
        }

        /// <summary>
        /// Turns the flat buffers into a tree. Layers point into groups, groups into lights and
        /// lights into beams by a first index plus a count; firstGroupIndex 3 with groupCount 2
        /// takes groups 3 and 4. Indices outside a buffer are skipped without a message, so a list
        /// can be shorter than its recorded count. The header counts are copied from the catalog
        /// component as stored, not recounted.
        /// </summary>
        private SnapshotJson BuildSnapshot(
            EntityManager em,
            StageLightCatalog catalog,
            DynamicBuffer<StageLightLayerElement> layers,
            DynamicBuffer<StageLightGroupElement> groups,
            DynamicBuffer<StageLightLightElement> lights,
            DynamicBuffer<StageLightBeamElement> beams)
        {
            var snapshot = new SnapshotJson
            {
                version = catalog.version,
                sourceHash = catalog.sourceHash,
                builderCount = catalog.builderCount,
                layerCount = catalog.layerCount,
                groupCount = catalog.groupCount,
                lightCount = catalog.lightCount,
                beamCount = catalog.beamCount,
                cuePlaybacks = BuildCuePlaybacks(em, out int cuePlaybackCount, out int cueCount),
                cuePlaybackCount = cuePlaybackCount,
                cueCount = cueCount,
                layers = new List<LayerJson>(layers.Length)
            };

            for (int layerIndex = 0; layerIndex < layers.Length; layerIndex++)
            {
                StageLightLayerElement layer = layers[layerIndex];
                var layerJson = new LayerJson
                {
                    builderId = layer.builderId,
                    layerId = layer.layerId.ToString(),
                    layerType = layer.layerType,
                    stableKey = layer.layerStableKey,
                    groupCount = layer.groupCount,
                    lightCount = layer.lightCount,
                    beamCount = layer.beamCount,
                    center = ToJson(layer.centerPosition),
                    groups = new List<GroupJson>(layer.groupCount)
                };

                for (int groupOffset = 0; groupOffset < layer.groupCount; groupOffset++)
                {
                    int groupIndex = layer.firstGroupIndex + groupOffset;
                    if (groupIndex < 0 || groupIndex >= groups.Length)
                    {
                        continue;
                    }

                    StageLightGroupElement group = groups[groupIndex];
                    var groupJson = new GroupJson
                    {
                        builderId = group.builderId,
                        layerId = group.layerId.ToString(),
                        layerType = group.layerType,
                        groupId = group.groupId.ToString(),
                        stableKey = group.groupStableKey,
                        lightCount = group.lightCount,
                        beamCount = group.beamCount,
                        center = ToJson(group.centerPosition),
                        lights = new List<LightJson>(group.lightCount)
                    };

                    for (int lightOffset = 0; lightOffset < group.lightCount; lightOffset++)
                    {
                        int lightIndex = group.firstLightIndex + lightOffset;
                        if (lightIndex < 0 || lightIndex >= lights.Length)
                        {
                            continue;
                        }

                        StageLightLightElement light = lights[lightIndex];
                        var lightJson = new LightJson
                        {
                            lightId = light.lightId.ToString(),
                            stableKey = light.stableKey,
                            typeLight = light.typeLight.ToString(),
                            shape = light.shape.ToString(),
                            lightIndexInGroup = light.lightIndexInGroup,
                            worldXOrderIndex = light.worldXOrderIndex,
                            beamCount = light.beamCount,
                            position = ToJson(light.basePosition),
                            rotation = ToJson(light.baseRotation),
                            scale = ToJson(light.baseScale),
                            beams = includeBeams ? new List<BeamJson>(light.beamCount) : null
                        };

                        if (includeBeams)
                        {
                            for (int beamOffset = 0; beamOffset < light.beamCount; beamOffset++)
                            {
                                int beamIndex = light.firstBeamIndex + beamOffset;
                                if (beamIndex < 0 || beamIndex >= beams.Length)
                                {
                                    continue;
                                }

                                StageLightBeamElement beam = beams[beamIndex];
                                lightJson.beams.Add(BuildBeamJson(em, beam));
                            }
                        }

                        groupJson.lights.Add(lightJson);
                    }

                    layerJson.groups.Add(groupJson);
                }

                snapshot.layers.Add(layerJson);
            }

            return snapshot;
        }

        /// <summary>
        /// Collects every entity that has a cue playback and a cue buffer; playbackCount is the
        /// number of entities and cueCount the sum of all cue buffer lengths. A missing cue source
        /// gives the default struct, so its kind and id print their default values.
        /// </summary>
        private static List<CuePlaybackJson> BuildCuePlaybacks(EntityManager em, out int playbackCount, out int cueCount)
        {
            playbackCount = 0;
            cueCount = 0;
            var result = new List<CuePlaybackJson>();

            EntityQuery query = em.CreateEntityQuery(
                typeof(StageLightCuePlayback),
                typeof(StageLightCueElement));
            try
            {
                using (NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp))
                {
                    playbackCount = entities.Length;
                    for (int i = 0; i < entities.Length; i++)
                    {
                        Entity entity = entities[i];
                        StageLightCuePlayback playback = em.GetComponentData<StageLightCuePlayback>(entity);
                        DynamicBuffer<StageLightCueElement> cues = em.GetBuffer<StageLightCueElement>(entity, false);
                        StageLightCueSource source = em.HasComponent<StageLightCueSource>(entity)
                            ? em.GetComponentData<StageLightCueSource>(entity)
                            : default;

                        // Index and version together identify the entity in this world at export
                        // time.
                        var playbackJson = new CuePlaybackJson
                        {
                            entity = entity.Index,
                            entityVersion = entity.Version,
                            enabled = playback.enabled != 0,
                            resetWhenDisabled = playback.resetWhenDisabled != 0,
                            version = playback.version,
                            sourceKind = source.kind.ToString(),
                            sourceId = source.sourceId.ToString(),
                            sourceHash = source.sourceHash,
                            cueCount = cues.Length,
                            cues = new List<CueJson>(cues.Length)
                        };

                        cueCount += cues.Length;
                        for (int cueIndex = 0; cueIndex < cues.Length; cueIndex++)
                        {
                            playbackJson.cues.Add(BuildCueJson(cues[cueIndex]));
                        }

                        result.Add(playbackJson);
                    }
                }
            }
            finally
            {
                query.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Byte flags become bools by != 0; ids and effect enums are written as strings from
        /// ToString.
        /// </summary>
        private static CueJson BuildCueJson(StageLightCueElement cue)
        {
            return new CueJson
            {
                enabled = cue.enabled != 0,
                loop = cue.loop != 0,
                priority = cue.priority,
                targetLayerId = cue.targetLayerId.ToString(),
                targetGroupId = cue.targetGroupId.ToString(),
                targetLightId = cue.targetLightId.ToString(),
                startTimeSec = cue.startTimeSec,
                durationSec = cue.durationSec,
                timeOffsetSec = cue.timeOffsetSec,
                groupMotionEffect = cue.groupMotionEffect.ToString(),
                lightMotionEffect = cue.lightMotionEffect.ToString(),
                lightPatternEffect = cue.lightPatternEffect.ToString(),
                targetShape = cue.targetShape.ToString(),
                groupColorEffect = cue.groupColorEffect.ToString(),
                lightColorEffect = cue.lightColorEffect.ToString(),
                groupIntensityEffect = cue.groupIntensityEffect.ToString(),
                lightIntensityEffect = cue.lightIntensityEffect.ToString(),
                colorA = ToJson(cue.colorA),
                colorB = ToJson(cue.colorB),
                minIntensity = cue.minIntensity,
                maxIntensity = cue.maxIntensity
            };
        }

        /// <summary>
        /// Starts from defaults (owners and targets None, intensity scale 1, no transform or color)
        /// and overwrites them from the resolved beam state when the beam entity exists and has
        /// one, so an unresolved beam is still listed with its catalog data.
        /// </summary>
        private static BeamJson BuildBeamJson(EntityManager em, StageLightBeamElement beam)
        {
            var json = new BeamJson
            {
                beamEntity = beam.beamEntity.Index,
                beamEntityVersion = beam.beamEntity.Version,
                beamEntityId = beam.beamEntityId,
                beamIndexInLight = beam.beamIndexInLight,
                beamIndexInGroup = beam.beamIndexInGroup,
                groupLightIndex = beam.groupLightIndex,
                groupWorldXOrderIndex = beam.groupWorldXOrderIndex,
                stableKey = beam.beamStableKey,
                colorOwner = StageLightEffectOwner.None.ToString(),
                intensityOwner = StageLightEffectOwner.None.ToString(),
                shape = beam.shape.ToString(),
                shapeOwner = StageLightEffectOwner.None.ToString(),
                colorApplyTarget = StageLightApplyTarget.None.ToString(),
                intensityApplyTarget = StageLightApplyTarget.None.ToString(),
                shapeApplyTarget = StageLightApplyTarget.None.ToString(),
                intensityScale = 1f
            };

            if (em.Exists(beam.beamEntity) && em.HasComponent<StageLightResolvedBeamState>(beam.beamEntity))
            {
                StageLightResolvedBeamState resolved = em.GetComponentData<StageLightResolvedBeamState>(beam.beamEntity);
                json.position = ToJson(resolved.position);
                json.rotation = ToJson(resolved.rotation);
                json.scale = ToJson(resolved.scale);
                json.colorLinear = ToJson(resolved.colorLinear);
                json.intensityScale = resolved.intensityScale;
                json.colorOwner = resolved.colorOwner.ToString();
                json.intensityOwner = resolved.intensityOwner.ToString();
                json.colorApplyTarget = resolved.colorApplyTarget.ToString();
                json.intensityApplyTarget = resolved.intensityApplyTarget.ToString();
                json.shape = resolved.shape.ToString();
                json.shapeOwner = resolved.shapeOwner.ToString();
                json.shapeApplyTarget = resolved.shapeApplyTarget.ToString();
            }

            return json;
        }

        private static Vector3Json ToJson(Unity.Mathematics.float3 value)
        {
            return new Vector3Json { x = value.x, y = value.y, z = value.z };
        }

        /// <summary>
        /// The quaternion's components are read from its value float4 in x, y, z, w order.
        /// </summary>
        private static QuaternionJson ToJson(Unity.Mathematics.quaternion value)
        {
            return new QuaternionJson { x = value.value.x, y = value.value.y, z = value.value.z, w = value.value.w };
        }

        /// <summary>
        /// Maps a float4 color's x, y, z, w to r, g, b, a.
        /// </summary>
        private static ColorJson ToJson(Unity.Mathematics.float4 value)
        {
            return new ColorJson { r = value.x, g = value.y, b = value.z, a = value.w };
        }

        /// <summary>
        /// Root object of the file: the catalog header counts as stored on the catalog, the cue
        /// playback totals counted during export, and the layer tree. Fields are public on
        /// [Serializable] classes so JsonUtility writes them.
        /// </summary>
        [Serializable]
        private sealed class SnapshotJson
        {
            public int version;
            public int sourceHash;
            public int builderCount;
            public int layerCount;
            public int groupCount;
            public int lightCount;
            public int beamCount;
            public int cuePlaybackCount;
            public int cueCount;
            public List<CuePlaybackJson> cuePlaybacks;
            public List<LayerJson> layers;
        }

        /// <summary>
        /// One cue playback entity with its source and cues; sourceKind and sourceId are strings
        /// from ToString.
        /// </summary>
        [Serializable]
        private sealed class CuePlaybackJson
        {
            /// <summary>
            /// Entity index and version, meaningful only for the world and moment of the export.
            /// </summary>
            public int entity;
            public int entityVersion;
            public bool enabled;
            public bool resetWhenDisabled;
            public int version;
            public string sourceKind;
            public string sourceId;
            public int sourceHash;
            public int cueCount;
            public List<CueJson> cues;
        }

        /// <summary>
        /// One cue; times are in seconds as stored, effects and ids are strings, and colors use
        /// ColorJson.
        /// </summary>
        [Serializable]
        private sealed class CueJson
        {
            public bool enabled;
            public bool loop;
            public int priority;
            public string targetLayerId;
            public string targetGroupId;
            public string targetLightId;
            public float startTimeSec;
            public float durationSec;
            public float timeOffsetSec;
            public string groupMotionEffect;
            public string lightMotionEffect;
            public string lightPatternEffect;
            public string targetShape;
            public string groupColorEffect;
            public string lightColorEffect;
            public string groupIntensityEffect;
            public string lightIntensityEffect;
            public ColorJson colorA;
            public ColorJson colorB;
            public float minIntensity;
            public float maxIntensity;
        }

        /// <summary>
        /// One layer with its groups; layerType is written as the raw int and layerId as a string.
        /// </summary>
        [Serializable]
        private sealed class LayerJson
        {
            public int builderId;
            public string layerId;
            public int layerType;
            public int stableKey;
            public int groupCount;
            public int lightCount;
            public int beamCount;
            public Vector3Json center;
            public List<GroupJson> groups;
        }

        [Serializable]
        private sealed class GroupJson
        {
            public int builderId;
            public string layerId;
            public int layerType;
            public string groupId;
            public int stableKey;
            public int lightCount;
            public int beamCount;
            public Vector3Json center;
            public List<LightJson> lights;
        }

        /// <summary>
        /// One light; position, rotation and scale are the base transform from the catalog, not
        /// resolved runtime values.
        /// </summary>
        [Serializable]
        private sealed class LightJson
        {
            public string lightId;
            public int stableKey;
            public string typeLight;
            public string shape;
            public int lightIndexInGroup;
            public int worldXOrderIndex;
            public int beamCount;
            public Vector3Json position;
            public QuaternionJson rotation;
            public Vector3Json scale;
            /// <summary>
            /// Null when includeBeams is false.
            /// </summary>
            public List<BeamJson> beams;
        }

        /// <summary>
        /// One beam; the transform, color, owner and target fields come from the resolved state and
        /// keep their defaults when none was found.
        /// </summary>
        [Serializable]
        private sealed class BeamJson
        {
            public int beamEntity;
            public int beamEntityVersion;
            public int beamEntityId;
            public int beamIndexInLight;
            public int beamIndexInGroup;
            public int groupLightIndex;
            public int groupWorldXOrderIndex;
            public int stableKey;
            public Vector3Json position;
            public QuaternionJson rotation;
            public Vector3Json scale;
            public ColorJson colorLinear;
            public float intensityScale;
            public string colorOwner;
            public string intensityOwner;
            public string shape;
            public string shapeOwner;
            public string colorApplyTarget;
            public string intensityApplyTarget;
            public string shapeApplyTarget;
        }

        /// <summary>
        /// Plain holders for float3, quaternion and float4 values, so they serialize as named
        /// members.
        /// </summary>
        [Serializable]
        private sealed class Vector3Json
        {
            public float x;
            public float y;
            public float z;
        }

        [Serializable]
        private sealed class QuaternionJson
        {
            public float x;
            public float y;
            public float z;
            public float w;
        }

        [Serializable]
        private sealed class ColorJson
        {
            public float r;
            public float g;
            public float b;
            public float a;
        }
    }
}
