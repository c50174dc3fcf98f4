/*
 * Keeps a stage light timeline in step with the networked music player. Network audio events and
 * timeline download events lead to a request for the playing song; that song's timeline JSON is
 * loaded and parsed, and the result goes to a stage light target with a start time taken from the
 * network playback clock or seek percent. Each request takes a new value of a shared version
 * counter, and every asynchronous step re-checks that value and the network's current song before
 * it continues, so a newer play, seek, pause or stop turns older loads into no-ops. Timelines can
 * also be parsed ahead of time when a play is requested or a download finishes, and are kept per
 * song for the later load to reuse. Callers enable events or call OnEnvironmentReady once the
 * target exists, and call Dispose to drop the subscriptions.
 */
using System;
using System.Collections.Generic;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using Elrenex.Core.Log;
using Elrenex.Shared.Datas;
using UnityEngine;
using System.Diagnostics;
using DownloadStatus = Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts.DownloadStatus;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    /// <summary>
    /// Holds one pending timeline request at a time. The request stays pending until the target
    /// accepts it or something clears it: a newer request, an invalidation, a download for a song
    /// the network is no longer playing, or an environment without a stage light layout.
    /// </summary>
    public sealed class StageLightMusicSyncCoordinator : IDisposable
    {
        private const string LogPrefix = "[STAGE_LIGHT_SYSTEM_RUNTIME]";
        private const string DiagPrefix = "[STAGE_LIGHT_LIFECYCLE_DIAG]";

        /// <summary>
        /// Receives the prepared timeline. It may be null, in which case readiness reads as false
        /// and nothing is applied.
        /// </summary>
        private readonly IStageLightTimelineTarget _target;
        /// <summary>
        /// Called on each lookup rather than cached, so a storage that is created or replaced later
        /// is picked up. A null provider or a null result means lookups find nothing.
        /// </summary>
        private readonly Func<PlaylistDataStorage> _playlistDataStorageProvider;
        /// <summary>
        /// Invoked when a stop arrives while a late-join check is still waiting on the network
        /// state.
        /// </summary>
        private readonly Action _onInitialNetworkStateResolvedWithoutSong;
        /// <summary>
        /// Receives true when a valid play event arrives and false on pause or stop.
        /// OnEnvironmentReady also reports the manager's current IsPlaying here.
        /// </summary>
        private readonly Action<bool> _onMusicPlaybackStateChanged;

        /// <summary>
        /// Generation counter raised by every new request and every invalidation; loads capture it
        /// and quit once it has moved. It starts at 0 and is raised before first use, so real
        /// requests are numbered from 1 and 0 can mark that no load is running.
        /// </summary>
        private int _requestVersion;
        /// <summary>
        /// Lets the unsubscribe step skip work when nothing was bound. The subscribe step removes
        /// its handlers first, so it does not depend on this flag.
        /// </summary>
        private bool _eventsSubscribed;
        /// <summary>
        /// True while a late join waits for the network manager to report a state.
        /// HasPendingTimeline counts this as a pending timeline.
        /// </summary>
        private bool _waitingForInitialNetworkState;
        /// <summary>
        /// Together with _loadingTimelineSongId, marks the load that is currently running, so a
        /// second trigger for the same version and song does not start a parallel load.
        /// </summary>
        private int _loadingTimelineRequestVersion;
        private string _loadingTimelineSongId;
        /// <summary>
        /// Song id and playback version of the last accepted play event; a new event that repeats
        /// both is dropped. Reset to null and -1 on pause, stop, seek and environment readiness.
        /// </summary>
        private string _lastHandledNetworkPlaySongId;
        private int _lastHandledNetworkPlayVersion = -1;
        /// <summary>
        /// The single storage whose download event is bound, kept so the handler can later be
        /// removed from that same instance.
        /// </summary>
        private PlaylistTimelineStorage _subscribedTimelineStorage;
        /// <summary>
        /// The queued request: playlist, song and source id, plus its JSON or prepared timeline
        /// once loaded.
        /// </summary>
        private readonly StageLightMusicTimelineRequest _pendingTimeline = new StageLightMusicTimelineRequest();
        /// <summary>
        /// Prewarm tasks keyed by song id. A restarted prewarm overwrites the older entry for that
        /// song.
        /// </summary>
        private readonly Dictionary<string, TimelinePrewarmEntry> _timelinePrewarmBySongId = new Dictionary<string, TimelinePrewarmEntry>();

        /// <summary>
        /// Only stores the collaborators. No events are bound until
        /// SetNetworkAudioEventsEnabled(true) or OnEnvironmentReady runs.
        /// </summary>
        public StageLightMusicSyncCoordinator(
            IStageLightTimelineTarget target,
            Func<PlaylistDataStorage> playlistDataStorageProvider,
            Action onInitialNetworkStateResolvedWithoutSong,
            Action<bool> onMusicPlaybackStateChanged)
        {
            _target = target;
            _playlistDataStorageProvider = playlistDataStorageProvider;
            _onInitialNetworkStateResolvedWithoutSong = onInitialNetworkStateResolvedWithoutSong;
            _onMusicPlaybackStateChanged = onMusicPlaybackStateChanged;
        }

        /// <summary>
        /// Also true while a late-join check waits on the network state, even though nothing is
        /// queued yet.
        /// </summary>
        public bool HasPendingTimeline => _pendingTimeline.HasPending || _waitingForInitialNetworkState;

        /// <summary>
        /// Asks the scene's NetworkAudioManager each time. It is false when no manager exists or
        /// its current song id is blank.
        /// </summary>
        public bool HasCurrentNetworkSong => TryGetCurrentNetworkSongId(out _);

        /// <summary>
        /// Turning on binds the network audio events and the download event of the current timeline
        /// storage. Turning off drops only the network audio events; the storage binding stays
        /// until Dispose.
        /// </summary>
        public void SetNetworkAudioEventsEnabled(bool enabled)
        {
            if (enabled)
            {
                SubscribeNetworkAudioEvents();
                AttachTimelineStorageDownloadEvent(GetPlaylistTimelineStorage());
                return;
            }

            UnsubscribeNetworkAudioEvents();
        }

        /// <summary>
        /// Called when the target's stage light environment is ready. A timeline queued while the
        /// target was not ready is applied first. Then, if the network is playing a song and
        /// nothing is still pending, a fresh request is made for that song, so a late joiner gets
        /// lights that match the current position.
        /// </summary>
        public void OnEnvironmentReady(bool suppressLateJoinRequest = false)
        {
            SubscribeNetworkAudioEvents();
            // Gives a timeline that finished loading while the target was not ready its retry. If
            // the target accepts it, the pending slot is cleared and the late-join request below
            // can run.
            TryApplyPendingTimelineToTarget();

            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            Debug.LogWarning(DiagPrefix + " MusicSync.OnEnvironmentReady " +
                             $"suppress={suppressLateJoinRequest} " +
                             $"pendingAfterApply={_pendingTimeline.HasPending} " +
                             $"waitingInitial={_waitingForInitialNetworkState} " +
                             $"targetReady={_target?.IsStageLightTimelineTargetReady ?? false} " +
                             $"layoutReady={_target?.HasStageLightRuntimeLayout ?? false} " +
                             $"environment={_target?.CurrentStageLightEnvironmentId ?? "<null>"} " +
                             $"networkFound={networkAudioManager != null} " +
                             $"networkPlaying={networkAudioManager?.IsPlaying.ToString() ?? "<null>"} " +
                             $"currentSong={networkAudioManager?.CurrentSongId.ToString() ?? "<null>"} " +
                             $"playbackVersion={networkAudioManager?.PlaybackVersion.ToString() ?? "<null>"} " +
                             $"lastHandled={_lastHandledNetworkPlaySongId ?? "<null>"}:{_lastHandledNetworkPlayVersion} " +
                             $"loading={_loadingTimelineSongId ?? "<null>"}:{_loadingTimelineRequestVersion}");

            if (networkAudioManager != null)
            {
                // Reports the live state right away, so listeners do not have to wait for the next
                // play or stop event.
                _onMusicPlaybackStateChanged?.Invoke(networkAudioManager.IsPlaying);
            }

            // Forgets the last handled play. A play event for the same song and playback version
            // after this point is then treated as new rather than as a duplicate.
            ClearHandledNetworkPlay();

            // Needs a manager that is found, playing and holding a non-blank song id. A paused
            // song does not trigger a late-join request.
            var hasNetworkPlayingSong =
                networkAudioManager != null &&
                networkAudioManager.IsPlaying &&
                !string.IsNullOrWhiteSpace(networkAudioManager.CurrentSongId.ToString());
            var shouldRequestCurrentSong = hasNetworkPlayingSong && (!suppressLateJoinRequest || TryGetCurrentNetworkSongId(out _));
            Debug.LogWarning(DiagPrefix + " MusicSync.OnEnvironmentReadyRequestDecision " +
                             $"shouldRequestCurrentSong={shouldRequestCurrentSong} " +
                             $"hasPlayingNetworkSong={hasNetworkPlayingSong} " +
                             $"pending={_pendingTimeline.HasPending} " +
                             $"suppress={suppressLateJoinRequest}");
            // A request still pending after the apply attempt above, such as one waiting for a
            // start time, is kept rather than replaced.
            if (!_pendingTimeline.HasPending && shouldRequestCurrentSong)
            {
                LogHelper.LogWarning(LogPrefix + " LateJoin check after stage light builder ready. " +
                                    BuildNetworkTimelineDebugSummary(null));

                if (networkAudioManager == null)
                {
                    _waitingForInitialNetworkState = true;
                    LogHelper.LogWarning(LogPrefix + " LateJoin wait: NetworkAudioManager has not spawned yet.");
                    return;
                }

                _waitingForInitialNetworkState = false;
                // Goes through RequestTimelineForSong with the source
                // "environment_ready:<songId>", which raises the request version.
                RequestTimelineForCurrentNetworkSong("environment_ready");
            }
        }

        /// <summary>
        /// Invalidates before stopping, so a load that finishes afterwards sees a changed version
        /// and cannot restart the timeline that was just stopped.
        /// </summary>
        public void StopTimeline()
        {
            InvalidatePendingTimeline();
            _target?.StopStageLightTimeline();
        }

        /// <summary>
        /// Raising the version makes every in-flight load fail its staleness check at its next
        /// await point. The pending slot and any late-join wait are dropped as well.
        /// </summary>
        public void InvalidatePendingTimeline()
        {
            _requestVersion++;
            _waitingForInitialNetworkState = false;
            ClearPendingTimeline();
        }

        /// <summary>
        /// Removes both kinds of subscription and invalidates in-flight loads. It does not stop the
        /// target's timeline.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeNetworkAudioEvents();
            DetachTimelineStorageDownloadEvent();
            InvalidatePendingTimeline();
        }

        /// <summary>
        /// Each handler is removed before it is added, which keeps exactly one registration even
        /// when this runs several times, because removing an absent delegate does nothing. The
        /// events are static on NetworkAudioManager, so binding works before any manager object
        /// exists.
        /// </summary>
        private void SubscribeNetworkAudioEvents()
        {
            NetworkAudioManager.OnSongPlayed -= OnNetworkSongPlayed;
            NetworkAudioManager.OnSongPlayRequested -= OnNetworkSongPlayRequested;
            NetworkAudioManager.OnSongSeeked -= OnNetworkSongSeeked;
            NetworkAudioManager.OnSongPaused -= OnNetworkSongPaused;
            NetworkAudioManager.OnSongStopped -= OnNetworkSongStopped;

            NetworkAudioManager.OnSongPlayed += OnNetworkSongPlayed;
            NetworkAudioManager.OnSongPlayRequested += OnNetworkSongPlayRequested;
            NetworkAudioManager.OnSongSeeked += OnNetworkSongSeeked;
            NetworkAudioManager.OnSongPaused += OnNetworkSongPaused;
            NetworkAudioManager.OnSongStopped += OnNetworkSongStopped;
            _eventsSubscribed = true;
            Debug.LogWarning(DiagPrefix + " MusicSync.SubscribeNetworkAudioEvents rebound");
        }

        /// <summary>
        /// Skips the removal when the flag shows this instance bound nothing.
        /// </summary>
        private void UnsubscribeNetworkAudioEvents()
        {
            if (!_eventsSubscribed)
            {
                return;
            }

            NetworkAudioManager.OnSongPlayed -= OnNetworkSongPlayed;
            NetworkAudioManager.OnSongPlayRequested -= OnNetworkSongPlayRequested;
            NetworkAudioManager.OnSongSeeked -= OnNetworkSongSeeked;
            NetworkAudioManager.OnSongPaused -= OnNetworkSongPaused;
            NetworkAudioManager.OnSongStopped -= OnNetworkSongStopped;
            _eventsSubscribed = false;
        }

        /// <summary>
        /// A pause ends the lights. The play record is reset so that resuming the same song counts
        /// as a new play, listeners receive false, and the timeline is stopped with any load
        /// invalidated.
        /// </summary>
        private void OnNetworkSongPaused()
        {
            _waitingForInitialNetworkState = false;
            ClearHandledNetworkPlay();
            _onMusicPlaybackStateChanged?.Invoke(false);
            StopTimeline();
        }

        /// <summary>
        /// Works like a pause but also settles a late-join wait. The flag is read before it is
        /// cleared, and if it was set, the no-song callback runs after the timeline has been
        /// stopped.
        /// </summary>
        private void OnNetworkSongStopped()
        {
            var wasWaitingForInitialState = _waitingForInitialNetworkState;
            _waitingForInitialNetworkState = false;
            ClearHandledNetworkPlay();
            _onMusicPlaybackStateChanged?.Invoke(false);
            StopTimeline();

            if (wasWaitingForInitialState)
            {
                LogHelper.LogWarning(LogPrefix + " LateJoin resolved: network state has no current song.");
                _onInitialNetworkStateResolvedWithoutSong?.Invoke();
            }
        }

        /// <summary>
        /// Fires before playback begins, so the timeline can be parsed ahead of the play event.
        /// Blank ids are ignored.
        /// </summary>
        private void OnNetworkSongPlayRequested(string songId)
        {
            if (string.IsNullOrWhiteSpace(songId))
            {
                return;
            }

            LogHelper.LogWarning(LogPrefix + " Timeline prewarm requested. song=" + songId);
            PrewarmTimelineForSong(songId, "network_prewarm:" + songId);
        }

        /// <summary>
        /// Starts or reuses a background parse of the song's timeline without queuing it for the
        /// target. It skips songs not found in any world playlist and does nothing when the
        /// timeline storage does not exist yet.
        /// </summary>
        public void PrewarmTimelineForSong(string songId, string sourceId = null)
        {
            if (string.IsNullOrWhiteSpace(songId))
            {
                return;
            }

            var playlistId = FindPlaylistIdForSong(songId);
            if (string.IsNullOrEmpty(playlistId))
            {
                LogHelper.LogWarning(LogPrefix + " Timeline prewarm skipped: playlist not found. song=" + songId);
                return;
            }

            var timelineStorage = GetPlaylistTimelineStorage();
            if (timelineStorage == null)
            {
                LogHelper.LogWarning(LogPrefix + " Timeline prewarm skipped: timeline storage not ready. song=" + songId);
                return;
            }

            // Binding here means a timeline that is still downloading gets prewarmed again once
            // its download succeeds.
            AttachTimelineStorageDownloadEvent(timelineStorage);
            GetOrStartTimelinePrewarm(playlistId, songId, timelineStorage, sourceId);
        }

        /// <summary>
        /// A seek on a song that is stopped or paused stops the lights. Otherwise the song is
        /// requested again with the source "network_seek:&lt;songId&gt;", so its start time is
        /// taken from the seek percent first.
        /// </summary>
        private void OnNetworkSongSeeked(float seekPercent)
        {
            var hasCurrentSong = TryGetCurrentNetworkPlaybackState(out var currentSongId, out var isPlaying);
            if (!hasCurrentSong || !isPlaying)
            {
                Debug.LogWarning(DiagPrefix + " MusicSync.OnSongSeeked stop_while_not_playing " +
                                 $"song={currentSongId ?? "<null>"} isPlaying={isPlaying} percent={seekPercent:F6}");
                StopTimeline();
                return;
            }

            // Clearing the play record lets a play event that follows the seek, for the same song
            // and version, be accepted.
            ClearHandledNetworkPlay();
            RequestTimelineForCurrentNetworkSong("network_seek");
        }

        /// <summary>
        /// Handles the usual case of a song starting on the network. Any play event ends a
        /// late-join wait. A valid one reports playback as true before the duplicate checks, so
        /// listeners hear it even when no new request is made.
        /// </summary>
        private void OnNetworkSongPlayed(TracksData track)
        {
            _waitingForInitialNetworkState = false;
            Debug.LogWarning(DiagPrefix + " MusicSync.OnSongPlayed " +
                             $"track={track?.songId ?? "<null>"} " +
                             $"playbackVersion={GetCurrentNetworkPlaybackVersion()} " +
                             $"lastHandled={_lastHandledNetworkPlaySongId ?? "<null>"}:{_lastHandledNetworkPlayVersion} " +
                             $"pending={_pendingTimeline.HasPending} " +
                             $"loading={_loadingTimelineSongId ?? "<null>"}");
            if (track == null || string.IsNullOrEmpty(track.songId))
            {
                return;
            }

            _onMusicPlaybackStateChanged?.Invoke(true);

            var playbackVersion = GetCurrentNetworkPlaybackVersion();
            // Example: song "a" is accepted at playback version 4. A second event for "a" at
            // version 4 is dropped, while version 5 or a different song passes. Before any play
            // the record is null, so nothing matches.
            if (string.Equals(_lastHandledNetworkPlaySongId, track.songId, StringComparison.Ordinal) &&
                _lastHandledNetworkPlayVersion == playbackVersion)
            {
                LogHelper.LogWarning(LogPrefix + " Duplicate network play ignored. " +
                                    $"song={track.songId} playbackVersion={playbackVersion}");
                return;
            }

            // An event is also dropped when the same song is already queued or loading, so the
            // repeat does not throw that work away by starting a new version.
            if (_pendingTimeline.MatchesSong(track.songId) ||
                string.Equals(_loadingTimelineSongId, track.songId, StringComparison.Ordinal))
            {
                LogHelper.LogWarning(LogPrefix + " Duplicate network play ignored while timeline request is active. " +
                                    "song=" + track.songId);
                return;
            }

            // Recorded before the request, so further events for this song and version are
            // filtered out while it loads.
            _lastHandledNetworkPlaySongId = track.songId;
            _lastHandledNetworkPlayVersion = playbackVersion;
            RequestTimelineForSong(track.songId, "network_play:" + track.songId);
        }

        private void ClearHandledNetworkPlay()
        {
            _lastHandledNetworkPlaySongId = null;
            _lastHandledNetworkPlayVersion = -1;
        }

        /// <summary>
        /// Returns -1 when no manager exists, the same value the play record holds when empty.
        /// </summary>
        private static int GetCurrentNetworkPlaybackVersion()
        {
            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            return networkAudioManager != null ? networkAudioManager.PlaybackVersion : -1;
        }

        /// <summary>
        /// Takes the song from the network manager rather than from an event argument. A blank song
        /// skips the request and leaves existing state untouched.
        /// </summary>
        private void RequestTimelineForCurrentNetworkSong(string reason)
        {
            TryGetCurrentNetworkSongId(out var songId);

            if (string.IsNullOrWhiteSpace(songId))
            {
                LogHelper.LogWarning(LogPrefix + " Current network song timeline request skipped: no current song. " +
                                    "reason=" + reason);
                return;
            }

            LogHelper.LogWarning(LogPrefix + " Current network song timeline request. " +
                                "reason=" + reason + " " +
                                BuildNetworkTimelineDebugSummary(songId));
            RequestTimelineForSong(songId, reason + ":" + songId);
        }

        /// <summary>
        /// Looks the manager up on each call and reads its current song id as a string. A blank id
        /// counts as no song.
        /// </summary>
        private static bool TryGetCurrentNetworkSongId(out string currentSongId)
        {
            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            currentSongId = networkAudioManager != null ? networkAudioManager.CurrentSongId.ToString() : null;
            return !string.IsNullOrWhiteSpace(currentSongId);
        }

        /// <summary>
        /// isPlaying is false when no manager is found. The return value shows only whether a song
        /// id exists, so callers test isPlaying separately.
        /// </summary>
        private static bool TryGetCurrentNetworkPlaybackState(out string currentSongId, out bool isPlaying)
        {
            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            currentSongId = networkAudioManager != null ? networkAudioManager.CurrentSongId.ToString() : null;
            isPlaying = networkAudioManager != null && networkAudioManager.IsPlaying;
            return !string.IsNullOrWhiteSpace(currentSongId);
        }

        /// <summary>
        /// Starts a new request for a song and source. The version is raised and the old pending
        /// request dropped before any lookup, so even a request that fails on playlist or storage
        /// cancels earlier work. On success the request is queued and a load starts at once; the
        /// download binding lets a later successful download start another load for it.
        /// </summary>
        private void RequestTimelineForSong(string songId, string sourceId)
        {
            if (string.IsNullOrWhiteSpace(songId))
            {
                return;
            }

            var requestVersion = BeginTimelineRequest();
            // A song missing from every world playlist ends the request here, after the older
            // pending work was already cancelled.
            var playlistId = FindPlaylistIdForSong(songId);
            Debug.LogWarning(DiagPrefix + " MusicSync.RequestTimelineForSong " +
                             $"version={requestVersion} song={songId} playlist={playlistId ?? "<null>"} " +
                             "source=" + (sourceId ?? "<null>") + " " +
                             $"targetReady={_target?.IsStageLightTimelineTargetReady ?? false} " +
                             $"layoutReady={_target?.HasStageLightRuntimeLayout ?? false} " +
                             "environment=" + (_target?.CurrentStageLightEnvironmentId ?? "<null>"));
            if (string.IsNullOrEmpty(playlistId))
            {
                Debug.LogWarning("[StageLightMusicSyncCoordinator] Could not find playlistId for songId: " + songId);
                return;
            }

            var timelineStorage = GetPlaylistTimelineStorage();
            if (timelineStorage == null)
            {
                LogHelper.LogWarning(LogPrefix + " Timeline request rejected: PlaylistTimelineStorage not ready. song=" + songId);
                return;
            }

            AttachTimelineStorageDownloadEvent(timelineStorage);
            QueuePendingTimelineRequest(playlistId, songId, sourceId);

            // Read only for the log lines that follow.
            var requestStatus = timelineStorage.GetStatusForSong(songId);
            Debug.LogWarning(DiagPrefix + " MusicSync.TimelineStorageStatus " +
                             $"version={requestVersion} song={songId} status={requestStatus} " +
                             $"storageReady={timelineStorage != null}");
            LogHelper.LogWarning(LogPrefix + " Timeline request. " +
                                $"song={songId} status={requestStatus} source={sourceId} " +
                                $"targetReady={_target?.IsStageLightTimelineTargetReady ?? false} " +
                                $"layoutReady={_target?.HasStageLightRuntimeLayout ?? false} " +
                                BuildNetworkTimelineDebugSummary(songId));
            // Not awaited. The async method checks for staleness itself and logs its own failures.
            LoadPendingTimelineAsync(requestVersion);
        }

        private void QueuePendingTimelineRequest(string playlistId, string songId, string sourceId)
        {
            _pendingTimeline.Queue(playlistId, songId, sourceId);
        }

        /// <summary>
        /// Loads the pending request under the given version. Data comes from a matching prewarm
        /// when that yields a prepared timeline; otherwise it is read from storage and parsed on a
        /// worker thread. After each await, the version and the network's current song are checked
        /// again, so a newer request or a song change ends this call without touching the pending
        /// slot.
        /// </summary>
        private async void LoadPendingTimelineAsync(int requestVersion)
        {
            if (!_pendingTimeline.CanLoad)
            {
                return;
            }

            var timelineStorage = GetPlaylistTimelineStorage();
            if (timelineStorage == null)
            {
                return;
            }

            var playlistId = _pendingTimeline.PlaylistId;
            var songId = _pendingTimeline.SongId;
            // The same version and song already loading means another trigger got here first, for
            // example a download success for the song whose request just started a load.
            if (IsLoadingTimelineRequest(requestVersion, songId))
            {
                return;
            }

            // Marks this load so the finally block clears only its own marker, not one set by a
            // newer load.
            MarkLoadingTimelineRequest(requestVersion, songId);
            try
            {
                string timelineData = null;
                var prewarmHit = false;
                var timelineJsonLength = 0;
                StageLightPreparedTimeline preparedTimeline = null;
                var prewarmEntry = TryGetTimelinePrewarm(songId, playlistId);
                // The prewarm is awaited even while it is still running, so a load issued right
                // after the play request reuses that parse instead of starting a second one. A
                // prewarm that ended with no timeline falls through to a direct load.
                if (prewarmEntry != null)
                {
                    var prewarmResult = await prewarmEntry.Task;
                    if (prewarmResult?.PreparedTimeline != null)
                    {
                        prewarmHit = true;
                        preparedTimeline = prewarmResult.PreparedTimeline;
                        timelineJsonLength = prewarmResult.JsonLength;
                    }
                }

                // Checked before reading storage, so a request replaced during the prewarm wait
                // does no further work.
                if (!IsCurrentTimelineRequest(requestVersion, songId))
                {
                    LogHelper.LogWarning(LogPrefix + " Ignore stale timeline load. " +
                                        $"song={songId} version={requestVersion}");
                    return;
                }

                if (preparedTimeline == null)
                {
                    // Reached when no prewarm was usable. The JSON length is kept for the failure
                    // log.
                    timelineData = await timelineStorage.SelectSong(playlistId, songId);
                    timelineJsonLength = !string.IsNullOrEmpty(timelineData) ? timelineData.Length : 0;

                    if (!IsCurrentTimelineRequest(requestVersion, songId))
                    {
                        LogHelper.LogWarning(LogPrefix + " Ignore stale timeline load. " +
                                            $"song={songId} version={requestVersion}");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(timelineData))
                    {
                        LogHelper.LogWarning(LogPrefix + " Timeline data empty after load. song=" + songId + " playlist=" + playlistId);
                        return;
                    }

                    var json = timelineData;
                    // Parsing runs on the thread pool and captures only the local JSON string. The
                    // null check below treats a null result as a failed prepare.
                    preparedTimeline = await Task.Run(() =>
                    {
                        StageLightTimelineCache.TryPrepareFromJson(json, out var prepared);
                        return prepared;
                    });
                }

                // A further check after the parse, since the parse also gives up control while it
                // runs.
                if (!IsCurrentTimelineRequest(requestVersion, songId))
                {
                    return;
                }

                // A null result from either path ends the load without storing anything in the
                // pending request.
                if (preparedTimeline == null)
                {
                    LogHelper.LogWarning(LogPrefix + " Timeline prepare failed. " +
                                        $"song={songId} playlist={playlistId} jsonLen={timelineJsonLength}");
                    return;
                }

                // On a prewarm hit the JSON is null here, and only the prepared timeline is
                // stored.
                _pendingTimeline.SetTimelineJson(timelineData, preparedTimeline);
                Debug.LogWarning(DiagPrefix + " MusicSync.PreparedTimelineReady " +
                                 $"version={requestVersion} song={songId} prewarmHit={prewarmHit} " +
                                 $"jsonLen={timelineJsonLength} cues={preparedTimeline.Cues.Count} " +
                                 $"shaderCues={preparedTimeline.ShaderCues.Count} " +
                                 $"targetReady={_target?.IsStageLightTimelineTargetReady ?? false} " +
                                 $"layoutReady={_target?.HasStageLightRuntimeLayout ?? false} " +
                                 "environment=" + (_target?.CurrentStageLightEnvironmentId ?? "<null>"));
                // Drops the local reference to the JSON string.
                timelineData = null;
                // If the target is not ready, the result stays pending and OnEnvironmentReady
                // applies it later.
                TryApplyPendingTimelineToTarget();
            }
            catch (Exception exception)
            {
                LogHelper.LogError(LogPrefix + " Timeline load failed. " +
                                  $"song={songId} playlist={playlistId} error={exception}");
            }
            finally
            {
                // Runs on every exit, including stale returns and errors, so the same song can be
                // loaded again later.
                ClearLoadingTimelineRequest(requestVersion, songId);
            }
        }

        /// <summary>
        /// Returns the entry only when it was started for the same playlist. The same song id
        /// reached through another playlist is treated as having no prewarm.
        /// </summary>
        private TimelinePrewarmEntry TryGetTimelinePrewarm(string songId, string playlistId)
        {
            if (string.IsNullOrWhiteSpace(songId))
            {
                return null;
            }

            if (!_timelinePrewarmBySongId.TryGetValue(songId, out var entry))
            {
                return null;
            }

            return string.Equals(entry.PlaylistId, playlistId, StringComparison.Ordinal) ? entry : null;
        }

        /// <summary>
        /// Reuses an entry that is still running or that finished with a prepared timeline. A
        /// faulted, cancelled or finished-but-empty entry is replaced by a fresh attempt, so a
        /// failed parse is retried on the next trigger.
        /// </summary>
        private TimelinePrewarmEntry GetOrStartTimelinePrewarm(
            string playlistId,
            string songId,
            PlaylistTimelineStorage timelineStorage,
            string sourceId)
        {
            var existing = TryGetTimelinePrewarm(songId, playlistId);
            // Result is read only after IsCompleted with no fault or cancellation, so reading it
            // does not block or rethrow.
            if (existing?.Task != null &&
                !existing.Task.IsFaulted &&
                !existing.Task.IsCanceled &&
                (!existing.Task.IsCompleted || existing.Task.Result?.PreparedTimeline != null))
            {
                LogHelper.LogWarning(LogPrefix + " Timeline prewarm reuse. " +
                                    $"song={songId} source={existing.SourceId} completed={existing.Task.IsCompleted}");
                return existing;
            }

            // When no source id is given, "prewarm:<songId>" is used; a given source id is
            // trimmed.
            var entry = new TimelinePrewarmEntry
            {
                PlaylistId = playlistId,
                SongId = songId,
                SourceId = string.IsNullOrWhiteSpace(sourceId) ? "prewarm:" + songId : sourceId.Trim()
            };
            // The async method runs until its first await before returning and reads the entry's
            // playlist and song, which the initializer has already set.
            entry.Task = PrepareTimelinePrewarmAsync(entry, timelineStorage);
            // Overwrites any earlier entry for the song, including one from another playlist.
            _timelinePrewarmBySongId[songId] = entry;
            LogHelper.LogWarning(LogPrefix + " Timeline prewarm begin. " +
                                "song=" + songId +
                                " playlist=" + playlistId +
                                " source=" + entry.SourceId +
                                $" status={timelineStorage.GetStatusForSong(songId)}");
            return entry;
        }

        /// <summary>
        /// Loads and parses one song's timeline for the prewarm cache. Empty data, a null parse
        /// result and any exception caught here are logged, and each yields a result whose
        /// PreparedTimeline is null, which GetOrStartTimelinePrewarm reads as a reason to try
        /// again.
        /// </summary>
        private async Task<TimelinePrewarmResult> PrepareTimelinePrewarmAsync(
            TimelinePrewarmEntry entry,
            PlaylistTimelineStorage timelineStorage)
        {
            var result = new TimelinePrewarmResult();
            try
            {
                var timelineData = await timelineStorage.SelectSong(entry.PlaylistId, entry.SongId);
                result.JsonLength = !string.IsNullOrEmpty(timelineData) ? timelineData.Length : 0;
                if (string.IsNullOrWhiteSpace(timelineData))
                {
                    LogHelper.LogWarning(LogPrefix + " Timeline prewarm skipped: empty timeline. " +
                                        "song=" + entry.SongId +
                                        " playlist=" + entry.PlaylistId +
                                        " source=" + entry.SourceId);
                    return result;
                }

                var json = timelineData;
                result.PreparedTimeline = await Task.Run(() =>
                {
                    StageLightTimelineCache.TryPrepareFromJson(json, out var prepared);
                    return prepared;
                });
                timelineData = null;

                if (result.PreparedTimeline != null)
                {
                    LogHelper.LogWarning(LogPrefix + " Timeline prewarm ready. " +
                                        "song=" + entry.SongId +
                                        " source=" + entry.SourceId +
                                        $" prepare={result.PrepareMilliseconds:F1}ms jsonLen={result.JsonLength} " +
                                        $"cues={result.PreparedTimeline.Cues.Count} " +
                                        $"shaderCues={result.PreparedTimeline.ShaderCues.Count}");
                }
                else
                {
                    LogHelper.LogWarning(LogPrefix + " Timeline prewarm failed. " +
                                        $"song={entry.SongId} source={entry.SourceId} jsonLen={result.JsonLength}");
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogWarning(LogPrefix + " Timeline prewarm failed. " +
                                    "song=" + entry.SongId +
                                    " playlist=" + entry.PlaylistId +
                                    " source=" + entry.SourceId +
                                    " error=" + exception.Message);
            }

            return result;
        }

        /// <summary>
        /// True only when both the version and the song match the running load.
        /// </summary>
        private bool IsLoadingTimelineRequest(int requestVersion, string songId)
        {
            return _loadingTimelineRequestVersion == requestVersion &&
                   string.Equals(_loadingTimelineSongId, songId, StringComparison.Ordinal);
        }

        private void MarkLoadingTimelineRequest(int requestVersion, string songId)
        {
            _loadingTimelineRequestVersion = requestVersion;
            _loadingTimelineSongId = songId;
        }

        /// <summary>
        /// A load that has been superseded, with a different version or song, leaves the newer
        /// marker in place.
        /// </summary>
        private void ClearLoadingTimelineRequest(int requestVersion, string songId)
        {
            if (!IsLoadingTimelineRequest(requestVersion, songId))
            {
                return;
            }

            // 0 can stand for "none" because request versions start at 1.
            _loadingTimelineRequestVersion = 0;
            _loadingTimelineSongId = null;
        }

        /// <summary>
        /// Starts a load for the pending request only when its timeline download has already
        /// succeeded. It uses the current version, which is the pending request's own, because
        /// queuing happens only right after a version raise.
        /// </summary>
        private void TryLoadPendingTimelineIfReady()
        {
            if (!_pendingTimeline.CanLoad)
            {
                return;
            }

            var timelineStorage = GetPlaylistTimelineStorage();
            if (timelineStorage == null)
            {
                return;
            }

            if (timelineStorage.GetStatusForSong(_pendingTimeline.SongId) != DownloadStatus.Success)
            {
                return;
            }

            LoadPendingTimelineAsync(_requestVersion);
        }

        /// <summary>
        /// Every successful download is prewarmed, whether or not it is for the pending song. If it
        /// is the pending song and the request is still current, the load starts; if the network
        /// has moved to another song, the pending request is dropped.
        /// </summary>
        private void OnTimelineDownloadStatusChanged(DownloadRequest request)
        {
            if (request == null || request.Status != DownloadStatus.Success || string.IsNullOrWhiteSpace(request.SongId))
            {
                return;
            }

            PrewarmTimelineForSong(request.SongId, "timeline_download:" + request.SongId);

            if (!_pendingTimeline.MatchesSong(request.SongId))
            {
                return;
            }

            // The version passed is the current one, so this fails only when the network reports a
            // different current song.
            if (!IsCurrentTimelineRequest(_requestVersion, request.SongId))
            {
                ClearPendingTimeline();
                return;
            }

            LogHelper.LogWarning(LogPrefix + " Timeline download success for pending song. " +
                                "song=" + request.SongId +
                                " playlist=" + request.PlaylistId +
                                " savePath=" + request.SavePath +
                                " " + BuildNetworkTimelineDebugSummary(request.SongId));
            LoadPendingTimelineAsync(_requestVersion);
        }

        /// <summary>
        /// Null when the provider, its data storage or its timeline storage is missing.
        /// </summary>
        private PlaylistTimelineStorage GetPlaylistTimelineStorage()
        {
            var playlistDataStorage = _playlistDataStorageProvider?.Invoke();
            return playlistDataStorage != null ? playlistDataStorage.PlaylistTimelineStorage : null;
        }

        /// <summary>
        /// Keeps the download handler bound to one storage. Passing the same instance does nothing,
        /// and a different one moves the binding to it.
        /// </summary>
        private void AttachTimelineStorageDownloadEvent(PlaylistTimelineStorage timelineStorage)
        {
            if (timelineStorage == null || ReferenceEquals(_subscribedTimelineStorage, timelineStorage))
            {
                return;
            }

            DetachTimelineStorageDownloadEvent();
            _subscribedTimelineStorage = timelineStorage;
            _subscribedTimelineStorage.OnDownloadStatusChanged += OnTimelineDownloadStatusChanged;
        }

        private void DetachTimelineStorageDownloadEvent()
        {
            if (_subscribedTimelineStorage == null)
            {
                return;
            }

            _subscribedTimelineStorage.OnDownloadStatusChanged -= OnTimelineDownloadStatusChanged;
            _subscribedTimelineStorage = null;
        }

        /// <summary>
        /// Returns the id of the first world playlist whose song list contains this id, or null
        /// when none does.
        /// </summary>
        private string FindPlaylistIdForSong(string songId)
        {
            var playlistDataStorage = _playlistDataStorageProvider?.Invoke();
            if (playlistDataStorage == null || playlistDataStorage.WorldPlayList == null)
            {
                return null;
            }

            foreach (var playlist in playlistDataStorage.WorldPlayList)
            {
                if (playlist.songs?.Find(s => s.id == songId) != null)
                {
                    return playlist.playlist_id;
                }
            }

            return null;
        }

        /// <summary>
        /// Used when the network manager reports no duration. It takes the first positive duration
        /// found across the playlists and returns 0 if there is none.
        /// </summary>
        private float FindSongDuration(string songId)
        {
            var playlistDataStorage = _playlistDataStorageProvider?.Invoke();
            if (playlistDataStorage == null || playlistDataStorage.WorldPlayList == null)
            {
                return 0f;
            }

            foreach (var playlist in playlistDataStorage.WorldPlayList)
            {
                var song = playlist.songs?.Find(s => s.id == songId);
                if (song != null && song.Duration > 0f)
                {
                    return song.Duration;
                }
            }

            return 0f;
        }

        /// <summary>
        /// Raising the version first makes earlier loads stale; the pending slot is then emptied
        /// for the new request.
        /// </summary>
        private int BeginTimelineRequest()
        {
            _requestVersion++;
            ClearPendingTimeline();
            return _requestVersion;
        }

        /// <summary>
        /// A request is current when its version is the latest and the network either has no
        /// current song or is playing this one. Example: request 7 for "a" while the network plays
        /// "b" is stale; with no manager found, the version alone decides.
        /// </summary>
        private bool IsCurrentTimelineRequest(int requestVersion, string songId)
        {
            if (requestVersion != _requestVersion)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(songId))
            {
                return true;
            }

            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            var currentSongId = networkAudioManager?.CurrentSongId.ToString();
            return string.IsNullOrWhiteSpace(currentSongId) || string.Equals(currentSongId, songId, StringComparison.Ordinal);
        }

        private void ClearPendingTimeline()
        {
            _pendingTimeline.Clear();
        }

        /// <summary>
        /// Tries to hand the pending timeline to the target. With nothing pending it stops; a
        /// missing or unready target keeps the request for later; an environment without a stage
        /// light layout drops it; missing data triggers a load; an unknown start time keeps it
        /// waiting. Otherwise the prepared timeline is applied.
        /// </summary>
        private void TryApplyPendingTimelineToTarget()
        {
            if (!_pendingTimeline.HasPending)
            {
                Debug.LogWarning(DiagPrefix + " MusicSync.TryApply skipped=no_pending");
                return;
            }

            if (_target == null || !_target.IsStageLightTimelineTargetReady)
            {
                Debug.LogWarning(DiagPrefix + " MusicSync.TryApply wait_target " +
                                 $"targetNull={_target == null} targetReady={_target?.IsStageLightTimelineTargetReady ?? false} " +
                                 $"song={_pendingTimeline.SongId ?? "<null>"} source={_pendingTimeline.SourceId ?? "<null>"}");
                return;
            }

            // Dropped rather than kept, since this environment has no stage light layout to run a
            // timeline on.
            if (!_target.HasStageLightRuntimeLayout)
            {
                Debug.LogWarning(DiagPrefix + " MusicSync.TryApply drop_no_layout " +
                                 $"environment={_target.CurrentStageLightEnvironmentId ?? "<null>"} " +
                                 $"song={_pendingTimeline.SongId ?? "<null>"} source={_pendingTimeline.SourceId ?? "<null>"}");
                LogHelper.LogWarning(LogPrefix + " Drop pending timeline: current environment has no runtime stage light layout. " +
                                    "environment=" + (_target.CurrentStageLightEnvironmentId ?? "<null>") +
                                    " source=" + _pendingTimeline.SourceId);
                ClearPendingTimeline();
                return;
            }

            // Reached when OnEnvironmentReady runs before the load has finished. A load is started
            // only if the download has succeeded.
            if (_pendingTimeline.PreparedTimeline == null && string.IsNullOrWhiteSpace(_pendingTimeline.TimelineJson))
            {
                TryLoadPendingTimelineIfReady();
                return;
            }

            // Kept pending when no start time is known for a named song; a later call, such as the
            // next OnEnvironmentReady, retries.
            if (!TryResolvePendingTimelineStartTime(out var startTimeSec))
            {
                LogHelper.LogWarning(LogPrefix + " Pending timeline wait: cannot resolve network seek time. " +
                                    "song=" + _pendingTimeline.SongId +
                                    " source=" + _pendingTimeline.SourceId);
                return;
            }

            // The prepared timeline is preferred. The JSON overload is used only when the pending
            // request holds text but no prepared form.
            var applied = _pendingTimeline.PreparedTimeline != null
                ? _target.SetStageLightTimeline(_pendingTimeline.PreparedTimeline, startTimeSec, _pendingTimeline.SourceId)
                : _target.SetStageLightTimeline(_pendingTimeline.TimelineJson, startTimeSec, _pendingTimeline.SourceId);
            Debug.LogWarning($"{DiagPrefix} MusicSync.TryApply result={applied} " +
                             "song=" + (_pendingTimeline.SongId ?? "<null>") +
                             " source=" + (_pendingTimeline.SourceId ?? "<null>") +
                             $" startTime={startTimeSec:F3} " +
                             $"prepared={_pendingTimeline.PreparedTimeline != null} " +
                             "environment=" + (_target.CurrentStageLightEnvironmentId ?? "<null>"));
            // When the target rejects the timeline, the request stays pending for a later retry.
            if (!applied)
            {
                LogHelper.LogWarning(LogPrefix + " Pending timeline apply failed. environment=" + (_target.CurrentStageLightEnvironmentId ?? "<null>") + " source=" + _pendingTimeline.SourceId);
                return;
            }

            LogHelper.LogWarning(LogPrefix + " Pending timeline forwarded to EnvironmentController. environment=" + (_target.CurrentStageLightEnvironmentId ?? "<null>") + " " +
                                $"source={_pendingTimeline.SourceId} startTime={startTimeSec:F3}");
            // Cleared only after the target has accepted the timeline.
            ClearPendingTimeline();
        }

        /// <summary>
        /// Picks the start time in seconds. A seek request tries the seek percent first; otherwise
        /// the player's current time is tried, then the seek percent. A named song with no known
        /// time returns false. Only a request without a song id falls back to the elapsed time kept
        /// with the queued request.
        /// </summary>
        private bool TryResolvePendingTimelineStartTime(out float startTimeSec)
        {
            startTimeSec = 0f;

            // Example: source "network_seek:a" with NetSeekPercent 0.25 and a 200 s duration
            // starts at 50 s, whatever the player clock reads.
            if ((_pendingTimeline.SourceId?.StartsWith("network_seek:", StringComparison.Ordinal) ?? false) &&
                TryGetNetworkSeekTargetTime(_pendingTimeline.SongId, out var seekTargetTime))
            {
                startTimeSec = seekTargetTime;
                return true;
            }

            if (TryGetNetworkPlaybackTargetTime(_pendingTimeline.SongId, out var playbackTargetTime))
            {
                startTimeSec = playbackTargetTime;
                return true;
            }

            if (TryGetNetworkSeekTargetTime(_pendingTimeline.SongId, out seekTargetTime))
            {
                startTimeSec = seekTargetTime;
                return true;
            }

            if (!string.IsNullOrWhiteSpace(_pendingTimeline.SongId))
            {
                return false;
            }

            // Reached only when the pending request has no song id.
            startTimeSec = _pendingTimeline.ResolveQueuedElapsedStartTime();
            return true;
        }

        [Conditional("STAGE_LIGHT_VERBOSE_TRACE")]
        private void Trace(string message)
        {
        }

        /// <summary>
        /// Reads the player's current time for the given song. It fails when there is no manager,
        /// no current song or a different song, or when the time read fails or the length is 0 or
        /// less. A blank songId accepts whatever song is playing.
        /// </summary>
        private bool TryGetNetworkPlaybackTargetTime(string songId, out float targetTime)
        {
            targetTime = 0f;

            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            if (networkAudioManager == null)
            {
                return false;
            }

            var currentSongId = networkAudioManager.CurrentSongId.ToString();
            if (string.IsNullOrWhiteSpace(currentSongId))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(songId) && !string.Equals(currentSongId, songId, StringComparison.Ordinal))
            {
                return false;
            }

            (var ok, var currentTime, var length) = networkAudioManager.GetCurrentTimeAndLength();
            if (!ok || length <= 0f)
            {
                return false;
            }

            // Keeps the time inside the track: 205 s on a 200 s track gives 200 s, and -1 s gives
            // 0.
            targetTime = Mathf.Clamp(currentTime, 0f, length);
            return true;
        }

        /// <summary>
        /// Converts the network seek fraction to seconds. It uses the manager's duration for the
        /// song, or the playlist duration when that is not positive. It fails under the same song
        /// checks as the playback time and when no positive duration is found.
        /// </summary>
        private bool TryGetNetworkSeekTargetTime(string songId, out float targetTime)
        {
            targetTime = 0f;
            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            if (networkAudioManager == null)
            {
                return false;
            }

            var currentSongId = networkAudioManager.CurrentSongId.ToString();
            if (string.IsNullOrWhiteSpace(currentSongId))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(songId) && !string.Equals(currentSongId, songId, StringComparison.Ordinal))
            {
                return false;
            }

            var duration = networkAudioManager.GetSongDuration(currentSongId);
            if (duration <= 0f)
            {
                duration = FindSongDuration(currentSongId);
                if (duration <= 0f)
                {
                    return false;
                }
            }

            // The fraction is clamped to 0..1, so 1.3 on a 180 s song gives 180 s and 0.5 gives 90
            // s.
            var playbackPercent = Mathf.Clamp01(networkAudioManager.NetSeekPercent);
            targetTime = playbackPercent * duration;
            return true;
        }

        /// <summary>
        /// Builds one log line that shows both time sources and the one picked: the player time
        /// when readable, otherwise the seek-percent time. It only reads state.
        /// </summary>
        private string BuildNetworkTimelineDebugSummary(string expectedSongId)
        {
            var networkAudioManager = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();
            if (networkAudioManager == null)
            {
                return "networkAudio=<null>";
            }

            var currentSongId = networkAudioManager.CurrentSongId.ToString();
            var duration = 0f;
            if (!string.IsNullOrWhiteSpace(currentSongId))
            {
                duration = networkAudioManager.GetSongDuration(currentSongId);
                if (duration <= 0f)
                {
                    duration = FindSongDuration(currentSongId);
                }
            }

            var playbackPercent = Mathf.Clamp01(networkAudioManager.NetSeekPercent);
            var durationPlaybackTime = duration > 0f ? playbackPercent * duration : 0f;
            (var ok, var currentTimeUsing, var length) = networkAudioManager.GetCurrentTimeAndLength();
            var playbackTime = ok ? Mathf.Clamp(currentTimeUsing, 0f, length) : durationPlaybackTime;
            var selectedTimeSource = ok ? "playbackTime" : "netSeekPercent";
            // A blank expected song counts as a match.
            var match = string.IsNullOrWhiteSpace(expectedSongId) || string.Equals(currentSongId, expectedSongId, StringComparison.Ordinal);

            return "currentSong=" + currentSongId +
                   " expectedSong=" + (expectedSongId ?? "<null>") +
                   $" songMatch={match} isPlaying={networkAudioManager.IsPlaying} " +
                   $"netSeekPercent={networkAudioManager.NetSeekPercent:F6} " +
                   $"clampedPercent={playbackPercent:F6} duration={duration:F3} " +
                   $"seekComputedTargetTime={durationPlaybackTime:F3} " +
                   $"playbackOk={ok} playbackTime={currentTimeUsing:F3} " +
                   $"playbackLength={length:F3} " +
                   "selectedTimeSource=" + selectedTimeSource + " " +
                   $"selectedTargetTime={playbackTime:F3}";
        }

        /// <summary>
        /// One prewarm for one song in one playlist. SourceId records what started it, for the
        /// logs.
        /// </summary>
        private sealed class TimelinePrewarmEntry
        {
            public string PlaylistId;
            public string SongId;
            public string SourceId;
            public Task<TimelinePrewarmResult> Task;
        }

        /// <summary>
        /// Outcome of a prewarm. A null PreparedTimeline marks a failure or empty data, and
        /// JsonLength is 0 when no data was read.
        /// </summary>
        private sealed class TimelinePrewarmResult
        {
            public StageLightPreparedTimeline PreparedTimeline;
            public int JsonLength;
            public double PrepareMilliseconds;
        }
    }
}
