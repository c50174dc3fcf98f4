/*
 * Wraps a cancellable download delegate with lifecycle events and pause, resume and stop controls.
 * StartAsync raises DownloadStarted, links a new token source to the caller's token and runs the
 * delegate. It raises DownloadCompleted only if awaiting the task does not throw; cancellation and
 * other exceptions from that await are caught and written to the console. Pause and Stop both
 * cancel the current source, and Resume replaces it and starts the delegate again. The Notify
 * methods let code holding the operation raise its events, including per-segment progress and
 * metadata.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Core.Download
{
    public class Operation
    {
        public event Action DownloadStarted;
        public event Action<int, float> SegmentDownloadProgressChanged;
        public event Action<float> DownloadProgressChanged;
        public event Action DownloadCompleted;
        public event Action<Metadata> MetaDataDetermined;

        public void NotifyDownloadStarted()
        {
            DownloadStarted?.Invoke();
        }

        public void NotifySegmentDownloadProgressChanged(int segmentIndex, float progress)
        {
            SegmentDownloadProgressChanged?.Invoke(segmentIndex, progress);
        }

        public void NotifyDownloadProgressChanged(float progress)
        {
            DownloadProgressChanged?.Invoke(progress);
        }

        public void NotifyDownloadCompleted()
        {
            DownloadCompleted?.Invoke();
        }

        public void NotifyMetaDataDetermined(Metadata obj)
        {
            MetaDataDetermined?.Invoke(obj);
        }

        private CancellationTokenSource _cancellationTokenSource;
        private Task _downloadTask;
        private readonly Func<CancellationToken, Task> _downloadAction;
        private readonly Options _options;

        public Task Task => _downloadTask;
        public Options Options => _options;

        public Operation(Options options, Func<CancellationToken, Task> downloadAction)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _downloadAction = downloadAction ?? throw new ArgumentNullException(nameof(downloadAction));
        }

        public async Task StartAsync(CancellationToken? cancellationTokenSource = null)
        {
            // The event fires before the token source is created, so on a first start a handler
            // calling Pause here finds no source and does nothing.
            DownloadStarted?.Invoke();
            // Because of the link, cancelling either the caller's token or this source ends the
            // download; with no token the link is to None, and only Pause or Stop can cancel it.
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource ?? CancellationToken.None);
            _downloadTask = _downloadAction(_cancellationTokenSource.Token);
            try
            {
                await _downloadTask;
                DownloadCompleted?.Invoke();
            }
            catch (OperationCanceledException)
            {
                // Cancellation from Pause, Stop or the caller ends here quietly, and
                // DownloadCompleted is not raised.
                Console.WriteLine("Download canceled.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Download failed: {ex.Message}");
            }
        }

        public void Start()
        {
            // The task is discarded, so callers see the outcome only through events or the Task
            // property, which holds the delegate's task.
            _ = StartAsync();
        }

        public void Pause()
        {
            // Returning early for a cancelled source makes repeated Pause calls no-ops; Stop uses
            // the same guard.
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
                return;
            
            _cancellationTokenSource.Cancel();
            Console.WriteLine("Download paused.");
        }

        public void Resume()
        {
            // The condition returns only when a source exists and is not cancelled, so Resume
            // continues both when nothing has started yet and after a pause or stop.
            if (!_cancellationTokenSource?.IsCancellationRequested ?? false)
                return;
            
            // StartAsync at once replaces this source with its own linked source, so the running
            // download's token comes from that one.
            _cancellationTokenSource = new CancellationTokenSource();
            Start();
            Console.WriteLine("Download resumed.");
        }

        public void Stop()
        {
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
                return;
            
            _cancellationTokenSource.Cancel();
            Console.WriteLine("Download stopped.");
        }
    }
}
