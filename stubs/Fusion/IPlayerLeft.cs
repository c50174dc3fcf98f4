// Stand-in for Fusion's IPlayerLeft: called by the runner when a player leaves the session.
namespace Fusion
{
    public interface IPlayerLeft
    {
        void PlayerLeft(PlayerRef player);
    }
}
