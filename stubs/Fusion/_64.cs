// Stand-in for Fusion's _64: a NetworkString size of 64 characters.
namespace Fusion
{
    public struct _64 : IFixedStorage
    {
        public int Length => 64;
    }
}
