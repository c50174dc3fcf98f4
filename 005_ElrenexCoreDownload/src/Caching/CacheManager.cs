/*
 * Keeps downloaded files in one directory, each named by the lowercase hex SHA-256 of its URL, and
 * treats them as fresh for a fixed time span. A caller hashes the URL with GenerateCacheKey and
 * asks GetCachedFilePathAsync for a fresh copy. After a download it copies the file in with
 * SaveToCacheAsync under the same key. ClearCacheAsync empties the directory.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Elrenex.Core.Download.Caching
{
    public class CacheManager
    {
        private readonly string cacheDirectory;
        private readonly TimeSpan cacheExpiration;

        public CacheManager(string cacheDirectory, TimeSpan cacheExpiration)
        {
            this.cacheDirectory = cacheDirectory;
            this.cacheExpiration = cacheExpiration;
            // Creating the directory up front lets later writes under it succeed; an existing
            // directory is left untouched.
            Directory.CreateDirectory(cacheDirectory);
        }
        
        public string GenerateCacheKey(string url)
        {
            using var hasher = SHA256.Create();
            byte[] hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(url));
            // BitConverter gives dashed pairs like "AB-01"; removing the dashes and lowering gives
            // 64 hex characters, the same form as Utils.GenerateSHA256Hash.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }

        public async Task<string> GetCachedFilePathAsync(string cacheKey)
        {
            var cachedFilePath = Path.Combine(cacheDirectory, cacheKey);
            if (File.Exists(cachedFilePath))
            {
                var lastWriteTimeUtc = new FileInfo(cachedFilePath).LastWriteTimeUtc;
                // A zero expiration means entries never expire. Otherwise, with a one-hour span, a
                // file written 59 minutes ago is returned. One written 61 minutes ago falls
                // through and is deleted, so the call returns null.
                if (cacheExpiration == TimeSpan.Zero || DateTime.UtcNow - lastWriteTimeUtc <= cacheExpiration)
                {
                    return cachedFilePath;
                }

                //expire too old
                File.Delete(cachedFilePath);
            }
            return null;
        }

        public async Task SaveToCacheAsync(string cacheKey, string filePath)
        {
            var cachedFilePath = Path.Combine(cacheDirectory, cacheKey);
            using var sourceStream = File.OpenRead(filePath);
            // File.Create truncates any existing entry under the key, so saving again replaces the
            // old copy and resets the write time that expiry is measured from.
            using var destinationStream = File.Create(cachedFilePath);
            await sourceStream.CopyToAsync(destinationStream);
        }

        public async Task ClearCacheAsync()
        {
            var directory = new DirectoryInfo(cacheDirectory);
            foreach (var file in directory.GetFiles())
            {
                file.Delete();
            }

            // Subdirectories are removed recursively, while the cache directory itself stays in
            // place.
            foreach (var subDirectory in directory.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }
    }
}
