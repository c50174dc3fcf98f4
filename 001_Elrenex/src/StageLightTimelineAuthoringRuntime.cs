/*
 * Starts stage-light timeline playback from either raw timeline JSON or an already prepared
 * timeline by handing the cues to a StageLightTimelineAuthoring on the same GameObject, adding
 * that component if it is absent. The JSON path hashes the text with Fnv1a, tries
 * StageLightTimelineCache, and parses and saves on a miss. It then passes the filled scratch lists
 * together with a TextAsset wrapping the JSON. The prepared path skips parsing and passes no
 * asset. Both paths configure the authoring first and ask it to start and push immediately. The
 * Last* properties describe the most recent start call, and CleanupRuntime clears them.
 */
using System;
using System.Collections.Generic;
using Elrenex.Features.Client.StageLight;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using StagelightEntitySystemRefactor;
using UnityEngine;

/// <summary>
/// Adapter từ Unity timeline JSON sang OOP ECS timeline native cue layout của pipeline trung tâm.
/// Nested Asset JSON (userData/modificationList/expressionList/color) — không dùng format flat cũ.
/// </summary>
public sealed class StageLightTimelineAuthoringRuntime : MonoBehaviour
{
    /// <summary>
    /// Tags the begin and end diagnostic lines that the prepared-timeline overload writes.
    /// </summary>
    private const string DiagPrefix = "[STAGE_LIGHT_LIFECYCLE_DIAG]";

    /// <summary>
    /// Resolved lazily: taken from this GameObject or added to it the first time a timeline starts.
    /// </summary>
    public StageLightTimelineAuthoring timelineAuthoring;
    /// <summary>
    /// Remembered between starts, so a later call with null settings keeps the previous value.
    /// </summary>
    public LightBeamConfigSettings lightBeamConfigSettings;
    /// <summary>
    /// Kept when a later call passes a blank id; otherwise replaced by the trimmed new id.
    /// </summary>
    public string lightBeamConfigEnvironmentId;

    /// <summary>
    /// Refilled on each JSON start and passed to the authoring; the initial capacities of 256 and
    /// 64 only presize the lists.
    /// </summary>
    private readonly List<StageLightCueElement> m_CueScratch = new(256);
    private readonly List<StageLightShaderCueElement> m_ShaderCueScratch = new(64);
    /// <summary>
    /// Owned by this component and destroyed whenever it is replaced, when a prepared timeline
    /// starts, or during cleanup.
    /// </summary>
    private TextAsset m_RuntimeTimelineAsset;
    /// <summary>
    /// Set only after a successful copy, so later calls with null settings retry the copy until a
    /// prototype is found.
    /// </summary>
    private bool m_CopiedPrototypeSettings;

    /// <summary>
    /// Reset to zero at the start of every start call, so a failed start reads 0 here while
    /// LastTimelineSourceId is already set.
    /// </summary>
    public int LastCueCount { get; private set; }
    public int LastShaderCueCount { get; private set; }
    public int LastTimelineHash { get; private set; }
    public string LastTimelineSourceId { get; private set; }

