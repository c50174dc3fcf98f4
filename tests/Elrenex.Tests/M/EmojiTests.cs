using System;
using System.Threading.Tasks;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController;
using Elrenex.Features.Server.Sync;
using Elrenex.Tests.V;
using Fusion.Addons.KCC;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class EmojiTests
    {
        // J112: an emoji a player sends is spawned over the player's KCC with its visual from the host's emoji prefab and
        // is despawned after 3 s; an id the list does not hold shows nothing.
        [Fact]
        public async Task EmojiIsShownOverThePlayerAndDespawnedAfterThreeSeconds()
        {
            using var server = await ServerSession.Start("emoji-" + Guid.NewGuid());
            var (_, avatar) = await server.Join();
            var sender = avatar.GetComponentInChildren<EmojiController>();

            sender.RPC_SendEmoji("smile");
            sender.RPC_SendEmoji("nope");
            var spawned = Array.FindAll(UnityEngine.Object.FindObjectsOfType<EmojiSyncController>(true), c => c.Object != null && c.Object.IsValid);
            Assert.Equal(2, spawned.Length);
            var shown = Array.Find(spawned, c => c.EmojiId.ToString() == "smile");
            var unknown = Array.Find(spawned, c => c.EmojiId.ToString() == "nope");
            Assert.Same(avatar.GetComponent<KCC>().transform, shown.transform.parent);
            Assert.Equal(1, shown.transform.Find("_visualParent").childCount);
            Assert.True(shown.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Show"));
            Assert.Equal(0, unknown.transform.Find("_visualParent").childCount);

            for (var i = 0; i < 25; i++) EngineLoop.Tick(0.1f);
            Assert.True(shown != null && shown.Object.IsValid);
            for (var i = 0; i < 10; i++) EngineLoop.Tick(0.1f);
            Assert.True(shown == null || !shown.Object.IsValid);
            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
        }
    }
}
