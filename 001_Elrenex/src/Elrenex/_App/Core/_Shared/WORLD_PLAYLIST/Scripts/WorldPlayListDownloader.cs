/*
 * Keeps a local OGG copy of each playlist song and tracks a download status per song id.
 * ProcessDownloadPlayList stores the playlist, loads clips for files already on disk and queues
 * the rest. ProcessDownloadQueue then drains the queue one request at a time: it asks the API for
 * a URL, streams the file to disk, attaches the loaded AudioClip to the song and completes the
 * request's TaskCompletionSource. SelectSong moves a song to the front, SaveSongToCache accepts
 * bytes fetched elsewhere, and the Notify and Reset methods set status directly. Every status
 * change is recorded in _dicStatus and broadcast through OnDownloadStatusChanged, and song lookups
 * only work after ProcessDownloadPlayList has been called.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Security;
using System.Threading.Tasks;
using Gilzoide.UpdateManager;
using Elrenex.Core.ElrenexApiSdk;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts
{
    /// <summary>
    /// Download Playlist
    /// </summary>
    public class WorldPlayListDownloader : MonoBehaviour
    {
        /// <summary>
        /// The preferred API client. When it is null, GetMusicDownloadUrl falls back to the client
        /// on PlaylistDataStorage.
        /// </summary>
        public ElrenexApi elrenexApi;
        /// <summary>
        /// Found in Awake on this object or a parent. Its SavePath roots every cached file as
        /// SavePath/playlistId/songId.ogg; for example, SavePath /data, playlist p1 and song s9
        /// give /data/p1/s9.ogg.
        /// </summary>
        private PlaylistDataStorage _playlistDataStorage;

        /// <summary>
        /// Pending requests, with index 0 downloaded next. Every access goes through a lock on this
        /// list.
        /// </summary>
        private readonly List<DownloadRequest> _downloadQueue = new List<DownloadRequest>();
        /// <summary>
        /// The last known status per song id, written by TriggerStatusCallback and the status
        /// helpers. It is read without the queue lock.
        /// </summary>
        private Dictionary<string, DownloadStatus> _dicStatus = new Dictionary<string, DownloadStatus>();
        /// <summary>
        /// Set while a ProcessDownloadQueue loop runs, so that only one loop drains the queue at a
        /// time.
        /// </summary>
        private bool _isProcessingQueue = false;
        /// <summary>
        /// The request taken off the queue and now being processed. It is no longer in
        /// _downloadQueue.
        /// </summary>
        private DownloadRequest _activeRequest = null;
        private UnityWebRequest _activeWebRequest = null;
        /// <summary>
        /// Set by ProcessDownloadPlayList. FindSongData searches it, so every lookup returns null
        /// until then.
        /// </summary>
        private List<WorldPlayListData> _worldPlayList;

        private void OnDestroy()
        {
            ReleaseResources();
        }

        /// <summary>
        /// Cancels the Tcs of every queued request and of the active one, aborts and disposes the
        /// running web request, and clears the processing flag. Entries in _dicStatus are kept.
        /// </summary>
        public void ReleaseResources()
        {
            // Xoá hàng đợi
            lock (_downloadQueue)
            {
                foreach (var req in _downloadQueue)
                {
                    req.Tcs?.TrySetCanceled();
                }
                _downloadQueue.Clear();
            }

            // Xoá request hiện tại
            if (_activeRequest != null)
            {
                _activeRequest.Tcs?.TrySetCanceled();
                _activeRequest = null;
            }

            // Huỷ request mạng đang chạy
            if (_activeWebRequest != null)
            {
                try
                {
                    _activeWebRequest.Abort();
                    _activeWebRequest.Dispose();
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[WorldPlayListDownloader] Aborting active web request exception: {ex.Message}");
                }
                _activeWebRequest = null;
            }

            _isProcessingQueue = false;
        }

        /// <summary>
        /// Raised for every status or progress change. The same DownloadRequest object is passed
        /// again each time it changes.
        /// </summary>
        public event Action<DownloadRequest> OnDownloadStatusChanged;

        /// <summary>
        /// songId must be non-null, because it keys a Dictionary. A recorded Success wins outright.
        /// Otherwise a loaded clip or an .ogg file on disk upgrades the entry to Success. Failing
        /// both, it returns the recorded status, or the enum's default value when there is none.
        /// </summary>
        public DownloadStatus GetStatusForSong(string songId)
        {
            _dicStatus.TryGetValue(songId, out var status);

            // Nếu đã báo Success rồi thì không cần check thêm
            if (status == DownloadStatus.Success)
                return DownloadStatus.Success;

            // Tìm kiếm file vật lý trên ổ cứng
            var song = FindSongData(songId, out var playlistId);
            if (song != null)
            {
                // 1. Nếu bài hát này đã có AudioClip, tức là đã được PlaylistLoaderController tự động giải nén và nạp xong => Xem là Success
                if (song.clip != null)
                {
                    _dicStatus[songId] = DownloadStatus.Success;
                    return DownloadStatus.Success;
                }

                // 2. Kiểm tra file OGG vật lý ngoài ổ đĩa
                if (!string.IsNullOrEmpty(playlistId))
                {
                    string path = Path.Combine(_playlistDataStorage.SavePath, playlistId, $"{songId}.ogg");
                    if (File.Exists(path))
                    {
                        _dicStatus[songId] = DownloadStatus.Success;
                        return DownloadStatus.Success;
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Reports Success for a song found in the playlist. The path is null when the playlist id
        /// or the storage is missing.
        /// </summary>
        public void NotifySongClipReady(string songId)
        {
            var song = FindSongData(songId, out var playlistId);
            if (song != null)
            {
                string path = !string.IsNullOrEmpty(playlistId) && _playlistDataStorage != null ? Path.Combine(_playlistDataStorage.SavePath, playlistId, $"{songId}.ogg") : null;
                NotifyCachedSuccess(playlistId, songId, path);
            }
        }

        private void Awake()
        {
            _playlistDataStorage = GetComponentInParent<PlaylistDataStorage>();
        }

        /// <summary>
        /// Returns null when no API client is available or the resource has no URL. Exceptions from
        /// the API call propagate to the caller.
        /// </summary>
        private async Task<string> GetMusicDownloadUrl(string resourceKey)
        {
            // Fallback to local elrenexApi SubRef if not manually set
            var api = elrenexApi != null
                ? elrenexApi
                : (_playlistDataStorage != null ? _playlistDataStorage.ElrenexApi : null);
            if (api == null)
            {
                Debug.LogError("[WorldPlayListDownloader] ElrenexApi is not set yet.");
                return null;
            }

            var resource = await api.ApiResourcesService.GetResourceUrl(resourceKey, "");
            return resource?.Url;
        }

        /// <summary>
        /// The status is recorded before the event is raised, so handlers that call
        /// GetStatusForSong already see the new value.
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
        /// Builds a one-off finished request with no Tcs. It is skipped when Success is already
        /// recorded, so repeated checks do not raise the event again.
        /// </summary>
        private void NotifyCachedSuccess(string playlistId, string songId, string songPath)
        {
            if (_dicStatus.TryGetValue(songId, out var currentStatus) && currentStatus == DownloadStatus.Success)
                return;

            var request = new DownloadRequest
            {
                PlaylistId = playlistId,
                SongId = songId,
                SavePath = songPath,
                Progress = 1,
                Status = DownloadStatus.Success,
                Tcs = null
            };
            TriggerStatusCallback(request);
        }

        /// <summary>
        /// The outcome depends on the song's queue position. Above 0 it is moved to the front; at
        /// exactly 0 it is already next, so nothing changes. If absent, a request is created at the
        /// front, unless the file is already on disk, in which case Success is reported instead. A
        /// song that is active, or missing from the playlist, queues nothing.
        /// </summary>
        public void SelectSong(string songId)
        {
            if (_activeRequest != null && _activeRequest.SongId == songId)
            {
                return; // Already downloading
            }

            lock (_downloadQueue)
            {
                int existingIndex = _downloadQueue.FindIndex(r => r.SongId == songId);
                if (existingIndex > 0)
                {
                    var req = _downloadQueue[existingIndex];
                    _downloadQueue.RemoveAt(existingIndex);
                    _downloadQueue.Insert(0, req);
                    Debug.Log($"[WorldPlayListDownloader] Prioritized song download: {songId}");
                }
                else if (existingIndex < 0)
                {
                    var song = FindSongData(songId, out var playlistId);
                    if (song != null && !string.IsNullOrEmpty(playlistId))
                    {
                        string songPath = Path.Combine(_playlistDataStorage.SavePath, playlistId, $"{songId}.ogg");
                        if (!File.Exists(songPath))
                        {
                            var req = new DownloadRequest
                            {
                                PlaylistId = playlistId,
                                SongId = songId,
                                ResourceKey = song.artifacts.optimized.resource_key,
                                SavePath = songPath,
                                Tcs = new TaskCompletionSource<string>(),
                                Status = DownloadStatus.Pending
                            };
                            _downloadQueue.Insert(0, req);
                            TriggerStatusCallback(req);
                            Debug.Log($"[WorldPlayListDownloader] Added and prioritized song: {songId}");
                        }
                        else
                        {
                            NotifyCachedSuccess(playlistId, songId, songPath);
                        }
                    }
                }
            }

            // Starts the drain loop only when none is running.
            if (!_isProcessingQueue)
            {
                ProcessDownloadQueue();
            }
        }

        /// <summary>
        /// Khi có resource, hàm download playlist sẽ được gọi
        /// </summary>
        /// <param name="worldPlayList"></param>
        public void ProcessDownloadPlayList(List<WorldPlayListData> worldPlayList)
        {
            // The list is stored first, so FindSongData reflects it even when it is null. Each
            // song is then either loaded from disk or appended to the back of the queue in
            // playlist order.
            _worldPlayList = worldPlayList;
            if (worldPlayList == null) return;

            foreach (var playlist in worldPlayList)
            {
                if (playlist.songs == null) continue;

                foreach (var song in playlist.songs)
                {
                    // Songs with no resource_key are skipped. The request below takes its key from
                    // artifacts.optimized instead, and the drain loop fails any request whose key
                    // is empty.
                    if (string.IsNullOrEmpty(song.resource_key))
                        continue;

                    string songPath = Path.Combine(_playlistDataStorage.SavePath, playlist.playlist_id, $"{song.id}.ogg");

                    if (File.Exists(songPath))
                    {
                        // The clip loads in the background without being awaited. Success is
                        // reported right away because the file already exists.
                        _ = LoadAndAssignCachedClip(song, songPath);
                        NotifyCachedSuccess(playlist.playlist_id, song.id, songPath);
                    }
                    else
                    {
                        DownloadRequest existingReq = null;
                        lock (_downloadQueue)
                        {
                            // Only queued requests count as duplicates here.
                            existingReq = _downloadQueue.Find(r => r.SongId == song.id);
                        }

                        if (existingReq == null)
                        {
                            var request = new DownloadRequest
                            {
                                PlaylistId = playlist.playlist_id,
                                SongId = song.id,
                                ResourceKey = song.artifacts?.optimized?.resource_key,
                                SavePath = songPath,
                                Tcs = new TaskCompletionSource<string>(),
                                Status = DownloadStatus.Pending
                            };

                            lock (_downloadQueue)
                            {
                                _downloadQueue.Add(request);
                            }

                            TriggerStatusCallback(request);
                        }
                    }
                }
            }

            if (!_isProcessingQueue)
            {
                ProcessDownloadQueue();
            }
        }

        private async Task LoadAndAssignCachedClip(SongData song, string songPath)
        {
            var clip = await LoadAudioClipFromLocal(songPath);
            if (clip != null)
            {
                song.LoadAudioClip(clip);
                Debug.Log($"[WorldPlayListDownloader] Loaded cached clip for song: {song.id}");
            }
        }

        /// <summary>
        /// Takes the front request on each pass, so a SelectSong insert at index 0 between passes
        /// is picked next. A failure marks that request Failed and faults its Tcs, and the loop
        /// then carries on. The loop ends when the queue is empty.
        /// </summary>
        private async Task ProcessDownloadQueue()
        {
            if (_isProcessingQueue) return;
            _isProcessingQueue = true;

            try
            {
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
                        break;

                    _activeRequest = currentRequest;

                    try
                    {
                        // Throwing here sends a missing key down the same Failed path as a network
                        // error.
                        if (string.IsNullOrEmpty(currentRequest.ResourceKey))
                        {
                            throw new Exception("Resource key is missing for song.");
                        }

                        currentRequest.Status = DownloadStatus.Downloading;
                        TriggerStatusCallback(currentRequest);

                        string downloadUrl = await GetMusicDownloadUrl(currentRequest.ResourceKey);
                        if (string.IsNullOrEmpty(downloadUrl))
                        {
                            throw new Exception("Failed to get download URL.");
                        }

                        string dirPath = Path.GetDirectoryName(currentRequest.SavePath);
                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }

                        // The file may appear while the request is queued, for example from
                        // SaveSongToCache, in which case the download is skipped.
                        if (!File.Exists(currentRequest.SavePath))
                        {
                            await DownloadFileAsync(downloadUrl, currentRequest.SavePath, currentRequest);
                        }
                        else
                        {
                            Debug.Log($"[WorldPlayListDownloader] Song {currentRequest.SongId} already cached, skip download.");
                        }

                        // 填充 AudioClip: 如果文件只在本地，而记录中 clip == null
                        var song = FindSongData(currentRequest.SongId, out _);
                        // Loads a clip only when the song has none in memory, so a clip loaded
                        // elsewhere is not replaced.
                        if (song != null && song.clip == null)
                        {
                            var clip = await LoadAudioClipFromLocal(currentRequest.SavePath);
                            if (clip != null)
                            {
                                song.LoadAudioClip(clip);
                            }
                        }

                        currentRequest.Status = DownloadStatus.Success;
                        TriggerStatusCallback(currentRequest);
                        // The Tcs completes after the status event, with the saved path as its
                        // result.
                        currentRequest.Tcs.TrySetResult(currentRequest.SavePath);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[WorldPlayListDownloader] Error downloading song {currentRequest.SongId}: {ex.Message}");
                        currentRequest.Status = DownloadStatus.Failed;
                        TriggerStatusCallback(currentRequest);
                        currentRequest.Tcs.TrySetException(ex);
                    }
                    finally
                    {
                        _activeRequest = null;
                    }
                }
            }
            finally
            {
                _isProcessingQueue = false;
            }
        }

        /// <summary>
        /// Streams the response to savePath and reports progress on the request. Any result other
        /// than success removes the partial file and throws with the request's error text.
        /// </summary>
        private async Task DownloadFileAsync(string url, string savePath, DownloadRequest request)
        {
            // Stored so that ReleaseResources can abort it. The using block disposes it
            // afterwards.
            _activeWebRequest = UnityWebRequest.Get(url);
            using (var webRequest = _activeWebRequest)
            {
                // Streams straight to the target path; a failed or aborted download removes the
                // partial file there.
                webRequest.downloadHandler = new DownloadHandlerFile(savePath) { removeFileOnAbort = true };
                var operation = webRequest.SendWebRequest();

                float lastReportedProgress = -1f;
                while (!operation.isDone)
                {
                    float currentProgress = webRequest.downloadProgress;
                    // Reports each rise of at least 0.01. lastReportedProgress starts at -1, so
                    // the first poll always reports: for example, 0.004 is reported, 0.012 is
                    // skipped (a gap of 0.008), and 0.015 is reported.
                    if (currentProgress - lastReportedProgress >= 0.01f) // 1% progress update
                    {
                        request.Progress = currentProgress;
                        TriggerStatusCallback(request);
                        lastReportedProgress = currentProgress;
                    }
                    // Yields control between polls instead of blocking.
                    await Task.Yield();
                }

                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    try
                    {
                        if (File.Exists(savePath)) File.Delete(savePath);
                    }
                    catch (Exception deleteEx)
                    {
                        Debug.LogWarning($"[WorldPlayListDownloader] Could not remove partial file {savePath}: {deleteEx.Message}");
                    }
                    throw new Exception(webRequest.error);
                }

                // No event is raised here. The caller's Success callback carries the final
                // progress.
                request.Progress = 1.0f;
            }
        }

        /// <summary>
        /// Checks the active request first, then a queued one (which stays at 0 until it starts),
        /// then returns 1 for a recorded Success. Anything else, including Failed, gives 0.
        /// </summary>
        public float GetProgressForSong(string songId)
        {
            if (_activeRequest != null && _activeRequest.SongId == songId)
            {
                return _activeRequest.Progress;
            }

            // Note: Accessing lock shared variables and dictionary
            DownloadStatus status;
            lock (_downloadQueue)
            {
                var queued = _downloadQueue.Find(r => r.SongId == songId);
                if (queued != null)
                {
                    return queued.Progress;
                }
            }

            if (_dicStatus.TryGetValue(songId, out status) && status == DownloadStatus.Success)
            {
                return 1.0f;
            }

            return 0.0f;
        }

        /// <summary>
        /// Returns a clip with positive length, or null. Empty files and files that fail the OGG
        /// header check are deleted, so a later attempt can download them again, and load errors
        /// are logged.
        /// </summary>
        private async Task<AudioClip> LoadAudioClipFromLocal(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            // 0. Validate file size and cleanup corrupted 0-byte files
            try
            {
                var info = new FileInfo(path);
                // A zero-byte file holds no audio, so it is removed here rather than passed to the
                // loader.
                if (info.Length == 0)
                {
                    Debug.LogWarning($"[WorldPlayListDownloader] Local audio file is 0 bytes, removing: {path}");
                    File.Delete(path);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[WorldPlayListDownloader] Error checking file info for {path}: {ex.Message}");
            }

            // Validate OGG header to prevent uncatchable FMOD codec exceptions
            if (!IsOggHeader(path))
            {
                Debug.LogWarning($"[WorldPlayListDownloader] Local file {path} is not a valid OGG format. Removing invalid cache.");
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    // Ignore delete exceptions
                }
                return null;
            }

            string absPath = "file://" + Path.GetFullPath(path);

            using (var uwr = UnityWebRequestMultimedia.GetAudioClip(absPath, AudioType.OGGVORBIS))
            {
                var operation = uwr.SendWebRequest();
                while (!operation.isDone)
                {
                    await Task.Yield();
                }

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    // 1. Guard against FMOD codec corruption on downloadHandler property getter
                    try
                    {
                        // The cast and the audioClip getter sit inside the try block, so a
                        // decoding error becomes a warning and a null result.
                        var handler = (DownloadHandlerAudioClip)uwr.downloadHandler;
                        if (handler != null)
                        {
                            var clip = handler.audioClip;
                            if (clip != null && clip.length > 0)
                            {
                                return clip;
                            }
                        }
                    }
                    catch (Exception clipEx)
                    {
                        Debug.LogWarning($"[WorldPlayListDownloader] FMOD error loading local OGG clip from {path}: {clipEx.Message}");
                    }
                }
                else
                {
                    Debug.LogError($"[WorldPlayListDownloader] Failed to load local OGG clip: {uwr.error}");
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the file's first four bytes with the signature in the comment below.
        /// FileShare.ReadWrite lets it open a file that another handle is writing. Files shorter
        /// than four bytes, and any I/O error, give false.
        /// </summary>
        private static bool IsOggHeader(string path)
        {
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (fs.Length < 4) return false;
                    byte[] header = new byte[4];
                    if (fs.Read(header, 0, 4) != 4) return false;
                    return header[0] == 0x4F && header[1] == 0x67 && header[2] == 0x67 && header[3] == 0x53; // "OggS"
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Never downloads anything. It returns the in-memory clip, or else loads and attaches the
        /// cached file, or else returns null.
        /// </summary>
        public async Task<AudioClip> GetAudioClip(string songId)
        {
            var song = FindSongData(songId, out var playlistId);
            if (song == null) return null;

            // 1. Return if already loaded in memory
            if (song.clip != null)
                return song.clip;

            // 2. If cached to disk, try loading it
            string songPath = Path.Combine(_playlistDataStorage.SavePath, playlistId, $"{songId}.ogg");
            if (File.Exists(songPath))
            {
                var clip = await LoadAudioClipFromLocal(songPath);
                if (clip != null)
                {
                    song.LoadAudioClip(clip);
                }
                return clip;
            }

            return null;
        }

        /// <summary>
        /// Returns the pending task for an active or queued song. It returns null otherwise,
        /// including for songs that already finished or were reported from cache.
        /// </summary>
        public Task<string> GetDownloadTask(string songId)
        {
            if (_activeRequest != null && _activeRequest.SongId == songId)
            {
                return _activeRequest.Tcs.Task;
            }

            lock (_downloadQueue)
            {
                var queued = _downloadQueue.Find(r => r.SongId == songId);
                if (queued != null)
                {
                    return queued.Tcs.Task;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves only the URL of the optimized artifact. Nothing is queued or saved.
        /// </summary>
        public async Task<string> GetSongDownloadUrl(string songId)
        {
            var song = FindSongData(songId, out var playlistId);
            if (song == null)
                return null;

            string resourceKey = song.artifacts?.optimized?.resource_key;
            if (string.IsNullOrEmpty(resourceKey))
            {
                Debug.LogError($"[WorldPlayListDownloader] Optimized OGG resource key is missing for song: {songId}");
                return null;
            }

            return await GetMusicDownloadUrl(resourceKey);
        }

        /// <summary>
        /// Stores audio bytes obtained outside the queue. Writing is skipped when the file already
        /// exists or the song is active or queued, but the song is still reported ready.
        /// </summary>
        public void SaveSongToCache(string songId, byte[] data)
        {
            var song = FindSongData(songId, out var playlistId);
            if (song == null)
                return;

            string path = Path.Combine(_playlistDataStorage.SavePath, playlistId, $"{songId}.ogg");
            if (File.Exists(path))
            {
                NotifySongClipReady(songId);
                return;
            }

            // Only save if not already being downloaded in ProcessDownloadQueue (to avoid write race/corruption)
            if (IsBeingDownloaded(songId))
            {
                Debug.Log($"[WorldPlayListDownloader] Song {songId} is downloading in queue, skip stream save.");
                NotifySongClipReady(songId);
                return;
            }

            string dirPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            try
            {
                // The bytes go to a .tmp file that is then moved, so the .ogg name only appears
                // once the data is fully written.
                string tempPath = path + ".tmp";
                File.WriteAllBytes(tempPath, data);

                // Checked again after writing, because a download may have created the file in the
                // meantime; in that case the temp copy is dropped.
                if (File.Exists(path))
                {
                    File.Delete(tempPath);
                }
                else
                {
                    File.Move(tempPath, path);
                    Debug.Log($"[WorldPlayListDownloader] Stream completed and saved to cache: {path}");
                }

                NotifySongClipReady(songId);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[WorldPlayListDownloader] Failed to save streamed file to disk: {ex.Message}");
            }
        }

        /// <summary>
        /// Forces Failed and raises the event with a request that has no Tcs. The playlist id is
        /// null when the song is not found.
        /// </summary>
        public void NotifySongFailed(string songId)
        {
            if (string.IsNullOrEmpty(songId)) return;
            _dicStatus[songId] = DownloadStatus.Failed;
            FindSongData(songId, out var playlistId);
            var errorRequest = new DownloadRequest
            {
                PlaylistId = playlistId,
                SongId = songId,
                Status = DownloadStatus.Failed,
                Progress = 0f
            };
            TriggerStatusCallback(errorRequest);
        }

        /// <summary>
        /// Forces Pending. GetStatusForSong still reports Success if a clip or file already exists.
        /// </summary>
        public void ResetSongStatus(string songId)
        {
            if (string.IsNullOrEmpty(songId)) return;
            _dicStatus[songId] = DownloadStatus.Pending;
            FindSongData(songId, out var playlistId);
            var pendingRequest = new DownloadRequest
            {
                PlaylistId = playlistId,
                SongId = songId,
                Status = DownloadStatus.Pending,
                Progress = 0f
            };
            TriggerStatusCallback(pendingRequest);
        }

        private bool IsBeingDownloaded(string songId)
        {
            // The active request is checked outside the lock, and the queue inside it.
            if (_activeRequest != null && _activeRequest.SongId == songId)
                return true;

            lock (_downloadQueue)
            {
                return _downloadQueue.FindIndex(r => r.SongId == songId) >= 0;
            }
        }

        /// <summary>
        /// A linear search across all playlists. If a song id appears in several of them, the first
        /// playlist wins.
        /// </summary>
        private SongData FindSongData(string songId, out string playlistId)
        {
            playlistId = null;
            if (_worldPlayList == null)
                return null;

            foreach (var playlist in _worldPlayList)
            {
                var found = playlist.songs?.Find(s => s.id == songId);
                if (found != null)
                {
                    playlistId = playlist.playlist_id;
                    return found;
                }
            }
            return null;
        }
    }
}