    /// <summary>
    /// Returns false on blank JSON or a parse failure, before the authoring component is looked up
    /// or changed.
    /// </summary>
    public bool StartRuntimeTimeline(
        string timelineJson,
        string sourceId,
        LightBeamConfigSettings configSettings,
        string environmentId,
        float startTimeSec = 0f)
    {
        LastCueCount = 0;
        LastShaderCueCount = 0;
        LastTimelineHash = 0;
        // A blank id falls back to the default name; "  show1  " becomes "show1".
        LastTimelineSourceId = string.IsNullOrWhiteSpace(sourceId) ? "stage_light_timeline_runtime" : sourceId.Trim();

        if (string.IsNullOrWhiteSpace(timelineJson))
        {
            Debug.LogWarning("[StagelightEntitySystemRefactor/TimelineRuntime] Missing runtime timeline json.");
            return false;
        }

        // Empties both lists so that resolving the new timeline cannot leave cues from the
        // previous one in the lists.
        m_CueScratch.Clear();
        m_ShaderCueScratch.Clear();
      if (!ResolveTimelineCues(timelineJson, out var sourceHash))
        {
            Debug.LogWarning($"[StagelightEntitySystemRefactor/TimelineRuntime] Failed to parse runtime timeline. source={LastTimelineSourceId}");
            return false;
        }

        // Counts and hash are recorded only after the cues resolved successfully.
        LastCueCount = m_CueScratch.Count;
        LastShaderCueCount = m_ShaderCueScratch.Count;
        LastTimelineHash = sourceHash;

        // The authoring is configured before the new asset and cues are handed over, so it starts
        // playback at startTimeSec with the settings chosen for this call.
        var authoring = EnsureTimelineAuthoring();
        ConfigureAuthoring(authoring, configSettings, environmentId);
        ReplaceRuntimeTimelineAsset(timelineJson, LastTimelineSourceId);
        authoring.SetParsedTimelineJson(
            m_RuntimeTimelineAsset,
            LastTimelineSourceId,
          m_CueScratch,
                   m_ShaderCueScratch,
             sourceHash,
            startPlayback: true,
            pushNow: true,
            startTimeSec);
        return true;
    }

    /// <summary>
    /// Accepts a timeline that has only normal cues or only shader cues; it rejects one only when
    /// it is null or both lists are empty.
    /// </summary>
    public bool StartRuntimeTimeline(
        StageLightPreparedTimeline preparedTimeline,
        string sourceId,
        LightBeamConfigSettings configSettings,
        string environmentId,
        float startTimeSec = 0f)
    {
        LastCueCount = 0;
        LastShaderCueCount = 0;
        LastTimelineHash = 0;
        LastTimelineSourceId = string.IsNullOrWhiteSpace(sourceId) ? "stage_light_timeline_runtime" : sourceId.Trim();

        if (preparedTimeline == null || (preparedTimeline.Cues.Count == 0 && preparedTimeline.ShaderCues.Count == 0))
        {
            Debug.LogWarning("[StagelightEntitySystemRefactor/TimelineRuntime] Missing prepared runtime timeline.");
            return false;
        }

        Debug.LogWarning($"{DiagPrefix} TimelineRuntime.StartPrepared begin " +
                         $"object={name} active={isActiveAndEnabled} source={LastTimelineSourceId} " +
                         $"environment={environmentId ?? "<null>"} startTime={startTimeSec:F3} " +
                         $"cues={preparedTimeline.Cues.Count} shaderCues={preparedTimeline.ShaderCues.Count} " +
                         $"hash={preparedTimeline.SourceHash} cueArray={preparedTimeline.CueArray.IsCreated}:{preparedTimeline.CueArray.Length}");

        // Values come straight from the prepared timeline because no parsing happens on this path.
        LastCueCount = preparedTimeline.Cues.Count;
        LastShaderCueCount = preparedTimeline.ShaderCues.Count;
        LastTimelineHash = preparedTimeline.SourceHash;

        var authoring = EnsureTimelineAuthoring();
        ConfigureAuthoring(authoring, configSettings, environmentId);
        // No JSON exists on this path, so an asset left by an earlier JSON start is destroyed and
        // null is passed in its place.
        ClearRuntimeTimelineAsset();
        authoring.SetPreparedTimeline(
            null,
            LastTimelineSourceId,
            preparedTimeline,
            startPlayback: true,
            pushNow: true,
            startTimeSec);

        Debug.LogWarning($"{DiagPrefix} TimelineRuntime.StartPrepared end " +
                         $"object={name} authoringActive={authoring.isActiveAndEnabled} " +
                         $"enabledPlayback={authoring.enabledPlayback} " +
                         $"source={LastTimelineSourceId} hash={LastTimelineHash}");

        return true;
    }

