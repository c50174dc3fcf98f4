/*
 * Tracks a batch of downloads (addressable assets, addressable scenes and plain files) as
 * processing jobs. It merges their progress into one percent-and-speed report and finishes the
 * batch once every registered job has reached a finished download state. Each public entry point
 * asks the download manager to enqueue a request and registers the returned job id. On first use
 * in a session, registration starts a polling loop that runs every 100 ms. Download-manager events
 * update each job's progress and status and schedule a delayed finalization. That finalization
 * sends a last 100% report, ends the session, stops the loop and runs the completion check. The
 * base class's jobsById map and the session fields below hold the shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Elrenex.Core.Addressable;
using Elrenex.Core.Common.Utils;
using Elrenex.Core.Download;
using Elrenex.Core.Download.Request;
using Elrenex.Core.JobManager;
using Elrenex.Core.ElrenexApiSdk;
using UnityEngine;
using UnityEngine.Networking;
using VContainer;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Elrenex.Core.GameState
{
    public class ProcessingManagerForDownload : ProcessingManager
    {
        private const bool EnableDownloadProgressLogs = false;

        /// <summary>
        /// Filled by VContainer field injection. OnEnable subscribes to _downloadManager events
        /// right away, so injection has to be done before the component is enabled.
        /// </summary>
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private IDownloadManager _downloadManager;
        [Inject] private MultiProjectAddressableLoader _addressableLoader;
        /// <summary>
        /// Size keys ("catalog:key" or a file URL) already counted this session. HashSet.Add
        /// returns true only for the first job with a given key, so later duplicates add no bytes
        /// and one bundle is never summed twice.
        /// </summary>
        private readonly HashSet<string> _countedDownloadSizeKeys = new HashSet<string>();
        /// <summary>
        /// Ids of jobs registered in the current session. The aggregate loop, finalization and
        /// completion checks read only these ids, not every entry in jobsById.
        /// </summary>
        private readonly HashSet<string> _activeDownloadJobIds = new HashSet<string>();
        private bool _isAggregatingProgress;
        /// <summary>
        /// Highest percent reported so far in the session. The loop reports the larger of this
        /// value and the new one, so the bar never moves backwards.
        /// </summary>
        private float _lastReportedPercent01;
        private float _emaSpeedBytesPerSec;
        private bool _isDownloadSessionActive;
        private bool _hasRaisedAllDownloadsCompleted;
        /// <summary>
        /// Each ScheduleFinalizeAggregateProgress call bumps this counter. A pending call finalizes
        /// only if no newer call has started during its waits.
        /// </summary>
        private int _downloadCompletionVersion;
        private CancellationTokenSource _aggregateProgressCts;

        private void OnEnable()
        {
            _downloadManager.DownloadProgressChanged += OnDownloadProgressChanged;
            _downloadManager.DownloadCompleted += OnDownloadCompleted;
            _downloadManager.DownloadFailed += OnDownloadFailed;
        }

        private void OnDisable()
        {
            _downloadManager.DownloadProgressChanged -= OnDownloadProgressChanged;
            _downloadManager.DownloadCompleted -= OnDownloadCompleted;
            _downloadManager.DownloadFailed -= OnDownloadFailed;
            // Only the polling loop is stopped here; the session flags and job sets keep their
            // values.
            StopAggregateProgressLoop();
        }

        /// <summary>
        /// The first registration after a finalize resets all session state and starts a fresh
        /// loop. Later calls in the same session return at once, so jobs added mid-session join the
        /// running totals.
        /// </summary>
        private void BeginDownloadSessionIfNeeded()
        {
            if (_isDownloadSessionActive)
                return;

            _isDownloadSessionActive = true;
            _hasRaisedAllDownloadsCompleted = false;
            _downloadCompletionVersion = 0;
            downloadPercent = 0f;
            _lastReportedPercent01 = 0f;
            _emaSpeedBytesPerSec = 0f;
            _countedDownloadSizeKeys.Clear();
            _activeDownloadJobIds.Clear();
            // Any old loop is cancelled and the guard cleared before a new loop starts, because
            // RunAggregateProgressLoopAsync returns at once while _isAggregatingProgress is still
            // true.
            StopAggregateProgressLoop();
            _isAggregatingProgress = false;

            _aggregateProgressCts = new CancellationTokenSource();
            // The task is not awaited; the loop catches its own exceptions and logs them.
            _ = RunAggregateProgressLoopAsync(_aggregateProgressCts.Token);
        }

        private void StopAggregateProgressLoop()
        {
            if (_aggregateProgressCts == null)
                return;

            // Cancel comes before Dispose so the running loop's Task.Delay throws and the loop
            // ends. Setting the field to null lets that loop's finally block see whether a newer
            // source has replaced it.
            _aggregateProgressCts.Cancel();
            _aggregateProgressCts.Dispose();
            _aggregateProgressCts = null;
        }

        private void OnDownloadProgressChanged(int jobId, float percent)
        {
            // Always update the individual job's progress first.
            // The aggregate loop will pick it up automatically.
            var jobIdStr = jobId.ToString();
            // Progress events for ids missing from jobsById are dropped.
            if (jobsById.TryGetValue(jobIdStr, out var job))
            {
                // Normalize: some emitters send 0–100 instead of 0–1
                var p01 = percent;
                // For example, 45 becomes 0.45, while 0.45 is left as is. The value is then
                // clamped to 0..1 and stored both as a fraction and as text such as "45.0%".
                if (p01 > 1f) p01 /= 100f;
                p01 = Mathf.Clamp01(p01);

                job.Progress01 = p01;
                job.percent = $"{p01 * 100f:F1}%";
            }
        }

        private async Task RunAggregateProgressLoopAsync(CancellationToken token)
        {
            // This guard keeps a second loop from starting while the current one is running.
            if (_isAggregatingProgress) return;
            _isAggregatingProgress = true;

            long prevTransferredBytes = 0;
            var lastTime = Time.realtimeSinceStartup;

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Polls every 100 ms. On cancellation Task.Delay throws
                    // OperationCanceledException, which ends the loop through the catch below.
                    await Task.Delay(100, token);

                    // Pure read: compute aggregate from all jobs' current state.
                    long totalBytes = 0;
                    long downloadedBytes = 0;
                    long remainingBytes = 0;
                    var totalJobs = 0;
                    var prefetchedJobs = 0;
                    var completedJobs = 0;

                    foreach (var jobIdToken in _activeDownloadJobIds)
                    {
                        if (!jobsById.TryGetValue(jobIdToken, out var job)) continue;
                        totalJobs++;
                        // Failed jobs count as completed too, as does any status ordered at or
                        // after DOWNLOADED, so a failure does not hold the batch open.
                        if (job.Status >= WorldObjectStatus.DOWNLOADED || job.Status == WorldObjectStatus.DOWNLOAD_FAILED)
                            completedJobs++;

                        if (job.SizePrefetched)
                            prefetchedJobs++;

                        // Jobs whose size key was counted by an earlier job, or whose size is
                        // unknown, still count toward the job totals but add no bytes.
                        if (!job.CountInDownloadTotal || job.TotalBytes <= 0)
                            continue;

                        totalBytes += job.TotalBytes;
                        // Estimated bytes done are size times effective progress. For example, a
                        // 10 MB job at 0.3 adds 3 MB, and a finished or failed job adds its full
                        // size.
                        downloadedBytes += (long)(job.TotalBytes * GetEffectiveProgress01(job));
                        // Bytes still to fetch, scaled by the same progress, give the bytes
                        // actually transferred so far. This sum, not downloadedBytes, drives the
                        // speed estimate.
                        remainingBytes += (long)(job.RemainingDownloadBytes * GetEffectiveProgress01(job));
                    }

                    // Every registered job must have its size prefetched. Until then the percent
                    // below stays at 0, so the bar does not jump when a late size arrives.
                    var allSizesKnown = totalJobs > 0 && prefetchedJobs == totalJobs;

                    // Speed: apply EMA smoothing
                    var nowSec = Time.realtimeSinceStartup;
                    // The elapsed time is floored at 1 ms so the speed division never divides by
                    // zero.
                    var dtSec = Mathf.Max(0.001f, nowSec - lastTime);
                    var deltaTransferredBytes = remainingBytes - prevTransferredBytes;
                    // If the transferred sum drops between ticks, the speed is clamped to 0
                    // instead of going negative.
                    var instantSpeed = Mathf.Max(0f, deltaTransferredBytes / dtSec);
                    // With 0.1 s ticks, alpha = 0.1 / 0.85 ≈ 0.118. Each tick moves the average
                    // about 12% toward the instant speed, which smooths over roughly 0.75 s.
                    var alpha = dtSec / (0.75f + dtSec);
                    _emaSpeedBytesPerSec = Mathf.Max(0f, Mathf.Lerp(_emaSpeedBytesPerSec, instantSpeed, alpha));

                    // Percent: prefer size-weighted, fallback to job count
                    float percent01;
                    // For example, if sizes are known and 50 of 200 MB are done, the result is
                    // 0.25. If sizes are known but every size is 0 (bundles already cached), 3 of
                    // 4 finished jobs give 0.75.
                    if (!allSizesKnown)
                        percent01 = 0f;
                    else if (totalBytes > 0)
                        percent01 = Mathf.Clamp01((float)downloadedBytes / totalBytes);
                    else
                        percent01 = totalJobs > 0 ? Mathf.Clamp01((float)completedJobs / totalJobs) : 0f;
                    _lastReportedPercent01 = Mathf.Max(_lastReportedPercent01, percent01);

                    RaiseUpdateDownloadProgress(new DownloadProgressInfo
                    {
                        TotalBytes = totalBytes,
                        DownloadedBytes = downloadedBytes,
                        Percent01 = _lastReportedPercent01,
                        SpeedBytesPerSec = _emaSpeedBytesPerSec,
                        DebugTotalJobs = totalJobs,
                        DebugPrefetchedJobs = prefetchedJobs,
                        DebugAllSizesKnown = allSizesKnown,
                        DebugJobSummary = string.Empty
                    });

                    // The baseline for the next tick's byte difference is saved here.
                    prevTransferredBytes = remainingBytes;
                    lastTime = nowSec;
                }

            }
            catch (OperationCanceledException)
            {
                // Expected on cancel
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[AggregateProgressLoop] Error: {ex.Message}");
            }
            finally
            {
                // The guard is cleared only if this loop's token is still current, or if no source
                // exists. A stale loop that ends late then cannot clear the flag a newer loop has
                // set.
                if (_aggregateProgressCts == null || _aggregateProgressCts.Token == token)
                    _isAggregatingProgress = false;
            }
        }

        /// <summary>
        /// Runs at most once per session. It reports every counted job as fully downloaded at 100%
        /// and zero speed, ends the session, stops the loop and then runs the base class's
        /// completion check.
        /// </summary>
        private void FinalizeAggregateProgress()
        {
            if (_hasRaisedAllDownloadsCompleted)
                return;

            long totalBytes = 0;
            long downloadedBytes = 0;
            var totalJobs = 0;
            var prefetchedJobs = 0;

            foreach (var jobIdToken in _activeDownloadJobIds)
            {
                if (!jobsById.TryGetValue(jobIdToken, out var job))
                    continue;

                totalJobs++;
                if (job.SizePrefetched)
                    prefetchedJobs++;

                if (!job.CountInDownloadTotal || job.TotalBytes <= 0)
                    continue;

                totalBytes += job.TotalBytes;
                // Counted jobs are reported at full size here, including failed ones, so the final
                // report always shows downloaded equal to total.
                downloadedBytes += job.TotalBytes;
            }

            var allSizesKnown = totalJobs > 0 && prefetchedJobs == totalJobs;
            var debugJobSummary = string.Empty;

            _lastReportedPercent01 = 1f;
            _emaSpeedBytesPerSec = 0f;
            RaiseUpdateDownloadProgress(new DownloadProgressInfo
            {
                TotalBytes = totalBytes,
                DownloadedBytes = downloadedBytes,
                Percent01 = 1f,
                SpeedBytesPerSec = 0f,
                DebugTotalJobs = totalJobs,
                DebugPrefetchedJobs = prefetchedJobs,
                DebugAllSizesKnown = allSizesKnown,
                DebugJobSummary = debugJobSummary
            });
            SceneTransitionFlowLogger.Log("Download", "AggregateProgressFinalized", $"jobs={totalJobs} prefetched={prefetchedJobs} downloaded={downloadedBytes} total={totalBytes} allSizesKnown={allSizesKnown}");

            // The flags are set before the loop stops. The next RegisterAddressableJob or
            // RegisterFileJob call therefore starts a new session.
            _hasRaisedAllDownloadsCompleted = true;
            _isDownloadSessionActive = false;
            StopAggregateProgressLoop();
            SceneTransitionFlowLogger.Log("Download", "CheckAllDownloadsCompletedAfterAggregateFinalize", $"activeJobs={_activeDownloadJobIds.Count}");
            CheckAllDownloadsCompleted();
        }

        /// <summary>
        /// Debounces finalization. For example, job A finishes at t=0 (version 1) and job B
        /// registers at t=0.5 (version 2). At t=1 the first call sees the version has moved and
        /// returns, and the second call decides at t=1.5.
        /// </summary>
        private async void ScheduleFinalizeAggregateProgress()
        {
            if (!_isDownloadSessionActive || _hasRaisedAllDownloadsCompleted)
                return;

            var version = ++_downloadCompletionVersion;
            // The one-second wait lets closely spaced completion and registration events collapse
            // into one finalization.
            await Task.Delay(1000);
            if (version != _downloadCompletionVersion)
                return;
            // If any registered job is still running, this call returns. That job's own completion
            // or failure event schedules another attempt.
            if (!AllRegisteredDownloadsCompleted())
                return;

            // Waits up to 3 s for file sizes from the HEAD requests. The version and completion
            // are then checked again, because new jobs may have registered during the wait.
            await WaitForSizePrefetchesAsync(3f);
            if (version != _downloadCompletionVersion)
                return;
            if (!AllRegisteredDownloadsCompleted())
                return;

            FinalizeAggregateProgress();
        }

        /// <summary>
        /// Returns false for an empty session, so a session with no jobs never finalizes. It also
        /// returns false if a registered id has no entry in jobsById.
        /// </summary>
        private bool AllRegisteredDownloadsCompleted()
        {
            if (_activeDownloadJobIds.Count == 0)
                return false;

            foreach (var jobIdToken in _activeDownloadJobIds)
            {
                if (!jobsById.TryGetValue(jobIdToken, out var job))
                    return false;

                if (job.Status < WorldObjectStatus.DOWNLOADED && job.Status != WorldObjectStatus.DOWNLOAD_FAILED)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A success sets DOWNLOADED and a failure sets DOWNLOAD_FAILED. Aggregation treats both as
        /// finished, and finalization is scheduled in either case.
        /// </summary>
        private void OnDownloadCompleted(int jobId, bool isSuccess, string arg3)
        {
            if (isSuccess)
            {
                UpdateJobStatus(jobId.ToString(), WorldObjectStatus.DOWNLOADED);
            }
            else
            {
                UpdateJobStatus(jobId.ToString(), WorldObjectStatus.DOWNLOAD_FAILED);
            }

            CalculateDownloadPercentage();
            ScheduleFinalizeAggregateProgress();
        }

        /// <summary>
        /// A failure event ends the job just like an unsuccessful completion, so it also schedules
        /// finalization.
        /// </summary>
        private void OnDownloadFailed(int jobId, string jobName, string errorMessage)
        {
            UpdateJobStatus(jobId.ToString(), WorldObjectStatus.DOWNLOAD_FAILED);
            Debug.LogError($"[DownloadAddressable] DOWNLOAD_FAILED with jobIdGo : {jobId}] \n jobName: {jobName} \n" + errorMessage);
            ScheduleFinalizeAggregateProgress();
        }

        /// <summary>
        /// The size is looked up before enqueueing so the job registers with its bytes. Without a
        /// callback, a spawn is queued and the job id comes back right after enqueueing. With a
        /// callback, the method waits for the download, loads the asset as T, invokes the callback
        /// and only then returns.
        /// </summary>
        public async Task<int> DownloadAddressable<T>(string version, string addressableKey, Action<T, string> onDownloadCompleted = null)
        {
            var (displaySize, remainingSize) = await GetAddressableDownloadSizeBeforeEnqueueAsync(version, addressableKey);
            var resourceId = _downloadManager.Enqueue(new AddressableDownloadRequest(version, addressableKey));
            RegisterAddressableJob(resourceId.ToString(), version, addressableKey, displaySize, remainingSize);

            if (onDownloadCompleted == null)
            {
                // The lambda runs later through the spawn queue, and SpawnAction itself waits for
                // the download to finish.
                EnqueueGameObjectSpawn(() => SpawnAction(resourceId, version, addressableKey));
            }
            else
            {
                await _downloadManager.WaitAsync(resourceId);
                var loadedData = await _addressableLoader.LoadAssetAsync<T>(version, addressableKey);

                onDownloadCompleted(loadedData, resourceId.ToString());
            }

            return resourceId;
        }

        /// <summary>
        /// Only the download wait and the scene load are inside the try block. Failures there are
        /// logged and reported through onLoadedFailed instead of being thrown to the caller.
        /// </summary>
        public async Task DownloadSceneAddressable(
            string catalogAlias,
            string addressableKey,
            LoadSceneMode mode,
            Action<SceneInstance, string> onDownloadCompleted = null,
            Action onLoadedFailed = null)
        {
            SceneTransitionFlowLogger.Log("Download", "SceneAddressableDownloadStart", $"catalog={catalogAlias ?? "<null>"} key={addressableKey ?? "<null>"} mode={mode}");

            var (displaySize, remainingSize) = await GetAddressableDownloadSizeBeforeEnqueueAsync(catalogAlias, addressableKey);
            SceneTransitionFlowLogger.Log("Download", "SceneAddressableSizeResolved", $"catalog={catalogAlias ?? "<null>"} key={addressableKey ?? "<null>"} displayBytes={displaySize} remainingBytes={remainingSize}");
            var jobIdScene = _downloadManager.Enqueue(new AddressableDownloadRequest(catalogAlias, addressableKey));
            RegisterAddressableJob(jobIdScene.ToString(), catalogAlias, addressableKey, displaySize, remainingSize);
            SceneTransitionFlowLogger.Log("Download", "SceneAddressableJobRegistered", $"jobId={jobIdScene} catalog={catalogAlias ?? "<null>"} key={addressableKey ?? "<null>"}");

            try
            {
                SceneTransitionFlowLogger.Log("Download", "SceneAddressableWaitDownloadStart", $"jobId={jobIdScene} key={addressableKey ?? "<null>"}");
                await _downloadManager.WaitAsync(jobIdScene);
                SceneTransitionFlowLogger.Log("Download", "SceneAddressableWaitDownloadDone", $"jobId={jobIdScene} key={addressableKey ?? "<null>"}");

                // After download, load the scene
                SceneTransitionFlowLogger.Log("Download", "SceneAddressableLoadSceneStart", $"catalog={catalogAlias ?? "<null>"} key={addressableKey ?? "<null>"} mode={mode}");
                var sceneInstance = await _addressableLoader.LoadSceneAsync(catalogAlias, addressableKey, mode);
                SceneTransitionFlowLogger.Log("Download", "SceneAddressableLoadSceneDone", $"jobId={jobIdScene} key={addressableKey ?? "<null>"} scene={sceneInstance.Scene.name} valid={sceneInstance.Scene.IsValid()}");
                onDownloadCompleted?.Invoke(sceneInstance, jobIdScene.ToString());
            }
            catch (Exception ex)
            {
                SceneTransitionFlowLogger.Log("Download", "SceneAddressableFailed", $"catalog={catalogAlias ?? "<null>"} key={addressableKey ?? "<null>"} error={ex.Message}");
                Debug.LogError($"[DownloadSceneAddressable] Failed to load scene: {addressableKey}\nError: {ex}");
                onLoadedFailed?.Invoke();
            }
        }

        /// <summary>
        /// Waits for the download, loads the asset as a GameObject and creates one instance with
        /// InstantiateAsync. The job ends as SPAWNED, or as SPAWN_FAILED if anything throws, and
        /// the result carries the instance or null.
        /// </summary>
        private async Task<AddressableSpawnResult> SpawnAction(int jobIdGo, string catalogAlias, string addressableKey)
        {
            var result = new AddressableSpawnResult
            {
                CatalogAlias = catalogAlias,
                Key = addressableKey,
                GameObjectID = jobIdGo
            };

            try
            {
                // Wait for downloadManager to complete the download
                await _downloadManager.WaitAsync(jobIdGo);

                // After download, load and instantiate on main thread
                var goVisual = await _addressableLoader.LoadAssetAsync<GameObject>(catalogAlias, addressableKey);
                if (goVisual == null)
                {
                    Debug.LogError($"[EntitiesRootLoad] LoadAssetAsync returned null jobId={jobIdGo} catalog={catalogAlias} key={addressableKey}");
                }

                var instantiate = Object.InstantiateAsync(goVisual);
                await instantiate;

                result.IsSuccess = true;
                // With one original, InstantiateAsync's result array holds that single instance at
                // index 0.
                result.GoVisual = instantiate.Result[0];

                UpdateJobStatus(jobIdGo.ToString(), addressableKey, WorldObjectStatus.SPAWNED);
            }
            catch (Exception e)
            {
                result.IsSuccess = false;
                result.GoVisual = null;
                UpdateJobStatus(jobIdGo.ToString(), addressableKey, WorldObjectStatus.SPAWN_FAILED);
                Debug.LogError($"[EntitiesRootLoad] SpawnAction failed jobId={jobIdGo} catalog={catalogAlias} key={addressableKey}\n{e}");
            }

            return result;
        }

        /// <summary>
        /// Resolves the URL and metadata through the API. The metadata file name is used unless it
        /// is empty or has no dot, in which case the name comes from a HEAD request.
        /// </summary>
        public async Task<string> DownloadFile(string key, string version, string saveLocation)
        {
            var data = await _elrenexApi.ApiResourcesService.GetResourceUrl(key, version);
            var fileName = data.Metadata.FileName;
            var fileUrl = data.Url;


            if (string.IsNullOrEmpty(fileName) || !fileName.Contains("."))
            {
                fileName = await GetFileNameFromUrl(fileUrl);
            }

            fileName = GetLocalFileName(fileName);
            var filePath = Path.Combine(saveLocation, fileName);


            // An existing file is returned at once, whatever its content. No job is registered, so
            // it does not affect session progress.
            if (File.Exists(filePath))
            {
                return filePath;
            }

            // The job is registered after Enqueue, because the id used as the job key comes from
            // Enqueue.
            var jobIdFile = _downloadManager.Enqueue(new FileDownloadRequest(fileUrl, filePath));
            RegisterFileJob(jobIdFile.ToString(), fileName, fileUrl);

            await _downloadManager.WaitAsync(jobIdFile);

            UpdateJobStatus(jobIdFile.ToString(), fileName, WorldObjectStatus.DOWNLOADED);
            return filePath;
        }

        /// <summary>
        /// Same caching and job flow as the overload above, with the file name taken from the URL.
        /// </summary>
        public async Task<string> DownloadFile(string fileUrl, string saveLocation)
        {
            var fileName = GetLocalFileName(await GetFileNameFromUrl(fileUrl));

            var filePath = Path.Combine(saveLocation, fileName);

            if (!File.Exists(filePath))
            {
                var jobIdFile = _downloadManager.Enqueue(new FileDownloadRequest(fileUrl, filePath));
                RegisterFileJob(jobIdFile.ToString(), fileName, fileUrl);

                await _downloadManager.WaitAsync(jobIdFile);

                UpdateJobStatus(jobIdFile.ToString(), fileName, WorldObjectStatus.DOWNLOADED);
            }

            return filePath;
        }

        /// <summary>
        /// Files are downloaded one after another, each awaited before the next. A clip whose load
        /// fails is logged and skipped, so the list can be shorter than urls.
        /// </summary>
        public async Task<List<AudioClip>> DownloadListAudioClips(List<string> urls, string saveLocation)
        {
            var listClips = new List<AudioClip>();
            if (!Directory.Exists(saveLocation))
            {
                Directory.CreateDirectory(saveLocation);
            }

            foreach (var url in urls)
            {
                var assetPath = await DownloadFile(url, saveLocation);
                await AudioUtils.LoadAudioClip(assetPath, (clip) => { listClips.Add(clip); },
                    (exception) => { Debug.LogError("Load audioClip failed: " + exception); });
            }

            return listClips;
        }

        public async Task<List<AudioClip>> DownloadListAudioClipsByResourceKeys(List<string> resourceKeys,
            string saveLocation)
        {
            var listClips = new List<AudioClip>();
            if (!Directory.Exists(saveLocation))
            {
                Directory.CreateDirectory(saveLocation);
            }

            foreach (var resourceKey in resourceKeys)
            {
                // string.Empty is passed as the version to the resource lookup.
                var assetPath = await DownloadFile(resourceKey, string.Empty, saveLocation);
                await AudioUtils.LoadAudioClip(assetPath, (clip) => { listClips.Add(clip); },
                    (exception) => { Debug.LogError("Load audioClip failed: " + exception); });
            }

            return listClips;
        }

        /// <summary>
        /// Returns null if the clip fails to load.
        /// </summary>
        public async Task<AudioClip> DownloadAudioClipsByResourceKey(string resourceKey, string saveLocation)
        {
            AudioClip audioClip = null;
            if (!Directory.Exists(saveLocation))
            {
                Directory.CreateDirectory(saveLocation);
            }

            var assetPath = await DownloadFile(resourceKey, string.Empty, saveLocation);
            await AudioUtils.LoadAudioClip(assetPath, (clip) => { audioClip = clip; },
                (exception) => { Debug.LogError("Load audioClip failed: " + exception); });

            return audioClip;
        }

        public async Task<string> GetFileNameFromUrl(string url)
        {
            // The HEAD request is polled once per frame with Task.Yield until it finishes.
            using var headRequest = UnityWebRequest.Head(url);
            var op = headRequest.SendWebRequest();

            while (!op.isDone)
            {
                await Task.Yield();
            }

            if (headRequest.result != UnityWebRequest.Result.Success)
            {
                // Uses the last path segment of the URL with query and fragment removed:
                // ".../a/b.mp3?x=1" gives "b.mp3". "UnknownFile.mp3" is used only when that
                // segment is empty.
                var failedName = System.IO.Path.GetFileName(url.Split('?', '#')[0]);
                return string.IsNullOrEmpty(failedName) ? "UnknownFile.mp3" : failedName; // fallback nếu không đọc được header
            }

            var contentDisposition = headRequest.GetResponseHeader("Content-Disposition");
            if (!string.IsNullOrEmpty(contentDisposition))
            {
                // For example, a header `attachment; filename="track.ogg"` yields track.ogg. The
                // quotes are optional and the match stops at a quote or semicolon.
                var match = Regex.Match(contentDisposition, "filename=\"?([^\";]+)\"?");
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }

            // fallback: từ URL path (bỏ query)
            var urlPath = url.Split('?', '#')[0];
            // This can return an empty string, for example for a URL ending in '/'.
            // GetLocalFileName then rejects that name.
            return System.IO.Path.GetFileName(urlPath);
        }

        /// <summary>
        /// Keeps only the last path segment, treating backslashes as separators too, so
        /// "dir\\sub\\a.mp3" becomes "a.mp3" and is combined directly under saveLocation. Null,
        /// empty, "." and ".." throw InvalidOperationException.
        /// </summary>
        private static string GetLocalFileName(string fileName)
        {
            var name = Path.GetFileName((fileName ?? string.Empty).Replace('\\', '/'));
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                throw new InvalidOperationException($"Invalid file name: {fileName}");
            return name;
        }

        private void RegisterAddressableJob(string jobId, string catalogAlias, string addressableKey, long displaySize, long remainingSize)
        {
            BeginDownloadSessionIfNeeded();

            // An existing entry for this id is reused. Its status only moves forward to
            // DOWNLOADING and is never moved backwards.
            if (!jobsById.TryGetValue(jobId, out var job))
            {
                job = new ProcessingJob
                {
                    JobID = jobId,
                    JobName = addressableKey,
                    Status = WorldObjectStatus.DOWNLOADING
                };

                jobsById[jobId] = job;
            }
            else if (job.Status < WorldObjectStatus.DOWNLOADING)
            {
                job.Status = WorldObjectStatus.DOWNLOADING;
            }

            job.JobName = addressableKey;
            job.CatalogAlias = catalogAlias;
            job.AddressableKey = addressableKey;
            _activeDownloadJobIds.Add(jobId);
            job.DownloadSizeKey = BuildAddressableDownloadSizeKey(catalogAlias, addressableKey);
            // Only the first job with this catalog and key is counted. A second job for the same
            // asset gets zero bytes, so the total is not doubled.
            job.CountInDownloadTotal = _countedDownloadSizeKeys.Add(job.DownloadSizeKey);
            job.TotalBytes = job.CountInDownloadTotal ? Math.Max(0, displaySize) : 0;
            job.RemainingDownloadBytes = job.CountInDownloadTotal ? Math.Max(0, remainingSize) : 0;
            // The sizes were resolved before enqueueing, so this job never holds the percent at
            // zero.
            job.SizePrefetched = true;

            // Registering bumps the completion version, which postpones any finalization already
            // pending.
            ScheduleFinalizeAggregateProgress();
        }

        /// <summary>
        /// Polls every 50 ms until every registered job has its size. On timeout it simply returns
        /// without throwing.
        /// </summary>
        private async Task WaitForSizePrefetchesAsync(float timeoutSeconds)
        {
            var startTime = Time.realtimeSinceStartup;

            while (Time.realtimeSinceStartup - startTime < timeoutSeconds)
            {
                if (_activeDownloadJobIds.Count > 0 && _activeDownloadJobIds.All(jobId => jobsById.TryGetValue(jobId, out var job) && job.SizePrefetched))
                    return;

                await Task.Delay(50);
            }

        }

        /// <summary>
        /// remainingSize is the bytes not yet cached. displaySize is the full dependency bundle
        /// size when known, otherwise remainingSize: with 80 MB of dependencies and 20 MB cached,
        /// the result is (80, 60). Any exception gives (0, 0), and that job is then left out of the
        /// byte totals.
        /// </summary>
        private async Task<(long displaySize, long remainingSize)> GetAddressableDownloadSizeBeforeEnqueueAsync(string catalogAlias, string addressableKey)
        {
            try
            {
                var remainingSize = await _addressableLoader.GetDownloadSizeAsync(catalogAlias, addressableKey);
                remainingSize = Math.Max(0, remainingSize);

                var dependencySize = await _addressableLoader.GetDependencyBundleSizeAsync(
                    catalogAlias,
                    addressableKey,
                    includeNestedDependencies: true);
                dependencySize = Math.Max(0, dependencySize);

                var displaySize = dependencySize > 0 ? dependencySize : remainingSize;
                return (displaySize, remainingSize);
            }
            catch (Exception)
            {
                return (0, 0);
            }
        }
        private static string BuildAddressableDownloadSizeKey(string catalogAlias, string addressableKey)
        {
            // The same key under two catalogs gives two different size keys, so both are counted.
            return catalogAlias + ":" + addressableKey;
        }

        /// <summary>
        /// A finished or failed job counts as 1 whatever its last progress event said. A null job
        /// counts as 0.
        /// </summary>
        private static float GetEffectiveProgress01(ProcessingJob job)
        {
            if (job == null)
                return 0f;

            if (job.Status >= WorldObjectStatus.DOWNLOADED || job.Status == WorldObjectStatus.DOWNLOAD_FAILED)
                return 1f;

            return Mathf.Clamp01(job.Progress01);
        }

        private void RegisterFileJob(string jobId, string fileName, string fileUrl)
        {
            BeginDownloadSessionIfNeeded();

            if (!jobsById.TryGetValue(jobId, out var job))
            {
                job = new ProcessingJob
                {
                    JobID = jobId,
                    JobName = fileName,
                    Status = WorldObjectStatus.DOWNLOADING
                };

                jobsById[jobId] = job;
            }
            else if (job.Status < WorldObjectStatus.DOWNLOADING)
            {
                job.Status = WorldObjectStatus.DOWNLOADING;
            }

            job.JobName = fileName;
            job.AddressableKey = fileUrl;
            _activeDownloadJobIds.Add(jobId);
            // The URL is the size key, so requesting the same URL twice in a session counts its
            // bytes once.
            job.DownloadSizeKey = fileUrl;
            job.CountInDownloadTotal = _countedDownloadSizeKeys.Add(job.DownloadSizeKey);
            // Not awaited: the HEAD request runs alongside the download. The aggregate percent
            // stays at 0 until this request sets SizePrefetched.
            PrefetchFileJobSizeAsync(job, fileUrl);

            ScheduleFinalizeAggregateProgress();
        }

        private async void PrefetchFileJobSizeAsync(ProcessingJob job, string fileUrl)
        {
            // A job whose size is already known, such as a reused entry, skips the extra HEAD
            // request.
            if (job == null || job.SizePrefetched)
                return;

            try
            {
                using var headRequest = UnityWebRequest.Head(fileUrl);
                var op = headRequest.SendWebRequest();

                while (!op.isDone)
                {
                    await Task.Yield();
                }

                if (headRequest.result == UnityWebRequest.Result.Success)
                {
                    var contentLength = headRequest.GetResponseHeader("Content-Length");
                    // If Content-Length is missing or not a number, the size stays as it was and
                    // the job adds no bytes.
                    if (long.TryParse(contentLength, out var headerSize))
                    {
                        job.TotalBytes = headerSize;
                        // A file job downloads the whole file, so all of it is still to come; the
                        // speed estimate is taken from these bytes.
                        job.RemainingDownloadBytes = headerSize;
                    }
                }
            }
            catch (Exception)
            {
                // Size is optional progress metadata. The download still proceeds without it.
            }
            finally
            {
                // The flag is set even on failure or a missing header, so a file job never blocks
                // the all-sizes-known check.
                job.SizePrefetched = true;
            }
        }

        /// <summary>
        /// Builds one entry per registered job with its id, name, status, progress and size fields,
        /// joined with "; ".
        /// </summary>
        private string BuildDownloadJobDebugSummary()
        {
            var parts = new List<string>();
            foreach (var jobIdToken in _activeDownloadJobIds)
            {
                if (!jobsById.TryGetValue(jobIdToken, out var job))
                    continue;

                parts.Add($"{job.JobID}:{job.JobName},status={job.Status},p={job.Progress01:F3},size={job.TotalBytes},remaining={job.RemainingDownloadBytes},prefetched={job.SizePrefetched},count={job.CountInDownloadTotal}");
            }

            return string.Join("; ", parts);
        }
    }
}
