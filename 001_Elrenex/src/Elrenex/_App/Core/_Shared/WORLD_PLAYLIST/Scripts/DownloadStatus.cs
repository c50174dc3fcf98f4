/*
 * Download states from Pending, the default zero, to Success or Failed.
 */
namespace Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts
{
    public enum DownloadStatus
    {
        Pending,
        Downloading,
        Success,
        Failed
    }
}