    /// <summary>
    /// The out hash starts as the Fnv1a of the JSON text and is the cache lookup key. On a cache
    /// miss it is replaced by the hash that TryParse reports, which is also the key used to save
    /// the parsed cues.
    /// </summary>
    private bool ResolveTimelineCues(string timelineJson, out int sourceHash)
    {
        sourceHash = StageLightTimelineJsonModel.Fnv1a(timelineJson);
        if (StageLightTimelineCache.TryLoad(sourceHash, m_CueScratch, m_ShaderCueScratch))
            return true;

        if (!StageLightTimelineJsonModel.TryParse(timelineJson, m_CueScratch, m_ShaderCueScratch, out var parsedHash))
            return false;

        sourceHash = parsedHash;
        StageLightTimelineCache.Save(parsedHash, m_CueScratch, m_ShaderCueScratch);
        return true;
    }

    /// <summary>
    /// Looks for the authoring but never adds one, and resets the source id to null rather than to
    /// the default name.
    /// </summary>
    public void CleanupRuntime()
    {
        if (timelineAuthoring == null)
            timelineAuthoring = GetComponent<StageLightTimelineAuthoring>();

        if (timelineAuthoring != null)
            timelineAuthoring.CleanupRuntime();

        ClearRuntimeTimelineAsset();
        LastCueCount = 0;
        LastShaderCueCount = 0;
        LastTimelineHash = 0;
        LastTimelineSourceId = null;
    }

    /// <summary>
    /// Lookup order is the field, then GetComponent, then AddComponent, so the result is never
    /// null.
    /// </summary>
    private StageLightTimelineAuthoring EnsureTimelineAuthoring()
    {
        if (timelineAuthoring == null)
            timelineAuthoring = GetComponent<StageLightTimelineAuthoring>();

        if (timelineAuthoring == null)
            timelineAuthoring = gameObject.AddComponent<StageLightTimelineAuthoring>();

        return timelineAuthoring;
    }

    private void ConfigureAuthoring(
        StageLightTimelineAuthoring resolvedAuthoring,
        LightBeamConfigSettings configSettings,
        string environmentId)
    {
        // On a successful copy the prototype's beam config fields on the authoring are overwritten
        // by the assignments below. Its other copied settings remain in place.
        if (!m_CopiedPrototypeSettings && configSettings == null)
            m_CopiedPrototypeSettings = TryCopyPrototypeSettings(resolvedAuthoring);

        // Example: a null configSettings with a previously set field keeps that field; a non-null
        // value replaces it.
        lightBeamConfigSettings = configSettings != null ? configSettings : lightBeamConfigSettings;
        lightBeamConfigEnvironmentId = string.IsNullOrWhiteSpace(environmentId)
            ? lightBeamConfigEnvironmentId
            : environmentId.Trim();

        resolvedAuthoring.lightBeamConfigSettings = lightBeamConfigSettings;
        resolvedAuthoring.lightBeamConfigEnvironmentId = lightBeamConfigEnvironmentId;
        // These flags are forced on every start, whatever a copied prototype held.
        resolvedAuthoring.enabledPlayback = true;
        resolvedAuthoring.resetWhenDisabled = true;
        // Runtime owns explicit push so GameObject activation never pushes stale prototype JSON.
        resolvedAuthoring.pushOnEnable = false;
        // Edits to the timeline JSON also cause no push; pushes come only from the explicit calls
        // made here.
        resolvedAuthoring.pushWhenJsonChanges = false;
    }

