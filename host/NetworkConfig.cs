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
            SceneBuilder.Set(config, "worldDefaultId", settings.DefaultWorld);
            var env = configType.GetField("Env").FieldType;
            if (Enum.GetNames(env).Contains("Local")) SceneBuilder.Set(config, "Env", Enum.Parse(env, "Local"));
            // As Unity's serializer leaves it in the asset: the Fusion settings are there, all off (sessions come
            // from the master server).
            var fusion = configType.GetField("FusionConfigInfo");
            if (fusion != null) fusion.SetValue(config, Activator.CreateInstance(fusion.FieldType));
            // The dedicated server reads worlds through the public route with this token (the backend stand-in
            // accepts any, or the one its data file names).
            var helperType = SceneBuilder.Find("Elrenex.Shared.Config.Network.ApiHelperConfig");
            if (helperType != null)
            {
                var helper = Activator.CreateInstance(helperType);
                SceneBuilder.Set(helper, "Default_X_unity_token", Environment.GetEnvironmentVariable("ELRENEX_UNITY_TOKEN") ?? "local-server");
                SceneBuilder.Set(config, "ApiHelperConfig", helper);
            }
            SceneBuilder.Set(rootScope, "_elrenexNetworkConfig", config);
        }
    }
}
