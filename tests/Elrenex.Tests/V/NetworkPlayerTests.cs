using System.Threading.Tasks;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Network.Player.Input;
using Fusion;
using Fusion.Addons.KCC;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J90 networked player: a joined client's input moves the host's player rig on the server and sets its
    /// networked locomotion state; the visual body follows the KCC.</summary>
    public class NetworkPlayerTests
    {
        [Fact]
        public async Task J90_client_input_moves_the_servers_player_and_sets_its_networked_state()
        {
            using var server = await ServerSession.Start("wvenue_1");
            var (client, avatar) = await server.Join();
            var player = avatar.GetComponent<NetworkPlayerController>();
            var kcc = avatar.GetComponent<KCC>();
            var start = kcc.transform.position;
            EngineLoop.Tick();
            Assert.False(player.IsInitialized);

            // The client sends its input each frame, as its player input does.
            var input = new XRInput { MoveDirection = Vector2.up, HeadRotation = Quaternion.identity, HeightModel = 1.7f, WidthModel = 0.5f,
                LeftHandIKRotation = Quaternion.identity, RightHandIKRotation = Quaternion.identity };
            client.GetComponent<NetworkEvents>().OnInput.AddListener((_, networkInput) => networkInput.Set(input));
            for (var i = 0; i < 30; i++) EngineLoop.Tick(1f / 60);

            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
            Assert.True(player.IsInitialized);
            Assert.True(kcc.transform.position.z - start.z > 0.5f, $"moved {kcc.transform.position - start}");
            Assert.Equal(kcc.transform.position, player.Visual.transform.position);
            Assert.False(player.IsFly);

            // The client's input of a frame reaches the server's next tick.
            input.IsFlying = true;
            EngineLoop.Tick(1f / 60);
            EngineLoop.Tick(1f / 60);
            Assert.True(player.IsFly);
        }
    }
}
