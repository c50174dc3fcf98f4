// Stand-in for Fusion's ReliableKey.
namespace Fusion
{
    public struct ReliableKey
    {
    }
}
