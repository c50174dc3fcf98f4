/*
 * Runs one asynchronous action for a job manager and exposes its outcome as a task that is settled
 * once. RunAsync calls the action attempt after attempt, giving each attempt a token linked to
 * Cancel and cut off by that attempt's timeout. It forwards progress reports both to the Progress
 * event and to the callback it was given. A Cancel made before an attempt, or one the action
 * honours with an OperationCanceledException, ends the task cancelled instead of retrying.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Core.JobManager
{
    /// <summary>
    /// One unit of work for a JobManager: the action gets a progress reporter and a token, and is
    /// tried again on failure until MaxAttempts is used up. A timeout cancels only one attempt.
    /// </summary>
    public class Job
    {
        private static int _lastId;

        private readonly Func<IProgress<float>, CancellationToken, Task<object>> _action;
        /// <summary>
        /// Continuations on Task run asynchronously, so code awaiting the job never runs inside the
        /// TrySet calls in RunAsync.
        /// </summary>
        private readonly TaskCompletionSource<object> _completion =
            new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Ids come from one counter shared by all jobs. They start at 1 and stay unique across
        /// threads.
        /// </summary>
        public int Id { get; } = Interlocked.Increment(ref _lastId);
        public string Name { get; }
        public string ResourceKey { get; }
        public int JobClaimerId { get; }
        public int MaxAttempts { get; }
        public TimeSpan? Timeout { get; }
        public event Action<float> Progress;

        public Task<object> Task => _completion.Task;
        public bool IsCompleted => _completion.Task.IsCompleted;

        public Job(Func<IProgress<float>, CancellationToken, Task<object>> action, string resourceKey, string name,
            int jobClaimerId, int maxAttempts, TimeSpan? timeout)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
            ResourceKey = resourceKey;
            Name = name;
            JobClaimerId = jobClaimerId;
            // A count of zero or less still allows one attempt.
            MaxAttempts = Math.Max(1, maxAttempts);
            Timeout = timeout;
        }

        public void Cancel() => _cancellation.Cancel();

        internal async Task RunAsync(Action<float> onProgress)
        {
            var progress = new ProgressReporter(value =>
            {
                Progress?.Invoke(value);
                onProgress?.Invoke(value);
            });

            for (var attempt = 1; ; attempt++)
            {
                // Also catches a Cancel made while the job was still queued. The task then ends
                // cancelled and the action is never called.
                if (_cancellation.IsCancellationRequested)
                {
                    _completion.TrySetCanceled(_cancellation.Token);
                    return;
                }

                // Each attempt gets a new source, disposed at the end of its iteration, so each
                // attempt has the full timeout. With 2 seconds and 3 attempts, the job may run for
                // about 6 seconds.
                using var attemptCancellation = CancellationTokenSource.CreateLinkedTokenSource(_cancellation.Token);
                if (Timeout.HasValue)
                    attemptCancellation.CancelAfter(Timeout.Value);
                try
                {
                    _completion.TrySetResult(await _action(progress, attemptCancellation.Token));
                    return;
                }
                catch (OperationCanceledException) when (_cancellation.IsCancellationRequested)
                {
                    _completion.TrySetCanceled(_cancellation.Token);
                    return;
                }
                catch (Exception) when (attempt < MaxAttempts)
                {
                }
                catch (Exception e)
                {
                    _completion.TrySetException(e);
                    return;
                }
            }
        }

        /// <summary>
        /// Calls the callback at once on the reporting thread, unlike Progress&lt;T&gt;, which
        /// posts to a captured context.
        /// </summary>
        private class ProgressReporter : IProgress<float>
        {
            private readonly Action<float> _report;
            public ProgressReporter(Action<float> report) => _report = report;
            public void Report(float value) => _report(value);
        }
    }
}
