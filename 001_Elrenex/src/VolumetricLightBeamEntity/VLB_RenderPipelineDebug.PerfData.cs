/*
 * A per-frame performance snapshot. It counts beams, dirty beams by category and by producer, GPU
 * upload traffic, and draw submissions by render path, plus diagnostics for the legacy and
 * indirect prototype paths. Alongside it are the render-path enum and a component holding an int
 * mesh signature.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Mixed = 3 is numerically Instanced | Indirect (1 | 2).
    /// </summary>
    public enum BeamRenderPathKind : int
    {
        None = 0,
        Instanced = 1,
        Indirect = 2,
        Mixed = 3
    }
    
    public struct BeamRuntimeMeshSignature : IComponentData
    {
        public int value;
    }

    public struct BeamPerfFrameSnapshot
    {
        /// <summary>
        /// frame tags which frame the counts belong to.
        /// </summary>
        public int frame;
        public int totalBeamCount;
        public int activeBeamCount;
        public int visibleBeamCount;
        public int dirtyBeamCount;
        /// <summary>
        /// An int percentage, not a fraction.
        /// </summary>
        public int dirtyRatioPercent;
        public int dirtyAnyCount;
        public int dirtyTransformCount;
        public int dirtyPhotometryCount;
        public int dirtyConeShapeCount;
        public int dirtyAttenuationNoiseCount;
        public int dirtyGpuPayloadCount;
        public int dirtyProducerTransformResolver;
        public int dirtyProducerColorIntensityResolver;
        public int dirtyProducerShapeResolver;
        public int dirtyProducerCueActivation;
        public int uploadDirtySlots;
        public int uploadRangeCount;
        /// <summary>
        /// A long, so byte totals above int.MaxValue (2,147,483,647) still fit.
        /// </summary>
        public long uploadBytes;
        public int fullUploadCount;
        public int partialUploadCount;
        public int bufferRecreateCount;
        public BeamGpuFullUploadReason reasonFullUpload;
        /// <summary>
        /// The total sits beside the split into instanced and indirect submissions.
        /// </summary>
        public int drawSubmissions;
        public int drawSubmissionsInstanced;
        public int drawSubmissionsIndirect;
        public int legacyDrawGroups;
        public int indirectDispatchCount;
        public int culledBeamEstimate;
        public BeamRenderPathKind renderPath;
        /// <summary>
        /// Stores one of the BeamIndirectFallbackReason values, None through
        /// MixedPrototypeRenderKey.
        /// </summary>
        public BeamIndirectFallbackReason indirectFallbackReason;
        public int renderMaterialCount;
        public int renderMeshCount;
        public int ecsBeamEntityCount;
        public int enabledBeamMeshRendererCount;
        public int duplicateVisualBeamCount;
        public int legacyCandidateCount;
        public int legacyVisibleCandidateCount;
        public int legacyRenderableCount;
        public int legacyBatchKeyCount;
        public int legacyMissingRenderRefCount;
        public int legacyMissingMeshCount;
        public int legacyMissingMaterialCount;
        /// <summary>
        /// The indirect prototype counters mirror the legacy ones: candidates, renderable, visible,
        /// and missing render reference, mesh or material. They add a count of mixed render keys.
        /// </summary>
        public int indirectPrototypeCandidateCount;
        public int indirectPrototypeRenderableCount;
        public int indirectPrototypeVisibleCount;
        public int indirectPrototypeMissingRenderRefCount;
        public int indirectPrototypeMissingMeshCount;
        public int indirectPrototypeMissingMaterialCount;
        public int indirectPrototypeMixedKeyCount;
        /// <summary>
        /// Stage counters for cue requests, dispatch requests, dispatch controllers and touched
        /// beams.
        /// </summary>
        public int stageCueRequests;
        public int stageDispatchRequests;
        public int stageDispatchControllers;
        public int stageTouchedBeams;
    }

}
