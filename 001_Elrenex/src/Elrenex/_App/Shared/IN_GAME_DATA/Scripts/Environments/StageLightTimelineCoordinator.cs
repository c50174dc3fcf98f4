/*
 * Routes stage light timeline requests, given as JSON or as a prepared timeline, to the current
 * environment controller. When there is no controller or the target is not ready, it keeps a
 * single pending request instead. The controller, readiness, layout presence and environment id
 * are read through constructor delegates, so each check reflects the moment it runs.
 * OnEnvironmentReady retries the pending request and shifts its start time by the realtime that
 * passed while it waited. A newer request replaces the pending one, which is cleared by stop,
 * invalidate, a missing layout or a successful forward.
 */
using System;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    /// <summary>
    /// Presentation boundary for Stage Light timeline requests.
    /// Callers ask for a timeline by current invariants; this class decides
    /// whether the target is ready, queues pending timelines, or forwards them
    /// to the current EnvironmentController.
    /// </summary>
    internal sealed class StageLightTimelineCoordinator : IStageLightTimelineTarget
    {
        private const string LogPrefix = "[STAGE_LIGHT_SYSTEM_RUNTIME]";
        private const string DiagPrefix = "[STAGE_LIGHT_LIFECYCLE_DIAG]";

        /// <summary>
        /// Any of these delegates may be null. A null delegate reads as no controller, not ready,
        /// no layout or no environment id.
        /// </summary>
        private readonly Func<IEnvironmentController> _controllerProvider;
        private readonly Func<bool> _isTargetReadyProvider;
        private readonly Func<bool> _hasRuntimeLayoutProvider;
        private readonly Func<string> _environmentIdProvider;

        /// <summary>
        /// There is one pending slot: queuing again overwrites every field, so only the latest
        /// request is kept until it is applied or cleared.
        /// </summary>
        private bool _hasPendingTimeline;
        private string _pendingTimelineJson;
        private StageLightPreparedTimeline _pendingPreparedTimeline;
        private string _pendingTimelineSourceId;
        private float _pendingTimelineStartTimeSec;
        private float _pendingTimelineQueuedRealtimeSec;

        public StageLightTimelineCoordinator(
            Func<IEnvironmentController> controllerProvider,
            Func<bool> isTargetReadyProvider,
            Func<bool> hasRuntimeLayoutProvider,
            Func<string> environmentIdProvider)
        {
            _controllerProvider = controllerProvider;
            _isTargetReadyProvider = isTargetReadyProvider;
            _hasRuntimeLayoutProvider = hasRuntimeLayoutProvider;
            _environmentIdProvider = environmentIdProvider;
        }

        public bool HasPendingTimeline => _hasPendingTimeline;
        /// <summary>
        /// Comparing with true turns a null delegate into false instead of a nullable result.
        /// </summary>
        public bool IsStageLightTimelineTargetReady => _isTargetReadyProvider?.Invoke() == true;
        public bool HasStageLightRuntimeLayout => _hasRuntimeLayoutProvider?.Invoke() == true;
        public string CurrentStageLightEnvironmentId => _environmentIdProvider?.Invoke();

        /// <summary>
        /// The diagnostic warning is always written, then any pending timeline is tried against the
        /// now-current environment.
        /// </summary>
        public void OnEnvironmentReady()
        {
            Debug.LogWarning($"{DiagPrefix} TimelineCoordinator.OnEnvironmentReady " +
                             $"pending={_hasPendingTimeline} targetReady={IsStageLightTimelineTargetReady} " +
                             $"layoutReady={HasStageLightRuntimeLayout} environment={CurrentStageLightEnvironmentId ?? "<null>"}");
            TryApplyPendingTimelineToCurrentEnvironment();
        }

        /// <summary>
        /// The public overloads pass null for the other payload, so the private method sees exactly
        /// one kind of timeline.
        /// </summary>
        public bool SetStageLightTimeline(string timelineJson, float startTimeSec, string sourceId = null)
        {
            return SetStageLightTimeline(timelineJson, null, startTimeSec, sourceId);
        }

        public bool SetStageLightTimeline(
            StageLightPreparedTimeline preparedTimeline,
            float startTimeSec,
            string sourceId = null)
        {
            return SetStageLightTimeline(null, preparedTimeline, startTimeSec, sourceId);
        }

        /// <summary>
        /// The outcomes are checked in order. With no controller or an unready target, the request
        /// is queued and true is returned, unless both payloads are empty. With a ready target but
        /// no runtime layout, any pending request is dropped and false is returned. Otherwise the
        /// pending slot is cleared and the request goes straight to the controller, whose result is
        /// returned, with a prepared timeline taking precedence over JSON.
        /// </summary>
        private bool SetStageLightTimeline(
            string timelineJson,
            StageLightPreparedTimeline preparedTimeline,
            float startTimeSec,
            string sourceId)
        {
            var controller = _controllerProvider?.Invoke();
            Debug.LogWarning($"{DiagPrefix} TimelineCoordinator.SetStageLightTimeline " +
                             $"controllerNull={controller == null} targetReady={IsStageLightTimelineTargetReady} " +
                             $"layoutReady={HasStageLightRuntimeLayout} environment={CurrentStageLightEnvironmentId ?? "<null>"} " +
                             $"source={ResolveSourceId(sourceId)} startTime={Mathf.Max(0f, startTimeSec):F3} " +
                             $"prepared={preparedTimeline != null} jsonEmpty={string.IsNullOrWhiteSpace(timelineJson)}");

            if (controller == null || !IsStageLightTimelineTargetReady)
            {
                if (!QueuePendingTimeline(timelineJson, preparedTimeline, startTimeSec, sourceId))
                    return false;

                LogHelper.LogWarning(
                    $"{LogPrefix} SetTimeline queued in StageLightTimelineCoordinator: current environment not ready. " +
                    $"source={ResolveSourceId(sourceId)} startTime={Mathf.Max(0f, startTimeSec):F3}");
                return true;
            }

            if (!HasStageLightRuntimeLayout)
            {
                // An earlier queued request is discarded here as well, because a target without a
                // layout cannot take it either.
                ClearPendingTimeline();
                LogHelper.LogWarning(
                    $"{LogPrefix} SetTimeline rejected: current environment has no runtime stage light layout. " +
                    $"environment={CurrentStageLightEnvironmentId ?? "<null>"} source={ResolveSourceId(sourceId)}");
                return false;
            }

            // Clearing before forwarding keeps an older queued request from being applied over
            // this newer one on the next OnEnvironmentReady.
            ClearPendingTimeline();
            return preparedTimeline == null
                ? controller.SetStageLightTimeline(timelineJson, startTimeSec, sourceId)
                : controller.SetStageLightTimeline(preparedTimeline, startTimeSec, sourceId);
        }

        /// <summary>
        /// This is a JSON-only alias that follows the same queuing rules.
        /// </summary>
        public bool SetTimeline(string timelineJson, float startTimeSec, string sourceId = null)
        {
            return SetStageLightTimeline(timelineJson, startTimeSec, sourceId);
        }

        /// <summary>
        /// The pending request is dropped first, so a request queued before the stop cannot be
        /// applied when the environment later becomes ready.
        /// </summary>
        public void StopStageLightTimeline()
        {
            ClearPendingTimeline();
            _controllerProvider?.Invoke()?.StopStageLightTimeline();
        }

        /// <summary>
        /// Drops only the pending request and leaves any timeline already running on the controller
        /// alone.
        /// </summary>
        public void InvalidatePendingTimeline()
        {
            ClearPendingTimeline();
        }

        private bool QueuePendingTimeline(
            string timelineJson,
            StageLightPreparedTimeline preparedTimeline,
            float startTimeSec,
            string sourceId)
        {
            // A request needs a prepared timeline or non-blank JSON. An empty request is refused
            // and leaves an existing pending request in place.
            if (preparedTimeline == null && string.IsNullOrWhiteSpace(timelineJson))
            {
                LogHelper.LogWarning($"{LogPrefix} SetTimeline rejected: empty timeline json.");
                return false;
            }

            _hasPendingTimeline = true;
            _pendingTimelineJson = timelineJson;
            _pendingPreparedTimeline = preparedTimeline;
            _pendingTimelineSourceId = ResolveSourceId(sourceId);
            // A negative start time is stored as 0, and the realtime stamp lets the apply step add
            // the time spent waiting.
            _pendingTimelineStartTimeSec = Mathf.Max(0f, startTimeSec);
            _pendingTimelineQueuedRealtimeSec = Time.realtimeSinceStartup;
            return true;
        }

        private void ClearPendingTimeline()
        {
            _hasPendingTimeline = false;
            _pendingTimelineJson = null;
            _pendingPreparedTimeline = null;
            _pendingTimelineSourceId = null;
            _pendingTimelineStartTimeSec = 0f;
            _pendingTimelineQueuedRealtimeSec = 0f;
        }

        /// <summary>
        /// Returns without changes unless a request is pending and both the target and the
        /// controller are ready, leaving the request for a later call; a ready target with no
        /// layout drops it.
        /// </summary>
        private void TryApplyPendingTimelineToCurrentEnvironment()
        {
            if (!_hasPendingTimeline)
                return;

            var controller = _controllerProvider?.Invoke();
            if (!IsStageLightTimelineTargetReady || controller == null)
                return;

            if (!HasStageLightRuntimeLayout)
            {
                LogHelper.LogWarning(
                    $"{LogPrefix} Drop pending timeline: current environment has no runtime stage light layout. " +
                    $"environment={CurrentStageLightEnvironmentId ?? "<null>"} source={_pendingTimelineSourceId}");
                ClearPendingTimeline();
                return;
            }

            // For example, a request queued at realtime 20.0 with a start of 3.0 and applied at
            // 24.5 starts at 3.0 + 4.5 = 7.5 seconds. A clock reading earlier than the stamp
            // counts as 0 elapsed.
            var elapsed = Mathf.Max(0f, Time.realtimeSinceStartup - _pendingTimelineQueuedRealtimeSec);
            var runtimeStartTime = Mathf.Max(0f, _pendingTimelineStartTimeSec + elapsed);
            var applied = _pendingPreparedTimeline != null
                ? controller.SetStageLightTimeline(_pendingPreparedTimeline, runtimeStartTime, _pendingTimelineSourceId)
                : controller.SetStageLightTimeline(_pendingTimelineJson, runtimeStartTime, _pendingTimelineSourceId);
            Debug.LogWarning($"{DiagPrefix} TimelineCoordinator.ApplyPending result={applied} " +
                             $"environment={CurrentStageLightEnvironmentId ?? "<null>"} " +
                             $"source={_pendingTimelineSourceId} startTime={runtimeStartTime:F3} " +
                             $"prepared={_pendingPreparedTimeline != null}");

            // A failed apply keeps the request pending, so the next OnEnvironmentReady retries it
            // with a start time measured from the original queue stamp.
            if (!applied)
            {
                LogHelper.LogWarning(
                    $"{LogPrefix} Pending timeline apply failed. environment={CurrentStageLightEnvironmentId ?? "<null>"} source={_pendingTimelineSourceId}");
                return;
            }

            LogHelper.LogWarning(
                $"{LogPrefix} Pending timeline forwarded to EnvironmentController. environment={CurrentStageLightEnvironmentId ?? "<null>"} " +
                $"source={_pendingTimelineSourceId} startTime={runtimeStartTime:F3}");
            ClearPendingTimeline();
        }

        /// <summary>
        /// Applied when storing a pending request and in log text; the direct forward passes the
        /// caller's sourceId to the controller unchanged.
        /// </summary>
        private static string ResolveSourceId(string sourceId)
        {
            return string.IsNullOrWhiteSpace(sourceId) ? "ui_timeline" : sourceId.Trim();
        }
    }
}
