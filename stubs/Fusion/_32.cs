// Stand-in for Fusion's _32: a NetworkString size of 32 characters.
namespace Fusion
{
    public struct _32 : IFixedStorage
    {
        public int Length => 32;
    }
}
