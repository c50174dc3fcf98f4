/*
 * Downloads one URL into a local file by splitting it into byte-range segments that run as jobs,
 * each writing at its own offset in a shared, pre-sized file. MakeDownload wraps the work in an
 * Operation and routes the client's private events to it. When the operation runs,
 * PrepareMetadataAsync probes the server and loads or creates a resume record, and
 * StartDownloadAsync then queues one job per unfinished segment and waits for all of them. Every
 * HTTP call goes through SendWithRetriesAsync, which backs off between attempts and applies a
 * timeout to each one. Segments share the running byte total and the resume record under locks,
 * and the record is deleted once every segment has finished.
 */
using Newtonsoft.Json;
using Elrenex.Core.Download.Request;
using Elrenex.Core.JobManager;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;


namespace Elrenex.Core.Download
{
    /// <summary>
    /// Each instance reuses one HttpClient for all probes and segments, and applies timeouts to
    /// each attempt instead of to the client.
    /// </summary>
    public class HttpFileDownloadClient : IDownloadClient<FileDownloadRequest>
    {
        /// <summary>
        /// Static, so switching it off silences Log and Error for every instance; it is on by
        /// default.
        /// </summary>
        public static bool VERBOSE { get; set; } = true;
        /// <summary>
        /// These events are private, so callers observe a download only through the Operation that
        /// MakeDownload last subscribed to them.
        /// </summary>
        private event Action DownloadStarted;
        private event Action<int, float> SegmentDownloadProgressChanged;
        private event Action<float> DownloadProgressChanged;
        private event Action DownloadCompleted;
        private event Action<Metadata> MetaDataDetermined;

        private readonly HttpClient _client;
        private readonly object _consoleLock = new object();   // Lock for console output
        private readonly object _metaFileLock = new object(); // Lock for metadata file writing
        private readonly object _progressLock = new object();   // Lock for progress updates
        /// <summary>
        /// Bytes written by all segments of the current download together; it is reset at each
        /// start and touched only under _progressLock.
        /// </summary>
        private long _totalBytesDownloaded;
        /// <summary>
        /// Kept so that the next MakeDownload call can unsubscribe this operation's handlers.
        /// </summary>
        private Operation _operation;
        /// <summary>
        /// Rebuilt by every StartDownloadAsync call and created with that download's segment count.
        /// </summary>
        private JobManager.JobManager _jobManager;

