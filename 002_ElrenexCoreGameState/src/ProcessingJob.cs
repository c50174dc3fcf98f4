/*
 * A plain mutable record; the shown ProcessingManager code sets only JobID, JobName and Status,
 * and reads only Status, to count finished downloads and to decide when setup is complete.
 */
namespace Elrenex.Core.GameState
{
    /// <summary>
    /// One tracked download or setup step of a ProcessingManager, keyed by JobID.
    /// </summary>
    public class ProcessingJob
    {
        public string JobID { get; set; }
        public string JobName { get; set; }
        /// <summary>
        /// Counts as a finished download once it reaches DOWNLOADED or later, or is
        /// DOWNLOAD_FAILED.
        /// </summary>
        public WorldObjectStatus Status { get; set; }
        public float Progress01 { get; set; }
        public string percent { get; set; }
        public string CatalogAlias { get; set; }
        public string AddressableKey { get; set; }
        public string DownloadSizeKey { get; set; }
        public bool CountInDownloadTotal { get; set; }
        public long TotalBytes { get; set; }
        public long RemainingDownloadBytes { get; set; }
        public bool SizePrefetched { get; set; }
    }
}
