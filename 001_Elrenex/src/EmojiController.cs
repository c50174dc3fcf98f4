using Elrenex.Features.Server.Fusion.Spawner;
using Fusion;

/// <summary>
/// The local player's emoji sender: the emoji key goes to the state authority, which spawns the
/// emoji over this player's avatar.
/// </summary>
public class EmojiController : PlayerRemoteControllerBase
{
    public EmojiSpawner emojiSpawner;

    public override void Spawned()
    {
        base.Spawned();
        // The controlling player registers itself so the radial menu can reach it.
        if (HasInputAuthority)
        {
            Elrenex.Shared.VContainer.InGameLifeTimeScope.Instance.InGamePresenter.GetManager<PlayerRemoteController>().EmojiController = this;
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_SendEmoji(string emojiId)
    {
        emojiSpawner.SpawnEmoji(transform, emojiId);
    }
}
