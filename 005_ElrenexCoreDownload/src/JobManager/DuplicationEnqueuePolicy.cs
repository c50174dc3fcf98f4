namespace Elrenex.Core.JobManager
{
    /// <summary>
    /// What EnqueueJob does when a job with the same resource key is still queued or running.
    /// </summary>
    public enum DuplicationEnqueuePolicy
    {
        Throw,
        /// <summary>
        /// The job requested first is kept and its id is returned; the new one is not run.
        /// </summary>
        RequestedFirst
    }
}
