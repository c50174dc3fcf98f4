/*
 * Holds one song download's identifiers, resource key, destination path, progress and status, plus
 * a TaskCompletionSource<string> for awaiting its result.
 */
using System.Threading.Tasks;

namespace Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts
{
    public class DownloadRequest
    {
        public string PlaylistId;
        public string SongId;
        public string ResourceKey;
        public string SavePath;
        public float Progress;
        public TaskCompletionSource<string> Tcs;
        public DownloadStatus Status;
    }
}
