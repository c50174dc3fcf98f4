using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Core.Player.Spawner;
using Elrenex.Features.Server.Fusion.Runner;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.Sync;
using Elrenex.Host;
using Fusion;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Elrenex.Tests.V
{
    /// <summary>The host's server scene, started as ServerRunner starts it (less the command line and the backend
    /// calls): its runner in a server session and the spawner on it; players join from client runners.</summary>
    public sealed class ServerSession : IDisposable
    {
        public SceneBuilder Scene;
        public NetworkRunner Runner;
        public ServerSpawner Spawner;
        public readonly List<string> Errors = new List<string>();

        public static async Task<ServerSession> Start(string session, GameMode mode = GameMode.Server)
        {
            EngineLoop.Reset();
            // Spawners of earlier tests never leave the static layout event: start from this scene's alone.
            OnLoaded = null;
            var s = new ServerSession { Scene = ServerScene.Build(new HostSettings()) };
            Application.logMessageReceived += s.Log;
            var serverRunner = Object.FindObjectsByType<ServerRunner>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single();
            s.Runner = serverRunner.GetComponent<NetworkRunner>();
            // The runner's object runs the frames; ServerRunner's own start (the command line, the world lookup) is left out.
            Object.DestroyImmediate(serverRunner);
            EngineLoop.ActivateTogether(s.Scene.Roots);
            s.Spawner = Object.FindAnyObjectByType<ServerSpawner>();
            s.Spawner.NetworkRunner = s.Runner;
            await s.Runner.StartGame(new StartGameArgs { GameMode = mode, SessionName = session });
            return s;
        }

        /// <summary>A client joins; once its loading is done it asks for a player or a bot, which the server spawns.</summary>
        public async Task<(NetworkRunner client, NetworkObject avatar)> Join(bool bot = false)
        {
            var client = new GameObject("Client").AddComponent<NetworkRunner>();
            client.gameObject.AddComponent<NetworkEvents>();
            await client.StartGame(new StartGameArgs { GameMode = GameMode.Client, SessionName = Runner.SessionInfo.Name });
            var definer = Object.FindObjectsOfType<PlayerDefiner>().Single(d => d.Object.InputAuthority == client.LocalPlayer);
            definer.RPC_SetSpawnBot(bot);
            return (client, Avatar(client.LocalPlayer));
        }

        public NetworkObject Avatar(PlayerRef player) => Object.FindObjectsOfType<NetworkObject>()
            .SingleOrDefault(o => o.Runner == Runner && o.InputAuthority == player && o.GetComponent<Fusion.Addons.KCC.KCC>() != null);

        public static Action<Elrenex.Shared.Datas.RoomLayoutData> OnLoaded
        {
            get => (Action<Elrenex.Shared.Datas.RoomLayoutData>)Field.GetValue(null);
            set => Field.SetValue(null, value);
        }

        static FieldInfo Field => typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic);

        void Log(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) Errors.Add(condition + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Log;
            OnLoaded = null;
        }
    }
}
