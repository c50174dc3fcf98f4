using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Shared.VContainer;
using Fusion;

namespace Elrenex.Features.Server.Sync
{
    /// <summary>
    /// A player's emoji sender: the local player's controller registers itself with the in-game PlayerRemoteController,
    /// and the state authority spawns the chosen emoji above the player's avatar.
    /// </summary>
    public class EmojiController : PlayerRemoteControllerBase
    {
        public EmojiSpawner emojiSpawner;

        public override void Spawned()
        {
            if (HasInputAuthority)
            {
                InGameLifeTimeScope.Instance.InGamePresenter.GetManager<PlayerRemoteController>().EmojiController = this;
            }
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        public void RPC_SendEmoji(string emojiId, RpcInfo info = default)
        {
            if (emojiSpawner == null) return;
            emojiSpawner.SpawnEmoji(transform, emojiId);
        }
    }
}
