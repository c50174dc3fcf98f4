using System;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Elrenex.Host
{
    /// <summary>
    /// The client's boot scene (CLIENT): the root scope with the network settings, the client root scope with the scene
    /// components it registers, the intro and login scopes, the intro screen and the UI controller, and the UI prefabs
    /// the TORREBEX managers instantiate. Its objects are kept across the in-game load until logout (DontDestroyKeeper),
    /// but for the rig, which the in-game scene brings its own of. The host builds it again whenever the code loads
    /// CLIENT (logout), and the in-game scene (ClientInGameScene) whenever the code loads IN_GAME.
    /// </summary>
    public static class ClientScene
    {
        static HostSettings s_Settings;

        public static SceneBuilder Build(HostSettings settings)
        {
            s_Settings = settings;
            SceneManager.SetBuildScenes(SceneBuilder.BuildScenes, SceneBuilder.BuildScenes[SceneBuilder.SceneIndex("CLIENT")]);
            SceneManager.sceneBuilding -= OnSceneLoading;
            SceneManager.sceneBuilding += OnSceneLoading;
            // The world's dedicated server (ServerRunner) loads IN_GAME for its session; a client of it loads that.
            NetworkRunner.RemoteServerScene = SceneRef.FromIndex(SceneBuilder.SceneIndex("IN_GAME"));
            return BuildScene(settings);
        }

        static void OnSceneLoading(Scene scene)
        {
            if (scene.buildIndex == SceneBuilder.SceneIndex("CLIENT")) BuildScene(s_Settings).Activate();
            else if (scene.buildIndex == SceneBuilder.SceneIndex("IN_GAME")) ClientInGameScene.Build().Activate();
        }

        /// <summary>The root scope's playlist storage with its timeline storage beside it (found with GetComponent); the
        /// downloader and music player it makes for each joined world are not scene objects, so they stay unset.</summary>
        internal static void PlaylistStorage(SceneBuilder scene)
        {
            var storage = SceneBuilder.Find("Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts.PlaylistDataStorage");
            scene.DoNotFollow(storage);
            scene.Beside(storage, "Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts.PlaylistTimelineStorage");
        }

        static SceneBuilder BuildScene(HostSettings settings)
        {
            var scene = new SceneBuilder();
            // The venue manager is an object of the in-game scene (a UI prefab that names it finds it there).
            scene.Elsewhere(SceneBuilder.Find("Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentManager"));
            PlaylistStorage(scene);
            var root = scene.Add("Elrenex.Core.Ioc.RootLifeTimeScope");
            if (root != null) NetworkConfig.Apply(root, settings, isServer: false);
            // Components the code expects on one object: the dispatcher reads its socket manager, the notification
            // data its scheduler.
            scene.Beside(SceneBuilder.Find("Elrenex.Shared.WebSocket.WebSocketManager"), "Elrenex.Shared.WebSocket.WebSocketDispatcher");
            scene.Beside(SceneBuilder.Find("Elrenex.Features.Client.Notifications.NotificationScheduler"), "Elrenex.Features.Client.Notifications.NotificationDataManager");
            // The join requester works through the ClientRunner on its own object.
            scene.Beside(SceneBuilder.Find("Elrenex.Features.Client.Runner.ClientRunner"), "Elrenex.Features.Client.Runner.JoinWorldRequester");
            // It starts each runner from its runner prefab, an asset: the runner with its events, voice recorder and amplifier.
            var clientRunner = scene.Get(SceneBuilder.Find("Elrenex.Features.Client.Runner.ClientRunner"));
            if (clientRunner != null)
            {
                var runner = scene.Asset("Runner", Type.EmptyTypes);
                foreach (var t in new[] { typeof(NetworkRunner), typeof(NetworkEvents), typeof(Photon.Voice.Unity.Recorder), typeof(Photon.Voice.Unity.UtilityScripts.MicAmplifier) })
                    runner.AddComponent(t);
                UnityEngine.Object.DestroyImmediate(clientRunner.transform.Find("_runnerPrefab").gameObject);
                SceneBuilder.Set(clientRunner, "_runnerPrefab", runner.GetComponent<NetworkRunner>());
            }
            scene.Add("Elrenex.Shared.VContainer.ClientRootLifetimeScope");
            // The home portals' fetcher sits under the user-home loader, whose services it takes.
            var home = scene.Get(SceneBuilder.Find("Elrenex._App.Core.Shared.USER_HOME.Scripts.UserHomeLoader"));
            if (home != null) scene.AddChild(SceneBuilder.Find("Elrenex._App.Core.Shared.USER_HOME.Scripts.UserHomeWorldPortalFetcher"), home.gameObject);
            // The connectivity probe asks the backend on this machine for the version file.
            var checker = scene.Get(SceneBuilder.Find("Elrenex.Core.Networking.Checker.NetworkConnectivityChecker"));
            if (checker != null) SceneBuilder.Set(checker, "probeUrl", settings.Backend + "/version.json");
            // A bot build's scene holds the link to the bot's controller; its commander is no scene object but the bot's
            // own, which registers with it when spawned.
            var bot = settings.Bot ? SceneBuilder.Find("Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts.BotServerCommunicator") : null;
            scene.DoNotFollow(bot);
            scene.Add(bot);
            scene.Add("Elrenex.Core.Ioc.IntroLifetimeScope");
            scene.Add("Elrenex.Core.Ioc.LoginLifetimeScope");
            scene.Add("TORREBEX.UI.Features.UIController");
            scene.Add("Elrenex.Features.Client.Intro.IntroScreenManager");
            // The lost/reconnected panel with its texts and buttons.
            var connectivity = scene.Add("Elrenex.Core.Networking.Checker.NetworkConnectivityUIController");
            if (connectivity != null)
                foreach (var text in new[] { "titleText", "messageText", "countdownText" })
                {
                    var go = new GameObject(text, typeof(RectTransform));
                    go.transform.SetParent(connectivity.transform, false);
                    SceneBuilder.Set(connectivity, text, go.AddComponent<TMPro.TextMeshProUGUI>());
                }
            ClientUi.Build(scene);
            // The UI prefabs are assets: they outlive the scene. The alerts' texts are shown as a printed line.
            foreach (var prefab in ClientUi.Prefabs.Values) UnityEngine.Object.DontDestroyOnLoad(prefab.transform.root.gameObject);
            foreach (var (type, prefab) in ClientUi.Prefabs)
                if (type.Name.Contains("Alert")) prefab.AddComponent<AlertPrinter>();
            var keeper = SceneBuilder.Find("_App.Features.CLIENT.SETUP_CLIENT.Scripts.DontDestroyKeeper");
            var rig = SceneBuilder.Find("HardwareComponentReferences");
            foreach (var r in scene.Roots)
                if (keeper != null && (rig == null || r.GetComponent(rig) == null)) r.AddComponent(keeper);
            return scene;
        }
    }
}