        public HttpFileDownloadClient()
        {
            // Each attempt carries its download's own timeout, since the client's Timeout cannot
            // change once it has sent a request.
            _client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        /// <summary>
        /// Packages the download as an Operation whose delegate receives a cancellation token,
        /// prepares the metadata, publishes it and then downloads. A null options becomes defaults,
        /// and the delegate shares that same Options object, so PrepareMetadataAsync may lower its
        /// SegmentCount.
        /// </summary>
        public Operation MakeDownload(string sourceUrl, string destinationPath, Options options = null)
        {
            if (options == null)
                options = new Options();

            // The resume record sits next to the target: movie.bin gets movie.bin.dlmeta.
            string metadataPath = destinationPath + ".dlmeta";
            Operation operation = new Operation(options, async (cancellationToken) =>
             {
                 Metadata metadata = await PrepareMetadataAsync(sourceUrl, destinationPath, options, metadataPath);
                 MetaDataDetermined?.Invoke(metadata);

                 await StartDownloadAsync(sourceUrl, destinationPath, options, metadata, metadataPath, cancellationToken);
                 Debug.Log("Download completed");
             });

            // The client runs one download at a time, so the previous operation stops receiving
            // its events before the new one subscribes.
            if (_operation != null)
            {
                DownloadStarted -= _operation.NotifyDownloadStarted;
                SegmentDownloadProgressChanged -= _operation.NotifySegmentDownloadProgressChanged;
                DownloadProgressChanged -= _operation.NotifyDownloadProgressChanged;
                DownloadCompleted -= _operation.NotifyDownloadCompleted;
                MetaDataDetermined -= _operation.NotifyMetaDataDetermined;
            }
            _operation = operation;

            DownloadStarted += operation.NotifyDownloadStarted;
            SegmentDownloadProgressChanged += operation.NotifySegmentDownloadProgressChanged;
            DownloadProgressChanged += operation.NotifyDownloadProgressChanged;
            DownloadCompleted += operation.NotifyDownloadCompleted;
            MetaDataDetermined += operation.NotifyMetaDataDetermined;

            return operation; 
        }

        /// <summary>
        /// Decides the segment layout and resume state. Without range support the segment count is
        /// forced to 1, because a single open request must fetch the whole body. Stored metadata is
        /// reused only when resume is enabled and its TotalSize equals the probed size. Otherwise
        /// fresh metadata is written at once, so an interrupted run can resume from it.
        /// </summary>
        private async Task<Metadata> PrepareMetadataAsync(string sourceUrl, string destinationPath, Options options, string metadataPath)
        {
            FileDownloadInfo fileDownloadInfo = await GetServerDownloadSupportedInfoAsync(sourceUrl, options);

            if (!fileDownloadInfo.IsRangeDownloadSupported)
            {
                Log("Server does not support Range download. Using a single segment.");
                options.SegmentCount = 1;
            }

            long totalSize = fileDownloadInfo.TotalBytes;
            Metadata metadata = null;

            if (options.EnableResume && System.IO.File.Exists(metadataPath))
            {
                metadata = LoadMetadata(metadataPath);
                if (metadata != null && metadata.TotalSize != totalSize)
                {
                    Log("File size mismatch. Ignoring metadata and starting fresh.");
                    metadata = null;
                }
            }

            if (metadata == null)
            {
                metadata = new Metadata(totalSize, options.SegmentCount);
                SaveMetadata(metadata, metadataPath);
            }

            // A record without a segment count gets one computed from the file size and is saved
            // again, so a resumed run keeps the same split.
            if (metadata.SegmentCount == null)
            {
                metadata.SegmentCount = CalculateOptimalSegmentCount(totalSize, options);
                SaveMetadata(metadata, metadataPath);
            }

            return metadata;
        }

        /// <summary>
        /// Downloads every unfinished segment through the job manager and returns only when all
        /// jobs finish. Cancellation and other failures are logged and rethrown, so the operation's
        /// task sees them. The metadata file is deleted only on success, which leaves finished
        /// segments recorded for a later resume.
        /// </summary>
        private async Task StartDownloadAsync(string sourceUrl, string destinationPath, Options options, 
            Metadata metadata, string metadataPath, CancellationToken cancellationToken)
        {
            try
            {
                // Reset progress
                lock (_progressLock)
                {
                    _totalBytesDownloaded = 0;
                }
                DownloadStarted?.Invoke();

                // OpenOrCreate keeps bytes written by an earlier run, which skipped segments rely
                // on. ReadWrite sharing lets each segment open its own stream while this one stays
                // open until the method ends.
                await using FileStream fileStream = new FileStream(destinationPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                // Sizing the file up front lets each segment open it with FileMode.Open and write
                // at its own offset without extending it. An unknown size (-1) empties the file,
                // and the single segment extends it.
                fileStream.SetLength(Math.Max(metadata.TotalSize, 0));

                // Integer division, with the last segment absorbing the remainder: 1000 bytes over
                // 3 segments gives ranges 0-332, 333-665 and 666-999. With an unknown size (-1)
                // and one segment, chunkSize is -1 and end becomes -2, which the segment treats as
                // an open range.
                long chunkSize = metadata.TotalSize / metadata.SegmentCount.Value;
                _jobManager = new JobManager.JobManager(metadata.SegmentCount.Value);
                // Pause and Stop cancel this token; the segment jobs stop with it.
                using var stopSegmentsOnCancel = cancellationToken.Register(_jobManager.StopAll);
                // Subscribe JobManager progress to DownloadProgressChanged
                _jobManager.Progress += DownloadProgressChanged;

                for (int i = 0; i < metadata.SegmentCount; i++)
                {
                    var start = i * chunkSize;
                    var end = (i == metadata.SegmentCount - 1) ? metadata.TotalSize - 1 : start + chunkSize - 1;
                    var segmentIndex = i; // Capture the value of i for this iteration
                    // Skipped segments still report full progress so segment listeners see them as
                    // done; their bytes are not added to the running total.
                    if (options.EnableResume && metadata.CompletedSegments.Contains(segmentIndex))
                    {
                        SegmentDownloadProgressChanged?.Invoke(segmentIndex, 1);
                        Log($"Segment {segmentIndex} already completed. Skipping...");
                        continue;
                    }

                    // The job key hashes the URL with the segment index appended, so the segments
                    // of one download get different keys.
                    var hashedUrl = Utils.GenerateSHA256Hash(sourceUrl + segmentIndex.ToString());
                    var jobTask = _jobManager.CreateJob(async (progress, jobCancellationToken) =>
                    {
                        await DownloadSegmentAsync(sourceUrl, destinationPath, start, end, options,
                            metadata, metadataPath, segmentIndex, progress, jobCancellationToken);
                        // The job yields no result; its data goes straight to the file.
                        return null;

                    }, hashedUrl, $"Segment {segmentIndex}", jobClaimerId: 0);

                    jobTask.Progress += (percentage) =>
                    {
                        // Report segment-specific progress
                        SegmentDownloadProgressChanged?.Invoke(segmentIndex, percentage);
                    };

                    _jobManager.EnqueueJob(jobTask);
                }

                // Wait for all downloads to finish
                await _jobManager.WaitForAllJobsToComplete();

                // Reached only after every job has finished, so removing the record means a later
                // call for the same target starts fresh.
                if (System.IO.File.Exists(metadataPath))
                    System.IO.File.Delete(metadataPath);

                DownloadCompleted?.Invoke();

                Log($"File successfully downloaded to: {destinationPath}");
            }
            catch (OperationCanceledException)
            {
                Error("Download was canceled.");
                throw;
            }
            catch (Exception ex)
            {
                Error($"An error occurred during download: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Streams one byte range into the shared file at offset start; the file must already
        /// exist, which StartDownloadAsync ensures. Written bytes are added to the shared total
        /// under _progressLock, so the whole-file fraction stays consistent across segments. The
        /// index is recorded as complete only after the body is fully read, so a segment
        /// interrupted midway is fetched again from its start on resume.
        /// </summary>
        private async Task DownloadSegmentAsync(string url, string destinationPath, long start, long end,
            Options options, Metadata metadata, string metadataPath, int segmentIndex,
            IProgress<float> progress, CancellationToken cancellationToken)
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
            try
            {
                // An unknown total size leaves the end negative; the range is then left open.
                requestMessage.Headers.Range = new RangeHeaderValue(start, end < 0 ? null : end);
                options.RequestConfiguration?.Invoke(requestMessage);

                // The request already carries the Range header and the caller's configuration; each
                // retry sends a copy of it.
                using var response = await SendWithRetriesAsync(requestMessage, options.MaxTryAgainOnFailover, options.Timeout);

                await using var fs = new FileStream(destinationPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                fs.Seek(start, SeekOrigin.Begin);

                await using var contentStream = await response.Content.ReadAsStreamAsync();
                // Keeps the buffer between 8 KiB and 256 KiB: a configured 1024 becomes 8192, and
                // 1 MiB becomes 262144.
                var bufferSize = Math.Clamp(options.BufferBlockSize, 8192, 262144);
                var buffer = new byte[bufferSize];
                long totalRead = 0;
                int bytesRead;

                while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    await fs.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                    totalRead += bytesRead;

                    lock (_progressLock)
                    {
                        _totalBytesDownloaded += bytesRead;
                        progress?.Report(((float)_totalBytesDownloaded) / metadata.TotalSize);
                    }

                    // Fraction over the inclusive range: a 0-332 segment that has read 111 bytes
                    // reports 111/333, about 0.33.
                    SegmentDownloadProgressChanged?.Invoke(segmentIndex, ((float)totalRead) / (end - start + 1));


                    if (options.MaximumBytesPerSecond != null)
                    {
                        // Sleeps after each read for the time a full buffer would take at the
                        // limit: a 65536-byte buffer at 1,000,000 bytes per second waits 65 ms.
                        // Each segment waits on its own.
                        int delay = CalculateDelay(buffer.Length, options.MaximumBytesPerSecond.Value);
                        if (delay > 0)
                            await Task.Delay(delay, cancellationToken);
                    }
                }

                // Segments finish concurrently, so adding to the shared set and rewriting the file
                // happen together under one lock; without it, two saves could interleave, or the
                // set could change while it is being serialised.
                lock (_metaFileLock)
                {
                    metadata.CompletedSegments.Add(segmentIndex);
                    SaveMetadata(metadata, metadataPath);
                }

                Log($"Segment {segmentIndex} completed.");
            }
            finally
            {
                requestMessage.Dispose();
            }
        }

        

        /// <summary>
        /// Probes with a one-byte range first, and a known length from that probe also marks ranges
        /// as supported. Otherwise a plain GET supplies Content-Length, or -1 when the server omits
        /// it, and range support stays false.
        /// </summary>
        private async Task<FileDownloadInfo> GetServerDownloadSupportedInfoAsync(string url, Options options)
        {
            FileDownloadInfo fileDownloadInfo = new FileDownloadInfo()
            {
                TotalBytes = await GetRangeSupportedTotalDownloadBytesAsync(url, options)
            };

            if(fileDownloadInfo.TotalBytes > -1)
            {
                fileDownloadInfo.IsRangeDownloadSupported = true;
                return fileDownloadInfo;
            }

            fileDownloadInfo.TotalBytes = await GetTotalDownloadBytesAsync(url, options);
            return fileDownloadInfo;
        }

        /// <summary>
        /// Asks for bytes 0-0 and reads headers only. Only a 206 reply whose Content-Range carries
        /// a total length counts: "bytes 0-0/52428800" yields 52428800. A 200 reply, a "*" total or
        /// a missing header yields -1.
        /// </summary>
        private async Task<long> GetRangeSupportedTotalDownloadBytesAsync(string url, Options options)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            try
            {
                options.RequestConfiguration?.Invoke(request);
                // Set after the caller's configuration, so the probe range replaces any Range that
                // configuration added.
                request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(0, 0);

                using var response = await SendWithRetriesAsync(request, options.MaxTryAgainOnFailover, options.Timeout, HttpCompletionOption.ResponseHeadersRead);

                if (response.StatusCode is not System.Net.HttpStatusCode.PartialContent)
                    return -1;

                return (response.Content.Headers.ContentRange?.HasLength ?? false)
                    ? response.Content.Headers.ContentRange!.Length!.Value
                    : -1;
            }
            finally
            {
                request?.Dispose();
            }
        }

        /// <summary>
        /// Fallback when ranges are unusable; reads Content-Length from the headers of a full GET
        /// without consuming the body.
        /// </summary>
        private async Task<long> GetTotalDownloadBytesAsync(string url, Options options)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            try
            {
                options.RequestConfiguration?.Invoke(request);

                using var response = await SendWithRetriesAsync(request, options.MaxTryAgainOnFailover, options.Timeout, HttpCompletionOption.ResponseHeadersRead);

                return (response.Content.Headers.ContentLength.HasValue)
                    ? response.Content.Headers.ContentLength.Value
                    : -1;
            }
            finally
            {
                request?.Dispose();
            }
        }

        /// <summary>
        /// Tries up to maxRetries times, each attempt with its own timeout token. Any exception
        /// before the last attempt, including a timeout or a non-success status from
        /// EnsureSuccessStatusCode, waits 500 ms, then 1 s, 2 s and so on, and retries. The last
        /// attempt's exception propagates unchanged, and a maxRetries of 0 or less throws at once
        /// without sending. Only the method, URI and headers are copied to each attempt.
        /// </summary>
        private async Task<HttpResponseMessage> SendWithRetriesAsync(HttpRequestMessage request, int maxRetries, TimeSpan timeout, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        {
            int attempt = 0;
            while (attempt < maxRetries)
            {
                try
                {
                    // HttpClient refuses to send one message twice, so every attempt sends a copy.
                    using var attemptRequest = new HttpRequestMessage(request.Method, request.RequestUri);
                    foreach (var header in request.Headers)
                        attemptRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    using var timeoutSource = new CancellationTokenSource(timeout);
                    var response = await _client.SendAsync(attemptRequest, completionOption, timeoutSource.Token);
                    response.EnsureSuccessStatusCode();
                    return response;
                }
                catch when (attempt < maxRetries - 1)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(500 * Math.Pow(2, attempt)));
                }
                attempt++;
            }
            throw new HttpRequestException("Failed to complete request after retries.");
        }

        #region utility 
        /// <summary>
        /// Aims at one segment per OptimalSegmentSize bytes, clamped between MinSegments and
        /// MaxSegmentsPerServer: 100 MB at 10 MB each gives 10, capped to 8 when the maximum is 8.
        /// </summary>
        private int CalculateOptimalSegmentCount(long totalFileSize, Options options)
        {
            return (int)Math.Min(options.MaxSegmentsPerServer, Math.Max(options.MinSegments, totalFileSize / options.OptimalSegmentSize));
        }

        /// <summary>
        /// Overwrites the whole record each time; concurrent segments call it only while holding
        /// _metaFileLock.
        /// </summary>
        private void SaveMetadata(Metadata metadata, string metadataPath)
        {
            System.IO.File.WriteAllText(metadataPath, JsonConvert.SerializeObject(metadata));
        }

        /// <summary>
        /// Returns null when the file is absent; a file holding JSON null also gives null, which
        /// PrepareMetadataAsync treats as having no record.
        /// </summary>
        private Metadata LoadMetadata(string metadataPath)
        {
            if (!System.IO.File.Exists(metadataPath))
                return null;

            return JsonConvert.DeserializeObject<Metadata>(System.IO.File.ReadAllText(metadataPath));
        }

        /// <summary>
        /// Writes to both the process console and the Unity log, serialised so that concurrent
        /// segments do not interleave their lines.
        /// </summary>
        private void Log(string message)
        {
            if (!VERBOSE)
                return;

            lock (_consoleLock)
            {
                Console.WriteLine($"[HttpClientFileDownloader] {message}");
                Debug.Log($"[HttpClientFileDownloader] {message}");
            }
        }

        private void Error(string message)
        {
            if (!VERBOSE)
                return;

            lock (_consoleLock)
            {
                Console.WriteLine($"[HttpClientFileDownloader] {message}");
                Debug.LogError($"[HttpClientFileDownloader] {message}");
            }
        }

        private static int CalculateDelay(int bufferSize, long maxBytesPerSecond)
        {
            return (int)((double)bufferSize / maxBytesPerSecond * 1000);
        }
        #endregion utility 
        #region 
        /// <summary>
        /// Entry point for the request interface: starts a download with default Options, forwards
        /// whole-file progress to the caller's reporter and returns the save path once the
        /// operation's task completes.
        /// </summary>
        public async Task<object> DownloadAsync(FileDownloadRequest request, IProgress<float> progress = null, CancellationToken cancellationToken = default)
        {
            Operation operation = MakeDownload(request.Url, request.SaveLocation);
            if (progress != null)
                operation.DownloadProgressChanged += progress.Report;
            await operation.StartAsync(cancellationToken);
            // StartAsync only logs a failure or cancellation; awaiting the finished task rethrows it.
            await operation.Task;
            return request.SaveLocation;
        }
        #endregion

    }
}
