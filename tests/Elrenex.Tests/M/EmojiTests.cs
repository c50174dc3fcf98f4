using System;
using System.Linq;
using System.Threading.Tasks;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Tests.C;
using Elrenex.Tests.U;
using Elrenex.Tests.V;
using Fusion.Addons.KCC;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    [Collection("U")]
    public sealed class EmojiTests
    {
        // J69/J112: an emoji chosen on the radial menu's emoji page in a joined world is spawned on the server over the
        // player's KCC with its visual from the host's emoji prefab and is despawned after 3 s; an id the list does not
        // hold shows nothing.
        [Fact]
        public async Task EmojiChosenInTheMenuIsShownOverThePlayerAndDespawnedAfterThreeSeconds()
        {
            string chosen = null;
            InGameFixture.Play(ui =>
            {
                UiFixture.Shown<InputDevicesButtonManager>().EnableJoystickMenuPanel(true);
                var menu = UiFixture.Shown<UltimateRadialMenu>();
                menu.UltimateRadialButtonList.First(b => b.buttonInfo.key == "emojis").OnInteract();
                // A click on the page's first button sends its key (FunctionsEmojisMenu → EmojiController.RPC_SendEmoji).
                chosen = menu.UltimateRadialButtonList[0].buttonInfo.key;
            });

            using var server = await ServerSession.Start("emoji-" + Guid.NewGuid());
            var (_, avatar) = await server.Join();
            var sender = avatar.GetComponentInChildren<EmojiController>();

            // The client's copy of the player's emoji controller sends it; this process holds no client copy, so the
            // test plays that one call on the server's.
            sender.RPC_SendEmoji(chosen);
            sender.RPC_SendEmoji("nope");
            var spawned = Array.FindAll(UnityEngine.Object.FindObjectsOfType<EmojiSyncController>(true), c => c.Object != null && c.Object.IsValid);
            Assert.Equal(2, spawned.Length);
            var shown = Array.Find(spawned, c => c.EmojiId.ToString() == chosen);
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
