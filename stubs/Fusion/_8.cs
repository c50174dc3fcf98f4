// Stand-in for Fusion's _8: a NetworkString size of 8 characters.
namespace Fusion
{
    public struct _8 : IFixedStorage
    {
        public int Length => 8;
    }
}
