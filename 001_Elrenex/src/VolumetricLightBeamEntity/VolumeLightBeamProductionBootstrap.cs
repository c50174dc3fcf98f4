/*
 * Applies a production profile to the whole scene in one pass. It first sets perf instrumentation,
 * frame rate and vSync, the static switches on BeamGpuIndirectRenderSystem, and the global quality
 * values in VolumeLightBeamMaterialUtils. It then walks every beam authoring, perf spawner, pure
 * spawner and builder group light, clamping update intervals and pushing shader tier and fill-rate
 * settings into their materials. Android VR, meaning an Android platform with XR enabled, and the
 * profile's guard flag together unlock tighter geometry, culling and adaptive-budget settings.
 * Beams are reapplied to their entities only in play mode, after the statics above are already
 * set.
 */
using UnityEngine;
using UnityEngine.XR;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// 将 VLBE 内置优化配置集中应用到场景中的 authoring/spawner/bridge。
    /// 不侵入第三方环境代码，适合在外部工程快速切到“页面可读版”性能策略。
    /// </summary>
    public sealed class VolumeLightBeamProductionBootstrap : MonoBehaviour
    {
        /// <summary>
        /// When this is null, ApplyProfile logs a warning and changes nothing.
        /// </summary>
        public VolumeLightBeamProductionProfile profile;
        public bool autoApplyOnStart = true;
        /// <summary>
        /// Passed to every FindObjectsOfType call below, so inactive objects are configured too
        /// when this is true.
        /// </summary>
        public bool includeInactive = true;

        private void Start()
        {
            if (autoApplyOnStart)
            {
                ApplyProfile();
            }
        }

        [ContextMenu("Apply Profile")]
        public void ApplyProfile()
        {
            if (profile == null)
            {
                Debug.LogWarning("[VLBE] Production profile is null.");
                return;
            }

            BeamPerfInstrumentationRuntime.Configure(
                profile.enablePerfInstrumentationInDevBuild,
                profile.logPerfSummaryInDevBuild,
                profile.perfSummaryEveryNFrames);

            bool isAndroidVr = IsAndroidVrRuntime();

            float resolvedXrDisplayRefreshRate = 0f;
            // A value of 0 or less becomes -1, which leaves the frame rate to the platform
            // default.
            int targetFps = profile.targetFrameRate > 0 ? profile.targetFrameRate : -1;
            // On Android VR with auto-match on, the XR display refresh rate replaces the profile
            // frame rate.
            if (isAndroidVr && profile.autoMatchAndroidVrDisplayRefresh)
                targetFps = ResolveAndroidVrTargetFrameRate(profile, targetFps, out resolvedXrDisplayRefreshRate);

            // A negative vSync count is clamped to 0.
            QualitySettings.vSyncCount = Mathf.Max(0, profile.vSyncCount);
            Application.targetFrameRate = targetFps;

            BeamGpuIndirectRenderSystem.PreferIndirectRendering = profile.preferIndirectRendering;
            BeamGpuIndirectRenderSystem.RuntimeEnableGpuStageLightEffects = profile.enableGpuStageLightEffects;
            BeamGpuIndirectRenderSystem.RuntimeEnableGpuStageLightEffectsOnAndroidVr = profile.enableGpuStageLightEffectsOnAndroidVr;
            BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible = profile.suppressLegacyRendererWhenIndirectSupported;

            // 关键兼容策略：indirect + suppress 模式下，默认跳过逐实例 Mesh 同步，
            // 避免在 Quest 上触发受限的 mesh API 崩溃。
            bool suppressLegacyProfile = profile.preferIndirectRendering && profile.suppressLegacyRendererWhenIndirectSupported;
            // Mesh sync is always skipped when indirect rendering is preferred and the legacy
            // renderer is suppressed, even if the explicit flag is off.
            BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility =
                profile.runtimeSkipMeshSyncForIndirectCompatibility || suppressLegacyProfile;
            // The budget and visible-instance limits are reset on every apply, so guard values
            // from an earlier apply do not persist when the guard is off now.
            BeamGpuIndirectRenderSystem.RuntimeMaxVisibleInstances = -1;
            BeamGpuIndirectRenderSystem.RuntimeAdaptiveBudgetEnabled = false;

            // The GPU guard applies only when the profile enables it and the runtime is Android
            // VR.
            bool useAndroidVrGuard = profile.applyAndroidVrGpuGuard && isAndroidVr;
            BeamShaderQualityTier effectiveQualityTier = isAndroidVr && profile.overrideShaderQualityTierInAndroidVr
                ? profile.androidVrShaderQualityTier
                : profile.shaderQualityTier;

            // Off Android VR the clip threshold is 0. On Android VR with the guard it is the
            // profile value clamped to at least 0, and without the guard it is the default for the
            // tier in use.
            float fragmentClipThreshold = isAndroidVr
                ? (useAndroidVrGuard
                    ? Mathf.Max(0f, profile.androidVrFragmentClipThreshold)
                    : VolumeLightBeamMaterialUtils.GetDefaultFragmentClipThreshold(effectiveQualityTier))
                : 0f;
            // The radius scale is clamped to 0.35–1 under the guard, so 0.2 becomes 0.35;
            // otherwise it is 1.
            float geometryRadiusScale = useAndroidVrGuard
                ? Mathf.Clamp(profile.androidVrGeometryRadiusScale, 0.35f, 1f)
                : 1f;
            VolumeLightBeamMaterialUtils.ConfigureRuntimeQuality(effectiveQualityTier, fragmentClipThreshold, geometryRadiusScale);

            // The culling values have floors. With a profile minimum of 5 and maximum of 8, the
            // minimum becomes 10 and the maximum is raised to 10 so it never falls below the
            // minimum. Visible instances stay at 32 or more.
            if (useAndroidVrGuard && profile.overrideAndroidVrIndirectCulling)
            {
                BeamGpuIndirectRenderSystem.RuntimeDistanceCullScale = Mathf.Max(0.05f, profile.androidVrDistanceCullScale);
                BeamGpuIndirectRenderSystem.RuntimeDistanceCullMin = Mathf.Max(10f, profile.androidVrDistanceCullMin);
                BeamGpuIndirectRenderSystem.RuntimeDistanceCullMax = Mathf.Max(
                    BeamGpuIndirectRenderSystem.RuntimeDistanceCullMin,
                    profile.androidVrDistanceCullMax);
                BeamGpuIndirectRenderSystem.RuntimeMinProjectedRadiusPx = Mathf.Max(0f, profile.androidVrMinProjectedRadiusPx);
                BeamGpuIndirectRenderSystem.RuntimeMaxVisibleInstances = Mathf.Max(32, profile.androidVrMaxVisibleInstances);
            }

            if (useAndroidVrGuard)
            {
                // The adaptive values are clamped into fixed ranges: scales and lerp stay within
                // 0.1–1 or 0.01–1, and thresholds and the minimum instance count have fixed
                // floors.
                BeamGpuIndirectRenderSystem.RuntimeAdaptiveBudgetEnabled = profile.enableAndroidVrAdaptiveIndirectBudget;
                BeamGpuIndirectRenderSystem.RuntimeAdaptiveHighMotionVisibleBudgetScale = Mathf.Clamp(
                    profile.androidVrAdaptiveHighMotionVisibleBudgetScale, 0.1f, 1f);
                BeamGpuIndirectRenderSystem.RuntimeAdaptiveHighMotionDistanceScale = Mathf.Clamp(
                    profile.androidVrAdaptiveHighMotionDistanceScale, 0.1f, 1f);
                BeamGpuIndirectRenderSystem.RuntimeAdaptiveMotionLerp = Mathf.Clamp(
                    profile.androidVrAdaptiveMotionLerp, 0.01f, 1f);
                BeamGpuIndirectRenderSystem.RuntimeAdaptivePosThreshold = Mathf.Max(0.01f, profile.androidVrAdaptivePosThreshold);
                BeamGpuIndirectRenderSystem.RuntimeAdaptiveRotThresholdDeg = Mathf.Max(0.1f, profile.androidVrAdaptiveRotThresholdDeg);
                BeamGpuIndirectRenderSystem.RuntimeAdaptiveMinVisibleInstances = Mathf.Max(32, profile.androidVrAdaptiveMinVisibleInstances);
            }

            VolumeLightBeamAuthoring[] beams = FindObjectsOfType<VolumeLightBeamAuthoring>(includeInactive);
            int configuredCount = 0;
            for (int i = 0; i < beams.Length; i++)
            {
                VolumeLightBeamAuthoring beam = beams[i];
                if (beam == null)
                {
                    continue;
                }

                // Every non-null beam is counted, and the count feeds both the summary log and the
                // warning threshold.
                configuredCount++;
                BeamAuthoringData d = beam.data;

                // This copy taken before the edits is compared afterwards to tell whether any
                // shape field changed.
                BeamAuthoringData before = d;
                // Update intervals below 1 are raised to 1.
                d.nearUpdateInterval = Mathf.Max(1, profile.nearUpdateInterval);
                d.midUpdateInterval = Mathf.Max(1, profile.midUpdateInterval);
                d.farUpdateInterval = Mathf.Max(1, profile.farUpdateInterval);
                d.occlusionUpdateEveryNFrames = Mathf.Max(1, profile.occlusionUpdateEveryNFrames);

                // The forced disable wins; otherwise occlusion is only turned off under the
                // Android VR guard.
                if (profile.forceDisableRaycastOcclusion)
                {
                    d.enableRaycastOcclusion = false;
                }
                else if (useAndroidVrGuard && profile.disableRaycastOcclusionInAndroidVr)
                {
                    d.enableRaycastOcclusion = false;
                }

                if (useAndroidVrGuard)
                {
                    ApplyAndroidVrGpuGuard(ref d, profile);
                }

                bool geometryChanged = HasGeometryShapeChanged(before, d);
                // The edited data is written back to the component; the changes do not reach the
                // authoring until this line.
                beam.data = d;

                if (profile.forceEnableInstancing && beam.material != null)
                {
                    beam.material.enableInstancing = true;
                }

                // Every beam material gets the tier and fill-rate settings, whether or not
                // instancing was forced.
                ApplyMaterialRuntimeSettings(beam.material, effectiveQualityTier, fragmentClipThreshold, geometryRadiusScale);

                // Live apply is switched off for both play mode and player builds when the profile
                // asks for it.
                if (profile.disableAuthoringLiveApply)
                {
                    beam.liveApplyInPlayMode = false;
                    beam.liveApplyInPlayerBuild = false;
                }

                if (Application.isPlaying)
                {
                    // Regenerate the mesh only when the geometry parameters actually changed.
                    beam.ForceApplyRuntimeData(regenerateMeshIfNeeded: geometryChanged);
                }
            }

            VolumeLightBeamPerfSpawner[] perfSpawners = FindObjectsOfType<VolumeLightBeamPerfSpawner>(includeInactive);
            for (int i = 0; i < perfSpawners.Length; i++)
            {
                VolumeLightBeamPerfSpawner perfSpawner = perfSpawners[i];
                if (perfSpawner == null)
                {
                    continue;
                }

                // Property updates follow the mid interval. Shape mesh updates run every far
                // interval × 6 frames, with a minimum of 2: a far interval of 1 gives 6, and 0
                // gives 2.
                perfSpawner.propertyUpdateEveryNFrames = Mathf.Max(1, profile.midUpdateInterval);
                perfSpawner.shapeMeshUpdateEveryNFrames = Mathf.Max(2, profile.farUpdateInterval * 6);
                perfSpawner.disableSpawnerInPlayerBuild = profile.disableMonoBehaviourPerfSpawner;

                // The spawner is switched off only in a running player build; in the editor it
                // stays active.
                if (profile.disableMonoBehaviourPerfSpawner && Application.isPlaying && !Application.isEditor)
                {
                    perfSpawner.respawnOnPlay = false;
                    perfSpawner.animate = false;
                    perfSpawner.enabled = false;
                }

                if (profile.forceEnableInstancing && perfSpawner.sharedBeamMaterial != null)
                {
                    perfSpawner.sharedBeamMaterial.enableInstancing = true;
                }

                ApplyMaterialRuntimeSettings(perfSpawner.sharedBeamMaterial, effectiveQualityTier, fragmentClipThreshold, geometryRadiusScale);
            }

            VolumetricLightBeamEntityPureSpawner[] pureSpawners = FindObjectsOfType<VolumetricLightBeamEntityPureSpawner>(includeInactive);
            for (int i = 0; i < pureSpawners.Length; i++)
            {
                VolumetricLightBeamEntityPureSpawner spawner = pureSpawners[i];
                if (spawner == null)
                {
                    continue;
                }

                if (profile.disablePureSpawnerLiveApply)
                {
                    spawner.liveApplyInPlayMode = false;
                    spawner.liveApplyInPlayerBuild = false;
                }

                ApplyMaterialRuntimeSettings(spawner.overrideMaterial, effectiveQualityTier, fragmentClipThreshold, geometryRadiusScale);
                // The source prefab's authoring material is configured too, so entities spawned
                // from it share the same settings.
                if (spawner.sourcePrefab != null)
                {
                    VolumeLightBeamAuthoring sourceAuthoring = spawner.sourcePrefab.GetComponent<VolumeLightBeamAuthoring>();
                    if (sourceAuthoring != null)
                    {
                        ApplyMaterialRuntimeSettings(sourceAuthoring.material, effectiveQualityTier, fragmentClipThreshold, geometryRadiusScale);
                    }
                }
            }

            // Builder group lights receive material settings only; they have no live-apply flags
            // to clear.
            BuilderGroupLightAuthoring[] builderSpawners = FindObjectsOfType<BuilderGroupLightAuthoring>(includeInactive);
            for (int i = 0; i < builderSpawners.Length; i++)
            {
                BuilderGroupLightAuthoring spawner = builderSpawners[i];
                if (spawner == null)
                {
                    continue;
                }

                ApplyMaterialRuntimeSettings(spawner.overrideMaterial, effectiveQualityTier, fragmentClipThreshold, geometryRadiusScale);
                if (spawner.sourcePrefab != null)
                {
                    VolumeLightBeamAuthoring sourceAuthoring = spawner.sourcePrefab.GetComponent<VolumeLightBeamAuthoring>();
                    if (sourceAuthoring != null)
                    {
                        ApplyMaterialRuntimeSettings(sourceAuthoring.material, effectiveQualityTier, fragmentClipThreshold, geometryRadiusScale);
                    }
                }
            }

            if (profile.logSummaryOnApply)
            {
                // The refresh rate is shown only when one was resolved from an XR display;
                // otherwise "n/a".
                string refreshLabel = resolvedXrDisplayRefreshRate > 0.01f
                    ? resolvedXrDisplayRefreshRate.ToString("0.#")
                    : "n/a";

                string msg =
                    $"[VLBE] Production profile applied. beams={configuredCount}, targetFPS={Application.targetFrameRate}, " +
                    $"xrRefresh={refreshLabel}, vSync={QualitySettings.vSyncCount}, androidVrGuard={useAndroidVrGuard}, " +
                    $"shaderTier={effectiveQualityTier}, " +
                    $"clip={fragmentClipThreshold:0.####}, radiusScale={geometryRadiusScale:0.##}, " +
                    $"indirectSkipMeshSync={BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility}";
                UnityEngine.Debug.Log(msg);
            }

            // The warning is skipped when the threshold is 0 or less.
            if (profile.warnIfBeamCountOver > 0 && configuredCount > profile.warnIfBeamCountOver)
            {
                string msg = $"[VLBE] Beam count {configuredCount} is over warning threshold {profile.warnIfBeamCountOver}.";
                UnityEngine.Debug.LogWarning(msg);
            }
        }

        /// <summary>
        /// The list is reused across calls so that querying the display subsystems does not
        /// allocate each time.
        /// </summary>
        private static readonly System.Collections.Generic.List<XRDisplaySubsystem> s_XrDisplays =
            new System.Collections.Generic.List<XRDisplaySubsystem>(2);

        /// <summary>
        /// The first running display that reports a rate above 0.01 wins; its rate is rounded with
        /// a floor of 30, so 72.0 gives 72 and 24 gives 30. If none does, the profile's Android VR
        /// fallback is used when positive, otherwise the value passed in.
        /// </summary>
        private static int ResolveAndroidVrTargetFrameRate(
            VolumeLightBeamProductionProfile profile,
            int fallbackTargetFrameRate,
            out float xrDisplayRefreshRate)
        {
            xrDisplayRefreshRate = 0f;

            s_XrDisplays.Clear();
            SubsystemManager.GetInstances(s_XrDisplays);
            for (int i = 0; i < s_XrDisplays.Count; i++)
            {
                XRDisplaySubsystem display = s_XrDisplays[i];
                if (display == null || !display.running)
                {
                    continue;
                }

                if (display.TryGetDisplayRefreshRate(out float refreshRate) && refreshRate > 0.01f)
                {
                    xrDisplayRefreshRate = refreshRate;
                    return Mathf.Max(30, Mathf.RoundToInt(refreshRate));
                }
            }

            if (profile.androidVrFallbackTargetFrameRate > 0)
            {
                return profile.androidVrFallbackTargetFrameRate;
            }

            return fallbackTargetFrameRate;
        }

        private static bool IsAndroidVrRuntime()
        {
            return Application.platform == RuntimePlatform.Android && XRSettings.enabled;
        }

        /// <summary>
        /// A shape counts as changed when sides, segments or cap differ, or when fallOffEnd differs
        /// beyond Mathf.Approximately.
        /// </summary>
        private static bool HasGeometryShapeChanged(in BeamAuthoringData before, in BeamAuthoringData after)
        {
            return before.geomSides != after.geomSides ||
                   before.geomSegments != after.geomSegments ||
                   before.geomCap != after.geomCap ||
                   !Mathf.Approximately(before.fallOffEnd, after.fallOffEnd);
        }

        /// <summary>
        /// The quality tier is applied first, then the fill-rate guard, for the given material.
        /// </summary>
        private static void ApplyMaterialRuntimeSettings(
            Material material,
            BeamShaderQualityTier qualityTier,
            float fragmentClipThreshold,
            float geometryRadiusScale)
        {
            VolumeLightBeamMaterialUtils.ApplyQualityTier(material, qualityTier);
            VolumeLightBeamMaterialUtils.ApplyFillRateGuard(material, fragmentClipThreshold, geometryRadiusScale);
        }

        /// <summary>
        /// Only reduces the current values, never raises them, except to the fixed floors. Sides
        /// become min(current, max(8, profile max)) clamped to 8–64: with 32 sides and a profile
        /// max of 16 the result is 16, and with a profile max of 4 it is 8. Segments work the same
        /// way within 2–32.
        /// </summary>
        private static void ApplyAndroidVrGpuGuard(ref BeamAuthoringData d, VolumeLightBeamProductionProfile p)
        {
            d.geomSides = Mathf.Clamp(Mathf.Min(d.geomSides, Mathf.Max(8, p.androidVrMaxGeomSides)), 8, 64);
            d.geomSegments = Mathf.Clamp(Mathf.Min(d.geomSegments, Mathf.Max(2, p.androidVrMaxGeomSegments)), 2, 32);

            if (!p.androidVrAllowCap)
            {
                d.geomCap = false;
            }

            if (p.androidVrMaxFalloffEnd > 0f)
            {
                // The cap stays just past fallOffStart, so with fallOffStart 5 and a profile max
                // of 3 the end is capped at 5.001 and never falls below the start.
                float maxFalloffEnd = Mathf.Max(d.fallOffStart + 0.001f, p.androidVrMaxFalloffEnd);
                d.fallOffEnd = Mathf.Min(d.fallOffEnd, maxFalloffEnd);
            }

            if (p.disableDepthBlendInAndroidVr)
            {
                d.depthBlendDistance = 0f;
            }

            if (p.androidVrForceFrustumCulling)
            {
                d.enableFrustumCulling = true;
            }

            if (p.disableNoiseInAndroidVr)
            {
                // Noise is cleared both in mode and intensity, so it is off whichever of the two a
                // consumer reads.
                d.noiseMode = BeamNoiseMode.Disabled;
                d.noiseIntensity = 0f;
            }

            if (p.disableCookieAndShadowInAndroidVr)
            {
                d.enableCookie = false;
                d.cookieStrength = 0f;
                d.shadowFactor = 0f;
            }

            if (p.disableRaycastOcclusionInAndroidVr)
            {
                d.enableRaycastOcclusion = false;
            }
        }
    }
}
