using UnityEngine;

namespace Elrenex.Host
{
    /// <summary>
    /// The client's boot scene: the root scope with the network settings, the client root scope with the scene
    /// components it registers, the intro and login scopes, the intro screen and the UI controller, and the UI prefabs
    /// the TORREBEX managers instantiate.
    /// </summary>
    public static class ClientScene
    {
        public static SceneBuilder Build(HostSettings settings)
        {
            var scene = new SceneBuilder();
            var root = scene.Add("Elrenex.Core.Ioc.RootLifeTimeScope");
            if (root != null) NetworkConfig.Apply(root, settings, isServer: false);
            // Components the code expects on one object: the dispatcher reads its socket manager, the notification
            // data its scheduler.
            scene.Beside(SceneBuilder.Find("Elrenex.Shared.WebSocket.WebSocketManager"), "Elrenex.Shared.WebSocket.WebSocketDispatcher");
            scene.Beside(SceneBuilder.Find("Elrenex.Features.Client.Notifications.NotificationScheduler"), "Elrenex.Features.Client.Notifications.NotificationDataManager");
            // The join requester works through the ClientRunner on its own object.
            scene.Beside(SceneBuilder.Find("Elrenex.Features.Client.Runner.ClientRunner"), "Elrenex.Features.Client.Runner.JoinWorldRequester");
            scene.Add("Elrenex.Shared.VContainer.ClientRootLifetimeScope");
            // The home portals' fetcher sits under the user-home loader, whose services it takes.
            var home = scene.Get(SceneBuilder.Find("Elrenex._App.Core.Shared.USER_HOME.Scripts.UserHomeLoader"));
            if (home != null) scene.AddChild(SceneBuilder.Find("Elrenex._App.Core.Shared.USER_HOME.Scripts.UserHomeWorldPortalFetcher"), home.gameObject);
            // The connectivity probe asks the backend on this machine for the version file.
            var checker = scene.Get(SceneBuilder.Find("Elrenex.Core.Networking.Checker.NetworkConnectivityChecker"));
            if (checker != null) SceneBuilder.Set(checker, "probeUrl", settings.Backend + "/version.json");
            scene.Add("Elrenex.Core.Ioc.IntroLifetimeScope");
            scene.Add("Elrenex.Core.Ioc.LoginLifetimeScope");
            scene.Add("TORREBEX.UI.Features.UIController");
            scene.Add("Elrenex.Features.Client.Intro.IntroScreenManager");
            ClientUi.Build(scene);
            return scene;
        }
    }
}
