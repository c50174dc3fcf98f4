using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Core.API
{
    /// <summary>
    /// JSON REST calls against one service base URL, with the signed-in user's bearer token (and,
    /// for the dedicated server, an X-Unity-Token). Each call returns the response body, also for an
    /// HTTP error status (the services answer errors in the same JSON envelope), or null when the
    /// server could not be reached.
    /// </summary>
    public class WebRequestHelper
    {
        private readonly string _baseUrl;
        private string _token;
        private string _xUnityToken;

        public WebRequestHelper(string baseUrl)
        {
            _baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
        }

        public string BaseUrl => _baseUrl;

        public void SetToken(string token)
        {
            _token = token;
        }

        public void SetXUnityToken(string xUnityToken)
        {
            _xUnityToken = xUnityToken;
        }

        public Task<string> GetAsync(string path) => SendAsync(UnityWebRequest.kHttpVerbGET, path, null);

        public Task<string> PostAsync(string path, string jsonBody) => SendAsync(UnityWebRequest.kHttpVerbPOST, path, jsonBody);

        public Task<string> PutAsync(string path, string jsonBody) => SendAsync(UnityWebRequest.kHttpVerbPUT, path, jsonBody);

        public Task<string> DeleteAsync(string path, string jsonBody = null) => SendAsync(UnityWebRequest.kHttpVerbDELETE, path, jsonBody);

        private async Task<string> SendAsync(string method, string path, string jsonBody)
        {
            using (var request = new UnityWebRequest(_baseUrl + path, method))
            {
                request.downloadHandler = new DownloadHandlerBuffer();
                if (!string.IsNullOrEmpty(jsonBody))
                {
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody));
                }
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("Accept", "application/json");
                if (!string.IsNullOrEmpty(_token))
                {
                    request.SetRequestHeader("Authorization", "Bearer " + _token);
                }
                if (!string.IsNullOrEmpty(_xUnityToken))
                {
                    request.SetRequestHeader("X-Unity-Token", _xUnityToken);
                }

                await SendRequestAsync(request);

                if (request.result == UnityWebRequest.Result.ConnectionError)
                {
                    Debug.LogWarning($"[WebRequestHelper] {method} {path} failed: {request.error}");
                    return null;
                }
                return request.downloadHandler.text;
            }
        }

        /// <summary>Sends the request and completes when Unity reports it done.</summary>
        public static Task SendRequestAsync(UnityWebRequest request)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var operation = request.SendWebRequest();
            operation.completed += _ => tcs.TrySetResult(true);
            // The request may end on its worker between the two lines above.
            if (operation.isDone) tcs.TrySetResult(true);
            return tcs.Task;
        }
    }
}
