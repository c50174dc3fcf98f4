// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through System.Net.Http (GET/POST/PUT/DELETE/HEAD,
// headers, upload and download handlers); first written by the engine stand-in's developer for UniTask, filled in by A.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public Result result { get; internal set; }
        public string error { get; internal set; }
        public long responseCode { get; internal set; }
        public bool isDone { get; internal set; }
        public DownloadHandler downloadHandler { get; set; }

        public System.Collections.Generic.Dictionary<string, string> GetResponseHeaders() => _responseHeaders;
        public void Abort() { _abort?.Cancel(); }
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private CancellationTokenSource _abort;
        private UnityWebRequestAsyncOperation _operation;

        public Uri uri { get => url == null ? null : new Uri(url); set => url = value?.ToString(); }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        /// <summary>
        /// In this stub uploadProgress becomes 1 just before the request goes out and
        /// downloadProgress only after the whole body is read; Unity raises both as bytes move.
        /// </summary>
        public float downloadProgress { get; private set; }
        public float uploadProgress { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest() { }

        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequest(Uri uri) { this.uri = uri; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Get(Uri uri) => Get(uri.ToString());

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);

        public static UnityWebRequest Put(string uri, string bodyData) =>
            Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData ?? ""));

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        /// <summary>Posts the string url-encoded, as Unity does.</summary>
        public static UnityWebRequest Post(string uri, string postData) =>
            Post(uri, postData, "application/x-www-form-urlencoded");

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var raw = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), raw);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var raw = new UploadHandlerRaw(formData?.data ?? Array.Empty<byte>()) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), raw);
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            if (formFields != null)
                foreach (var pair in formFields) form.AddField(pair.Key, pair.Value);
            return Post(uri, form);
        }

        /// <summary>
        /// Spaces become %20 here, while Unity's EscapeURL writes them as +.
        /// </summary>
        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s);

        /// <summary>
        /// A + stays a + here, while Unity's UnEscapeURL turns it into a space.
        /// </summary>
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s);

        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) =>
            _requestHeaders.TryGetValue(name, out var value) ? value : null;

        public string GetResponseHeader(string name) =>
            _responseHeaders != null && _responseHeaders.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// Starts the request on a worker. As in Unity, the operation completes on the main thread, in a later frame of
        /// the engine's loop.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            _operation = new UnityWebRequestAsyncOperation(this);
            _abort = new CancellationTokenSource();
            Task.Run(() => RunAsync(_abort.Token)).ContinueWith(_ => UnitySynchronizationContext.Instance.Post(__ => Finish(), null));
            return _operation;
        }

        private void Finish()
        {
            isDone = true;
            _operation.Complete();
        }

        private async Task RunAsync(CancellationToken abortToken)
        {
            using var timeoutCts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(abortToken, timeoutCts.Token);
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var fileUri) && fileUri.IsFile)
                {
                    // As in Unity, a file:// URL is read from disk.
                    var fileBytes = await System.IO.File.ReadAllBytesAsync(fileUri.LocalPath, linked.Token);
                    responseCode = 200;
                    downloadedBytes = (ulong)fileBytes.Length;
                    downloadProgress = 1f;
                    downloadHandler?.ReceiveContent(fileBytes);
                    result = Result.Success;
                    return;
                }
                using var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
                byte[] body = uploadHandler?.data;
                if (body != null)
                {
                    message.Content = new ByteArrayContent(body);
                    if (!string.IsNullOrEmpty(uploadHandler.contentType))
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var header in _requestHeaders)
                {
                    if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                uploadProgress = 1f;
                uploadedBytes = (ulong)(body?.Length ?? 0);

                using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked.Token);
                responseCode = (long)response.StatusCode;
                _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var header in response.Headers.Concat(response.Content.Headers))
                    _responseHeaders[header.Key] = string.Join(", ", header.Value);

                byte[] bytes = await response.Content.ReadAsByteArrayAsync(linked.Token);
                downloadedBytes = (ulong)bytes.Length;
                downloadProgress = 1f;
                if (!response.IsSuccessStatusCode)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
                try
                {
                    downloadHandler?.ReceiveContent(bytes);
                    if (result == Result.InProgress) result = Result.Success;
                }
                catch (Exception ex)
                {
                    if (result == Result.InProgress)
                    {
                        result = Result.DataProcessingError;
                        error = ex.Message;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = abortToken.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (Exception ex)
            {
                result = Result.ConnectionError;
                error = ex is HttpRequestException ? "Cannot connect to destination host" : ex.Message;
            }
        }
    }
}
