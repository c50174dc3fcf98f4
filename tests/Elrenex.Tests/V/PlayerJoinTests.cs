using System.Threading.Tasks;
using Elrenex.Core.Player.Spawner;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Network.Player;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J82 players join and leave: the host's ServerSpawner spawns a PlayerDefiner, then the player or bot it
    /// asks for, with its rig and remote controllers, and despawns it on leave.</summary>
    public class PlayerJoinTests
    {
        [Fact]
        public async Task J82_joining_player_and_bot_get_their_rigs_without_errors_and_lose_them_on_leave()
        {
            using var server = await ServerSession.Start("wvenue_1");
            var (player, avatar) = await server.Join();
            var (bot, botAvatar) = await server.Join(bot: true);
            for (var i = 0; i < 10; i++) EngineLoop.Tick();

            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
            Assert.Empty(Object.FindObjectsOfType<PlayerDefiner>());
            // The player's visual body is spawned for it, the bot is the bot prefab's rig, and remote controllers sit under it.
            Assert.NotNull(avatar.GetComponent<NetworkPlayerController>().Visual);
            Assert.NotNull(botAvatar.GetComponent<Elrenex.Core.Player.BOTCommander>());
            Assert.True(avatar.GetComponentInChildren<DJController>() != null && avatar.GetComponentInChildren<EmojiController>() != null);

            await player.Shutdown();
            EngineLoop.Tick();
            Assert.Null(server.Avatar(player.LocalPlayer));
            Assert.NotNull(server.Avatar(bot.LocalPlayer));
            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
        }
    }
}
