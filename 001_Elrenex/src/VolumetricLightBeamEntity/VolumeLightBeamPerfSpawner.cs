/*
 * Spawns a field of volumetric light beam GameObjects under this component and can animate them.
 * Spawn points come either from an exported hierarchy JSON asset or from a grid centered on the
 * spawner. SpawnBeams clears the existing children, makes sure a shared material exists and builds
 * the point list. It then creates one VolumeLightBeamAuthoring per point; when the default ECS
 * world exists and the authoring exposes a runtime entity, it tags that entity with a group
 * binding and, in ECS animation mode, with per-beam animation parameters. In CPU mode, Update
 * drives each beam from the random values kept in m_Beams and pushes the results to the runtime on
 * staggered frames.
 */
using System;
using System.Collections.Generic;
using Elrenex.Features.Client.StageLight;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    public sealed partial class VolumeLightBeamPerfSpawner : MonoBehaviour
    {
        /// <summary>
        /// Number of grid points, used only when the grid is the point source. [Min(1)] limits only
        /// the inspector, so the grid code still guards against zero or negative values.
        /// </summary>
        [Header("Spawn")]
        [Min(1)]
        public int beamCount = 300;
        /// <summary>
        /// Grid width in beams; values below 1 are treated as 1 when the grid is built.
        /// </summary>
        [Min(1)]
        public int columns = 20;
        /// <summary>
        /// Distance between grid neighbours: x is along local X between columns, y is along local Z
        /// between rows.
        /// </summary>
        public Vector2 spacing = new Vector2(1.8f, 1.8f);
        /// <summary>
        /// Local Y of every grid point; hierarchy points use their JSON positions instead.
        /// </summary>
        public float startHeight;
        /// <summary>
        /// When true, Start calls SpawnBeams once on entering play mode; otherwise spawning happens
        /// only when SpawnBeams is called, such as from the context menu.
        /// </summary>
        public bool respawnOnPlay = true;

        [Header("Hierarchy Spawn")]
        public bool spawnFromHierarchyJson = true;
        public TextAsset hierarchyJson;
        /// <summary>
        /// Items whose name equals this, or whose path ends in a slash plus this, are treated as
        /// beams. The comparison ignores case and trims the value, and a blank value means
        /// LightBeam.
        /// </summary>
        public string lightBeamNodeName = "LightBeam";

        [Header("Production Guard")]
        public bool disableSpawnerInPlayerBuild = true;

        [Header("Material")]
        public Material sharedBeamMaterial;
        public bool autoCreateMaterialIfMissing = true;

        [Header("Animation")]
        public bool animate;
        /// <summary>
        /// Moves animation onto the runtime entities: spawning attaches animation components and
        /// Update does nothing.
        /// </summary>
        public bool useEcsAnimationJobs;
        /// <summary>
        /// Read only when useEcsAnimationJobs is on; it selects BeamGpuAnimationData instead of
        /// BeamPerfAnim.
        /// </summary>
        public bool useGpuComputeAnimation;
        /// <summary>
        /// Yaw speed in degrees per second; each beam picks a random value between min and max.
        /// </summary>
        public float rotationSpeedMin = 30f;
        public float rotationSpeedMax = 120f;
        /// <summary>
        /// Peak pitch swing in degrees around the -90° base pitch that Update sets.
        /// </summary>
        public float maxPitchOffset = 12f;
        /// <summary>
        /// Ranges (x = min, y = max) that the animation sweeps spot angle, falloff end and
        /// intensity through; in ECS mode they are copied onto the entity components as is.
        /// </summary>
        public Vector2 spotAngleRange = new Vector2(12f, 55f);
        public Vector2 falloffEndRange = new Vector2(4f, 14f);
        public Vector2 intensityRange = new Vector2(0.35f, 2.2f);
        /// <summary>
        /// Range for the animated local Y scale. Intensity is also multiplied by this value clamped
        /// to 0..1, so beams dim as they shorten.
        /// </summary>
        public Vector2 scaleYRange = new Vector2(0f, 1f);
        /// <summary>
        /// Floor for the applied Y scale, so a target of 0 still leaves a thin mesh while the
        /// intensity reaches 0.
        /// </summary>
        [Range(0.001f, 0.2f)]
        public float minVisualYScale = 0.03f;
        /// <summary>
        /// Beams push data to the runtime only on frames where the frame count plus the beam index
        /// divides by this; values below 1 act as 1.
        /// </summary>
        [Min(1)]
        public int propertyUpdateEveryNFrames = 2;
        /// <summary>
        /// On those frames, beams whose frame plus index also divides by this get a full apply
        /// instead of the dynamic-only apply.
        /// </summary>
        [Min(1)]
        public int shapeMeshUpdateEveryNFrames = 24;

        /// <summary>
        /// Per-beam CPU animation state, one entry per spawned beam in spawn order; it is filled
        /// even in ECS mode but only read by Update's CPU path.
        /// </summary>
        private readonly List<BeamRuntime> m_Beams = new List<BeamRuntime>(512);

        private void Start()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Disabling the component here also keeps Update from running in a player build.
            if (disableSpawnerInPlayerBuild && !Application.isEditor)
            {
                enabled = false;
                return;
            }

            if (respawnOnPlay)
            {
                SpawnBeams();
            }
        }

        /// <summary>
        /// Rebuilds the whole set, so repeated calls replace beams rather than add to them.
        /// ClearChildren runs before the material and spawn-point checks, so an early return there
        /// leaves the spawner with no children.
        /// </summary>
        [ContextMenu("Spawn Beams")]
        public void SpawnBeams()
        {
            if (Application.isPlaying && disableSpawnerInPlayerBuild && !Application.isEditor)
            {
                Debug.LogWarning("[VLBE] VolumeLightBeamPerfSpawner is disabled in player build. Use VolumetricLightBeamEntityPureSpawner for production.");
                return;
            }

            // In play mode Destroy is deferred to the end of the frame, so the old children still
            // exist while the new ones are created below.
            ClearChildren();
            m_Beams.Clear();

            EnsureMaterial();
            if (sharedBeamMaterial == null)
            {
                Debug.LogError("No beam material available. Assign sharedBeamMaterial or enable autoCreateMaterialIfMissing.");
                return;
            }

            List<BuilderGroupLightSpawnItem> points = BuildSpawnPoints();
            if (points.Count == 0)
            {
                Debug.LogWarning("[VLBE] No spawn points available.");
                return;
            }

            // A missing or not-yet-created world yields a default EntityManager, which is used
            // only after the world check below.
            World world = World.DefaultGameObjectInjectionWorld;
            EntityManager em = world == null || !world.IsCreated
                ? default(EntityManager)
                : world.EntityManager;

            for (int i = 0; i < points.Count; i++)
            {
                BuilderGroupLightSpawnItem point = points[i];
                // Pads beamId to four digits: 7 gives Beam_0007, while 12345 gives Beam_12345.
                GameObject go = new GameObject(string.Format("Beam_{0:0000}", point.beamId));
                // Passing false for worldPositionStays makes the point values below local to the
                // spawner.
                go.transform.SetParent(transform, false);
                go.transform.localPosition = point.localPosition;
                go.transform.localRotation = point.localRotation;
                go.transform.localScale = point.localScale;

                VolumeLightBeamAuthoring authoring = go.AddComponent<VolumeLightBeamAuthoring>();
                authoring.generateMeshFromConfig = true;
                authoring.useSharedGeneratedMesh = true;
                authoring.liveApplyInPlayMode = false;
                authoring.material = sharedBeamMaterial;
                authoring.subMeshIndex = 0;
                // Beams render on the spawner's layer.
                authoring.layer = gameObject.layer;

                // Fixed starting look for every beam: flat white, no noise, 18 sides, 5 segments
                // and no cap, 35° spot reaching 6 units, equal inner and outer intensity, and an
                // update interval of 1 for near, mid and far.
                BeamAuthoringData data = BeamAuthoringData.Default();
                data.colorMode = BeamColorMode.Flat;
                data.noiseMode = BeamNoiseMode.Disabled;
                data.geomSides = 18;
                data.geomSegments = 5;
                data.geomCap = false;
                data.spotAngleDeg = 35f;
                data.fallOffEnd = 6f;
                data.intensityOutside = 1.0f;
                data.intensityInside = data.intensityOutside;
                data.flatColor = Color.white;
                data.nearUpdateInterval = 1;
                data.midUpdateInterval = 1;
                data.farUpdateInterval = 1;
                authoring.data = data;
                authoring.RegenerateMeshFromConfig();
                authoring.ForceApplyRuntimeData(false);

                Entity runtimeEntity;
                // The short-circuit keeps TryGetRuntimeEntity from being called without a live
                // world. Without an entity, the beam still gets its GameObject and a CPU animation
                // entry.
                if (world != null && world.IsCreated &&
                    authoring.TryGetRuntimeEntity(out runtimeEntity))
                {
                    AttachBeamBinding(em, runtimeEntity, point);

                    if (useEcsAnimationJobs)
                    {
                        // In this mode Update returns early, so the GameObject keeps its spawn
                        // pose while the entity carries the animation parameters.
                        authoring.syncTransformToEntity = false;
                        if (useGpuComputeAnimation)
                        {
                            // Each beam draws its own phase, a yaw speed within the configured
                            // range, a color speed in 0.05..0.35, a pulse speed in 0.8..2.2 and a
                            // base hue in 0..1. basePosition is a world position, unlike the local
                            // spawn point.
                            BeamGpuAnimationData gpuAnim = new BeamGpuAnimationData
                            {
                                enabled = 1f,
                                phase = UnityEngine.Random.value * 100f,
                                rotSpeedDeg = Mathf.Lerp(rotationSpeedMin, rotationSpeedMax, UnityEngine.Random.value),
                                colorSpeed = Mathf.Lerp(0.05f, 0.35f, UnityEngine.Random.value),
                                pulseSpeed = Mathf.Lerp(0.8f, 2.2f, UnityEngine.Random.value),
                                baseHue = UnityEngine.Random.value,
                                spotMin = spotAngleRange.x,
                                spotMax = spotAngleRange.y,
                                falloffMin = falloffEndRange.x,
                                falloffMax = falloffEndRange.y,
                                intensityMin = intensityRange.x,
                                intensityMax = intensityRange.y,
                                scaleYMin = scaleYRange.x,
                                scaleYMax = scaleYRange.y,
                                minVisualYScale = minVisualYScale,
                                maxPitchOffsetDeg = maxPitchOffset,
                                basePosition = go.transform.position
                            };

                            // Set-or-add, so respawning onto an entity that already has this
                            // component overwrites its values.
                            if (em.HasComponent<BeamGpuAnimationData>(runtimeEntity))
                            {
                                em.SetComponentData(runtimeEntity, gpuAnim);
                            }
                            else
                            {
                                em.AddComponentData(runtimeEntity, gpuAnim);
                            }
                        }
                        else if (!em.HasComponent<BeamPerfAnim>(runtimeEntity))
                        {
                            // This component is added only when absent, so an entity that already
                            // has BeamPerfAnim keeps its old values. staggerOffset is the spawn
                            // index, and both intervals are clamped to at least 1.
                            em.AddComponentData(runtimeEntity, new BeamPerfAnim
                            {
                                phase = UnityEngine.Random.value * 100f,
                                rotSpeedDeg = Mathf.Lerp(rotationSpeedMin, rotationSpeedMax, UnityEngine.Random.value),
                                shapeSpeed = Mathf.Lerp(0.6f, 1.8f, UnityEngine.Random.value),
                                colorSpeed = Mathf.Lerp(0.05f, 0.35f, UnityEngine.Random.value),
                                pulseSpeed = Mathf.Lerp(0.8f, 2.2f, UnityEngine.Random.value),
                                baseHue = UnityEngine.Random.value,
                                spotMin = spotAngleRange.x,
                                spotMax = spotAngleRange.y,
                                falloffMin = falloffEndRange.x,
                                falloffMax = falloffEndRange.y,
                                intensityMin = intensityRange.x,
                                intensityMax = intensityRange.y,
                                scaleYMin = scaleYRange.x,
                                scaleYMax = scaleYRange.y,
                                minVisualYScale = minVisualYScale,
                                maxPitchOffsetDeg = maxPitchOffset,
                                updateEveryNFrames = Mathf.Max(1, propertyUpdateEveryNFrames),
                                shapeUpdateEveryNFrames = Mathf.Max(1, shapeMeshUpdateEveryNFrames),
                                staggerOffset = i,
                                basePosition = go.transform.position
                            });
                        }
                    }
                }

                // These random values are drawn anew and do not match the ones given to the entity
                // above.
                m_Beams.Add(new BeamRuntime
                {
                    authoring = authoring,
                    phase = UnityEngine.Random.value * 100f,
                    rotSpeed = Mathf.Lerp(rotationSpeedMin, rotationSpeedMax, UnityEngine.Random.value),
                    shapeSpeed = Mathf.Lerp(0.6f, 1.8f, UnityEngine.Random.value),
                    colorSpeed = Mathf.Lerp(0.05f, 0.35f, UnityEngine.Random.value),
                    pulseSpeed = Mathf.Lerp(0.8f, 2.2f, UnityEngine.Random.value),
                    baseHue = UnityEngine.Random.value
                });
            }
        }

        /// <summary>
        /// Hierarchy points are used only when enabled, assigned and yielding at least one beam; a
        /// failed or empty parse logs a warning and falls back to the grid.
        /// </summary>
        private List<BuilderGroupLightSpawnItem> BuildSpawnPoints()
        {
            if (spawnFromHierarchyJson && hierarchyJson != null)
            {
                List<BuilderGroupLightSpawnItem> points;
                if (TryBuildSpawnPointsFromHierarchy(hierarchyJson.text, out points) && points.Count > 0)
                {
                    return points;
                }

                Debug.LogWarning("[VLBE] Failed to parse hierarchy spawn points from '" + hierarchyJson.name + "'. Falling back to grid.");
            }

            return BuildGridSpawnPoints();
        }

        private List<BuilderGroupLightSpawnItem> BuildGridSpawnPoints()
        {
            // The capacity is clamped because a negative beamCount would make the list constructor
            // throw.
            List<BuilderGroupLightSpawnItem> points = new List<BuilderGroupLightSpawnItem>(math.max(1, beamCount));
            int cols = math.max(1, columns);
            // Rows round up so a partial last row fits: 300 beams over 20 columns gives 15 rows,
            // and 301 gives 16.
            int rows = Mathf.CeilToInt(beamCount / (float)cols);

            float totalX = (cols - 1) * spacing.x;
            float totalZ = (rows - 1) * spacing.y;
            // Centers the grid on the spawner in XZ. With 20 columns, 15 rows and spacing 1.8,
            // totalX = 34.2 and totalZ = 25.2, so the first point sits at (-17.1, startHeight,
            // -12.6) and the last at (17.1, startHeight, 12.6).
            Vector3 origin = new Vector3(-totalX * 0.5f, startHeight, -totalZ * 0.5f);

            for (int i = 0; i < beamCount; i++)
            {
                // Row-major fill: index 25 with 20 columns lands at column 5, row 1.
                int col = i % cols;
                int row = i / cols;
                // Grid points belong to no group: ids are -1, there is no group type or mirror,
                // and beamIndexInGroup equals the overall index.
                points.Add(new BuilderGroupLightSpawnItem
                {
                    beamId = i,
                    groupId = -1,
                    groupInstanceId = -1,
                    beamIndexInGroup = i,
                    groupType = CategoriesGroupLight.NONE_LIGHT_GROUP,
                    mirrorAxis = MirrorAxis.NONE,
                    localPosition = origin + new Vector3(col * spacing.x, 0f, row * spacing.y),
                    localRotation = Quaternion.identity,
                    localScale = Vector3.one
                });
            }

            return points;
        }

        /// <summary>
        /// Returns true only when at least one beam was produced; points is a list, not null, on
        /// every return.
        /// </summary>
        private bool TryBuildSpawnPointsFromHierarchy(string json, out List<BuilderGroupLightSpawnItem> points)
        {
            points = new List<BuilderGroupLightSpawnItem>(256);
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            HierarchyExportData data;
            try
            {
                // JsonUtility maps JSON keys onto the private Serializable classes at the end of
                // this file by field name. A parse exception is caught and reported as failure.
                data = JsonUtility.FromJson<HierarchyExportData>(json);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[VLBE] Invalid hierarchy json: " + e.Message);
                return false;
            }

            // A JSON with no groups, or an empty groups array, fails.
            if (data?.groups == null || data.groups.Count == 0)
            {
                return false;
            }

            // beamId counts across all groups, so ids run 0, 1, 2 and on over the accepted beams
            // in file order.
            int idCounter = 0;
            for (int g = 0; g < data.groups.Count; g++)
            {
                HierarchyGroupData group = data.groups[g];
                if (group == null || group.items == null || group.items.Count == 0)
                {
                    continue;
                }

                // Only groups recognised as single or multi groups contribute beams; any other
                // group is skipped whole.
                CategoriesGroupLight groupType = ResolveGroupType(group.groupName, group.rootName);
                if (groupType == CategoriesGroupLight.NONE_LIGHT_GROUP ||
                    groupType == CategoriesGroupLight.UNKNOWN_LIGHT_GROUP)
                {
                    continue;
                }

                // groupInstanceId below is the raw group index g, which also counts skipped
                // groups, while groupId comes from the name.
                int groupId = ResolveGroupId(group.groupName, group.rootName, g);
                MirrorAxis mirrorAxis = ResolveMirrorAxis(group.groupName, group.rootName);

                // Restarts for each group and counts only items that end up as beams.
                int beamIndexInGroup = 0;
                for (int i = 0; i < group.items.Count; i++)
                {
                    HierarchyItemData item = group.items[i];
                    if (!IsLightBeamNode(item))
                    {
                        continue;
                    }

                    Vector3 localPosition;
                    Quaternion localRotation;
                    Vector3 localScale;
                    // Composes the item's transform up its parent chain within this group. The
                    // result, relative to the group's top-level item, is used directly as the
                    // local pose under the spawner.
                    if (!TryGetItemTransformInGroup(group, item, out localPosition, out localRotation, out localScale))
                    {
                        continue;
                    }

                    points.Add(new BuilderGroupLightSpawnItem
                    {
                        beamId = idCounter,
                        groupId = groupId,
                        groupInstanceId = g,
                        beamIndexInGroup = beamIndexInGroup,
                        groupType = groupType,
                        mirrorAxis = mirrorAxis,
                        localPosition = localPosition,
                        localRotation = localRotation,
                        localScale = localScale
                    });
                    idCounter++;
                    beamIndexInGroup++;
                }
            }

            return points.Count > 0;
        }

        /// <summary>
        /// The path match requires the slash, so Rig/LightBeam matches but Rig/MyLightBeam does
        /// not. The name match also covers items stored without a path.
        /// </summary>
        private bool IsLightBeamNode(HierarchyItemData item)
        {
            if (item == null)
            {
                return false;
            }

            string beamNodeName = string.IsNullOrWhiteSpace(lightBeamNodeName) ? "LightBeam" : lightBeamNodeName.Trim();
            if (!string.IsNullOrEmpty(item.name) &&
                string.Equals(item.name, beamNodeName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return !string.IsNullOrEmpty(item.path) &&
                   item.path.EndsWith("/" + beamNodeName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uses groupName when it has non-blank text, otherwise rootName. Matching is a
        /// case-insensitive substring search, so pivot, formation and multi groups all become
        /// MULTI_LIGHT_GROUP and are checked before single. Anything else is NONE, which the caller
        /// skips.
        /// </summary>
        private static CategoriesGroupLight ResolveGroupType(string groupName, string rootName)
        {
            string source = !string.IsNullOrWhiteSpace(groupName) ? groupName : rootName;
            if (string.IsNullOrWhiteSpace(source))
            {
                return CategoriesGroupLight.NONE_LIGHT_GROUP;
            }

            // Handle naming variants like:
            // PIVOT_LIGHT_GROUP_0, FORMATION_LIGHT_GROUP_0_X, MULTI_LIGHT_GROUP_0_X, etc.
            if (source.IndexOf("PIVOT_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0 ||
                source.IndexOf("FORMATION_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0 ||
                source.IndexOf("MULTI_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return CategoriesGroupLight.MULTI_LIGHT_GROUP;
            }

            if (source.IndexOf("SINGLE_LIGHT_GROUP", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return CategoriesGroupLight.SINGLE_LIGHT_GROUP;
            }

            return CategoriesGroupLight.NONE_LIGHT_GROUP;
        }

        /// <summary>
        /// Parses the text after the last underscore: MULTI_LIGHT_GROUP_3 gives 3.
        /// FORMATION_LIGHT_GROUP_0_X ends in X, fails to parse and returns fallback, as do names
        /// with no underscore or a trailing one.
        /// </summary>
        private static int ResolveGroupId(string groupName, string rootName, int fallback)
        {
            string source = !string.IsNullOrWhiteSpace(groupName) ? groupName : rootName;
            if (string.IsNullOrWhiteSpace(source))
            {
                return fallback;
            }

            int lastUnderscore = source.LastIndexOf('_');
            if (lastUnderscore < 0 || lastUnderscore >= source.Length - 1)
            {
                return fallback;
            }

            int id;
            return int.TryParse(source.Substring(lastUnderscore + 1), out id) ? id : fallback;
        }

        /// <summary>
        /// Requires a digit right after the last underscore, then reads only the final character,
        /// matched case-sensitively. SINGLE_LIGHT_GROUP_2X gives X_AXIS, while
        /// SINGLE_LIGHT_GROUP_2x and SINGLE_LIGHT_GROUP_2 give NONE.
        /// </summary>
        private static MirrorAxis ResolveMirrorAxis(string groupName, string rootName)
        {
            string source = !string.IsNullOrWhiteSpace(groupName) ? groupName : rootName;
            if (string.IsNullOrWhiteSpace(source))
            {
                return MirrorAxis.NONE;
            }

            int lastUnderscore = source.LastIndexOf('_');
            if (lastUnderscore < 0 || lastUnderscore >= source.Length - 1)
            {
                return MirrorAxis.NONE;
            }

            if (!char.IsDigit(source[lastUnderscore + 1]))
            {
                return MirrorAxis.NONE;
            }

            char suffix = source[source.Length - 1];
            switch (suffix)
            {
                case 'X': return MirrorAxis.X_AXIS;
                case 'Y': return MirrorAxis.Y_AXIS;
                case 'Z': return MirrorAxis.Z_AXIS;
                default: return MirrorAxis.NONE;
            }
        }

        private static bool TryGetItemTransformInGroup(
            HierarchyGroupData group,
            HierarchyItemData item,
            out Vector3 localPosition,
            out Quaternion localRotation,
            out Vector3 localScale)
        {
            // The walk up the parent chain starts at depth 0.
            return TryGetItemTransformRecursive(group, item, 0, out localPosition, out localRotation, out localScale);
        }

        /// <summary>
        /// Returns false only when item is null. Every other stop (no parent path, parent not found
        /// in the group, self-parenting, depth over 16) returns true with the pose composed so far.
        /// Recursion first resolves the parent's pose relative to the group root, then composes the
        /// child's local pose onto it.
        /// </summary>
        private static bool TryGetItemTransformRecursive(
            HierarchyGroupData group,
            HierarchyItemData item,
            int depth,
            out Vector3 localPosition,
            out Quaternion localRotation,
            out Vector3 localScale)
        {
            // Out values are filled before the null check because C# requires them to be assigned
            // on every return path; a null item yields zero position, identity rotation and unit
            // scale.
            localPosition = ToVector3(item != null ? item.localPosition : null);
            localRotation = ToQuaternion(item != null ? item.localRotation : null);
            localScale = ToScale(item != null ? item.localScale : null);

            if (item == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(item.parentPath))
            {
                return true;
            }

            // Past depth 16, this item's local pose is returned as though it were a root, so any
            // ancestors higher up are left out of the result.
            if (depth > 16)
            {
                // Guard against malformed cycles.
                return true;
            }

            HierarchyItemData parent;
            // A parentPath that names no item in this group is treated as the group root.
            if (!TryFindItemByPath(group != null ? group.items : null, item.parentPath, out parent))
            {
                return true;
            }

            // Direct self-parenting stops here; longer cycles end at the depth limit.
            if (ReferenceEquals(parent, item))
            {
                return true;
            }

            Vector3 parentPos;
            Quaternion parentRot;
            Vector3 parentScale;
            if (!TryGetItemTransformRecursive(group, parent, depth + 1, out parentPos, out parentRot, out parentScale))
            {
                return false;
            }

            ComposeTransform(
                parentPos,
                parentRot,
                parentScale,
                localPosition,
                localRotation,
                localScale,
                out localPosition,
                out localRotation,
                out localScale);
            return true;
        }

        /// <summary>
        /// Linear search where the first match wins and paths are compared ignoring case; with
        /// duplicate paths, only the earlier item is ever found.
        /// </summary>
        private static bool TryFindItemByPath(List<HierarchyItemData> items, string path, out HierarchyItemData item)
        {
            item = null;
            if (items == null || string.IsNullOrEmpty(path))
            {
                return false;
            }

            for (int i = 0; i < items.Count; i++)
            {
                HierarchyItemData candidate = items[i];
                if (candidate != null && string.Equals(candidate.path, path, StringComparison.OrdinalIgnoreCase))
                {
                    item = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The child position is scaled by the parent's per-axis scale, rotated, then offset. A
        /// parent at (0,1,0) with no rotation and scale 2, holding a child at (1,0,0), gives
        /// (2,1,0). Rotations multiply parent first, and scales multiply per axis.
        /// </summary>
        private static void ComposeTransform(
            Vector3 parentPos,
            Quaternion parentRot,
            Vector3 parentScale,
            Vector3 childPos,
            Quaternion childRot,
            Vector3 childScale,
            out Vector3 outPos,
            out Quaternion outRot,
            out Vector3 outScale)
        {
            Vector3 scaledChildPos = new Vector3(
                childPos.x * parentScale.x,
                childPos.y * parentScale.y,
                childPos.z * parentScale.z);

            outPos = parentPos + (parentRot * scaledChildPos);
            outRot = parentRot * childRot;
            outScale = new Vector3(
                parentScale.x * childScale.x,
                parentScale.y * childScale.y,
                parentScale.z * childScale.z);
        }

        /// <summary>
        /// A missing position reads as the origin.
        /// </summary>
        private static Vector3 ToVector3(Vector3Json data)
        {
            if (data == null)
            {
                return Vector3.zero;
            }

            return new Vector3(data.x, data.y, data.z);
        }

        /// <summary>
        /// A missing scale is one, and any component within 0.0001 of zero becomes 1, so (0,2,0)
        /// becomes (1,2,1) and no axis ends up flattened.
        /// </summary>
        private static Vector3 ToScale(Vector3Json data)
        {
            if (data == null)
            {
                return Vector3.one;
            }

            Vector3 s = new Vector3(data.x, data.y, data.z);
            if (Mathf.Abs(s.x) < 0.0001f) s.x = 1f;
            if (Mathf.Abs(s.y) < 0.0001f) s.y = 1f;
            if (Mathf.Abs(s.z) < 0.0001f) s.z = 1f;
            return s;
        }

        /// <summary>
        /// Normalises the stored values so non-unit input still gives a valid rotation: (0,0,0,2)
        /// becomes (0,0,0,1). A near-zero quaternion has no usable direction and becomes identity.
        /// </summary>
        private static Quaternion ToQuaternion(QuaternionJson data)
        {
            if (data == null)
            {
                return Quaternion.identity;
            }

            Quaternion q = new Quaternion(data.x, data.y, data.z, data.w);
            float mag = Mathf.Sqrt((q.x * q.x) + (q.y * q.y) + (q.z * q.z) + (q.w * q.w));
            if (mag < 0.0001f)
            {
                return Quaternion.identity;
            }

            float inv = 1f / mag;
            return new Quaternion(q.x * inv, q.y * inv, q.z * inv, q.w * inv);
        }

        /// <summary>
        /// Copies the spawn point's group data onto the entity, with this component's instance id
        /// as spawnerId so bindings from different spawners can be told apart. Set-or-add keeps one
        /// binding per entity across respawns.
        /// </summary>
        private void AttachBeamBinding(EntityManager em, Entity entity, in BuilderGroupLightSpawnItem point)
        {
            BeamGroupBinding binding = new BeamGroupBinding
            {
                beamId = point.beamId,
                spawnerId = GetInstanceID(),
                groupId = point.groupId,
                groupInstanceId = point.groupInstanceId,
                beamIndexInGroup = point.beamIndexInGroup,
                groupType = point.groupType,
                mirrorAxis = point.mirrorAxis
            };

            if (em.HasComponent<BeamGroupBinding>(entity))
            {
                em.SetComponentData(entity, binding);
            }
            else
            {
                em.AddComponentData(entity, binding);
            }
        }

        /// <summary>
        /// CPU animation: each frame, every beam's rotation and Y scale are written straight to its
        /// transform and its data struct is rebuilt, but the data is pushed to the runtime only on
        /// staggered frames.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying || !animate || m_Beams.Count == 0)
            {
                return;
            }

            // In ECS mode the entities carry the animation components, so nothing is done here.
            if (useEcsAnimationJobs)
            {
                return;
            }

            int frame = Time.frameCount;
            int propertyInterval = Mathf.Max(1, propertyUpdateEveryNFrames);
            int shapeInterval = Mathf.Max(1, shapeMeshUpdateEveryNFrames);

            for (int i = 0; i < m_Beams.Count; i++)
            {
                BeamRuntime beam = m_Beams[i];
                VolumeLightBeamAuthoring authoring = beam.authoring;
                if (authoring == null)
                {
                    continue;
                }

                // The phase offsets each beam in time, so beams with equal speeds do not move in
                // step.
                float t = Time.time + beam.phase;

                float yaw = t * beam.rotSpeed;
                float pitch = Mathf.Sin(t * 0.7f) * maxPitchOffset;
                // Base pitch is -90° with the pitch wobble added, yaw grows with time and roll
                // stays 0.
                authoring.transform.localRotation = Quaternion.Euler(-90f + pitch, yaw, 0f);

                // PingPong at rate 0.7 sweeps from 0 to 1 and back every 2/0.7 ≈ 2.86 s.
                float s01 = Mathf.PingPong(t * 0.7f, 1f);
                float targetScaleY = Mathf.Lerp(scaleYRange.x, scaleYRange.y, s01);
                Vector3 scale = authoring.transform.localScale;
                // Mesh height never drops below minVisualYScale: with range (0,1) and s01 = 0 the
                // target is 0, but the applied scale is 0.03.
                float safeScaleY = Mathf.Max(minVisualYScale, targetScaleY);
                authoring.transform.localScale = new Vector3(scale.x, safeScaleY, scale.z);

                BeamAuthoringData d = authoring.data;
                // Spot angle and falloff move in opposite directions: with the default ranges,
                // spotT 0 gives 12° reaching 14, and spotT 1 gives 55° reaching 4.
                float spotT = Mathf.PingPong(t * beam.shapeSpeed, 1f);
                d.spotAngleDeg = Mathf.Lerp(spotAngleRange.x, spotAngleRange.y, spotT);
                d.fallOffEnd = Mathf.Lerp(falloffEndRange.x, falloffEndRange.y, 1f - spotT);

                // pulse is a 0..1 sine, so the intensity swings across the whole range.
                float pulse = 0.5f + 0.5f * Mathf.Sin(t * beam.pulseSpeed);
                d.intensityOutside = Mathf.Lerp(intensityRange.x, intensityRange.y, pulse);
                d.intensityInside = d.intensityOutside;

                // Uses the unclamped target rather than the floored scale, so a beam at target 0
                // has zero intensity even though its mesh keeps the minimum height.
                float lengthScale01 = Mathf.Clamp01(targetScaleY);
                d.intensityOutside *= lengthScale01;
                d.intensityInside *= lengthScale01;

                // Hue advances with Time.time without the phase, so baseHue alone spreads the
                // colors; Repeat wraps the hue into 0..1.
                float hue = Mathf.Repeat(beam.baseHue + (Time.time * beam.colorSpeed), 1f);
                d.flatColor = Color.HSVToRGB(hue, 1f, 1f);

                // Data is stored every frame, even on frames where it is not pushed below.
                authoring.data = d;

                // Adding i staggers beams across frames: with interval 2, even-index beams push on
                // even frames and odd-index beams on odd frames.
                if (((frame + i) % propertyInterval) != 0)
                {
                    continue;
                }

                // A full apply replaces the dynamic-only apply when shapeInterval also divides
                // frame + i. With the defaults 2 and 24, that happens every 24th frame per beam;
                // with intervals 2 and 3 it would happen every 6 frames, because the property
                // check must pass first.
                if (((frame + i) % shapeInterval) == 0)
                {
                    authoring.ForceApplyRuntimeData(true);
                }
                else
                {
                    authoring.ForceApplyRuntimeDynamicData(true);
                }
            }
        }

        /// <summary>
        /// An assigned material is kept and has instancing switched on. Otherwise, when allowed, a
        /// new instanced material is built from the shader found by name and stored in
        /// sharedBeamMaterial, so later spawns reuse it. If the shader is not found, the field
        /// stays null and SpawnBeams logs the error.
        /// </summary>
        private void EnsureMaterial()
        {
            if (sharedBeamMaterial != null)
            {
                sharedBeamMaterial.enableInstancing = true;
                return;
            }

            if (!autoCreateMaterialIfMissing)
            {
                return;
            }

            Shader sh = Shader.Find("Elrenex/VolumetricLightBeamEntity/URP");
            if (sh == null)
            {
                return;
            }

            Material mat = new Material(sh);
            mat.name = "VLBE_PerfSharedMat";
            mat.enableInstancing = true;
            sharedBeamMaterial = mat;
        }

        /// <summary>
        /// Removes every child of this transform, not just the beams made by SpawnBeams. The loop
        /// runs backwards because DestroyImmediate detaches the child at once, which would shift
        /// the indices in a forward loop.
        /// </summary>
        private void ClearChildren()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                GameObject child = transform.GetChild(i).gameObject;
                if (Application.isPlaying)
                {
                    Destroy(child);
                }
                else
                {
                    DestroyImmediate(child);
                }
            }
        }

        /// <summary>
        /// Random per-beam parameters for the CPU animation, paired with the authoring component
        /// they drive.
        /// </summary>
        private class BeamRuntime
        {
            public VolumeLightBeamAuthoring authoring;
            public float phase;
            public float rotSpeed;
            public float shapeSpeed;
            public float colorSpeed;
            public float pulseSpeed;
            public float baseHue;
        }

        /// <summary>
        /// Root of the JSON shape; groups maps to a top-level groups array.
        /// </summary>
        [Serializable]
        private class HierarchyExportData
        {
            public List<HierarchyGroupData> groups;
        }

        [Serializable]
        private class HierarchyGroupData
        {
            /// <summary>
            /// groupName is read first when resolving type, id and mirror axis; rootName is used
            /// only when groupName is blank.
            /// </summary>
            public string groupName;
            public string rootName;
            public List<HierarchyItemData> items;
        }

        /// <summary>
        /// path identifies an item for parent lookup, and parentPath names its parent within the
        /// same group; an empty parentPath marks a top-level item.
        /// </summary>
        [Serializable]
        private class HierarchyItemData
        {
            public string name;
            public string path;
            public string parentPath;
            public Vector3Json localPosition;
            public QuaternionJson localRotation;
            public Vector3Json localScale;
        }

        /// <summary>
        /// Plain x, y, z fields so JsonUtility can read a vector object; ToVector3 and ToScale
        /// convert it.
        /// </summary>
        [Serializable]
        private class Vector3Json
        {
            public float x;
            public float y;
            public float z;
        }

        /// <summary>
        /// Four components read as stored; ToQuaternion normalises them before use.
        /// </summary>
        [Serializable]
        private class QuaternionJson
        {
            public float x;
            public float y;
            public float z;
            public float w;
        }
    }
}
