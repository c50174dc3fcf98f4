/*
 * Persists the tokens as one JSON file at a fixed path. Each store rewrites the whole file,
 * loading when there is no file gives null, and clearing deletes the file.
 */
using System.IO;
using System.Threading.Tasks;
using Elrenex.Core.ElrenexApiSdk;
using Newtonsoft.Json;

namespace Elrenex.Api.Auth
{
    /// <summary>Keeps the tokens as JSON in a file, so they outlive the run.</summary>
    public class TokenLocalStorage : ITokenStorage
    {
        private readonly string _filePath;

        public TokenLocalStorage(string filePath)
        {
            _filePath = filePath;
        }

        public async Task StoreAsync(TokenInfo tokenInfo)
        {
            var folder = Path.GetDirectoryName(_filePath);
            // A bare file name has no folder part, so nothing is created; CreateDirectory does
            // nothing when the folder already exists.
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(_filePath, JsonConvert.SerializeObject(tokenInfo));
        }

        public async Task<TokenInfo> LoadAsync()
        {
            if (!File.Exists(_filePath)) return null;
            // A file holding malformed JSON makes DeserializeObject throw to the caller.
            return JsonConvert.DeserializeObject<TokenInfo>(await File.ReadAllTextAsync(_filePath));
        }

        public void Clear()
        {
            if (File.Exists(_filePath)) File.Delete(_filePath);
        }
    }
}
