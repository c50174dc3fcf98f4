/*
 * Holds one snapshot of a download's progress as plain fields: byte counts, Percent01, speed, and
 * debug details about the jobs.
 */
namespace Elrenex.Core.GameState
{
    public struct DownloadProgressInfo
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public float Percent01;
        public float SpeedBytesPerSec;

        public int DebugTotalJobs;
        public int DebugPrefetchedJobs;
        public bool DebugAllSizesKnown;
        public string DebugJobSummary;
    }
}
