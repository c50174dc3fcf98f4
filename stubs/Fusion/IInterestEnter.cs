// Stand-in for Fusion's IInterestEnter: called when a player's area of interest takes the object in (never, in one process).
namespace Fusion
{
    public interface IInterestEnter
    {
        void InterestEnter(PlayerRef player);
    }
}
