using System;
using Elrenex.Core.ElrenexApiSdk;

namespace Elrenex.Shared.Utils
{
    /// <summary>
    /// Endpoints of every backend service for an environment. The host comes from a setting:
    /// <see cref="BackendUrl"/> when set (by the host program or a test), else the environment
    /// variable ELRENEX_BACKEND, else http://127.0.0.1:5080 (the backend stand-in on this machine).
    /// </summary>
    public static class EnvExt
    {
        public const string DefaultBackendUrl = "http://127.0.0.1:5080";

        private static string _backendUrl;

        /// <summary>When set, every environment resolves to this host.</summary>
        public static string BackendUrl
        {
            get => _backendUrl;
            set => _backendUrl = value?.TrimEnd('/');
        }

        public static string ResolveHost(Env env)
        {
            if (!string.IsNullOrEmpty(_backendUrl)) return _backendUrl;
            var common = Environment.GetEnvironmentVariable("ELRENEX_BACKEND");
            return string.IsNullOrEmpty(common) ? DefaultBackendUrl : common.TrimEnd('/');
        }

        public static string ResolveApiEndpoint(Env env, string service) => $"{ResolveHost(env)}/api/{service}";

        public static string ResolveServiceApiEndpoint(Env env, string service) => $"{ResolveHost(env)}/service/{service}";

        public static string ResolvePublicServiceApiEndpoint(Env env, string service) => $"{ResolveHost(env)}/public/{service}";

        public static string ResolveSsoApiEndpoint(Env env, string path) => $"{ResolveHost(env)}/sso/{path}";

        public static string ResolveVrWorldApiEndpoint(Env env) => $"{ResolveHost(env)}/vrworld-api";

        public static string ResolveProfileApiEndpoint(Env env) => $"{ResolveHost(env)}/profile-api";

        public static string ResolveMasterServerServiceApiEndpoint(Env env) => $"{ResolveHost(env)}/master-server";

        public static string ResolveMasterServerGraphQLEndpoint(Env env) => $"{ResolveHost(env)}/master-server/graphql";

        public static string ResolveResourcesApiEndpoint(Env env) => $"{ResolveHost(env)}/resources";

        public static string ResolveWebSocketEndpoint(Env env)
        {
            var host = ResolveHost(env);
            if (host.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) host = "wss://" + host.Substring(8);
            else if (host.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) host = "ws://" + host.Substring(7);
            return host + "/ws";
        }
    }
}
