using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Host;
using Fusion;
using Fusion.Addons.KCC;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class EmojiTests
    {
        // J112: an emoji spawned over a player shows its prefab and is despawned after 3 s; an
        // id the list does not hold shows nothing.
        [Fact]
        public async Task EmojiIsShownOverThePlayerAndDespawnedAfterThreeSeconds()
        {
            EngineLoop.Reset();
            var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
            await runner.StartGame(new StartGameArgs { GameMode = GameMode.Single, SessionName = "emoji-" + Guid.NewGuid() });
            var spawnerObject = new GameObject("ServerSpawner");
            spawnerObject.SetActive(false);
            var spawner = spawnerObject.AddComponent<ServerSpawner>();
            SceneBuilder.Set(spawner, "_networkEvents", spawnerObject.AddComponent<NetworkEvents>());
            spawnerObject.SetActive(true);
            spawner.NetworkRunner = runner;

            var smile = new GameObject("smile");
            new GameObject("face").AddComponent<Animator>().transform.SetParent(smile.transform);
            // Prefabs sit under an inactive holder, as the host keeps them.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var emojiPrefab = new GameObject("Emoji");
            emojiPrefab.transform.SetParent(prefabs.transform);
            var visualParent = new GameObject("visual");
            visualParent.transform.SetParent(emojiPrefab.transform);
            var prefabObject = emojiPrefab.AddComponent<NetworkObject>();
            var prefabController = emojiPrefab.AddComponent<EmojiSyncController>();
            SceneBuilder.Set(prefabController, "_visualParent", visualParent);
            SceneBuilder.Set(prefabController, "_listEmojiPrefabs", new List<EmojiData> { new EmojiData { id = "smile", emojiPrefab = smile } });

            var emojiSpawner = new GameObject("EmojiSpawner").AddComponent<EmojiSpawner>();
            SceneBuilder.Set(emojiSpawner, "emojiPrefabs", prefabObject);
            emojiSpawner._spawner = spawner;

            var player = new GameObject("Player");
            var head = new GameObject("Head");
            head.transform.SetParent(player.transform);
            new GameObject("KCC").AddComponent<KCC>().transform.SetParent(player.transform);

            emojiSpawner.SpawnEmoji(head.transform, "smile");
            emojiSpawner.SpawnEmoji(head.transform, "nope");
            var spawned = Array.FindAll(UnityEngine.Object.FindObjectsOfType<EmojiSyncController>(true), c => c.Object != null && c.Object.IsValid);
            Assert.Equal(2, spawned.Length);
            var shown = Array.Find(spawned, c => c.EmojiId.ToString() == "smile");
            var unknown = Array.Find(spawned, c => c.EmojiId.ToString() == "nope");
            Assert.Equal(1, shown.transform.Find("visual").childCount);
            Assert.Equal(0, unknown.transform.Find("visual").childCount);

            for (var i = 0; i < 25; i++) EngineLoop.Tick(0.1f);
            Assert.True(shown != null && shown.Object.IsValid);
            for (var i = 0; i < 10; i++) EngineLoop.Tick(0.1f);
            Assert.True(shown == null || !shown.Object.IsValid);
        }
    }
}
