using System;
using System.Threading.Tasks;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    /// <summary>
    /// Builds and tears down an environment's categories and stage-light runtime, and plays
    /// timelines on it.
    /// </summary>
    public interface IEnvironmentController
    {
        Task InitializeAsync(EnvironmentManager environmentManager, Transform parent, Action onComplete = null);
        Task ShutdownAsync(Action onComplete = null);
        void SetMusicPlaybackState(bool isPlaying);
        bool SetStageLightTimeline(string timelineJson, float startTimeSec, string sourceId = null);
        bool SetStageLightTimeline(StageLightPreparedTimeline preparedTimeline, float startTimeSec, string sourceId = null);
        void StopStageLightTimeline();
    }
}
