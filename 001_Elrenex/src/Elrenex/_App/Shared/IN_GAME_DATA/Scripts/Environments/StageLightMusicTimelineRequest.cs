/*
 * Holds one pending music timeline request: playlist and song ids, a source id, either raw
 * timeline JSON or a prepared timeline, and the realtime at which it was queued. Queue resets the
 * payload and start time and records the time. SetTimelineJson attaches the payload later, CanLoad
 * and MatchesSong decide whether the request can be used, and Clear returns every field to its
 * empty value.
 */
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    /// <summary>
    /// Stage Light-owned request state for pending music timelines.
    /// It keeps just enough identifiers for the owner presentation to wait and
    /// apply the cached per-song timeline after the current environment is ready.
    /// </summary>
    internal sealed class StageLightMusicTimelineRequest
    {
        public bool HasPending { get; private set; }
        public string TimelineJson { get; private set; }
        public StageLightPreparedTimeline PreparedTimeline { get; private set; }
        public string SourceId { get; private set; }
        public string SongId { get; private set; }
        public string PlaylistId { get; private set; }
        public float StartTimeSec { get; private set; }
        public float QueuedRealtimeSec { get; private set; }

        /// <summary>
        /// True only when a request is queued and both the playlist id and the song id are
        /// non-blank.
        /// </summary>
        public bool CanLoad =>
            HasPending &&
            !string.IsNullOrWhiteSpace(PlaylistId) &&
            !string.IsNullOrWhiteSpace(SongId);

        public void Queue(string playlistId, string songId, string sourceId)
        {
            HasPending = true;
            TimelineJson = null;
            PreparedTimeline = null;
            PlaylistId = playlistId;
            SongId = songId;
            SourceId = ResolveSourceId(sourceId);
            StartTimeSec = 0f;
            QueuedRealtimeSec = Time.realtimeSinceStartup;
        }

        public void SetTimelineJson(string timelineJson, StageLightPreparedTimeline preparedTimeline = null)
        {
            // A prepared timeline takes precedence: when one is given the JSON is dropped, so at
            // most one of the two is set.
            TimelineJson = preparedTimeline != null ? null : timelineJson;
            PreparedTimeline = preparedTimeline;
        }

        public bool MatchesSong(string songId)
        {
            // The comparison is ordinal and case sensitive, and a blank argument never matches.
            return HasPending &&
                   !string.IsNullOrWhiteSpace(songId) &&
                   string.Equals(songId, SongId, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Adds the realtime seconds since Queue to StartTimeSec and clamps negatives to 0.
        /// StartTimeSec is only ever set to 0, so a request queued at 10.0 and read at 12.5 gives
        /// 2.5.
        /// </summary>
        public float ResolveQueuedElapsedStartTime()
        {
            var elapsed = Mathf.Max(0f, Time.realtimeSinceStartup - QueuedRealtimeSec);
            return Mathf.Max(0f, StartTimeSec + elapsed);
        }

        public void Clear()
        {
            HasPending = false;
            TimelineJson = null;
            PreparedTimeline = null;
            SourceId = null;
            SongId = null;
            PlaylistId = null;
            StartTimeSec = 0f;
            QueuedRealtimeSec = 0f;
        }

        /// <summary>
        /// A null or blank source id becomes "ui_timeline"; any other id is trimmed, so "  song  "
        /// becomes "song".
        /// </summary>
        private static string ResolveSourceId(string sourceId)
        {
            return string.IsNullOrWhiteSpace(sourceId) ? "ui_timeline" : sourceId.Trim();
        }
    }
}
