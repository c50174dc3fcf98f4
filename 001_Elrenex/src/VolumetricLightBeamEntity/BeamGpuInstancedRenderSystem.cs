/*
 * Draws batches of beam instances with GPU instancing, where each batch is a set of matrices plus
 * many parallel per-instance Vector4 lists tied to one BeamRenderKey. RenderBatches splits a batch
 * into draws of at most MaxInstancesPerDraw instances. If a batch fits in one draw, its own lists
 * go straight to DrawChunk; otherwise each slice is first copied into the reusable scratch lists.
 * DrawChunk computes conservative world bounds for the slice, fills the shared m_Block with one
 * array per property plus a time value, and submits Graphics.RenderMeshInstanced. The scratch
 * lists and m_Block are shared by every draw, so chunks must be drawn one after another on one
 * thread.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Profiling;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Instanced GPU renderer for the ECS beam path.
    ///
    /// All beams that share the same shared-mesh + material combination are grouped into a
    /// single Graphics.RenderMeshInstanced call, replacing N individual draw calls with
    /// ceil(N/1023) draws.  Per-instance properties (color, gradients, cone data, etc.)
    /// are passed as MaterialPropertyBlock arrays.
    /// </summary>
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    [UpdateAfter(typeof(BeamGpuIndirectRenderSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.Default | WorldSystemFilterFlags.Presentation, WorldSystemFilterFlags.Default)]
    public partial class BeamGpuInstancedRenderSystem : SystemBase
    {
        /// <summary>Hard Unity limit per instanced draw call.</summary>
        const int MaxInstancesPerDraw = 1023;

        /// <summary>
        /// Each DrawChunk call is wrapped in s_DrawChunkMarker, so every instanced draw appears as
        /// its own profiler sample.
        /// </summary>
        static readonly ProfilerMarker s_OnUpdateMarker = new("VLBE.InstancedRender.OnUpdate");
        static readonly ProfilerMarker s_DrawChunkMarker = new("VLBE.InstancedRender.DrawChunk");
        /// <summary>
        /// Property IDs are resolved once when the class is initialised, so later lookups use an
        /// int instead of hashing the name each time.
        /// </summary>
        static readonly int s_SrcBlendId = Shader.PropertyToID("_SrcBlend");
        static readonly int s_DstBlendId = Shader.PropertyToID("_DstBlend");
        static readonly int s_ZWriteId = Shader.PropertyToID("_ZWrite");
        const bool DebugLog = false;

        /// <summary>
        /// Holds one accumulator per BeamRenderKey; RenderBatches takes such a key and its
        /// accumulator and draws every instance that was gathered under it.
        /// </summary>
        readonly Dictionary<BeamRenderKey, BeamBatchAccumulator> m_Batches =
            new(8);

        readonly List<BeamRenderKey> m_ActiveBatchKeys = new(8);

        /// <summary>Reused for every DrawChunk call (cleared each time).</summary>
        readonly MaterialPropertyBlock m_Block = new();

        // Reusable chunk lists — cleared (not reallocated) each time a draw call
        // is flushed.  Their capacity is retained across frames, so a steady-state
        // scene causes zero managed allocations from these lists.
        readonly List<Matrix4x4> m_MatrixChunk           = new(MaxInstancesPerDraw);
        /// <summary>
        /// Every scratch list mirrors one accumulator list, and index i in each list refers to the
        /// same instance. Keeping them equal in length is what lets DrawChunk pass them as parallel
        /// shader arrays.
        /// </summary>
        readonly List<Vector4>   m_ColorChunk            = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_Gradient0Chunk        = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_Gradient1Chunk        = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_Gradient2Chunk        = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_Gradient3Chunk        = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_ConeData0Chunk        = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_ConeData1Chunk        = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_AttenuationChunk      = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_NoiseVelocityScaleChunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_ModeFlagsChunk        = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_MiscChunk             = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_TiltAndCapChunk       = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_SkewingForwardChunk   = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_ClippingPlaneChunk    = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_OcclusionPlaneChunk   = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_OcclusionDataChunk    = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_CookieShadowChunk     = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightColorAChunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightColorBChunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightColorParamsChunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightIntensity0Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightIntensity1Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightLightIntensity0Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightLightIntensity1Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightMotion0Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightMotion1Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightMotion2Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightPattern0Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightPattern1Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightPattern2Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightShape0Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightShape1Chunk = new(MaxInstancesPerDraw);
        readonly List<Vector4>   m_StageLightShape2Chunk = new(MaxInstancesPerDraw);
        int m_LastMissingRenderResourceLogFrame = -1024;
        int m_LastRenderTraceLogFrame = -1024;

        void MaybeLogMissingRenderResources(int visibleEntities, int matchedEntities, int drawCount,
            int missingRenderRefCount, int missingMeshCount, int missingMaterialCount)
        {
        }

        #region Batch flush

        /// <summary>
        /// The matrix count decides how many draws are issued. For example, 2500 instances give
        /// slices starting at 0, 1023 and 2046 with counts 1023, 1023 and 454, so three
        /// RenderMeshInstanced calls.
        /// </summary>
        void RenderBatches(in BeamRenderKey key, BeamBatchAccumulator batch)
        {
            // Every other list in the batch is read at the same indices as matrices, so each must
            // hold at least this many entries or the copies and bounds pass will index past its
            // end.
            int total = batch.matrices.Count;

            // Exactly 1023 instances still takes this branch and becomes one draw; the batch's
            // lists are handed over as they are, so their full length must be the instance count.
            if (total <= MaxInstancesPerDraw)
            {
                // Single draw — pass lists directly, no copy needed.
                DrawChunk(in key, batch.matrices, batch.colorAndIntensity, batch.gradientColor0, batch.gradientColor1, batch.gradientColor2, batch.gradientColor3,
                          batch.coneData0, batch.coneData1, batch.attenuationAndNoise, batch.noiseVelocityAndScale,
                          batch.modeAndFlags, batch.misc, batch.tiltAndCap, batch.skewingForwardWs,
                          batch.clippingPlaneWs, batch.occlusionPlaneWs, batch.occlusionData, batch.cookieShadow,
                          batch.stageLightColorAAndStartTime, batch.stageLightColorBAndDuration,
                          batch.stageLightColorEffectParams,
                          batch.stageLightIntensityEffectParams0, batch.stageLightIntensityEffectParams1,
                          batch.stageLightLightIntensityEffectParams0, batch.stageLightLightIntensityEffectParams1,
                          batch.stageLightMotionEffectParams0, batch.stageLightMotionEffectParams1, batch.stageLightMotionEffectParams2,
                          batch.stageLightPatternEffectParams0, batch.stageLightPatternEffectParams1, batch.stageLightPatternEffectParams2,
                          batch.stageLightShapeEffectParams0, batch.stageLightShapeEffectParams1, batch.stageLightShapeEffectParams2);
            }
            else
            {
                // The loop only runs for more than 1023 instances; every pass overwrites the same
                // scratch lists, so a slice's data exists in them only until the next pass.
                for (int start = 0; start < total; start += MaxInstancesPerDraw)
                {
                    // Only the last slice can be short: with 2500 instances and start 2046, the
                    // count is min(1023, 454) = 454.
                    int count = Mathf.Min(MaxInstancesPerDraw, total - start);

                    // Copy the chunk once into the reusable scratch lists.
                    FillChunk(batch.matrices, start, count, m_MatrixChunk);
                    // Every list is sliced with the same start and count, which keeps index i in
                    // each scratch list pointing to the same instance as index i in m_MatrixChunk.
                    FillChunk(batch.colorAndIntensity, start, count, m_ColorChunk);
                    FillChunk(batch.gradientColor0, start, count, m_Gradient0Chunk);
                    FillChunk(batch.gradientColor1, start, count, m_Gradient1Chunk);
                    FillChunk(batch.gradientColor2, start, count, m_Gradient2Chunk);
                    FillChunk(batch.gradientColor3, start, count, m_Gradient3Chunk);
                    FillChunk(batch.coneData0, start, count, m_ConeData0Chunk);
                    FillChunk(batch.coneData1, start, count, m_ConeData1Chunk);
                    FillChunk(batch.attenuationAndNoise, start, count, m_AttenuationChunk);
                    FillChunk(batch.noiseVelocityAndScale, start, count, m_NoiseVelocityScaleChunk);
                    FillChunk(batch.modeAndFlags, start, count, m_ModeFlagsChunk);
                    FillChunk(batch.misc, start, count, m_MiscChunk);
                    FillChunk(batch.tiltAndCap, start, count, m_TiltAndCapChunk);
                    FillChunk(batch.skewingForwardWs, start, count, m_SkewingForwardChunk);
                    FillChunk(batch.clippingPlaneWs, start, count, m_ClippingPlaneChunk);
                    FillChunk(batch.occlusionPlaneWs, start, count, m_OcclusionPlaneChunk);
                    FillChunk(batch.occlusionData, start, count, m_OcclusionDataChunk);
                    FillChunk(batch.cookieShadow, start, count, m_CookieShadowChunk);
                    FillChunk(batch.stageLightColorAAndStartTime, start, count, m_StageLightColorAChunk);
                    FillChunk(batch.stageLightColorBAndDuration, start, count, m_StageLightColorBChunk);
                    FillChunk(batch.stageLightColorEffectParams, start, count, m_StageLightColorParamsChunk);
                    FillChunk(batch.stageLightIntensityEffectParams0, start, count, m_StageLightIntensity0Chunk);
                    FillChunk(batch.stageLightIntensityEffectParams1, start, count, m_StageLightIntensity1Chunk);
                    FillChunk(batch.stageLightLightIntensityEffectParams0, start, count, m_StageLightLightIntensity0Chunk);
                    FillChunk(batch.stageLightLightIntensityEffectParams1, start, count, m_StageLightLightIntensity1Chunk);
                    FillChunk(batch.stageLightMotionEffectParams0, start, count, m_StageLightMotion0Chunk);
                    FillChunk(batch.stageLightMotionEffectParams1, start, count, m_StageLightMotion1Chunk);
                    FillChunk(batch.stageLightMotionEffectParams2, start, count, m_StageLightMotion2Chunk);
                    FillChunk(batch.stageLightPatternEffectParams0, start, count, m_StageLightPattern0Chunk);
                    FillChunk(batch.stageLightPatternEffectParams1, start, count, m_StageLightPattern1Chunk);
                    FillChunk(batch.stageLightPatternEffectParams2, start, count, m_StageLightPattern2Chunk);
                    FillChunk(batch.stageLightShapeEffectParams0, start, count, m_StageLightShape0Chunk);
                    FillChunk(batch.stageLightShapeEffectParams1, start, count, m_StageLightShape1Chunk);
                    FillChunk(batch.stageLightShapeEffectParams2, start, count, m_StageLightShape2Chunk);

                    // The arguments are positional and all the Vector4 lists have the same type,
                    // so swapping two of them still compiles but sends data to the wrong shader
                    // property. The order must match DrawChunk's parameters.
                    DrawChunk(in key, m_MatrixChunk, m_ColorChunk, m_Gradient0Chunk, m_Gradient1Chunk, m_Gradient2Chunk, m_Gradient3Chunk, m_ConeData0Chunk, m_ConeData1Chunk, m_AttenuationChunk, m_NoiseVelocityScaleChunk, m_ModeFlagsChunk, m_MiscChunk, m_TiltAndCapChunk, m_SkewingForwardChunk, m_ClippingPlaneChunk, m_OcclusionPlaneChunk, m_OcclusionDataChunk, m_CookieShadowChunk, m_StageLightColorAChunk, m_StageLightColorBChunk, m_StageLightColorParamsChunk, m_StageLightIntensity0Chunk, m_StageLightIntensity1Chunk, m_StageLightLightIntensity0Chunk, m_StageLightLightIntensity1Chunk, m_StageLightMotion0Chunk, m_StageLightMotion1Chunk, m_StageLightMotion2Chunk, m_StageLightPattern0Chunk, m_StageLightPattern1Chunk, m_StageLightPattern2Chunk, m_StageLightShape0Chunk, m_StageLightShape1Chunk, m_StageLightShape2Chunk);
                }
            }
        }

        /// <summary>
        /// All lists must be non-empty and at least as long as matrices, because the bounds pass
        /// reads index 0 without a check. Property arrays are set by the ids in
        /// BeamShaderPropertyIds, and the instance count comes from matrices.Count.
        /// </summary>
        void DrawChunk(
            in BeamRenderKey key,
            List<Matrix4x4> matrices,
            List<Vector4>   color,
            List<Vector4>   grad0,    List<Vector4> grad1, List<Vector4> grad2, List<Vector4> grad3,
            List<Vector4>   cone0,    List<Vector4> cone1,
            List<Vector4>   attenuation, List<Vector4> noiseVelScale,
            List<Vector4>   modeFlags,   List<Vector4> misc,
            List<Vector4>   tiltAndCap,  List<Vector4> skewingForwardWs,
            List<Vector4>   clippingPlaneWs, List<Vector4> occlusionPlaneWs,
            List<Vector4>   occlusionData, List<Vector4> cookieShadow,
            List<Vector4>   stageLightColorAAndStartTime,
            List<Vector4>   stageLightColorBAndDuration,
            List<Vector4>   stageLightColorEffectParams,
            List<Vector4>   stageLightIntensityEffectParams0,
            List<Vector4>   stageLightIntensityEffectParams1,
            List<Vector4>   stageLightLightIntensityEffectParams0,
            List<Vector4>   stageLightLightIntensityEffectParams1,
            List<Vector4>   stageLightMotionEffectParams0,
            List<Vector4>   stageLightMotionEffectParams1,
            List<Vector4>   stageLightMotionEffectParams2,
            List<Vector4>   stageLightPatternEffectParams0,
            List<Vector4>   stageLightPatternEffectParams1,
            List<Vector4>   stageLightPatternEffectParams2,
            List<Vector4>   stageLightShapeEffectParams0,
            List<Vector4>   stageLightShapeEffectParams1,
            List<Vector4>   stageLightShapeEffectParams2)
        {
            // The using declaration ends the profiler sample when the method returns, so the
            // sample covers bounds, property setup and submission.
            using var _ = s_DrawChunkMarker.Auto();

            // Compute world-space bounds from the instance matrices and cone data.
            // Each instance contributes a uniform box of its conservative range
            // (cone can point in any direction over time).
            var bounds = ComputeChunkBounds(matrices, cone1,
                stageLightMotionEffectParams0, stageLightShapeEffectParams0, stageLightShapeEffectParams1);

            // The block is shared by every chunk and every key, so clearing it first stops values
            // set for the previous draw from carrying into this one.
            m_Block.Clear();
            // Each array is bound to the block as a whole; element i is meant to line up with
            // matrix i of the same call.
            m_Block.SetVectorArray(BeamShaderPropertyIds.ColorAndIntensity,  color);
            m_Block.SetVectorArray(BeamShaderPropertyIds.GradientColor0,     grad0);
            m_Block.SetVectorArray(BeamShaderPropertyIds.GradientColor1,     grad1);
            m_Block.SetVectorArray(BeamShaderPropertyIds.GradientColor2,     grad2);
            m_Block.SetVectorArray(BeamShaderPropertyIds.GradientColor3,     grad3);
            m_Block.SetVectorArray(BeamShaderPropertyIds.ConeData0,          cone0);
            m_Block.SetVectorArray(BeamShaderPropertyIds.ConeData1,          cone1);
            m_Block.SetVectorArray(BeamShaderPropertyIds.AttenuationAndNoise, attenuation);
            m_Block.SetVectorArray(BeamShaderPropertyIds.NoiseVelocityAndScale, noiseVelScale);
            m_Block.SetVectorArray(BeamShaderPropertyIds.ModeAndFlags,       modeFlags);
            m_Block.SetVectorArray(BeamShaderPropertyIds.Misc,               misc);
            m_Block.SetVectorArray(BeamShaderPropertyIds.TiltAndCap,         tiltAndCap);
            m_Block.SetVectorArray(BeamShaderPropertyIds.SkewingForwardWs,   skewingForwardWs);
            m_Block.SetVectorArray(BeamShaderPropertyIds.ClippingPlaneWs,    clippingPlaneWs);
            m_Block.SetVectorArray(BeamShaderPropertyIds.OcclusionPlaneWs,   occlusionPlaneWs);
            m_Block.SetVectorArray(BeamShaderPropertyIds.OcclusionData,      occlusionData);
            m_Block.SetVectorArray(BeamShaderPropertyIds.CookieShadow,       cookieShadow);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightColorAAndStartTime, stageLightColorAAndStartTime);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightColorBAndDuration, stageLightColorBAndDuration);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightColorEffectParams, stageLightColorEffectParams);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightIntensityEffectParams0, stageLightIntensityEffectParams0);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightIntensityEffectParams1, stageLightIntensityEffectParams1);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightLightIntensityEffectParams0, stageLightLightIntensityEffectParams0);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightLightIntensityEffectParams1, stageLightLightIntensityEffectParams1);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightMotionEffectParams0, stageLightMotionEffectParams0);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightMotionEffectParams1, stageLightMotionEffectParams1);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightMotionEffectParams2, stageLightMotionEffectParams2);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightPatternEffectParams0, stageLightPatternEffectParams0);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightPatternEffectParams1, stageLightPatternEffectParams1);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightPatternEffectParams2, stageLightPatternEffectParams2);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightShapeEffectParams0, stageLightShapeEffectParams0);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightShapeEffectParams1, stageLightShapeEffectParams1);
            m_Block.SetVectorArray(BeamShaderPropertyIds.StageLightShapeEffectParams2, stageLightShapeEffectParams2);
            // Stage-light effects are driven by the world's elapsed time.
            m_Block.SetFloat(BeamShaderPropertyIds.Time, ResolveStageLightTime());

            MaybeLogRenderTrace(in key, key.material, bounds, matrices, color,
                cone0, cone1, attenuation, matrices.Count);

            // Material and layer come from the key, so all instances in this draw share them.
            // worldBounds is the single box Unity uses to cull and sort the whole instanced draw,
            // which is why it has to cover every instance.
            var renderParams = new RenderParams(key.material)
            {
                worldBounds = bounds,
                layer       = key.layer,
                matProps    = m_Block
            };

            // The List overload takes its instance count from matrices.Count, so a list longer
            // than the current slice would draw extra instances.
            Graphics.RenderMeshInstanced(
                in renderParams,
                key.mesh,
                key.subMeshIndex,
                matrices);   // managed list — no array copy
        }

        /// <summary>
        /// Returns the elapsed seconds of the default injection world, narrowed from double to
        /// float to fit SetFloat. It falls back to Time.time when no such world exists or it has
        /// been disposed.
        /// </summary>
        static float ResolveStageLightTime()
        {
            World world = World.DefaultGameObjectInjectionWorld;
            // The two clocks are separate, so the value the shader sees can jump if the default
            // world is created or destroyed while beams are drawing.
            if (world == null || !world.IsCreated)
                return Time.time;

            return (float)world.Time.ElapsedTime;
        }

        void MaybeLogRenderTrace(
            in BeamRenderKey key,
            Material drawMaterial,
            Bounds bounds,
            List<Matrix4x4> matrices,
            List<Vector4> color,
            List<Vector4> cone0,
            List<Vector4> cone1,
            List<Vector4> attenuation,
            int instanceCount)
        {
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Clearing instead of reallocating keeps dst's capacity, so later slices of up to 1023
        /// items add no managed allocation. Precondition: start + count must not exceed src.Count,
        /// or the indexer throws ArgumentOutOfRangeException. For example, start 2046 with count
        /// 454 copies src[2046] through src[2499].
        /// </summary>
        static void FillChunk<T>(List<T> src, int start, int count, List<T> dst)
        {
            dst.Clear();
            for (int i = 0; i < count; i++)
                dst.Add(src[start + i]);
        }

        /// <summary>
        /// Builds one box that holds every instance's conservative box. Each instance is reduced to
        /// its translation and a cube of half-size equal to its range, so the result does not
        /// depend on rotation or scale. Index 0 is read first, so an empty matrix list throws.
        /// </summary>
        static Bounds ComputeChunkBounds(List<Matrix4x4> matrices, List<Vector4> coneData1,
            List<Vector4> stageLightMotionEffectParams0,
            List<Vector4> stageLightShapeEffectParams0,
            List<Vector4> stageLightShapeEffectParams1)
        {
            // Use the AABB of all instance positions, expanded by the max beam range.
            Vector3 origin = matrices[0].MultiplyPoint3x4(Vector3.zero);
            // The first instance seeds the bounds, so the union never includes the default
            // zero-size box at the world origin, which would stretch bounds for beams far from it.
            float maxRange = ComputeConservativeRange(
                coneData1[0],
                stageLightMotionEffectParams0[0],
                stageLightShapeEffectParams0[0],
                stageLightShapeEffectParams1[0]);
            // A size of 2 * range gives extents of range on every axis, so the cube holds a sphere
            // of that radius around the beam origin whatever way the beam points. For example, a
            // range of 5 at (10, 0, 0) spans x from 5 to 15.
            var bounds = new Bounds(origin, Vector3.one * (maxRange * 2f));

            // Starts at 1 because instance 0 already seeded the bounds; a single-instance chunk
            // skips the loop and returns its own cube.
            for (int i = 1; i < matrices.Count; i++)
            {
                origin = matrices[i].MultiplyPoint3x4(Vector3.zero);
                maxRange = ComputeConservativeRange(
                    coneData1[i],
                    stageLightMotionEffectParams0[i],
                    stageLightShapeEffectParams0[i],
                    stageLightShapeEffectParams1[i]);
                var instanceBounds = new Bounds(origin, Vector3.one * (maxRange * 2f));
                // Encapsulate grows the box to the union of both, so it only widens; one distant
                // beam enlarges the culling box for the whole draw.
                bounds.Encapsulate(instanceBounds);
            }

            return bounds;
        }

        /// <summary>
        /// Returns how far from its origin a beam may reach. For example, coneData1.z = 0.4,
        /// shape0.w = 1, shape1.y = 3 and motion0.w = -2 give conicalLength 1, radialExtent 3,
        /// travel 2, and a result of max(1, 3) + 2 = 5.
        /// </summary>
        static float ComputeConservativeRange(
            Vector4 coneData1,
            Vector4 motion0,
            Vector4 shape0,
            Vector4 shape1)
        {
            // The floor of 1 means a zero, negative or very short length still yields a box at
            // least 2 units wide.
            float conicalLength = Mathf.Max(1f, coneData1.z);
            // Abs makes a negative travel value widen the box by the same amount as a positive
            // one.
            float motionTravel = Mathf.Abs(motion0.w);
            // shape1.y counts only when shape0.w is above 0.5 and shape1.y is positive; otherwise
            // it falls back to conicalLength, so it can never shrink the result below the cone
            // length.
            float radialExtent = shape0.w > 0.5f && shape1.y > 0f
                ? shape1.y
                : conicalLength;
            // Travel is added rather than compared, because the beam can be at full length and
            // moved by up to that amount at the same time.
            return Mathf.Max(conicalLength, radialExtent) + motionTravel;
        }

        /// <summary>
        /// float4x4 stores columns c0 to c3, and this Matrix4x4 constructor also takes columns, so
        /// each column is copied across in place with no transpose.
        /// </summary>
        static Matrix4x4 ToMatrix4x4(float4x4 m) =>
            new(
                new Vector4(m.c0.x, m.c0.y, m.c0.z, m.c0.w),
                new Vector4(m.c1.x, m.c1.y, m.c1.z, m.c1.w),
                new Vector4(m.c2.x, m.c2.y, m.c2.z, m.c2.w),
                new Vector4(m.c3.x, m.c3.y, m.c3.z, m.c3.w));

        #endregion
    }
}
