/*
 * Each initialization update, this reads the first enabled StageLightPerformanceProfile entity. It
 * pushes that profile's settings into Unity frame pacing (vSync, target frame rate, XR foveation)
 * and into static runtime fields of BeamGpuIndirectRenderSystem and VolumeLightBeamMaterialUtils.
 * A hash of every profile field is kept across updates, together with the number of profile
 * entities. Apply therefore runs only when the chosen profile's content or the entity count
 * changes. On Android with XR enabled, the target frame rate can follow the refresh rate of a
 * running XR display. Clamps in Apply hold the pushed values inside fixed ranges whatever the
 * authored data holds.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.XR;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial struct StageLightPerformanceProfileSystem : ISystem
    {
        private EntityQuery m_ProfileQuery;
        /// <summary>
        /// Both fields persist between updates and record what was last applied; together they
        /// decide whether a profile must be pushed again.
        /// </summary>
        private int m_LastAppliedProfileHash;
        private int m_LastProfileEntityCount;
        /// <summary>
        /// Static scratch list shared by both XR helpers; each helper clears it before refilling so
        /// display instances never accumulate across calls.
        /// </summary>
        private static readonly List<XRDisplaySubsystem> s_XrDisplays = new List<XRDisplaySubsystem>(2);

        public void OnCreate(ref SystemState state)
        {
            m_ProfileQuery = state.GetEntityQuery(ComponentType.ReadOnly<StageLightPerformanceProfile>());
            // The count sentinel of -1 can never equal a real array length, which is at least 1
            // once the query is non-empty, so the first enabled profile is always applied.
            m_LastAppliedProfileHash = int.MinValue;
            m_LastProfileEntityCount = -1;
        }

        public void OnUpdate(ref SystemState state)
        {
            // With no profile entities nothing is touched, so whatever values were applied earlier
            // stay in effect.
            if (m_ProfileQuery.IsEmptyIgnoreFilter)
            {
                return;
            }

            using (var profiles = m_ProfileQuery.ToEntityArray(Allocator.Temp))
            {
                // Disabled profiles are skipped; the first enabled one decides the outcome because
                // every path after that point returns, so later enabled profiles are ignored.
                for (int i = 0; i < profiles.Length; i++)
                {
                    StageLightPerformanceProfile profile = state.EntityManager.GetComponentData<StageLightPerformanceProfile>(profiles[i]);
                    if (profile.enabled == 0)
                    {
                        continue;
                    }

                    int profileHash = HashProfile(in profile);
                    // The count includes disabled entities, so adding or removing any profile
                    // entity forces a reapply. For example, with the same hash and 2 entities
                    // before but 3 now, Apply runs again.
                    if (m_LastAppliedProfileHash == profileHash && m_LastProfileEntityCount == profiles.Length)
                    {
                        return;
                    }

                    Apply(in profile);
                    m_LastAppliedProfileHash = profileHash;
                    m_LastProfileEntityCount = profiles.Length;
                    return;
                }
            }
        }

        /// <summary>
        /// Folds the fields in a fixed order through Hash, starting at 17; float fields enter
        /// through GetHashCode and the enum through its int value, with overflow wrapping silently.
        /// </summary>
        private static int HashProfile(in StageLightPerformanceProfile profile)
        {
            unchecked
            {
                int hash = 17;
                hash = Hash(hash, profile.enabled);
                hash = Hash(hash, profile.preferIndirectRendering);
                hash = Hash(hash, profile.suppressLegacyRenderer);
                hash = Hash(hash, profile.skipRuntimeMeshSyncForIndirectCompatibility);
                hash = Hash(hash, profile.adaptiveBudget);
                hash = Hash(hash, profile.autoMatchAndroidVrRefreshRate);
                hash = Hash(hash, profile.applyAndroidVrFoveatedRendering);
                hash = Hash(hash, profile.targetFrameRate);
                hash = Hash(hash, profile.vSyncCount);
                hash = Hash(hash, profile.androidVrFallbackTargetFrameRate);
                hash = Hash(hash, profile.androidVrFoveatedRenderingLevel.GetHashCode());
                hash = Hash(hash, profile.maxVisibleBeams);
                hash = Hash(hash, profile.adaptiveMinVisibleBeams);
                hash = Hash(hash, profile.distanceCullScale.GetHashCode());
                hash = Hash(hash, profile.distanceCullMin.GetHashCode());
                hash = Hash(hash, profile.distanceCullMax.GetHashCode());
                hash = Hash(hash, profile.minProjectedRadiusPx.GetHashCode());
                hash = Hash(hash, profile.adaptiveHighMotionVisibleBudgetScale.GetHashCode());
                hash = Hash(hash, profile.adaptiveHighMotionDistanceScale.GetHashCode());
                hash = Hash(hash, profile.adaptiveMotionLerp.GetHashCode());
                hash = Hash(hash, profile.adaptivePosThreshold.GetHashCode());
                hash = Hash(hash, profile.adaptiveRotThresholdDeg.GetHashCode());
                hash = Hash(hash, (int)profile.qualityTier);
                hash = Hash(hash, profile.fragmentClipThreshold.GetHashCode());
                hash = Hash(hash, profile.geometryRadiusScale.GetHashCode());
                return hash;
            }
        }

        /// <summary>
        /// One fold step: for example, Hash(17, 1) = 17 * 31 + 1 = 528.
        /// </summary>
        private static int Hash(int current, int value)
        {
            unchecked
            {
                return (current * 31) + value;
            }
        }

        private static void Apply(in StageLightPerformanceProfile profile)
        {
            ApplyFramePacing(in profile);

            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.PreferIndirectRendering = profile.preferIndirectRendering != 0;
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible = profile.suppressLegacyRenderer != 0;
            // Mesh sync is skipped if explicitly requested, and is also forced on whenever
            // indirect rendering is preferred while the legacy renderer is suppressed.
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility =
                profile.skipRuntimeMeshSyncForIndirectCompatibility != 0 ||
                (profile.preferIndirectRendering != 0 && profile.suppressLegacyRenderer != 0);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeDistanceCullScale = math.max(0.05f, profile.distanceCullScale);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeDistanceCullMin = math.max(1f, profile.distanceCullMin);
            // RuntimeDistanceCullMin is assigned first so the max can be floored by it. For
            // example, authored min 0.5 and max 0.8 become min 1 and max 1.
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeDistanceCullMax =
                math.max(VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeDistanceCullMin, profile.distanceCullMax);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeMinProjectedRadiusPx = math.max(0f, profile.minProjectedRadiusPx);
            // Zero or negative beam counts are passed as -1.
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeMaxVisibleInstances = profile.maxVisibleBeams > 0 ? profile.maxVisibleBeams : -1;
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeAdaptiveBudgetEnabled = profile.adaptiveBudget != 0;
            // Authored minimums below 32 are raised to 32.
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeAdaptiveMinVisibleInstances = math.max(32, profile.adaptiveMinVisibleBeams);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeAdaptiveHighMotionVisibleBudgetScale =
                math.clamp(profile.adaptiveHighMotionVisibleBudgetScale, 0.1f, 1f);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeAdaptiveHighMotionDistanceScale =
                math.clamp(profile.adaptiveHighMotionDistanceScale, 0.1f, 1f);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeAdaptiveMotionLerp = math.clamp(profile.adaptiveMotionLerp, 0.01f, 1f);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeAdaptivePosThreshold = math.max(0.01f, profile.adaptivePosThreshold);
            VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.RuntimeAdaptiveRotThresholdDeg = math.max(0.1f, profile.adaptiveRotThresholdDeg);
            // The fragment clip threshold is forwarded only on Android; every other platform
            // receives 0.
            VolumetricLightBeamEntity.VolumeLightBeamMaterialUtils.ConfigureRuntimeQuality(
                profile.qualityTier,
                Application.platform == RuntimePlatform.Android ? profile.fragmentClipThreshold : 0f,
                profile.geometryRadiusScale);
        }

        /// <summary>
        /// Negative vSync counts become 0. A resolved frame rate of zero or less is sent as -1, and
        /// foveation is touched only on an Android XR runtime with the flag set.
        /// </summary>
        private static void ApplyFramePacing(in StageLightPerformanceProfile profile)
        {
            QualitySettings.vSyncCount = Mathf.Max(0, profile.vSyncCount);

            int appliedTargetFrameRate = profile.targetFrameRate;
            if (IsAndroidVrRuntime() && profile.autoMatchAndroidVrRefreshRate != 0)
            {
                appliedTargetFrameRate = ResolveAndroidVrTargetFrameRate(appliedTargetFrameRate, profile.androidVrFallbackTargetFrameRate);
            }

            Application.targetFrameRate = appliedTargetFrameRate > 0 ? appliedTargetFrameRate : -1;

            if (IsAndroidVrRuntime() && profile.applyAndroidVrFoveatedRendering != 0)
            {
                ApplyAndroidVrFoveatedRendering(profile.androidVrFoveatedRenderingLevel);
            }
        }

        /// <summary>
        /// The first running display that reports a rate above 0.01 wins, rounded and floored at
        /// 30: for example, 72.0 gives 72 and 20 gives 30. Without one, the Android fallback is
        /// used if positive, otherwise the profile's own targetFrameRate passed in as the first
        /// argument.
        /// </summary>
        private static int ResolveAndroidVrTargetFrameRate(int fallbackTargetFrameRate, int androidVrFallbackTargetFrameRate)
        {
            s_XrDisplays.Clear();
            SubsystemManager.GetInstances(s_XrDisplays);

            for (int i = 0; i < s_XrDisplays.Count; i++)
            {
                XRDisplaySubsystem display = s_XrDisplays[i];
                if (display != null &&
                    display.running &&
                    display.TryGetDisplayRefreshRate(out float refreshRate) &&
                    refreshRate > 0.01f)
                {
                    return Mathf.Max(30, Mathf.RoundToInt(refreshRate));
                }
            }

            if (androidVrFallbackTargetFrameRate > 0)
            {
                return androidVrFallbackTargetFrameRate;
            }

            return fallbackTargetFrameRate;
        }

        private static bool IsAndroidVrRuntime()
        {
            return Application.platform == RuntimePlatform.Android && XRSettings.enabled;
        }

        /// <summary>
        /// Does nothing when the device reports no foveated rendering capability. Otherwise the
        /// level is clamped to 0..1 (1.5 becomes 1) and written to every running display.
        /// </summary>
        private static void ApplyAndroidVrFoveatedRendering(float level)
        {
            if (SystemInfo.foveatedRenderingCaps == FoveatedRenderingCaps.None)
            {
                return;
            }

            float clampedLevel = Mathf.Clamp01(level);
            s_XrDisplays.Clear();
            SubsystemManager.GetInstances(s_XrDisplays);

            for (int i = 0; i < s_XrDisplays.Count; i++)
            {
                XRDisplaySubsystem display = s_XrDisplays[i];
                if (display != null && display.running)
                {
                    display.foveatedRenderingLevel = clampedLevel;
                }
            }
        }
    }
}
