namespace Elrenex.Core.JobManager
{
    /// <summary>
    /// Counts of the jobs a JobManager has been given, by the state they are in or ended in.
    /// </summary>
    public class JobStatistics
    {
        public int Queued;
        public int Running;
        public int Completed;
        public int Failed;
        public int Cancelled;
    }
}
