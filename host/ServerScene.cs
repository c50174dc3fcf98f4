using UnityEngine;

namespace Elrenex.Host
{
    /// <summary>
    /// The dedicated server's scene: the root scope (server), the server root scope, the in-game scope, and the
    /// ServerRunner with its NetworkRunner, ServerSpawner and ServerSceneLoader. The command line is read by the
    /// project's own CommandLineUtils.
    /// </summary>
    public static class ServerScene
    {
        public static SceneBuilder Build(HostSettings settings)
        {
            var scene = new SceneBuilder();
            var root = scene.Add("Elrenex.Core.Ioc.RootLifeTimeScope");
            if (root != null) NetworkConfig.Apply(root, settings, isServer: true);
            scene.Add("Elrenex.Core.Ioc.ServerRootLifetimeScope");
            scene.Add("Elrenex.Shared.VContainer.InGameLifeTimeScope");
            scene.Add("Elrenex.Features.Server.Fusion.Runner.ServerRunner");
            return scene;
        }
    }
}
