/*
 * Exercises the download stack against an in-process file server whose hooks can fail or delay a
 * range, log each request, or send chunked replies without a length. The first tests drive the
 * HTTP client directly: segmented downloads, resuming from the .dlmeta sidecar after a failure or
 * a pause, retrying, and ranges the server ignores. The later tests go through the download
 * manager on a job manager, using a registered handler factory and optionally a URL cache. xUnit
 * creates a new instance for each test, so each test writes into its own temporary folder, and
 * Dispose removes that folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Download;
using Elrenex.Core.Download.Caching;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Download.RequestHandler;
using Elrenex.Core.JobManager;
using Newtonsoft.Json;
using Xunit;

namespace Elrenex.Tests.D
{
    /// <summary>
    /// Tests in collection D run one at a time and apart from the UI tests in collection U.
    /// </summary>
    [Collection("D")]
    public sealed class DownloadTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("elrenex-d-").FullName;

        /// <summary>
        /// Produces deterministic bytes that differ from block to block. For example, i=1 gives 7,
        /// and i=256 gives (1792+1) mod 256 = 1 rather than 0. A segment written at the wrong
        /// offset therefore changes the file content.
        /// </summary>
        private static byte[] Content(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + i / 256)).ToArray();

        // J30: a segment that fails leaves the finished ones in .dlmeta; the next run fetches only the rest.
        [Fact]
        public async Task InterruptedSegmentedDownloadResumesFromDlmeta()
        {
            using var server = new LocalFileServer();
            var content = Content(40_000);
            var url = server.Add("big.bin", content);
            var target = Path.Combine(_folder, "big.bin");
            // With four segments over 40,000 bytes, the segments start at 0, 10000, 20000 and
            // 30000, so only the third segment fails.
            server.FailRange = start => start == 20_000;

            var first = new HttpFileDownloadClient().MakeDownload(url, target, new Options { SegmentCount = 4, MaxTryAgainOnFailover = 1 });
            await first.StartAsync();
            Assert.True(first.Task.IsFaulted);
            // The task faults, but the sidecar stays behind to record the segments that did
            // finish.
            Assert.True(File.Exists(target + ".dlmeta"));

            server.FailRange = _ => false;
            server.Requests.Clear();
            var progress = new ConcurrentBag<float>();
            var second = new HttpFileDownloadClient().MakeDownload(url, target, new Options { SegmentCount = 4, MaxTryAgainOnFailover = 1 });
            second.DownloadProgressChanged += progress.Add;
            await second.StartAsync();

            Assert.True(second.Task.IsCompletedSuccessfully);
            // Sorting makes the check independent of request order. After the one-byte 0-0
            // request, only the segment that failed before is fetched again.
            Assert.Equal(new[] { "GET big.bin bytes=0-0", "GET big.bin bytes=20000-29999" }, server.Requests.OrderBy(r => r).ToArray());
            Assert.Equal(content, File.ReadAllBytes(target));
            Assert.False(File.Exists(target + ".dlmeta"));
            Assert.NotEmpty(progress);
        }

        // J30: Pause stops the running segments and keeps the finished ones; Resume fetches the rest.
        [Fact]
        public async Task PausedDownloadResumesWithTheMissingSegment()
        {
            using var server = new LocalFileServer();
            var content = Content(40_000);
            var url = server.Add("paused.bin", content);
            var target = Path.Combine(_folder, "paused.bin");
            var slowOnce = 1;
            // The && binds tighter than ?:, and the Exchange runs only for start 20000. It returns
            // 1 once, so only the first request for that range is delayed 2000 ms and the resumed
            // request is not.
            server.DelayRangeMilliseconds = start => start == 20_000 && Interlocked.Exchange(ref slowOnce, 0) == 1 ? 2000 : 0;

            var operation = new HttpFileDownloadClient().MakeDownload(url, target, new Options { SegmentCount = 4, MaxTryAgainOnFailover = 1 });
            operation.Start();
            // Polls for up to 100 × 20 ms until the metadata lists three finished segments, so the
            // pause lands while only the slow segment is still running.
            for (var i = 0; i < 100 && CompletedSegments(target + ".dlmeta") < 3; i++)
                await Task.Delay(20);
            operation.Pause();
            // Pausing ends the operation's task as cancelled, while the sidecar is kept.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => operation.Task);
            Assert.True(File.Exists(target + ".dlmeta"));

            server.Requests.Clear();
            // Resumes the same operation object rather than creating a new one, and awaits its new
            // task.
            operation.Resume();
            await operation.Task;

            Assert.Contains("GET paused.bin bytes=20000-29999", server.Requests);
            Assert.DoesNotContain("GET paused.bin bytes=0-9999", server.Requests);
            Assert.Equal(content, File.ReadAllBytes(target));
            Assert.False(File.Exists(target + ".dlmeta"));
        }

        // J30: one client retries a request the server failed once, and serves a second download
        // whose events reach only its own operation.
        [Fact]
        public async Task OneClientRetriesAServerErrorAndDownloadsAgain()
        {
            using var server = new LocalFileServer();
            var content = Content(5_000);
            var url = server.Add("twice.bin", content);
            var failOnce = 1;
            // Fails the first request whatever its range; every later request succeeds.
            server.FailRange = _ => Interlocked.Exchange(ref failOnce, 0) == 1;
            var client = new HttpFileDownloadClient();

            var first = client.MakeDownload(url, Path.Combine(_folder, "one.bin"));
            var firstEvents = 0;
            first.DownloadProgressChanged += _ => Interlocked.Increment(ref firstEvents);
            await first.StartAsync();
            await first.Task;
            // Snapshots the first operation's progress count, so the later equality check proves
            // that the second download raised none of the first download's events.
            var eventsOfFirst = firstEvents;
            await client.DownloadAsync(new FileDownloadRequest(url, Path.Combine(_folder, "two.bin")));

            Assert.Equal(eventsOfFirst, firstEvents);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_folder, "one.bin")));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_folder, "two.bin")));
        }

        // J30: a server that ignores ranges and sends no length still yields the whole file, also
        // over a longer file left from before.
        [Fact]
        public async Task DownloadWithoutRangesOrLengthGetsTheWholeFile()
        {
            using var server = new LocalFileServer { Chunked = true };
            var content = Content(5_000);
            var target = Path.Combine(_folder, "chunked.bin");
            // Leaves an older 8,000-byte file in place; the equality check then requires the
            // result to be cut to exactly 5,000 bytes.
            File.WriteAllBytes(target, Content(8_000));

            await new HttpFileDownloadClient().DownloadAsync(new FileDownloadRequest(server.Add("chunked.bin", content), target));

            Assert.Equal(content, File.ReadAllBytes(target));
        }

        private static int CompletedSegments(string metadataPath)
        {
            // Any read or parse failure, a missing file or null JSON counts as zero finished
            // segments, so the polling loop simply tries again.
            try { return JsonConvert.DeserializeObject<Metadata>(File.ReadAllText(metadataPath))?.CompletedSegments.Count ?? 0; }
            catch (Exception) { return 0; }
        }

        // J31: the queue runs file jobs through the registered handler factory, keeps duplicates out,
        // and reports progress, completion and failure by job id.
        [Fact]
        public async Task DownloadManagerRunsQueuedJobsAndReportsEachOutcome()
        {
            using var server = new LocalFileServer();
            var content = Content(5_000);
            var url = server.Add("a.bin", content);
            var manager = new DownloadManager(new JobManager(10));
            manager.RegisterRequestHandlerFactory(() => new FileDownloadHandler(new HttpFileDownloadClient()));
            var completed = new ConcurrentDictionary<int, bool>();
            var failed = new ConcurrentBag<int>();
            var progressed = new ConcurrentBag<int>();
            manager.DownloadCompleted += (id, ok, _) => completed[id] = ok;
            manager.DownloadFailed += (id, _, _) => failed.Add(id);
            manager.DownloadProgressChanged += (id, _) => progressed.Add(id);

            var good = manager.Enqueue(new FileDownloadRequest(url, Path.Combine(_folder, "a.bin")));
            // The same request with RequestedFirst returns the already queued id, while the
            // default policy below throws for the duplicate.
            Assert.Equal(good, manager.Enqueue(new FileDownloadRequest(url, Path.Combine(_folder, "a.bin")), DuplicationEnqueuePolicy.RequestedFirst));
            Assert.Throws<InvalidOperationException>(() => manager.Enqueue(new FileDownloadRequest(url, Path.Combine(_folder, "a.bin"))));
            // The file was never added to the server, so this job fails.
            var missing = manager.Enqueue(new FileDownloadRequest(server.BaseUrl + "missing.bin", Path.Combine(_folder, "missing.bin")));

            await manager.WaitAsync(good);
            // Awaiting a failed job rethrows its failure.
            await Assert.ThrowsAnyAsync<Exception>(() => manager.WaitAsync(missing));
            await manager.WaitForAllDownloadsToComplete();
            // Gives the event handlers a short margin before the collections are read.
            await Task.Delay(100);

            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_folder, "a.bin")));
            Assert.True(completed[good]);
            // A failed job still raises DownloadCompleted, with false, as well as DownloadFailed.
            Assert.False(completed[missing]);
            Assert.Equal(new[] { missing }, failed.ToArray());
            Assert.Contains(good, progressed);
            // Only the file handler factory was registered.
            Assert.False(manager.IsHandlerFactoryRegistered<AddressableDownloadRequest>());
        }

        // J36: a request carrying the URL cache is served from it (under the URL's hash) until the
        // cached copy is older than the expiry, then fetched again.
        [Fact]
        public async Task CachedFileIsReusedUntilItExpires()
        {
            using var server = new LocalFileServer();
            var content = Content(3_000);
            var url = server.Add("cover.png", content);
            var cache = new CacheManager(Path.Combine(_folder, "cache"), TimeSpan.FromHours(1));
            var manager = new DownloadManager(new JobManager(10));
            manager.RegisterRequestHandlerFactory(() => new FileDownloadHandler(new HttpFileDownloadClient()));
            // Each fetch goes through the manager with the cache attached and waits for the job to
            // finish.
            async Task Fetch(string name) => await manager.WaitAsync(manager.Enqueue(new FileDownloadRequest(url, Path.Combine(_folder, name), cache)));

            await Fetch("first.png");
            var fetched = server.Requests.Count;
            await Fetch("second.png");
            // An unchanged request count shows the second copy came from the cache.
            Assert.Equal(fetched, server.Requests.Count);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_folder, "second.png")));
            // Cache entries are keyed by the SHA-256 hash of the URL.
            var cached = await cache.GetCachedFilePathAsync(Utils.GenerateSHA256Hash(url));
            Assert.Equal(content, File.ReadAllBytes(cached));

            // Backdates the cached file by two hours, past the one-hour expiry, so the next fetch
            // must go to the server.
            File.SetLastWriteTimeUtc(cached, DateTime.UtcNow.AddHours(-2));
            await Fetch("third.png");
            Assert.True(server.Requests.Count > fetched);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_folder, "third.png")));
        }

        public void Dispose()
        {
            // Only an IOException is swallowed; any other error still fails the cleanup.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
