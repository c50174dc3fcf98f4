using System;
using System.Linq;
using UnityEngine;

namespace Elrenex.Host
{
    /// <summary>
    /// Fills the scene's ElrenexNetworkConfig asset from the host settings, so every endpoint points at this machine.
    /// </summary>
    public static class NetworkConfig
    {
        public static void Apply(Component rootScope, HostSettings settings, bool isServer)
        {
            SceneBuilder.Set(rootScope, "_isServer", isServer);
            var configType = SceneBuilder.Find("Elrenex.Shared.Config.Network.ElrenexNetworkConfig");
            if (configType == null) return;
            var config = ScriptableObject.CreateInstance(configType);
            SceneBuilder.Set(config, "JsonRpcURL", settings.Backend + "/rpc");
            SceneBuilder.Set(config, "VersionInfoURL", settings.Backend + "/version.json");
            var env = configType.GetField("Env").FieldType;
            if (Enum.GetNames(env).Contains("Local")) SceneBuilder.Set(config, "Env", Enum.Parse(env, "Local"));
            SceneBuilder.Set(rootScope, "_elrenexNetworkConfig", config);
        }
    }
}
