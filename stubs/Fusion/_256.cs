// Stand-in for Fusion's _256: a NetworkString size of 256 characters.
namespace Fusion
{
    public struct _256 : IFixedStorage
    {
        public int Length => 256;
    }
}
