using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Core.GameState
{
    /// <summary>
    /// Fetches a whole file into memory in one request; a failed request throws.
    /// </summary>
    public class FileDownloader
    {
        private static readonly HttpClient Client = new HttpClient();

        public async Task<byte[]> DownloadAsync(string url, CancellationToken cancellationToken = default)
        {
            using var response = await Client.GetAsync(url, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