    private bool TryCopyPrototypeSettings(StageLightTimelineAuthoring target)
    {
        // Includes inactive objects. The target itself and null entries are skipped, and settings
        // come from the first other authoring returned. Returns false when there is no other
        // authoring.
        var prototypes = FindObjectsOfType<StageLightTimelineAuthoring>(true);
        foreach (var prototype in prototypes)
        {
            if (prototype == null || prototype == target)
                continue;

            target.lightBeamConfigSettings = prototype.lightBeamConfigSettings;
            target.lightBeamConfigEnvironmentId = prototype.lightBeamConfigEnvironmentId;
            target.enabledPlayback = prototype.enabledPlayback;
            target.resetWhenDisabled = prototype.resetWhenDisabled;
            target.pushOnEnable = prototype.pushOnEnable;
            target.pushWhenJsonChanges = prototype.pushWhenJsonChanges;
            target.controlShaderTimeline = prototype.controlShaderTimeline;
            target.autoFindShaderEnvironmentController = prototype.autoFindShaderEnvironmentController;
            target.shaderEnvironmentController = prototype.shaderEnvironmentController;
            target.pushPerformanceProfile = prototype.pushPerformanceProfile;
            target.preferIndirectRendering = prototype.preferIndirectRendering;
            target.suppressLegacyRenderer = prototype.suppressLegacyRenderer;
            target.skipRuntimeMeshSyncForIndirectCompatibility = prototype.skipRuntimeMeshSyncForIndirectCompatibility;
            target.adaptiveBudget = prototype.adaptiveBudget;
            target.targetFrameRate = prototype.targetFrameRate;
            target.vSyncCount = prototype.vSyncCount;
            target.autoMatchAndroidVrRefreshRate = prototype.autoMatchAndroidVrRefreshRate;
            target.androidVrFallbackTargetFrameRate = prototype.androidVrFallbackTargetFrameRate;
            target.applyAndroidVrFoveatedRendering = prototype.applyAndroidVrFoveatedRendering;
            target.androidVrFoveatedRenderingLevel = prototype.androidVrFoveatedRenderingLevel;
            target.maxVisibleBeams = prototype.maxVisibleBeams;
            target.adaptiveMinVisibleBeams = prototype.adaptiveMinVisibleBeams;
            target.distanceCullScale = prototype.distanceCullScale;
            target.distanceCullMin = prototype.distanceCullMin;
            target.distanceCullMax = prototype.distanceCullMax;
            target.minProjectedRadiusPx = prototype.minProjectedRadiusPx;
            target.adaptiveHighMotionVisibleBudgetScale = prototype.adaptiveHighMotionVisibleBudgetScale;
            target.adaptiveHighMotionDistanceScale = prototype.adaptiveHighMotionDistanceScale;
            target.adaptiveMotionLerp = prototype.adaptiveMotionLerp;
            target.adaptivePosThreshold = prototype.adaptivePosThreshold;
            target.adaptiveRotThresholdDeg = prototype.adaptiveRotThresholdDeg;
            target.qualityTier = prototype.qualityTier;
            target.fragmentClipThreshold = prototype.fragmentClipThreshold;
            target.geometryRadiusScale = prototype.geometryRadiusScale;
            Debug.Log($"[StagelightEntitySystemRefactor/TimelineRuntime] Reused timeline settings from '{prototype.name}'.");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Destroys the old asset first. With blank JSON the field stays null.
    /// </summary>
    private void ReplaceRuntimeTimelineAsset(string timelineJson, string sourceId)
    {
        ClearRuntimeTimelineAsset();
        if (!string.IsNullOrWhiteSpace(timelineJson))
        {
            m_RuntimeTimelineAsset = new TextAsset(timelineJson)
            {
                name = string.IsNullOrWhiteSpace(sourceId) ? "stage_light_timeline_runtime" : sourceId.Trim()
            };
        }
    }

    private void ClearRuntimeTimelineAsset()
    {
        // Nothing to release when no asset exists, so cleanup can run repeatedly.
        if (m_RuntimeTimelineAsset == null)
            return;

        DestroyUnityObject(m_RuntimeTimelineAsset);
        m_RuntimeTimelineAsset = null;
    }

    private static void DestroyUnityObject(UnityEngine.Object target)
    {
        if (target == null)
            return;

        // Destroy is deferred and works in play mode, while edit mode needs DestroyImmediate.
        if (Application.isPlaying)
            UnityEngine.Object.Destroy(target);
        else
            UnityEngine.Object.DestroyImmediate(target);
    }
}
