/*
 * Builds the master server's URL once from a configured address and a fallback port. Each call is
 * then posted as a JSON-RPC 2.0 request with a new id. The reply body comes back as raw text for
 * the caller to parse, and cancelling aborts the request in flight.
 */
using System;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Core.Networking.JsonRpc
{
    /// <summary>
    /// JSON-RPC 2.0 over HTTP POST to the master server, which the dedicated server tells about its
    /// world (start_world_success, shutdown_world, join_world, quit_world, vrworld_ccu). The port
    /// is used when the configured URL names none.
    /// </summary>
    public class JsonRpcClient
    {
        private readonly string _endpoint;
        /// <summary>
        /// Incremented atomically per call, so ids stay unique across threads and the first call
        /// sends 1.
        /// </summary>
        private int _nextId;

        public JsonRpcClient(string url, int port)
        {
            var builder = new UriBuilder(string.IsNullOrEmpty(url) ? "http://127.0.0.1" : url);
            if (!url?.Contains("://") ?? true)
            {
                builder = new UriBuilder("http://" + (url ?? "127.0.0.1"));
            }
            if (builder.Uri.IsDefaultPort && !HasExplicitPort(url))
            {
                builder.Port = port;
            }
            _endpoint = builder.Uri.ToString();
        }

        public string Endpoint => _endpoint;

        /// <summary>
        /// Looks for a colon only in the host part, between the scheme and the first slash, so
        /// "h/a:b" has no port.
        /// </summary>
        private static bool HasExplicitPort(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            var hostPart = url.Contains("://") ? url.Substring(url.IndexOf("://", StringComparison.Ordinal) + 3) : url;
            var slash = hostPart.IndexOf('/');
            if (slash >= 0) hostPart = hostPart.Substring(0, slash);
            return hostPart.Contains(":");
        }

        /// <summary>Sends one call and returns the reply's JSON text (null when the server could not be reached).</summary>
        public async UniTask<string> SendJsonRpc(string method, object parameters, CancellationTokenSource cancellationTokenSource = null)
        {
            // @params lets the C# member be called params, which serializes as the JSON-RPC
            // "params" field.
            var payload = JsonConvert.SerializeObject(new
            {
                jsonrpc = "2.0",
                method,
                @params = parameters,
                id = Interlocked.Increment(ref _nextId)
            });
            using (var request = new UnityWebRequest(_endpoint, UnityWebRequest.kHttpVerbPOST))
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(payload));
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                var token = cancellationTokenSource?.Token ?? CancellationToken.None;
                // Cancelling during the send aborts the request; the registration is disposed as
                // soon as the send returns.
                using (token.Register(request.Abort))
                {
                    await API.WebRequestHelper.SendRequestAsync(request);
                }
                // Checked after the send, so a cancelled call throws OperationCanceledException
                // instead of returning a partial result.
                token.ThrowIfCancellationRequested();
                // Only connection errors give null; an HTTP error status still returns its body
                // text.
                if (request.result == UnityWebRequest.Result.ConnectionError)
                {
                    Debug.LogWarning($"[JsonRpcClient] {method} failed: {request.error}");
                    return null;
                }
                return request.downloadHandler.text;
            }
        }
    }
}
