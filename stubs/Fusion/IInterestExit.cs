// Stand-in for Fusion's IInterestExit: called when a player's area of interest drops the object (never, in one process).
namespace Fusion
{
    public interface IInterestExit
    {
        void InterestExit(PlayerRef player);
    }
}
