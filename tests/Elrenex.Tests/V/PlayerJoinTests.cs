using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Core.Player.Spawner;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.Sync;
using Fusion;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J82 players join and leave: ServerSpawner spawns a PlayerDefiner, then the player or bot it asks for, and despawns it on leave.</summary>
    public class PlayerJoinTests
    {
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        static GameObject _prefabs;

        /// <summary>As the host's scene does: prefabs live under an inactive, unsaved parent, so they are no scene objects.</summary>
        static NetworkObject Prefab<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(_prefabs.transform, false);
            var obj = go.AddComponent<NetworkObject>();
            if (typeof(T) != typeof(NetworkObject)) go.AddComponent<T>();
            return obj;
        }

        [Fact]
        public async Task J82_joining_player_gets_the_avatar_its_definer_asks_for_and_loses_it_on_leave()
        {
            EngineLoop.Reset();
            _prefabs = new GameObject("Prefabs") { hideFlags = HideFlags.DontSave };
            _prefabs.SetActive(false);
            var server = new GameObject("ServerRunner");
            var events = server.AddComponent<NetworkEvents>();
            var runner = server.AddComponent<NetworkRunner>();
            var spawnerObject = new GameObject("ServerSpawner");
            spawnerObject.SetActive(false);
            var spawner = spawnerObject.AddComponent<ServerSpawner>();
            spawner.NetworkRunner = runner;
            Set(spawner, "_networkEvents", events);
            Set(spawner, "_playerDefinerPrefab", Prefab<PlayerDefiner>("Definer"));
            Set(spawner, "_networkPlayerPrefab", Prefab<NetworkObject>("Player"));
            Set(spawner, "_botPrefab", Prefab<NetworkObject>("Bot"));
            Set(spawner, "djController", Prefab<DJController>("DJ"));
            Set(spawner, "emojiController", Prefab<EmojiController>("Emoji"));
            spawnerObject.SetActive(true);
            try
            {
                await runner.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "wvenue_1" });
                var client = new GameObject("Client").AddComponent<NetworkRunner>();
                await client.StartGame(new StartGameArgs { GameMode = GameMode.Client, SessionName = "wvenue_1" });
                var player = client.LocalPlayer;

                var definer = Object.FindObjectsOfType<PlayerDefiner>().Single();
                Assert.Equal(player, definer.Object.InputAuthority);
                definer.RPC_SetSpawnBot(true);

                var avatar = Object.FindObjectsOfType<NetworkObject>().Single(o => o.Runner == runner && o.name.StartsWith("Bot"));
                Assert.Equal(player, avatar.InputAuthority);
                Assert.True(avatar.GetComponentInChildren<DJController>() != null && avatar.GetComponentInChildren<EmojiController>() != null);
                EngineLoop.Tick();
                Assert.Empty(Object.FindObjectsOfType<PlayerDefiner>());

                await client.Shutdown();
                EngineLoop.Tick();
                Assert.DoesNotContain(Object.FindObjectsOfType<NetworkObject>(), o => o.Runner == runner && o.name.StartsWith("Bot"));
            }
            finally
            {
                // ServerSpawner never leaves LayoutModelLoader.OnLoaded; drop it so later loads do not reach it.
                typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
        }
    }
}
