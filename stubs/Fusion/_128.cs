// Stand-in for Fusion's _128: a NetworkString size of 128 characters.
namespace Fusion
{
    public struct _128 : IFixedStorage
    {
        public int Length => 128;
    }
}
