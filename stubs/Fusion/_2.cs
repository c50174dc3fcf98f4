// Stand-in for Fusion's _2: a NetworkString size of 2 characters.
namespace Fusion
{
    public struct _2 : IFixedStorage
    {
        public int Length => 2;
    }
}
