/*
 * Static helpers for Unity web requests and hashing. DownloadFileAsync streams a URL to disk and
 * reports progress every frame. LoadSpriteAsync and LoadAudioClipAsync poll every 100 ms and
 * return a Sprite or an MPEG AudioClip, or null after logging an error. GetFileNameFormUrl
 * supplies the name that DownloadFileAsync appends to the save folder. GenerateSHA256Hash yields
 * the same lowercase hex form as CacheManager keys.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Core.Download
{
    public class Utils
    {
        /// <summary>
        /// Writes to saveLocation plus the last URL path segment and returns that file's path.
        /// </summary>
        public static async UniTask<string> DownloadFileAsync(string url, string saveLocation, IProgress<float> progress, CancellationToken cancellationToken)
        {
            using var webRequest = UnityWebRequest.Get(url);
            
            var filePath = Path.Combine(saveLocation, GetFileNameFormUrl(url));
            // The false argument turns append off, so an existing file at that path is
            // overwritten.
            webRequest.downloadHandler = new DownloadHandlerFile(filePath, false);
            var operation = webRequest.SendWebRequest();
            
            while (!operation.isDone)
            {
                // Cancellation is checked once per frame, and the transfer is aborted before
                // throwing. DelayFrame also receives the token, so cancellation may surface from
                // it instead.
                if (cancellationToken.IsCancellationRequested)
                {
                    webRequest.Abort();
                    throw new OperationCanceledException();
                }
                // Progress is reported only while the request is still running, so callers may
                // never receive exactly 1.
                progress?.Report(operation.progress);
                await UniTask.DelayFrame(1, PlayerLoopTiming.Update, cancellationToken);
            }

            // Any non-success result, such as a connection or HTTP error, becomes a generic
            // exception carrying Unity's error text.
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                return filePath;
            } else {
                throw new Exception("File download failed: " + webRequest.error);
            }
        }

        public static async UniTask<Sprite> LoadSpriteAsync(string filePath, CancellationToken cancellationToken = default)
        {
            using UnityWebRequest request = UnityWebRequestTexture.GetTexture(filePath);
            var operation = request.SendWebRequest();

            while (!operation.isDone)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
                // The delay gets the token too, so a cancelled token may throw from it as well as
                // from the explicit check.
                await UniTask.Delay(100, cancellationToken: cancellationToken);
            }

            // Failure is logged and returned as null rather than thrown, unlike in
            // DownloadFileAsync.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Failed to load sprite from {filePath}: {request.error}");
                return null;
            }

            Texture2D texture = DownloadHandlerTexture.GetContent(request);
            // The sprite covers the whole texture with a centred pivot; a 256×128 texture gives a
            // 256×128 rect pivoted at (0.5, 0.5).
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        public static async UniTask<AudioClip> LoadAudioClipAsync(string url, CancellationToken cancellationToken = default)
        {
            using UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG);
            var operation = request.SendWebRequest();
            
            while (!operation.isDone)
            {
                // Cancellation is checked only between 100 ms delays, and the delay itself gets no
                // token, so it can be noticed up to about 100 ms later.
                cancellationToken.ThrowIfCancellationRequested();
                await UniTask.Delay(100);
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Error downloading audio clip: {request.error}");
                Debug.LogError($"Error downloading audio clip: {url}");
                return null;
            }

            // The content is read as the MPEG clip requested above, whatever the URL's extension.
            return DownloadHandlerAudioClip.GetContent(request);
        }
        
        public static string GetFileNameFormUrl(string url)
        {
            var uri = new Uri(url);
            var segments = uri.Segments;
            var fileName = segments[^1];
            return fileName;
        }
        
        public static string GenerateSHA256Hash(string input)
        {
            using SHA256 sha256 = SHA256.Create();
            byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
            var stringBuilder = new StringBuilder();

            foreach (var b in hashBytes)
            {
                // Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and 32 bytes give
                // 64 characters.
                stringBuilder.Append(b.ToString("x2"));
            }

            return stringBuilder.ToString();
        }
    }
}
