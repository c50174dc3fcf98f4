/*
 * Builds stage-light cues from an inspector-edited list of test entries and writes them into one
 * ECS entity per component: a StageLightCueElement buffer, a StageLightCuePlayback component
 * carrying a version counter, and a StageLightCueSource component. PushTestSequence is the single
 * rebuild path. It clears the buffer and adds group cues: one per entry paired by index with a
 * target group, or one per entry with an empty group id when no groups are listed. It also adds
 * one direct cue for each non-blank light id that passes validation, then bumps the playback
 * version. Update hashes every inspector field each frame and rebuilds when that hash differs from
 * the last applied one, or when OnEnable or OnValidate marked the component dirty. Ids are checked
 * against a light catalog entity when one exists; without a catalog, cues are written unchecked.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elrenex.Features.Client.StageLight;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Minimal independent Light-data test writer for StagelightEntitySystemRefactor.
    ///
    /// This component reads its own DataTest list directly and writes
    /// StageLightCueElement/source data only.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StageLightEffectTestSequenceAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Master switch copied into every cue's enabled byte and into the playback component. When
        /// it is false, cues are still built, but playback is written as disabled.
        /// </summary>
        [Header("Input")]
        public bool enabledPlayback = true;
        /// <summary>
        /// Copied into StageLightCuePlayback on every version bump, including the disable written
        /// by OnDisable.
        /// </summary>
        public bool resetWhenDisabled = true;
        /// <summary>
        /// When true, OnEnable rebuilds at once. When false, the rebuild waits for the next Update,
        /// which sees the dirty flag.
        /// </summary>
        public bool pushOnEnable = true;
        /// <summary>
        /// Read here only as an input to ComputeSourceHash, so toggling it triggers a rebuild
        /// through Update.
        /// </summary>
        public bool pushEveryFrame = true;
        /// <summary>
        /// Copied into every cue's loop byte.
        /// </summary>
        public bool loop = true;
        /// <summary>
        /// Clamped to at least 0.01 by OnValidate as well as by the Min attribute, and copied
        /// unchanged into every cue.
        /// </summary>
        [Min(0.01f)] public float durationSec = 1f;
        /// <summary>
        /// Copied into every cue alongside durationSec. It is not added to the cue start time here.
        /// </summary>
        public float timeOffsetSec;
        /// <summary>
        /// These two values are handed unchanged to
        /// StageLightShapeProfileConfigUtility.TryPushProfiles at the start of every rebuild.
        /// </summary>
        [Header("Shape Profile")]
        public LightBeamConfigSettings lightBeamConfigSettings;
        /// <summary>
        /// Passed with lightBeamConfigSettings to TryPushProfiles. It is not part of the source
        /// hash, so editing it alone triggers a rebuild only through OnValidate's dirty flag.
        /// </summary>
        public string lightBeamConfigEnvironmentId;

        /// <summary>
        /// The layer id is trimmed by NormalizeId before use. A blank value skips the whole group
        /// flow, while light cues are still built in direct mode.
        /// </summary>
        [Header("Target")]
        /// <summary>
        /// Shared by all Data Tests. A blank value sends lightId-only Light cues.
        /// </summary>
        public string targetLayerId;

        /// <summary>
        /// Paired by index with listData. Entry i supplies the group id for listData[i]. Extra
        /// entries on either side get no group cue, and a blank entry skips its group cue.
        /// </summary>
        public List<string> listTargetGroups = new List<string>();

        /// <summary>
        /// Each entry can yield one group cue and several light cues. Null entries are kept, logged
        /// and skipped.
        /// </summary>
        [Header("Data Test List")]
        /// <summary>
        /// Active contents are this test sequence.
        /// </summary>
        public List<DataTest> listData = new List<DataTest>();

        /// <summary>
        /// Rotation logging is independent of debugLogLightCue. It prints basis vectors for each
        /// cue that carries a motion effect.
        /// </summary>
        [Header("Debug")]
        public bool debugLogRotationCue;
        public bool debugLogLightCue;

        /// <summary>
        /// Group rotation settings copied into angleA, angleB and motionRadius of a group cue.
        /// Start and End are Euler angles in degrees: LogRotationCueDebug converts them with
        /// math.radians.
        /// </summary>
        [Serializable]
        public sealed class GroupLightMotionConfig
        {
            /// <summary>
            /// A zero value (the enum's default) counts as no motion in HasAnyGroupEffect.
            /// </summary>
            public StageLightMotionEffect effect;
            /// <summary>
            /// Default sweep is from -25 to +25 degrees about X. Whether these are absolute or
            /// additive depends on GroupData.groupMotionAnglesAreWorldRotation.
            /// </summary>
            public Vector3 start = new Vector3(-25f, 0f, 0f);
            public Vector3 end = new Vector3(25f, 0f, 0f);
            /// <summary>
            /// Clamped to zero or more by the attribute, by EnsureDataTest and again in
            /// BuildGroupCue.
            /// </summary>
            [Min(0f)] public float radius = 1f;
        }

        /// <summary>
        /// Group color settings. The effect value is translated to StageLightColorEffect by
        /// ToRuntimeEffect before being stored in the cue.
        /// </summary>
        [Serializable]
        public sealed class GroupLightColorConfig
        {
            public GroupColorEffectMode effect;
            /// <summary>
            /// FormerlySerializedAs makes Unity load values saved under the field name "colorA"
            /// into start. The same applies to end from "colorB".
            /// </summary>
            [FormerlySerializedAs("colorA")] public Color start = Color.white;
            [FormerlySerializedAs("colorB")] public Color end = Color.cyan;
            /// <summary>
            /// A seed of zero is replaced with DefaultRandomSeed by NormalizeRandomSeed when the
            /// cue is built.
            /// </summary>
            public uint randomSeed = DefaultRandomSeed;
        }

        /// <summary>
        /// Group intensity range. BuildGroupCue and EnsureDataTest keep 0 &lt;= min &lt;= max.
        /// </summary>
        [Serializable]
        public sealed class GroupLightIntensityConfig
        {
            public GroupIntensityEffectMode effect;
            /// <summary>
            /// Loads data saved under the field names "start" and "end" into min and max.
            /// </summary>
            [FormerlySerializedAs("start")] [Min(0f)] public float min = 0.15f;
            [FormerlySerializedAs("end")] [Min(0f)] public float max = 1f;
        }

        /// <summary>
        /// Per-light rotation range. Its mere presence makes BuildLightCue emit a Rotate light
        /// motion effect; there is no effect selector here.
        /// </summary>
        [Serializable]
        public sealed class LightMotionConfig
        {
            public Vector3 start = new Vector3(-25f, 0f, 0f);
            public Vector3 end = new Vector3(25f, 0f, 0f);
        }

        /// <summary>
        /// Per-light colors. UsedRandomPerBeams picks RandomPerBeam or Lerp in BuildLightCue.
        /// </summary>
        [Serializable]
        public sealed class LightColorConfig
        {
            [Tooltip("True: assign one stable random color to each beam. False: lerp every beam from Start to End.")]
            public bool UsedRandomPerBeams;
            [FormerlySerializedAs("colorA")] public Color start = Color.white;
            [FormerlySerializedAs("colorB")] public Color end = Color.cyan;
            public uint randomSeed = DefaultRandomSeed;
        }

        /// <summary>
        /// Per-light intensity pair. Each end is clamped to zero or more separately and, unlike the
        /// group range, not reordered, so start may exceed end.
        /// </summary>
        [Serializable]
        public sealed class LightIntensityConfig
        {
            /// <summary>
            /// Loads data saved under "min" and "max" into start and end, the reverse of the
            /// renames in GroupLightIntensityConfig.
            /// </summary>
            [FormerlySerializedAs("min")] [Min(0f)] public float start = 0.15f;
            [FormerlySerializedAs("max")] [Min(0f)] public float end = 1f;
        }

        [Serializable]
        public sealed class GroupLightShapeConfig
        {
            public StageLightBeamShape shape;
        }

        [Serializable]
        public sealed class LightShapeConfig
        {
            public StageLightBeamShape shape;
        }

        /// <summary>
        /// Beam pattern settings. They are used only when LightData.usePatternLight is true;
        /// otherwise BuildLightCue writes Pattern None and zero angles.
        /// </summary>
        [Serializable]
        public sealed class LightPatternConfig
        {
            /// <summary>
            /// Defaults to Cone. A zero effect value counts as no pattern in HasAnyLightEffect.
            /// </summary>
            public StageLightPatternEffect effect = StageLightPatternEffect.Cone;
            [Min(0f)] public float angleA;
            [Min(0f)] public float angleB = 45f;
            /// <summary>
            /// Unlike angleA and angleB, angleC has no lower bound and may be negative.
            /// </summary>
            public float angleC;
        }

        [Serializable]
        public sealed class GroupData
        {
            /// <summary>
            /// True: Group motion Start/End are absolute/full world rotation angles (degrees).
            /// False: Group motion Start/End are additive angle ranges.
            /// </summary>
            public bool groupMotionAnglesAreWorldRotation = true;
        }

        /// <summary>
        /// Light-side targeting for one entry. The ids are matched against the catalog's full light
        /// list with no layer or group filter.
        /// </summary>
        [Serializable]
        public sealed class LightData
        {
            /// <summary>
            /// Gates both the pattern effect and the three pattern angles in BuildLightCue.
            /// </summary>
            public bool usePatternLight;
            public List<string> listTargetLights = new List<string>();
        }

        /// <summary>
        /// One test step. Its group-side configs feed BuildGroupCue and its light-side configs feed
        /// BuildLightCue. EnsureDataTest replaces any null sub-object before use.
        /// </summary>
        [Serializable]
        public sealed class DataTest
        {
            /// <summary>Serialized field name kept as "groupLight" for compatibility with existing prefabs/scenes.</summary>
            [FormerlySerializedAs("groupLight")] public GroupData group = new GroupData();
            /// <summary>
            /// The motion-angle mode in group also applies to light cues: BuildLightCue reads
            /// data.group.groupMotionAnglesAreWorldRotation too.
            /// </summary>
            public GroupLightMotionConfig groupMotion = new GroupLightMotionConfig();
            public GroupLightColorConfig groupColor = new GroupLightColorConfig();
            public GroupLightIntensityConfig groupIntensity = new GroupLightIntensityConfig();
            public GroupLightShapeConfig groupShape = new GroupLightShapeConfig();

            /// <summary>
            /// Light-side fields follow. They only produce cues when listTargetLights holds a
            /// non-blank id.
            /// </summary>
            public LightData light = new LightData();
            public LightMotionConfig lightMotion = new LightMotionConfig();
            public LightColorConfig lightColor = new LightColorConfig();
            public LightIntensityConfig lightIntensity = new LightIntensityConfig();
            public LightShapeConfig lightShape = new LightShapeConfig();
            public LightPatternConfig lightPattern = new LightPatternConfig();
        }

        /// <summary>
        /// Inspector-facing color modes. ToRuntimeEffect maps each one to a StageLightColorEffect,
        /// and None to None.
        /// </summary>
        public enum GroupColorEffectMode : byte
        {
            None = 0,
            [InspectorName("Static Color")] StaticColor = 1,
            [InspectorName("Random Color Per Light")] RandomColorPerLight = 2,
            [InspectorName("PingPong Color")] PingPongColor = 3
        }

        /// <summary>
        /// Inspector-facing intensity modes, mapped one-to-one to StageLightIntensityEffect by
        /// ToRuntimeEffect.
        /// </summary>
        public enum GroupIntensityEffectMode : byte
        {
            None = 0,
            SpectrumBased = 1,
            PingPongIntensity = 2,
            Alternating = 3,
            WaveIntensity = 4
        }

        /// <summary>
        /// Trimmed layer, group and light ids produced by ResolveTargetIds for one cue.
        /// </summary>
        private struct TargetIds
        {
            public string layerId;
            public string groupId;
            public string lightId;
        }

        /// <summary>
        /// The cue entity owned by this component. It is reset to Entity.Null whenever the default
        /// world changes, and recreated by EnsureEntity.
        /// </summary>
        private Entity m_Entity = Entity.Null;
        /// <summary>
        /// Cached from m_World in EnsureEntity. Every method that touches entities must run
        /// EnsureEntity first so this matches the current world.
        /// </summary>
        private EntityManager m_EntityManager;
        private World m_World;
        /// <summary>
        /// Incremented before every StageLightCuePlayback write so readers can detect a new push.
        /// Being a ushort, it wraps to zero after 65535 in the default unchecked context.
        /// </summary>
        private ushort m_Version;
        /// <summary>
        /// Hash of the inspector state at the last rebuild. int.MinValue serves as the "nothing
        /// applied" sentinel, so the first Update comparison almost surely triggers a push.
        /// </summary>
        private int m_LastAppliedSourceHash = int.MinValue;
        /// <summary>
        /// Passed as the "old hash" in rebuild logs. It is updated together with
        /// m_LastAppliedSourceHash at the end of every push attempt that got past EnsureEntity.
        /// </summary>
        private int m_LastKnownSourceHash = int.MinValue;
        /// <summary>
        /// World time, in seconds, at which the current cue set starts. A negative value means it
        /// has never been set, which forces PushTestSequence to stamp it even without a restart.
        /// </summary>
        private float m_CueStartTimeSec = -1f;
        /// <summary>
        /// Set by OnEnable and OnValidate. Update consumes it to force one rebuild even when the
        /// hash is unchanged.
        /// </summary>
        private bool m_RuntimeInspectorDirty;
        /// <summary>
        /// Target summary from the previous push, printed as oldTargets next to the new summary in
        /// rebuild logs.
        /// </summary>
        private string m_LastTargetSnapshot = string.Empty;

        /// <summary>
        /// Used when a configured seed is zero, and as the fixed seed for the inactive side of each
        /// cue.
        /// </summary>
        private const uint DefaultRandomSeed = 0x9E3779B9u;

        /// <summary>
        /// Light-cue logging fires only on restarts or when the hash changed. This keeps a
        /// non-restart push of unchanged data silent.
        /// </summary>
        private bool ShouldLogLightCue(bool restartPlayback, int sourceHash)
        {
            return debugLogLightCue && (restartPlayback || sourceHash != m_LastAppliedSourceHash);
        }

        /// <summary>
        /// Marks the component dirty first, so with pushOnEnable off the next Update still
        /// rebuilds.
        /// </summary>
        private void OnEnable()
        {
            m_RuntimeInspectorDirty = true;
            if (!pushOnEnable)
                return;

            // The flag is cleared before pushing so Update does not rebuild a second time on the
            // next frame.
            m_RuntimeInspectorDirty = false;
            // If EnsureEntity fails here because no default world exists yet, the applied hash
            // stays unchanged. Update then retries once the hash comparison differs.
            PushTestSequence(restartPlayback: true, rebuildReason: "OnEnable", oldSourceHash: m_LastKnownSourceHash);
        }

        /// <summary>
        /// Runs only in play mode. An edit-mode Update never writes to entities.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying)
                return;

            // Computed every frame by walking all fields and lists. Its cost grows with the number
            // of entries and light ids.
            int sourceHash = ComputeSourceHash();
            // The dirty path wins over the hash check, so an inspector edit that leaves the hash
            // unchanged (for example a config-profile change) still rebuilds.
            if (m_RuntimeInspectorDirty)
            {
                int oldSourceHash = m_LastKnownSourceHash;
                m_RuntimeInspectorDirty = false;
                PushTestSequence(restartPlayback: true, rebuildReason: "inspector dirty", oldSourceHash: oldSourceHash);
                return;
            }

            // Catches changes made without OnValidate, such as scripts editing the public lists at
            // runtime. A push that fails before reaching the hash assignment leaves this mismatch
            // in place, so it retries every frame.
            if (sourceHash != m_LastAppliedSourceHash)
            {
                PushTestSequence(restartPlayback: true, rebuildReason: "source hash changed", oldSourceHash: m_LastAppliedSourceHash);
                return;
            }
        }

        /// <summary>
        /// Runs on every inspector edit. In play mode it schedules the rebuild instead of pushing
        /// directly, leaving the entity work to Update.
        /// </summary>
        private void OnValidate()
        {
            EnsureConfigs();
            // Repeats the Min clamp so values set from code are also held at 0.01 or more.
            durationSec = Mathf.Max(0.01f, durationSec);
            if (Application.isPlaying)
            {
                m_RuntimeInspectorDirty = true;
                // Resetting the sentinel makes the hash comparison fail too, so the next Update
                // rebuilds even if the dirty flag was already consumed.
                m_LastAppliedSourceHash = int.MinValue;
            }
        }

        /// <summary>
        /// Only the playback component changes on disable. The cue buffer keeps its contents until
        /// the next push clears it.
        /// </summary>
        private void OnDisable()
        {
            if (!EnsureEntity())
                return;

            // A new version lets readers notice the disable. With resetWhenDisabled set, they
            // receive the flag alongside enabled = 0.
            m_Version++;
            m_EntityManager.SetComponentData(m_Entity, new StageLightCuePlayback
            {
                enabled = 0,
                resetWhenDisabled = resetWhenDisabled ? (byte)1 : (byte)0,
                version = m_Version
            });
        }

        /// <summary>
        /// Editor context-menu entry. It always restarts the cue clock at the current world time.
        /// </summary>
        [ContextMenu("StagelightEntitySystemRefactor/Push Effect Test Config")]
        public void PushTestSequence()
        {
            PushTestSequence(restartPlayback: true, rebuildReason: "manual context menu", oldSourceHash: m_LastKnownSourceHash);
        }

        /// <summary>
        /// Performs the same full restart push as PushTestSequence. Only the logged reason differs.
        /// </summary>
        [ContextMenu("StagelightEntitySystemRefactor/Apply Data Test")]
        public void ApplyDataTest()
        {
            PushTestSequence(restartPlayback: true, rebuildReason: "manual apply data test", oldSourceHash: m_LastKnownSourceHash);
        }

        // Legacy internal calls preserve the old single argument shape.
        private void PushTestSequence(bool restartPlayback)
        {
            // Maps the flag to a log reason and reuses the last known hash as the old hash.
            PushTestSequence(restartPlayback, restartPlayback ? "manual restart" : "manual", m_LastKnownSourceHash);
        }

        /// <summary>
        /// The one rebuild routine. It ensures configs and the entity, pushes shape profiles,
        /// resets the start time if needed, clears the buffer, validates input, adds group cues
        /// then light cues, writes a new playback version, and records the hashes. The buffer is
        /// cleared before validation, so invalid input leaves an empty buffer with playback
        /// disabled.
        /// </summary>
        private void PushTestSequence(bool restartPlayback, string rebuildReason, int oldSourceHash)
        {
            // Must run before hashing and building. BuildGroupCue and BuildLightCue dereference
            // every sub-config without null checks.
            EnsureConfigs();
            if (!EnsureEntity())
                return;

            // The Boolean result is discarded, so a failed profile push does not stop the cue
            // rebuild.
            _ = StageLightShapeProfileConfigUtility.TryPushProfiles(
                m_EntityManager,
                lightBeamConfigSettings,
                lightBeamConfigEnvironmentId,
                true);

            // Hashed after EnsureConfigs, so clamped values (for example a negative radius raised
            // to 0) are what is recorded.
            int sourceHash = ComputeSourceHash();
            bool logLightCue = ShouldLogLightCue(restartPlayback, sourceHash);
            string targetSnapshot = BuildTargetSnapshot();

            // With restartPlayback false and a start time already set, cues keep their old start
            // time, so playback continues rather than restarting.
            if (restartPlayback || m_CueStartTimeSec < 0f)
                m_CueStartTimeSec = GetCurrentElapsedTimeSec();

            // Taken after TryPushProfiles. Structural changes made there would otherwise
            // invalidate a buffer fetched earlier.
            DynamicBuffer<StageLightCueElement> buffer = m_EntityManager.GetBuffer<StageLightCueElement>(m_Entity);
            int bufferLengthBeforeClear = buffer.Length;
            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Rebuild requested " +
                          $"reason={rebuildReason} oldHash={oldSourceHash} newHash={sourceHash} " +
                          $"oldTargets={m_LastTargetSnapshot} newTargets={targetSnapshot}", this);
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Buffer cleared " +
                          $"oldLength={bufferLengthBeforeClear}", this);
            }
            // Every push replaces the whole cue set. Nothing from a previous push survives,
            // including on the failure path below.
            buffer.Clear();

            // Trimmed once here. The same normalized value gates the group flow and is passed into
            // every group cue.
            string layerId = NormalizeId(targetLayerId);
            if (logLightCue)
                LogInputValidation(layerId);

            // On failure, playback is disabled and the hashes are still recorded. Update therefore
            // stops retrying until the inspector data actually changes.
            if (!ValidateApplyInput(layerId))
            {
                if (logLightCue)
                {
                    // Keep these textual checks in addition to LogInputValidation so a
                    // direct console filter can tell us why ApplyDataTest exited early.
                    if (listData == null || listData.Count == 0)
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] Skip: listData null/empty.", this);
                    if (layerId.Length == 0)
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] Skip: targetLayerId empty.", this);
                    if (listTargetGroups == null || listTargetGroups.Count == 0)
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] Skip: listTargetGroups null/empty.", this);
                    Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] Skip: input validation failed.", this);
                }

                // Writes enabled = 0 with a bumped version, because the false argument overrides
                // enabledPlayback.
                SetPlaybackEnabled(false);
                // Recording the hash here keeps Update from rebuilding every frame for the same
                // invalid input.
                m_LastAppliedSourceHash = sourceHash;
                m_LastKnownSourceHash = sourceHash;
                m_LastTargetSnapshot = targetSnapshot;
                return;
            }

            // The counters only feed the summary logs. The buffer length is what decides playback.
            int groupCueCount = 0;
            int lightCueCount = 0;
            bool hasLayerTarget = layerId.Length > 0;
            bool hasGroupList = listTargetGroups != null && listTargetGroups.Count > 0;
            // Computed again here (ValidateApplyInput computes its own copy). It is used only for
            // the flow-flag log.
            bool hasLightTargets = HasAnyLightTarget(listData);

            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Flow flags " +
                          $"hasLayer={hasLayerTarget} hasGroups={hasGroupList} hasAnyLightTargets={hasLightTargets}", this);
            }

            // Group cue only needs layer + group ids. It must not require Light effects.
            if (hasLayerTarget)
            {
                if (hasGroupList)
                {
                    // Pairs by index up to the shorter list. With 3 groups and 5 entries, entries
                    // 0 to 2 get group cues and entries 3 and 4 get none, though their light cues
                    // are still built below.
                    int pairCount = Mathf.Min(listTargetGroups.Count, listData.Count);
                    for (int index = 0; index < pairCount; index++)
                    {
                        string groupId = NormalizeId(listTargetGroups[index]);
                        DataTest data = listData[index];

                        ApplyGroupDataToTarget(
                            buffer, layerId, groupId, data,
                            index, sourceHash, restartPlayback, validateGroupTarget: true,
                            logLightCue: logLightCue, ref groupCueCount);
                    }
                }
                else
                {
                    // With no group list, each entry yields a group cue whose group id is empty
                    // and whose group hash is 0. No catalog check is made for these.
                    for (int index = 0; index < listData.Count; index++)
                    {
                        ApplyGroupDataToTarget(
                            buffer, layerId, string.Empty, listData[index],
                            index, sourceHash, restartPlayback, validateGroupTarget: false,
                            logLightCue: logLightCue, ref groupCueCount);
                    }
                }
            }
            else if (logLightCue)
            {
                Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] Skip group flow: no targetLayerId.", this);
            }

            // Light cue must be created independently from group target presence.
            for (int index = 0; index < listData.Count; index++)
            {
                // Runs for every entry whether or not the layer or group flow ran, so light-only
                // tests work without a layer.
                ApplyLightDataDirect(
                    buffer, listData[index],
                    index, sourceHash, restartPlayback, logLightCue, ref lightCueCount);
            }

            // Reached when every entry was skipped. The playback write below then disables
            // playback even if enabledPlayback is set.
            if (buffer.Length == 0)
            {
                Debug.LogWarning("[StageLightEffectTestSequenceAuthoring] No valid Data Test entries were applied.", this);
            }

            // The version is bumped on every successful push so readers pick up the new buffer
            // contents.
            m_Version++;
            // Playback is enabled only if the switch is on and at least one cue was added.
            m_EntityManager.SetComponentData(m_Entity, new StageLightCuePlayback
            {
                enabled = enabledPlayback && buffer.Length > 0 ? (byte)1 : (byte)0,
                resetWhenDisabled = resetWhenDisabled ? (byte)1 : (byte)0,
                version = m_Version
            });

            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Playback version incremented version={m_Version} sourceHash={sourceHash}", this);
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Push summary groupCueCount={groupCueCount} lightCueCount={lightCueCount} bufferLength={buffer.Length}", this);
                if (lightCueCount == 0)
                {
                    Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] Push summary: lightCueCount == 0. Check preceding skip branch logs in ApplyLightDataDirect.", this);
                }
                LogBufferResult(buffer, playbackEnabled: enabledPlayback && buffer.Length > 0, version: m_Version);
            }

            // Local copies are passed to the generic AddOrSet helper.
            EntityManager em = m_EntityManager;
            Entity entity = m_Entity;

            // The source id is the GameObject name run through ToFixed64, which trims it and keeps
            // at most 60 characters. The hash lets readers compare what was applied.
            StageLightCueSource source = new StageLightCueSource
            {
                kind = StageLightCueSourceKind.EffectTestSequence,
                sourceId = ToFixed64(name),
                sourceHash = sourceHash
            };
            // The entity is created with StageLightCueSource, so this normally takes the Set
            // branch. The Add branch covers entities that lack the component.
            AddOrSet(em, entity, in source);

            // All three records are updated together so the next push logs accurate old values and
            // Update stops seeing a mismatch.
            m_LastAppliedSourceHash = sourceHash;
            m_LastKnownSourceHash = sourceHash;
            m_LastTargetSnapshot = targetSnapshot;
        }

        /// <summary>
        /// Adds at most one group cue for an entry. It checks, in order: null entry, at least one
        /// group effect, non-blank group id, and group presence in the catalog. The last two checks
        /// apply only when validateGroupTarget is true.
        /// </summary>
        private void ApplyGroupDataToTarget(
            DynamicBuffer<StageLightCueElement> buffer, string layerId, string groupId, DataTest data,
            int dataIndex, int sourceHash, bool restartPlayback, bool validateGroupTarget,
            bool logLightCue, ref int groupCueCount)
        {
            // Null entries are warned about even when logging is off. Their light flow is skipped
            // separately in ApplyLightDataDirect.
            if (data == null)
            {
                Debug.LogWarning($"[StageLightEffectTestSequenceAuthoring] DataTest at index {dataIndex} is null.", this);
                if (logLightCue)
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip group cue dataIndex={dataIndex}: DataTest null.", this);
                return;
            }

            // An entry whose group effects are all zero or None produces no group cue. This keeps
            // light-only entries from adding empty group cues.
            if (!HasAnyGroupEffect(data))
            {
                if (logLightCue)
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip group cue dataIndex={dataIndex}: no group effect.", this);
                return;
            }

            // A blank paired group id skips this entry's group cue when pairing with
            // listTargetGroups, rather than falling back to an empty group id.
            if (validateGroupTarget && groupId.Length == 0)
            {
                if (logLightCue)
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip group cue dataIndex={dataIndex}: groupId empty.", this);
                return;
            }

            // Skips only when validation ran and found nothing. If the world or catalog is
            // unavailable, TryValidateTargetGroupExists returns false and the cue is added
            // unchecked.
            if (validateGroupTarget && TryValidateTargetGroupExists(layerId, groupId, out bool groupExists) && !groupExists)
            {
                Debug.LogWarning($"[StageLightEffectTestSequenceAuthoring] Group Id '{groupId}' at index {dataIndex} does not exist in target layer '{layerId}'.", this);
                if (logLightCue)
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip group cue dataIndex={dataIndex}: validate group failed.", this);
                return;
            }

            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] BuildGroupCue dataIndex={dataIndex} layerId={layerId} groupId={groupId}", this);
            }

            // Uses the shared start time, so every cue from one push starts together.
            StageLightCueElement cue = BuildGroupCue(m_CueStartTimeSec, layerId, groupId, data);

            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Before buffer.Add cueType=Group targetLight={cue.targetLightId} bufferLength={buffer.Length}", this);
            }

            buffer.Add(cue);

            groupCueCount++;
            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] After buffer.Add cueType=Group bufferLength={buffer.Length} groupCueCount={groupCueCount}", this);
            }

            // Rotation logging uses the same restart-or-changed gate as ShouldLogLightCue, but it
            // is keyed on debugLogRotationCue.
            if (debugLogRotationCue)
            {
                if (restartPlayback || sourceHash != m_LastAppliedSourceHash)
                    LogRotationCueDebug(dataIndex, groupId, string.Empty, data, false);
            }
        }

        /// <summary>
        /// Adds one direct cue per non-blank light id in the entry. Each cue carries empty layer
        /// and group ids, so its layer and group hashes are 0. Ids that fail the catalog check are
        /// skipped individually, while the others still get cues.
        /// </summary>
        private void ApplyLightDataDirect(
            DynamicBuffer<StageLightCueElement> buffer, DataTest data,
            int dataIndex, int sourceHash, bool restartPlayback, bool logLightCue, ref int lightCueCount)
        {
            if (data == null)
            {
                if (logLightCue)
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip light cues dataIndex={dataIndex}: DataTest null.", this);
                return;
            }

            // data.light is non-null after EnsureDataTest, but this guard keeps the method usable
            // on entries that have not been through it.
            List<string> lightIds = data.light != null ? data.light.listTargetLights : null;
            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] DataTest light checkpoint " +
                          $"dataIndex={dataIndex} light.listTargetLights.Count={lightIds?.Count ?? 0}", this);
            }

            // An entry with no light ids contributes no light cues. This is the normal case for a
            // group-only entry.
            if (lightIds == null || lightIds.Count == 0)
            {
                if (logLightCue)
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip light cues dataIndex={dataIndex}: listTargetLights null/empty.", this);
                return;
            }

            // Returns true whenever lightMotion, lightColor or lightIntensity is non-null. After
            // EnsureDataTest all three are always set.
            bool hasLightEffect = HasAnyLightEffect(data);
            if (logLightCue)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] DataTest light checkpoint " +
                          $"dataIndex={dataIndex} HasAnyLightEffect={hasLightEffect}", this);
            }
            if (!hasLightEffect)
            {
                Debug.LogWarning($"[StageLightEffectTestSequenceAuthoring] Light targets exist at data index {dataIndex}, but all Light effects are disabled.", this);
                if (logLightCue)
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip light cues dataIndex={dataIndex}: HasAnyLightEffect false.", this);
                return;
            }

            // Duplicate ids are not merged. The same id listed twice produces two identical cues.
            for (int lightIndex = 0; lightIndex < lightIds.Count; lightIndex++)
            {
                // Trimmed, so "  Spot1 " targets "Spot1". Whitespace-only entries become empty and
                // are skipped with a warning.
                string lightId = NormalizeId(lightIds[lightIndex]);
                if (lightId.Length == 0)
                {
                    Debug.LogWarning($"[StageLightEffectTestSequenceAuthoring] Light Id at data index {dataIndex}, light index {lightIndex} is empty.", this);
                    if (logLightCue)
                        Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip light cue dataIndex={dataIndex} lightIndex={lightIndex}: lightId empty.", this);
                    continue;
                }

                if (logLightCue)
                {
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Direct lightId mode: no layer/group filter. " +
                              $"dataIndex={dataIndex} lightIndex={lightIndex} lightId={lightId} hash={ToIdHash(lightId)}", this);
                }

                // Same leniency as the group check: a false return (no world or no catalog) lets
                // the cue through, and only a confirmed miss skips this id.
                if (TryValidateTargetLightExistsDirect(lightId, out bool lightExists) && !lightExists)
                {
                    Debug.LogWarning($"[StageLightEffectTestSequenceAuthoring] Light Id '{lightId}' at data index {dataIndex}, light index {lightIndex} does not exist in catalog.", this);
                    if (logLightCue)
                        Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Skip light cue dataIndex={dataIndex} lightIndex={lightIndex}: validate direct light failed.", this);
                    continue;
                }

                if (logLightCue)
                {
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Before BuildLightCue dataIndex={dataIndex} lightIndex={lightIndex} layerId= groupId= lightId={lightId}", this);
                }

                // Blank layer and group ids are passed deliberately. ResolveTargetIds keeps them
                // empty, so the cue targets the light by id alone.
                StageLightCueElement cue = BuildLightCue(m_CueStartTimeSec, string.Empty, string.Empty, lightId, data);

                if (logLightCue)
                {
                    LogBuildLightCue(dataIndex, lightIndex, in cue);
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] After BuildLightCue dataIndex={dataIndex} lightIndex={lightIndex} targetLightId={cue.targetLightId} targetLightIdHash={cue.targetLightIdHash}", this);
                    if (cue.targetLightId.Length == 0)
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] BuildLightCue returned empty targetLightId.", this);
                    if (cue.targetLightIdHash == 0)
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] BuildLightCue returned targetLightIdHash=0.", this);
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] Before buffer.Add cueType=Light targetLight={cue.targetLightId} bufferLength={buffer.Length}", this);
                }

                buffer.Add(cue);

                lightCueCount++;
                if (logLightCue)
                {
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] After buffer.Add cueType=Light bufferLength={buffer.Length} lightCueCount={lightCueCount}", this);
                }

                if (debugLogRotationCue)
                {
                    if (restartPlayback || sourceHash != m_LastAppliedSourceHash)
                        LogRotationCueDebug(dataIndex, string.Empty, lightId, data, true);
                }
            }
        }

        /// <summary>
        /// Fills the group-side fields from the entry and sets the light-side fields to neutral
        /// values: effects None, light colors zero, light intensity 1 and 1, and the default light
        /// seed. The legacy fields mirror the group values. startTimeSec is the shared push time.
        /// </summary>
        private StageLightCueElement BuildGroupCue(float startTimeSec, string layerId, string groupId, DataTest data)
        {
            // Inspector modes are translated here. An unrecognized stored byte becomes None.
            StageLightColorEffect colorEffect = ToRuntimeEffect(data.groupColor.effect);
            StageLightIntensityEffect intensityEffect = ToRuntimeEffect(data.groupIntensity.effect);
            float4 colorStart = ToLinearFloat4(data.groupColor.start);
            float4 colorEnd = ToLinearFloat4(data.groupColor.end);
            // Clamped to zero or more. For example, min -0.2 becomes 0.
            float minIntensity = Mathf.Max(0f, data.groupIntensity.min);
            // max is raised to at least min. With min 0.5 and max 0.2, both end up 0.5, so the
            // range collapses to a constant.
            float maxIntensity = Mathf.Max(minIntensity, data.groupIntensity.max);
            // A configured seed of 0 becomes DefaultRandomSeed. Any other value is used as is.
            uint pseudoSeed = NormalizeRandomSeed(data.groupColor.randomSeed);

            // Trims the ids. The light id is empty, so targetLightId stays default and its hash is
            // 0.
            TargetIds ids = ResolveTargetIds(layerId, groupId, string.Empty);

            return new StageLightCueElement
            {
                enabled = enabledPlayback ? (byte)1 : (byte)0,
                loop = loop ? (byte)1 : (byte)0,
                priority = 0,
                targetLayerId = ToFixed64(ids.layerId),
                targetGroupId = ToFixed64(ids.groupId),
                targetLightId = default,
                targetLayerIdHash = ToIdHash(ids.layerId),
                targetGroupIdHash = ToIdHash(ids.groupId),
                targetLightIdHash = 0,
                startTimeSec = startTimeSec,
                durationSec = durationSec,
                timeOffsetSec = timeOffsetSec,
                groupMotionEffect = data.groupMotion.effect,
                lightMotionEffect = StageLightMotionEffect.None,
                motionUsesAbsoluteWorldRotation = data.group.groupMotionAnglesAreWorldRotation ? (byte)1 : (byte)0,
                lightPatternEffect = StageLightPatternEffect.None,
                targetShape = data.groupShape.shape,

                groupColorEffect = colorEffect,
                lightColorEffect = StageLightColorEffect.None,
                groupIntensityEffect = intensityEffect,
                lightIntensityEffect = StageLightIntensityEffect.None,

                angleA = ToFloat3(data.groupMotion.start),
                angleB = ToFloat3(data.groupMotion.end),
                patternAngleA = 0f,
                patternAngleB = 0f,
                patternAngleC = 0f,
                motionRadius = Mathf.Max(0f, data.groupMotion.radius),
                patternRadius = 0f,

                groupColorA = colorStart,
                groupColorB = colorEnd,
                lightColorA = float4.zero,
                lightColorB = float4.zero,
                groupMinIntensity = minIntensity,
                groupMaxIntensity = maxIntensity,
                lightIntensityStart = 1f,
                lightIntensityEnd = 1f,

                groupRandomSeed = pseudoSeed,
                lightRandomSeed = DefaultRandomSeed,

                // Keep legacy fields populated for old scene bakes and direct inspector restore.
                colorA = colorStart,
                colorB = colorEnd,
                minIntensity = minIntensity,
                maxIntensity = maxIntensity,

                randomSeed = pseudoSeed
            };
        }

        /// <summary>
        /// Fills the light-side fields and neutralizes the group side: group effects None, group
        /// colors zero, group min and max intensity 1, and the default group seed. Light motion is
        /// always Rotate and light intensity is always Lerp. Pattern settings apply only when
        /// usePatternLight is set.
        /// </summary>
        private StageLightCueElement BuildLightCue(float startTimeSec, string layerId, string groupId, string lightId, DataTest data)
        {
            // With usePatternLight off, the pattern effect is forced to None, and the pattern
            // angles below are written as 0.
            StageLightPatternEffect patternEffect = data.light.usePatternLight ? data.lightPattern.effect : StageLightPatternEffect.None;
            float4 c1 = ToLinearFloat4(data.lightColor.start);
            float4 c2 = ToLinearFloat4(data.lightColor.end);
            // Only two color modes are possible for light cues: one random color per beam, or a
            // lerp from start to end.
            StageLightColorEffect colorEffect = data.lightColor.UsedRandomPerBeams ? StageLightColorEffect.RandomPerBeam : StageLightColorEffect.Lerp;
            uint pseudoSeed = NormalizeRandomSeed(data.lightColor.randomSeed);
            // Each end is clamped to zero or more independently. A start of 1 and an end of 0.2
            // stay as given, giving a fade-down lerp.
            float start = Mathf.Max(0f, data.lightIntensity.start);
            float end = Mathf.Max(0f, data.lightIntensity.end);

            TargetIds ids = ResolveTargetIds(layerId, groupId, lightId);

            return new StageLightCueElement
            {
                enabled = enabledPlayback ? (byte)1 : (byte)0,
                loop = loop ? (byte)1 : (byte)0,
                priority = 0,
                targetLayerId = ToFixed64(ids.layerId),
                targetGroupId = ToFixed64(ids.groupId),
                targetLightId = ToFixed64(ids.lightId),
                targetLayerIdHash = ToIdHash(ids.layerId),
                targetGroupIdHash = ToIdHash(ids.groupId),
                targetLightIdHash = ToIdHash(ids.lightId),
                startTimeSec = startTimeSec,
                durationSec = durationSec,
                timeOffsetSec = timeOffsetSec,
                groupMotionEffect = StageLightMotionEffect.None,
                lightMotionEffect = StageLightMotionEffect.Rotate,
                motionUsesAbsoluteWorldRotation = data.group.groupMotionAnglesAreWorldRotation ? (byte)1 : (byte)0,
                lightPatternEffect = patternEffect,
                targetShape = data.lightShape.shape,

                groupColorEffect = StageLightColorEffect.None,
                lightColorEffect = colorEffect,
                groupIntensityEffect = StageLightIntensityEffect.None,
                lightIntensityEffect = StageLightIntensityEffect.Lerp,

                angleA = ToFloat3(data.lightMotion.start),
                angleB = ToFloat3(data.lightMotion.end),
                patternAngleA = data.light.usePatternLight ? Mathf.Max(0f, data.lightPattern.angleA) : 0f,
                patternAngleB = data.light.usePatternLight ? Mathf.Max(0f, data.lightPattern.angleB) : 0f,
                patternAngleC = data.light.usePatternLight ? data.lightPattern.angleC : 0f,
                motionRadius = 0f,
                patternRadius = 0f,

                groupColorA = float4.zero,
                groupColorB = float4.zero,
                lightColorA = c1,
                lightColorB = c2,
                groupMinIntensity = 1f,
                groupMaxIntensity = 1f,
                lightIntensityStart = start,
                lightIntensityEnd = end,

                groupRandomSeed = DefaultRandomSeed,
                lightRandomSeed = pseudoSeed,

                colorA = c1,
                colorB = c2,
                minIntensity = start,
                maxIntensity = end,
                randomSeed = pseudoSeed
            };
        }

        /// <summary>
        /// Returns false only when the default injection world is missing or disposed. Otherwise it
        /// guarantees m_Entity exists in that world with the playback, source and cue-buffer
        /// components. Callers must stop when it returns false, because m_EntityManager may then be
        /// stale.
        /// </summary>
        private bool EnsureEntity()
        {
            // Always uses the default GameObject injection world. Cues are never written to any
            // other world.
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
                return false;

            // A new world invalidates both the cached manager and the entity, so the entity
            // reference is cleared and recreated below.
            if (m_World != world)
            {
                m_World = world;
                m_EntityManager = world.EntityManager;
                m_Entity = Entity.Null;
            }

            // The Exists check covers an entity destroyed by other code while this component still
            // held its reference.
            if (m_Entity != Entity.Null && m_EntityManager.Exists(m_Entity))
                return true;

            // The playback and source components start at default values. The buffer starts empty
            // until the first push fills it.
            m_Entity = m_EntityManager.CreateEntity(typeof(StageLightCuePlayback), typeof(StageLightCueSource));
            m_EntityManager.AddBuffer<StageLightCueElement>(m_Entity);
            // The name shows in the Entities debugging windows. Every component instance creates
            // its own entity under this same name.
            m_EntityManager.SetName(m_Entity, "StageLightEffectTestCuePlayback");
            return true;
        }

        /// <summary>
        /// Bumps the version and writes playback as enabled only when both the argument and
        /// enabledPlayback are true. Callers must have run EnsureEntity.
        /// </summary>
        private void SetPlaybackEnabled(bool playbackEnabled)
        {
            m_Version++;
            m_EntityManager.SetComponentData(m_Entity, new StageLightCuePlayback
            {
                enabled = playbackEnabled && enabledPlayback ? (byte)1 : (byte)0,
                resetWhenDisabled = resetWhenDisabled ? (byte)1 : (byte)0,
                version = m_Version
            });
        }

        /// <summary>
        /// Returns false only for an empty data list, or when there is neither a layer nor any
        /// non-blank light id. A missing layer with light targets still passes, and a group-count
        /// mismatch only warns.
        /// </summary>
        private bool ValidateApplyInput(string layerId)
        {
            // Group effects are layer-dependent. Missing layerId should downgrade
            // to a Light-only direct test instead of killing the whole sequence.
            if (listData == null || listData.Count == 0)
            {
                Debug.LogWarning("[StageLightEffectTestSequenceAuthoring] Data Test list is empty.", this);
                return false;
            }

            bool hasLayer = layerId.Length > 0;
            bool hasGroups = listTargetGroups != null && listTargetGroups.Count > 0;
            bool hasLightTargets = HasAnyLightTarget(listData);

            // If we have neither a Group target nor a Light target, skip this test.
            if (!hasLayer && !hasLightTargets)
            {
                Debug.LogWarning("[StageLightEffectTestSequenceAuthoring] No Group target or Light target configured. Test skipped.", this);
                return false;
            }

            // Reaching here means there are light targets but no layer, so only light cues will be
            // built.
            if (!hasLayer)
            {
                Debug.LogWarning("[StageLightEffectTestSequenceAuthoring] Target Layer Id is empty. Group effects will be skipped; Light effects can run in direct lightId mode.", this);
                return true;
            }

            // Mismatched counts are allowed. The pairing loop in PushTestSequence stops at the
            // shorter list.
            if (hasGroups && listTargetGroups.Count != listData.Count)
            {
                Debug.LogWarning($"[StageLightEffectTestSequenceAuthoring] Target Groups count ({listTargetGroups.Count}) does not match Data Test count ({listData.Count}). Missing group indexes will skip Group effects and may run Light effects in direct lightId mode.", this);
            }

            return true;
        }

        /// <summary>
        /// True when any group-side setting differs from its zero or None value. A non-zero shape
        /// alone is enough to emit a group cue.
        /// </summary>
        private static bool HasAnyGroupEffect(DataTest data)
        {
            if (data == null) return false;
            return (data.groupMotion != null && data.groupMotion.effect != 0)
                || (data.groupColor != null && ToRuntimeEffect(data.groupColor.effect) != StageLightColorEffect.None)
                || (data.groupIntensity != null && data.groupIntensity.effect != 0)
                || (data.groupShape != null && data.groupShape.shape != 0);
        }

        /// <summary>
        /// Short-circuits on the first non-null config. Any entry whose lightMotion, lightColor or
        /// lightIntensity object exists counts as having a light effect.
        /// </summary>
        private static bool HasAnyLightEffect(DataTest data)
        {
            if (data == null) return false;
            return data.lightMotion != null
                || data.lightColor != null
                || data.lightIntensity != null
                || (data.lightShape != null && data.lightShape.shape != 0)
                || (data.light != null && data.light.usePatternLight
                    && data.lightPattern != null && data.lightPattern.effect != 0);
        }

        /// <summary>
        /// Scans every entry for at least one id that is not blank after trimming. Null entries and
        /// null lists are skipped.
        /// </summary>
        private static bool HasAnyLightTarget(List<DataTest> dataList)
        {
            if (dataList == null) return false;
            for (int i = 0; i < dataList.Count; i++)
            {
                List<string> ids = dataList[i]?.light?.listTargetLights;
                if (ids == null) continue;
                for (int j = 0; j < ids.Count; j++)
                {
                    if (NormalizeId(ids[j]).Length > 0) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Multi-line dump of the normalized layer, group ids and per-entry light settings. The
        /// motion, color and intensity labels mirror what BuildLightCue would write given which
        /// configs exist.
        /// </summary>
        private void LogInputValidation(string layerId)
        {
            StringBuilder builder = new StringBuilder(2048);
            builder.Append("[StageLightEffectTestSequenceAuthoring/LightCue] Input ")
                .Append("targetLayerId=").Append(layerId)
                .Append(" targetLayerHash=").Append(ToIdHash(layerId))
                .Append(" groupCount=").Append(listTargetGroups != null ? listTargetGroups.Count : 0)
                .Append(" dataCount=").Append(listData != null ? listData.Count : 0)
                .AppendLine();

            if (listTargetGroups != null)
            {
                for (int i = 0; i < listTargetGroups.Count; i++)
                    builder.Append("  group[").Append(i).Append("]=").Append(NormalizeId(listTargetGroups[i])).AppendLine();
            }

            if (listData != null)
            {
                for (int i = 0; i < listData.Count; i++)
                {
                    DataTest data = listData[i];
                    if (data == null)
                    {
                        builder.Append("  data[").Append(i).Append("]=null").AppendLine();
                        continue;
                    }

                    List<string> lights = data.light != null ? data.light.listTargetLights : null;
                    builder.Append("  data[").Append(i).Append("]")
                        .Append(" lightCount=").Append(lights != null ? lights.Count : 0)
                        .Append(" lightMotion=").Append(data.lightMotion != null ? StageLightMotionEffect.Rotate : StageLightMotionEffect.None)
                        .Append(" lightColor=").Append(data.lightColor != null ? StageLightColorEffect.Lerp : StageLightColorEffect.None)
                        .Append(" lightIntensity=").Append(data.lightIntensity != null ? StageLightIntensityEffect.Lerp : StageLightIntensityEffect.None)
                        .Append(" lightShape=").Append(data.lightShape != null ? data.lightShape.shape : StageLightBeamShape.Unknown)
                        .Append(" usePatternLight=").Append(data.light != null && data.light.usePatternLight)
                        .AppendLine();

                    if (lights != null)
                    {
                        for (int j = 0; j < lights.Count; j++)
                        {
                            string lightId = NormalizeId(lights[j]);
                            builder.Append("    light[").Append(j).Append("]=").Append(lightId)
                                .Append(" hash=").Append(ToIdHash(lightId))
                                .AppendLine();
                        }
                    }
                }
            }

            Debug.Log(builder.ToString(), this);
        }

        /// <summary>
        /// Summarizes the normalized targets as text, for example "layer=Main groups=[g1,g2]
        /// lights=[0:a,0:b,1:c]". Each light is prefixed by its entry index. It is used only for
        /// logs and m_LastTargetSnapshot.
        /// </summary>
        private string BuildTargetSnapshot()
        {
            StringBuilder builder = new StringBuilder(512);
            builder.Append("layer=").Append(NormalizeId(targetLayerId));
            builder.Append(" groups=[");
            if (listTargetGroups != null)
            {
                for (int i = 0; i < listTargetGroups.Count; i++)
                {
                    if (i > 0) builder.Append(',');
                    builder.Append(NormalizeId(listTargetGroups[i]));
                }
            }

            builder.Append("] lights=[");
            // Starts false and turns true after the first light is written, so commas go between
            // lights and not before the first.
            bool first = false;
            if (listData != null)
            {
                for (int d = 0; d < listData.Count; d++)
                {
                    List<string> ids = listData[d]?.light?.listTargetLights;
                    if (ids == null) continue;
                    for (int l = 0; l < ids.Count; l++)
                    {
                        if (first) builder.Append(',');
                        builder.Append(d).Append(':').Append(NormalizeId(ids[l]));
                        first = true;
                    }
                }
            }
            builder.Append(']');
            return builder.ToString();
        }

        /// <summary>
        /// Prints one built light cue, with targets, hashes, every effect field and formatted
        /// angles, colors and intensities. It is called only when light-cue logging is on.
        /// </summary>
        private void LogBuildLightCue(int dataIndex, int lightIndex, in StageLightCueElement cue)
        {
            Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] BuildLightCue " +
                      $"dataIndex={dataIndex} lightIndex={lightIndex} " +
                      $"targetLayer={cue.targetLayerId} targetGroup={cue.targetGroupId} targetLight={cue.targetLightId} " +
                      $"hashes=({cue.targetLayerIdHash},{cue.targetGroupIdHash},{cue.targetLightIdHash}) " +
                      $"groupMotionEffect={cue.groupMotionEffect} lightMotionEffect={cue.lightMotionEffect} " +
                      $"motionField=StageLightCueElement.lightMotionEffect " +
                      $"groupColor={cue.groupColorEffect} lightColor={cue.lightColorEffect} " +
                      $"groupIntensity={cue.groupIntensityEffect} lightIntensity={cue.lightIntensityEffect} " +
                      $"shape={cue.targetShape} angleStart={Format(cue.angleA)} angleEnd={Format(cue.angleB)} " +
                      $"lightColorStart=" + Format(cue.lightColorA) + " lightColorEnd=" + Format(cue.lightColorB) + " " +
                      $"lightIntensityStart={cue.lightIntensityStart:0.###} lightIntensityEnd={cue.lightIntensityEnd:0.###} " +
                      $"pattern={cue.lightPatternEffect}", this);
        }

        /// <summary>
        /// Lists each cue in the rebuilt buffer with its target ids and effect fields, after the
        /// playback version is written.
        /// </summary>
        private void LogBufferResult(DynamicBuffer<StageLightCueElement> buffer, bool playbackEnabled, ushort version)
        {
            StringBuilder builder = new StringBuilder(2048);
            builder.Append("[StageLightEffectTestSequenceAuthoring/LightCue] Buffer result ")
                .Append("bufferLength=").Append(buffer.Length)
                .Append(" playbackEnabled=").Append(playbackEnabled)
                .Append(" version=").Append(version)
                .AppendLine();

            for (int i = 0; i < buffer.Length; i++)
            {
                StageLightCueElement cue = buffer[i];
                builder.Append("  cue[").Append(i).Append("] ")
                    .Append("targetLayer=").Append(cue.targetLayerId)
                    .Append(" targetGroup=").Append(cue.targetGroupId)
                    .Append(" targetLight=").Append(cue.targetLightId)
                    .Append(" groupMotion=").Append(cue.groupMotionEffect)
                    .Append(" lightMotion=").Append(cue.lightMotionEffect)
                    .Append(" groupColor=").Append(cue.groupColorEffect)
                    .Append(" lightColor=").Append(cue.lightColorEffect)
                    .Append(" groupIntensity=").Append(cue.groupIntensityEffect)
                    .Append(" lightIntensity=").Append(cue.lightIntensityEffect)
                    .Append(" shape=").Append(cue.targetShape)
                    .Append(" pattern=").Append(cue.lightPatternEffect)
                    .AppendLine();
            }

            Debug.Log(builder.ToString(), this);
        }

        /// <summary>
        /// The return value says whether validation could run. false means no world, no catalog
        /// entity, or empty layer or group buffers. When it returns true, exists tells whether
        /// groupId lies within the first layer whose id matches layerId.
        /// </summary>
        private bool TryValidateTargetGroupExists(string layerId, string groupId, out bool exists)
        {
            exists = false;
            // m_World is set by EnsureEntity, which PushTestSequence calls before any validation.
            if (m_World == null || !m_World.IsCreated)
                return false;

            // The query is created on each call and disposed in the finally block below, so it
            // never outlives the call.
            EntityQuery catalogQuery = m_EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<StageLightCatalogTag>(),
                ComponentType.ReadOnly<StageLightLayerElement>(),
                ComponentType.ReadOnly<StageLightGroupElement>());

            try
            {
                // With no catalog entity, the method reports "not validated", so the caller adds
                // the cue anyway.
                if (catalogQuery.IsEmptyIgnoreFilter)
                    return false;

                // GetSingletonEntity throws when more than one entity matches, so this expects
                // exactly one catalog entity.
                Entity catalogEntity = catalogQuery.GetSingletonEntity();
                DynamicBuffer<StageLightLayerElement> layers = m_EntityManager.GetBuffer<StageLightLayerElement>(catalogEntity, true);
                DynamicBuffer<StageLightGroupElement> groups = m_EntityManager.GetBuffer<StageLightGroupElement>(catalogEntity, true);
                if (layers.Length == 0 || groups.Length == 0)
                    return false;

                // Layers index into the flat group buffer by firstGroupIndex and groupCount. Only
                // the first layer with a matching id is searched.
                for (int i = 0; i < layers.Length; i++)
                {
                    StageLightLayerElement layer = layers[i];
                    if (!FixedStringEquals(layer.layerId, layerId))
                        continue;

                    // Clamped to the buffer length. With firstGroupIndex 4, groupCount 3 and 6
                    // groups, indexes 4 and 5 are scanned.
                    int groupEnd = Mathf.Min(groups.Length, layer.firstGroupIndex + layer.groupCount);
                    for (int g = layer.firstGroupIndex; g < groupEnd; g++)
                    {
                        if (FixedStringEquals(groups[g].groupId, groupId))
                        {
                            exists = true;
                            return true;
                        }
                    }

                    // The layer was found but the group is not in its range, so the result is
                    // validated with exists false.
                    return true;
                }

                // No layer matched. This also counts as validated with exists false, so the group
                // cue is skipped with a warning.
                return true;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try block.
                catalogQuery.Dispose();
            }
        }

        /// <summary>
        /// Checks a light within a given layer and group by walking layer, then group range, then
        /// light range. It uses the same validated-or-not return as TryValidateTargetGroupExists,
        /// and writes step-by-step logs when debugLogLightCue is on.
        /// </summary>
        private bool TryValidateTargetLightExists(
            string layerId, string groupId, string lightId,
            out bool exists)
        {
            exists = false;
            bool log = debugLogLightCue;

            if (log)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight input " +
                          $"layer={layerId} group={groupId} light={lightId} testHash={ToIdHash(lightId)}", this);
            }

            if (m_World == null || !m_World.IsCreated)
            {
                if (log)
                {
                    Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight skipped: world not ready.", this);
                }
                return false;
            }

            EntityQuery catalogQuery = m_EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<StageLightCatalogTag>(),
                ComponentType.ReadOnly<StageLightLayerElement>(),
                ComponentType.ReadOnly<StageLightGroupElement>(),
                ComponentType.ReadOnly<StageLightLightElement>());

            try
            {
                if (catalogQuery.IsEmptyIgnoreFilter)
                {
                    if (log)
                    {
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight skipped: catalog query empty.", this);
                    }
                    return false;
                }

                Entity catalogEntity = catalogQuery.GetSingletonEntity();
                DynamicBuffer<StageLightLayerElement> layers = m_EntityManager.GetBuffer<StageLightLayerElement>(catalogEntity, true);
                DynamicBuffer<StageLightGroupElement> groups = m_EntityManager.GetBuffer<StageLightGroupElement>(catalogEntity, true);
                DynamicBuffer<StageLightLightElement> lights = m_EntityManager.GetBuffer<StageLightLightElement>(catalogEntity, true);
                if (layers.Length == 0 || groups.Length == 0 || lights.Length == 0)
                {
                    if (log)
                    {
                        Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight skipped: catalog empty " +
                                  $"layers={layers.Length} groups={groups.Length} lights={lights.Length}.", this);
                    }
                    return false;
                }

                bool layerFound = false;
                for (int layerIndex = 0; layerIndex < layers.Length; layerIndex++)
                {
                    StageLightLayerElement layer = layers[layerIndex];
                    if (!FixedStringEquals(layer.layerId, layerId))
                        continue;

                    layerFound = true;
                    int groupEnd = Mathf.Min(groups.Length, layer.firstGroupIndex + layer.groupCount);
                    for (int groupIndex = layer.firstGroupIndex; groupIndex < groupEnd; groupIndex++)
                    {
                        StageLightGroupElement group = groups[groupIndex];
                        if (!FixedStringEquals(group.groupId, groupId))
                            continue;

                        // Groups index into the flat light buffer by firstLightIndex and
                        // lightCount. The end is clamped to the buffer length, as for groups.
                        int lightEnd = Mathf.Min(lights.Length, group.firstLightIndex + group.lightCount);
                        for (int l = group.firstLightIndex; l < lightEnd; l++)
                        {
                            if (FixedStringEquals(lights[l].lightId, lightId))
                            {
                                exists = true;
                                if (log)
                                {
                                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight result " +
                                              $"layerFound=True groupFound=True lightFound=True light={lightId} testHash={ToIdHash(lightId)} catalogComputedHash={ToIdHash(lights[l].lightId.ToString())}", this);
                                }
                                return true;
                            }
                        }

                        if (log)
                        {
                            Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight result " +
                                      $"layerFound=True groupFound=True lightFound=False requested={lightId} available=[{FormatAvailableLights(lights, group.firstLightIndex, lightEnd)}]", this);
                        }
                        return true;
                    }

                    if (log)
                    {
                        Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight result " +
                                  $"layerFound=True groupFound=False group={groupId}", this);
                    }
                    return true;
                }

                if (log)
                {
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateLight result " +
                              $"layerFound={layerFound} groupFound=False lightFound=False layer={layerId}", this);
                }
                return true;
            }
            finally
            {
                catalogQuery.Dispose();
            }
        }

        /// <summary>
        /// Checks only whether any catalog light has this id, ignoring layer and group. It returns
        /// false when the world, catalog or light buffer is unavailable, and true with exists set
        /// once the scan has run.
        /// </summary>
        private bool TryValidateTargetLightExistsDirect(string lightId, out bool exists)
        {
            exists = false;
            bool log = debugLogLightCue;

            if (log)
            {
                Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateDirectLight input " +
                          $"light={lightId} testHash={ToIdHash(lightId)}", this);
            }

            if (m_World == null || !m_World.IsCreated)
            {
                if (log)
                {
                    Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] ValidateDirectLight skipped: world not ready.", this);
                }
                return false;
            }

            // Direct bypasses layer/group. Only verify the lightId exists in the catalog light buffer.
            EntityQuery catalogQuery = m_EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<StageLightCatalogTag>(),
                ComponentType.ReadOnly<StageLightLightElement>());

            try
            {
                if (catalogQuery.IsEmptyIgnoreFilter)
                {
                    if (log)
                    {
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] ValidateDirectLight skipped: catalog query empty.", this);
                    }
                    return false;
                }

                Entity catalogEntity = catalogQuery.GetSingletonEntity();
                DynamicBuffer<StageLightLightElement> lights = m_EntityManager.GetBuffer<StageLightLightElement>(catalogEntity, true);
                if (lights.Length == 0)
                {
                    if (log)
                    {
                        Debug.Log("[StageLightEffectTestSequenceAuthoring/LightCue] ValidateDirectLight skipped: catalog light buffer empty.", this);
                    }
                    return false;
                }

                // Linear scan over every catalog light. The first match ends the search.
                for (int l = 0; l < lights.Length; l++)
                {
                    if (FixedStringEquals(lights[l].lightId, lightId))
                    {
                        exists = true;
                        if (log)
                        {
                            Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateDirectLight result " +
                                      $"lightFound=True light={lightId} testHash={ToIdHash(lightId)} catalogComputedHash={ToIdHash(lights[l].lightId.ToString())}", this);
                        }
                        return true;
                    }
                }

                if (log)
                {
                    Debug.Log($"[StageLightEffectTestSequenceAuthoring/LightCue] ValidateDirectLight result " +
                              $"lightFound=False requested={lightId} catalogLightCount={lights.Length}", this);
                }
                // The scan finished without a match. The caller treats this as a confirmed miss
                // and skips the id.
                return true;
            }
            finally
            {
                catalogQuery.Dispose();
            }
        }

        /// <summary>
        /// Replaces null lists and, for every non-null entry, null sub-configs, and clamps ranges
        /// in place. Null entries are left null so they can be reported and skipped.
        /// </summary>
        private void EnsureConfigs()
        {
            listTargetGroups ??= new List<string>();
            listData ??= new List<DataTest>();

            for (int dataIndex = 0; dataIndex < listData.Count; dataIndex++)
            {
                DataTest data = listData[dataIndex];
                if (data == null)
                    continue;

                EnsureDataTest(data);
            }
        }

        /// <summary>
        /// Writes the clamped values back into the serialized objects, so the inspector shows the
        /// corrected numbers after validation.
        /// </summary>
        private static void EnsureDataTest(DataTest data)
        {
            data.group ??= new GroupData();
            data.groupMotion ??= new GroupLightMotionConfig();
            data.groupColor ??= new GroupLightColorConfig();
            data.groupIntensity ??= new GroupLightIntensityConfig();
            data.groupShape ??= new GroupLightShapeConfig();

            data.light ??= new LightData();
            data.light.listTargetLights ??= new List<string>();
            data.lightMotion ??= new LightMotionConfig();
            data.lightColor ??= new LightColorConfig();
            data.lightIntensity ??= new LightIntensityConfig();
            data.lightShape ??= new LightShapeConfig();
            data.lightPattern ??= new LightPatternConfig();

            // The radius is clamped again here because the Min attribute only constrains inspector
            // edits.
            data.groupMotion.radius = Mathf.Max(0f, data.groupMotion.radius);

            data.groupIntensity.min = Mathf.Max(0f, data.groupIntensity.min);
            // Runs after the min clamp so max follows the clamped value. With min -1 and max -3,
            // min becomes 0 and max becomes 0.
            data.groupIntensity.max = Mathf.Max(data.groupIntensity.min, data.groupIntensity.max);

            // Start and end are clamped separately. Their order is not enforced.
            data.lightIntensity.start = Mathf.Max(0f, data.lightIntensity.start);
            data.lightIntensity.end = Mathf.Max(0f, data.lightIntensity.end);
            data.lightPattern.angleA = Mathf.Max(0f, data.lightPattern.angleA);
            data.lightPattern.angleB = Mathf.Max(0f, data.lightPattern.angleB);
        }

        /// <summary>
        /// Logs the start rotation of a cue as a quaternion plus its right, up and forward axes. It
        /// returns early when the cue has no motion. Light cues count as Rotate whenever
        /// lightMotion exists, matching BuildLightCue.
        /// </summary>
        private void LogRotationCueDebug(int index, string groupId, string lightId, DataTest data, bool isLightCue)
        {
            StageLightMotionEffect effect = isLightCue
                ? (data.lightMotion != null ? StageLightMotionEffect.Rotate : StageLightMotionEffect.None)
                : (data.groupMotion != null ? data.groupMotion.effect : StageLightMotionEffect.None);
            if (effect == StageLightMotionEffect.None)
                return;

            Vector3 sourceStart = isLightCue ? data.lightMotion.start : data.groupMotion.start;
            Vector3 sourceEnd = isLightCue ? data.lightMotion.end : data.groupMotion.end;
            float3 start = ToFloat3(sourceStart);
            // The degree angles are converted to radians and combined with quaternion.EulerXYZ.
            // The three unit axes are then rotated by that quaternion to give the logged basis.
            quaternion q = quaternion.EulerXYZ(math.radians(start));
            float3 right = math.rotate(q, new float3(1f, 0f, 0f));
            float3 up = math.rotate(q, new float3(0f, 1f, 0f));
            float3 forward = math.rotate(q, new float3(0f, 0f, 1f));

            Debug.Log("[StageLightEffectTestSequenceAuthoring] Rotation cue debug " +
                      $"index={index} group={groupId} " +
                      "light=" + (lightId.Length == 0 ? "<all>" : lightId) + " " +
                      $"effect={effect} mode={(data.group.groupMotionAnglesAreWorldRotation ? "WorldAbsolute" : "Additive")} " +
                      "start=" + Format(start) + " end=" + Format(ToFloat3(sourceEnd)) + " " +
                      "q=" + Format(q) + " right=" + Format(right) + " up=" + Format(up) + " forward=" + Format(forward) + " " +
                      "Use these vectors to compare with the VolumetricLightBeam transform basis.");
        }

        /// <summary>
        /// Returns world elapsed time as a float, or 0 before a world is cached. PushTestSequence
        /// calls this only after EnsureEntity has set m_World.
        /// </summary>
        private float GetCurrentElapsedTimeSec()
        {
            if (m_World == null || !m_World.IsCreated)
                return 0f;
            // ElapsedTime is a double. Narrowing to float loses sub-millisecond precision in long
            // sessions.
            return (float)m_World.Time.ElapsedTime;
        }

        /// <summary>
        /// Folds every inspector field that affects cues into one int through Hash. Counts are
        /// included so that lists with the same items split differently hash differently. The order
        /// of steps is part of the value, so reordering them changes every hash.
        /// </summary>
        private int ComputeSourceHash()
        {
            unchecked
            {
                int h = 17;
                h = Hash(h, enabledPlayback ? 1 : 0);
                h = Hash(h, resetWhenDisabled ? 1 : 0);
                h = Hash(h, pushEveryFrame ? 1 : 0);
                h = Hash(h, loop ? 1 : 0);
                // float.GetHashCode distinguishes values by their bits, so even tiny edits change
                // the hash.
                h = Hash(h, durationSec.GetHashCode());
                h = Hash(h, timeOffsetSec.GetHashCode());
                // Ids are hashed after trimming, so adding surrounding spaces does not trigger a
                // rebuild.
                h = Hash(h, HashString(targetLayerId));
                // The count is included even when the list is null, which hashes as 0.
                h = Hash(h, listTargetGroups != null ? listTargetGroups.Count : 0);
                if (listTargetGroups != null)
                {
                    for (int i = 0; i < listTargetGroups.Count; i++)
                        h = Hash(h, HashString(listTargetGroups[i]));
                }

                h = Hash(h, listData != null ? listData.Count : 0);
                if (listData != null)
                {
                    for (int i = 0; i < listData.Count; i++)
                        h = Hash(h, HashDataTest(listData[i]));
                }
                return h;
            }
        }

        /// <summary>
        /// Hashes one entry's settings in a fixed order. Null sub-configs are skipped without a
        /// placeholder, so a missing config and its neighbours could combine like another layout.
        /// EnsureDataTest normally rules that out before hashing.
        /// </summary>
        private static int HashDataTest(DataTest data)
        {
            // A null entry contributes 0 to the outer hash, the same as any entry whose own hash
            // happens to be 0.
            if (data == null) return 0;
            unchecked
            {
                int h = 17;
                h = Hash(h, data.light?.usePatternLight == true ? 1 : 0);
                h = Hash(h, data.group != null && data.group.groupMotionAnglesAreWorldRotation ? 1 : 0);

                StageLightEffectTestSequenceAuthoring.GroupLightMotionConfig groupMotion = data.groupMotion;
                if (groupMotion != null)
                {
                    h = Hash(h, (int)groupMotion.effect);
                    h = Hash(h, Hash(groupMotion.start));
                    h = Hash(h, Hash(groupMotion.end));
                    h = Hash(h, groupMotion.radius.GetHashCode());
                }

                StageLightEffectTestSequenceAuthoring.GroupLightColorConfig groupColor = data.groupColor;
                if (groupColor != null)
                {
                    h = Hash(h, (int)groupColor.effect);
                    h = Hash(h, Hash(groupColor.start));
                    h = Hash(h, Hash(groupColor.end));
                    h = Hash(h, groupColor.randomSeed.GetHashCode());
                }

                StageLightEffectTestSequenceAuthoring.GroupLightIntensityConfig groupIntensity = data.groupIntensity;
                if (groupIntensity != null)
                {
                    h = Hash(h, (int)groupIntensity.effect);
                    h = Hash(h, groupIntensity.min.GetHashCode());
                    h = Hash(h, groupIntensity.max.GetHashCode());
                }

                h = Hash(h, data.groupShape == null ? 0 : (int)data.groupShape.shape);

                List<string> lights = data.light != null ? data.light.listTargetLights : null;
                h = Hash(h, lights != null ? lights.Count : 0);
                if (lights != null)
                {
                    for (int i = 0; i < lights.Count; i++)
                        h = Hash(h, HashString(lights[i]));
                }

                StageLightEffectTestSequenceAuthoring.LightMotionConfig lightMotion = data.lightMotion;
                if (lightMotion != null)
                {
                    h = Hash(h, Hash(lightMotion.start));
                    h = Hash(h, Hash(lightMotion.end));
                }

                StageLightEffectTestSequenceAuthoring.LightColorConfig lightColor = data.lightColor;
                if (lightColor != null)
                {
                    h = Hash(h, lightColor.UsedRandomPerBeams ? 1 : 0);
                    h = Hash(h, Hash(lightColor.start));
                    h = Hash(h, Hash(lightColor.end));
                    h = Hash(h, lightColor.randomSeed.GetHashCode());
                }

                StageLightEffectTestSequenceAuthoring.LightIntensityConfig lightIntensity = data.lightIntensity;
                if (lightIntensity != null)
                {
                    h = Hash(h, lightIntensity.start.GetHashCode());
                    h = Hash(h, lightIntensity.end.GetHashCode());
                }

                h = Hash(h, data.lightShape == null ? 0 : (int)data.lightShape.shape);

                StageLightEffectTestSequenceAuthoring.LightPatternConfig lightPattern = data.lightPattern;
                if (lightPattern != null)
                {
                    h = Hash(h, (int)lightPattern.effect);
                    h = Hash(h, lightPattern.angleA.GetHashCode());
                    h = Hash(h, lightPattern.angleB.GetHashCode());
                    h = Hash(h, lightPattern.angleC.GetHashCode());
                }

                return h;
            }
        }

        /// <summary>
        /// Any value outside the three named modes, including None, maps to
        /// StageLightColorEffect.None.
        /// </summary>
        private static StageLightColorEffect ToRuntimeEffect(StageLightEffectTestSequenceAuthoring.GroupColorEffectMode effect)
        {
            switch (effect)
            {
                case StageLightEffectTestSequenceAuthoring.GroupColorEffectMode.StaticColor: return StageLightColorEffect.StaticColor;
                case StageLightEffectTestSequenceAuthoring.GroupColorEffectMode.RandomColorPerLight: return StageLightColorEffect.RandomPerLight;
                case StageLightEffectTestSequenceAuthoring.GroupColorEffectMode.PingPongColor: return StageLightColorEffect.PingPongColor;
                default: return StageLightColorEffect.None;
            }
        }

        /// <summary>
        /// Any value outside the four named modes, including None, maps to
        /// StageLightIntensityEffect.None.
        /// </summary>
        private static StageLightIntensityEffect ToRuntimeEffect(StageLightEffectTestSequenceAuthoring.GroupIntensityEffectMode effect)
        {
            switch (effect)
            {
                case StageLightEffectTestSequenceAuthoring.GroupIntensityEffectMode.SpectrumBased: return StageLightIntensityEffect.SpectrumBased;
                case StageLightEffectTestSequenceAuthoring.GroupIntensityEffectMode.PingPongIntensity: return StageLightIntensityEffect.PingPongIntensity;
                case StageLightEffectTestSequenceAuthoring.GroupIntensityEffectMode.Alternating: return StageLightIntensityEffect.Alternating;
                case StageLightEffectTestSequenceAuthoring.GroupIntensityEffectMode.WaveIntensity: return StageLightIntensityEffect.WaveIntensity;
                default: return StageLightIntensityEffect.None;
            }
        }

        /// <summary>
        /// Zero is reserved: it is replaced by DefaultRandomSeed, so a seed field left at 0 still
        /// yields a non-zero seed.
        /// </summary>
        private static uint NormalizeRandomSeed(uint randomSeed)
        {
            return randomSeed == 0 ? DefaultRandomSeed : randomSeed;
        }

        /// <summary>
        /// The usual multiply-by-31 step. For example, Hash(17, 1) = 17 * 31 + 1 = 528. Overflow
        /// wraps silently inside unchecked.
        /// </summary>
        private static int Hash(int current, int value)
        {
            unchecked
            {
                return current * 31 + value;
            }
        }

        /// <summary>
        /// Hashes x, y, then z starting from 17, so swapped components give different values.
        /// </summary>
        private static int Hash(Vector3 value)
        {
            return Hash(Hash(Hash(17, value.x.GetHashCode()), value.y.GetHashCode()), value.z.GetHashCode());
        }

        private static int Hash(Color value)
        {
            return Hash(Hash(Hash(Hash(17, value.r.GetHashCode()), value.g.GetHashCode()), value.b.GetHashCode()), value.a.GetHashCode());
        }

        /// <summary>
        /// Blank or null strings hash to 0. Others hash their trimmed text with string.GetHashCode,
        /// so the value is only compared within one run.
        /// </summary>
        private static int HashString(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? 0 : value.Trim().GetHashCode();
        }

        /// <summary>
        /// Trims all three ids. Blank input becomes empty, which later gives a default fixed string
        /// and a hash of 0.
        /// </summary>
        private static TargetIds ResolveTargetIds(string layerId, string groupId, string lightId)
        {
            string safeLayerId = NormalizeId(layerId);
            string safeGroupId = NormalizeId(groupId);
            return new TargetIds
            {
                layerId = safeLayerId,
                groupId = safeGroupId,
                lightId = NormalizeId(lightId)
            };
        }

        /// <summary>
        /// Null and whitespace-only values become empty. Others are trimmed, so "  A1 " becomes
        /// "A1". Every id comparison and hash in this class goes through it.
        /// </summary>
        private static string NormalizeId(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
        }

        private static string Format(float3 value) => $"({value.x:0.###},{value.y:0.###},{value.z:0.###})";
        private static string Format(float4 value) => $"({value.x:0.###},{value.y:0.###},{value.z:0.###},{value.w:0.###})";
        private static string Format(quaternion value) => $"({value.value.x:0.###},{value.value.y:0.###},{value.value.z:0.###},{value.value.w:0.###})";
        /// <summary>
        /// Lists the catalog lights in [start, end) with their computed hashes, for the not-found
        /// log. The bounds are clamped so a bad range prints less rather than throwing.
        /// </summary>
        private static string FormatAvailableLights(DynamicBuffer<StageLightLightElement> lights, int start, int end)
        {
            StringBuilder builder = new StringBuilder(512);
            // The end is clamped no lower than the clamped start, so a reversed range yields an
            // empty string.
            int safeStart = Mathf.Clamp(start, 0, lights.Length);
            int safeEnd = Mathf.Clamp(end, safeStart, lights.Length);
            for (int i = safeStart; i < safeEnd; i++)
            {
                if (i > safeStart)
                    builder.Append(", ");
                
                string val = lights[i].lightId.ToString();
                builder.Append(val).Append("(hash=").Append(ToIdHash(val)).Append(")");
            }
            return builder.ToString();
        }

        // StageLightCatalogAuthoring stores IDs in fixed strings, so compare
        // using their text rather than binary layout details.
        private static bool FixedStringEquals(FixedString64Bytes value, string expected)
        {
            // Only the expected side is trimmed. A catalog id stored with spaces would never
            // match.
            return value.ToString().Equals(NormalizeId(expected), StringComparison.Ordinal);
        }

        /// <summary>
        /// Sets the component when the entity has it and adds it otherwise, so callers need not
        /// know the entity's archetype.
        /// </summary>
        private static void AddOrSet<T>(EntityManager em, Entity entity, in T data)
            where T : unmanaged, IComponentData
        {
            if (em.HasComponent<T>(entity))
                em.SetComponentData(entity, data);
            else
                em.AddComponentData(entity, data);
        }

        /// <summary>
        /// Converts an id for storage in a cue. Blank input becomes the default empty fixed string.
        /// Longer text is cut as the comment below explains.
        /// </summary>
        private static FixedString64Bytes ToFixed64(string value)
        {
            // Blank ids become default, matching ToIdHash returning 0 for the same input.
            if (string.IsNullOrWhiteSpace(value))
                return default;

            string s = value.Trim();
            // FixedString64Bytes holds at most 61 UTF-8 bytes. Cutting to 60 chars stays within
            // that for ASCII ids only; longer multibyte text is truncated when copied. A cut id no
            // longer matches its hash from ToIdHash, which hashes the full string.
            if (s.Length > 60)
                s = s.Substring(0, 60);

            FixedString64Bytes result = default;
            result.CopyFromTruncated(s);
            return result;
        }

        /// <summary>
        /// 32-bit FNV-1a over the trimmed UTF-16 characters: each character is XORed into the hash
        /// and then multiplied by the FNV prime. Blank input returns 0, which cues use as the
        /// no-target hash.
        /// </summary>
        private static int ToIdHash(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return 0;

            unchecked
            {
                // FNV-1a offset basis. The loop relies on unchecked arithmetic so the multiply
                // wraps modulo 2^32.
                uint hash = 2166136261u;
                string s = value.Trim();
                for (int i = 0; i < s.Length; i++)
                {
                    hash ^= s[i];
                    hash *= 16777619u;
                }

                return (int)hash;
            }
        }

        private static float3 ToFloat3(Vector3 value)
        {
            return new float3(value.x, value.y, value.z);
        }

        /// <summary>
        /// Color.linear converts the RGB channels from gamma to linear space and keeps alpha, so
        /// cue colors are stored in linear space.
        /// </summary>
        private static float4 ToLinearFloat4(Color color)
        {
            Color linear = color.linear;
            return new float4(linear.r, linear.g, linear.b, linear.a);
        }
    }
}
