/*
 * Callers can check the readiness flags before sending a timeline. Each setter takes raw JSON or a
 * prepared timeline, plus a start time in seconds and an optional source id, and reports success
 * as a bool.
 */
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    /// <summary>
    /// What a stage-light timeline is played on: the current environment, ready or not.
    /// </summary>
    public interface IStageLightTimelineTarget
    {
        bool IsStageLightTimelineTargetReady { get; }
        bool HasStageLightRuntimeLayout { get; }
        string CurrentStageLightEnvironmentId { get; }
        bool SetStageLightTimeline(string timelineJson, float startTimeSec, string sourceId = null);
        bool SetStageLightTimeline(StageLightPreparedTimeline preparedTimeline, float startTimeSec, string sourceId = null);
        bool SetTimeline(string timelineJson, float startTimeSec, string sourceId = null);
        void StopStageLightTimeline();
    }
}
