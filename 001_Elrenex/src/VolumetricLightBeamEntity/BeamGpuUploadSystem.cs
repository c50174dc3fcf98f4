/*
 * Keeps a CPU-side mirror of per-beam GPU instance records, one slot per beam entity, and copies
 * the slots that changed into a GPU buffer once per frame. OnUpdate runs three steps in a fixed
 * order: it gives new beam entities a slot (adding BeamGpuUploadIndex and setting every upload
 * dirty bit), it reclaims slots from entities that kept an index after losing BeamTag, and then it
 * uploads. The upload runs a Burst job that builds one record per entity, copies the records that
 * need it into the mirror, and clears the upload dirty bits. It then writes either the whole
 * mirror or only the contiguous runs of dirty slots to the GPU buffer. Active and visible beam
 * counts carry over between frames and are published with the buffers through
 * BeamGpuUploadRuntime, alongside per-frame perf counters.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Profiling;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// ECS 光束 GPU 上传系统。
    /// 在 PresentationSystemGroup 中运行，管理 CPU 镜像与 GPU 计算缓冲区的同步。
    /// </summary>
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    [UpdateAfter(typeof(BeamGpuPayloadSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.Default | WorldSystemFilterFlags.Editor)]
    public partial class BeamGpuUploadSystem : SystemBase
    {
        /// <summary>
        /// If the dirty slots reach this percentage of all mirror slots, the whole mirror is
        /// uploaded in one call. For example, 80 dirty out of 100 gives 8000 &gt;= 8000, so the
        /// upload is full.
        /// </summary>
        private const int FullUploadDirtyRatioPercent = 80;
        /// <summary>
        /// More separate contiguous dirty runs than this also switch to a full upload, which avoids
        /// many small SetData calls.
        /// </summary>
        private const int MaxPartialUploadRanges = 32;
        /// <summary>
        /// These bits mean a beam's GPU record must be rebuilt. AssignSlotsForNewEntities sets the
        /// same set, and ClearUploadDirtyFlagsJob clears only these bits, so any other
        /// BeamDirtyFlags bits survive an upload.
        /// </summary>
        private const BeamDirtyFlags UploadDirtyMask =
            BeamDirtyFlags.Transform |
            BeamDirtyFlags.Intensity |
            BeamDirtyFlags.Color |
            BeamDirtyFlags.Cone |
            BeamDirtyFlags.Attenuation |
            BeamDirtyFlags.Noise |
            BeamDirtyFlags.MaterialVariant |
            BeamDirtyFlags.Visibility |
            BeamDirtyFlags.Sorting |
            BeamDirtyFlags.GpuPayload;

        /// <summary>
        /// One marker per stage of OnUpdate, so each stage shows up separately in profiler
        /// captures.
        /// </summary>
        private static readonly ProfilerMarker s_OnUpdateMarker =
            new ProfilerMarker("VLBE.GpuUpload.OnUpdate");
        private static readonly ProfilerMarker s_AssignSlotsMarker =
            new ProfilerMarker("VLBE.GpuUpload.AssignSlots");
        private static readonly ProfilerMarker s_ReclaimSlotsMarker =
            new ProfilerMarker("VLBE.GpuUpload.ReclaimSlots");
        private static readonly ProfilerMarker s_UploadDirtyMarker =
            new ProfilerMarker("VLBE.GpuUpload.UploadDirtyData");
        private static readonly ProfilerMarker s_ClearDirtyMarker =
            new ProfilerMarker("VLBE.GpuUpload.ClearDirtyFlags");
        private static readonly ProfilerMarker s_SyncNativeMarker =
            new ProfilerMarker("VLBE.GpuUpload.SyncNativeMirror");

        /// <summary>
        /// Owns the GPU buffers. It is disposed in OnDestroy and republished through
        /// BeamGpuUploadRuntime on every update path.
        /// </summary>
        private readonly BeamGpuBuffers m_Buffers = new BeamGpuBuffers();
        /// <summary>
        /// Indexed by slot. Each entry holds the last record built for that slot, and freed slots
        /// are reset to default. Its Count is the slot count that drives buffer capacity and
        /// full-upload size.
        /// </summary>
        private readonly List<BeamInstanceDataGpu> m_CpuMirror = new List<BeamInstanceDataGpu>(1024);
        /// <summary>
        /// Runs parallel to m_CpuMirror. An entry becomes 1 once a record has been stored for the
        /// slot and stays 0 for free slots and for slots allocated but not yet filled. The job
        /// reads a copy of it to force a first upload.
        /// </summary>
        private readonly List<byte> m_Occupied = new List<byte>(1024);
        /// <summary>
        /// Freed slot indices, reused last-in first-out by AllocateSlot.
        /// </summary>
        private readonly List<int> m_FreeSlots = new List<int>(256);
        /// <summary>
        /// Slots to upload this frame. The list is cleared at the start of each upload scan and may
        /// hold repeats until it is sorted and compacted.
        /// </summary>
        private readonly List<int> m_DirtySlots = new List<int>(1024);
        /// <summary>
        /// Slots freed since the last upload. Their zeroed mirror entries must still be written to
        /// the GPU, so UploadDirtyData appends them to the dirty list and then empties this list.
        /// </summary>
        private readonly List<int> m_ReclaimedSlots = new List<int>(128);

        /// <summary>
        /// Contiguous source for ComputeBuffer SetData. It grows in powers of two, is persistent,
        /// and is disposed in OnDestroy.
        /// </summary>
        private NativeArray<BeamInstanceDataGpu> m_CpuMirrorNative;

        /// <summary>
        /// Matches beams that have all the components needed to build a record but no slot yet.
        /// </summary>
        private EntityQuery m_NewEntityQuery;
        /// <summary>
        /// Matches entities that still carry a slot index after BeamTag is gone.
        /// </summary>
        private EntityQuery m_CleanupEntityQuery;
        /// <summary>
        /// Matches every slotted beam; used for full scans.
        /// </summary>
        private EntityQuery m_UploadQuery;
        /// <summary>
        /// Same components as m_UploadQuery but with a change filter on BeamDirtyState; used for
        /// incremental scans.
        /// </summary>
        private EntityQuery m_ChangedUploadQuery;

        /// <summary>
        /// Stays false until the first pass through UploadDirtyData that gets past the idle
        /// early-out, which forces the first scan to be a full one.
        /// </summary>
        private bool m_HasUploadedOnce;
        /// <summary>
        /// Running totals that incremental scans adjust and idle frames republish unchanged.
        /// </summary>
        private int m_LastActiveCount;
        private int m_LastVisibleCount;

        [Preserve]
        protected override void OnCreate()
        {
            m_NewEntityQuery = GetEntityQuery(
                new EntityQueryDesc
                {
                    All = new[]
                    {
                        ComponentType.ReadOnly<BeamTag>(),
                        ComponentType.ReadOnly<LocalToWorld>(),
                        ComponentType.ReadOnly<BeamGpuPayload>(),
                        ComponentType.ReadOnly<BeamRuntimeState>(),
                        ComponentType.ReadOnly<BeamDirtyState>()
                    },
                    None = new[]
                    {
                        ComponentType.ReadOnly<BeamGpuUploadIndex>()
                    }
                });

            m_CleanupEntityQuery = GetEntityQuery(
                new EntityQueryDesc
                {
                    All = new[]
                    {
                        ComponentType.ReadOnly<BeamGpuUploadIndex>()
                    },
                    None = new[]
                    {
                        ComponentType.ReadOnly<BeamTag>()
                    }
                });

            m_UploadQuery = GetEntityQuery(
                new EntityQueryDesc
                {
                    All = new[]
                    {
                        ComponentType.ReadOnly<BeamTag>(),
                        ComponentType.ReadOnly<LocalToWorld>(),
                        ComponentType.ReadOnly<BeamGpuPayload>(),
                        ComponentType.ReadOnly<BeamRuntimeState>(),
                        ComponentType.ReadOnly<BeamDirtyState>(),
                        ComponentType.ReadOnly<BeamGpuUploadIndex>()
                    }
                });

            m_ChangedUploadQuery = GetEntityQuery(
                new EntityQueryDesc
                {
                    All = new[]
                    {
                        ComponentType.ReadOnly<BeamTag>(),
                        ComponentType.ReadOnly<LocalToWorld>(),
                        ComponentType.ReadOnly<BeamGpuPayload>(),
                        ComponentType.ReadOnly<BeamRuntimeState>(),
                        ComponentType.ReadOnly<BeamDirtyState>(),
                        ComponentType.ReadOnly<BeamGpuUploadIndex>()
                    }
                });
            // The change filter works per chunk: a chunk passes if BeamDirtyState in it was opened
            // for writing since this system last ran. Clean entities in a passing chunk are still
            // visited, which is why the job checks each entity's flags.
            m_ChangedUploadQuery.SetChangedVersionFilter(
                ComponentType.ReadOnly<BeamDirtyState>());
        }

        [Preserve]
        protected override void OnDestroy()
        {
            // Disposes the buffers first, then clears the shared runtime they were published to.
            m_Buffers.Dispose();
            BeamGpuUploadRuntime.Clear();
            if (m_CpuMirrorNative.IsCreated)
            {
                m_CpuMirrorNative.Dispose();
            }
        }

        [Preserve]
        protected override void OnUpdate()
        {
            // Starts the perf frame before any early return, so every path reports into the
            // current frame's counters.
            BeamPerfInstrumentationRuntime.BeginFrame(UnityEngine.Time.frameCount);
            using var _ = s_OnUpdateMarker.Auto();
            // This diagnostic switch skips slot assignment, slot reclaiming and uploading. It
            // republishes the last buffers and counts and reports zero upload work.
            if (BeamRuntimeDiagnosticsToggles.DisableVlbeUpload)
            {
                BeamGpuUploadRuntime.Set(m_Buffers, m_LastActiveCount, m_LastVisibleCount, m_CpuMirror.Count);
                BeamPerfInstrumentationRuntime.ReportBeamStateCounts(
                    m_LastActiveCount,
                    m_LastVisibleCount,
                    dirtyAny: 0,
                    dirtyTransform: 0,
                    dirtyPhotometry: 0,
                    dirtyConeShape: 0,
                    dirtyAttenuationNoise: 0,
                    dirtyGpuPayload: 0);
                BeamPerfInstrumentationRuntime.ReportGpuUpload(
                    0,
                    0,
                    0L,
                    fullUploadCount: 0,
                    partialUploadCount: 0,
                    bufferRecreateCount: 0,
                    reasonFullUpload: BeamGpuFullUploadReason.None);
                return;
            }

            // When legacy mesh rendering is off, it publishes zero counts and returns before slots
            // are assigned, so the mirror and slots stay as they were.
            if (!BeamAccumulationDebugRuntime.UsesLegacyMeshRendering())
            {
                BeamGpuUploadRuntime.Set(m_Buffers, 0, 0, 0);
                BeamPerfInstrumentationRuntime.ReportBeamStateCounts(
                    0, 0,
                    dirtyAny: 0,
                    dirtyTransform: 0,
                    dirtyPhotometry: 0,
                    dirtyConeShape: 0,
                    dirtyAttenuationNoise: 0,
                    dirtyGpuPayload: 0);
                BeamPerfInstrumentationRuntime.ReportGpuUpload(0, 0, 0L);
                return;
            }

            // forceScan becomes true whenever a slot was added or freed this frame. It matters
            // because incremental scans never change the active count, so only a full scan can
            // recount it. It also stops the idle early-out from skipping freshly reclaimed slots.
            bool forceScan;
            using (s_AssignSlotsMarker.Auto())
            {
                forceScan = AssignSlotsForNewEntities();
            }

            using (s_ReclaimSlotsMarker.Auto())
            {
                forceScan |= ReclaimSlotsFromDestroyedEntities();
            }

            using (s_UploadDirtyMarker.Auto())
            {
                UploadDirtyData(forceScan);
            }
        }

        /// <summary>
        /// Gives each new beam a slot, tags the beam with that index, and marks it fully dirty so
        /// its first scan builds and uploads a record. It returns true when any entity was handled.
        /// AddComponentData is a structural change, so the loop iterates a temporary entity array
        /// copied beforehand.
        /// </summary>
        private bool AssignSlotsForNewEntities()
        {
            if (m_NewEntityQuery.IsEmptyIgnoreFilter)
            {
                return false;
            }

            using var entities = m_NewEntityQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < entities.Length; i++)
            {
                Entity e = entities[i];
                // The slot comes from the free list if one is available; otherwise a new entry is
                // appended to both lists.
                int slot = AllocateSlot();

                EntityManager.AddComponentData(e, new BeamGpuUploadIndex { value = slot });

                // 新实体首帧强制触发数据同步。
                if (EntityManager.HasComponent<BeamDirtyState>(e))
                {
                    var dirty = EntityManager.GetComponentData<BeamDirtyState>(e);
                    // These are the same bits as UploadDirtyMask. Writing the component also bumps
                    // the chunk's change version.
                    dirty.flags |= BeamDirtyFlags.Transform | BeamDirtyFlags.Intensity | BeamDirtyFlags.Color |
                                   BeamDirtyFlags.Cone | BeamDirtyFlags.Attenuation | BeamDirtyFlags.Noise |
                                   BeamDirtyFlags.MaterialVariant | BeamDirtyFlags.Visibility | BeamDirtyFlags.Sorting |
                                   BeamDirtyFlags.GpuPayload;
                    EntityManager.SetComponentData(e, dirty);
                }
            }

            return entities.Length > 0;
        }

        /// <summary>
        /// For each entity that lost BeamTag but kept a slot, it frees the slot, queues it for a
        /// zeroed upload, and removes the index component so the entity no longer matches the
        /// cleanup query. It returns true if any entity was processed.
        /// </summary>
        private bool ReclaimSlotsFromDestroyedEntities()
        {
            if (m_CleanupEntityQuery.IsEmptyIgnoreFilter)
            {
                return false;
            }

            using var entities = m_CleanupEntityQuery.ToEntityArray(Allocator.Temp);
            bool anyReclaimed = false;
            for (int i = 0; i < entities.Length; i++)
            {
                Entity e = entities[i];
                if (!EntityManager.HasComponent<BeamGpuUploadIndex>(e))
                {
                    continue;
                }

                BeamGpuUploadIndex idx = EntityManager.GetComponentData<BeamGpuUploadIndex>(e);
                // FreeSlot acts only on slots marked occupied. It resets the mirror entry and
                // returns the slot to the free list.
                FreeSlot(idx.value);
                // A negative index is treated as "no slot" by the job, so it is never queued.
                if (idx.value >= 0)
                {
                    m_ReclaimedSlots.Add(idx.value);
                }
                EntityManager.RemoveComponent<BeamGpuUploadIndex>(e);
                anyReclaimed = true;
            }

            return anyReclaimed;
        }

        /// <summary>
        /// Chooses between an idle frame, a full scan and an incremental scan, applies the job's
        /// records to the mirror, and then uploads either everything or only the dirty runs. It
        /// finishes by publishing the buffers and counts.
        /// </summary>
        private void UploadDirtyData(bool forceScan)
        {
            // The idle path requires that the first upload has happened, no slot was added or
            // freed, and no chunk's BeamDirtyState changed. On this path nothing is scanned or
            // uploaded; the buffers are only checked for capacity and republished with the
            // previous counts.
            if (m_HasUploadedOnce && !forceScan && m_ChangedUploadQuery.CalculateEntityCount() == 0)
            {
                // A recreation here is reported in the counters, but no data is uploaded on this
                // path.
                bool idleBuffersRecreated = EnsureGpuBuffers();
                BeamGpuUploadRuntime.Set(m_Buffers, m_LastActiveCount, m_LastVisibleCount, m_CpuMirror.Count);
                BeamPerfInstrumentationRuntime.ReportBeamStateCounts(
                    m_LastActiveCount,
                    m_LastVisibleCount,
                    dirtyAny: 0,
                    dirtyTransform: 0,
                    dirtyPhotometry: 0,
                    dirtyConeShape: 0,
                    dirtyAttenuationNoise: 0,
                    dirtyGpuPayload: 0);
                BeamPerfInstrumentationRuntime.ReportGpuUpload(
                    dirtySlots: 0,
                    rangeCount: 0,
                    uploadBytes: 0L,
                    fullUploadCount: 0,
                    partialUploadCount: 0,
                    bufferRecreateCount: idleBuffersRecreated ? 1 : 0,
                    reasonFullUpload: BeamGpuFullUploadReason.None);
                return;
            }

            // A scan is full when slots were added or freed or nothing has been uploaded yet;
            // otherwise only chunks whose dirty state changed are scanned.
            bool isFullScan = forceScan || !m_HasUploadedOnce;
            EntityQuery queryToScan = isFullScan ? m_UploadQuery : m_ChangedUploadQuery;

            // 每次都擦除 dirty 列表
            m_DirtySlots.Clear();

            // 如果是全量扫描，我们在扫描前把活跃和可见数量重置为 0 重新累计。
            // 如果是增量扫描，则保留上次数量，只在状态发生变化的 Entity 上做调整。
            int activeCount = isFullScan ? 0 : m_LastActiveCount;
            // Incremental scans only move visibleCount up or down; activeCount keeps last frame's
            // value until the next full scan.
            int visibleCount = isFullScan ? 0 : m_LastVisibleCount;
            // With the change filter, this counts only entities in changed chunks, which matches
            // the EntityIndexInQuery range the job writes into.
            int recordsCount = queryToScan.CalculateEntityCount();
            int dirtyCount = 0;
            int transformCount = 0;
            int colorIntensityCount = 0;
            int coneCount = 0;
            int attenuationNoiseCount = 0;
            int gpuPayloadCount = 0;

            if (recordsCount > 0)
            {
                // Uninitialised memory works here because Execute writes records[entityIndex] on
                // every path, including inactive slots.
                using var records = new NativeArray<GpuUploadRecord>(recordsCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                // This snapshot of occupancy is taken before this frame's records are applied, so
                // the job sees which slots already held data.
                using var occupiedSlots = new NativeArray<byte>(m_Occupied.Count, Allocator.TempJob);
                for (int occupiedIndex = 0; occupiedIndex < m_Occupied.Count; occupiedIndex++)
                {
                    occupiedSlots[occupiedIndex] = m_Occupied[occupiedIndex];
                }

                var buildRecordsJob = new BuildUploadRecordsJob
                {
                    uploadDirtyMask = UploadDirtyMask,
                    occupiedSlots = occupiedSlots,
                    animLookup = GetComponentLookup<BeamGpuAnimationData>(true),
                    effectVisibilityLookup = GetComponentLookup<BeamEffectVisibilityState>(true),
                    records = records
                };
                // The job is completed right away because the main thread reads every record in
                // the loop below.
                Dependency = buildRecordsJob.ScheduleParallel(queryToScan, Dependency);
                Dependency.Complete();

                for (int i = 0; i < records.Length; i++)
                {
                    GpuUploadRecord record = records[i];
                    // A record with a negative slot is inactive: it counts toward nothing and
                    // uploads nothing.
                    if (record.active == 0)
                    {
                        continue;
                    }

                    if (isFullScan)
                    {
                        activeCount++;
                        if (record.visible != 0)
                        {
                            visibleCount++;
                        }
                    }
                    else
                    {
                        // Previous visibility is read from renderMeta.x of the stored record,
                        // which BuildInstanceData sets to 1 or 0. For example, if the stored
                        // record says 1 and the beam is now hidden, visibleCount drops by one. A
                        // slot not yet occupied counts as previously invisible.
                        if (record.slot >= 0 && record.slot < m_CpuMirror.Count)
                        {
                            bool wasVisible = m_Occupied[record.slot] != 0 && m_CpuMirror[record.slot].renderMeta.x > 0.5f;
                            bool isNowVisible = record.visible != 0;
                            if (wasVisible != isNowVisible)
                            {
                                visibleCount += isNowVisible ? 1 : -1;
                            }
                        }
                    }

                    // flagsBefore holds the flags as they were before the clear job runs. The
                    // counters group Intensity with Color and Attenuation with Noise.
                    BeamDirtyFlags flagsBefore = record.flagsBefore;
                    if ((flagsBefore & UploadDirtyMask) != 0)
                    {
                        dirtyCount++;
                        if ((flagsBefore & BeamDirtyFlags.Transform) != 0)
                        {
                            transformCount++;
                        }

                        if ((flagsBefore & (BeamDirtyFlags.Intensity | BeamDirtyFlags.Color)) != 0)
                        {
                            colorIntensityCount++;
                        }

                        if ((flagsBefore & BeamDirtyFlags.Cone) != 0)
                        {
                            coneCount++;
                        }

                        if ((flagsBefore & (BeamDirtyFlags.Attenuation | BeamDirtyFlags.Noise)) != 0)
                        {
                            attenuationNoiseCount++;
                        }

                        if ((flagsBefore & BeamDirtyFlags.GpuPayload) != 0)
                        {
                            gpuPayloadCount++;
                        }
                    }

                    // EnsureSlotCapacity grows both lists if a slot lies past the mirror's end.
                    // The record is then stored, the slot is marked occupied, and the slot is
                    // queued for upload.
                    if (record.needsUpload != 0 && record.slot >= 0)
                    {
                        EnsureSlotCapacity(record.slot + 1);
                        m_CpuMirror[record.slot] = record.data;
                        m_Occupied[record.slot] = 1;
                        m_DirtySlots.Add(record.slot);
                    }
                }

                // 清除 UploadDirty 标记（仅对处理过的实体执行 dirty 清除）
                if (m_DirtySlots.Count > 0 && !queryToScan.IsEmptyIgnoreFilter)
                {
                    // Dirty bits are cleared only when this scan queued at least one slot. The
                    // clear job runs over the same query, including its change filter.
                    using (s_ClearDirtyMarker.Auto())
                    {
                        var clearDirtyJob = new ClearUploadDirtyFlagsJob
                        {
                            uploadDirtyMask = UploadDirtyMask
                        };
                        Dependency = clearDirtyJob.ScheduleParallel(queryToScan, Dependency);
                        Dependency.Complete();
                    }
                }
            }

            // 处理回收的槽位（增量模式下要考虑释放掉的槽位置）
            if (m_ReclaimedSlots.Count > 0)
            {
                // Reclaimed slots already hold default data in the mirror; queuing them overwrites
                // the GPU copy. Entries that are negative or beyond the mirror are dropped.
                for (int i = 0; i < m_ReclaimedSlots.Count; i++)
                {
                    int slot = m_ReclaimedSlots[i];
                    if (slot < 0 || slot >= m_CpuMirror.Count)
                    {
                        continue;
                    }

                    m_DirtySlots.Add(slot);
                }

                m_ReclaimedSlots.Clear();
            }

            // Capacity is checked after the mirror may have grown, so the buffer covers every
            // slot.
            bool buffersRecreated = EnsureGpuBuffers();
            int buffersRecreatedFlag = buffersRecreated ? 1 : 0;
            // A newly created buffer with nothing queued gets every occupied slot queued. If
            // something was already queued, ResolveFullUploadReason returns BufferRecreated and
            // the whole mirror is uploaded anyway.
            if (buffersRecreated && m_DirtySlots.Count == 0)
            {
                for (int i = 0; i < m_Occupied.Count; i++)
                {
                    if (m_Occupied[i] != 0)
                    {
                        m_DirtySlots.Add(i);
                    }
                }
            }

            if (m_DirtySlots.Count > 0)
            {
                long totalUploadedBytes = 0L;
                int uploadBatchCount = 0;
                // Sorting followed by compaction leaves each slot once, in ascending order, which
                // both the ratio check and the range walk depend on.
                m_DirtySlots.Sort();
                CompactSortedDirtySlots();
                int candidateDirtyCount = m_DirtySlots.Count;
                int totalCount = m_CpuMirror.Count;
                // For example, slots {2,3,4,9,10} form 2 ranges.
                int dirtyRangeCount = CountContiguousDirtyRanges();
                BeamGpuFullUploadReason fullUploadReason =
                    ResolveFullUploadReason(buffersRecreated, candidateDirtyCount, totalCount, dirtyRangeCount);
                bool shouldFullUpload = fullUploadReason != BeamGpuFullUploadReason.None;

                using (s_SyncNativeMarker.Auto())
                {
                    // The whole mirror is copied into the native array before both full and
                    // partial uploads, so every SetData call reads current data.
                    SyncNativeMirror();
                }

                if (shouldFullUpload)
                {
                    // 全量上传时做 buffer 轮换，减少 in-flight readback 的写后读风险。
                    m_Buffers.RotateInstanceDataUploadBuffer();
                    m_Buffers.instanceDataBuffer.SetData(m_CpuMirrorNative, 0, 0, totalCount);
                    m_HasUploadedOnce = true;
                    m_LastActiveCount = activeCount;
                    m_LastVisibleCount = visibleCount;
                    BeamGpuUploadRuntime.Set(m_Buffers, activeCount, visibleCount, m_CpuMirror.Count);
                    // A full upload counts as one batch, and its size is all slots times the
                    // record stride.
                    uploadBatchCount = totalCount > 0 ? 1 : 0;
                    totalUploadedBytes = (long)totalCount * BeamInstanceDataGpu.StrideInBytes;
                    BeamPerfInstrumentationRuntime.ReportBeamStateCounts(
                        activeCount,
                        visibleCount,
                        dirtyCount,
                        transformCount,
                        colorIntensityCount,
                        coneCount,
                        attenuationNoiseCount,
                        gpuPayloadCount);
                    BeamPerfInstrumentationRuntime.ReportGpuUpload(
                        candidateDirtyCount,
                        uploadBatchCount,
                        totalUploadedBytes,
                        fullUploadCount: 1,
                        partialUploadCount: 0,
                        bufferRecreateCount: buffersRecreatedFlag,
                        reasonFullUpload: fullUploadReason);
                    // Returns here because the counts and runtime have just been published for the
                    // full-upload case.
                    return;
                }

                // Walks the sorted slots and sends one SetData call for each run of consecutive
                // slots. For {2,3,4,9,10}, it uploads (start 2, count 3) inside the loop and then
                // (start 9, count 2) as the tail.
                int rangeStart = m_DirtySlots[0];
                int rangeEnd = rangeStart;
                for (int i = 1; i < m_DirtySlots.Count; i++)
                {
                    int slot = m_DirtySlots[i];
                    if (slot == rangeEnd + 1)
                    {
                        rangeEnd = slot;
                        continue;
                    }

                    int count = rangeEnd - rangeStart + 1;
                    UploadRangeNative(rangeStart, count);
                    uploadBatchCount++;
                    totalUploadedBytes += (long)count * BeamInstanceDataGpu.StrideInBytes;
                    rangeStart = slot;
                    rangeEnd = slot;
                }

                // The list is non-empty here, so the last open run is always uploaded.
                int tailCount = rangeEnd - rangeStart + 1;
                UploadRangeNative(rangeStart, tailCount);
                uploadBatchCount++;
                totalUploadedBytes += (long)tailCount * BeamInstanceDataGpu.StrideInBytes;
                BeamPerfInstrumentationRuntime.ReportBeamStateCounts(
                    activeCount,
                    visibleCount,
                    dirtyCount,
                    transformCount,
                    colorIntensityCount,
                    coneCount,
                    attenuationNoiseCount,
                    gpuPayloadCount);
                BeamPerfInstrumentationRuntime.ReportGpuUpload(
                    candidateDirtyCount,
                    uploadBatchCount,
                    totalUploadedBytes,
                    fullUploadCount: 0,
                    partialUploadCount: uploadBatchCount,
                    bufferRecreateCount: buffersRecreatedFlag,
                    reasonFullUpload: BeamGpuFullUploadReason.None);
            }
            else
            {
                // Nothing was queued, but the scan's counts are still reported.
                BeamPerfInstrumentationRuntime.ReportBeamStateCounts(
                    activeCount,
                    visibleCount,
                    dirtyCount,
                    transformCount,
                    colorIntensityCount,
                    coneCount,
                    attenuationNoiseCount,
                    gpuPayloadCount);
                BeamPerfInstrumentationRuntime.ReportGpuUpload(
                    dirtySlots: 0,
                    rangeCount: 0,
                    uploadBytes: 0L,
                    fullUploadCount: 0,
                    partialUploadCount: 0,
                    bufferRecreateCount: buffersRecreatedFlag,
                    reasonFullUpload: BeamGpuFullUploadReason.None);
            }

            // Reached by the partial-upload and nothing-to-upload paths, which store the counts
            // for the next incremental scan.
            m_HasUploadedOnce = true;
            m_LastActiveCount = activeCount;
            m_LastVisibleCount = visibleCount;
            BeamGpuUploadRuntime.Set(m_Buffers, activeCount, visibleCount, m_CpuMirror.Count);
        }

        /// <summary>
        /// Packs the transform, the payload and any animation data into one GPU record, together
        /// with a bounding sphere and a visibility flag. The sphere is centred halfway along the
        /// forward axis, and its radius is sqrt(halfHeight² + maxRadius²) times the largest axis
        /// scale, never below 1. For example, distance 10, cone radius 2 and scale 1 give a centre
        /// 5 units forward and a radius of about 5.39.
        /// </summary>
        private static BeamInstanceDataGpu BuildInstanceData(
            in float4x4 ltw,
            in BeamGpuPayload payload,
            in BeamRuntimeState runtime,
            in BeamGpuAnimationData anim,
            byte hasAnim,
            bool visible)
        {
            // The translation is read from the fourth column of the matrix.
            float3 worldPos = new float3(ltw.c3.x, ltw.c3.y, ltw.c3.z);
            float3 basePos = worldPos;
            if (hasAnim != 0)
            {
                float3 animBase = anim.basePosition;
                // The animation base is used only if it is away from the origin (squared length
                // above 1e-6); a zero base falls back to the current world position.
                basePos = math.lengthsq(animBase) > 1e-6f ? animBase : worldPos;
            }

            float3 axisX = new float3(ltw.c0.x, ltw.c0.y, ltw.c0.z);
            float3 axisY = new float3(ltw.c1.x, ltw.c1.y, ltw.c1.z);
            float3 axisZ = new float3(ltw.c2.x, ltw.c2.y, ltw.c2.z);
            // The largest column length is the largest axis scale, which keeps the bounds
            // conservative under non-uniform scale.
            float maxScale = math.max(math.length(axisX), math.max(math.length(axisY), math.length(axisZ)));
            // A degenerate Z axis falls back to world forward (0,0,1) instead of producing NaNs.
            float3 forwardWs = math.normalizesafe(axisZ, new float3(0f, 0f, 1f));

            // The floors keep the bounds finite and non-zero when distance or radius is zero or
            // negative.
            float geometryDistance = math.max(0.001f, runtime.maxGeometryDistance);
            float maxRadius = math.max(0.0001f, math.max(runtime.coneRadiusEnd, payload.coneData0.z));
            float halfHeight = geometryDistance * 0.5f;
            float radialExtent = math.sqrt(halfHeight * halfHeight + maxRadius * maxRadius);
            float radius = math.max(1.0f, radialExtent * math.max(0.01f, maxScale));
            float3 center = worldPos + forwardWs * (halfHeight * math.max(0.01f, maxScale));

            // localToWorld and baseLocalToWorld start out as the same matrix, and so do both
            // colour fields. All gpuAnim fields are zero when there is no animation component.
            // renderMeta.x stores visibility as 1 or 0, which the incremental scan reads back.
            return new BeamInstanceDataGpu
            {
                localToWorld = ltw,
                baseLocalToWorld = ltw,
                colorAndIntensity = payload.colorAndIntensity,
                resolvedColorAndIntensity = payload.colorAndIntensity,
                gradientColor0 = payload.gradientColor0,
                gradientColor1 = payload.gradientColor1,
                gradientColor2 = payload.gradientColor2,
                gradientColor3 = payload.gradientColor3,
                coneData0 = payload.coneData0,
                coneData1 = payload.coneData1,
                attenuationAndNoise = payload.attenuationAndNoise,
                noiseVelocityAndScale = payload.noiseVelocityAndScale,
                modeAndFlags = payload.modeAndFlags,
                misc = payload.misc,
                tiltAndCap = payload.tiltAndCap,
                skewingForwardWs = payload.skewingForwardWs,
                clippingPlaneWs = payload.clippingPlaneWs,
                occlusionPlaneWs = payload.occlusionPlaneWs,
                occlusionData = payload.occlusionData,
                cookieShadow = payload.cookieShadow,
                stageLightColorAAndStartTime = payload.stageLightColorAAndStartTime,
                stageLightColorBAndDuration = payload.stageLightColorBAndDuration,
                stageLightColorEffectParams = payload.stageLightColorEffectParams,
                stageLightIntensityEffectParams0 = payload.stageLightIntensityEffectParams0,
                stageLightIntensityEffectParams1 = payload.stageLightIntensityEffectParams1,
                stageLightLightIntensityEffectParams0 = payload.stageLightLightIntensityEffectParams0,
                stageLightLightIntensityEffectParams1 = payload.stageLightLightIntensityEffectParams1,
                stageLightMotionEffectParams0 = payload.stageLightMotionEffectParams0,
                stageLightMotionEffectParams1 = payload.stageLightMotionEffectParams1,
                stageLightMotionEffectParams2 = payload.stageLightMotionEffectParams2,
                stageLightPatternEffectParams0 = payload.stageLightPatternEffectParams0,
                stageLightPatternEffectParams1 = payload.stageLightPatternEffectParams1,
                stageLightPatternEffectParams2 = payload.stageLightPatternEffectParams2,
                stageLightShapeEffectParams0 = payload.stageLightShapeEffectParams0,
                stageLightShapeEffectParams1 = payload.stageLightShapeEffectParams1,
                stageLightShapeEffectParams2 = payload.stageLightShapeEffectParams2,
                gpuAnim0 = hasAnim != 0 ? new float4(anim.rotSpeedDeg, anim.maxPitchOffsetDeg, anim.scaleYMin, anim.scaleYMax) : float4.zero,
                gpuAnim1 = hasAnim != 0 ? new float4(anim.phase, anim.colorSpeed, anim.pulseSpeed, anim.baseHue) : float4.zero,
                gpuAnim2 = hasAnim != 0 ? new float4(anim.spotMin, anim.spotMax, anim.falloffMin, anim.falloffMax) : float4.zero,
                gpuAnim3 = hasAnim != 0 ? new float4(anim.intensityMin, anim.intensityMax, anim.minVisualYScale, anim.enabled) : float4.zero,
                gpuAnimBasePos = hasAnim != 0 ? new float4(basePos, 1f) : float4.zero,
                boundsSphere = new float4(center, radius),
                renderMeta = new float4(visible ? 1f : 0f, 0f, 0f, 0f)
            };
        }

        /// <summary>
        /// Copies every mirror entry into the persistent native array. The array is reallocated
        /// when missing or too short, so contents are never preserved across growth; the full copy
        /// that follows refills it. An empty mirror returns without allocating.
        /// </summary>
        private void SyncNativeMirror()
        {
            int count = m_CpuMirror.Count;
            if (count == 0)
            {
                return;
            }

            if (!m_CpuMirrorNative.IsCreated || m_CpuMirrorNative.Length < count)
            {
                if (m_CpuMirrorNative.IsCreated)
                {
                    m_CpuMirrorNative.Dispose();
                }

                // The size is the next power of two at or above max(256, count); for example,
                // count 300 gives 512 and count 100 gives 256.
                int capacity = math.max(256, count);
                int pow2 = 256;
                while (pow2 < capacity)
                {
                    pow2 <<= 1;
                }
                // ClearMemory leaves the entries beyond count zeroed.
                m_CpuMirrorNative = new NativeArray<BeamInstanceDataGpu>(pow2, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            }

            for (int i = 0; i < count; i++)
            {
                m_CpuMirrorNative[i] = m_CpuMirror[i];
            }
        }

        /// <summary>
        /// Source and destination use the same offset, so native element i goes to buffer element
        /// i. A zero count or a missing native array is skipped.
        /// </summary>
        private void UploadRangeNative(int start, int count)
        {
            if (count <= 0 || !m_CpuMirrorNative.IsCreated)
            {
                return;
            }

            m_Buffers.instanceDataBuffer.SetData(m_CpuMirrorNative, start, start, count);
        }

        /// <summary>
        /// An in-place unique on the sorted list that keeps the first of each run of equal values
        /// and trims the tail. For example, {1,1,2,5,5} becomes {1,2,5}.
        /// </summary>
        private void CompactSortedDirtySlots()
        {
            if (m_DirtySlots.Count <= 1)
            {
                return;
            }

            int writeIndex = 1;
            int previous = m_DirtySlots[0];
            for (int readIndex = 1; readIndex < m_DirtySlots.Count; readIndex++)
            {
                int current = m_DirtySlots[readIndex];
                if (current == previous)
                {
                    continue;
                }

                m_DirtySlots[writeIndex++] = current;
                previous = current;
            }

            if (writeIndex < m_DirtySlots.Count)
            {
                m_DirtySlots.RemoveRange(writeIndex, m_DirtySlots.Count - writeIndex);
            }
        }

        /// <summary>
        /// Counts runs of consecutive values in the sorted, compacted list; an empty list gives 0.
        /// </summary>
        private int CountContiguousDirtyRanges()
        {
            if (m_DirtySlots.Count == 0)
            {
                return 0;
            }

            int rangeCount = 1;
            int previous = m_DirtySlots[0];
            for (int i = 1; i < m_DirtySlots.Count; i++)
            {
                int current = m_DirtySlots[i];
                if (current != previous + 1)
                {
                    rangeCount++;
                }

                previous = current;
            }

            return rangeCount;
        }

        /// <summary>
        /// Checks in order: buffer recreation first, then the dirty ratio in integer percent, then
        /// fragmentation. For example, with 100 slots, 79 dirty stays partial unless there are more
        /// than 32 ranges. A zero total skips the ratio check.
        /// </summary>
        private static BeamGpuFullUploadReason ResolveFullUploadReason(
            bool buffersRecreated,
            int dirtyCount,
            int totalCount,
            int dirtyRangeCount)
        {
            if (buffersRecreated)
            {
                return BeamGpuFullUploadReason.BufferRecreated;
            }

            if (totalCount > 0 && dirtyCount * 100 >= totalCount * FullUploadDirtyRatioPercent)
            {
                return BeamGpuFullUploadReason.DirtyRatioExceeded;
            }

            if (dirtyRangeCount > MaxPartialUploadRanges)
            {
                return BeamGpuFullUploadReason.FragmentedPartialRanges;
            }

            return BeamGpuFullUploadReason.None;
        }

        private bool EnsureGpuBuffers()
        {
            // Asks for at least one element so a buffer exists even with no beams. The result
            // reports whether the buffers were recreated.
            return m_Buffers.EnsureCapacity(math.max(1, m_CpuMirror.Count));
        }

        /// <summary>
        /// Reuses the most recently freed slot and resets its occupancy to 0, so the job forces
        /// that slot's first upload. Otherwise it appends a default entry to both lists and returns
        /// the new index.
        /// </summary>
        private int AllocateSlot()
        {
            if (m_FreeSlots.Count > 0)
            {
                int slot = m_FreeSlots[m_FreeSlots.Count - 1];
                m_FreeSlots.RemoveAt(m_FreeSlots.Count - 1);
                if (slot >= 0 && slot < m_Occupied.Count)
                {
                    m_Occupied[slot] = 0;
                }
                return slot;
            }

            int newSlot = m_CpuMirror.Count;
            m_CpuMirror.Add(default);
            m_Occupied.Add(0);
            return newSlot;
        }

        /// <summary>
        /// Ignores out-of-range indices. A slot is cleared and pushed onto the free list only while
        /// it is marked occupied, so freeing the same slot twice adds it only once.
        /// </summary>
        private void FreeSlot(int slot)
        {
            if (slot < 0 || slot >= m_Occupied.Count)
            {
                return;
            }

            if (m_Occupied[slot] != 0)
            {
                m_Occupied[slot] = 0;
                m_CpuMirror[slot] = default;
                m_FreeSlots.Add(slot);
            }
        }

        private void EnsureSlotCapacity(int minCount)
        {
            // Grows both lists together, keeping m_CpuMirror and m_Occupied the same length.
            while (m_CpuMirror.Count < minCount)
            {
                m_CpuMirror.Add(default);
                m_Occupied.Add(0);
            }
        }

        [BurstCompile]
        private partial struct BuildUploadRecordsJob : IJobEntity
        {
            /// <summary>
            /// The job runs in parallel and writes only its own record index. occupiedSlots is the
            /// frame-start occupancy copy: a slot past its end or marked 0 is uploaded even with no
            /// dirty bits.
            /// </summary>
            [ReadOnly] public NativeArray<byte> occupiedSlots;
            [ReadOnly] public ComponentLookup<BeamGpuAnimationData> animLookup;
            [ReadOnly] public ComponentLookup<BeamEffectVisibilityState> effectVisibilityLookup;
            /// <summary>
            /// Indexed by EntityIndexInQuery, so each Execute call writes a distinct element.
            /// </summary>
            public NativeArray<GpuUploadRecord> records;
            public BeamDirtyFlags uploadDirtyMask;

            /// <summary>
            /// Fills one record for the entity. Data is built only when the entity's slot needs
            /// uploading, which skips BuildInstanceData for clean, already-filled slots.
            /// </summary>
            private void Execute(
                Entity entity,
                [EntityIndexInQuery] int entityIndex,
                in LocalToWorld ltw,
                in BeamGpuPayload payload,
                in BeamRuntimeState runtime,
                in BeamDirtyState dirty,
                in BeamGpuUploadIndex slotIndex)
            {
                int slot = slotIndex.value;

                var record = new GpuUploadRecord
                {
                    entity = entity,
                    slot = slot,
                    active = slot >= 0 ? (byte)1 : (byte)0
                };

                // A negative slot leaves visible, needsUpload and data at their defaults.
                if (slot < 0)
                {
                    records[entityIndex] = record;
                    return;
                }

                // When BeamEffectVisibilityState is present, visibility is resolved with it;
                // otherwise it comes from the runtime state alone.
                bool visible = effectVisibilityLookup.HasComponent(entity)
                    ? BeamVisibilityUtility.ResolveFinalVisibility(in runtime, effectVisibilityLookup[entity])
                    : BeamVisibilityUtility.ResolveFinalVisibility(in runtime);
                BeamDirtyFlags flags = dirty.flags;
                bool hasUploadDirty = (flags & uploadDirtyMask) != 0;
                // Forces an upload for a slot that has never been filled, even if its dirty bits
                // were already cleared.
                bool needsSetFallback = slot >= occupiedSlots.Length || occupiedSlots[slot] == 0;
                bool needsUpload = needsSetFallback || hasUploadDirty;

                record.visible = visible ? (byte)1 : (byte)0;
                record.flagsBefore = flags;
                record.needsUpload = needsUpload ? (byte)1 : (byte)0;
                if (needsUpload)
                {
                    // Without an animation component, anim stays default and hasAnim 0 makes
                    // BuildInstanceData zero every gpuAnim field.
                    BeamGpuAnimationData anim = default;
                    byte hasAnim = 0;
                    if (animLookup.HasComponent(entity))
                    {
                        anim = animLookup[entity];
                        hasAnim = 1;
                    }

                    record.data = BuildInstanceData(
                        ltw.Value,
                        payload,
                        runtime,
                        anim,
                        hasAnim,
                        visible);
                }

                records[entityIndex] = record;
            }
        }

        [BurstCompile]
        private partial struct ClearUploadDirtyFlagsJob : IJobEntity
        {
            /// <summary>
            /// Clears only the upload bits and leaves every other flag in place.
            /// </summary>
            public BeamDirtyFlags uploadDirtyMask;

            private void Execute(ref BeamDirtyState dirty)
            {
                dirty.flags &= ~uploadDirtyMask;
            }
        }

        /// <summary>
        /// The job's output for one entity. active is 1 when the slot is non-negative, and visible,
        /// needsUpload and flagsBefore are filled only for active records. data is meaningful only
        /// when needsUpload is 1.
        /// </summary>
        private struct GpuUploadRecord
        {
            public Entity entity;
            public BeamInstanceDataGpu data;
            public BeamDirtyFlags flagsBefore;
            public int slot;
            public byte active;
            public byte visible;
            public byte needsUpload;
        }
    }
}
