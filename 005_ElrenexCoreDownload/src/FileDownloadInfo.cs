/*
 * Holds a download's probed total length and whether byte ranges work.
 */
namespace Elrenex.Core.Download
{
    public class FileDownloadInfo
    {
        public long TotalBytes { get; set; }
        public bool IsRangeDownloadSupported { get; set; } = false;
    }
}
