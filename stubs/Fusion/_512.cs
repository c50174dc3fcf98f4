// Stand-in for Fusion's _512: a NetworkString size of 512 characters.
namespace Fusion
{
    public struct _512 : IFixedStorage
    {
        public int Length => 512;
    }
}
