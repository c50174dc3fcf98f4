/*
 * Downloads each song's timeline JSON through one sequential queue, saves it on disk under the
 * playlist folder, and reports status and progress to listeners. ProcessDownloadPlayList queues
 * every song that has a timeline resource key. SelectSong moves or adds one song at the front of
 * the queue and awaits that request's TaskCompletionSource. ProcessDownloadQueue drains the queue
 * one request at a time: it resolves the URL, downloads with progress, writes the file, updates
 * the song metadata and completes the task. Statuses pass through TriggerStatusCallback into
 * _dicStatus, which the status and progress getters read. Awake must find PlaylistDataStorage on
 * the same GameObject before the other methods run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts
{
    public class PlaylistTimelineStorage : MonoBehaviour
    {
        /// <summary>
        /// Pending requests, with index 0 as the next one to run; every access to the list in this
        /// class happens under a lock on the list itself.
        /// </summary>
        private readonly List<DownloadRequest> _downloadQueue = new List<DownloadRequest>();
        private PlaylistDataStorage _playlistDataStorage;
        /// <summary>
        /// Set for the whole run of ProcessDownloadQueue, so callers start a new loop only when
        /// none is draining the queue.
        /// </summary>
        private bool _isProcessingQueue = false;

        private string _currentSelectedSongId = null;
        /// <summary>
        /// The request already taken out of the queue and now being downloaded; lookups check it
        /// first because it is no longer in the list.
        /// </summary>
        private DownloadRequest _activeRequest;
        /// <summary>
        /// Last known status per song id; a Success entry short-circuits GetStatusForSong and
        /// NotifyCachedSuccess.
        /// </summary>
        private Dictionary<string, DownloadStatus> _dicStatus = new Dictionary<string, DownloadStatus>();

        /// <summary>
        /// Dereferences _playlistDataStorage, so it throws if Awake found no PlaylistDataStorage on
        /// the GameObject.
        /// </summary>
        private Elrenex.Core.ElrenexApiSdk.ElrenexApi _elrenexApi => _playlistDataStorage.ElrenexApi;

        private void OnDestroy()
        {
            ReleaseResources();
        }

        /// <summary>
        /// Cancels in order: each queued task, the active request's task, then the in-flight web
        /// request. Callers awaiting those tasks in SelectSong fall back to a saved file if one
        /// exists, and otherwise rethrow the cancellation. Clearing the flag lets a later call
        /// start a new loop.
        /// </summary>
        public void ReleaseResources()
        {
            lock (_downloadQueue)
            {
                foreach (var item in _downloadQueue)
                {
                    // TrySetCanceled leaves a task that is already completed as it is instead of
                    // throwing.
                    item.Tcs?.TrySetCanceled();
                }
                _downloadQueue.Clear();
            }

            if (_activeRequest != null)
            {
                _activeRequest.Tcs?.TrySetCanceled();
                _activeRequest = null;
            }

            if (_activeWebRequest != null)
            {
                // The field is not cleared when DownloadJsonAsync's using block ends, so it can
                // point to a request that is already disposed; anything Abort or Dispose throws is
                // logged rather than propagated.
                try
                {
                    _activeWebRequest.Abort();
                    _activeWebRequest.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[{nameof(PlaylistTimelineStorage)}] Aborting active web request exception: {e.Message}");
                }
                _activeWebRequest = null;
            }

            _isProcessingQueue = false;
        }

        /// <summary>
        /// Raised for each status change and progress step. Handlers get the live queue request, or
        /// a one-off request with no Tcs from ResetSongStatus or NotifyCachedSuccess.
        /// </summary>
        public event Action<DownloadRequest> OnDownloadStatusChanged;

        /// <summary>
        /// Resolves in this order: a stored Success; a found song with no timeline resource key,
        /// which has nothing to download; an existing file at SavePath/playlistId/songId.json. Each
        /// of these is then cached as Success. Otherwise it returns the stored status, or the
        /// enum's default when the id was never recorded. songId must not be null, because
        /// Dictionary lookups reject null keys.
        /// </summary>
        public DownloadStatus GetStatusForSong(string songId)
        {
            _dicStatus.TryGetValue(songId, out var status);

            if (status == DownloadStatus.Success)
            {
                return DownloadStatus.Success;
            }

            string playlistId = null;
            SongData song = null;

            if (_playlistDataStorage != null && _playlistDataStorage.WorldPlayList != null)
            {
                foreach (var list in _playlistDataStorage.WorldPlayList)
                {
                    // Stops at the first playlist that contains the id, so that playlist's folder
                    // is the one checked on disk.
                    song = list.songs?.Find(s => s.id == songId);
                    if (song != null)
                    {
                        playlistId = list.playlist_id;
                        break;
                    }
                }
            }

            if (song != null)
            {
                if (song.timeline_metadata == null || string.IsNullOrEmpty(song.timeline_metadata.resource_key))
                {
                    _dicStatus[songId] = DownloadStatus.Success;
                    return DownloadStatus.Success;
                }
            }

            // playlistId is set only when the song was found, so an unknown id never reaches the
            // disk check.
            if (!string.IsNullOrEmpty(playlistId))
            {
                string songPath = System.IO.Path.Combine(_playlistDataStorage.SavePath, playlistId, songId + ".json");
                if (System.IO.File.Exists(songPath))
                {
                    _dicStatus[songId] = DownloadStatus.Success;
                    return DownloadStatus.Success;
                }
            }

            return status;
        }

        private void Awake()
        {
            _playlistDataStorage = GetComponent<PlaylistDataStorage>();
        }

        private async Task<string> GetDownloadUrl(string resourceKey)
        {
            var urlResource = await _elrenexApi.ApiResourcesService.GetResourceUrl(resourceKey, "");
            return urlResource.Url;
        }

        /// <summary>
        /// Records the status before raising the event, so a handler that calls GetStatusForSong
        /// already sees the new value.
        /// </summary>
        private void TriggerStatusCallback(DownloadRequest request)
        {
            if (request != null && !string.IsNullOrEmpty(request.SongId))
            {
                _dicStatus[request.SongId] = request.Status;
            }

            OnDownloadStatusChanged?.Invoke(request);
        }

        /// <summary>
        /// Only resets the stored status and broadcasts Pending; it queues nothing and deletes no
        /// file, so GetStatusForSong still reports Success when the JSON file exists.
        /// </summary>
        public void ResetSongStatus(string songId)
        {
            if (string.IsNullOrEmpty(songId)) return;
            _dicStatus[songId] = DownloadStatus.Pending;
            var req = new DownloadRequest { SongId = songId, Status = DownloadStatus.Pending, Progress = 0f };
            TriggerStatusCallback(req);
        }

        /// <summary>
        /// Returns early when the song is already Success, so repeated selections of a cached song
        /// do not re-broadcast.
        /// </summary>
        private void NotifyCachedSuccess(string playlistId, string songId, string songPath)
        {
            if (_dicStatus.TryGetValue(songId, out var currentStatus) && currentStatus == DownloadStatus.Success)
            {
                return;
            }

            var req = new DownloadRequest
            {
                PlaylistId = playlistId,
                SongId = songId,
                SavePath = songPath,
                Progress = 1f,
                Status = DownloadStatus.Success,
                Tcs = null
            };
            TriggerStatusCallback(req);
        }

        /// <summary>
        /// Queues songs in playlist order and skips those without a resource key. Duplicates are
        /// checked only against the queue, not against the active request or files on disk. If song
        /// id "s1" appears in playlists p1 and p2, only the p1 request is queued and it saves to
        /// p1/s1.json.
        /// </summary>
        public void ProcessDownloadPlayList(List<WorldPlayListData> worldPlayList)
        {
            if (worldPlayList == null) return;
            foreach (var data in worldPlayList)
            {
                if (data.songs == null) continue;
                foreach (var song in data.songs)
                {
                    if (song.timeline_metadata == null ||
                        string.IsNullOrEmpty(song.timeline_metadata.resource_key))
                    {
                        continue;
                    }

                    string songPath =
                        System.IO.Path.Combine(_playlistDataStorage.SavePath, data.playlist_id,
                            song.id + ".json");

                    DownloadRequest existingRequest = null;
                    lock (_downloadQueue)
                    {
                        existingRequest = _downloadQueue.Find(r => r.SongId == song.id);
                    }

                    if (existingRequest == null)
                    {
                        var tcs = new TaskCompletionSource<string>();
                        var request = new DownloadRequest
                        {
                            PlaylistId = data.playlist_id,
                            SongId = song.id,
                            ResourceKey = song.timeline_metadata.resource_key,
                            SavePath = songPath,
                            Tcs = tcs,
                            Status = DownloadStatus.Pending,
                        };

                        lock (_downloadQueue)
                        {
                            _downloadQueue.Add(request);
                        }
                        // Raised outside the lock so handlers never run while the queue is locked.
                        TriggerStatusCallback(request);
                    }
                }
            }

            // The task is discarded; ProcessDownloadQueue catches errors per request.
            if (!_isProcessingQueue)
            {
                _ = ProcessDownloadQueue();
            }
        }

        /// <summary>
        /// Looks the song up only in the playlist with the given id and returns null if it is
        /// missing. A song without a timeline also returns null, after being reported as Success.
        /// Otherwise the request moves to the front of the queue and the method awaits its task,
        /// which resolves to the JSON text.
        /// </summary>
        public async Task<string> SelectSong(string playListId, string songId)
        {
            SongData songData = null;
            foreach (var playlist in _playlistDataStorage.WorldPlayList)
            {
                if (playlist.playlist_id == playListId)
                {
                    songData = playlist.songs?.Find(s => s.id == songId);
                    break;
                }
            }

            if (songData == null)
            {
                Debug.LogError($"Song ID {songId} not found in playlist {playListId}.");
                return null;
            }

            string songPath = System.IO.Path.Combine(_playlistDataStorage.SavePath, playListId, songId + ".json");

            if (songData.timeline_metadata == null || string.IsNullOrEmpty(songData.timeline_metadata.resource_key))
            {
                NotifyCachedSuccess(playListId, songId, songPath);
                return null;
            }

            _currentSelectedSongId = songId;

            // Skips queue changes when this song is already downloading. Index 0 is already next,
            // so only index > 0 is moved; -1 means the song was never queued and a new request is
            // inserted at the front.
            if (_activeRequest == null || _activeRequest.SongId != songId)
            {
                lock (_downloadQueue)
                {
                    int index = _downloadQueue.FindIndex(r => r.SongId == songId);
                    if (index > 0)
                    {
                        var request = _downloadQueue[index];
                        _downloadQueue.RemoveAt(index);
                        _downloadQueue.Insert(0, request);
                        Debug.Log($"[{nameof(PlaylistTimelineStorage)}] Prioritized timeline download: {songId}");
                    }
                    else if (index < 0)
                    {
                        var tcs = new TaskCompletionSource<string>();
                        var request = new DownloadRequest
                        {
                            PlaylistId = playListId,
                            SongId = songId,
                            ResourceKey = songData.timeline_metadata?.resource_key,
                            SavePath = songPath,
                            Tcs = tcs,
                            Status = DownloadStatus.Pending
                        };
                        _downloadQueue.Insert(0, request);
                        TriggerStatusCallback(request);
                        Debug.Log($"[{nameof(PlaylistTimelineStorage)}] Added and prioritized timeline: {songId}");
                    }
                }
            }

            // Several SelectSong calls for the same song share one TaskCompletionSource and
            // receive the same JSON.
            TaskCompletionSource<string> selectedTcs = null;
            if (_activeRequest != null && _activeRequest.SongId == songId)
            {
                selectedTcs = _activeRequest.Tcs;
            }
            else
            {
                lock (_downloadQueue)
                {
                    var req = _downloadQueue.Find(r => r.SongId == songId);
                    if (req != null) selectedTcs = req.Tcs;
                }
            }

            // If a loop is already running, the prioritized song starts after the current download
            // finishes rather than interrupting it.
            if (!_isProcessingQueue)
            {
                _ = ProcessDownloadQueue();
            }

            if (selectedTcs != null)
            {
                try
                {
                    string result = await selectedTcs.Task;
                    if (!string.IsNullOrEmpty(result))
                    {
                        NotifyCachedSuccess(playListId, songId, songPath);
                    }
                    return result;
                }
                catch
                {
                    if (System.IO.File.Exists(songPath))
                    {
                        NotifyCachedSuccess(playListId, songId, songPath);
                        return System.IO.File.ReadAllText(songPath);
                    }
                    throw;
                }
            }
            else
            {
                if (System.IO.File.Exists(songPath))
                {
                    NotifyCachedSuccess(playListId, songId, songPath);
                    return System.IO.File.ReadAllText(songPath);
                }
                return null;
            }
        }

        /// <summary>
        /// Sets the flag synchronously, before the first await, so the caller's check already sees
        /// it. Because each pass takes index 0, an insert at the front by SelectSong takes effect
        /// between downloads. The loop exits once the queue is empty.
        /// </summary>
        public async Task ProcessDownloadQueue()
        {
            _isProcessingQueue = true;

            while (true)
            {
                DownloadRequest currentRequest = null;

                lock (_downloadQueue)
                {
                    if (_downloadQueue.Count > 0)
                    {
                        currentRequest = _downloadQueue[0];
                        _downloadQueue.RemoveAt(0);
                    }
                }

                if (currentRequest == null)
                {
                    break;
                }

                _activeRequest = currentRequest;

                try
                {
                    // The URL is never requested for a missing key; the request goes straight to
                    // Failed through the catch block.
                    if (string.IsNullOrEmpty(currentRequest.ResourceKey))
                    {
                        throw new Exception("Resource key is missing for song timeline metadata.");
                    }

                    // 2. Get Download Url
                    currentRequest.Status = DownloadStatus.Downloading;
                    TriggerStatusCallback(currentRequest);
                    string url = await GetDownloadUrl(currentRequest.ResourceKey);
                    if (string.IsNullOrEmpty(url))
                    {
                        throw new Exception("Failed to get download URL.");
                    }

                    // 3. Download JSON with progress
                    string json = await DownloadJsonAsync(url, currentRequest);

                    // 4. Save JSON to disk
                    string directory = System.IO.Path.GetDirectoryName(currentRequest.SavePath);
                    if (!System.IO.Directory.Exists(directory))
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }

                    // Overwrites any earlier file for this song.
                    System.IO.File.WriteAllText(currentRequest.SavePath, json);

                    // Stores the path only on the song in the request's own playlist; the same
                    // song id in other playlists is left unchanged.
                    foreach (var playlist in _playlistDataStorage.WorldPlayList)
                    {
                        if (playlist.playlist_id == currentRequest.PlaylistId)
                        {
                            var song = playlist.songs?.Find(s => s.id == currentRequest.SongId);
                            if (song != null && song.timeline_metadata != null)
                            {
                                song.timeline_metadata.SetTimeLinePath(currentRequest.SavePath);
                            }
                            break;
                        }
                    }

                    currentRequest.Status = DownloadStatus.Success;
                    TriggerStatusCallback(currentRequest);
                    // Success is broadcast before awaiting callers resume with the JSON.
                    currentRequest.Tcs.SetResult(json);
                }
                catch (Exception ex)
                {
                    // An exception with an empty message changes neither the status nor the task.
                    if (!string.IsNullOrEmpty(ex.Message))
                    {
                        Debug.LogError($"Error downloading song {currentRequest.SongId}: " + ex.Message);
                        currentRequest.Status = DownloadStatus.Failed;
                        TriggerStatusCallback(currentRequest);
                        currentRequest.Tcs.SetException(ex);
                    }
                }
                finally
                {
                    // Runs on success and failure alike, so progress lookups stop treating the
                    // request as active.
                    _activeRequest = null;
                }

            }

            _isProcessingQueue = false;
        }

        /// <summary>
        /// Kept so ReleaseResources can abort the download in progress.
        /// </summary>
        private UnityWebRequest _activeWebRequest;

        /// <summary>
        /// Polls the request and yields between polls until it is done. It reports progress when it
        /// has risen by at least 0.01 since the last report; starting from -1 makes the first poll
        /// report. Example: 0 is reported, 0.012 is reported, 0.019 is skipped (0.007 gain), 0.023
        /// is reported (0.011 gain).
        /// </summary>
        private async Task<string> DownloadJsonAsync(string url, DownloadRequest request)
        {
            _activeWebRequest = UnityWebRequest.Get(url);
            using (UnityWebRequest webRequest = _activeWebRequest)
            {
                var operation = webRequest.SendWebRequest();

                float lastReportedProgress = -1f;
                while (!operation.isDone)
                {
                    float currentProgress = webRequest.downloadProgress;

                    // 100% الان تیک %1 شدن پروگرس و هربار که تغییر کرد بهش اطلاع بده
                    if (currentProgress - lastReportedProgress >= 0.01f)
                    {
                        request.Progress = currentProgress;
                        TriggerStatusCallback(request);
                        lastReportedProgress = currentProgress;
                    }

                    await Task.Yield();
                }

                // Progress is set to 1 without a callback; the caller's Success broadcast follows.
                // On failure, the thrown error text goes to ProcessDownloadQueue's catch.
                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    request.Progress = 1f;
                    return webRequest.downloadHandler.text;
                }
                else
                {
                    throw new Exception(webRequest.error);
                }
            }
        }

        /// <summary>
        /// Checks the active request, then the queue, then a stored Success, which returns 1. A
        /// failed or unknown song returns 0.
        /// </summary>
        public float GetProgressForSong(string songId)
        {
            if (_activeRequest != null && _activeRequest.SongId == songId)
            {
                return _activeRequest.Progress;
            }

            lock (_downloadQueue)
            {
                var req = _downloadQueue.Find(r => r.SongId == songId);
                if (req != null) return req.Progress;
            }

            if (_dicStatus.TryGetValue(songId, out var status) && status == DownloadStatus.Success)
            {
                return 1f;
            }

            return 0f;
        }
    }
}
