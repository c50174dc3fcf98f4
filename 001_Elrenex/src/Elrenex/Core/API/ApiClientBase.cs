/*
 * Carries out every request of the clients built on it. A call builds a UnityWebRequest with a
 * JSON body and Content-Type, lets each interceptor edit it in list order, sends it and reads the
 * body. QueryAsync throws GraphQLException on transport, parse or reported errors. SendJsonAsync
 * returns default for transport failures and empty replies instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Elrenex.Core.Networking.GraphQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Core.API
{
    /// <summary>
    /// Base of the GraphQL API clients that ElrenexApi builds: each operation is a POST of
    /// {operationName, query, variables} to the client's endpoint, after every interceptor (default
    /// headers, bearer token) has run. The reply's "errors" become a <see cref="GraphQLException"/>;
    /// otherwise the value of the operation's root field in "data" is returned.
    /// </summary>
    public abstract class ApiClientBase
    {
        /// <summary>
        /// Copied into a new list at construction, so later changes to the caller's sequence don't
        /// reach requests; never null.
        /// </summary>
        private readonly IReadOnlyList<IRequestInterceptor> _interceptors;

        protected ApiClientBase(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null)
        {
            Endpoint = endpoint;
            _interceptors = interceptors?.ToList() ?? new List<IRequestInterceptor>();
        }

        public Uri Endpoint { get; }

        public bool DebugEnabled { get; private set; }

        public void SetDebugEnabled(bool enabled)
        {
            DebugEnabled = enabled;
        }

        protected async Task<T> QueryAsync<T>(string operationName, string query, object variables = null)
        {
            // Json.NET writes nulls by default, so a call without variables sends
            // "variables":null.
            var payload = JsonConvert.SerializeObject(new { operationName, query, variables });
            using (var request = new UnityWebRequest(Endpoint.ToString(), UnityWebRequest.kHttpVerbPOST))
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(payload));
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                // Interceptors run after Content-Type is set and before sending, in the order they
                // were given.
                foreach (var interceptor in _interceptors)
                {
                    await interceptor.InterceptAsync(request);
                }

                if (DebugEnabled) Debug.Log($"[{GetType().Name}] {operationName} {payload}");
                await WebRequestHelper.SendRequestAsync(request);

                var text = request.downloadHandler.text;
                if (DebugEnabled) Debug.Log($"[{GetType().Name}] {operationName} -> {request.responseCode} {text}");
                // Only a connection error or an empty body throws here. An HTTP error status with
                // a JSON body, such as a 400 carrying "errors", falls through so the server's
                // messages reach the caller.
                if (request.result == UnityWebRequest.Result.ConnectionError || string.IsNullOrEmpty(text))
                {
                    // request.error is null when the reply merely had an empty body, hence the
                    // fallback text.
                    throw new GraphQLException($"{operationName}: {request.error ?? "empty response"}");
                }

                JObject reply;
                try
                {
                    reply = JObject.Parse(text);
                }
                catch (JsonException ex)
                {
                    // A non-JSON body, or a JSON array, is reported as an invalid response
                    // carrying the parser's message.
                    throw new GraphQLException($"{operationName}: invalid response ({ex.Message})");
                }

                // An empty errors array counts as none; any error wins over data, which is then
                // dropped.
                if (reply["errors"] is JArray errors && errors.Count > 0)
                {
                    throw new GraphQLException(errors.ToObject<List<GraphQLError>>());
                }

                var data = reply["data"] as JObject;
                // Only the first property under data is used: {"data":{"resourceSignedUrl":"abc"}}
                // with T = string returns "abc".
                var root = data?.Properties().FirstOrDefault()?.Value;
                // Missing data, an empty data object or a null root all give default(T), null for
                // classes and zero for numbers.
                if (root == null || root.Type == JTokenType.Null)
                {
                    return default;
                }
                return root.ToObject<T>();
            }
        }
        /// <summary>A JSON REST call to a path under the endpoint; the body of the reply is read as T (default on an empty or failed reply).</summary>
        protected async Task<T> SendJsonAsync<T>(string method, string path, object body = null)
        {
            // The path is appended after the endpoint's trailing slash is trimmed: "/users" on
            // "host/api/" gives host/api/users.
            using (var request = new UnityWebRequest(Endpoint.ToString().TrimEnd('/') + path, method))
            {
                if (body != null)
                {
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
                }
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                foreach (var interceptor in _interceptors)
                {
                    await interceptor.InterceptAsync(request);
                }

                await WebRequestHelper.SendRequestAsync(request);
                var text = request.downloadHandler.text;
                if (DebugEnabled) Debug.Log($"[{GetType().Name}] {method} {path} -> {request.responseCode} {text}");
                // A failure gives default instead of throwing, and an HTTP error status with a
                // body is still read as T.
                if (request.result == UnityWebRequest.Result.ConnectionError || string.IsNullOrEmpty(text))
                {
                    return default;
                }
                return JsonConvert.DeserializeObject<T>(text);
            }
        }
    }
}
